// Stand-in for SIPSorcery's SIPTCPChannel (SIPSorcery is not served here): client connections only, messages framed by Content-Length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace SIPSorcery.SIP
{
    /// <summary>
    /// Unlike SIPSorcery's TCP channel, this one never listens or accepts connections, so only
    /// connections it dials itself carry traffic and a server cannot open one to it.
    /// </summary>
    public class SIPTCPChannel : SIPChannel
    {
        private readonly Dictionary<IPEndPoint, (Stream Stream, IPEndPoint Local)> _connections = new Dictionary<IPEndPoint, (Stream, IPEndPoint)>();

        internal override string Protocol => "TCP";

        /// <summary>A client channel: the end point is not used.</summary>
        public SIPTCPChannel(IPEndPoint endPoint)
        {
        }

        /// <summary>Opens (once) a connection from an ephemeral local port to remote; the server answers on it.</summary>
        internal override IPEndPoint Connect(IPEndPoint remote, string host)
        {
            lock (_connections)
            {
                if (_connections.TryGetValue(remote, out var open))
                {
                    return open.Local;
                }

                var client = new TcpClient(remote.AddressFamily);
                client.Connect(remote);
                var stream = Wrap(client.GetStream(), host);
                var local = (IPEndPoint)client.Client.LocalEndPoint;
                _connections[remote] = (stream, local);
                ReadLoop(remote, stream);
                return local;
            }
        }

        protected virtual Stream Wrap(NetworkStream stream, string host)
        {
            return stream;
        }

        internal override void Send(IPEndPoint remote, byte[] data)
        {
            lock (_connections)
            {
                // Sending needs an earlier Connect to the same remote, or the dictionary lookup
                // throws; SIPSorcery's channel opens a connection on demand when it sends.
                _connections[remote].Stream.Write(data, 0, data.Length);
            }
        }

        internal override void Close()
        {
            lock (_connections)
            {
                foreach (var connection in _connections.Values)
                {
                    connection.Stream.Dispose();
                }

                _connections.Clear();
            }
        }

        private async void ReadLoop(IPEndPoint remote, Stream stream)
        {
            var buffer = new byte[65536];
            int count = 0;
            try
            {
                int read;
                while ((read = await stream.ReadAsync(buffer, count, buffer.Length - count)) > 0)
                {
                    count += read;
                    byte[] message;
                    while ((message = CutMessage(buffer, ref count)) != null)
                    {
                        Received(remote, message);
                    }
                }
            }
            catch (Exception)
            {
                // Closed by Close or by the server.
            }

            lock (_connections)
            {
                if (_connections.TryGetValue(remote, out var open) && open.Stream == stream)
                {
                    _connections.Remove(remote);
                }
            }
        }

        /// <summary>Cuts the first whole message off the buffer, skipping keep-alive line ends; null until one is whole.</summary>
        private static byte[] CutMessage(byte[] buffer, ref int count)
        {
            string text = Encoding.ASCII.GetString(buffer, 0, count);
            int skip = text.Length - text.TrimStart('\r', '\n').Length;
            int end = text.IndexOf("\r\n\r\n", skip, StringComparison.Ordinal);
            var length = Regex.Match(text.Substring(0, Math.Max(end, 0)), @"(?im)^(?:content-length|l)\s*:\s*(\d+)");
            int total = end + 4 + (length.Success ? int.Parse(length.Groups[1].Value) : 0);
            byte[] message = end < 0 || total > count ? null : buffer.AsSpan(skip, total - skip).ToArray();
            int taken = message == null ? skip : total;
            Buffer.BlockCopy(buffer, taken, buffer, 0, count - taken);
            count -= taken;
            return message;
        }
    }
}
