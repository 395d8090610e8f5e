// Stand-in for SIPSorcery's SIPTLSChannel (SIPSorcery is not served here): TCP through SslStream, the server's certificate checked against the system's trust unless bypassed.
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace SIPSorcery.SIP
{
    public class SIPTLSChannel : SIPTCPChannel
    {
        public bool BypassCertificateValidation { get; set; }

        internal override string Protocol => "TLS";

        /// <summary>A client channel: encryptedOnly and the (server) certificate are not used.</summary>
        public SIPTLSChannel(IPEndPoint endPoint, bool encryptedOnly, X509Certificate2 certificate) : base(endPoint)
        {
        }

        protected override Stream Wrap(NetworkStream stream, string host)
        {
            var ssl = new SslStream(stream, false, (sender, certificate, chain, errors) => BypassCertificateValidation || errors == SslPolicyErrors.None);
            ssl.AuthenticateAsClient(host);
            return ssl;
        }
    }
}
