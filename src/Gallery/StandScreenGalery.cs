using System;

/// <summary>
/// A stand's screen gallery: pictures and PDF documents, with the page turns and the shown item
/// shared with the other visitors while sharing is on.
/// </summary>
public class StandScreenGalery : NetworkContent
{
    public void OnChangeShareModeClick(bool value)
    {
        throw new NotImplementedException();
    }

    public void OnUploadFileClick()
    {
        throw new NotImplementedException();
    }

    public void HandlePDFPlayerEvent_ScrollToPage(int pageIndex)
    {
        throw new NotImplementedException();
    }

    public override byte[] Serialize()
    {
        throw new NotImplementedException();
    }

    public override void Deserialize(ArraySegment<byte> data, int offset)
    {
        throw new NotImplementedException();
    }
}
