// Stand-in for Unity's UnityEngine.Coroutine (engine not available here): a stack of nested IEnumerators.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal int _lastStepFrame;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal bool WaitsForEndOfFrame => _wait is WaitForEndOfFrame;

        /// <summary>
        /// Anything else yielded resumes next frame; Unity waits out WaitForSeconds and
        /// CustomYieldInstruction.
        /// </summary>
        internal bool Ready => _wait is Coroutine c ? c._done : _wait is AsyncOperation op ? op.isDone : !WaitsForEndOfFrame;

        // Runs the routine until its next yield; a yielded IEnumerator runs nested at once.
        internal void Step()
        {
            _lastStepFrame = Time.frameCount;
            while (_stack.Count > 0 && !_done)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    _done = true;
                    return;
                }
                if (!more)
                {
                    _stack.Pop();
                }
                else if (top.Current is IEnumerator nested)
                {
                    _stack.Push(nested);
                }
                else
                {
                    _wait = top.Current;
                    return;
                }
            }
            _done = true;
            EngineLoop.ResumeWaiting(this);
        }
    }
}
