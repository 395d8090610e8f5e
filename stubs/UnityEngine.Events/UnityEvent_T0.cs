// Stand-in for Unity's UnityEngine.Events.UnityEvent<T0> (engine not available here).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Listeners called in the order added; Invoke calls the listeners present when it starts.
    /// </summary>
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            _listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in _listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
