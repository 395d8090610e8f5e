/*
 * Shows a PDF by handing its URI to the Paroxe PDFViewer and tracks the page count and current
 * page. Page buttons only work out the wanted index and pass it to the parent gallery; the shown
 * page changes through ScrollTo, which Deserialize also calls with an index read from bytes.
 */
using System;
using System.Threading.Tasks;
using Paroxe.PdfRenderer;
using Paroxe.PdfRenderer.Internal.Viewer;
using UnityEngine;
using UnityEngine.UI;

public class StandGaleryPDFPlayer : SimpleWindow, IPointerHoverUiHandler
{
    public bool IsDocumentLoaded { get; private set; }
    public int PageCount => _pageCount;
    public int PageIndex => _pageIndex;

    [SerializeField] private StandScreenGalery _parentGalery;
    [SerializeField] private PDFViewerInternal PDfInternal;
    [SerializeField] private PDFViewer Viewer;
    [SerializeField] private GameObject _downMenu;

    private int _pageIndex;
    private int _pageCount;
    private int _pageIndexPotencial;

    /// <summary>
    /// The flag stays false until the viewer's loaded event fires; loading starts at page 0 and the
    /// handler then moves to the stored page.
    /// </summary>
    public async Task LoadDocument(PDFResource resource)
    {
        IsDocumentLoaded = false;
        Viewer.LoadDocumentFromWeb(resource.URI, 0);
    }

    /// <summary>
    /// The handler is attached only while the component is enabled, so a load finishing while it is
    /// disabled leaves the count and flag unchanged.
    /// </summary>
    protected void OnEnable()
    {
        Viewer.OnDocumentLoaded += Viewer_OnDocumentLoaded;
    }

    protected void OnDisable() {
        Viewer.OnDocumentLoaded -= Viewer_OnDocumentLoaded;
    }

    private void Viewer_OnDocumentLoaded(PDFViewer sender, PDFDocument document)
    {
        _pageCount = Viewer.Document.GetPageCount();
        Viewer.GoToPage(_pageIndex);
        IsDocumentLoaded = true;
    }

    public void OnNextPage()
    {
        // Wraps around: with 5 pages, next from 4 gives 0, and previous from 0 gives 4.
        _pageIndexPotencial = (_pageIndex + 1) < _pageCount ? _pageIndex + 1 : 0;
        OnChangePage();
    }

    public void OnPreviousPage()
    {
        _pageIndexPotencial = (_pageIndex - 1) >= 0 ? _pageIndex - 1 : _pageCount - 1;
        OnChangePage();
    }

    public void OnZoomOut()
    {
        PDfInternal.OnZoomOutButtonClicked();
    }
    public void OnZoomIn() {
        PDfInternal.OnZoomInButtonClicked();
    }

    private void OnChangePage(){
        _parentGalery.HandlePDFPlayerEvent_ScrollToPage(_pageIndexPotencial);
    }

    public void ScrollTo(int index) {
        if (index == _pageIndex) {
            return;
        }

        // The index is stored even before the document loads, so the loaded handler opens that
        // page.
        _pageIndex = _pageIndexPotencial = index;

        if (!Viewer.IsLoaded) {
            return;
        }

        Viewer.GoToPage(index);
    }

    /// <summary>
    /// Four bytes of the pending page index in the machine's byte order.
    /// </summary>
    public byte[] Serialize() {
        return BitConverter.GetBytes(_pageIndexPotencial);
    }

    public async Task<int> Deserialize(byte[] buffer, int offset) {
        int pageIndex = BitConverter.ToInt32(buffer, offset);
        // Returns the offset past the four bytes read, so 8 becomes 12.
        offset += sizeof(int);

        ScrollTo(pageIndex);

        return offset;
    }
    public void Unload() {
        Viewer.UnloadDocument();
    }

    public void SetPointerOnUIStatus(bool isPointerOnUI) => _downMenu.SetActive(isPointerOnUI);
    public void PageContainerChanged()
    {
        if (IsOpened)
        {
            Viewer.RecalculateZoom();
        }
    }
}
