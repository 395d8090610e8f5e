// Stand-in for PDF Renderer's Paroxe.PdfRenderer.PDFDocument (package not available here).
namespace Paroxe.PdfRenderer
{
    /// <summary>
    /// A loaded PDF document; only its page count is known here.
    /// </summary>
    public class PDFDocument
    {
        private readonly int _pageCount;

        public PDFDocument(int pageCount)
        {
            _pageCount = pageCount;
        }

        public int GetPageCount() => _pageCount;
    }
}
