/*
 * Runs a visit to one exhibition: EnterExhibition loads the exhibition data and gives each
 * registered zone its stand, spawns the local visitor and its worldview builder, starts voice,
 * connects to the multiplayer server and broadcasts the local profile. Zones and seats register
 * themselves into dictionaries keyed by id, and zones must do so before EnterExhibition to get
 * their stand data. Every incoming message passes through ReceiveNetworkMessage, which reads a
 * leading int type and routes it. Profiles add remote visitors, transforms go to a visitor's
 * synchronizer, seat and content messages go to seats and zones, and any other type is an admin
 * command. Each client acts on a command only when its target network id matches its own LocalId.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Lanrolin;
using Lanrolin.Network;
using Lanrolin.SIP;

/// <summary>
/// The exhibition being visited: enters it (voice, the local visitor and its worldviews, the
/// multiplayer server), keeps the visitors, zones and seats, and carries out what the other
/// visitors' messages ask.
/// </summary>
public class ExhibitionBehaviour : Singleton<ExhibitionBehaviour>
{
    /// <summary>
    /// The worldview builder gets these actions from the input provider.
    /// </summary>
    private static readonly EInputActionType[] WorldviewActions =
    {
        EInputActionType.HorizontalDirection, EInputActionType.VerticalDirection, EInputActionType.LookDelta,
        EInputActionType.Boost, EInputActionType.ZoomDelta, EInputActionType.Jump
    };

    [SerializeField] private Visitor _visitorPrefab;
    [SerializeField] private Transform _spawnPoint;
    [SerializeField] private UserWorldviewBuilder _worldviewBuilder;
    [SerializeField] private ExhibitionUI _ui;

    /// <summary>
    /// Set by EnterExhibition; LeaveExhibition reads its id for the exit metric, so leaving needs
    /// an entry first.
    /// </summary>
    private ExhibitionData _exhibition;
    /// <summary>
    /// Set only by another visitor's MUTE_FOR_ALL or UNMUTE_FOR_ALL command, and reported back when
    /// that visitor sends MUTE_STATUS_REQUEST.
    /// </summary>
    private bool _isMutedForAll;
    /// <summary>
    /// The zone whose voice room was joined last, or null when none is; only leaving this zone
    /// leaves the room.
    /// </summary>
    private Zone _voiceZone;
    /// <summary>
    /// Keyed by zone id, which is matched against both the stand ids in the exhibition data and the
    /// zone id inside content messages.
    /// </summary>
    private readonly Dictionary<int, Zone> _zones = new Dictionary<int, Zone>();
    private readonly Dictionary<int, SittingPlace> _seats = new Dictionary<int, SittingPlace>();
    /// <summary>
    /// One waiting callback per asked visitor: asking the same visitor again replaces the earlier
    /// callback, and its answer removes it.
    /// </summary>
    private readonly Dictionary<int, Action<bool>> _muteStatusCallbacks = new Dictionary<int, Action<bool>>();

    public ExhibitionUI UI => _ui;
    public Visitor LocalVisitor { get; private set; }
    /// <summary>
    /// The visitor an admin chose to seat; the next seat clicked is sent to it.
    /// </summary>
    public Visitor RemoteVisitorForSitting { get; private set; }
    public ICommunicationProvider CommunicationProvider { get; private set; }
    public Multiplayer Multiplayer { get; } = new Multiplayer();
    public GroupManager GroupManager { get; } = new GroupManager();
    /// <summary>
    /// Keyed by network id; VISITOR_PROFILE messages fill it and RemoveRemoteVisitor empties it.
    /// </summary>
    public Dictionary<int, Visitor> RemoteVisitors { get; } = new Dictionary<int, Visitor>();

    public event Action<LanrolinSipEvent> SipEventReceived;
    public event Action<LanrolinSipMessage> SipMessageReceived;
    /// <summary>
    /// Raised after a remote visitor is added or removed.
    /// </summary>
    public event Action WorldParticipantsChanged;

    private void Start()
    {
        // The listener is expected on the same GameObject; its SIP events and messages are
        // re-raised through this object's events.
        var listener = GetComponent<LanrolinCloudMessageListener>();
        listener.SipEventReceived += sipEvent => SipEventReceived?.Invoke(sipEvent);
        listener.SipMessageReceived += sipMessage => SipMessageReceived?.Invoke(sipMessage);
    }

    private void Update()
    {
        // Nothing runs before EnterExhibition creates the provider; after that, the provider is
        // driven each frame with the frame time.
        CommunicationProvider?.Process(Time.deltaTime);
    }

    private void OnApplicationQuit()
    {
        CommunicationProvider?.OnApplicationQuit();
    }

    protected override void OnDestroy()
    {
        // Disconnect clears IsConnected before disposing the client, so the receive loop that then
        // fails ends without logging a lost connection.
        Multiplayer.Disconnect();
        base.OnDestroy();
    }

    /// <summary>
    /// The zones' voice rooms come from the exhibition's stands, so zones register before this.
    /// </summary>
    public async Task EnterExhibition(int exhibitionId)
    {
        LanrolinCloudProvider cloud = LanrolinApplication.Instance.CloudProvider;
        UserProfile profile = cloud.LocalUserProfile;
        // Awaited first, because the stands, the voice rooms and the exit metric all come from
        // this data.
        _exhibition = await cloud.TryGetExhibitionInfo(exhibitionId);
        cloud.Metric_ExhibitionEnter(exhibitionId);
        // Only the first location's stands are used; a stand with no registered zone is skipped,
        // and a zone with no stand is left uninitialized.
        foreach (StandData stand in _exhibition.Locations[0].Stands)
        {
            if (_zones.TryGetValue(stand.id, out Zone zone))
            {
                zone.Initialize(stand);
            }
        }

        // The local visitor spawns at the spawn point like a remote one, and the worldview builder
        // is enabled only after it has this visitor.
        LocalVisitor = SpawnVisitor();
        LocalVisitor.Initialize(true, profile);
        _worldviewBuilder.Initialize(LocalVisitor, LanrolinApplication.Instance.InputProvider, WorldviewActions);
        _worldviewBuilder.SetActiveWorldviewBehaviourStrategy(EWorldviewType.Default);
        _worldviewBuilder.enabled = true;

        CommunicationProvider = new SIPController();
        // The stored devices are taken down first, so that the player's first pick restarts the call.
        CommunicationProvider.SetAudioInputDevice(UserSettings.AudioInput);
        CommunicationProvider.SetAudioOutputDevice(UserSettings.AudioOutput);
        _ui.Initialize(CommunicationProvider);
        // A failed registration is only logged: the exhibition is still entered and multiplayer
        // still connects.
        if (!await CommunicationProvider.Initialize(profile.CommunicationId, profile.DisplayName))
        {
            Debug.LogError("Voice is off: the SIP registration failed.");
        }
        await CommunicationProvider.EnterExhibition(new Exhibition(_exhibition));

        // SendProfile comes after the connection, because SendNetworkMessage drops anything while
        // not connected.
        await Multiplayer.Connect(LanrolinApplication.Settings.MultiplayerHost, LanrolinApplication.Settings.MultiplayerPort);
        SendProfile();
    }

    /// <summary>
    /// Also what a kick does: the other visitors go, and the local one with its voice.
    /// </summary>
    public async Task LeaveExhibition()
    {
        // Needs a prior EnterExhibition, since _exhibition, LocalVisitor and CommunicationProvider
        // are all set there.
        LanrolinApplication.Instance.CloudProvider.Metric_ExhibitionExit(_exhibition.Id);
        LanrolinApplication.Instance.InputProvider.ResetProvider();
        _worldviewBuilder.enabled = false;
        Multiplayer.Disconnect();
        // The keys are copied because RemoveRemoteVisitor removes entries from the dictionary;
        // each removal also frees that visitor's seats and raises WorldParticipantsChanged.
        foreach (int remoteId in new List<int>(RemoteVisitors.Keys))
        {
            RemoveRemoteVisitor(remoteId);
        }
        LocalVisitor.Destroy();
        LocalVisitor = null;
        // Voice is taken down last: the exhibition's rooms are left, then the provider is
        // uninitialized.
        await CommunicationProvider.LeaveExhibition();
        await CommunicationProvider.Uninitialize();
    }

    public void RegisterZone(Zone zone)
    {
        // A later zone with the same id replaces the earlier one; seats below follow the same
        // rule.
        _zones[zone.Id] = zone;
    }

    public void RegisterAvaliAbleSeatPlace(SittingPlace place)
    {
        _seats[place.SeatId] = place;
    }

    /// <summary>
    /// A zone entered joins its voice room; leaving the zone whose room was joined last leaves it,
    /// so leaving an overlapped zone keeps the room of the one entered after it.
    /// </summary>
    public void OnLocalVisitorSwitchZoneState(string zoneId, bool entered)
    {
        // The zone id arrives as text and is parsed as an int; an unregistered zone is ignored.
        if (!_zones.TryGetValue(int.Parse(zoneId), out Zone zone))
        {
            return;
        }

        if (entered)
        {
            _voiceZone = zone;
            CommunicationProvider.JoinToChannel(zone.VoiceZoneConnectInfo);
        }
        else if (zone == _voiceZone)
        {
            _voiceZone = null;
            CommunicationProvider.LeaveConcreteZoneChannel();
        }
    }

    public void ResetCameraToHead()
    {
        _worldviewBuilder.ResetView();
    }

    public Visitor GetVisitorByNetworkId(int remoteId)
    {
        // Null for an unknown network id, which callers handle with the null-conditional operator.
        RemoteVisitors.TryGetValue(remoteId, out Visitor visitor);
        return visitor;
    }

    public Visitor GetVisitorByCommunicationId(string communicationId)
    {
        // Searches remote visitors only, one by one, so the local visitor is never matched.
        foreach (Visitor visitor in RemoteVisitors.Values)
        {
            if (visitor.Profile.CommunicationId == communicationId)
            {
                return visitor;
            }
        }
        return null;
    }

    public void StartSitVisitor(UserProfile profile)
    {
        // Only one visitor waits to be seated, so a new call replaces the earlier choice.
        RemoteVisitorForSitting = profile.Visitor;
    }

    public void StopSitVisitor(UserProfile profile)
    {
        // Clears the choice only if it is still this visitor, so stopping a replaced choice keeps
        // the newer one.
        if (RemoteVisitorForSitting == profile.Visitor)
        {
            RemoteVisitorForSitting = null;
        }
    }

    public void SitRemoteVisitorOnSeat(SittingPlace place)
    {
        // The seat id goes as the argument; the chosen visitor's client takes the seat as if it
        // were clicked there.
        SendCommand(Protocols.MessageTypes.SIT_ON_SEAT, RemoteVisitorForSitting.Profile.RemoteId, place.SeatId);
        RemoteVisitorForSitting = null;
    }

    /// <summary>
    /// Each admin command goes to every client, and only the client whose network id matches
    /// remoteId acts on it.
    /// </summary>
    public void SendMuteForAll(int remoteId) => SendCommand(Protocols.MessageTypes.MUTE_FOR_ALL, remoteId);

    public void SendUnmuteForAll(int remoteId) => SendCommand(Protocols.MessageTypes.UNMUTE_FOR_ALL, remoteId);

    public void SendKick(int remoteId) => SendCommand(Protocols.MessageTypes.KICK, remoteId);

    public void SendTeleportToAdmin(int remoteId) => SendCommand(Protocols.MessageTypes.TELEPORT_TO_ADMIN, remoteId);

    /// <summary>
    /// Asks the visitor whether it is muted for all; the callback gets its answer.
    /// </summary>
    public void UpdateMuteStatus(int remoteId, Action<bool> callback)
    {
        // The callback is stored before the request is sent, and runs when that visitor's
        // MUTE_STATUS_ANSWER arrives.
        _muteStatusCallbacks[remoteId] = callback;
        SendCommand(Protocols.MessageTypes.MUTE_STATUS_REQUEST, remoteId);
    }

    /// <summary>
    /// Every message from the multiplayer server, with the network id of the visitor who sent it.
    /// </summary>
    public void ReceiveNetworkMessage(int senderId, byte[] data)
    {
        // The stream reads the message's ints in order from offset 0, and the first int is always
        // the message type.
        var stream = new NetworkStream(data, 0);
        var type = (Protocols.MessageTypes)stream.ReceiveNextInt();
        switch (type)
        {
            case Protocols.MessageTypes.VISITOR_PROFILE:
                if (!RemoteVisitors.ContainsKey(senderId))
                {
                    // The profile text follows the 4-byte type as UTF-8. A sender that is already
                    // known is ignored, which ends the exchange: A sends its profile, B adds A and
                    // replies, A adds B and replies, and B already knows A.
                    AddRemoteVisitor(senderId, Encoding.UTF8.GetString(data, 4, data.Length - 4));
                    // The newcomer learns of this visitor the same way.
                    SendProfile();
                }
                break;
            case Protocols.MessageTypes.VISITOR_TRANSFORM:
                // The state follows the 4-byte type, hence offset 4; a message from an unknown
                // sender is dropped.
                GetVisitorByNetworkId(senderId)?.ViewSynchronizer.ReceiveState(data, 4);
                break;
            case Protocols.MessageTypes.SEAT_STATUS:
                int seatId = stream.ReceiveNextInt();
                bool occupied = stream.ReceiveNextBool();
                Debug.Log($"Seat {seatId} {(occupied ? "taken" : "freed")} by visitor {senderId}");
                if (_seats.TryGetValue(seatId, out SittingPlace seat))
                {
                    // A taken seat is deactivated and given the sitter's network id; a freed seat
                    // is activated again with -1.
                    seat.SetActive(!occupied, occupied ? senderId : -1);
                }
                break;
            case Protocols.MessageTypes.MODEL_TRANSFORM:
            case Protocols.MessageTypes.CONTENT_STATE:
            case Protocols.MessageTypes.CONTENT_MESSAGE:
                // The zone id follows the type, and the zone gets the whole message with the type
                // included.
                if (_zones.TryGetValue(stream.ReceiveNextInt(), out Zone zone))
                {
                    zone.ReceiveContentMessage(type, data);
                }
                break;
            case Protocols.MessageTypes.STAND_CONTENT_LIST_UPDATE:
                // Also reached for the uploader's own update, which Multiplayer feeds back here
                // with the local network id.
                if (_zones.TryGetValue(stream.ReceiveNextInt(), out Zone stand))
                {
                    ReloadStandContent(stand);
                }
                break;
            default:
                // Any other type is read as SendCommand writes it: target network id, then one
                // argument. A command aimed at another client is read no further.
                if (stream.ReceiveNextInt() == Multiplayer.LocalId)
                {
                    ReceiveCommand(type, senderId, stream.ReceiveNextInt());
                }
                break;
        }
        stream.Dispose();
    }

    /// <summary>
    /// A visitor who left frees the seats it held.
    /// </summary>
    public void RemoveRemoteVisitor(int remoteId)
    {
        // An unknown id does nothing, for example a left frame for a visitor whose profile never
        // arrived.
        if (!RemoteVisitors.TryGetValue(remoteId, out Visitor visitor))
        {
            return;
        }

        RemoteVisitors.Remove(remoteId);
        Debug.Log($"{visitor.Profile.DisplayName} left");
        visitor.Destroy();
        // Every seat whose last sitter was this visitor becomes available again.
        foreach (SittingPlace seat in _seats.Values)
        {
            if (seat.LastVisitorSeatedId == remoteId)
            {
                seat.SetActive(true);
            }
        }
        WorldParticipantsChanged?.Invoke();
    }

    private void AddRemoteVisitor(int remoteId, string compressedProfile)
    {
        // The text is decompressed and then JSON-deserialized; the profile gets its visitor and
        // network id before that visitor is initialized as remote.
        var profile = Newtonsoft.Json.JsonConvert.DeserializeObject<UserProfile>(StringCompressor.DecompressString(compressedProfile));
        Visitor visitor = SpawnVisitor();
        profile.InitializeRemote(visitor, remoteId);
        visitor.Initialize(false, profile);
        RemoteVisitors.Add(remoteId, visitor);
        Debug.Log($"{profile.DisplayName} arrived (network id {remoteId})");
        WorldParticipantsChanged?.Invoke();
    }

    /// <summary>
    /// The stand's galleries and podiums are the zone's children.
    /// </summary>
    private static void ReloadStandContent(Zone stand)
    {
        foreach (StandScreenGalery galery in stand.GetComponentsInChildren<StandScreenGalery>())
        {
            galery.ReloadResources();
        }
        foreach (ModelPodium podium in stand.GetComponentsInChildren<ModelPodium>())
        {
            podium.ReloadResources();
        }
    }

    private void ReceiveCommand(Protocols.MessageTypes type, int senderId, int argument)
    {
        Debug.Log($"{type} ({argument}) from visitor {senderId}");
        switch (type)
        {
            case Protocols.MessageTypes.MUTE_FOR_ALL:
            case Protocols.MessageTypes.UNMUTE_FOR_ALL:
                // One case serves both commands: the flag follows the command, and the local mute
                // is set to match.
                _isMutedForAll = type == Protocols.MessageTypes.MUTE_FOR_ALL;
                CommunicationProvider.SetLocalMute(_isMutedForAll, true);
                break;
            case Protocols.MessageTypes.MUTE_STATUS_REQUEST:
                // The asker receives 1 when muted for all and 0 otherwise; its client turns that
                // back into a bool.
                SendCommand(Protocols.MessageTypes.MUTE_STATUS_ANSWER, senderId, _isMutedForAll ? 1 : 0);
                break;
            case Protocols.MessageTypes.MUTE_STATUS_ANSWER:
                // An answer with no waiting callback is dropped, and each callback runs at most
                // once.
                if (_muteStatusCallbacks.Remove(senderId, out Action<bool> callback))
                {
                    callback(argument == 1);
                }
                break;
            case Protocols.MessageTypes.KICK:
                // A kick leaves the exhibition in the same way the local player does.
                LeaveExhibition();
                break;
            case Protocols.MessageTypes.TELEPORT_TO_ADMIN:
                // The local visitor is moved to the sending admin's transform.
                LocalVisitor.TeleportTo(RemoteVisitors[senderId].transform);
                break;
            case Protocols.MessageTypes.SIT_ON_SEAT:
                // The seat id arrives as the command's argument.
                _seats[argument].OnLocalUserClickFromRemote();
                break;
        }
    }

    private void SendProfile()
    {
        var stream = new NetworkStream();
        stream.SendNextInt((int)Protocols.MessageTypes.VISITOR_PROFILE);
        // The type int is written through the stream, then the profile text's UTF-8 bytes are
        // appended, so the receiver finds the text at byte 4.
        var message = new List<byte>(stream.ToArray());
        message.AddRange(Encoding.UTF8.GetBytes(LocalVisitor.Profile.SerializeForOtherVisitors()));
        stream.Dispose();
        Multiplayer.SendNetworkMessage(message.ToArray());
    }

    /// <summary>
    /// An admin command: the target's network id and one int argument.
    /// </summary>
    private void SendCommand(Protocols.MessageTypes type, int remoteId, int argument = 0)
    {
        var stream = new NetworkStream();
        // The three ints are written in the order ReceiveNetworkMessage and ReceiveCommand read
        // them: type, target, argument.
        stream.SendNextInt((int)type);
        stream.SendNextInt(remoteId);
        stream.SendNextInt(argument);
        Multiplayer.SendNetworkMessage(stream.ToArray());
        stream.Dispose();
    }

    private Visitor SpawnVisitor()
    {
        // Local and remote visitors alike are created with no parent at the spawn point's position
        // and rotation, then activated.
        Visitor visitor = Instantiate(_visitorPrefab, null);
        visitor.transform.position = _spawnPoint.position;
        visitor.transform.rotation = _spawnPoint.rotation;
        visitor.gameObject.SetActive(true);
        return visitor;
    }
}
