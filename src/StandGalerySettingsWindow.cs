/*
 * Settings panel for a screen gallery. It lists one view per media resource, passes share-mode
 * toggling and file uploads on to the parent gallery, and shows admin-only controls on request.
 * The gallery calls back through the StandScreenGalery_ methods to mirror its state without firing
 * listeners.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using TMPro;

public class StandGalerySettingsWindow : UICanvasResizableWindow
{
    [SerializeField]
    private GaleryResourceView _resourceViewPrefab;
    [SerializeField]
    private RectTransform _resourceViewContainer;

    [SerializeField]
    private GameObject _adminControlsBlock;

    [SerializeField]
    private LanrolinToggle _shareModeToggle;
    [SerializeField]
    private LanrolinToggle _repeatAllToggle;
    [SerializeField]
    private TMP_Dropdown _switchResourceTimeDropdown;

    private StandScreenGalery _parentGalery;

    private List<GaleryResourceView> _resourceViews = new List<GaleryResourceView>();

    public void Initialize(StandScreenGalery galery, List<MediaResource> resources, List<string> timerVariants)
    {
        _parentGalery = galery; 

        // isOn is set before the listener is added, so the starting value is not sent back to the
        // gallery.
        _shareModeToggle.isOn = galery.EnableNetworkSynchronization;
        _shareModeToggle.onValueChanged.AddListener(galery.OnChangeShareModeClick);

        // One view is created and initialized per resource and kept for InitializeUIRuleFilter.
        foreach (var resource in resources)
        {
            var instance = Instantiate(_resourceViewPrefab, _resourceViewContainer);
            instance.Initialize(resource);
            _resourceViews.Add(instance);
        }
    }

    [ContextMenu("UploadFile")]
    public void OnUploadFileClick()
    {
        _parentGalery.OnUploadFileClick();
    }

    public void OnCloseClick()
    {
        CloseWindow();
    }

    /// <summary>
    /// These setters use the WithoutNotify variants, so mirroring gallery state does not call back
    /// into the gallery.
    /// </summary>
    public void StandScreenGalery_OnSynchronizationChanged(bool value)
    {
        _shareModeToggle.SetIsOnWithoutNotify(value);
    }

    public void StandScreenGalery_OnRepeatableionChanged(bool value)
    {
        _repeatAllToggle.SetIsOnWithoutNotify(value);
    }

    public void StandScreenGalery_OnSwitchContentTimeChanged(int index)
    {
        _switchResourceTimeDropdown.SetValueWithoutNotify(index);
    }

    /// <summary>
    /// Only reaches views created by Initialize, so it needs to run after it.
    /// </summary>
    public void InitializeUIRuleFilter(bool admin)
    {
        _adminControlsBlock.SetActive(admin);

        foreach (var resourceView in _resourceViews)
        {
            resourceView.InitializeUIRuleFilter(admin);
        }
    }
}
