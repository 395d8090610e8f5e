using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Lanrolin.Network;
using TriLibCore.Extensions;
using UnityEngine;

/// <summary>
/// A stand's podium: shows one of its models, shared with the other visitors while sharing is on.
/// The shared state is the share mode, the chosen model and its animation; the model's rotation is
/// shared by PodiumModelViewSynchronizer through MODEL_TRANSFORM.
/// </summary>
public class ModelPodium : NetworkContent
{
    [SerializeField] private int _slot;
    [SerializeField] private Transform _modelPlace;
    [SerializeField] private PodiumSettingsWindow _settingsWindowPrefab;
    [SerializeField] private ModelViewerWindow _modelViewer;
    [SerializeField] private ArmamentPage _armamentPage;

    private readonly PodiumModelViewSynchronizer _synchronizer = new PodiumModelViewSynchronizer();
    private List<MediaResource> _resources = new List<MediaResource>();
    private PodiumSettingsWindow _settingsWindow;
    private MediaResource _shownResource;
    private GameObject _model;
    private AnimationExtension _animations;
    private AnimationInfo _animationInfo;
    private AnimationInfo _receivedAnimationInfo;
    private int _loadingCount;
    private bool _isAdmin;
    private bool _receiving;

    public event Action<MediaResource, AnimationExtension> ResourceChangedEvent;

    public bool IsModelLoading => _loadingCount > 0;

    private async void Start()
    {
        _modelViewer.Initialize(Singleton<ExhibitionBehaviour>.Instance.UI);
        await ReloadResources();
    }

    private void Update()
    {
        _synchronizer.Update();
    }

    /// <summary>
    /// The models of this podium's slot of the stand. Models already listed keep their state, so
    /// the shown one stays unless it was removed.
    /// </summary>
    public async Task ReloadResources()
    {
        LanrolinCloudProvider cloud = LanrolinApplication.Instance.CloudProvider;
        StandData stand = await cloud.TryGetStandData(ParentZone.Id);
        _isAdmin = cloud.LocalUserProfile.IsExhibitionAdmin || stand != null && stand.current_user_stand_admin;
        List<MediaGalery3D> podiums = await cloud.TryGetPodiums(ParentZone.Id);
        var resources = new List<MediaResource>();
        foreach (MediaObject3D item in _slot < podiums.Count ? await cloud.TryGetPodiumObjects(podiums[_slot].id) : new List<MediaObject3D>())
        {
            MediaResource resource = _resources.Find(r => r.URI == item.url);
            if (resource == null)
            {
                resource = new ModelResource();
                resource.Initialize(new MediaObject2D { url = item.url, name = item.name });
                resource.SelectStatusChanged += Resource_SelectStatusChanged;
            }
            resources.Add(resource);
        }

        foreach (MediaResource old in _resources)
        {
            if (!resources.Contains(old))
            {
                old.SetSelectStatus(false);
                old.Dispose();
            }
        }
        _resources = resources;
        if (_settingsWindow != null && _settingsWindow.IsOpened)
        {
            OnSettingsClick();
        }
    }

    /// <summary>
    /// A new window each time, so that it lists the models as they are now; it learns the shown
    /// model through ResourceChangedEvent.
    /// </summary>
    public void OnSettingsClick()
    {
        if (_settingsWindow != null)
        {
            Destroy(_settingsWindow.gameObject);
        }
        _settingsWindow = Instantiate(_settingsWindowPrefab, transform);
        _settingsWindow.Initialize(this, _resources);
        _settingsWindow.InitializeUIRuleFilter(_isAdmin);
        _settingsWindow.OpenWindow();
        if (_shownResource != null)
        {
            ResourceChangedEvent?.Invoke(_shownResource, _animations);
        }
    }

    /// <summary>
    /// The viewer gets a copy, as it strips the model of what makes it turn on the podium.
    /// </summary>
    public void OnOpenModelViewerClick()
    {
        _modelViewer.OpenWindow();
        _modelViewer.SetModel(this, Instantiate(_model, null), _armamentPage);
    }

    public void OnChangeShareModeClick(bool value)
    {
        _enableNetworkSynchronization = value;
        if (!_receiving)
        {
            SynchronizeState();
        }
    }

    public void OnUploadFileClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.UI.ShowUploadFileWindow("3d", ParentZone.Id, _slot);
    }

    public void OnPlayingAnimationStateSwitch(bool isPlaying)
    {
        ApplyAnimation(_animationInfo.ActiveAnimationName, isPlaying ? LanrolinAnimationState.Playing : LanrolinAnimationState.Paused);
    }

    public void OnStopAnimationClick()
    {
        ApplyAnimation(_animationInfo.ActiveAnimationName, LanrolinAnimationState.Stopped);
    }

    public void OnAnimationClick(AnimationState animation, int index)
    {
        ApplyAnimation(animation.name, LanrolinAnimationState.Playing);
    }

    /// <summary>
    /// Share mode, the chosen model's place in the list (-1 for none), then the shown model's clip
    /// name (empty without one) and animation state.
    /// </summary>
    public override byte[] Serialize()
    {
        bool animated = _animations != null && _shownResource.IsSelected;
        var stream = new NetworkStream();
        stream.SendNextBool(_enableNetworkSynchronization);
        stream.SendNextInt(_resources.FindIndex(r => r.IsSelected));
        stream.SendNext(Encoding.UTF8.GetBytes(animated ? _animationInfo.ActiveAnimationName : string.Empty));
        stream.SendNextInt((int)(animated ? _animationInfo.AnimationState : LanrolinAnimationState.Stopped));
        byte[] result = stream.ToArray();
        stream.Dispose();
        return result;
    }

    /// <summary>
    /// Followed only while the sender shares; what it changes here is not sent back.
    /// </summary>
    public override void Deserialize(ArraySegment<byte> data, int offset)
    {
        var stream = new NetworkStream(data.Array, data.Offset + offset);
        bool sharing = stream.ReceiveNextBool();
        int selected = stream.ReceiveNextInt();
        string clip = Encoding.UTF8.GetString(stream.ReceiveNext());
        var state = (LanrolinAnimationState)stream.ReceiveNextInt();
        stream.Dispose();

        _receiving = true;
        _enableNetworkSynchronization = sharing;
        if (_settingsWindow != null)
        {
            _settingsWindow.StandScreenGalery_OnSynchronizationChanged(sharing);
        }
        if (sharing)
        {
            _receivedAnimationInfo = clip.Length > 0 ? new AnimationInfo { HasAnimation = true, ActiveAnimationName = clip, AnimationState = state } : null;
            for (int i = 0; i < _resources.Count; i++)
            {
                _resources[i].SetSelectStatus(i == selected);
            }
            if (_receivedAnimationInfo != null && _animations != null && _resources.IndexOf(_shownResource) == selected)
            {
                ApplyAnimation(clip, state);
                _receivedAnimationInfo = null;
            }
        }
        _receiving = false;
    }

    /// <summary>
    /// MODEL_TRANSFORM: the zone hands the podium's part of the message here.
    /// </summary>
    public override void UpdateView(ArraySegment<byte> data, int offset)
    {
        _synchronizer.ReceiveModelTransform(data.Array, data.Offset + offset);
    }

    /// <summary>
    /// One model at a time: choosing one drops the others' choice, and a model whose choice was
    /// dropped while it loaded is not shown.
    /// </summary>
    private async void Resource_SelectStatusChanged(MediaResource resource, bool selected)
    {
        if (!selected)
        {
            if (resource == _shownResource)
            {
                ShowModel(null, null);
            }
            if (!_resources.Exists(r => r.IsSelected))
            {
                ShareState();
            }
            return;
        }

        foreach (MediaResource other in _resources)
        {
            if (other != resource)
            {
                other.SetSelectStatus(false);
            }
        }
        ShareState();

        _loadingCount++;
        var model = (GameObject)await resource.GetPlayable();
        _loadingCount--;
        if (model != null && resource.IsSelected)
        {
            ShowModel(resource, model);
        }
        else if (model != null)
        {
            Destroy(model);
        }
    }

    /// <summary>
    /// A model with clips starts stopped on the first one, unless a shared state said otherwise.
    /// </summary>
    private void ShowModel(MediaResource resource, GameObject model)
    {
        if (_model != null)
        {
            Destroy(_model);
        }
        _shownResource = resource;
        _model = model;
        _animations = null;
        if (model != null)
        {
            model.transform.SetParent(_modelPlace, false);
            _synchronizer.Initialize(this, model);
            Animation animation = model.GetComponent<Animation>();
            if (animation != null)
            {
                _animationInfo = _receivedAnimationInfo ?? new AnimationInfo
                {
                    HasAnimation = true,
                    ActiveAnimationName = animation.GetAllAnimationClips()[0].name,
                    AnimationState = LanrolinAnimationState.Stopped
                };
                _animations = new AnimationExtension(animation, _animationInfo);
            }
        }
        _receivedAnimationInfo = null;
        ResourceChangedEvent?.Invoke(resource, _animations);
    }

    private void ApplyAnimation(string clip, LanrolinAnimationState state)
    {
        _animationInfo.ActiveAnimationName = clip;
        _animationInfo.AnimationState = state;
        _animations.Apply(_animationInfo);
        ShareState();
    }

    private void ShareState()
    {
        if (_enableNetworkSynchronization && !_receiving)
        {
            SynchronizeState();
        }
    }
}
