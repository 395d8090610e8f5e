using System;

namespace InteractiveWhiteboard
{
    /// <summary>
    /// One page of a whiteboard; tells its tab when it becomes the shown page or stops being it.
    /// </summary>
    public class DocumentPage
    {
        public event Action<bool> PageActiveChangedEvent;
    }
}
