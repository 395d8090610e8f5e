using System;

namespace InteractiveWhiteboard
{
    /// <summary>
    /// One page of a whiteboard; tells its tab when it becomes the shown page or stops being it.
    /// </summary>
    public class DocumentPage
    {
        public event Action<bool> PageActiveChangedEvent;

        public DocumentPage(WhiteboardPageInfo info)
        {
            Info = info;
        }

        public WhiteboardPageInfo Info { get; private set; }

        public void SetActive(bool active)
        {
            PageActiveChangedEvent?.Invoke(active);
        }
    }
}
