// Stand-in for Unity's UnityEngine.MonoBehaviour (engine not available here).
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool _awakened;
        internal bool _started;
        internal bool _onEnabled;
        internal bool _dying;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            EngineLoop.AddCoroutine(coroutine);
            coroutine.Step();
            return coroutine;
        }

        /// <summary>
        /// Marks any coroutine done, whatever behaviour started it; Unity stops only coroutines
        /// that this behaviour started.
        /// </summary>
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine._done = true;
            }
        }

        internal override void OnEnabledChanged() => Refresh();

        // Calls OnEnable/OnDisable when the script's active-and-enabled state changes.
        internal void Refresh()
        {
            bool want = _awakened && !_dying && _enabled && gameObject.activeInHierarchy;
            if (want == _onEnabled)
            {
                return;
            }
            _onEnabled = want;
            if (want)
            {
                EngineLoop.Send(this, "OnEnable");
                if (!_started)
                {
                    EngineLoop.QueueStart(this);
                }
            }
            else
            {
                EngineLoop.Send(this, "OnDisable");
            }
        }

        internal override void DestroyNow()
        {
            _dying = true;
            Refresh();
            if (_awakened)
            {
                EngineLoop.Send(this, "OnDestroy");
            }
            EngineLoop.Unregister(this);
            base.DestroyNow();
        }
    }
}
