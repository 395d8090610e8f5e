// Stand-in for SIPSorcery's SIPClientUserAgent (SIPSorcery is not served here).
using System;
using SIPSorcery.SIP;

namespace SIPSorcery.SIP.App
{
    public class SIPClientUserAgent
    {
        public event Action<SIPClientUserAgent, SIPResponse> CallTrying;
        public event Action<SIPClientUserAgent, SIPResponse> CallRinging;
        public event Action<SIPClientUserAgent, string, SIPResponse> CallFailed;
        public event Action<SIPClientUserAgent, SIPResponse> CallAnswered;

        public bool IsUACAnswered { get; private set; }
        public SIPCallDescriptor CallDescriptor { get; private set; }

        public SIPClientUserAgent(SIPTransport sipTransport) { throw new NotImplementedException(); }
        public void Call(SIPCallDescriptor sipCallDescriptor) { throw new NotImplementedException(); }
        public void Cancel() { throw new NotImplementedException(); }
        public void Hangup() { throw new NotImplementedException(); }
    }
}
