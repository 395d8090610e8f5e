using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrolin.Network;
using UnityEngine;

/// <summary>
/// A stand's screen gallery: pictures and PDF documents, with the page turns and the shown item
/// shared with the other visitors while sharing is on.
/// </summary>
public class StandScreenGalery : NetworkContent
{
    [SerializeField] private int _slot;
    [SerializeField] private StandGaleryPhotoPlayer _photoPlayer;
    [SerializeField] private StandGaleryPDFPlayer _pdfPlayer;
    [SerializeField] private StandGalerySettingsWindow _settingsWindowPrefab;
    [SerializeField] private StandGaleryFullscreenWindow _fullscreenWindow;
    [SerializeField] private RectTransform _screen;
    [SerializeField] private RectTransform[] _playersViews;

    private List<MediaResource> _resources = new List<MediaResource>();
    private StandGalerySettingsWindow _settingsWindow;
    private bool _isAdmin;
    private bool _receiving;

    private async void Start()
    {
        await ReloadResources();
    }

    /// <summary>
    /// The pictures and PDFs of this gallery's slot of the stand; other files are left out. Items
    /// already listed keep their state, and the first item is shown when none is chosen.
    /// </summary>
    public async Task ReloadResources()
    {
        LanrolinCloudProvider cloud = LanrolinApplication.Instance.CloudProvider;
        StandData stand = await cloud.TryGetStandData(ParentZone.Id);
        _isAdmin = cloud.LocalUserProfile.IsExhibitionAdmin || stand != null && stand.current_user_stand_admin;
        List<MediaGalery2D> galeries = await cloud.TryGetMediaGaleries(ParentZone.Id);
        var resources = new List<MediaResource>();
        foreach (MediaObject2D item in _slot < galeries.Count ? await cloud.TryGetMediaObjects(galeries[_slot].id) : new List<MediaObject2D>())
        {
            MediaResource resource = _resources.Find(r => r.URI == item.url);
            if (resource == null)
            {
                EScreenGaleryResourceType type = MediaResource.KnowResourceType(item.url);
                resource = type == EScreenGaleryResourceType.Image ? new ImageResource() : type == EScreenGaleryResourceType.PDF ? new PDFResource() : null;
                if (resource == null)
                {
                    continue;
                }
                resource.Initialize(item);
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
        if (_resources.Count > 0 && !_resources.Exists(r => r.IsSelected))
        {
            _receiving = true;
            _resources[0].SetSelectStatus(true);
            _receiving = false;
        }
        if (_settingsWindow != null && _settingsWindow.IsOpened)
        {
            OnSettingsClick();
        }
    }

    /// <summary>
    /// A new window each time, so that it lists the items as they are now.
    /// </summary>
    public void OnSettingsClick()
    {
        if (_settingsWindow != null)
        {
            Destroy(_settingsWindow.gameObject);
        }
        _settingsWindow = Instantiate(_settingsWindowPrefab, transform);
        _settingsWindow.Initialize(this, _resources, new List<string>());
        _settingsWindow.InitializeUIRuleFilter(_isAdmin);
        _settingsWindow.OpenWindow();
    }

    /// <summary>
    /// The players' views go to the fullscreen window and back to the stand's screen.
    /// </summary>
    public void OnFullscreenClick(bool fullscreen)
    {
        if (fullscreen)
        {
            _fullscreenWindow.OpenWindow();
            _fullscreenWindow.InitNewGalery(this, _playersViews);
        }
        else
        {
            foreach (RectTransform view in _playersViews)
            {
                view.SetParent(_screen, false);
            }
            _fullscreenWindow.CloseWindow();
        }
        _pdfPlayer.PageContainerChanged();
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
        Singleton<ExhibitionBehaviour>.Instance.UI.ShowUploadFileWindow("present", ParentZone.Id, _slot);
    }

    /// <summary>
    /// A page turn from the PDF player: shown here, and while sharing on every visitor's gallery.
    /// </summary>
    public void HandlePDFPlayerEvent_ScrollToPage(int pageIndex)
    {
        _pdfPlayer.ScrollTo(pageIndex);
        if (_enableNetworkSynchronization)
        {
            SendContentMessage(new List<byte>(_pdfPlayer.Serialize()));
        }
    }

    /// <summary>
    /// Share mode, the shown item's place in the list (-1 for none), the PDF page.
    /// </summary>
    public override byte[] Serialize()
    {
        var stream = new NetworkStream();
        stream.SendNextBool(_enableNetworkSynchronization);
        stream.SendNextInt(_resources.FindIndex(r => r.IsSelected));
        stream.SendNextInt(_pdfPlayer.PageIndex);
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
        _enableNetworkSynchronization = stream.ReceiveNextBool();
        int selected = stream.ReceiveNextInt();
        int page = stream.ReceiveNextInt();
        stream.Dispose();

        if (_settingsWindow != null)
        {
            _settingsWindow.StandScreenGalery_OnSynchronizationChanged(_enableNetworkSynchronization);
        }
        if (_enableNetworkSynchronization && selected >= 0 && selected < _resources.Count)
        {
            _receiving = true;
            _resources[selected].SetSelectStatus(true);
            _receiving = false;
            _pdfPlayer.ScrollTo(page);
        }
    }

    /// <summary>
    /// Another visitor's page turn, followed while sharing.
    /// </summary>
    public override void UpdateView(ArraySegment<byte> data, int offset)
    {
        if (_enableNetworkSynchronization)
        {
            _pdfPlayer.Deserialize(data.Array, data.Offset + offset);
        }
    }

    /// <summary>
    /// One item at a time; a new PDF opens on its first page.
    /// </summary>
    private async void Resource_SelectStatusChanged(MediaResource resource, bool selected)
    {
        if (!selected)
        {
            return;
        }
        foreach (MediaResource other in _resources)
        {
            if (other != resource)
            {
                other.SetSelectStatus(false);
            }
        }
        bool isPdf = resource is PDFResource;
        _photoPlayer.SetActiveWindow(!isPdf);
        _pdfPlayer.SetActiveWindow(isPdf);
        _pdfPlayer.ScrollTo(0);
        if (_enableNetworkSynchronization && !_receiving)
        {
            SynchronizeState();
        }

        if (isPdf)
        {
            await _pdfPlayer.LoadDocument((PDFResource)resource);
        }
        else
        {
            _pdfPlayer.Unload();
            await _photoPlayer.LoadImage((ImageResource)resource);
        }
    }
}
