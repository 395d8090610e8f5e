// Stand-in for SIPSorcery's SIPClientUserAgent (SIPSorcery is not served here): one outgoing INVITE dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SIPSorcery.SIP;

namespace SIPSorcery.SIP.App
{
    /// <summary>
    /// Provisional responses raise CallTrying (100) or CallRinging; a 2xx is acknowledged and raises CallAnswered; a
    /// challenge is answered once; any other final response (or a timeout, as a 408 made here) is acknowledged and
    /// raises CallFailed. Events are raised on the network threads.
    /// </summary>
    public class SIPClientUserAgent
    {
        private readonly SIPTransport _transport;
        private readonly string _callId = Guid.NewGuid().ToString("N");
        private readonly string _fromTag = SIPRequest.NewTag();
        private readonly object _lock = new object();
        private SIPTransport.Destination _destination;
        private int _cseq;
        private SIPRequest _invite;
        private SIPRequest _ack;
        private string _to;
        private string _remoteTarget;
        private List<string> _routeSet;
        private bool _cancelled;
        private bool _hungUp;

        public event Action<SIPClientUserAgent, SIPResponse> CallTrying;
        public event Action<SIPClientUserAgent, SIPResponse> CallRinging;
        public event Action<SIPClientUserAgent, string, SIPResponse> CallFailed;
        public event Action<SIPClientUserAgent, SIPResponse> CallAnswered;

        public bool IsUACAnswered { get; private set; }
        public SIPCallDescriptor CallDescriptor { get; private set; }

        public SIPClientUserAgent(SIPTransport sipTransport)
        {
            _transport = sipTransport;
        }

        public void Call(SIPCallDescriptor sipCallDescriptor)
        {
            CallDescriptor = sipCallDescriptor;
            Task.Run(() =>
            {
                try
                {
                    _destination = _transport.Resolve(SIPURI.Parse(sipCallDescriptor.Uri));
                    SendInvite(null);
                }
                catch (Exception e)
                {
                    CallFailed?.Invoke(this, e.Message, new SIPResponse(503, "Service Unavailable"));
                }
            });
        }

        /// <summary>The server then ends the INVITE with 487, which is only acknowledged.</summary>
        public void Cancel()
        {
            lock (_lock)
            {
                if (!IsUACAnswered && !_cancelled && _invite != null)
                {
                    _transport.SendRequest(_destination, Request("CANCEL", _invite.URI, $"<{CallDescriptor.To}>", _cseq, _invite.ViaBranch), response => { });
                }

                _cancelled = true;
            }
        }

        public void Hangup()
        {
            lock (_lock)
            {
                if (IsUACAnswered && !_hungUp)
                {
                    _hungUp = true;
                    _transport.SendRequest(_destination, InDialog("BYE", ++_cseq), response => { });
                }
            }
        }

        private void SendInvite(KeyValuePair<string, string>? authorisation)
        {
            lock (_lock)
            {
                if (_cancelled)
                {
                    return;
                }

                var d = CallDescriptor;
                var invite = Request("INVITE", d.Uri, $"<{d.To}>", ++_cseq, null);
                invite.ContactUser = d.Username;
                if (authorisation.HasValue)
                {
                    invite.Add(authorisation.Value.Key, authorisation.Value.Value);
                }

                if (d.Content != null)
                {
                    invite.Add("Content-Type", d.ContentType);
                    invite.Body = d.Content;
                }

                _invite = invite;
                _transport.SendRequest(_destination, invite, response => OnInviteResponse(invite, authorisation.HasValue, response));
            }
        }

        private void OnInviteResponse(SIPRequest invite, bool authorised, SIPResponse response)
        {
            if (response.StatusCode < 200)
            {
                if (invite == _invite && !IsUACAnswered)
                {
                    (response.StatusCode == 100 ? CallTrying : CallRinging)?.Invoke(this, response);
                }
            }
            else if (response.StatusCode >= 300)
            {
                // A non-2xx final response (each repeat too) is acknowledged in the INVITE's transaction.
                if (response.Header("To") != null)
                {
                    _transport.SendRequest(_destination, Request("ACK", invite.URI, response.Header("To"), invite.CSeq, invite.ViaBranch), null);
                }

                if (invite != _invite || IsUACAnswered || _cancelled)
                {
                    return;
                }

                if ((response.StatusCode == 401 || response.StatusCode == 407) && (!authorised || SIPDigest.IsStale(response)))
                {
                    SendInvite(SIPDigest.Answer(response, "INVITE", invite.URI, CallDescriptor.Username, CallDescriptor.Password, 1));
                }
                else
                {
                    CallFailed?.Invoke(this, $"{response.StatusCode} {response.ReasonPhrase}", response);
                }
            }
            else if (Answer(invite, response))
            {
                CallAnswered?.Invoke(this, response);
            }
        }

        /// <summary>Acknowledges a 2xx (each repeat too); true for the first. An answer that crossed a CANCEL is ended.</summary>
        private bool Answer(SIPRequest invite, SIPResponse response)
        {
            lock (_lock)
            {
                if (!IsUACAnswered)
                {
                    IsUACAnswered = true;
                    _to = response.Header("To");
                    string contact = response.Header("Contact") ?? "<" + invite.URI + ">";
                    var target = Regex.Match(contact, "<([^>]*)>");
                    _remoteTarget = target.Success ? target.Groups[1].Value : contact.Split(';')[0].Trim();
                    _routeSet = response.AllHeaders("Record-Route").SelectMany(r => Regex.Matches(r, "<[^>]*>[^,]*").Select(m => m.Value.Trim())).Reverse().ToList();
                    _ack = InDialog("ACK", invite.CSeq);
                    _transport.SendRequest(_destination, _ack, null);
                    if (_cancelled)
                    {
                        Hangup();
                    }

                    return !_cancelled;
                }

                _transport.SendRequest(_destination, _ack, null);
                return false;
            }
        }

        private SIPRequest InDialog(string method, int cseq)
        {
            var request = Request(method, _remoteTarget, _to, cseq, null);
            _routeSet.ForEach(route => request.Add("Route", route));
            return request;
        }

        private SIPRequest Request(string method, string uri, string to, int cseq, string branch)
        {
            var request = new SIPRequest(method, uri);
            request.ViaBranch = branch ?? request.ViaBranch;
            request.Add("From", $"<{CallDescriptor.From}>;tag={_fromTag}");
            request.Add("To", to);
            request.Add("Call-ID", _callId);
            request.Add("CSeq", $"{cseq} {method}");
            request.Add("Max-Forwards", "70");
            return request;
        }
    }
}
