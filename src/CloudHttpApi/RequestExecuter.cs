using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace CloudHttpApi
{
    public static class RequestExecuter
    {
        /// <summary>
        /// Sends the request to the catalog API link of the settings and reads the reply's JSON
        /// into T, whatever the status code (a missing item comes back with null data). Throws
        /// when no reply came.
        /// </summary>
        public static async Task<T> RunApiRequest<T>(ApiRequest request, IProgressView progressView)
        {
            progressView.OnRequestStarted();
            using (UnityWebRequest webRequest = UnityWebRequest.Get(LanrolinApplication.Settings.CatalogApiLink + request.Path))
            {
                await webRequest.SendWebRequest();
                progressView.OnRequestCompleted();
                Debug.Log($"CATALOG GET: {request.Path}|{webRequest.responseCode}|");
                if (string.IsNullOrEmpty(webRequest.downloadHandler.text))
                {
                    throw new ApplicationException($"Catalog request {request.Path} failed: {webRequest.error}");
                }

                return JsonConvert.DeserializeObject<T>(webRequest.downloadHandler.text);
            }
        }
    }
}
