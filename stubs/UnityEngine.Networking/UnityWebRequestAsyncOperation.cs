// Stand-in for Unity's UnityEngine.Networking.UnityWebRequestAsyncOperation (engine not available here).
namespace UnityEngine.Networking
{
    /// <summary>
    /// Returned by SendWebRequest; the request completes it on the player loop's thread.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }
}
