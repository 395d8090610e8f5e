/*
 * Forwards pointer enter and exit on this UI object to a sibling IPointerHoverUiHandler, as true
 * and false.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(IPointerHoverUiHandler))]
public class UiCursorHoverReactor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private IPointerHoverUiHandler _hoverHandler;

    private void Start()
    {
        // The handler is looked up in Start, and the null-conditional calls drop any events that
        // arrive before then.
        _hoverHandler = GetComponent<IPointerHoverUiHandler>();
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        _hoverHandler?.SetPointerOnUIStatus(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _hoverHandler?.SetPointerOnUIStatus(false);
    }

}
