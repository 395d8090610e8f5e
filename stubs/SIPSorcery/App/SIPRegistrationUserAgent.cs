// Stand-in for SIPSorcery's SIPRegistrationUserAgent (SIPSorcery is not served here): REGISTER with digest authentication, kept fresh until stopped.
using System;
using System.Threading.Tasks;
using SIPSorcery.SIP;

namespace SIPSorcery.SIP.App
{
    public class SIPRegistrationUserAgent
    {
        private readonly SIPTransport _transport;
        private readonly string _username;
        private readonly string _password;
        private readonly SIPURI _server;
        private readonly SIPURI _addressOfRecord;
        private readonly int _expiry;
        private readonly string _callId = Guid.NewGuid().ToString("N");
        private readonly string _fromTag = SIPRequest.NewTag();
        private int _cseq;
        private SIPResponse _challenge;
        private int _nonceCount;
        private bool _registered;
        private bool _stopped;

        public event Action<SIPURI, SIPResponse, string> RegistrationFailed;
        public event Action<SIPURI, SIPResponse, string> RegistrationTemporaryFailure;
        public event Action<SIPURI, SIPResponse> RegistrationRemoved;
        public event Action<SIPURI, SIPResponse> RegistrationSuccessful;

        /// <summary>server is the registrar's URI, e.g. "sips:host:993"; the address of record is the user at its host.</summary>
        public SIPRegistrationUserAgent(SIPTransport sipTransport, string username, string password, string server, int expiry)
        {
            _transport = sipTransport;
            _username = username;
            _password = password;
            _server = SIPURI.Parse(server);
            _addressOfRecord = new SIPURI { Scheme = _server.Scheme, User = username, Host = _server.Host, Parameters = "" };
            _expiry = expiry;
        }

        public void Start()
        {
            Task.Run(() => Register(_expiry));
        }

        /// <summary>Stops refreshing; with sendZeroExpiryRegister the registration is removed on the server.</summary>
        public void Stop(bool sendZeroExpiryRegister)
        {
            _stopped = true;
            if (sendZeroExpiryRegister && _registered)
            {
                Register(0);
            }
        }

        private void Register(int expiry)
        {
            try
            {
                var request = new SIPRequest("REGISTER", _server.ToString()) { ContactUser = _username };
                request.Add("From", $"<{_addressOfRecord}>;tag={_fromTag}");
                request.Add("To", $"<{_addressOfRecord}>");
                request.Add("Call-ID", _callId);
                request.Add("CSeq", $"{++_cseq} REGISTER");
                request.Add("Max-Forwards", "70");
                request.Add("Expires", expiry.ToString());
                bool authorised = _challenge != null;
                if (authorised)
                {
                    var answer = SIPDigest.Answer(_challenge, "REGISTER", request.URI, _username, _password, ++_nonceCount);
                    request.Add(answer.Key, answer.Value);
                }

                _transport.SendRequest(_transport.Resolve(_server), request, response => OnResponse(response, expiry, authorised));
            }
            catch (Exception e)
            {
                TemporaryFailure(null, e.Message);
            }
        }

        private void OnResponse(SIPResponse response, int expiry, bool authorised)
        {
            if (response.StatusCode < 200)
            {
                return;
            }

            if (response.StatusCode == 401 || response.StatusCode == 407)
            {
                if (authorised && !SIPDigest.IsStale(response))
                {
                    RegistrationFailed?.Invoke(_addressOfRecord, response, $"{response.StatusCode} {response.ReasonPhrase}: wrong user name or password.");
                    return;
                }

                _challenge = response;
                _nonceCount = 0;
                Register(expiry);
            }
            else if (response.StatusCode < 300)
            {
                _registered = expiry > 0;
                if (expiry == 0)
                {
                    RegistrationRemoved?.Invoke(_addressOfRecord, response);
                    return;
                }

                RegistrationSuccessful?.Invoke(_addressOfRecord, response);
                int granted = int.TryParse(SIPMessage.Param(response.Header("Contact"), "expires") ?? response.Header("Expires"), out var seconds) && seconds > 0 ? seconds : expiry;
                Later(granted * 9 / 10);
            }
            else if (response.StatusCode == 408 || response.StatusCode >= 500)
            {
                TemporaryFailure(response, $"{response.StatusCode} {response.ReasonPhrase}");
            }
            else
            {
                // A 423 Interval Too Brief ends up here as a final failure. SIPSorcery's
                // registration agent instead registers again with the Min-Expires value the
                // registrar gives.
                RegistrationFailed?.Invoke(_addressOfRecord, response, $"{response.StatusCode} {response.ReasonPhrase}");
            }
        }

        private void TemporaryFailure(SIPResponse response, string message)
        {
            RegistrationTemporaryFailure?.Invoke(_addressOfRecord, response, message);
            Later(30);
        }

        private async void Later(int seconds)
        {
            await Task.Delay(seconds * 1000);
            if (!_stopped)
            {
                Register(_expiry);
            }
        }
    }
}
