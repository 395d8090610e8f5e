// Stand-in for the exhibition's multiplayer server: a relay that gives each connection a network id and passes each message to the others.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Servers
{
    /// <summary>
    /// Every frame is a length (int, little-endian) and then its bytes. A client's frame is one message. The relay's
    /// frame is a kind, the network id it is about (int) and, for a message, the message: Welcome tells a new
    /// connection its own id, Message passes what that id sent, Joined and Left tell of the others.
    /// </summary>
    public class RelayServer
    {
        public const byte Welcome = 0;
        public const byte Message = 1;
        public const byte Joined = 2;
        public const byte Left = 3;

        private readonly TcpListener _listener;
        private readonly Dictionary<int, Stream> _clients = new Dictionary<int, Stream>();
        private int _lastId;

        public RelayServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// Listens on 127.0.0.1; port 0 takes a free one, then read Port.
        /// </summary>
        public void Start()
        {
            _listener.Start();
            // On the pool: a caller's synchronization context (a test's player loop) must not hold it.
            Task.Run(AcceptAsync);
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                _ = ServeAsync(await _listener.AcceptTcpClientAsync().ConfigureAwait(false));
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            client.NoDelay = true;
            Stream stream = client.GetStream();
            int id;
            lock (_clients)
            {
                id = ++_lastId;
                Write(stream, Welcome, id, Array.Empty<byte>());
                SendToOthers(Joined, id, Array.Empty<byte>());
                _clients[id] = stream;
            }
            Console.WriteLine($"Relay: visitor {id} connected");
            try
            {
                var length = new byte[4];
                while (true)
                {
                    await stream.ReadExactlyAsync(length, 0, 4).ConfigureAwait(false);
                    var message = new byte[BitConverter.ToInt32(length, 0)];
                    await stream.ReadExactlyAsync(message, 0, message.Length).ConfigureAwait(false);
                    lock (_clients)
                    {
                        SendToOthers(Message, id, message);
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                lock (_clients)
                {
                    _clients.Remove(id);
                    SendToOthers(Left, id, Array.Empty<byte>());
                }
                client.Dispose();
                Console.WriteLine($"Relay: visitor {id} left");
            }
        }

        private void SendToOthers(byte kind, int id, byte[] message)
        {
            foreach (KeyValuePair<int, Stream> other in _clients)
            {
                if (other.Key != id)
                {
                    Write(other.Value, kind, id, message);
                }
            }
        }

        // A connection that is gone fails here; its own reading loop ends and tells the others.
        private static void Write(Stream stream, byte kind, int id, byte[] message)
        {
            var frame = new byte[9 + message.Length];
            BitConverter.GetBytes(5 + message.Length).CopyTo(frame, 0);
            frame[4] = kind;
            BitConverter.GetBytes(id).CopyTo(frame, 5);
            message.CopyTo(frame, 9);
            try
            {
                stream.Write(frame, 0, frame.Length);
            }
            catch (IOException)
            {
            }
        }
    }
}
