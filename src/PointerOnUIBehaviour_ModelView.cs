/*
 * Raises PointerEnter and PointerExit for hover over this element, and disabling it also raises
 * PointerExit, so listeners such as ModelViewerWindow clear their hover flag.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PointerOnUIBehaviour_ModelView : UIBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
    public event Action PointerEnter;
    public event Action PointerExit;

    public void OnPointerEnter(PointerEventData eventData)
    {
        PointerEnter?.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        PointerExit?.Invoke();
    }

    protected override void OnDisable()
    {
        PointerExit?.Invoke();
    }
}
