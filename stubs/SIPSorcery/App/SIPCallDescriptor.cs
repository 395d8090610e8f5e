// Stand-in for SIPSorcery's SIPCallDescriptor (SIPSorcery is not served here).
using System.Collections.Generic;
using System.Net;
using SIPSorcery.SIP;

namespace SIPSorcery.SIP.App
{
    /// <summary>
    /// What an outgoing call is made of. routeSet, customHeaders, authUsername, callDirection and mangleIPAddress are not used.
    /// </summary>
    public class SIPCallDescriptor
    {
        internal readonly string Username;
        internal readonly string Password;
        internal readonly string Uri;
        internal readonly string From;
        internal readonly string ContentType;
        internal readonly string Content;

        public string To { get; }

        public SIPCallDescriptor(string username, string password, string uri, string from, string to, string routeSet, List<string> customHeaders, string authUsername, SIPCallDirection callDirection, string contentType, string content, IPAddress mangleIPAddress)
        {
            Username = username;
            Password = password;
            Uri = uri;
            From = from;
            To = to;
            ContentType = contentType;
            Content = content;
        }
    }
}
