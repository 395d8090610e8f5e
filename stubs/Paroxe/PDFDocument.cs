// Stand-in for PDF Renderer's Paroxe.PdfRenderer.PDFDocument (package not available here).
using System;

namespace Paroxe.PdfRenderer
{
    /// <summary>
    /// A loaded PDF document.
    /// </summary>
    public class PDFDocument
    {
        public int GetPageCount()
        {
            throw new NotImplementedException();
        }
    }
}
