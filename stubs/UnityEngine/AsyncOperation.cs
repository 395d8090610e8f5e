// Stand-in for Unity's UnityEngine.AsyncOperation (engine not available here).
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Lacks Unity's progress and completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private readonly TaskCompletionSource<bool> _completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public bool isDone => _completion.Task.IsCompleted;

        internal Task CompletionTask => _completion.Task;

        internal void Complete() => _completion.TrySetResult(true);
    }
}
