// Stand-in for SIPSorcery's SIPUDPChannel (SIPSorcery is not served here).
using System;
using System.Net;
using System.Net.Sockets;

namespace SIPSorcery.SIP
{
    public class SIPUDPChannel : SIPChannel
    {
        private readonly Socket _socket;
        private bool _closed;

        internal override string Protocol => "UDP";

        /// <summary>Binds the end point at once, so a port already taken fails here.</summary>
        public SIPUDPChannel(IPEndPoint endPoint)
        {
            _socket = new Socket(endPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            _socket.Bind(endPoint);
            ReceiveLoop();
        }

        internal override IPEndPoint Connect(IPEndPoint remote, string host)
        {
            var bound = (IPEndPoint)_socket.LocalEndPoint;
            return new IPEndPoint(bound.Address.Equals(IPAddress.Any) ? LocalAddressFor(remote.Address) : bound.Address, bound.Port);
        }

        internal override void Send(IPEndPoint remote, byte[] data)
        {
            _socket.SendTo(data, remote);
        }

        internal override void Close()
        {
            _closed = true;
            _socket.Close();
        }

        private async void ReceiveLoop()
        {
            var buffer = new byte[65535];
            while (!_closed)
            {
                try
                {
                    var result = await _socket.ReceiveFromAsync(new ArraySegment<byte>(buffer), SocketFlags.None, new IPEndPoint(IPAddress.Any, 0));
                    Received((IPEndPoint)result.RemoteEndPoint, buffer.AsSpan(0, result.ReceivedBytes).ToArray());
                }
                catch (Exception)
                {
                    // Closed, or an ICMP error for an earlier datagram.
                }
            }
        }
    }
}
