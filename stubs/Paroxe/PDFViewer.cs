// Stand-in for PDF Renderer's Paroxe.PdfRenderer.PDFViewer (package not available here): nothing is drawn, pages are counted by the served PdfPig.
using System;
using UglyToad.PdfPig;
using UnityEngine;
using UnityEngine.Networking;

namespace Paroxe.PdfRenderer
{
    /// <summary>
    /// Downloads a document, counts its pages and keeps the page shown.
    /// </summary>
    public class PDFViewer : MonoBehaviour
    {
        private string _url;

        public event Action<PDFViewer, PDFDocument> OnDocumentLoaded;

        public PDFDocument Document { get; private set; }
        public bool IsLoaded { get; private set; }
        public int CurrentPageIndex { get; private set; }

        /// <summary>
        /// Only the last document asked for is loaded; a failed download is logged and leaves the
        /// viewer unloaded.
        /// </summary>
        public async void LoadDocumentFromWeb(string url, int pageIndex)
        {
            UnloadDocument();
            _url = url;
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                await request.SendWebRequest();
                if (_url != url)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(request.error))
                {
                    Debug.LogError($"PDF {url}: {request.error}");
                    return;
                }
                using (PdfDocument pdf = PdfDocument.Open(request.downloadHandler.data))
                {
                    Document = new PDFDocument(pdf.NumberOfPages);
                }
            }
            IsLoaded = true;
            CurrentPageIndex = pageIndex;
            OnDocumentLoaded?.Invoke(this, Document);
        }

        public void GoToPage(int pageIndex)
        {
            CurrentPageIndex = pageIndex;
        }

        public void UnloadDocument()
        {
            _url = null;
            Document = null;
            IsLoaded = false;
        }

        public void RecalculateZoom()
        {
            // Nothing is laid out here, so there is no zoom to fit to the new container.
        }
    }
}
