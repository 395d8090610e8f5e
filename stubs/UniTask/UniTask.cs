// Stand-in for UniTask's Cysharp.Threading.Tasks.UniTask (package not available here).
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// The awaits used. As with UniTask, the code after the await runs on the player loop's thread,
    /// whichever thread awaited.
    /// </summary>
    public struct UniTask
    {
        /// <summary>
        /// Resumes in the next frame's update.
        /// </summary>
        public static UniTask NextFrame()
        {
            return default(UniTask);
        }

        public Awaiter GetAwaiter()
        {
            return default(Awaiter);
        }

        private static async void ResumeNextFrame(Action continuation)
        {
            await EngineLoop.NextUpdate;
            continuation();
        }

        public struct Awaiter : INotifyCompletion
        {
            public bool IsCompleted => false;

            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation)
            {
                SynchronizationContext loop = EngineLoop.Context;
                if (SynchronizationContext.Current == loop)
                {
                    ResumeNextFrame(continuation);
                }
                else
                {
                    loop.Post(state => ResumeNextFrame(continuation), null);
                }
            }
        }
    }
}
