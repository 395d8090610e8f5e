// Stand-in for Unity's player loop: script messages in Unity's order, coroutines, deferred destruction, awaited continuations.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class EngineLoop
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Object> s_pendingDestroy = new List<Object>();
        private static readonly EngineSynchronizationContext s_context = new EngineSynchronizationContext();
        internal static SynchronizationContext Context => s_context;
        private static TaskCompletionSource<bool> s_endOfFrame = NewSource();
        private static TaskCompletionSource<bool> s_nextUpdate = NewSource();
        private static float s_fixedAccumulator;

        private static TaskCompletionSource<bool> NewSource() => new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal static Task EndOfFrame => s_endOfFrame.Task;
        internal static Task NextUpdate => s_nextUpdate.Task;

        // Scripts run on the thread that runs the frames; pool threads (awaited I/O) keep their own context.
        internal static void EnsureContext(bool force = false)
        {
            if (SynchronizationContext.Current != s_context && (force || !Thread.CurrentThread.IsThreadPoolThread))
            {
                SynchronizationContext.SetSynchronizationContext(s_context);
            }
        }

        internal static void Register(MonoBehaviour mb) => s_behaviours.Add(mb);

        internal static void Unregister(MonoBehaviour mb)
        {
            s_behaviours.Remove(mb);
            StopCoroutines(mb);
        }

        internal static void QueueStart(MonoBehaviour mb) => s_pendingStart.Add(mb);

        internal static void AddCoroutine(Coroutine c) => s_coroutines.Add(c);

        // A coroutine that waits for another one goes on in the same frame that one ends, as in Unity.
        internal static void ResumeWaiting(Coroutine finished)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c._wait == finished && !c._done)
                {
                    c.Step();
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine c in s_coroutines)
            {
                if (c._owner == (object)mb)
                {
                    c._done = true;
                }
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (!s_pendingDestroy.Contains(obj))
            {
                s_pendingDestroy.Add(obj);
            }
        }

        private static MethodInfo Find(Type type, string name, Type[] args)
        {
            if (!s_methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                }
                s_methods[(type, name)] = method;
            }
            return method;
        }

        // Calls a script message by name (private methods too); exceptions are logged as Unity does.
        internal static void Send(MonoBehaviour mb, string message, Collider arg = null)
        {
            MethodInfo method = Find(mb.GetType(), message, arg == null ? Type.EmptyTypes : new[] { typeof(Collider) });
            if (method == null)
            {
                return;
            }
            EnsureContext();
            try
            {
                if (method.Invoke(mb, arg == null ? null : new object[] { arg }) is IEnumerator routine)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void SendAll(string message)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb._started && mb._onEnabled)
                {
                    Send(mb, message);
                }
            }
        }

        private static void RunStarts()
        {
            while (s_pendingStart.Count > 0)
            {
                MonoBehaviour[] pending = s_pendingStart.ToArray();
                s_pendingStart.Clear();
                foreach (MonoBehaviour mb in pending)
                {
                    if (!mb._started && mb._onEnabled)
                    {
                        mb._started = true;
                        Send(mb, "Start");
                    }
                }
            }
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (!c._done && (endOfFrame ? c.WaitsForEndOfFrame : c.Ready && c._lastStepFrame < Time.frameCount))
                {
                    c.Step();
                }
            }
            s_coroutines.RemoveAll(c => c._done);
        }

        private static void ProcessDestroys()
        {
            while (s_pendingDestroy.Count > 0)
            {
                Object[] pending = s_pendingDestroy.ToArray();
                s_pendingDestroy.Clear();
                foreach (Object obj in pending)
                {
                    if (!obj._destroyed)
                    {
                        obj.DestroyNow();
                    }
                }
            }
        }

        internal static void Frame(float deltaTime)
        {
            EnsureContext(true);
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            TaskCompletionSource<bool> update = s_nextUpdate;
            s_nextUpdate = NewSource();
            RunStarts();
            s_fixedAccumulator = Math.Min(s_fixedAccumulator + deltaTime, 1f / 3f);
            while (s_fixedAccumulator >= Time.fixedDeltaTime)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                SendAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.deltaTime = deltaTime;
                RunStarts();
            }
            SendAll("Update");
            StepCoroutines(false);
            update.TrySetResult(true);
            s_context.Run();
            RunStarts();
            SendAll("LateUpdate");
            ProcessDestroys();
            StepCoroutines(true);
            TaskCompletionSource<bool> endOfFrame = s_endOfFrame;
            s_endOfFrame = NewSource();
            endOfFrame.TrySetResult(true);
            s_context.Run();
            ProcessDestroys();
        }

        internal static void Reset()
        {
            EnsureContext(true);
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                go.DestroyNow();
            }
            ProcessDestroys();
            GameObject.s_all.Clear();
            s_behaviours.Clear();
            s_pendingStart.Clear();
            s_pendingDestroy.Clear();
            s_coroutines.Clear();
            s_context.Clear();
            s_endOfFrame = NewSource();
            s_nextUpdate = NewSource();
            s_fixedAccumulator = 0f;
            Time.time = 0f;
            Time.frameCount = 0;
        }
    }
}
