using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using CymaticLabs.Unity3D.Amqp;
using CustomEncoders;
using Lanrolin;
using Lanrolin.SIP;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using Servers;
using SIPSorcery.Media;
using SIPSorcery.Net;
using SIPSorceryMedia.Abstractions;
using SIPSorceryMedia.Windows;
using UnityEngine;
using Xunit;
using static TestSupport;

/// <summary>
/// Voice, broker events and sending chat, then the rules they rest on: the scene as example/ builds it, signed in as anna and in
/// exhibition 1, against the cloud API, SIP conference server and relay started in-process and the broker on
/// this machine (whose two queues this test's listener must be the only one to read).
/// </summary>
public class VoiceTests : IDisposable
{
    private static CloudApiServer s_cloud;
    private static BrokerPublisher s_broker;
    private static SipServer s_sip;
    private static RelayServer s_relay;

    private readonly TextWriter _console = Console.Out;
    private readonly Tee _log;
    private ExhibitionBehaviour _exhibition;
    private readonly List<string> _joined = new List<string>();
    private readonly List<string> _left = new List<string>();

    public VoiceTests()
    {
        EngineHost.Reset();
        ApplicationSettings settings = LanrolinApplication.Settings;
        if (s_cloud == null)
        {
            s_cloud = ServersHost.StartCloudApi(ServersHost.DataFolder, 0);
            s_broker = new BrokerPublisher(settings.BrokerHost, settings.BrokerPort);
            s_sip = ServersHost.StartSip(s_cloud, s_broker, ServersHost.CertificatePemPath, 0);
            s_relay = ServersHost.StartRelay(0);
        }
        using (IConnection connection = new ConnectionFactory { HostName = settings.BrokerHost, Port = settings.BrokerPort }.CreateConnection())
        using (IModel channel = connection.CreateModel())
        {
            channel.QueuePurge(BrokerPublisher.EventQueue);
            channel.QueuePurge(BrokerPublisher.MessageQueue);
        }
        settings.CloudApiLink = $"http://127.0.0.1:{s_cloud.Port}/api/";
        settings.AdminLink = $"http://127.0.0.1:{s_cloud.Port}/admin/site/";
        settings.SipServer = "localhost";
        settings.SipPort = s_sip.Port;
        settings.MultiplayerPort = s_relay.Port;
        _log = new Tee(_console);
        Console.SetOut(_log);
    }

    public void Dispose()
    {
        // The program's leave: the call and the registration end, which takes the cancel's second.
        if (_exhibition != null && _exhibition.LocalVisitor != null)
        {
            Run(_exhibition.LeaveExhibition());
            EngineHost.RunFor(1.2f);
        }
        EngineHost.Reset();
        UserSettings.AudioInput = ICommunicationProvider.DefaultInputDeviceName;
        SIPController.SettingsInDeviceIndex = -1;
        Console.SetOut(_console);
    }

    private static LanrolinCloudProvider Cloud => LanrolinApplication.Instance.CloudProvider;
    private SIPController Sip => (SIPController)_exhibition.CommunicationProvider;
    private ILanrolinChannelSession Zone => Sip.CurrentConcreteZoneChannel;

    [Fact]
    public void Voice_RegistersEntersJoinsSwitchesMutesChangesDeviceAndEnds()
    {
        Build();
        SIPController wrong = new SIPController();
        Assert.False(Run(wrong.Register("anna", "not-anna-sip", FreePort(), "localhost", s_sip.Port)));
        wrong.Uninitialize();
        Run(Cloud.SendMessageToRoom("anna", "3001", "kept in history"));

        // Initialize registers with the profile's SIP password; EnterExhibition adds anna to the rooms.
        Enter();
        Assert.DoesNotContain("Voice is off", _log.ToString());
        Assert.Equal("3000", Sip.WorldExhibitionChannel.ChannelName);
        Assert.All(new[] { 10, 11, 12 }, group => Assert.True(s_cloud.Store.RoomMembers[group]["101"]));
        Assert.True(s_cloud.Store.SipReloads > 0);

        // A device picked outside any room calls no room, and the first zone's room is still joined.
        UserSettings.AudioInput = "Stand-in Microphone";
        _log.Clear();
        JoinZone1();
        Assert.True(Sip.IsInCall);
        // The SRTP keys of the offer and the answer stay out of the controller's own log lines.
        Assert.DoesNotContain(Regex.Split(_log.ToString(), @"\n(?=(?:Warning: |Error: )?<color|SIP )"), entry => entry.Contains("[LanrolinSIP]") && entry.Contains("inline:"));
        Assert.Contains("\"Robotics\"", Reply("getchatgroup"));
        Assert.Contains("kept in history", Reply("getmessagehistory"));
        // The first call of an exhibition starts muted; the server's add-member comes through the broker.
        Assert.True(Sip.IsMuted);
        Until(() => Zone.Participants.ContainsKey("anna"));

        // Quick zone changes: one call, to the last room asked for, once the debounce has passed.
        _exhibition.OnLocalVisitorSwitchZoneState("2", true);
        _exhibition.OnLocalVisitorSwitchZoneState("1", true);
        _exhibition.OnLocalVisitorSwitchZoneState("2", true);
        EngineHost.RunFor(2.5f);
        Assert.Equal(new[] { "3001" }, _joined);
        Until(() => _joined.Count == 2);
        Assert.Equal(new[] { "3001", "3002" }, _joined);
        Assert.Equal(new[] { "3001" }, _left);
        Assert.Equal("3002", Zone.ChannelName);

        var muting = new List<string>();
        Sip.OnMicMuted += () => muting.Add("mic off");
        Sip.OnMicUnmuted += () => muting.Add("mic on");
        Sip.OnOutputMuted += () => muting.Add("output off");
        Sip.SetLocalMute(true);
        Assert.True(Sip.IsMuted);
        Sip.SetLocalMute(false);
        Sip.MuteOutput(true);
        Assert.Equal(new[] { "mic off", "mic on", "output off" }, muting);

        // The stored device was taken down on entering, so the player's first pick restarts the call on it.
        int recordings = 0;
        Sip.OnRecordingStarted += () => recordings++;
        Assert.Contains("Stand-in Line In", Sip.AvaliableInputAudioDevices.AvailableDevices.Select(d => d.Name));
        UserSettings.AudioInput = "Stand-in Line In";
        Until(() => _joined.Count == 3);
        Assert.Equal(new[] { "3001", "3002" }, _left);
        Assert.Equal("3002", _joined[2]);
        Assert.Equal(1, SIPController.SettingsInDeviceIndex);
        Assert.Equal(1, recordings);

        // Two endings at once, a device pick's restart among them, and the visitor leaves before they are over:
        // each returns once the call it ended is down, and no call is placed after the leave.
        System.Threading.Tasks.Task[] endings = { Sip.ResetCall(), Sip.EndCall() };
        _log.Clear();
        Run(_exhibition.LeaveExhibition());
        EngineHost.RunUntil(System.Threading.Tasks.Task.WhenAll(endings), 5f);
        EngineHost.RunFor(1.5f);
        Assert.DoesNotContain("Called to conference", _log.ToString());
        Assert.Null(Zone);
        Assert.False(Sip.IsInCall);
        Assert.Equal(3, _left.Count);
    }

    [Fact]
    public void Rule_AfterARoomTurnsTheCallDownZonesAreCalledAndACallLeftRingingIsCancelled()
    {
        Build();
        Enter();
        // Exhibition 2's room, which anna hasn't entered.
        Run(Sip.JoinToChannel(("3100", 20)));
        Until(() => !Sip.IsCalling);
        // Zone 2 walked through while its room's call rings: the call is cancelled; then zone 1's room is called.
        _exhibition.OnLocalVisitorSwitchZoneState("2", true);
        _exhibition.OnLocalVisitorSwitchZoneState("2", false);
        EngineHost.RunFor(1.2f);
        Assert.Contains("Cancelling call to sips:3002@", _log.ToString());
        JoinZone1();
    }

    [Fact]
    public void BrokerEvents_ReachTheZoneChannelTheSpeakingSignAndTheChatChannels()
    {
        Build();
        Enter();
        JoinZone1();
        LanrolinCloudProvider boris = new GameObject("Boris").AddComponent<LanrolinCloudProvider>();
        Assert.True(Run(boris.TryInitialize("boris", "boris-pass")).Item1);
        ArriveAsRemoteVisitor(7, boris.LocalUserProfile);
        Visitor borisVisitor = _exhibition.GetVisitorByNetworkId(7);
        Assert.Contains("boris", Sip.WorldExhibitionChannel.Participants.Keys);

        // As the conference server publishes them.
        s_broker.PublishEvent("add-member", "3001", "boris");
        Until(() => Zone.Participants.ContainsKey("boris"));
        Assert.Same(borisVisitor, Zone.Participants["boris"].Visitor);
        s_broker.PublishEvent("start-talking", "3001", "boris");
        Until(() => borisVisitor._displaySpeakingAnimator.GetBool("Speaking"));
        s_broker.PublishEvent("stop-talking", "3001", "boris");
        Until(() => !borisVisitor._displaySpeakingAnimator.GetBool("Speaking"));
        s_broker.PublishEvent("del-member", "3001", "boris");
        Until(() => !Zone.Participants.ContainsKey("boris"));
        // The same with the domain part.
        s_broker.PublishEvent("add-member", "3001", "boris@localhost");
        s_broker.PublishEvent("start-talking", "3001", "boris@localhost");
        Until(() => borisVisitor._displaySpeakingAnimator.GetBool("Speaking"));
        s_broker.PublishEvent("del-member", "3001", "boris@localhost");
        Until(() => !Zone.Participants.ContainsKey("boris"));

        var roomMessages = new List<string>();
        Zone.OnAfterMessageReceived += (name, text) => roomMessages.Add($"{name}: {text}");
        Run(boris.SendMessageToRoom("boris", "3001", "hello room"));
        Until(() => roomMessages.Count == 1);
        Assert.Equal($"{boris.LocalUserProfile.DisplayName}: hello room", roomMessages[0]);

        var opened = new List<DirectMessageChannel>();
        Sip.DirrectChannelActivated += channel => opened.Add(channel);
        Run(boris.SendMessageToDirrect("boris", "anna", "psst"));
        Run(boris.SendMessageToDirrect("boris", "anna", "again"));
        Until(() => opened.Count == 1 && opened[0].Messages.Count == 2);
        Assert.Same(Sip.DirrectChannels["boris"], opened[0]);
        Assert.Equal(new[] { "psst", "again" }, opened[0].Messages.Select(m => m.Text));
        Assert.Equal(boris.LocalUserProfile.DisplayName, opened[0].Messages[0].SenderDisplayName);
    }

    [Fact]
    public void SendingChat_ComesBackFromTheBrokerAndTheChatCallsReachTheServer()
    {
        Build();
        Enter();
        JoinZone1();
        var roomMessages = new List<string>();
        Zone.OnAfterMessageReceived += (name, text) => roomMessages.Add($"{name}: {text}");
        s_cloud.Store.InvalidJsonReplies = 1;
        Zone.BeginSendText("hello from anna", null);
        Until(() => roomMessages.Count == 1);
        Assert.Equal($"{Cloud.LocalUserProfile.DisplayName}: hello from anna", roomMessages[0]);

        // As the participants list's direct chat button and the direct chat window call them.
        var boris = new LanrolinChannelParticipant("boris", "boris@localhost", "boris", "boris", "boris", "3001", false, false, false);
        DirectMessageChannel direct = Sip.ActivateDirrectChannel(boris);
        Sip.SendDirectMessage(direct.RemoteSipId, "hi boris");
        Until(() => direct.Messages.Count == 1);
        Assert.Equal("hi boris", direct.Messages[0].Text);
        Assert.Single(Sip.DirrectChannels);

        Assert.Contains("hello from anna", (string)Run(Cloud.GetRoomMessageHistory(Sip.LocalSipAccount, Zone.ChannelName, 10)));
        JToken room = JObject.FromObject(Run(Cloud.GetConferenceroomInfo(11)))["data"];
        Assert.Contains("101", room["members"].Select(m => (string)m["account_id"]));
        SipGroupInfo group = Run(Cloud.CreateChatGroup("Anna's group"));
        Run(Cloud.UpdateChatGroup(group.id, "Robot talk", Cloud.LocalUserProfile.sip_account_id, false));
        room = JObject.FromObject(Run(Cloud.GetConferenceroomInfo(group.id)))["data"];
        Assert.Equal((group.sip, "Robot talk", true), ((string)room["sip"], (string)room["display_name"], (bool)room["members"][0]["is_moder"]));
    }

    [Fact]
    public void Rule_AmqpMessagesReachTheirHandlerOnThePlayerLoopUntilUnsubscribed()
    {
        // The loop's context is the one the client captures, as on Unity's main thread.
        EngineHost.Frame();
        AmqpClient client = new GameObject("Broker").AddComponent<AmqpClient>();
        client.AmqpPort = LanrolinApplication.Settings.BrokerPort;
        var received = new List<(int, string)>();
        var subscription = new AmqpQueueSubscription(BrokerPublisher.EventQueue, false,
            message => received.Add((Environment.CurrentManagedThreadId, Encoding.UTF8.GetString(message.Message.Body))));
        client.OnConnected.AddListener(connected => connected.SubscribeToQueue(subscription));
        client.ConnectToHost();
        s_broker.PublishEvent("start-talking", "3001", "boris");
        Until(() => received.Count == 1);
        Assert.Equal(Environment.CurrentManagedThreadId, received[0].Item1);
        Assert.Equal(SipEventType.StartTalking, Newtonsoft.Json.JsonConvert.DeserializeObject<LanrolinSipEvent>(received[0].Item2).Action);

        client.UnsubscribeFromQueue(subscription);
        s_broker.PublishEvent("stop-talking", "3001", "boris");
        EngineHost.RunFor(0.3f);
        Assert.Single(received);
    }

    [Fact]
    public void Rule_SipEventActionsAreReadFromTheirNames()
    {
        string[] names = { "conference-create", "conference-destroy", "add-member", "del-member", "kick-member", "mute-member", "unmute-member", "start-talking", "stop-talking", "dance" };
        SipEventType[] actions = names.Select(name => new LanrolinSipEvent { action = name }.Action).ToArray();
        Assert.Equal(new[] { SipEventType.ConferenceCreate, SipEventType.ConferenceDestroy, SipEventType.AddMember, SipEventType.DelMember, SipEventType.KickMember,
            SipEventType.MuteMember, SipEventType.UnmuteMember, SipEventType.StartTalking, SipEventType.StopTalking, SipEventType.None }, actions);
    }

    [Fact]
    public void Rule_TheOfferCarriesTheEncodersFormatsAndAKeyAndTheAnswerMustShareBoth()
    {
        var endPoint = new CustomWindowsAudioEndPoint(new OpusAudioEncoder());
        Func<VoIPMediaSession> session = () => new VoIPMediaSession(new VoIPMediaSessionConfig { RtpSecureMediaOption = RtpSecureMediaOptionEnum.SdpCryptoNegotiation, MediaEndPoint = endPoint.ToMediaEndPoints() });
        VoIPMediaSession caller = session();
        SDPMediaAnnouncement offer = SDP.ParseSDPDescription(caller.CreateOffer(IPAddress.Loopback).ToString()).Media[0];
        Assert.Equal(("RTP/SAVP", 1), (offer.Transport, offer.Crypto.Count));
        Assert.Equal(endPoint.GetAudioSourceFormats().Select(f => f.FormatName), offer.Formats.Select(f => f.FormatName));

        // Another session's offer serves as the answer: the same format, its own key.
        SDP answer = SDP.ParseSDPDescription(session().CreateOffer(IPAddress.Loopback).ToString());
        Assert.Equal(SetDescriptionResultEnum.OK, caller.SetRemoteDescription(SdpType.answer, SDP.ParseSDPDescription(answer.ToString())));
        answer.Media[0].Crypto.Clear();
        Assert.Equal(SetDescriptionResultEnum.CryptoNegotiationFailed, caller.SetRemoteDescription(SdpType.answer, SDP.ParseSDPDescription(answer.ToString())));
        answer.Media[0].Formats[0] = new AudioFormat(0, "PCMU", 8000, 1, null);
        Assert.Equal(SetDescriptionResultEnum.NoMatchingMediaType, caller.SetRemoteDescription(SdpType.answer, SDP.ParseSDPDescription(answer.ToString())));
        caller.Close(null);
    }

    [Fact]
    public void Rule_TheSipServersCertificateIsCheckedAgainstTheTrustedOnes()
    {
        string untrusted = Path.Combine(Path.GetTempPath(), $"voice-untrusted-{Guid.NewGuid():N}.pem");
        SipServer other = ServersHost.StartSip(s_cloud, s_broker, untrusted, 0);
        // A certificate of its own, read as it starts, that the bundle the process trusts doesn't hold.
        File.Delete(untrusted);
        File.Delete(untrusted + ".key");
        // Uninitialize reaches the scene's exhibition object.
        _exhibition = ExampleScene.Build();
        // The loop's context first: xunit's own waits for the transport's receive loops, which end on the loop.
        EngineHost.Frame();
        SIPController sip = new SIPController();
        Assert.False(Run(sip.Register("anna", "anna-sip", FreePort(), "localhost", other.Port)));
        sip.Uninitialize();
        Assert.Contains("RemoteCertificate", _log.ToString());
    }

    private static T Run<T>(System.Threading.Tasks.Task<T> task) => EngineHost.RunUntil(task, 60f);

    private static void Run(System.Threading.Tasks.Task task) => EngineHost.RunUntil(task, 60f);

    /// <summary>
    /// The scene, signed in as anna, with a zone for each stand of exhibition 1.
    /// </summary>
    private void Build()
    {
        _exhibition = ExampleScene.Build();
        Assert.True(Run(Cloud.TryInitialize("anna", "anna-pass")).Item1);
        ExampleScene.AddZones(Cloud.AvaliableExhibitions.OrderBy(e => e.Id).First());
        EngineHost.Frame();
    }

    private void Enter()
    {
        Run(_exhibition.EnterExhibition(1));
        Sip.ConnectedToConcreteZoneEvent += channel => _joined.Add(channel.ChannelName);
        Sip.LeaveConcreteZoneEvent += channel => _left.Add(channel.ChannelName);
    }

    /// <summary>
    /// What zone 1's trigger does when the local visitor walks in; the first room is called at once.
    /// </summary>
    private void JoinZone1()
    {
        _exhibition.OnLocalVisitorSwitchZoneState("1", true);
        Until(() => _joined.Count == 1);
        Assert.Equal("3001", Zone.ChannelName);
    }

    /// <summary>
    /// The body of the cloud API's reply to a path, as LanrolinCloudProvider logs it.
    /// </summary>
    private string Reply(string path)
    {
        return Regex.Match(_log.ToString(), Regex.Escape(path) + @"/?\s*\|200\|\r?\n(.*)").Groups[1].Value;
    }

    /// <summary>
    /// The profile message that the relay hands on when another visitor arrives.
    /// </summary>
    private void ArriveAsRemoteVisitor(int networkId, UserProfile profile)
    {
        var stream = new Lanrolin.Network.NetworkStream();
        stream.SendNextInt((int)Lanrolin.Network.Protocols.MessageTypes.VISITOR_PROFILE);
        _exhibition.ReceiveNetworkMessage(networkId, stream.ToArray().Concat(Encoding.UTF8.GetBytes(profile.SerializeForOtherVisitors())).ToArray());
    }

    /// <summary>
    /// Keeps what the console is given (the scripts' log), and passes it on.
    /// </summary>
    private class Tee : TextWriter
    {
        private readonly StringBuilder _text = new StringBuilder();
        private readonly TextWriter _console;

        public Tee(TextWriter console)
        {
            _console = console;
        }

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            Write(value.ToString());
        }

        public override void Write(string value)
        {
            // The SIP transports and the broker log from their own threads.
            lock (_text)
            {
                _text.Append(value);
            }
            _console.Write(value);
        }

        public void Clear()
        {
            lock (_text)
            {
                _text.Clear();
            }
        }

        public override string ToString()
        {
            lock (_text)
            {
                return _text.ToString();
            }
        }
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Any, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
