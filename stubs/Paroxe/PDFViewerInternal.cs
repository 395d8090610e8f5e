// Stand-in for PDF Renderer's Paroxe.PdfRenderer.Internal.Viewer.PDFViewerInternal (package not available here).
using System;
using UnityEngine;

namespace Paroxe.PdfRenderer.Internal.Viewer
{
    /// <summary>
    /// The viewer's inner part holding the zoom buttons' handlers.
    /// </summary>
    public class PDFViewerInternal : MonoBehaviour
    {
        public void OnZoomOutButtonClicked()
        {
            throw new NotImplementedException();
        }

        public void OnZoomInButtonClicked()
        {
            throw new NotImplementedException();
        }
    }
}
