// Stand-in for UniTask's Cysharp.Threading.Tasks.UniTask (package not available here).
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// The awaits used, as plain Tasks that resume on the player loop's thread as UniTask's do.
    /// </summary>
    public struct UniTask
    {
        /// <summary>
        /// Completes in the next frame's update, on the loop's thread, whichever thread awaits it.
        /// </summary>
        public static Task NextFrame()
        {
            var next = new TaskCompletionSource<bool>();
            EngineLoop.Context.Post(async state =>
            {
                await EngineLoop.NextUpdate;
                next.SetResult(true);
            }, null);
            return next.Task;
        }
    }
}
