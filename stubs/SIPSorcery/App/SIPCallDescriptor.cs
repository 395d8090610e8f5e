// Stand-in for SIPSorcery's SIPCallDescriptor (SIPSorcery is not served here).
using System.Collections.Generic;
using System.Net;
using SIPSorcery.SIP;

namespace SIPSorcery.SIP.App
{
    public class SIPCallDescriptor
    {
        public string To { get; }

        public SIPCallDescriptor(string username, string password, string uri, string from, string to, string routeSet, List<string> customHeaders, string authUsername, SIPCallDirection callDirection, string contentType, string content, IPAddress mangleIPAddress)
        {
            To = to;
        }
    }
}
