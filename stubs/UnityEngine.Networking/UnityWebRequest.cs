// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest (engine not available here).
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Real HTTP through one shared HttpClient. The request runs off the loop; completion is posted back to
    /// the SynchronizationContext that was current at SendWebRequest (the player loop's), as Unity completes
    /// its requests on the main thread.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpRequestOptionsKey<UnityWebRequest> RequestKey = new HttpRequestOptionsKey<UnityWebRequest>("UnityWebRequest");
        private static readonly HttpClient Client = CreateClient();

        private readonly HttpMethod _method;
        private readonly string _uri;
        private readonly WWWForm _form;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private long _bytesSent;
        private long _bytesToSend;
        private volatile bool _isDone;

        private UnityWebRequest(HttpMethod method, string uri, WWWForm form)
        {
            _method = method;
            _uri = uri;
            _form = form;
            downloadHandler = new DownloadHandler();
        }

        public CertificateHandler certificateHandler { get; set; }
        public DownloadHandler downloadHandler { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => _isDone;

        public float uploadProgress
        {
            get
            {
                long total = Interlocked.Read(ref _bytesToSend);
                if (total <= 0)
                {
                    return _isDone ? 1f : 0f;
                }
                return (float)Interlocked.Read(ref _bytesSent) / total;
            }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(HttpMethod.Get, uri, null);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(HttpMethod.Post, uri, formData);
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        /// <summary>
        /// Calling this a second time sends the request again in this stub, whereas Unity throws an
        /// InvalidOperationException for a request that was already sent.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            SynchronizationContext loop = SynchronizationContext.Current;
            Task.Run(SendAsync).ContinueWith(t =>
            {
                // When no SynchronizationContext was current at SendWebRequest, the request
                // finishes on a thread-pool thread in this stub, unlike Unity, which always
                // completes requests on the main thread.
                if (loop == null)
                {
                    Finish(operation);
                }
                else
                {
                    loop.Post(state => Finish(operation), null);
                }
            }, TaskScheduler.Default);
            return operation;
        }

        public void Dispose()
        {
            _cancellation.Cancel();
        }

        private void Finish(UnityWebRequestAsyncOperation operation)
        {
            _isDone = true;
            operation.Complete();
        }

        private async Task SendAsync()
        {
            try
            {
                using (var message = new HttpRequestMessage(_method, _uri))
                {
                    message.Options.Set(RequestKey, this);
                    if (_form != null)
                    {
                        message.Content = new CountingContent(_form.CreateContent(), this);
                    }
                    using (HttpResponseMessage response = await Client.SendAsync(message, _cancellation.Token).ConfigureAwait(false))
                    {
                        responseCode = (long)response.StatusCode;
                        downloadHandler.SetData(await response.Content.ReadAsByteArrayAsync(_cancellation.Token).ConfigureAwait(false));
                        if (responseCode >= 400)
                        {
                            error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // No response, or the body could not be read: both the request and its handler failed.
                error = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                downloadHandler.SetError(error);
            }
        }

        private static HttpClient CreateClient()
        {
            var handler = new HttpClientHandler();
            handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) =>
            {
                if (message.Options.TryGetValue(RequestKey, out UnityWebRequest request) && request.certificateHandler != null)
                {
                    return request.certificateHandler.Validate(certificate.RawData);
                }
                return errors == SslPolicyErrors.None;
            };
            return new HttpClient(handler);
        }

        /// <summary>
        /// Writes the form in chunks and counts the bytes handed to the connection, for uploadProgress.
        /// </summary>
        private class CountingContent : HttpContent
        {
            private const int ChunkSize = 16 * 1024;
            private readonly HttpContent _inner;
            private readonly UnityWebRequest _request;

            public CountingContent(HttpContent inner, UnityWebRequest request)
            {
                _inner = inner;
                _request = request;
                foreach (var header in inner.Headers)
                {
                    Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                byte[] data = await _inner.ReadAsByteArrayAsync().ConfigureAwait(false);
                Interlocked.Exchange(ref _request._bytesToSend, data.Length);
                for (int offset = 0; offset < data.Length; offset += ChunkSize)
                {
                    int count = Math.Min(ChunkSize, data.Length - offset);
                    await stream.WriteAsync(data, offset, count).ConfigureAwait(false);
                    await stream.FlushAsync().ConfigureAwait(false);
                    Interlocked.Add(ref _request._bytesSent, count);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = _inner.Headers.ContentLength ?? -1;
                return length >= 0;
            }
        }
    }
}
