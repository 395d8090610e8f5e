// Stand-in for SIPSorcery's SIPRequest (SIPSorcery is not served here).
using System;

namespace SIPSorcery.SIP
{
    internal class SIPRequest : SIPMessage
    {
        internal readonly string Method;
        internal readonly string URI;
        /// <summary>The branch of the Via that the transport writes when it sends the request.</summary>
        internal string ViaBranch = "z9hG4bK" + NewTag();
        /// <summary>When set, the transport writes a Contact for this user at the local end point it sends from.</summary>
        internal string ContactUser;

        protected override string StartLine => $"{Method} {URI} SIP/2.0";

        internal SIPRequest(string method, string uri)
        {
            Method = method;
            URI = uri;
        }

        internal static string NewTag()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        internal SIPResponse CreateResponse(int statusCode, string reasonPhrase)
        {
            var response = new SIPResponse(statusCode, reasonPhrase);
            foreach (var via in AllHeaders("Via"))
            {
                response.Add("Via", via);
            }

            string to = Header("To");
            response.Add("From", Header("From"));
            response.Add("To", Param(to, "tag") == null ? to + ";tag=" + NewTag() : to);
            response.Add("Call-ID", Header("Call-ID"));
            response.Add("CSeq", Header("CSeq"));
            return response;
        }
    }
}
