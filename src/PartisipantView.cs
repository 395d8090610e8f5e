/*
 * Row for one channel participant, set up through one of three entry points. Initialize serves the
 * channel list with local and mute-for-all toggles, InitializeForGroupWindow serves group members,
 * and InitializeForAddToGroupWindow serves picking members. Toggles are refreshed from the
 * participant with SetIsOnWithoutNotify, so refreshing never re-enters the handlers. Channels
 * whose name ends in ".World" get no mute toggles. Local mute goes through the communication
 * provider and is re-checked up to three times before the view is reset to the participant's
 * actual state.
 */
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Lanrolin;

public class PartisipantView : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _displayName;
    [SerializeField]
    private LanrolinToggle _isMuted;
    [SerializeField]
    private LanrolinToggle _isMutedForAll;

    [Header("Only for group window")]
    [SerializeField]
    private Image _profileImage;
    [SerializeField]
    private LanrolinToggle _addRemoveToggle;
    [SerializeField]
    private LanrolinButton _teleportToMeButton;
    [SerializeField]
    private GameObject _goToDirectChatWindow;

    private LanrolinChannelParticipant _participant;
    private ICommunicationProvider _communicationProvider;
    private bool _localMuteBlock;
    private Action _showProfileCallback;
    private Visitor _visitor;

    public LanrolinChannelParticipant Participant => _participant;
    /// <summary>
    /// The setter assigns isOn with notification, so the add/remove toggle's listeners run.
    /// </summary>
    public bool IsAddToGroupToggleEnabled { get => _addRemoveToggle.isOn; set => _addRemoveToggle.isOn = value; }

    public void Initialize(LanrolinChannelParticipant participant, ICommunicationProvider communicationProvider, Action showProfileCallback)
    {
        _participant = participant;
        _displayName.text = participant.AccountDisplayName;
        _communicationProvider = communicationProvider;
        _showProfileCallback = showProfileCallback;

        _isMuted.onValueChanged.AddListener(OnLocalMuteChangeClick);
        _isMutedForAll.onValueChanged.AddListener(OnMuteForAllChangeClick);
        UpdateTogglesView();
    }

    public void UpdateTogglesView()
    {
        if (_participant.ParentChannelName.EndsWith(".World"))
        {
            _isMuted.gameObject.SetActive(false);
            _isMutedForAll.gameObject.SetActive(false);
            return;
        }

        _isMuted.SetIsOnWithoutNotify(_participant.LocalMute);
        _isMutedForAll.SetIsOnWithoutNotify(_participant.IsMutedForAll);
    }

    public void SetToggleInteractable(bool interactable)
    {
        _addRemoveToggle.interactable = interactable;
    }

    /// <summary>
    /// Sets the local mute toggle with notification, so after Initialize this goes through
    /// OnLocalMuteChangeClick and its retries. An equal value leaves the toggle and provider
    /// untouched.
    /// </summary>
    public void SetMuteStatus(bool muted)
    {
        if (_isMuted.isOn != muted)
        {
            _isMuted.isOn = muted;
        }
    }

    public async void InitializeForGroupWindow(LanrolinChannelParticipant participant, ICommunicationProvider communicationProvider, Action showProfileCallback, bool isSelf, UnityAction<bool> addRemoveCallback, bool forGroupAdmin)
    {
        _participant = participant;
        _displayName.text = participant.AccountDisplayName;
        _communicationProvider = communicationProvider;
        _showProfileCallback = showProfileCallback;

        // In the admin view the _isMuted toggle sends mute-for-all for this member, and the
        // add/remove toggle reports membership changes to addRemoveCallback.
        if (forGroupAdmin)
        {
            _addRemoveToggle.onValueChanged.AddListener(addRemoveCallback);
            // The group admin view swaps the local mute behaviour for mute-for-all; the listener
            // added below, once the visitor is found, is on onValueChanged, so any earlier listener
            // there stays.
            _isMuted.onToggleValueChanged.RemoveAllListeners();

            // Polls every 100 ms until the visitor for this account exists, or the view is destroyed.
            while (_visitor == null)
            {
                // Unity's overloaded equality makes a destroyed view compare equal to null, which
                // ends the polling.
                if (this == null)
                    return;
                _visitor = ExhibitionBehaviour.Instance.GetVisitorByCommunicationId(_participant.AccountName);
                await Task.Delay(100);
            }

            // Both of these listeners use _visitor, so they are added only after the loop has
            // found it.
            _isMuted.onValueChanged.AddListener(OnMuteForAllInGroupChangeClick);
            _teleportToMeButton.onClick.AddListener(() => ExhibitionBehaviour.Instance.SendTeleportToAdmin(_visitor.Profile.RemoteId));

            UpdateViewForGroup();
        }
        else
        {
            _addRemoveToggle.gameObject.SetActive(false);
            _isMuted.gameObject.SetActive(false);
            _teleportToMeButton.gameObject.SetActive(false);
            // Non-admins see no group controls, and the direct chat button is hidden on the user's
            // own row.
            _goToDirectChatWindow.SetActive(isSelf == false);
        }
    }

    public void InitializeForAddToGroupWindow(LanrolinChannelParticipant participant, ICommunicationProvider communicationProvider, Action showProfileCallback, Action<bool> onAddStatusChanged)
    {
        _participant = participant;
        _displayName.text = participant.AccountDisplayName;
        _communicationProvider = communicationProvider;
        _showProfileCallback = showProfileCallback;

        _addRemoveToggle.onValueChanged.AddListener((bool status) => onAddStatusChanged.Invoke(status));
    }

    private void UpdateViewForGroup()
    {
        // Shows the member as in the group without calling addRemoveCallback.
        _addRemoveToggle.SetIsOnWithoutNotify(true);
    }

    public void OnDirrectChatClick()
    {
        _communicationProvider.ActivateDirrectChannel(_participant);
    }

    public void OnShowProfileClick()
    {
        _showProfileCallback?.Invoke();
    }

    /// <summary>
    /// Example: turning the toggle on calls SetLocalMuteChannelParticipant, waits 500 ms and checks
    /// LocalMute, at most three times (about 1.5 s). UpdateTogglesView then shows whatever state
    /// was reached. While this runs, _localMuteBlock makes further toggle changes return at once.
    /// </summary>
    private async void OnLocalMuteChangeClick(bool muted)
    {
        if (_localMuteBlock)
        {
            return;
        }

        _localMuteBlock = true;

        if (_participant.ParentChannelName.EndsWith(".World"))
        {
            _localMuteBlock = false;
            return;
        }

        int count = 0;
        while (_participant.LocalMute != muted && count < 3)
        {
            _communicationProvider.SetLocalMuteChannelParticipant(_participant, muted);
            await Task.Delay(500);
            count++;
        }
        UpdateTogglesView();

        _localMuteBlock = false;
    }

    /// <summary>
    /// Clicking this toggle sends nothing, and the view is put back to the participant's
    /// IsMutedForAll.
    /// </summary>
    private void OnMuteForAllChangeClick(bool muted)
    {
        UpdateTogglesView();
    }

    private async void OnMuteForAllInGroupChangeClick(bool muted)
    {
        if (muted)
        {
            ExhibitionBehaviour.Instance.SendMuteForAll(_visitor.Profile.RemoteId);
        }
        else
        {
            ExhibitionBehaviour.Instance.SendUnmuteForAll(_visitor.Profile.RemoteId);
        }

        UpdateViewForGroup();
    }
}
