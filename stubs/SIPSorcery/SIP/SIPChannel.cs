// Stand-in for SIPSorcery's SIPChannel (SIPSorcery is not served here): one transport protocol of a SIPTransport.
using System;
using System.Net;
using System.Net.Sockets;

namespace SIPSorcery.SIP
{
    public abstract class SIPChannel
    {
        internal SIPTransport Transport;

        /// <summary>UDP, TCP or TLS, as the Via header names it.</summary>
        internal abstract string Protocol { get; }

        /// <summary>
        /// Makes ready to send to remote (host names it, for TLS) and returns the local end point to name in Via and Contact.
        /// </summary>
        internal abstract IPEndPoint Connect(IPEndPoint remote, string host);

        internal abstract void Send(IPEndPoint remote, byte[] data);

        internal abstract void Close();

        protected void Received(IPEndPoint remote, byte[] data)
        {
            Transport?.Receive(this, remote, data);
        }

        /// <summary>The local address that packets to remote leave from (loopback when there is no route).</summary>
        internal static IPAddress LocalAddressFor(IPAddress remote)
        {
            try
            {
                using (var probe = new Socket(remote.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                {
                    probe.Connect(remote, 9);
                    return ((IPEndPoint)probe.LocalEndPoint).Address;
                }
            }
            catch (SocketException)
            {
                return IPAddress.Loopback;
            }
        }
    }
}
