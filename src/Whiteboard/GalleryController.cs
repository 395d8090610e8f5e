using System;
using UnityEngine;

namespace InteractiveWhiteboard
{
    /// <summary>
    /// A whiteboard: its pages, the one shown, and the controls that show while the pointer is over
    /// it.
    /// </summary>
    public class GalleryController : MonoBehaviour
    {
        public void SetPointerOnUIStatus(bool isPointerOnUI)
        {
            throw new NotImplementedException();
        }

        public void DeletePage(int id)
        {
            throw new NotImplementedException();
        }

        public void OnSelectPage(int id)
        {
            throw new NotImplementedException();
        }
    }
}
