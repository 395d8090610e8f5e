/*
 * Fills a window with one user's profile and offers actions on that user. Initialize stores the
 * profile and a close callback, writes the text fields, hides social buttons whose links are
 * empty, loads the photo or an initial-letter placeholder, and sets up the favorite toggle and
 * admin controls. Adding a favorite asks for confirmation, updates the cloud provider's favorites
 * list, then reruns Initialize so the toggle shows the new state. Admin actions send mute, kick,
 * teleport and sit requests keyed by the profile. Closing disposes the photo, stops sitting the
 * visitor and destroys the window, whose OnDestroy runs the stored callback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using LanrolinSDK;
using System;
using System.Threading.Tasks;

public class VisitorProfileWindow : UICanvasResizableWindow
{
    #region Field

    [SerializeField] private LanrolinToggle _favoriteToggle;
    [SerializeField] private TextMeshProUGUI _displayNameTextField;
    [SerializeField] private TextMeshProUGUI _companyTextField;
    [SerializeField] private TextMeshProUGUI _jobPostTextField;
    [SerializeField] private TextMeshProUGUI _countryCityTextField;
    [SerializeField] private TextMeshProUGUI _aboutTextField;
    [SerializeField] private TextMeshProUGUI _phoneTextField;
    [SerializeField] private TextMeshProUGUI _mailTextField;
    [SerializeField] private TextMeshProUGUI _siteTextField;
    [SerializeField] private Image _photo;
    [SerializeField] private TextMeshProUGUI _photoHack;
    [SerializeField] private GameObject _twitter;
    [SerializeField] private GameObject _discord;
    [SerializeField] private GameObject _facebook;
    [SerializeField] private GameObject _instagram;
    [SerializeField] private GameObject _youtube;
    [SerializeField] private GameObject _linkedin;
    [SerializeField] private GameObject _telegram;
    [SerializeField] private GameObject _vk;

    [SerializeField] private GameObject _adminControls;
    [SerializeField] private LanrolinToggle _muteForAllToggle;
    [SerializeField] private LanrolinButton _refreshButton;

    /// <summary>
    /// Set by Initialize and invoked from OnDestroy, so it runs however the window gets destroyed,
    /// not only through OnCloseClick.
    /// </summary>
    private Action _onDestroy;
    UserProfile _profile;
    private ImageResource _photoResource;

    /// <summary>
    /// Set by Admin_Refresh and cleared by the mute status callback; the refresh loop polls it.
    /// </summary>
    private bool m_refreshing;

    #endregion

    #region Public methods

    /// <summary>
    /// Runs as async void, so callers cannot await it; the favorite and admin setup below happens
    /// only after the photo load, if any, completes. It must run before any handler, since all of
    /// them read _profile.
    /// </summary>
    public async void Initialize(UserProfile profile, Action onDestroy)
    {
        _profile = profile;
        _onDestroy = onDestroy;

        _displayNameTextField.text = profile.DisplayName;
        _companyTextField.text = profile.organization;
        _jobPostTextField.text = profile.job_post;

        // With either part empty the two are joined without a separator, e.g. only a city gives
        // "Paris"; with both set the result is "France, Paris".
        if (string.IsNullOrEmpty(profile.country) || string.IsNullOrEmpty(profile.city))
            _countryCityTextField.text = profile.country + profile.city;
        else
            _countryCityTextField.text = profile.country + ", " + profile.city;

        _aboutTextField.text = profile.about;
        _phoneTextField.text = profile.phone;
        _mailTextField.text = profile.email;
        _siteTextField.text = profile.web;

        // Buttons are only deactivated here, never reactivated, so a rerun of Initialize leaves
        // hidden ones hidden.
        if (String.IsNullOrEmpty(profile.twitter))
            _twitter.SetActive(false);
        if (String.IsNullOrEmpty(profile.discord))
            _discord.SetActive(false);
        if (String.IsNullOrEmpty(profile.facebook))
            _facebook.SetActive(false);
        if (String.IsNullOrEmpty(profile.instagram))
            _instagram.SetActive(false);
        if (String.IsNullOrEmpty(profile.youtube))
            _youtube.SetActive(false);
        if (String.IsNullOrEmpty(profile.linkedin))
            _linkedin.SetActive(false);
        if (String.IsNullOrEmpty(profile.telegram))
            _telegram.SetActive(false);
        if (String.IsNullOrEmpty(profile.vkontakte))
            _vk.SetActive(false);

        // A URL equal to the bare cloud API link counts as no photo; then the image turns
        // transparent when there is no first name, or is tinted and labelled with the first
        // letter.
        if (string.IsNullOrEmpty(profile.photo_url) || profile.photo_url == LanrolinApplication.CLOUD_API_LINK)
        {
            if (string.IsNullOrEmpty(profile.first_name))
                _photo.color = new Color(0, 0, 0, 0);
            else
            {
                _photo.color = new Color(0.33333334f, 0.09019608f, 0.43529412f, 255f);
                _photoHack.text = profile.first_name[0].ToString();
            }
        }
        else
        {
            // The photo loads only on the first call; a rerun after adding a favorite keeps the
            // sprite already set.
            if (_photoResource == null)
            {
                _photoResource = new ImageResource();
                _photoResource.Initialize(profile.photo_url);
                _photo.sprite = await _photoResource.GetPlayable() as Sprite;
            }

        }

        // On the user's own profile the favorite toggle is hidden and the admin controls are not
        // switched on.
        if (Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.Profile.CommunicationId == profile.CommunicationId)
            _favoriteToggle.gameObject.SetActive(false);
        else
        {
            if (Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.Profile.IsExhibitionAdmin)
            {
                _adminControls.SetActive(true);
            }

            // The toggle is set without notify so that setup does not fire the listener; the
            // listener is added only while the user is not yet a favorite, and once found the
            // toggle is locked on.
            if (Singleton<LanrolinApplication>.Instance.CloudProvider.FavoriteUsers.Find(c => c.user_id == profile.user_id) == null)
            {
                _favoriteToggle.SetIsOnWithoutNotify(false);
                _favoriteToggle.onValueChanged.AddListener(OnAddUserToFavoriteClick);
            }
            else
            {
                _favoriteToggle.SetIsOnWithoutNotify(true);
                _favoriteToggle.interactable = false;
            }
        }

    }
    /// <summary>
    /// The added flag is not read; any change of the toggle asks the question. Declining runs an
    /// empty action, so the toggle keeps the state the user gave it.
    /// </summary>
    private void OnAddUserToFavoriteClick(bool added)
    {
        Singleton<ExhibitionBehaviour>.Instance.UI.ShowQuestion("Add user to favorite?", async () =>
        {
            await Singleton<LanrolinApplication>.Instance.CloudProvider.AddUserToFavorite(_profile.user_id, _profile.DisplayName, "");
            await Singleton<LanrolinApplication>.Instance.CloudProvider.UpdateFavoriteUsersList();

            // With the refreshed list the user is now found, so this call sets the toggle on and
            // non-interactable.
            Initialize(_profile, _onDestroy);
        }, () => { });
    }
    /// <summary>
    /// The photo resource is released before destruction; Destroy then triggers OnDestroy and the
    /// stored callback.
    /// </summary>
    public void OnCloseClick()
    {
        if (_photoResource != null)
            _photoResource.Dispose();

        Singleton<ExhibitionBehaviour>.Instance.StopSitVisitor(_profile);

        Destroy(gameObject);
    }

    protected void OnDestroy()
    {
        _onDestroy?.Invoke();
    }

    /// <summary>
    /// Each social handler opens the profile's stored link; buttons for empty links were hidden by
    /// Initialize.
    /// </summary>
    public void OnTwittwerClick()
    {
        Application.OpenURL(_profile.twitter);
    }
    public void OnDiscordClick()
    {
        Application.OpenURL(_profile.discord);
    }
    public void OnFacebookClick()
    {
        Application.OpenURL(_profile.facebook);
    }
    public void OnInstagramClick()
    {
        Application.OpenURL(_profile.instagram);
    }
    public void OnYoutubeClick()
    {
        Application.OpenURL(_profile.youtube);
    }
    public void OnLinkedinClick()
    {
        Application.OpenURL(_profile.linkedin);
    }
    public void OnTelegramClick()
    {
        Application.OpenURL(_profile.telegram);
    }
    public void OnVKClick()
    {
        Application.OpenURL(_profile.vkontakte);
    }

    // ADMIN PART

    public async void Admin_Refresh()
    {
        // The button stays disabled until the callback reports the mute state, which the loop
        // below checks every 100 ms.
        _refreshButton.interactable = false;
        m_refreshing = true;

        Singleton<ExhibitionBehaviour>.Instance.UpdateMuteStatus(_profile.RemoteId, delegate (bool muted) {
            // Only shown: the toggle's change handler would send mute or unmute for everyone again.
            _muteForAllToggle.SetIsOnWithoutNotify(muted);
            m_refreshing = false;
        });

        while (m_refreshing)
            await Task.Delay(100);

        _refreshButton.interactable = true;
    }

    public void Admin_OnMuteForAllToggleChanged(bool muted)
    {
        if (muted)
            Singleton<ExhibitionBehaviour>.Instance.SendMuteForAll(_profile.RemoteId);
        else
            Singleton<ExhibitionBehaviour>.Instance.SendUnmuteForAll(_profile.RemoteId);
    }

    public void Admin_OnKickVisitorClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.SendKick(_profile.RemoteId);
    }

    /// <summary>
    /// Moves the local visitor to this profile's visitor transform, the reverse of the request that
    /// brings the visitor to the admin.
    /// </summary>
    public void Admin_OnTeleportToVisitorClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.TeleportTo(_profile.Visitor.transform);
    }

    public void Admin_OnTeleportVisitorToMeClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.SendTeleportToAdmin(_profile.RemoteId);
    }

    /// <summary>
    /// Sitting started here is stopped by OnCloseClick when the window closes.
    /// </summary>
    public void Admin_OnSitVisitorClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.StartSitVisitor(_profile);
    }

    #endregion
}
