// Stand-in for PDF Renderer's Paroxe.PdfRenderer.Internal.Viewer.PDFViewerInternal (package not available here).
using UnityEngine;

namespace Paroxe.PdfRenderer.Internal.Viewer
{
    /// <summary>
    /// The viewer's inner part holding the zoom buttons' handlers; nothing is drawn here, so they
    /// have nothing to scale.
    /// </summary>
    public class PDFViewerInternal : MonoBehaviour
    {
        public void OnZoomOutButtonClicked()
        {
        }

        public void OnZoomInButtonClicked()
        {
        }
    }
}
