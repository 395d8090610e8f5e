using TMPro;
using UnityEngine;

/// <summary>
/// One resource row in the gallery settings list: its name and whether the stand's screen shows it.
/// </summary>
public class GaleryResourceView : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _nameField;
    [SerializeField] private LanrolinToggle _selectedToggle;

    private MediaResource _resource;

    public void Initialize(MediaResource resource)
    {
        _resource = resource;
        _nameField.text = resource.Name;
        _selectedToggle.SetIsOnWithoutNotify(resource.IsSelected);
        _selectedToggle.onValueChanged.AddListener(OnSelectedChange);
        resource.SelectStatusChanged += Resource_SelectStatusChanged;
    }

    /// <summary>
    /// Only admins choose what the stand's screen shows; the others see the list.
    /// </summary>
    public void InitializeUIRuleFilter(bool admin)
    {
        _selectedToggle.interactable = admin;
    }

    /// <summary>
    /// The shown item stays chosen until another one is, so the screen is never left without one.
    /// </summary>
    private void OnSelectedChange(bool value)
    {
        if (value)
        {
            _resource.SetSelectStatus(true);
        }
        else
        {
            _selectedToggle.SetIsOnWithoutNotify(true);
        }
    }

    private void Resource_SelectStatusChanged(MediaResource resource, bool value)
    {
        _selectedToggle.SetIsOnWithoutNotify(value);
    }

    /// <summary>
    /// The resource outlives the row, so it must not call into a destroyed one.
    /// </summary>
    private void OnDestroy()
    {
        _resource.SelectStatusChanged -= Resource_SelectStatusChanged;
    }
}
