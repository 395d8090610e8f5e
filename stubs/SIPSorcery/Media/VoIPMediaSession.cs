// Stand-in for SIPSorcery's VoIPMediaSession (SIPSorcery is not served here).
using System;
using System.Net;
using System.Threading.Tasks;
using SIPSorcery.Net;

namespace SIPSorcery.Media
{
    public class VoIPMediaSession : IDisposable
    {
        public bool IsStarted { get; private set; }

        public VoIPMediaSession(VoIPMediaSessionConfig config) { throw new NotImplementedException(); }
        public SDP CreateOffer(IPAddress connectionAddress) { throw new NotImplementedException(); }
        public SetDescriptionResultEnum SetRemoteDescription(SdpType sdpType, SDP sessionDescription) { throw new NotImplementedException(); }
        public Task Start() { throw new NotImplementedException(); }
        public void Close(string reason) { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
    }
}
