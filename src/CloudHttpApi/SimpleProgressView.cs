namespace CloudHttpApi
{
    /// <summary>
    /// Counts the requests still running.
    /// </summary>
    public class SimpleProgressView : IProgressView
    {
        public int PendingRequests { get; private set; }

        public void OnRequestStarted()
        {
            PendingRequests++;
        }

        public void OnRequestCompleted()
        {
            // Each completion must pair with one start, or the count drifts and can go below zero.
            PendingRequests--;
        }
    }
}
