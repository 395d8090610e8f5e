using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// A button: a click calls the listeners while it is interactable.
/// </summary>
public class LanrolinButton : MonoBehaviour, IPointerClickHandler
{
    public bool interactable = true;
    public UnityEvent onClick = new UnityEvent();

    public void OnPointerClick(PointerEventData eventData)
    {
        if (interactable)
        {
            onClick.Invoke();
        }
    }
}
