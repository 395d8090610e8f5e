using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// A toggle that also reports itself when its value changes, so one handler can serve several
/// toggles. Toggles listed in the group are switched off when this one is switched on, as tabs
/// are; a click on a switched-on toggle of a group leaves it on.
/// </summary>
public class LanrolinToggle : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private bool _isOn;
    [SerializeField] private LanrolinToggle[] _group;

    public bool interactable = true;
    public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
    public UnityEvent<LanrolinToggle> onToggleValueChanged = new UnityEvent<LanrolinToggle>();

    public bool isOn
    {
        get { return _isOn; }
        set { Set(value, true); }
    }

    public void SetIsOnWithoutNotify(bool value)
    {
        Set(value, false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!interactable || (_isOn && _group != null && _group.Length > 0))
        {
            return;
        }

        isOn = !_isOn;
    }

    private void Set(bool value, bool notify)
    {
        if (_isOn == value)
        {
            return;
        }

        _isOn = value;
        if (value && _group != null)
        {
            foreach (var other in _group)
            {
                if (other != this)
                {
                    other.Set(false, notify);
                }
            }
        }

        if (notify)
        {
            onValueChanged.Invoke(value);
            onToggleValueChanged.Invoke(this);
        }
    }
}
