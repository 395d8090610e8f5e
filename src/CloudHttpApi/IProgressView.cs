namespace CloudHttpApi
{
    /// <summary>
    /// Shows that catalog requests are running; requests may overlap.
    /// </summary>
    public interface IProgressView
    {
        void OnRequestStarted();
        void OnRequestCompleted();
    }
}
