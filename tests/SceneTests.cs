/*
 * Each test resets the engine, builds the example scene, signs boris in and enters exhibition 1.
 * The cloud API, SIP server and relay start once and are shared by every test through static
 * fields. Input goes through the PC input provider's handlers (Move, Zoom, Click), and time passes
 * as EngineHost frames, 60 a second unless given otherwise. Private fields of the scene are read
 * by name through Get. Peer connects straight to the relay as a second visitor, sends framed
 * messages and queues what it receives, so tests can check what the scene's client sent.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lanrolin;
using Lanrolin.SIP;
using LanrolinSDK;
using Newtonsoft.Json;
using Servers;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static TestSupport;
using MessageTypes = Lanrolin.Network.Protocols.MessageTypes;
using NetworkStream = Lanrolin.Network.NetworkStream;

/// <summary>
/// Moving, seats, zones and other visitors: the scene as example/ builds it, signed in as boris and in exhibition 1, against
/// the cloud API, SIP server and relay started in-process; another visitor is a client of the relay
/// written here (the scene's singletons allow one exhibition per process).
/// </summary>
public class SceneTests : IDisposable
{
    private static CloudApiServer s_cloud;
    private static SipServer s_sip;
    private static RelayServer s_relay;

    private readonly ExhibitionBehaviour _exhibition;
    private readonly Zone[] _zones;

    public SceneTests()
    {
        EngineHost.Reset();
        // The servers start only for the first test and stay up for later ones, since they are
        // held in static fields.
        if (s_cloud == null)
        {
            s_cloud = ServersHost.StartCloudApi(ServersHost.DataFolder, 0);
            s_sip = ServersHost.StartSip(s_cloud, new BrokerPublisher("localhost", 5672), ServersHost.CertificatePemPath, 0);
            s_relay = ServersHost.StartRelay(0);
        }
        ApplicationSettings settings = LanrolinApplication.Settings;
        settings.CloudApiLink = $"http://127.0.0.1:{s_cloud.Port}/api/";
        settings.AdminLink = $"http://127.0.0.1:{s_cloud.Port}/admin/site/";
        settings.SipPort = s_sip.Port;
        settings.MultiplayerPort = s_relay.Port;
        _exhibition = ExampleScene.Build();
        _exhibition.GetComponent<LanrolinCloudMessageListener>().enabled = false;
        Assert.True(EngineHost.RunUntil(Cloud.TryInitialize("boris", "boris-pass")).Item1);
        // The zones are built from the lowest-id exhibition boris can see.
        _zones = ExampleScene.AddZones(Cloud.AvaliableExhibitions.OrderBy(e => e.Id).First());
        EngineHost.Frame();
        EngineHost.RunUntil(_exhibition.EnterExhibition(1), 60f);
    }

    public void Dispose() => EngineHost.Reset();

    private static LanrolinCloudProvider Cloud => LanrolinApplication.Instance.CloudProvider;
    private static PCInputActionsProvider Input => LanrolinApplication.Instance.InputProvider;
    private Visitor Me => _exhibition.LocalVisitor;
    private int MyId => _exhibition.Multiplayer.LocalId;
    private SIPController Sip => (SIPController)_exhibition.CommunicationProvider;
    /// <summary>
    /// VoiceRoom is the last conference room the SIP controller picked as a candidate. Its
    /// ConnectData pairs a room number with an id, such as ("3001", 11).
    /// </summary>
    private ChannelConfig VoiceRoom => Get<ChannelConfig>(Sip, "_lastPotentialConferenceRoomConfig");
    private UserWorldviewBuilder Builder => Get<UserWorldviewBuilder>(_exhibition, "_worldviewBuilder");
    /// <summary>
    /// View is the type of the worldview strategy the builder currently uses.
    /// </summary>
    private EWorldviewType View => Get<WorldviewStrategy>(Builder, "_currentWorldview").RepresentedWorldview;

    [Fact]
    public void Moving_WalkRightClickAndZoomThroughTheViews()
    {
        Assert.Equal(EWorldviewType.FreeLookAutorotate, View);
        // Holding forward for 60 frames moves about one unit along z, between 0.9 and 1.1.
        Move(0f, 1f);
        Frames(1f);
        Move(0f, 0f);
        Assert.InRange(Me.transform.position.z, 0.9f, 1.1f);

        // Three notches in from free look reach first person, and after a frame the camera sits
        // 1.7 above the visitor's position.
        Zoom(1f, 3);
        Assert.Equal(EWorldviewType.FirstPerson, View);
        EngineHost.Frame();
        Assert.Equal(Me.transform.position.y + 1.7f, Camera.main.transform.position.y, 3);
        // Sixteen notches out from first person reach photo mode.
        Zoom(-1f, 16);
        Assert.Equal(EWorldviewType.PhotoMode, View);
        Frames(0.5f);
        Vector3 body = Me.transform.position;
        // In photo mode, moving leaves the body where it was and moves the camera target instead,
        // forward by more than 0.9.
        Move(0f, 1f);
        Frames(0.5f);
        Move(0f, 0f);
        Assert.Equal(body, Me.transform.position);
        Assert.True(Me.CameraTarget.localPosition.z > 0.9f);

        Zoom(1f, 1);
        Assert.Equal(EWorldviewType.FreeLookAutorotate, View);
        // The first right click puts the visitor exactly on the point, about 41 units from where
        // it stood, with no frame run in between.
        Click(new Vector3(0f, 0f, -40f), true);
        Assert.Equal(new Vector3(0f, 0f, -40f), Me.transform.position);
        // From -40 to -20 is 20 units, and it is walked. After one second z lies between -37.5 and
        // -35.5, so 2.5 to 4.5 units were covered, then Until waits for arrival within one unit.
        Click(new Vector3(0f, 0f, -20f), true);
        Frames(1f);
        Assert.InRange(Me.transform.position.z, -37.5f, -35.5f);
        Until(() => (Me.transform.position - new Vector3(0f, 0f, -20f)).magnitude <= 1f);
    }

    [Fact]
    public void Seats_SitOnClickShownToOthersStandUpOnMove()
    {
        using (var anna = new Peer(Profile("anna", "anna-pass")))
        {
            SittingPlace seat = Seat(11);
            Me.TeleportTo(new Vector3(0f, 0f, 10f));
            // A left click on the seat shows its tooltip at once. The visitor sits some frames
            // later, half a unit below the seat's position.
            Click(seat.transform.position, false);
            Assert.True(Get<GameObject>(seat, "_tooltip").activeInHierarchy);
            Until(() => Me.IsSitting);
            Assert.Equal(seat.transform.position - Vector3.up * 0.5f, Me.transform.position);
            // anna's peer receives the SEAT_STATUS the scene's client sent: seat 11, taken.
            Assert.Equal((11, true), SeatStatus(anna));

            // When anna takes seat 12, the scene disables that seat's collider and records her
            // network id on it.
            anna.Send(MessageTypes.SEAT_STATUS, 12, true);
            Until(() => !Seat(12).GetComponent<Collider>().enabled);
            Assert.Equal(anna.Id, Seat(12).LastVisitorSeatedId);

            // Moving sideways stands up at once, puts the visitor back on the seat's own position
            // and frees seat 11 for others.
            Move(1f, 0f);
            Assert.False(Me.IsSitting);
            Assert.Equal(seat.transform.position, Me.transform.position);
            Assert.Equal((11, false), SeatStatus(anna));
        }
        // Who leaves frees the seats it held.
        Until(() => Seat(12).GetComponent<Collider>().enabled);
    }

    [Fact]
    public void Zones_EnteringJoinsTheVoiceRoomLeavingLeaves()
    {
        // Walking forward from the start enters the first zone, whose candidate voice room is 3001
        // with id 11.
        Move(0f, 1f);
        Until(() => Me.CurrentZone == _zones[0]);
        Move(0f, 0f);
        Assert.Equal(("3001", 11), VoiceRoom.ConnectData);
        Assert.True(Get<GameObject>(_zones[0], "_localVisitorInsideView").activeInHierarchy);
        // The SIP controller joins the zone's channel some frames after the zone is entered, so
        // Until waits for it.
        Until(() => Sip.CurrentConcreteZoneChannel?.ChannelName == "3001");
        // Walking back out hides the zone's inside view and clears the voice zone at once, while
        // the call ends only some frames later.
        Move(0f, -1f);
        Until(() => Me.CurrentZone == null);
        Move(0f, 0f);
        Assert.False(Get<GameObject>(_zones[0], "_localVisitorInsideView").activeInHierarchy);
        Assert.Null(Get<Zone>(_exhibition, "_voiceZone"));
        Until(() => !Sip.IsInCall && Sip.CurrentConcreteZoneChannel == null);

        // Teleporting out leaves the room on the SIP server too (zone 2's room is this test's alone).
        Me.TeleportTo(new Vector3(ExampleScene.ZONE_SPACING, 0f, ExampleScene.ZONE_SPACING));
        // After a tenth of a second in zone 2, the candidate room is 3002 with id 12. InRoom then
        // checks the SIP server's own call table.
        Frames(0.1f);
        Assert.Equal(("3002", 12), VoiceRoom.ConnectData);
        Until(() => InRoom("3002") && Sip.IsInCall);
        // Out to zone 1 and back within a second: the two leaves' teardowns spare the new call to 3002.
        Me.TeleportTo(new Vector3(0f, 0f, ExampleScene.ZONE_SPACING));
        EngineHost.RunFor(0.5f);
        Me.TeleportTo(new Vector3(ExampleScene.ZONE_SPACING, 0f, ExampleScene.ZONE_SPACING));
        Until(() => InRoom("3002") && Sip.CurrentConcreteZoneChannel?.ChannelName == "3002");
        // Two more seconds pass so any late teardown would have run, and the call to 3002 must
        // still be up.
        EngineHost.RunFor(2f);
        Assert.True(InRoom("3002") && Sip.CurrentConcreteZoneChannel?.ChannelName == "3002");
        // Teleporting to the origin, outside every zone, clears the zone at once, while leaving
        // the call takes frames.
        Me.TeleportTo(Vector3.zero);
        Assert.Null(Me.CurrentZone);
        Assert.Null(Get<Zone>(_exhibition, "_voiceZone"));
        Until(() => !InRoom("3002") && !Sip.IsInCall);
    }

    [Fact]
    public void OtherVisitors_ArriveMoveLeaveAndTakeAdminCommands()
    {
        // changes counts WorldParticipantsChanged, once as anna arrives and once as she leaves,
        // which gives 2 at the end.
        int changes = 0;
        _exhibition.WorldParticipantsChanged += () => changes++;
        var anna = new Peer(Profile("anna", "anna-pass"));
        // anna's profile is sent as her Peer is built, and the scene adds her as a remote visitor
        // keyed by her relay id. She also appears among the SIP world channel's participants.
        Until(() => _exhibition.RemoteVisitors.ContainsKey(anna.Id));
        Visitor remote = _exhibition.GetVisitorByNetworkId(anna.Id);
        Assert.Equal("Anna Orlova", remote.Profile.DisplayName);
        Assert.Same(remote, _exhibition.GetVisitorByCommunicationId(remote.Profile.CommunicationId));
        Assert.True(Sip.WorldExhibitionChannel.Participants.ContainsKey("anna"));
        // The scene's client answers with boris's profile. After the 4-byte type comes a
        // compressed UTF-8 JSON string whose sip_username is boris and which must not contain the
        // text boris-sip.
        byte[] message = anna.Next(MessageTypes.VISITOR_PROFILE);
        string back = StringCompressor.DecompressString(Encoding.UTF8.GetString(message, 4, message.Length - 4));
        Assert.Equal("boris", JsonConvert.DeserializeObject<UserProfile>(back).sip_username);
        Assert.DoesNotContain("boris-sip", back);

        // A transform from anna moves her remote visitor to (3, 0, 5), and the trailing false goes
        // out as a bool.
        anna.Send(MessageTypes.VISITOR_TRANSFORM, new Vector3(3f, 0f, 5f), Quaternion.identity, false);
        Until(() => (remote.transform.position - new Vector3(3f, 0f, 5f)).magnitude < 0.01f);
        // Teleporting boris makes his client send a VISITOR_TRANSFORM whose first vector, read
        // after the type, is the new position. Until keeps reading messages until one matches.
        Me.TeleportTo(new Vector3(-2f, 0f, 0f));
        Until(() => new NetworkStream(anna.Next(MessageTypes.VISITOR_TRANSFORM), 4).ReceiveNextVector3() == new Vector3(-2f, 0f, 0f));

        // Each command names boris's id. The MUTE_STATUS_REQUEST answer carries anna's id with 1
        // when muted and 0 when not.
        anna.Send(MessageTypes.MUTE_FOR_ALL, MyId, 0);
        anna.Send(MessageTypes.MUTE_STATUS_REQUEST, MyId, 0);
        Assert.Equal((anna.Id, 1), Command(anna, MessageTypes.MUTE_STATUS_ANSWER));
        anna.Send(MessageTypes.UNMUTE_FOR_ALL, MyId, 0);
        anna.Send(MessageTypes.MUTE_STATUS_REQUEST, MyId, 0);
        Assert.Equal((anna.Id, 0), Command(anna, MessageTypes.MUTE_STATUS_ANSWER));
        // TELEPORT_TO_ADMIN puts boris on anna's remote position. SIT_ON_SEAT seats him on seat
        // 21, which his client then announces.
        anna.Send(MessageTypes.TELEPORT_TO_ADMIN, MyId, 0);
        Until(() => (Me.transform.position - remote.transform.position).magnitude < 0.01f);
        anna.Send(MessageTypes.SIT_ON_SEAT, MyId, 21);
        Until(() => Me.IsSitting);
        Assert.Equal((21, true), SeatStatus(anna));

        // The local admin's commands name the other visitor.
        _exhibition.SendKick(anna.Id);
        Assert.Equal((anna.Id, 0), Command(anna, MessageTypes.KICK));
        bool? muted = null;
        // UpdateMuteStatus sends anna a MUTE_STATUS_REQUEST and calls back with the answer, where
        // 1 means muted.
        _exhibition.UpdateMuteStatus(anna.Id, m => muted = m);
        Assert.Equal((anna.Id, 0), Command(anna, MessageTypes.MUTE_STATUS_REQUEST));
        anna.Send(MessageTypes.MUTE_STATUS_ANSWER, MyId, 1);
        Until(() => muted == true);

        // Closing anna's connection removes her remote visitor and her SIP participant.
        anna.Dispose();
        Until(() => _exhibition.RemoteVisitors.Count == 0);
        Assert.Equal(2, changes);
        Assert.Empty(Sip.WorldExhibitionChannel.Participants);
        // A peer with no profile sends KICK naming boris's id. The scene then drops its local
        // visitor, and the relay reports boris as left.
        using (var admin = new Peer(null))
        {
            int me = MyId;
            admin.Send(MessageTypes.KICK, me, 0);
            Until(() => _exhibition.LocalVisitor == null);
            Until(() => admin.HasLeft(me));
        }
    }

    [Fact]
    public void ContentMessagesReachTheZonesContentAndUploadsReloadTheStand()
    {
        using (var anna = new Peer(Profile("anna", "anna-pass")))
        {
            Recorder content = new GameObject("Content").AddComponent<Recorder>();
            // Recorder registers under the first zone with content id 7, the id that the messages
            // below carry after their leading int.
            content.Initialize(_zones[0], 7);
            // The CONTENT_MESSAGE changes neither recorded value. CONTENT_STATE reaches
            // Deserialize and MODEL_TRANSFORM reaches UpdateView, each getting the byte after the
            // two ints.
            anna.Send(MessageTypes.CONTENT_MESSAGE, 2, 7, new byte[] { 44 });
            anna.Send(MessageTypes.CONTENT_STATE, 1, 7, new byte[] { 42 });
            Until(() => content.State == 42);
            Assert.Equal(-1, content.View);
            anna.Send(MessageTypes.MODEL_TRANSFORM, 1, 7, new byte[] { 43 });
            Until(() => content.View == 43);
            // Share sends Serialize's byte 9 behind the type, 1 and content id 7, with the ints
            // laid out as BitConverter writes them.
            content.Share();
            Assert.Equal(Bytes((int)MessageTypes.CONTENT_STATE, 1, 7).Append((byte)9), anna.Next(MessageTypes.CONTENT_STATE));

            // The stand's gallery is a child of its zone, as in the scene.
            var galery = new GameObject("Galery");
            galery.SetActive(false);
            galery.transform.SetParent(_zones[0].transform, false);
            StandScreenGalery screen = galery.AddComponent<StandScreenGalery>();
            screen.Initialize(_zones[0], 3);
            galery.SetActive(true);
            // The gallery starts with two resources. Uploading picture.png and sending a content
            // list update for stand 1 raises that to three.
            Until(() => Get<List<MediaResource>>(screen, "_resources").Count == 2);
            string file = Path.Combine(ServersHost.DataFolder, "files", "picture.png");
            EngineHost.RunUntil(Cloud.TryUploadFile(file, "present", 1, 0, "Again", "", p => { }, e => { }));
            _exhibition.Multiplayer.SendStandContentListUpdate(1);
            // The update reaches anna as the type followed by stand id 1.
            Assert.Equal(Bytes((int)MessageTypes.STAND_CONTENT_LIST_UPDATE, 1), anna.Next(MessageTypes.STAND_CONTENT_LIST_UPDATE));
            Until(() => Get<List<MediaResource>>(screen, "_resources").Count == 3);
        }
    }

    [Fact]
    public void Rule_AWalkByClickTakesOnlyItsOwnMovesUntilItEnds()
    {
        // A right click 20 units away starts a walk. The sideways key held during it is ignored,
        // so after two seconds x is still 0 to three places.
        Click(new Vector3(0f, 0f, -20f), true);
        Move(1f, 0f);
        Frames(2f);
        Assert.Equal(0f, Me.transform.position.x, 3);
        Until(() => (Me.transform.position - new Vector3(0f, 0f, -20f)).magnitude <= 1f);
        // The walk may end in a teleport, which resets the view and the keys held.
        Frames(0.1f);
        // Once the walk has ended, the same key moves the visitor more than 0.3 sideways in half a
        // second.
        Move(1f, 0f);
        Frames(0.5f);
        Assert.True(Mathf.Abs(Me.transform.position.x) > 0.3f);
    }

    [Fact]
    public void Rule_ZoomBands()
    {
        // Two notches in stay in free look. A third notch after only 1/120 of a second still
        // switches to first person, with zoom 0.5.
        Zoom(1f, 2);
        Assert.Equal(EWorldviewType.FreeLookAutorotate, View);
        EngineHost.Frame(1f / 120f);
        Input.OnZoom(Context(new Vector2(0f, 1f)));
        Assert.Equal(EWorldviewType.FirstPerson, View);
        Assert.Equal(0.5f, Get<float>(Builder, "_currentZoom"));
        // Setting a worldview directly sets the zoom to that view's own value: 3 for free look and
        // 15.75 for photo mode.
        Builder.SetActiveWorldviewBehaviourStrategy(EWorldviewType.FreeLookAutorotate);
        Assert.Equal(3f, Get<float>(Builder, "_currentZoom"));
        Builder.SetActiveWorldviewBehaviourStrategy(EWorldviewType.PhotoMode);
        Assert.Equal(15.75f, Get<float>(Builder, "_currentZoom"));
        // Two notches out in photo mode leave the zoom at 15.75, and one notch in returns to free
        // look.
        Zoom(-1f, 2);
        Assert.Equal(15.75f, Get<float>(Builder, "_currentZoom"));
        Zoom(1f, 1);
        Assert.Equal(EWorldviewType.FreeLookAutorotate, View);
    }

    [Fact]
    public void Rule_TheAvatarIsShownAsTheLastViewSwitchAsks()
    {
        // Into first person within half a second of free look, then into the operator's view.
        Zoom(1f, 3);
        Zoom(-1f, 1);
        Assert.Equal(EWorldviewType.FreeLookAutorotate, View);
        Zoom(1f, 1);
        Assert.Equal(EWorldviewType.FirstPerson, View);
        // After 0.7 seconds in first person, the local avatar is hidden.
        EngineHost.RunFor(0.7f);
        Assert.False(Me.IsVisible);
        // Of the two switches made back to back, the later one, to operator, decides, and the
        // avatar stays hidden.
        Me.OnWorldviewChanged(EWorldviewType.ThirdPerson);
        Me.OnWorldviewChanged(EWorldviewType.Operator);
        EngineHost.RunFor(0.7f);
        Assert.False(Me.IsVisible);
    }

    [Fact]
    public void Rule_StandingUpOnMoveOrJumpAndTheSeatFreedWhenSittingElsewhere()
    {
        using (var anna = new Peer(Profile("anna", "anna-pass")))
        {
            Me.TeleportTo(new Vector3(0f, 0f, 10f));
            Click(Seat(11).transform.position, false);
            Until(() => Me.IsSitting);
            Assert.Equal((11, true), SeatStatus(anna));
            // Clicking another seat while seated sends seat 11 free and then seat 12 taken, in
            // that order.
            Click(Seat(12).transform.position, false);
            Assert.Equal((11, false), SeatStatus(anna));
            Assert.Equal((12, true), SeatStatus(anna));
            // A jump stands the visitor up and frees seat 12.
            Input.OnJump(Context(null));
            Assert.False(Me.IsSitting);
            Assert.Equal((12, false), SeatStatus(anna));

            // Three notches in reach first person. Sitting works there too, and moving back stands
            // the visitor up.
            Zoom(1f, 3);
            Click(Seat(11).transform.position, false);
            Until(() => Me.IsSitting);
            Move(0f, -1f);
            Assert.False(Me.IsSitting);
        }
    }

    [Fact]
    public void Rule_AWalkOfAFewUnitsWalksAndAStuckWalkEndsInATeleport()
    {
        // At 60 or 120 frames a second, the walk ends within a unit of the point, not on it.
        foreach (float rate in new[] { 60f, 120f })
        {
            Me.TeleportTo(Vector3.zero);
            Click(new Vector3(0f, 0f, -5f), true);
            // 3 * rate frames are three seconds at either rate: 180 frames at 60 and 360 at 120.
            for (int i = 0; i < 3 * rate; i++)
            {
                EngineHost.Frame(1f / rate);
            }
            Assert.InRange(Me.transform.position.z, -4.1f, -3.9f);
        }

        // After 0.2 seconds of walking, the switch to first person stops the walk. Stuck for
        // between 0.5 and 1.2 seconds, the walk ends in a teleport exactly onto the point.
        Click(new Vector3(0f, 0f, -20f), true);
        Frames(0.2f);
        // A new worldview's move behaviour takes the default key only, so the walk's moves stop.
        Zoom(1f, 3);
        Vector3 stuck = Me.transform.position;
        Frames(0.5f);
        Assert.Equal(stuck, Me.transform.position);
        Frames(0.7f);
        Assert.Equal(new Vector3(0f, 0f, -20f), Me.transform.position);
    }

    [Fact]
    public void Rule_AZoneEnteredFromAMeetingRoom()
    {
        // The trigger box is 4 on a side and centred 2 above z 4, so it spans z 2 to 6 and heights
        // 0 to 4. It belongs to the first zone with voice room 3000, id 10.
        var go = new GameObject("Meeting room");
        go.transform.position = new Vector3(0f, 0f, 4f);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = new Vector3(0f, 2f, 0f);
        box.size = new Vector3(4f, 4f, 4f);
        MeetingRoom room = go.AddComponent<MeetingRoom>();
        ExampleScene.Set(room, "_parentZone", _zones[0]);
        ExampleScene.Set(room, "_voiceRoomNumber", "3000");
        ExampleScene.Set(room, "_voiceRoomId", 10);

        Move(0f, 1f);
        // Walking forward reaches the meeting room, whose room 3000 becomes the candidate.
        Until(() => VoiceRoom.Name == "3000");
        // Teleporting to z 3 switches the candidate to the parent zone's room 3001 with far-field
        // sound.
        Me.TeleportTo(new Vector3(0f, 0f, 3f));
        Assert.Equal(("3001", ZoneSoundType.FarField), (VoiceRoom.Name, VoiceRoom.SoundType));
        // A teleport resets the view, and with it the keys held.
        Move(0f, 1f);
        Until(() => Me.CurrentZone == _zones[0]);
        Move(0f, 0f);
        // Entering the zone itself turns the same room's sound positional, and the alert text
        // reports the channel change.
        Assert.Equal(("3001", ZoneSoundType.Positional), (VoiceRoom.Name, VoiceRoom.SoundType));
        Until(() => Sip.CurrentConcreteZoneChannel?.ChannelName == "3001");
        Assert.Equal("AllertWindow/ChangeChatChannel Stand 1", Get<TextMeshProUGUI>(_exhibition.UI, "_allertText").text);
    }

    /// <summary>
    /// Reads the SIP server's private call table under the server's own lock, so the table is not
    /// read while the server changes it, and looks for a call in the given room.
    /// </summary>
    private static bool InRoom(string room)
    {
        lock (Get<object>(s_sip, "_sync"))
        {
            return Get<IDictionary>(s_sip, "_calls").Values.Cast<object>().Any(call => Get<string>(call, "Room") == room);
        }
    }

    /// <summary>
    /// Looks up a seat by id in the exhibition's private seat table.
    /// </summary>
    private SittingPlace Seat(int id) => Get<Dictionary<int, SittingPlace>>(_exhibition, "_seats")[id];

    /// <summary>
    /// Reads the seat id and taken flag that follow the 4-byte type in the next SEAT_STATUS the
    /// peer receives.
    /// </summary>
    private static (int, bool) SeatStatus(Peer peer)
    {
        var stream = new NetworkStream(peer.Next(MessageTypes.SEAT_STATUS), 4);
        return (stream.ReceiveNextInt(), stream.ReceiveNextBool());
    }

    /// <summary>
    /// Reads the two ints that follow the type: the id and value the scene sent with the command.
    /// </summary>
    private static (int, int) Command(Peer peer, MessageTypes type)
    {
        var stream = new NetworkStream(peer.Next(type), 4);
        return (stream.ReceiveNextInt(), stream.ReceiveNextInt());
    }

    /// <summary>
    /// Lays out each int as BitConverter's four bytes, to compare with whole received messages.
    /// </summary>
    private static byte[] Bytes(params int[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

    /// <summary>
    /// Signs a separate provider in to get a real profile to hand to a Peer. The provider's object
    /// stays in the scene.
    /// </summary>
    private static UserProfile Profile(string login, string password)
    {
        LanrolinCloudProvider other = new GameObject("Other").AddComponent<LanrolinCloudProvider>();
        Assert.True(EngineHost.RunUntil(other.TryInitialize(login, password)).Item1);
        return other.LocalUserProfile;
    }

    /// <summary>
    /// Builds a callback context with the given phase, Performed unless told otherwise, and the
    /// value the handler reads.
    /// </summary>
    private static InputAction.CallbackContext Context(object value, InputActionPhase phase = InputActionPhase.Performed) =>
        new InputAction.CallbackContext(phase, value);

    /// <summary>
    /// The direction stays held until Move(0, 0) is sent or something resets the keys.
    /// </summary>
    private static void Move(float x, float y) => Input.OnHorizontalDirection(Context(new Vector2(x, y)));

    /// <summary>
    /// Wheel notches at 60 frames a second: up (1) zooms in.
    /// </summary>
    private static void Zoom(float direction, int notches)
    {
        for (int i = 0; i < notches; i++)
        {
            // A frame runs before each notch, so the notches fall in separate frames.
            EngineHost.Frame();
            Input.OnZoom(Context(new Vector2(0f, direction)));
        }
    }

    /// <summary>
    /// A click at the middle of the screen with the camera just above the point, looking down.
    /// </summary>
    private static void Click(Vector3 point, bool right)
    {
        // With the camera 1.5 above the point and looking straight down, the ray through the
        // middle of the screen hits the point. The click itself is sent in the Canceled phase.
        Camera.main.transform.position = point + Vector3.up * 1.5f;
        Camera.main.transform.rotation = Quaternion.LookRotation(new Vector3(0f, -1f, 0f), Vector3.forward);
        Input.OnLookPosition(Context(new Vector2(Screen.width / 2f, Screen.height / 2f)));
        if (right)
        {
            Input.OnRightClick(Context(null, InputActionPhase.Canceled));
        }
        else
        {
            Input.OnClick(Context(null, InputActionPhase.Canceled));
        }
    }

    private static void Frames(float seconds)
    {
        // Seconds become a rounded count of frames at 60 a second: 0.1 gives 6 and 0.7 gives 42.
        for (int i = 0; i < (int)Math.Round(seconds * 60f); i++)
        {
            EngineHost.Frame();
        }
    }

    /// <summary>
    /// A content that keeps the first byte of what reaches it.
    /// </summary>
    private sealed class Recorder : NetworkContent
    {
        public int State = -1;
        public int View = -1;

        /// <summary>
        /// SynchronizeState sends Serialize's byte as a CONTENT_STATE, as the content test reads it
        /// from anna's peer.
        /// </summary>
        public void Share() => SynchronizeState();

        public override byte[] Serialize() => new byte[] { 9 };

        /// <summary>
        /// Deserialize and UpdateView each keep only the byte at the offset they are given.
        /// </summary>
        public override void Deserialize(ArraySegment<byte> data, int offset) => State = data.Array[offset];

        public override void UpdateView(ArraySegment<byte> data, int offset) => View = data.Array[offset];
    }

    /// <summary>
    /// Another visitor's client: it says who it is with the profile given, and keeps what the relay
    /// passes on from the scene's client.
    /// </summary>
    private sealed class Peer : IDisposable
    {
        private readonly TcpClient _client = new TcpClient();
        private readonly Stream _stream;
        private readonly ConcurrentQueue<byte[]> _received = new ConcurrentQueue<byte[]>();

        public Peer(UserProfile profile)
        {
            _client.Connect("127.0.0.1", s_relay.Port);
            _stream = _client.GetStream();
            // The relay's first frame carries this client's id at offset 1, after its kind byte. A
            // background thread then queues each later frame until a read fails or the connection
            // closes, which ends the thread quietly.
            Id = BitConverter.ToInt32(Read(), 1);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        _received.Enqueue(Read());
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            // A null profile makes a peer that never introduces itself, as the kick at the end of
            // the visitors test uses.
            if (profile != null)
            {
                Send(MessageTypes.VISITOR_PROFILE, Encoding.UTF8.GetBytes(profile.SerializeForOtherVisitors()));
            }
        }

        public int Id { get; }

        /// <summary>
        /// Ints, bools, vectors and rotations as NetworkStream writes them; bytes as they are.
        /// </summary>
        public void Send(MessageTypes type, params object[] values)
        {
            // The NetworkStream carries the type and the typed values, and values of any other
            // type are skipped. Byte arrays are appended after all typed values, wherever they
            // stand in the arguments.
            var stream = new NetworkStream();
            stream.SendNextInt((int)type);
            var message = new List<byte>();
            foreach (object value in values)
            {
                if (value is int i) stream.SendNextInt(i);
                else if (value is bool b) stream.SendNextBool(b);
                else if (value is Vector3 v) stream.SendNext(v);
                else if (value is Quaternion q) stream.SendNext(q);
            }
            message.AddRange(stream.ToArray());
            message.AddRange(values.OfType<byte[]>().SelectMany(x => x));
            // A 4-byte length goes in front of the message. For example, CONTENT_STATE, 1, 7 and
            // one byte make a 13-byte message and a 17-byte frame.
            var frame = BitConverter.GetBytes(message.Count).Concat(message).ToArray();
            _stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// The next message of this type from the scene's client; those before it are passed over.
        /// </summary>
        public byte[] Next(MessageTypes type)
        {
            // Frames that are not relay messages, or are messages of another type, are dequeued
            // and dropped. The array returned starts at offset 5, with the type's four bytes
            // first.
            byte[] found = null;
            Until(() =>
            {
                while (found == null && _received.TryDequeue(out byte[] frame))
                {
                    if (frame[0] == RelayServer.Message && BitConverter.ToInt32(frame, 5) == (int)type)
                    {
                        found = frame.Skip(5).ToArray();
                    }
                }
                return found != null;
            });
            return found;
        }

        /// <summary>
        /// Only frames still queued are scanned, so a Left frame already dropped by Next is not
        /// found.
        /// </summary>
        public bool HasLeft(int id) => _received.Any(f => f[0] == RelayServer.Left && BitConverter.ToInt32(f, 1) == id);

        public void Dispose() => _client.Dispose();

        /// <summary>
        /// Each frame is a 4-byte length followed by that many bytes. ReadExactly throws if the
        /// stream ends first, and that exception ends the reader thread.
        /// </summary>
        private byte[] Read()
        {
            var length = new byte[4];
            _stream.ReadExactly(length, 0, 4);
            var frame = new byte[BitConverter.ToInt32(length, 0)];
            _stream.ReadExactly(frame, 0, frame.Length);
            return frame;
        }
    }
}
