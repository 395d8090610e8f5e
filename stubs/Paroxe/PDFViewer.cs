// Stand-in for PDF Renderer's Paroxe.PdfRenderer.PDFViewer (package not available here).
using System;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    /// <summary>
    /// The PDF viewer component.
    /// </summary>
    public class PDFViewer : MonoBehaviour
    {
        public event Action<PDFViewer, PDFDocument> OnDocumentLoaded;

        public PDFDocument Document { get; private set; }
        public bool IsLoaded { get; private set; }

        public void LoadDocumentFromWeb(string url, int pageIndex)
        {
            throw new NotImplementedException();
        }

        public void GoToPage(int pageIndex)
        {
            throw new NotImplementedException();
        }

        public void UnloadDocument()
        {
            throw new NotImplementedException();
        }

        public void RecalculateZoom()
        {
            throw new NotImplementedException();
        }
    }
}
