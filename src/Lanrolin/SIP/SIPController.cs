/*
 * Connects a Unity client to a SIP server for conference-room voice calls, and routes room events
 * and group and direct text messages to channel sessions. Initialize registers through a nested
 * client that keeps one transport for registration and a second, on the next local port, for
 * calls. StartCall builds a fresh SRTP media session and audio endpoint before dialing, and the
 * answer comes back through ConnectedToConferenceCallEvent into OnConnectedToConferenceCall.
 * Teardown runs through one shared cancel delegate: EndCall fires it without closing registration,
 * and Uninitialize fires it with closing. JoinToChannel and the answer handler share two room
 * configs, the last requested and the one being processed, and redial after a 3 s debounce when
 * they differ.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UnityEngine;
using Cysharp.Threading.Tasks;
using NAudio;
using NAudio.Wave;
using SIPSorcery.Media;
using SIPSorcery.Net;
using SIPSorcery.SIP;
using SIPSorcery.SIP.App;
using SIPSorceryMedia.Abstractions;
using SIPSorceryMedia.Windows;
using System.Linq;
using LanrolinSDK;
using Lanrolin.SIP;

namespace Lanrolin.SIP
{
    /// <summary>
    /// _isCalling and _isInCall are plain fields written from async continuations. _isCalling is
    /// cleared only by a connected answer, a cancelled StartCall, EndCall or Uninitialize, and it
    /// gates JoinToChannel.
    /// </summary>
    public sealed class SIPController : ICommunicationProvider
    {
        /// <summary>
        /// Boxes the cancel delegate so the controller and every client it creates add to and
        /// invoke one shared field. A delegate passed by value would be a copy, and a later += on
        /// it would not reach the other side.
        /// </summary>
        private class ActionHolder
        {
            /// <summary>
            /// Invoked with true to also stop registration and with false to end only the call.
            /// Handlers run in the order they were added, and each async one returns at its first
            /// await.
            /// </summary>
            public Action<bool> CancelAction;
        }

        /// <summary>
        /// Owns the SIP side of one registration. It keeps the registration transport and agent,
        /// plus the call transport, user agent, media session and audio endpoint that
        /// ActivateUserAgent rebuilds for every call.
        /// </summary>
        private class SIPClient
        {
            /// <summary>
            /// Milliseconds that Register polls for success, in 100 ms steps, so at most 50 polls.
            /// </summary>
            private const int REGISTER_TIMEOUT = 5000;

            /// <summary>
            /// Raised on a 200 OK whose SDP was applied, carrying the room last passed to
            /// CallToConference(string). The controller subscribes to it in Register.
            /// </summary>
            public event Action<string> ConnectedToConferenceCallEvent;

            /// <summary>
            /// Set by a closing cancel; it also ends a Register poll that is still waiting for
            /// success.
            /// </summary>
            private bool _stopped = false;
            private bool _isCallHungup = false;
            /// <summary>
            /// Reset by ActivateUserAgent and set by CallFailed, so the cancel handler sends no
            /// CANCEL for a call the server already ended.
            /// </summary>
            private bool _hasCallFailed = false;

            /// <summary>
            /// Only CallToConference(string) writes this. An answer to CallTo or to the
            /// parameterless CallToConference therefore reports whichever room was stored last.
            /// </summary>
            private string _lastConferenceNumberCalled;

            /// <summary>
            /// The constructor replaces the initializers of the login, password, port and server
            /// fields; _conferenceID and _SIPScheme keep theirs.
            /// </summary>
            private readonly int _clientLocalPort = 993;
            private readonly string _clientLogin = "1011";
            private readonly string _clientPassword = "<password>";
            private readonly string _serverDNS = "";
            private readonly int _destinationPort = 993;
            private readonly string _conferenceID = "1000004";
            /// <summary>
            /// With the sips scheme, every URI built below requires TLS, which the TLS channel
            /// added to each transport provides.
            /// </summary>
            private readonly SIPSchemesEnum _SIPScheme = SIPSchemesEnum.sips;

            /// <summary>
            /// _transport carries calls on the local port plus one and is replaced for each call.
            /// _transportRegistration carries REGISTER on the local port itself and lives until a
            /// closing cancel.
            /// </summary>
            private SIPTransport _transport;
            private SIPTransport _transportRegistration;
            private SIPController _controller;
            private SIPRegistrationUserAgent _registrationUserAgent;
            private SIPClientUserAgent _userAgent;

            /// <summary>
            /// _srtpSession and _offerSDP are created together in ActivateUserAgent. Every call
            /// descriptor sends this offer, so each call must follow a fresh ActivateUserAgent to
            /// get a matching media session.
            /// </summary>
            private VoIPMediaSession _srtpSession;
            private SDP _offerSDP;
            private CustomWindowsAudioEndPoint _audioSession;
            /// <summary>
            /// Milliseconds left in the registration wait, reset to REGISTER_TIMEOUT by each
            /// Register.
            /// </summary>
            private int _registerTimeoutTimer;

            private string ServerURI => $"{_SIPScheme}:{_serverDNS}:{_destinationPort}";
            private string DestinationRoom => $"{_SIPScheme}:{_conferenceID}@{_serverDNS}";
            /// <summary>
            /// True from ActivateUserAgent until a cancel handler has shut the call transport down.
            /// </summary>
            public bool IsCallTransportActive => _transport != null;
            /// <summary>
            /// EndCall polls this to learn that the cancel handler has finished. The handler nulls
            /// _transport only after the hangup and its 1 s wait, and only if no call was placed since.
            /// </summary>
            public SIPTransport CallTransport => _transport;
            public string Login => _clientLogin;
            public string ServerDNS => _serverDNS;

            /// <summary>
            /// Only stores settings and subscribes to the controller's OnForceClosed; no socket
            /// opens until Register or ActivateUserAgent runs.
            /// </summary>
            public SIPClient(SIPController controller, string login, string password, int localPort, string serverDns, int destinationPort)
            {
                _controller = controller;
                _clientLogin = login;
                _clientPassword = password;
                _clientLocalPort = localPort;
                _serverDNS = serverDns;
                _destinationPort = destinationPort;

                // A later ForceClose on the controller closes this client's audio endpoint, if a
                // call has created one.
                _controller.OnForceClosed += OnControllerForceClosed;
            }

            /// <summary>
            /// The chained constructor runs first, so _controller is set before the cancel handler
            /// that uses it is attached.
            /// </summary>
            public SIPClient(SIPController controller, string login, string password, int localPort, string serverDns, int destinationPort, ActionHolder cancelActionHolder)
                : this(controller, login, password, localPort, serverDns, destinationPort)
            {
                Initialize(cancelActionHolder);
            }

            /// <summary>
            /// Adds this client's teardown handler to the shared holder. The order of steps
            /// matters: audio and media stop first, then the SIP dialog ends with BYE or CANCEL,
            /// then the call transport shuts down, and only a closing cancel also stops
            /// registration.
            /// </summary>
            public void Initialize(ActionHolder cancelActionHolder)
            {
                // The handler is async void, so Invoke returns at the first await. Callers that
                // need the teardown finished must wait until CallTransport is no longer the one it ended.
                cancelActionHolder.CancelAction += async (bool closeConnection) =>
                {
                    Log(this, "Ending the call.");
                    // The call transport of this cancel. A call placed while it waits below has its own.
                    var transport = _transport;

                    // Audio and the media session are closed before the first await, so they are
                    // already released when Invoke returns to EndCall or Uninitialize.
                    CloseAudioSession();

                    // Closed and disposed, then nulled so that a second cancel skips it.
                    if (_srtpSession != null)
                    {
                        _srtpSession.Close(null);
                        _srtpSession.Dispose();
                        _srtpSession = null;
                    }

                    // With no user agent yet, as before any call was placed, the dialog steps, the
                    // 1 s wait and OnConnectionStopped are all skipped.
                    if (!_isCallHungup && _userAgent != null)
                    {
                        // An answered call gets BYE and an unanswered one gets CANCEL, unless
                        // CallFailed already ended it. In that case nothing is sent, but the wait
                        // below still runs.
                        if (_userAgent.IsUACAnswered)
                        {
                            Log(this, "Hanging up call to " + _userAgent.CallDescriptor.To + ".");
                            _userAgent.Hangup();
                        }
                        else if (!_hasCallFailed)
                        {
                            Log(this, "Cancelling call to " + _userAgent.CallDescriptor.To + ".");
                            _userAgent.Cancel();
                        }

                        // Because the transport shuts down only after this delay, the BYE or
                        // CANCEL goes out on it first.
                        Log(this, "Waiting 1s for call to clean up...");
                        await Task.Delay(1000);

                        // Raised once for each cancel that reaches this branch, whether it hung
                        // up, cancelled or sent nothing.
                        _controller.OnConnectionStopped?.Invoke();
                    }

                    if (transport != null)
                    {
                        Log(this, "Shutting down SIP transport...");
                        transport.Shutdown();

                        // Example: EndCall captures transport T1. If nothing redials during the 1
                        // s wait, _transport is nulled here and EndCall's poll ends. If a call
                        // created T2 meanwhile, _transport stays T2, and the poll ends on that
                        // change instead.
                        if (_transport == transport)
                            _transport = null;
                    }

                    // A closing cancel ends registration too. Setting _stopped first also releases
                    // a Register call that is still polling.
                    if (closeConnection)
                    {
                        _stopped = true;

                        if (_registrationUserAgent != null)
                        {
                            _registrationUserAgent.Stop(true);
                        }

                        if (_transportRegistration != null)
                        {
                            Log(this, "Shutting down SIP registration transport...");
                            _transportRegistration.Shutdown();
                        }

                        // Nulled so that a later closing cancel does not stop the agent again.
                        _registrationUserAgent = null;
                    }
                };
            }

            /// <summary>
            /// Builds the registration transport and agent, starts the agent, then polls every 100
            /// ms until success, a closing cancel or 5000 ms. Failure events only log, so a
            /// rejected registration still waits out the full timeout. So does a setup that threw,
            /// because the exception is only logged and the poll still runs.
            /// </summary>
            public async Task<bool> Register()
            {
                Log(this, "Registration started.");

                var isRegistered = false;

                _registerTimeoutTimer = REGISTER_TIMEOUT;

                try
                {
                    _transportRegistration = new SIPTransport();
                    // The TLS, TCP and UDP channels all use the same local port on every
                    // interface; BypassCertificateValidation false keeps the server certificate
                    // checked.
                    var tlsChannel = new SIPTLSChannel(new IPEndPoint(IPAddress.Any, _clientLocalPort), false, null) { BypassCertificateValidation = false };
                    var tcpChannel = new SIPTCPChannel(new IPEndPoint(IPAddress.Any, _clientLocalPort));
                    var udpChannel = new SIPUDPChannel(new IPEndPoint(IPAddress.Any, _clientLocalPort));
                    _transportRegistration.AddSIPChannel(tlsChannel);
                    _transportRegistration.AddSIPChannel(tcpChannel);
                    _transportRegistration.AddSIPChannel(udpChannel);

                    _transportRegistration.EnableTraceLogs();
                    // 600 is the requested registration expiry, in seconds as SIP Expires values
                    // are.
                    _registrationUserAgent = new SIPRegistrationUserAgent(_transportRegistration, _clientLogin, _clientPassword, ServerURI, 600);

                    _registrationUserAgent.RegistrationFailed += (uri, resp, err) =>
                    {
                        LogWarning(this, $"{uri}: {err}");
                    };

                    _registrationUserAgent.RegistrationTemporaryFailure += (uri, resp, msg) =>
                    {
                        LogWarning(this, $"{uri}: {msg}");
                    };

                    _registrationUserAgent.RegistrationRemoved += (uri, resp) =>
                    {
                        LogWarning(this, $"{uri} registration failed.");
                    };

                    _registrationUserAgent.RegistrationSuccessful += (uri, resp) =>
                    {
                        // The closure captures this local, which is how the poll below learns of
                        // success from the agent's callback.
                        isRegistered = true;
                        Log(this, $"{uri} registration succeeded.");
                    };

                    // The result arrives through the handlers above, and the poll below waits on
                    // it.
                    _registrationUserAgent.Start();
                }
                catch (Exception e)
                {
                    LogError(this, e.Message);
                }

                // Example: success after 1.2 s ends the loop on about its 12th or 13th check. With
                // no success, the loop ends after 50 checks, about 5 s.
                while (!isRegistered && !_stopped && _registerTimeoutTimer > 0)
                {
                    await Task.Delay(100);
                    _registerTimeoutTimer -= 100;
                }

                return isRegistered;
            }

            /// <summary>
            /// Builds everything one call needs and must run before CallToConference or CallTo: a
            /// call transport on the local port plus one, an Opus audio endpoint handed to the
            /// controller, and an SRTP media session whose SDP offer the call will carry. Example:
            /// local port 40000 registers on 40000 and calls from 40001.
            /// </summary>
            public void ActivateUserAgent()
            {
                // Cleared for each call, so a failure of the previous call does not suppress this
                // call's CANCEL.
                _hasCallFailed = false;
                _transport = new SIPTransport();
                var tlsChannel = new SIPTLSChannel(new IPEndPoint(IPAddress.Any, _clientLocalPort + 1), false, null) { BypassCertificateValidation = false };
                var tcpChannel = new SIPTCPChannel(new IPEndPoint(IPAddress.Any, _clientLocalPort + 1));
                var udpChannel = new SIPUDPChannel(new IPEndPoint(IPAddress.Any, _clientLocalPort + 1));

                _transport.AddSIPChannel(tlsChannel);
                _transport.AddSIPChannel(tcpChannel);
                _transport.AddSIPChannel(udpChannel);

                _transport.EnableTraceLogs();

                // A new endpoint is made for each call. SetAudioEndPoint subscribes to it, so
                // muting and the controller's events follow the current call.
                _audioSession = new CustomWindowsAudioEndPoint(new CustomEncoders.OpusAudioEncoder());

                _controller.SetAudioEndPoint(_audioSession);

                // SdpCryptoNegotiation puts the SRTP keys in the SDP itself, so the offer carries
                // crypto lines and media needs no separate handshake.
                var voipMediaSessionConfig = new SIPSorcery.Media.VoIPMediaSessionConfig()
                {
                    RtpSecureMediaOption = RtpSecureMediaOptionEnum.SdpCryptoNegotiation,
                    MediaEndPoint = _audioSession.ToMediaEndPoints()
                };

                _srtpSession = new VoIPMediaSession(voipMediaSessionConfig);

                _offerSDP = _srtpSession.CreateOffer(IPAddress.Any);
                Log(this, "SDP offer created.");

                _userAgent = new SIPClientUserAgent(_transport);

                _userAgent.CallTrying += (uac, resp) =>
                {
                    Log(this, $"{uac.CallDescriptor.To} Trying: {resp.StatusCode} {resp.ReasonPhrase}.");
                };

                // A 183 Session Progress with SDP starts RTP early, before the answer. The answer
                // handler then finds the session started even if the 200 OK has no body.
                _userAgent.CallRinging += async (uac, resp) =>
                {
                    Log(this, $"{uac.CallDescriptor.To} Ringing: {resp.StatusCode} {resp.ReasonPhrase}.");

                    if (resp.Status == SIPResponseStatusCodesEnum.SessionProgress && resp.Body != null)
                    {
                        if (_srtpSession.SetRemoteDescription(SdpType.answer, SDP.ParseSDPDescription(resp.Body)) == SetDescriptionResultEnum.OK)
                        {
                            await _srtpSession.Start();
                            Log(this, "Remote SDP set from in progress response. RTP session started.");
                        }
                    }
                };

                // The controller's OnCallFailed includes EndFailedCall, so the call is torn down.
                // The flag set below tells that teardown not to send CANCEL.
                _userAgent.CallFailed += (uac, err, resp) =>
                {
                    _controller.OnCallFailed?.Invoke();

                    Log(this, $"Call attempt to {uac.CallDescriptor.To} Failed: {err} RespCode: {resp.Status}");

                    _hasCallFailed = true;
                };

                // Only a 200 OK can connect. With SDP, it sets the remote answer, starts RTP and
                // audio, then raises ConnectedToConferenceCallEvent. Without SDP, it fails the
                // call unless a 183 already started RTP, and in that case no connection event is
                // raised. Other codes are only logged.
                _userAgent.CallAnswered += async (iuac, resp) =>
                {
                    if (resp.Status == SIPResponseStatusCodesEnum.Ok)
                    {
                        Log(this, $"{_userAgent.CallDescriptor.To} Answered: {resp.StatusCode} {resp.ReasonPhrase}.");

                        if (resp.Body != null)
                        {
                            Log(this, "Answer SDP received.");
                            // If the answer SDP is not accepted, nothing further happens in this
                            // handler.
                            if (_srtpSession.SetRemoteDescription(SdpType.answer, SDP.ParseSDPDescription(resp.Body)) == SetDescriptionResultEnum.OK)
                            {
                                await _srtpSession.Start();
                                await _audioSession.StartAudio();
                                ConnectedToConferenceCallEvent(_lastConferenceNumberCalled);
                            }
                        }
                        else
                        {
                            if (!_srtpSession.IsStarted)
                            {
                                // Treated as a failed call: OnCallFailed leads to EndFailedCall,
                                // while this handler sends BYE itself and closes audio.
                                _controller.OnCallFailed?.Invoke();

                                Log(this, "Failed to set get remote description in session progress or final response.");
                                _userAgent.Hangup();
                                CloseAudioSession();
                            }
                        }
                    }
                    else
                    {
                        Log(this, $"{_userAgent.CallDescriptor.To} Answered: {resp.StatusCode} {resp.ReasonPhrase}.");
                    }
                };
            }

            /// <summary>
            /// Dials the fixed _conferenceID with the offer from the last ActivateUserAgent, and
            /// leaves _lastConferenceNumberCalled unchanged.
            /// </summary>
            public void CallToConference()
            {
                // The request URI includes the port. The To URI below leaves it out.
                var dest = $"{_SIPScheme}:{_conferenceID}@{_serverDNS}:{_destinationPort}";
                var callDescriptor = new SIPCallDescriptor(
                    _clientLogin,
                    _clientPassword,
                    dest,
                    $"{_SIPScheme}:{_clientLogin}@{_serverDNS}",
                    $"{_SIPScheme}:{_conferenceID}@{_serverDNS}",
                    null, null, null, SIPCallDirection.Out, SDP.SDP_MIME_CONTENTTYPE, _offerSDP.ToString(), null);

                _userAgent.Call(callDescriptor);
                Log(this, "Called to conference " + _conferenceID + ".");
            }

            /// <summary>
            /// StartCall dials through this method. Storing roomID first lets the answer handler
            /// name the room that connected. Example: roomID 2001 gives a request URI of
            /// sips:2001@D:P and a To URI of sips:2001@D.
            /// </summary>
            public void CallToConference(string roomID)
            {
                _lastConferenceNumberCalled = roomID;

                var dest = $"{_SIPScheme}:{roomID}@{_serverDNS}:{_destinationPort}";
                var callDescriptor = new SIPCallDescriptor(
                    _clientLogin,
                    _clientPassword,
                    dest,
                    $"{_SIPScheme}:{_clientLogin}@{_serverDNS}",
                    $"{_SIPScheme}:{roomID}@{_serverDNS}",
                    null, null, null, SIPCallDirection.Out, SDP.SDP_MIME_CONTENTTYPE, _offerSDP.ToString(), null);

                _userAgent.Call(callDescriptor);
                Log(this, "Called to conference " + roomID + ".");
            }

            /// <summary>
            /// Calls one user by account name on the same domain. It leaves
            /// _lastConferenceNumberCalled unchanged, so a 200 OK reports the last room dialed.
            /// </summary>
            public void CallTo(string remoteUser)
            {
                var dest = $"{_SIPScheme}:{remoteUser}@{_serverDNS}:{_destinationPort}";
                var callDescriptor = new SIPCallDescriptor(
                    _clientLogin,
                    _clientPassword,
                    dest,
                    $"{_SIPScheme}:{_clientLogin}@{_serverDNS}",
                    $"{_SIPScheme}:{remoteUser}@{_serverDNS}",
                    null, null, null, SIPCallDirection.Out, SDP.SDP_MIME_CONTENTTYPE, _offerSDP.ToString(), null);

                _userAgent.Call(callDescriptor);
                Log(this, "Called to remote user " + remoteUser + ".");
            }

            /// <summary>
            /// Only the audio endpoint is closed; the media session and the SIP dialog are left to
            /// a cancel.
            /// </summary>
            private void OnControllerForceClosed()
            {
                CloseAudioSession();
            }

            /// <summary>
            /// The null check and the reset let the answer handler, ForceClose and the cancel
            /// handler each call this without closing the endpoint twice.
            /// </summary>
            private void CloseAudioSession()
            {
                if (_audioSession != null)
                {
                    _audioSession.CloseAudio();
                    _audioSession = null;
                }
            }
        }

        /// <summary>
        /// Debounce in milliseconds before JoinToChannel redials a room that differs from the one
        /// being processed.
        /// </summary>
        private const int WaitBeforeConferenceRoomCall = 3000;

        public const int MicrophoneFrequency = 8000;
        public const int MicrophoneClipLengthSeconds = 3 * 60; //3 minutes

        public event Action OnConnectionStarted;
        public event Action OnCallCancelled;
        public event Action OnCallFailed;
        public event Action OnConnectionStopped;
        public event Action OnMicMuted;
        public event Action OnMicUnmuted;
        public event Action OnOutputMuted;
        public event Action OnOutputUnmuted;
        public event Action OnRecordingStarted;
        public event Action OnRecordingStartFailed;
        public event Action OnRecordingStopped;
        public event Action OnForceClosed;
        /// <summary>
        /// Forwarded from the client's event once OnConnectedToConferenceCall has updated channel
        /// state, whether or not the call was registered.
        /// </summary>
        public event Action<string> ConnectedToConferenceCallEvent;

        public ILanrolinChannelSession WorldExhibitionChannel => _worldChannel;
        public ILanrolinChannelSession CurrentConcreteZoneChannel => _activeSipChannel;

        public string SipDomain => _sipClient.ServerDNS;
        public string LocalSipAccount => _sipClient.Login;

        /// <summary>
        /// Sessions by room name: the world channel under the exhibition number, and each
        /// conference room that has connected. Group messages are routed by this key.
        /// </summary>
        private Dictionary<string, ILanrolinChannelSession> _channels = new Dictionary<string, ILanrolinChannelSession>();
        /// <summary>
        /// Direct channels by remote SIP account. CreateDirrectChannel adds to it with Add, so
        /// callers check the key first.
        /// </summary>
        public Dictionary<string, DirectMessageChannel> DirrectChannels { get; } = new Dictionary<string, DirectMessageChannel>();

        /// <summary>
        /// _currentProcessedChannelConfig is the room whose call is up or being handled, and
        /// _lastPotentialConferenceRoomConfig is the room JoinToChannel was last asked for. They
        /// differ while a switch is pending, and both are Empty after a leave.
        /// </summary>
        private ChannelConfig _currentProcessedChannelConfig = ChannelConfig.Empty;
        private ChannelConfig _lastPotentialConferenceRoomConfig = ChannelConfig.Empty;

        private bool _isRecording;
        public bool IsRecording => _isRecording;

        /// <summary>
        /// Replaced on each Register attempt. _actionHolder lives as long as the controller, so
        /// every client's cancel handler stays attached to it.
        /// </summary>
        private SIPClient _sipClient;
        private ActionHolder _actionHolder;

        private bool _isInCall;
        public bool IsInCall => _isInCall;

        private bool _isCalling;
        public bool IsCalling => _isCalling;

        /// <summary>
        /// The endpoint of the latest call, set through ActivateUserAgent. Ending a call does not
        /// clear it, so mute calls still reach the last endpoint.
        /// </summary>
        private SIPSorceryMedia.Windows.CustomWindowsAudioEndPoint _audioEndPoint;

        /// <summary>
        /// Reads false until some call has created an endpoint.
        /// </summary>
        public bool IsMuted => _audioEndPoint == null ? false : _audioEndPoint.MicMuted;

        private ILanrolinChannelSession _activeSipChannel;
        private ILanrolinChannelSession _worldChannel;
        /// <summary>
        /// True from EnterExhibition until the next StartCall gets past ActivateUserAgent; that
        /// call starts with the microphone muted.
        /// </summary>
        private bool _firstCall = true;

        /// <summary>
        /// Subscribing EndFailedCall here makes every failed call run EndCall. The device lists are
        /// built at once, so settings can read them before any call.
        /// </summary>
        public SIPController()
        {
            _actionHolder = new ActionHolder();

            _isCalling = false;
            _isInCall = false;
            _isRecording = false;
            OnCallFailed += EndFailedCall;

            RefreshDeviceLists();

            Log(this, "SIP Controller started.");
        }

        /// <summary>
        /// Room events can arrive before the call has connected. Each event therefore waits up to 5
        /// s, 50 polls of 100 ms, for an active channel, and is dropped if none appears.
        /// </summary>
        private async void SipMessageListener_SipEventReceived(LanrolinSipEvent sipEvent)
        {
            if (sipEvent.Action == SipEventType.ConferenceCreate || sipEvent.Action == SipEventType.ConferenceDestroy)
                return;

            float waitTimeoutMs = 5000;
            while (_activeSipChannel == null && waitTimeoutMs > 0)
            {
                Log(this, $"Event {sipEvent.Action} will not handle. _activeSipChannel == null");
                await Task.Delay(100);
                waitTimeoutMs -= 100;
            }

            if (_activeSipChannel == null || waitTimeoutMs <= 0)
                return;

            // The event is still applied to the active channel when its callee names another room;
            // the mismatch is only logged.
            if (sipEvent.callee != _activeSipChannel.ChannelName)
                Log(this, $"Event {sipEvent.Action} from {sipEvent.callee} then active room is {_activeSipChannel.ChannelName}");

            switch (sipEvent.Action)
            {
                case SipEventType.AddMember:
                    _activeSipChannel.AddParticipant(sipEvent.caller);
                    break;
                case SipEventType.DelMember:
                    _activeSipChannel.RemoveParticipant(sipEvent.caller);
                    break;
                // A talking event for someone not yet in Participants is dropped. Keys have no domain part.
                case SipEventType.StartTalking:
                case SipEventType.StopTalking:
                    if (_activeSipChannel.Participants.TryGetValue(sipEvent.caller.Split('@')[0], out var participant))
                    {
                        _activeSipChannel.ChangeParticipantProperty(participant, sipEvent.Action);
                    }
                    break;
            }
        }

        /// <summary>
        /// Group messages go to the session keyed by their target room and are dropped if there is
        /// none. A direct message is looked up by sender and then by recipient; the second lookup
        /// finds the channel when the local user is the sender.
        /// </summary>
        private void SipMessageListener_SipMessageReceived(LanrolinSipMessage sipMessage)
        {
            if (sipMessage.is_group)
            {
                if (_channels.TryGetValue(sipMessage.to, out var sipChannel))
                {
                    sipChannel.ReceiveMessage(sipMessage.displayName, sipMessage.text);
                }
            }
            else
            {
                DirectMessageChannel remoteUserChannel = null;
                // Example: a message from 1012 to 1011 with neither key present creates and
                // announces a channel under 1012.
                if(!DirrectChannels.TryGetValue(sipMessage.from, out remoteUserChannel)
                    && !DirrectChannels.TryGetValue(sipMessage.to, out remoteUserChannel))
                {
                    remoteUserChannel = CreateDirrectChannel(sipMessage.from);
                    DirrectChannelActivated?.Invoke(remoteUserChannel);
                }

                remoteUserChannel.OnChannelMessageReceived(sipMessage.displayName, sipMessage.text);
            }
        }

        /// <summary>
        /// Rebuilds the world roster from scratch on each change, with one participant per remote
        /// visitor id.
        /// </summary>
        private void OnWorldParticipantsChanged()
        {
            _worldChannel.RemoveAllParticipants();

            foreach (int id in Singleton<ExhibitionBehaviour>.Instance.RemoteVisitors.Keys)
            {
                _worldChannel.AddParticipant(id);
            }
        }

        /// <summary>
        /// Each call creates a new client bound to localPort, so each of Initialize's retries tries
        /// a fresh port. OnConnectionStarted fires once per attempt.
        /// </summary>
        public async Task<bool> Register(string login, string password, int localPort, string serverDns, int destinationPort)
        {
            Log(this, $"Register started. {login} {localPort}");

            OnConnectionStarted?.Invoke();

            _sipClient = new SIPClient(this, login, password, localPort, serverDns, destinationPort, _actionHolder);
            _sipClient.ConnectedToConferenceCallEvent += OnConnectedToConferenceCall;
            return await _sipClient.Register();
        }

        /// <summary>
        /// If the connected room is the one last requested, its session is reused or created and
        /// made active. Otherwise JoinToChannel runs for the last request. Example: join A, then
        /// join B while A rings. A answers, so the processed room becomes A, and JoinToChannel(B)
        /// waits 3 s, ends A and dials B.
        /// </summary>
        private async void OnConnectedToConferenceCall(string connectedConferenceRoomName)
        {
            // UniTask resumes on the player loop, so the channel state and Unity events below are
            // touched there rather than in the SIP callback.
            await UniTask.NextFrame();

            _isInCall = true;
            _isCalling = false;

            if (_callRegistered)
            {
                Log(this, $"Called to {connectedConferenceRoomName} Last potential {_lastPotentialConferenceRoomConfig}");

                _currentProcessedChannelConfig = new ChannelConfig { Name = connectedConferenceRoomName };
                // Проверка на соответствие потенциально подключенной и полученной комнат.
                if (_lastPotentialConferenceRoomConfig.Name != _currentProcessedChannelConfig.Name)
                {
                    // Not awaited. Because the processed config is now set, this takes
                    // JoinToChannel's debounce path. It passes false and Own, not the stored mute
                    // flag and sound type.
                    JoinToChannel(_lastPotentialConferenceRoomConfig.ConnectData, false, null, ZoneSoundType.Own);
                }
                else
                {
                    // Соответствует - подключен правильный канал
                    _currentProcessedChannelConfig = _lastPotentialConferenceRoomConfig;

                    ILanrolinChannelSession channelSession;
                    // A session is created only for a room not seen before. Its room info, looked
                    // up by the Id carried over from the request, and its last 10 history messages
                    // are fetched and only logged.
                    if (_channels.TryGetValue(connectedConferenceRoomName, out var channelSIP))
                    {
                        channelSession = channelSIP;
                    }
                    else
                    {
                        channelSession = new VivoxChannelSessionWrap(connectedConferenceRoomName, this);
                        _channels.Add(connectedConferenceRoomName, channelSession);
                        var roomInfo = await Singleton<LanrolinApplication>.Instance.CloudProvider.GetConferenceroomInfo(_currentProcessedChannelConfig.Id);
                        Debug.Log(roomInfo.ToString());
                        var roomHistory = await Singleton<LanrolinApplication>.Instance.CloudProvider.GetRoomMessageHistory(LocalIdName, connectedConferenceRoomName, 10);
                        Debug.Log(roomHistory.ToString());
                    }

                    // Setting the active channel also releases room events that
                    // SipMessageListener_SipEventReceived is holding back.
                    _activeSipChannel = channelSession;
                    ConnectedToConcreteZoneEvent?.Invoke(channelSession);
                }
            }
            else
            {
                LogWarning(this, $"Received OnConnectedToConferenceCall event while the call wasn't registered.");
            }
            ConnectedToConferenceCallEvent?.Invoke(connectedConferenceRoomName);
        }

        /// <summary>
        /// async void, so JoinToChannel and ResetCall cannot await it. _isCalling stays true until
        /// a call connects or EndCall runs, which a failed call runs too.
        /// </summary>
        public async void StartCall(string roomID)
        {
            // None after Uninitialize, and none while another call is placed.
            if (!_callRegistered || _sipClient.IsCallTransportActive)
                return;

            _isCalling = true;

            var cancelled = false;
            // This handler is only wanted while ActivateUserAgent runs: its flag is read once, right after.
            Action<bool> cancel = (closeConnection) =>
            {
                cancelled = true;
            };
            _actionHolder.CancelAction += cancel;

            _sipClient.ActivateUserAgent();
            _actionHolder.CancelAction -= cancel;

            if (cancelled)
            {
                Log(this, $"Calling cancelled.");
                OnCallCancelled?.Invoke();

                _isInCall = false;
                _isCalling = false;

                return;
            }

            // Muting waits until after ActivateUserAgent, because MuteMic ignores the request
            // while there is no endpoint.
            if (_firstCall)
            {
                SetLocalMute(true);
                _firstCall = false;
            }

            _sipClient.CallToConference(roomID);
        }

        /// <summary>
        /// Метод для отправки текстового сообщения конкретному пользователю
        /// </summary>
        public void SendDirectMessage(string remoteSipAccountName, string message)
        {
            // Sent through the cloud provider rather than SIP; the local direct channel is not
            // updated here.
            Singleton<LanrolinApplication>.Instance.CloudProvider.SendMessageToDirrect(LocalSipAccount, remoteSipAccountName, message);
        }

        /// <summary>
        /// Fires a non-closing cancel, so registration stays up. It then polls until the cancel
        /// handler has released the call transport that this cancel ended.
        /// </summary>
        public async Task EndCall()
        {
            // With no client registered the cancel handler list is empty and there is no call transport.
            var transport = _sipClient?.CallTransport;
            _actionHolder.CancelAction?.Invoke(false);

            // Example: a cancel that finds a placed call waits 1 s inside its handler, so this
            // loop polls about ten times before the transport reference changes.
            while (transport != null && _sipClient.CallTransport == transport)
            {
                await Task.Delay(100);
            }

            // Another waiter of the same teardown has placed a call already: it is not this one's to end.
            if (_sipClient != null && _sipClient.IsCallTransportActive)
                return;

            // The zone is left only by the EndCall that finishes the teardown. Listeners receive
            // the channel before it is cleared.
            if (_activeSipChannel != null)
            {
                LeaveConcreteZoneEvent?.Invoke(_activeSipChannel);
                _activeSipChannel = null;
            }

            _isCalling = false;
            _isInCall = false;
        }

        /// <summary>
        /// A failed call is ended on the player loop as a left zone's is, so that a later join calls again.
        /// </summary>
        private async void EndFailedCall()
        {
            // Clearing the processed config sends the next JoinToChannel down its immediate path,
            // which awaits this EndCall through _endingCall.
            await UniTask.NextFrame();
            _currentProcessedChannelConfig = ChannelConfig.Empty;
            _endingCall = EndCall();
        }

        /// <summary>
        /// Redials the last requested room, not the connected one, if there is one. It is used after an
        /// audio device change so the new device is opened.
        /// </summary>
        public async Task ResetCall()
        {
            // EndCall is awaited, so the redial's StartCall finds the call transport released and
            // passes its guard.
            await EndCall();
            if (!_lastPotentialConferenceRoomConfig.IsEmpty)
                StartCall(_lastPotentialConferenceRoomConfig.Name);
        }

        /// <summary>
        /// Nothing is polled per frame.
        /// </summary>
        public void Process(float deltaTime) { }

        /// <summary>
        /// Ignored until some call has created an endpoint; after that it acts on the newest
        /// endpoint.
        /// </summary>
        public void MuteMic(bool value)
        {
            if (_audioEndPoint == null)
            {
                return;
            }

            _audioEndPoint.MicMuted = value;
        }

        /// <summary>
        /// Same rule as MuteMic, applied to playback.
        /// </summary>
        public void MuteOutput(bool value)
        {
            if (_audioEndPoint == null)
            {
                return;
            }

            _audioEndPoint.OutputMuted = value;
        }

        /// <summary>
        /// Every SIPClient this controller created subscribed in its constructor, so each one
        /// closes its own audio endpoint.
        /// </summary>
        public void ForceClose()
        {
            OnForceClosed?.Invoke();
        }

        /// <summary>
        /// Called once per call with a new endpoint, so each subscription is made once per
        /// endpoint. _isRecording follows the endpoint's recording events, including a failed
        /// start.
        /// </summary>
        public void SetAudioEndPoint(SIPSorceryMedia.Windows.CustomWindowsAudioEndPoint endPoint)
        {
            _audioEndPoint = endPoint;

            _audioEndPoint.OnMicMuted += () => OnMicMuted?.Invoke();
            _audioEndPoint.OnMicUnmuted += () => OnMicUnmuted?.Invoke();
            _audioEndPoint.OnOutputMuted += () => OnOutputMuted?.Invoke();
            _audioEndPoint.OnOutputUnmuted += () => OnOutputUnmuted?.Invoke();
            _audioEndPoint.OnRecordingStarted += () =>
            {
                _isRecording = true;
                OnRecordingStarted?.Invoke();
            };
            _audioEndPoint.OnRecordingStopped += () =>
            {
                _isRecording = false;
                OnRecordingStopped?.Invoke();
            };
            _audioEndPoint.OnRecordingStartFailed += () =>
            {
                _isRecording = false;
                OnRecordingStartFailed?.Invoke();
            };
        }

        /// <summary>
        /// ff prints hundredths of a second; the color and bold markers are Unity rich text for the
        /// console.
        /// </summary>
        public static void Log(object sender, string logLine) => Debug.Log($"<color=#A1BBCC><b>[LanrolinSIP] [{sender.GetType()}] [{DateTime.Now:dd-MM-yy HH:mm:ss:ff}]</b></color> {logLine}");
        public static void LogEvent(string logLine) => Debug.Log($"<color=#67E1FF><b>[LanrolinSIP] [EVENT] [{DateTime.Now:dd-MM-yy HH:mm:ss:ff}] {logLine}</b></color>");
        public static void LogWarning(object sender, string logLine) => Debug.LogWarning($"<color=#CC7F3B><b>[LanrolinSIP] [{sender.GetType()}] [{DateTime.Now:dd-MM-yy HH:mm:ss:ff}]</b></color> {logLine}");
        public static void LogError(object sender, string logLine) => Debug.LogError($"<color=#CC423B><b>[LanrolinSIP] [{sender.GetType()}] [{DateTime.Now:dd-MM-yy HH:mm:ss:ff}]</b></color> {logLine}");

        #region Audio Settings

        /// <summary>
        /// Each list holds a -1 entry for the system default, followed by device indices from zero.
        /// </summary>
        private AudioDeviceList _inputDevices;
        private AudioDeviceList _outputDevices;
        /// <summary>
        /// Set while JoinToChannel's debounce is pending, so only one waiter redials; later joins
        /// in that window just update the last requested room.
        /// </summary>
        private bool _alreadyAwaitJoining = false;
        /// <summary>
        /// Set by a successful Initialize and cleared by Uninitialize. While it is false, StartCall
        /// does nothing and OnConnectedToConferenceCall only warns.
        /// </summary>
        private bool _callRegistered = false;

        public static bool MicAdjustmentsActive = false;
        /// <summary>
        /// Device indices chosen in settings, where -1 means the system default.
        /// </summary>
        public static int SettingsInDeviceIndex = -1;
        public static int SettingsOutDeviceIndex = -1;
        public static int ActiveInDeviceIndex = -1;
        public static int ActiveOutDeviceIndex = -1;

        public static float MicBoostFactor = 8.0f;
        public static float MicAdditionalVol = 100f;

        private void RefreshDeviceLists()
        {
            RefreshInputDeviceList();
            RefreshOutputDeviceList();
        }

        /// <summary>
        /// The struct size is passed so the native call knows how much to fill. MmException.Try
        /// throws on any error result, which ends the whole list refresh.
        /// </summary>
        private WaveInCapabilities GetWaveInCapabilities(int devNumber)
        {
            WaveInCapabilities caps = default(WaveInCapabilities);
            int structSize = Marshal.SizeOf(caps);
            MmException.Try(WaveInterop.waveInGetDevCaps((IntPtr)devNumber, out caps, structSize), "waveInGetDevCaps");
            return caps;
        }

        /// <summary>
        /// Clears and refills the same list object, so the reference returned by
        /// AvaliableInputAudioDevices sees the update. Example: two microphones give entries -1 for
        /// the default, then 0 and 1.
        /// </summary>
        private void RefreshInputDeviceList()
        {
            int waveInDevices = WaveInterop.waveInGetNumDevs();

            if (_inputDevices == null) _inputDevices = new AudioDeviceList();
            else _inputDevices.ClearList();
            _inputDevices.AddDevice(new AudioDeviceDesignation(-1, ICommunicationProvider.DefaultInputDeviceName));

            for (int waveInDevice = 0; waveInDevice < waveInDevices; waveInDevice++)
            {
                WaveInCapabilities caps = GetWaveInCapabilities(waveInDevice);

                _inputDevices.AddDevice(new AudioDeviceDesignation(waveInDevice, caps.ProductName));
            }
        }

        private WaveOutCapabilities GetWaveOutCapabilities(int devNumber)
        {
            WaveOutCapabilities caps = default;
            int structSize = Marshal.SizeOf(caps);
            MmException.Try(WaveInterop.waveOutGetDevCaps((IntPtr)devNumber, out caps, structSize), "waveOutGetDevCaps");
            return caps;
        }

        /// <summary>
        /// Mirrors RefreshInputDeviceList, using waveOut devices.
        /// </summary>
        private void RefreshOutputDeviceList()
        {
            int devices = WaveInterop.waveOutGetNumDevs();

            if (_outputDevices == null) _outputDevices = new AudioDeviceList();
            else _outputDevices.ClearList();
            _outputDevices.AddDevice(new AudioDeviceDesignation(-1, ICommunicationProvider.DefaultOutputDeviceName));

            for (int device = 0; device < devices; device++)
            {
                WaveOutCapabilities caps = GetWaveOutCapabilities(device);
                _outputDevices.AddDevice(new AudioDeviceDesignation(device, caps.ProductName));
            }
        }

        /// <summary>
        /// Any name that begins with either default label maps to -1; the list resolves all other
        /// names.
        /// </summary>
        private int GetDeviceIdByName(AudioDeviceList list, string name)
        {
            if (name.StartsWith(ICommunicationProvider.DefaultInputDeviceName) || name.StartsWith(ICommunicationProvider.DefaultOutputDeviceName))
            {
                return -1;
            }

            return list.GetDeviceIdByName(name);
        }

        #endregion

        #region ICommunicationProvider Implementation

        /// <summary>
        /// Fixed values: the state always reads Connected, and LocalIdName is the name used to
        /// fetch room history.
        /// </summary>
        public CalmelinConnectionState CurrentState => CalmelinConnectionState.Connected;
        public string LocalIdName => "SIPController Test Name";
        public ChannelConfig CurrentProcessedChannelConfig => default;

        public ILanrolinAudioDevices AvaliableInputAudioDevices => _inputDevices;
        public ILanrolinAudioDevices AvaliableOutputAudioDevices => _outputDevices;

        public event Action<ILanrolinChannelSession> ConnectedToWorldEvent;
        public event Action<ILanrolinChannelSession> ConnectedToConcreteZoneEvent;
        public event Action<string, bool> ConnectionToTextOnlyChannelStateChangedEvent;
        public event Action<ILanrolinChannelSession> LeaveConcreteZoneEvent;
        public event Action<ILanrolinChannelSession> AudioChannelChangedEvent;
        public event Action<LanrolinChannelParticipant, string> DirrectMessageReceiveEvent;
        public event Action<DirectMessageChannel> DirrectChannelActivated;
        public event Action<bool> LocalMicrophoneMuteStatusChanged;
        public event Action<bool> LocalMicrophoneMuteChangesBlocked;
        public event Action<bool> OtherSpeakerMuteStatusChanged;

        /// <summary>
        /// No text-only channels are kept, so every lookup returns null.
        /// </summary>
        public ILanrolinChannelSession GetTextChannelByName(string name)
        {
            return null;
        }

        /// <summary>
        /// Uninitialize runs synchronously up to the first await inside the cancel handler, so
        /// audio is already closed when ForceClose runs.
        /// </summary>
        public async void OnApplicationQuit()
        {
            Log(this, $"ICommunicationProvider::OnApplicationQuit");

            Uninitialize();
            ForceClose();
        }

        /// <summary>
        /// Makes up to five attempts, each on a random port from 1001 to 64999, so the call port
        /// one higher stays within 65000. A failed attempt lasts about the 5 s registration wait,
        /// so five failures take roughly 25 s. Only success sets _callRegistered.
        /// </summary>
        public async Task<bool> Initialize(string userId, string displayName)
        {
            Log(this, $"ICommunicationProvider::Initialize ({userId}, {displayName})");
            int localPort = 6718;
            bool registerResult = false;
            int registerAttempt = 0;
            while (!registerResult && registerAttempt < 5)
            {
                localPort = UnityEngine.Random.Range(1001, 65000);
                registerAttempt++;
                registerResult = await Register(Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.sip_username, Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.sip_password, localPort, LanrolinApplication.Settings.SipServer, LanrolinApplication.Settings.SipPort);
            }

            if (registerResult)
                _callRegistered = true;

            return registerResult;
        }

        /// <summary>
        /// Unhooks the answer and exhibition listeners, then fires a closing cancel. The flags are
        /// cleared at once, before that cancel's 1 s wait ends, and _callRegistered false blocks
        /// new calls.
        /// </summary>
        public async Task Uninitialize()
        {
            Log(this, $"ICommunicationProvider::Uninitialize");
            _sipClient.ConnectedToConferenceCallEvent -= OnConnectedToConferenceCall;
            Singleton<ExhibitionBehaviour>.Instance.SipEventReceived -= SipMessageListener_SipEventReceived;
            Singleton<ExhibitionBehaviour>.Instance.SipMessageReceived -= SipMessageListener_SipMessageReceived;
            Singleton<ExhibitionBehaviour>.Instance.WorldParticipantsChanged -= OnWorldParticipantsChanged;
            _actionHolder.CancelAction?.Invoke(true);

            _isInCall = false;
            _isCalling = false;

            _callRegistered = false;
        }

        /// <summary>
        /// Adds the local user, one awaited request at a time, to the exhibition's group room and
        /// to every stand of its first location. The user is admin of a stand when an exhibition
        /// admin or that stand's admin. It then reloads SIP, starts listening, and creates the
        /// world channel.
        /// </summary>
        public async Task<bool> EnterExhibition(Exhibition exhibition)
        {
            Log(this, $"ICommunicationProvider::EnterExhibition");

            await Singleton<LanrolinApplication>.Instance.CloudProvider.AddUserToConferenceRoom(Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.sip_account_id,
                exhibition.Data.Sip_groupId,
                Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.IsExhibitionAdmin);

            var stands = exhibition.Data.Locations[0].Stands;
            for (int j = 0; j < stands.Length; j++)
            {
                await Singleton<LanrolinApplication>.Instance.CloudProvider.AddUserToConferenceRoom(Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.sip_account_id,
                    stands[j].Sip_groupId,
                    Singleton<LanrolinApplication>.Instance.CloudProvider.LocalUserProfile.IsExhibitionAdmin || stands[j].current_user_stand_admin);
            }

            await Singleton<LanrolinApplication>.Instance.CloudProvider.ReloadSIP();

            Singleton<ExhibitionBehaviour>.Instance.SipEventReceived += SipMessageListener_SipEventReceived;
            Singleton<ExhibitionBehaviour>.Instance.SipMessageReceived += SipMessageListener_SipMessageReceived;

            Singleton<ExhibitionBehaviour>.Instance.WorldParticipantsChanged += OnWorldParticipantsChanged;

            VivoxChannelSessionWrap world = new VivoxChannelSessionWrap(exhibition.Data.Sip_number, this);
            _worldChannel = world;

            // Entering the same exhibition again replaces its world channel.
            _channels[exhibition.Data.Sip_number] = world;
            ConnectedToWorldEvent?.Invoke(world);

            // A new exhibition starts its first call muted again.
            _firstCall = true;

            return true;
        }

        /// <summary>
        /// Ends the call to the zone's room and forgets the room. A join meanwhile calls only once
        /// this EndCall has finished.
        /// </summary>
        public void LeaveConcreteZoneChannel()
        {
            Log(this, $"ICommunicationProvider::LeaveConcreteZoneChannel");
            _lastPotentialConferenceRoomConfig = ChannelConfig.Empty;
            _currentProcessedChannelConfig = ChannelConfig.Empty;
            // Stored rather than awaited, so JoinToChannel's immediate path can await the same
            // teardown.
            _endingCall = EndCall();
        }

        public void LeaveTextOnlyChannel(string channelIdToLeave)
        {
            Log(this, $"ICommunicationProvider::LeaveTextOnlyChannel ({channelIdToLeave})");
        }

        /// <summary>
        /// Returns the existing channel or a new one keyed by account name; DirrectChannelActivated
        /// fires in both cases.
        /// </summary>
        public DirectMessageChannel ActivateDirrectChannel(LanrolinChannelParticipant remoteUser)
        {
            Log(this, $"ICommunicationProvider::ActivateDirectChannel ({remoteUser.AccountDisplayName})");

            if (DirrectChannels.ContainsKey(remoteUser.AccountName))
            {
                DirrectChannelActivated?.Invoke(DirrectChannels[remoteUser.AccountName]);
                return DirrectChannels[remoteUser.AccountName];
            }
            else
            {
                var channel = CreateDirrectChannel(remoteUser.AccountName);
                DirrectChannelActivated?.Invoke(channel);
                return channel;
            }
        }

        /// <summary>
        /// setBlock is only logged. The mute goes to the current endpoint and is dropped if none
        /// exists yet.
        /// </summary>
        public void SetLocalMute(bool value, bool setBlock = false)
        {
            Log(this, $"ICommunicationProvider::SetLocalMute ({value}, {setBlock})");

            MuteMic(value);
        }

        /// <summary>
        /// Only logs; no playback mute of others is applied.
        /// </summary>
        public void SetOtherMute(bool value)
        {
            Log(this, $"ICommunicationProvider::SetOtherMute ({value})");
        }

        /// <summary>
        /// Only logs; nothing is sent.
        /// </summary>
        public void SendMessageToWorldChannel(string message)
        {
            Log(this, $"ICommunicationProvider::SendMessageToWorldChannel ({message})");
        }

        /// <summary>
        /// Refreshes the list first, because devices can appear or vanish between calls, then
        /// records and activates the index. The first call only records it. Each later call redials
        /// through ResetCall, without awaiting it, so the new device is opened.
        /// </summary>
        public void SetAudioInputDevice(string deviceName)
        {
            RefreshInputDeviceList();
            SettingsInDeviceIndex = GetDeviceIdByName(_inputDevices, deviceName);
            Log(this, $"ICommunicationProvider::SetAudioInputDevice ({deviceName}): SettingsInDeviceIndex = {SettingsInDeviceIndex}");

            _inputDevices.SetActiveDeviceId(SettingsInDeviceIndex);
            if (_inputDeviceInitialised)
                ResetCall();
            _inputDeviceInitialised = true;
        }

        /// <summary>
        /// Same sequence as SetAudioInputDevice, with its own first-call flag.
        /// </summary>
        public void SetAudioOutputDevice(string deviceName)
        {
            RefreshOutputDeviceList();
            SettingsOutDeviceIndex = GetDeviceIdByName(_outputDevices, deviceName);
            Log(this, $"ICommunicationProvider::SetAudioOutputDevice ({deviceName}): SettingsOutDeviceIndex = {SettingsOutDeviceIndex}");

            _outputDevices.SetActiveDeviceId(SettingsOutDeviceIndex);
            if (_outputDeviceInitialised)
                ResetCall();
            _outputDeviceInitialised = true;
        }

        private bool _inputDeviceInitialised = false;
        private bool _outputDeviceInitialised = false;
        /// <summary>
        /// The latest EndCall started by a leave or a failed call. It starts completed, so a first
        /// join does not wait.
        /// </summary>
        private Task _endingCall = Task.CompletedTask;

        /// <summary>
        /// Records the request, then dials at once if no room is being processed. Otherwise it
        /// debounces: one waiter sleeps 3 s and, if the latest request then differs from the
        /// processed room, ends the call and dials the latest. Example: with X processed, join A at
        /// 0 s starts the wait, join B at 1 s returns early, and at 3 s the waiter ends X and dials
        /// B.
        /// </summary>
        public async Task JoinToChannel((string, int) potentialChannel,
                                        bool isChannelMutedByDefault = false,
                                        string[] pairedTextOnlyChannels = null,
                                        ZoneSoundType soundType = ZoneSoundType.Own)
        {
            Log(this, $"ICommunicationProvider::JoinToChannel ({potentialChannel.Item1}|{potentialChannel.Item2} ) -- trying to join a conference room");

            // Запоминаем последнюю особую комнату, попытка подключения к которой была предпринята.
            _lastPotentialConferenceRoomConfig = new ChannelConfig
            {
                Name = potentialChannel.Item1,
                Id = potentialChannel.Item2,
                IsMuted = isChannelMutedByDefault,
                SoundType = soundType
            };

            // While in a group, only that group's chat room can be dialed. Any other request is
            // recorded as the last one but not dialed.
            if (Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group != null && Singleton<ExhibitionBehaviour>.Instance.GroupManager.Group.ChatInfo != potentialChannel)
                return;

            // With no room joined yet, it calls at once with no debounce, once a leave's EndCall has
            // finished and unless a call is being placed: that call's answer rejoins the last room.
            if (_currentProcessedChannelConfig.IsEmpty)
            {
                await _endingCall;
                // Example: join A is awaiting a leave's EndCall when join B arrives. After the
                // await, A sees the last request is B and skips, and B dials.
                if (!IsCalling && _lastPotentialConferenceRoomConfig.ConnectData == potentialChannel)
                    StartCall(potentialChannel.Item1);
                return;
            }

            if (IsCalling || _alreadyAwaitJoining)
            {
                return;
            }

            _alreadyAwaitJoining = true;

            await Task.Delay(WaitBeforeConferenceRoomCall);
            if (_lastPotentialConferenceRoomConfig != _currentProcessedChannelConfig)
            {
                // Captured before the await, because joins during EndCall can change the last
                // request.
                var callTo = _lastPotentialConferenceRoomConfig.Name;
                await EndCall();
                StartCall(callTo);
            }

            _alreadyAwaitJoining = false;
        }

        /// <summary>
        /// Only logs; channels and subscriptions stay as they are.
        /// </summary>
        public async Task LeaveExhibition()
        {
            Log(this, $"ICommunicationProvider::LeaveExhibition");
        }

        /// <summary>
        /// Only logs.
        /// </summary>
        public void SetLocalMuteChannelParticipant(LanrolinChannelParticipant participant, bool value)
        {
            Log(this, $"ICommunicationProvider::SetLocalMuteChannelParticipant ({participant.AccountName}, {value})");
        }

        /// <summary>
        /// Dictionary.Add throws on a key that is already present, so both callers look the key up
        /// first.
        /// </summary>
        private DirectMessageChannel CreateDirrectChannel(string remoteSipId)
        {
            var result = new DirectMessageChannel(remoteSipId, this);
            DirrectChannels.Add(remoteSipId, result);
            return result;
        }

        #endregion
    }
}
