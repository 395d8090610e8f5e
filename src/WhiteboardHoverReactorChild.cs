/*
 * Forwards pointer-over-UI status to a GalleryController asymmetrically: an opener reports only
 * entering UI, any other instance reports only leaving it.
 */
using UnityEngine;
using InteractiveWhiteboard;

public class WhiteboardHoverReactorChild : MonoBehaviour, IPointerHoverUiHandler
{
    [SerializeField] private bool _isOpener = false;
    [SerializeField] private GalleryController _realReactor;

    public void SetPointerOnUIStatus(bool isPointerOnUI)
    {
        if (_isOpener && isPointerOnUI)
        {
            _realReactor.SetPointerOnUIStatus(true);
        }
        else if (!_isOpener && !isPointerOnUI)
        {
            _realReactor.SetPointerOnUIStatus(false);
        }
    }
}
