// Stand-in for SIPSorcery's SDP (SIPSorcery is not served here).
using System;

namespace SIPSorcery.Net
{
    public class SDP
    {
        public const string SDP_MIME_CONTENTTYPE = "application/sdp";

        public static SDP ParseSDPDescription(string sdpDescription) { throw new NotImplementedException(); }
    }
}
