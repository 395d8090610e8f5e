/*
 * Settings window for a ModelPodium. It builds one PodiumResourceView per resource, mirrors the
 * podium's share mode, and shows the animation list for the model currently on the podium. The
 * podium's ResourceChangedEvent rebuilds that list and swaps in the AnimationExtension whose
 * StateChangedEvent drives the play toggle and row highlight. Play, stop and clip clicks are
 * forwarded to the podium instead of being applied here. OnDestroy removes both subscriptions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PodiumSettingsWindow : UICanvasResizableWindow
{
    [SerializeField]
    private PodiumResourceView _resourceViewPrefab;
    [SerializeField]
    private RectTransform _resourceViewContainer;
    [SerializeField]
    private GameObject _adminControlsBlock;
    [SerializeField]
    private LanrolinToggle _shareModeToggle;
    [SerializeField]
    private AnimationRow _animationPrefab;
    [SerializeField]
    private RectTransform _animationsContainer;
    [SerializeField]
    private LanrolinToggle _playSwitchToggle;
    [SerializeField]
    private GameObject _animationWindow;
    
    private ModelPodium _parentPodium;
    private List<PodiumResourceView> _resourceViews = new List<PodiumResourceView>();
    private AnimationExtension _currentAnimations;

    public void Initialize(ModelPodium podium, List<MediaResource> resources)
    {
        _parentPodium = podium;
        // The value is set before the listener is added, so the initial state does not call
        // OnChangeShareModeClick.
        _shareModeToggle.isOn = podium.EnableNetworkSynchronization;
        _shareModeToggle.onValueChanged.AddListener(podium.OnChangeShareModeClick);
        podium.ResourceChangedEvent += Resource_Changed;

        foreach (var item in resources)
        {
            var resourceView = Instantiate(_resourceViewPrefab, _resourceViewContainer);
            resourceView.Initialize(this, item);
            _resourceViews.Add(resourceView);
        }
    }

    protected void OnDestroy()
    {
        _parentPodium.ResourceChangedEvent -= Resource_Changed;
        if (_currentAnimations != null)
        {
            _currentAnimations.StateChangedEvent -= ActiveAnimation_StateChangedEvent;
        }
    }

    private void Resource_Changed(MediaResource resource, AnimationExtension animations)
    {
        // Each change first drops the old list, handler and play state. A null animations means
        // the new model has none.
        CleareAnimationList();
        if (_currentAnimations != null)
        {
            _currentAnimations.StateChangedEvent -= ActiveAnimation_StateChangedEvent;
        }
        _currentAnimations = null;
        _playSwitchToggle.SetIsOnWithoutNotify(false);
        if (animations == null)
        {
            return;
        }

        _currentAnimations = animations;

        _currentAnimations.StateChangedEvent += ActiveAnimation_StateChangedEvent;

        // resource must match a row built in Initialize, since First throws when nothing matches.
        // That row's animation button appears only when there is at least one clip.
        PodiumResourceView view = _resourceViews.First(v => v.Resource.IsEqual(resource));
        if (_currentAnimations.AnimationsCount > 0)
        {
            view.ActivateAnimationButton();
        }

        CreateAnimationList();
    }

    public void OnCloseClick()
    {
        CloseWindow();
    }

    public void StandScreenGalery_OnSynchronizationChanged(bool value)
    {
        // Sets isOn with notification, so the podium's OnChangeShareModeClick also runs for the
        // new value.
        _shareModeToggle.isOn = value;
    }

    public void InitializeUIRuleFilter(bool admin)
    {
        _adminControlsBlock.SetActive(admin);
    }

    public bool CanChangeModel()
    {
        // Rows call this before changing selection. It returns false while the podium is loading a
        // model.
        return _parentPodium.IsModelLoading == false;
    }

    [ContextMenu("UploadFile")]
    public void OnUploadFileClick()
    {
        _parentPodium.OnUploadFileClick();
    }

    public void OnPlayingAnimationStateSwitch(bool isPlaying)
    {
        _parentPodium.OnPlayingAnimationStateSwitch(isPlaying);
    }

    public void OnStopAnimationClick()
    {
        _parentPodium.OnStopAnimationClick();
    }

    public void OnActivateAnimationListWindowClick()
    {
        _animationWindow.SetActive(true);
    }

    private void CreateAnimationList()
    {
        foreach (var animation in _currentAnimations)
        {
            // The row matching CurrentPlayedAnimation starts highlighted.
            Instantiate(_animationPrefab, _animationsContainer).Initialize(
                animation: animation,
                clickCallback: Animatiom_Click,
                highlight: _currentAnimations.CurrentPlayedAnimation.name == animation.name);
        }
    }

    private void Animatiom_Click(AnimationState animation, int index)
    {
        _parentPodium.OnAnimationClick(animation, index);
    }

    private void ActiveAnimation_StateChangedEvent(AnimationInfo animationInfo)
    {
        // Set without notification so syncing the toggle does not fire its listeners. Each child
        // must hold an AnimationRow.
        _playSwitchToggle.SetIsOnWithoutNotify(animationInfo.AnimationState == LanrolinAnimationState.Playing);

        for (int i = 0; i < _animationsContainer.childCount; i++)
        {
            _animationsContainer.GetChild(i).GetComponent<AnimationRow>().SetHighlightByAnimationName(animationInfo.ActiveAnimationName);
        }
    }

    private void CleareAnimationList()
    {
        // Destroy is deferred, so the loop sees a fixed childCount. DetachChildren empties the
        // container at once, so the rows added right after are the only children.
        for (int i = 0; i < _animationsContainer.childCount; i++)
        {
            Destroy(_animationsContainer.GetChild(i).gameObject);
        }
        _animationsContainer.DetachChildren();
    }
}
