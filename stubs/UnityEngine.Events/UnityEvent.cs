// Stand-in for Unity's UnityEngine.Events.UnityEvent (engine not available here).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Listeners called in the order added; Invoke calls the listeners present when it starts.
    /// </summary>
    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            _listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in _listeners.ToArray())
            {
                call();
            }
        }
    }
}
