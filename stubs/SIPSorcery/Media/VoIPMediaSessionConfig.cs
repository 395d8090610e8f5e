// Stand-in for SIPSorcery's VoIPMediaSessionConfig (SIPSorcery is not served here).
using SIPSorcery.Net;
using SIPSorceryMedia.Abstractions;

namespace SIPSorcery.Media
{
    public class VoIPMediaSessionConfig
    {
        public RtpSecureMediaOptionEnum RtpSecureMediaOption { get; set; }
        public MediaEndPoints MediaEndPoint { get; set; }
    }
}
