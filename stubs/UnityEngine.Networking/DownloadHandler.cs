// Stand-in for Unity's UnityEngine.Networking.DownloadHandler (engine not available here).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Holds the response body of a UnityWebRequest.
    /// </summary>
    public class DownloadHandler
    {
        public byte[] data { get; private set; } = Array.Empty<byte>();
        public string text => Encoding.UTF8.GetString(data);
        public string error { get; private set; }

        internal void SetData(byte[] body)
        {
            data = body;
        }

        internal void SetError(string message)
        {
            error = message;
        }
    }
}
