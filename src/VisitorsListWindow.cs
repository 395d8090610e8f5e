/*
 * Lists the participants of the world channel, the current zone channel or the direct chats as
 * rows under one container, one tab at a time. Initialize subscribes to the communication
 * provider's connection events; each connected channel gets add, remove and update handlers bound,
 * which are unbound on leaving and on destroy. Any membership change in the channel of the active
 * tab clears the whole list and redraws it rather than editing single rows. Rows appear
 * asynchronously once a participant's visitor object exists, and _wallVersion lets ClearWall
 * discard rows still waiting. Opening redraws the current tab and closing clears the list.
 */
using UnityEngine;
using Lanrolin;
using LanrolinSDK;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;

public class VisitorsListWindow : UICanvasResizableWindow
{
    #region Field

    [SerializeField] private RectTransform _partisipantContainer;
    [SerializeField] private PartisipantView _partisipantViewPrefab;
    [SerializeField] private LanrolinToggle _globalChannelToggle;
    [SerializeField] private LanrolinToggle _concreteZoneChannelToggle;
    [SerializeField] private LanrolinToggle _dirrectChannelToggle;


    private ICommunicationProvider _communicationProvider;
    /// <summary>
    /// Null until a tab handler runs; the handlers compare against it to skip a redraw when the
    /// same tab is chosen again.
    /// </summary>
    private LanrolinToggle _currentActiveTab;
    private ExhibitionUI _parentUI;
    /// <summary>
    /// Null until the provider reports the world connection; PrintParticipant and
    /// PrintDirectChatHistory read its channel name and participants.
    /// </summary>
    private ILanrolinChannelSession _worldChannel;
    /// <summary>
    /// Set on joining a zone and set back to null on leaving it, which also ends pending removal
    /// waits for that zone.
    /// </summary>
    private ILanrolinChannelSession _concreteZoneChannel;
    // Bumped by ClearWall, so a row still waiting for its visitor is dropped once the list is cleared.
    private int _wallVersion;

    #endregion

    #region Public static methods or Unity Callbacks

    /// <summary>
    /// Must run before the window opens and before the provider raises its events, since OnDestroy
    /// and every handler use the fields set here. Both channel tabs stay hidden until their channel
    /// connects.
    /// </summary>
    public void Initialize(ExhibitionUI parent, ICommunicationProvider communicationProvider)
    {
        _parentUI = parent;

        _communicationProvider = communicationProvider;

        _communicationProvider.ConnectedToWorldEvent += OnConnectedToWorld;
        _communicationProvider.ConnectedToConcreteZoneEvent += OnConnectedToConcreteZone;
        _communicationProvider.LeaveConcreteZoneEvent += OnLeaveConcreteZone;

        _globalChannelToggle.gameObject.SetActive(false);
        _concreteZoneChannelToggle.gameObject.SetActive(false);

        _globalChannelToggle.onToggleValueChanged.AddListener(OnGlobalChannelTabClick);
        _concreteZoneChannelToggle.onToggleValueChanged.AddListener(OnConcreteZoneChannelTabClick);
        _dirrectChannelToggle.onToggleValueChanged.AddListener(OnDirrectHistoryTabClick);

        AfterOpen += VisitorsListWindow_AfterOpen;
        AfterClose += VisitorsListWindow_AfterClose;
    }

    /// <summary>
    /// Unbinds with the same method groups that were bound, so each -= removes exactly the handler
    /// added earlier.
    /// </summary>
    protected void OnDestroy()
    {
        _communicationProvider.ConnectedToWorldEvent -= OnConnectedToWorld;
        _communicationProvider.ConnectedToConcreteZoneEvent -= OnConnectedToConcreteZone;
        _communicationProvider.LeaveConcreteZoneEvent -= OnLeaveConcreteZone;

        AfterOpen -= VisitorsListWindow_AfterOpen;
        AfterClose -= VisitorsListWindow_AfterClose;

        if (_worldChannel != null)
            BindChannelSessionHandlers(false, _worldChannel);
        if (_concreteZoneChannel != null)
            BindChannelSessionHandlers(false, _concreteZoneChannel);
    }

    private void VisitorsListWindow_AfterClose()
    {
        ClearWall();
    }

    /// <summary>
    /// With no tab chosen yet, switching on the world tab triggers its click handler, which draws
    /// the list; before the world channel connects, its connection does that.
    /// </summary>
    private void VisitorsListWindow_AfterOpen()
    {
        if (_currentActiveTab == null)
        {
            if (_worldChannel != null)
                _globalChannelToggle.isOn = true;
            return;
        }
        if (_currentActiveTab == _globalChannelToggle)
        {
            PrintAllChannelParticipants(_worldChannel);
            return;
        }
        if (_currentActiveTab == _concreteZoneChannelToggle)
        {
            if (_concreteZoneChannel != null)
            {
                PrintAllChannelParticipants(_concreteZoneChannel);
                return;
            }
            else
            {
                // The zone tab was left chosen after leaving the zone; switching on the world tab
                // makes its handler clear and redraw.
                _globalChannelToggle.isOn = true;
                return;
            }
        }
        if (_currentActiveTab == _dirrectChannelToggle)
        {
            PrintDirectChatHistory();
            return;

        }
        // Reached only when the active tab is none of the three toggles.
        Debug.LogError("VisitorsListWindow_BeforeOpening Error");
    }

    #endregion

    #region tabs

    /// <summary>
    /// Each tab handler clears the list before drawing, and PrintAllChannelParticipants or
    /// PrintDirectChatHistory draws nothing while the window is closed.
    /// </summary>
    public void OnGlobalChannelTabClick(LanrolinToggle toggle)
    {
        if (_currentActiveTab == toggle)
            return;
        _currentActiveTab = toggle;
        ClearWall();
        PrintAllChannelParticipants(_worldChannel);
    }


    public void OnConcreteZoneChannelTabClick(LanrolinToggle toggle)
    {
        if (_currentActiveTab == toggle)
            return;
        _currentActiveTab = toggle;
        ClearWall();
        PrintAllChannelParticipants(_concreteZoneChannel);
    }

    public void OnDirrectHistoryTabClick(LanrolinToggle toggle)
    {
        if (_currentActiveTab == toggle)
            return;
        _currentActiveTab = toggle;
        ClearWall();
        PrintDirectChatHistory();
    }

    #endregion

    #region Channel events

    /// <summary>
    /// The field is cleared before unbinding, so a removal wait in progress for this zone stops at
    /// its next check.
    /// </summary>
    private void OnLeaveConcreteZone(ILanrolinChannelSession channel)
    {
        Debug.Log("VLW: OnLeaveConcreteZone " + channel.ChannelName);


        _concreteZoneChannel = null;
        BindChannelSessionHandlers(false, channel);

        _concreteZoneChannelToggle.gameObject.SetActive(false);
        if (_currentActiveTab == _concreteZoneChannelToggle)
        {
            // Setting isOn fires OnGlobalChannelTabClick, which clears the list and draws the
            // world participants.
            _globalChannelToggle.isOn = true;
        }
    }

    private void OnConnectedToConcreteZone(ILanrolinChannelSession channel)
    {
        Debug.Log("VLW: OnConnectedToConcreteZone " + channel.ChannelName);

        _concreteZoneChannel = channel;
        BindChannelSessionHandlers(true, channel);

        _concreteZoneChannelToggle.gameObject.SetActive(true);
    }

    /// <summary>
    /// Setting isOn may already fire OnGlobalChannelTabClick; the direct call then returns at its
    /// same-tab check, and it still draws the list when the toggle was already on and no change
    /// event fired.
    /// </summary>
    private void OnConnectedToWorld(ILanrolinChannelSession channel)
    {
        Debug.Log("VLW: OnConnectedToWorld");
        _worldChannel = channel;
        BindChannelSessionHandlers(true, channel);

        _globalChannelToggle.gameObject.SetActive(true);
        _globalChannelToggle.isOn = true;
        OnGlobalChannelTabClick(_globalChannelToggle);
    }

    #endregion


    #region Private methods

    private void BindChannelSessionHandlers(bool doBind, ILanrolinChannelSession channelSession)
    {
        if (doBind)
        {
            channelSession.OnAfterParticipantAdded += OnAfterParticipantAdded;
            channelSession.OnBeforeParticipantRemoved += OnBeforeParticipantRemoved;
            channelSession.OnParticipantValueUpdated += OnParticipantValueUpdated;
        }
        else
        {
            channelSession.OnAfterParticipantAdded -= OnAfterParticipantAdded;
            channelSession.OnBeforeParticipantRemoved -= OnBeforeParticipantRemoved;
            channelSession.OnParticipantValueUpdated -= OnParticipantValueUpdated;
        }
    }

    /// <summary>
    /// Only logs: no property change redraws the list, and LocalMute changes are not even logged.
    /// </summary>
    private void OnParticipantValueUpdated(LanrolinChannelParticipant participant, string valueName)
    {
        if (valueName == "LocalMute")
            return;

        Debug.LogWarning("Participant: " + participant.AccountName + " property changed: " + valueName);
    }

    private void OnAfterParticipantAdded(LanrolinChannelParticipant participant)
    {
        Debug.Log("VLW: OnAfterParticipantAdded");

        // A participant belongs to a session when its parent channel name contains the session's
        // name; the list is redrawn only when that session's tab is active, otherwise the event is
        // only logged.
        if (_worldChannel != null && participant.ParentChannelName.Contains(_worldChannel.ChannelName) && _currentActiveTab != null && _currentActiveTab == _globalChannelToggle)
        {
            ClearWall();
            PrintAllChannelParticipants(_worldChannel);
            return;
        }
        if (_concreteZoneChannel != null && participant.ParentChannelName.Contains(_concreteZoneChannel.ChannelName) && _currentActiveTab != null && _currentActiveTab == _concreteZoneChannelToggle)
        {
            ClearWall();
            PrintAllChannelParticipants(_concreteZoneChannel);
            return;
        }
        Debug.Log("VLW Participant " + participant.AccountDisplayName + " NOT ADDED to channel " + participant.ParentChannelName);
    }

    /// <summary>
    /// The event comes before removal, so the handler polls every 100 ms until the id has left
    /// Participants; redrawing sooner would draw the leaving participant again.
    /// </summary>
    private async void OnBeforeParticipantRemoved(LanrolinChannelParticipant participant)
    {
        Debug.Log("VLW: OnBeforeParticipantRemoved");

        if (_worldChannel != null && participant.ParentChannelName.Contains(_worldChannel.ChannelName) && _currentActiveTab != null && _currentActiveTab == _globalChannelToggle)
        {
            // No timeout: the wait ends only when the id disappears from the world channel.
            while (_worldChannel.Participants.ContainsKey(participant.ParticipantId))
                await Task.Delay(100);
            // Another tab chosen meanwhile has drawn its own list.
            if (_currentActiveTab != _globalChannelToggle)
                return;

            ClearWall();
            PrintAllChannelParticipants(_worldChannel);
            return;
        }

        if (_concreteZoneChannel != null && participant.ParentChannelName.Contains(_concreteZoneChannel.ChannelName) && _currentActiveTab != null && _currentActiveTab == _concreteZoneChannelToggle)
        {
            // Leaving the zone meanwhile clears the field and ends the wait; another tab chosen
            // meanwhile has drawn its own list.
            while (_concreteZoneChannel != null && _concreteZoneChannel.Participants.ContainsKey(participant.ParticipantId))
                await Task.Delay(100);
            if (_concreteZoneChannel == null || _currentActiveTab != _concreteZoneChannelToggle)
                return;

            ClearWall();
            PrintAllChannelParticipants(_concreteZoneChannel);
            return;
        }


        Debug.Log("Participant " + participant.AccountDisplayName + " NOT REMOVED from channel " + participant.ParentChannelName);
    }

    /// <summary>
    /// Direct participants are drawn only under the direct tab; any participant whose parent
    /// channel name does not contain the world channel's name is treated as a zone participant.
    /// Needs _worldChannel set.
    /// </summary>
    private void PrintParticipant(LanrolinChannelParticipant participant, bool dirrectParticipant = false)
    {
        Debug.Log("VLW: PrintParticipant _0");
        if (!IsOpened) return;

        Debug.Log("VLW: PrintParticipant _1");
        if (dirrectParticipant && _currentActiveTab == _dirrectChannelToggle)
        {
            PrintParticipantInternal(participant);
            return;
        }
        if (participant.ParentChannelName.Contains(_worldChannel.ChannelName))
        {
            if (_currentActiveTab != _globalChannelToggle) return;
        }
        else
        {
            if (_currentActiveTab != _concreteZoneChannelToggle) return;
        }

        PrintParticipantInternal(participant);
    }

    /// <summary>
    /// Waits up to 10 s, checking every 100 ms, for the participant's visitor object; nothing is
    /// drawn if it never appears, the participant leaves or the list is cleared meanwhile.
    /// </summary>
    private async void PrintParticipantInternal(LanrolinChannelParticipant participant)
    {
        Debug.Log("VLW: PrintParticipantInternal");
        // ClearWall increments the counter, so a mismatch after the wait means this row belongs to
        // a wiped list; e.g. version 3 captured, a tab switch makes it 4, and the row is dropped.
        int wallVersion = _wallVersion;
        int timeout = 10000;
        Visitor visitor = null;
        int timer = 0;
        // The visitor is read before each 100 ms delay, so even one available at once costs a
        // delay; at most 100 passes run.
        while (visitor == null && participant.IsAlive && timer < timeout)
        {
            visitor = participant.Visitor;
            await Task.Delay(100);
            timer += 100;
        }

        // If the visitor appears only on the 100th pass, timer is already 10000 and nothing is
        // drawn. Past this check the visitor is non-null, since the loop stopped for that reason.
        if (!participant.IsAlive || timer >= timeout || wallVersion != _wallVersion) return;

        // The local user gets no row, matched by SIP user name.
        if (visitor.Profile.sip_username == Singleton<ExhibitionBehaviour>.Instance.LocalVisitor.Profile.sip_username) return;

        PartisipantView participantView = Instantiate(_partisipantViewPrefab, _partisipantContainer);
        // The profile is captured now, so clicking the row opens the profile the row was drawn
        // for.
        UserProfile visitorProfile = visitor.Profile;
        participantView.Initialize(participant, _communicationProvider, () => _parentUI.ShowVisitorProfile(visitorProfile));
    }

    /// <summary>
    /// Uses the same open and tab filters as PrintParticipant, then destroys every row whose
    /// account name matches.
    /// </summary>
    private void RemoveParticipant(LanrolinChannelParticipant participant)
    {
        if (!IsOpened) return;

        if (_currentActiveTab == _dirrectChannelToggle) return;

        if (participant.ParentChannelName.Contains(_worldChannel.ChannelName))
        {
            if (_currentActiveTab != _globalChannelToggle) return;
        }
        else
        {
            if (_currentActiveTab != _concreteZoneChannelToggle) return;
        }

        // Destroy is deferred, so children keep their indices and the count stays fixed while
        // looping.
        for (int i = 0; i < _partisipantContainer.childCount; i++)
        {
            PartisipantView participantView = _partisipantContainer.GetChild(i).GetComponent<PartisipantView>();
            if (participant.AccountName == participantView.Participant.AccountName)
                Destroy(participantView.gameObject);
        }
    }

    private void PrintAllChannelParticipants(ILanrolinChannelSession channel)
    {
        if (!IsOpened) return;

        IReadOnlyDictionary<string, LanrolinChannelParticipant> participantsList = channel.Participants;

        // Rows are requested in the order of ParticipantsListKeys, but each appears only when its
        // visitor wait ends, so the final order can differ.
        foreach (var participantKey in channel.ParticipantsListKeys)
        {
            PrintParticipant(participantsList[participantKey]);
        }
    }

    private void PrintDirectChatHistory()
    {
        if (!IsOpened) return;

        // Direct channels are keyed by participant id; only those still present in the world
        // channel get a row.
        foreach (var channelKVP in _communicationProvider.DirrectChannels)
        {
            var mustHaveParticipantId = channelKVP.Key.ToString();

            if (_worldChannel.Participants.ContainsKey(mustHaveParticipantId))
                PrintParticipant(_worldChannel.Participants[mustHaveParticipantId], true);
        }
    }

    /// <summary>
    /// Unity destroys objects only after the current frame's update, so the children are detached
    /// at once to empty the container before new rows are added.
    /// </summary>
    private void ClearWall()
    {
        Debug.Log("VLW: ClearWall");
        _wallVersion++;
        for (int i = 0; i < _partisipantContainer.childCount; i++)
        {
            Destroy(_partisipantContainer.GetChild(i).gameObject);
        }
        _partisipantContainer.DetachChildren();
    }
    #endregion


    /// <summary>
    /// Only asks the parent UI to mark the window closed; nothing is cleared or destroyed here.
    /// </summary>
    public void OnCloseCLick()
    {
        _parentUI.SetVisitorsListsWindowOpened(false);
    }

}
