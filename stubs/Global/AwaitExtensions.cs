// Stand-in for Unity3dAsyncAwaitUtil's awaiters: yield instructions awaited on the player loop.
using System.Runtime.CompilerServices;
using UnityEngine;

public static class AwaitExtensions
{
    public static TaskAwaiter GetAwaiter(this WaitForEndOfFrame instruction) => EngineLoop.EndOfFrame.GetAwaiter();

    public static TaskAwaiter GetAwaiter(this WaitForUpdate instruction) => EngineLoop.NextUpdate.GetAwaiter();

    public static TaskAwaiter GetAwaiter(this AsyncOperation instruction) => instruction.CompletionTask.GetAwaiter();
}
