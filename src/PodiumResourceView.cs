/*
 * Row for one model resource in the podium settings window. Its toggle selects the resource
 * through SetSelectStatus, and selection changes from elsewhere are mirrored without notification.
 * Load progress and errors drive a loading indicator and turn the name red. The parent window
 * shows the animation button, and the row hides it whenever the resource is deselected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PodiumResourceView : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _resourceNameField;
    [SerializeField]
    private LanrolinToggle _selectedToggle;
    [SerializeField]
    private GameObject _loadingAnimation;
    [SerializeField]
    private GameObject _animationButton;

    private PodiumSettingsWindow _parentWindow;
    public ModelResource Resource { get; private set; }

    public void Initialize(PodiumSettingsWindow parentWindow, MediaResource resource)
    {
        _parentWindow = parentWindow;
        // Initialize expects a ModelResource, since the load events are subscribed through this
        // cast and OnDestroy unsubscribes through it too.
        Resource = resource as ModelResource;

        _resourceNameField.text = resource.Name;
        _selectedToggle.isOn = resource.IsSelected;

        _selectedToggle.onValueChanged.AddListener(OnSelectedChange);

        resource.SelectStatusChanged += SetSelectedFromRemote;
        Resource.ErrorEvent += _resource_ErrorEvent;
        Resource.ProgressProcessEvent += _resource_ProgressProcessEvent;
        Resource.LoadedEvent += _resource_LoadedEvent;
    }

    public void ActivateAnimationButton()
    {
        _animationButton.SetActive(true);
    }

    private void _resource_LoadedEvent()
    {
    }

    /// <summary>
    /// Example: progress 0.4 shows the indicator, and exactly 1 hides it.
    /// </summary>
    private void _resource_ProgressProcessEvent(float progress)
    {
        if (!_loadingAnimation.activeInHierarchy && progress < 1f)
        {
            _loadingAnimation.SetActive(true);
        }
        if (progress == 1f)
        {
            _loadingAnimation.SetActive(false);
        }
    }

    private void _resource_ErrorEvent(string error)
    {
        _loadingAnimation.SetActive(false);
        _resourceNameField.color = Color.red;
    }

    private void SetSelectedFromRemote(MediaResource resource, bool value)
    {
        if (!value)
        {
            _animationButton.SetActive(false);
        }
        if (_selectedToggle.isOn == value)
        {
            return;
        }

        // Set without notification so a change arriving from the resource is not sent back through
        // OnSelectedChange.
        _selectedToggle.SetIsOnWithoutNotify(value);
    }

    private void OnRepeatableChange(bool value)
    {

    }

    private void OnSelectedChange(bool value)
    {
        // While the podium loads a model, the click is undone by restoring the toggle to the
        // resource's current selection.
        if (_parentWindow.CanChangeModel() == false)
        {
            _selectedToggle.SetIsOnWithoutNotify(Resource.IsSelected);
            return;
        }

        if (!value)
        {
            _animationButton.SetActive(false);
        }
        Resource.SetSelectStatus(value);
    }

    public void OnAnimationButtonClick()
    {
        _parentWindow.OnActivateAnimationListWindowClick();
    }

    private void OnDestroy()
    {
        Resource.SelectStatusChanged -= SetSelectedFromRemote;
        Resource.ErrorEvent -= _resource_ErrorEvent;
        Resource.ProgressProcessEvent -= _resource_ProgressProcessEvent;
        Resource.LoadedEvent -= _resource_LoadedEvent;

    }
}
