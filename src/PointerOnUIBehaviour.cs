/*
 * Reports hover over this UI element to the exhibition's hover handler. Disabling the element
 * clears the status so it does not stay set once the element is hidden.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PointerOnUIBehaviour : UIBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        ExhibitionBehaviour.Instance.UI.UiHoverHandler.SetPointerOnUIStatus(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ExhibitionBehaviour.Instance.UI.UiHoverHandler.SetPointerOnUIStatus(false);
    }

    protected override void OnDisable()
    {
        // Null-conditional access makes this do nothing when ExhibitionBehaviour.Instance or its
        // UI is null.
        ExhibitionBehaviour.Instance?.UI?.UiHoverHandler.SetPointerOnUIStatus(false);
    }
}
