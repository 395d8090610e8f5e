// Stand-in for the exhibition's SIP conference server: registrar and conference rooms over TLS, TCP and UDP on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Servers
{
    /// <summary>
    /// Registers the SIP accounts with digest authentication and answers a call to a room's number
    /// when the caller is registered and its account is a member of the room. Joins and leaves go
    /// to the broker's event queue. TLS and plain TCP share the port (told apart by the first byte);
    /// UDP listens on the same port number. No audio is mixed: the media port takes RTP and drops it.
    /// </summary>
    public class SipServer
    {
        private const string Realm = "localhost";
        private static readonly HashSet<string> SupportedFormats = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "opus", "PCMU", "PCMA", "G722", "0", "8", "9" };

        /// <summary>
        /// An answered call: the member, its room, and the connection it came over (null for UDP).
        /// </summary>
        private class Call
        {
            public string Room;
            public string User;
            public string Tag;
            public SipMessage Invite;
            public TcpClient Connection;
        }

        private readonly Dictionary<string, (string Password, string AccountId)> _accounts = new Dictionary<string, (string Password, string AccountId)>();
        private readonly Func<string, bool> _roomExists;
        private readonly Func<string, string, bool> _isMember;
        private readonly BrokerPublisher _broker;
        private readonly X509Certificate2 _certificate;
        private readonly object _sync = new object();
        private readonly HashSet<string> _nonces = new HashSet<string>();
        private readonly Dictionary<string, DateTime> _registrations = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, Call> _calls = new Dictionary<string, Call>();
        private TcpListener _listener;
        private UdpClient _udp;
        private UdpClient _media;
        private Timer _expiryTimer;

        /// <param name="accounts">SIP user name, SIP password and account id of every user.</param>
        /// <param name="roomExists">Whether a room number is known.</param>
        /// <param name="isMember">Whether an account id (first) was added to the group of a room number (second).</param>
        /// <param name="certificatePemPath">PEM file of the TLS certificate, made by SipCertificate when missing.</param>
        public SipServer(IEnumerable<(string Username, string Password, string AccountId)> accounts, Func<string, bool> roomExists,
            Func<string, string, bool> isMember, BrokerPublisher broker, string certificatePemPath)
        {
            foreach (var account in accounts)
                _accounts[account.Username] = (account.Password, account.AccountId);
            _roomExists = roomExists;
            _isMember = isMember;
            _broker = broker;
            _certificate = SipCertificate.Load(certificatePemPath);
        }

        public int Port { get; private set; }

        /// <summary>
        /// Listens on 127.0.0.1; port 0 takes a free one, then read Port.
        /// </summary>
        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
            _media = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // On the pool: a caller's synchronization context (a test's player loop) must not hold the server's awaits.
            Task.Run(AcceptAsync);
            Task.Run(() => ReceiveAsync(_udp, true));
            Task.Run(() => ReceiveAsync(_media, false));
            _expiryTimer = new Timer(_ => DropExpiredRegistrations(), null, 5000, 5000);
        }

        private async Task AcceptAsync()
        {
            while (true)
                _ = ServeAsync(await _listener.AcceptTcpClientAsync());
        }

        private async Task ServeAsync(TcpClient client)
        {
            try
            {
                Stream stream = client.GetStream();
                var buffer = new byte[4096];
                // A TLS connection starts with a handshake record (0x16); anything else is plain SIP.
                if (await client.Client.ReceiveAsync(new ArraySegment<byte>(buffer, 0, 1), SocketFlags.Peek) == 1 && buffer[0] == 0x16)
                {
                    var ssl = new SslStream(stream);
                    await ssl.AuthenticateAsServerAsync(_certificate);
                    stream = ssl;
                }
                int length = 0;
                while (true)
                {
                    if (length == buffer.Length)
                        Array.Resize(ref buffer, buffer.Length * 2);
                    int read = await stream.ReadAsync(buffer, length, buffer.Length - length);
                    if (read == 0)
                        break;
                    length += read;
                    int used;
                    while (length > 0 && (used = Take(buffer, length, client, bytes => stream.Write(bytes))) > 0)
                    {
                        Array.Copy(buffer, used, buffer, 0, length - used);
                        length -= used;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"SIP: connection closed: {e.Message}");
            }
            finally
            {
                client.Dispose();
                // A call whose connection is gone has left its room.
                lock (_sync)
                    LeaveWhere(call => call.Connection == client);
            }
        }

        private async Task ReceiveAsync(UdpClient socket, bool isSip)
        {
            while (true)
            {
                try
                {
                    var datagram = await socket.ReceiveAsync();
                    if (isSip)
                        Take(datagram.Buffer, datagram.Buffer.Length, null, bytes => socket.Send(bytes, bytes.Length, datagram.RemoteEndPoint));
                }
                catch (Exception e)
                {
                    Console.WriteLine($"SIP: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Handles the first whole message in buffer and returns the bytes it took, keep-alive line
        /// breaks included; while the message is incomplete, only those line breaks are taken.
        /// </summary>
        private int Take(byte[] buffer, int length, TcpClient connection, Action<byte[]> send)
        {
            var text = Encoding.Latin1.GetString(buffer, 0, length);
            int start = text.Length - text.TrimStart('\r', '\n').Length;
            int end = text.IndexOf("\r\n\r\n", start, StringComparison.Ordinal);
            if (start == length || end < 0)
                return start;
            var request = SipMessage.Parse(Encoding.UTF8.GetString(buffer, start, end - start));
            int.TryParse(request["Content-Length"], out int bodyLength);
            if (length < end + 4 + bodyLength)
                return start;
            request.Body = Encoding.UTF8.GetString(buffer, end + 4, bodyLength);
            Console.WriteLine($"SIP: {request.Method} {request.Uri} from {request["From"]}");
            lock (_sync)
            {
                Handle(request, connection, bytes =>
                {
                    Console.WriteLine("SIP:   " + Encoding.UTF8.GetString(bytes, 0, Array.IndexOf(bytes, (byte)'\r')));
                    send(bytes);
                });
            }
            return end + 4 + bodyLength;
        }

        private void Handle(SipMessage request, TcpClient connection, Action<byte[]> send)
        {
            var callId = request["Call-ID"];
            switch (request.Method)
            {
                case "REGISTER":
                    Register(request, send);
                    break;
                case "INVITE":
                    Invite(request, connection, send);
                    break;
                case "ACK":
                    break;
                case "BYE":
                case "CANCEL":
                    bool known = _calls.TryGetValue(callId, out var call);
                    send(known ? request.Response(200, "OK", call.Tag) : request.Response(481, "Call/Transaction Does Not Exist", NewTag()));
                    if (known && request.Method == "CANCEL")
                        send(call.Invite.Response(487, "Request Terminated", call.Tag));
                    LeaveWhere(c => c == call);
                    break;
                default:
                    if (!request.Method.StartsWith("SIP/"))
                        send(request.Response(501, "Not Implemented", NewTag()));
                    break;
            }
        }

        private void Register(SipMessage request, Action<byte[]> send)
        {
            var fields = Regex.Matches(request["Authorization"] ?? "", @"(\w+)=(?:""([^""]*)""|([^\s,]+))")
                .GroupBy(m => m.Groups[1].Value.ToLowerInvariant())
                .ToDictionary(g => g.Key, g => g.First().Groups[2].Success ? g.First().Groups[2].Value : g.First().Groups[3].Value);
            string Field(string name) => fields.TryGetValue(name, out var value) ? value : null;

            var nonce = Field("nonce");
            if (nonce == null || !_nonces.Contains(nonce))
            {
                nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                _nonces.Add(nonce);
                send(request.Response(401, "Unauthorized", NewTag(), $"WWW-Authenticate: Digest realm=\"{Realm}\", nonce=\"{nonce}\", algorithm=MD5\r\n"));
                return;
            }

            var user = Field("username");
            if (user == null || !_accounts.TryGetValue(user, out var account))
            {
                send(request.Response(403, "Forbidden", NewTag()));
                return;
            }
            var ha1 = Md5($"{user}:{Realm}:{account.Password}");
            var ha2 = Md5($"{request.Method}:{Field("uri")}");
            var expected = Field("qop") == null ? Md5($"{ha1}:{nonce}:{ha2}") : Md5($"{ha1}:{nonce}:{Field("nc")}:{Field("cnonce")}:{Field("qop")}:{ha2}");
            if (!string.Equals(Field("response"), expected, StringComparison.OrdinalIgnoreCase))
            {
                send(request.Response(403, "Forbidden", NewTag()));
                return;
            }

            var contact = request["Contact"] ?? "";
            var expiresParameter = Regex.Match(contact, @"expires=(\d+)");
            int expires = expiresParameter.Success ? int.Parse(expiresParameter.Groups[1].Value) : int.TryParse(request["Expires"], out var value) ? value : 3600;
            if (expires == 0)
            {
                _registrations.Remove(user);
                LeaveWhere(call => call.User == user);
                send(request.Response(200, "OK", NewTag(), "Expires: 0\r\n"));
                return;
            }
            _registrations[user] = DateTime.UtcNow.AddSeconds(expires);
            var address = Regex.Match(contact, "<([^>]*)>");
            var contactUri = address.Success ? address.Groups[1].Value : contact.Split(';')[0];
            send(request.Response(200, "OK", NewTag(), $"Contact: <{contactUri}>;expires={expires}\r\nExpires: {expires}\r\n"));
        }

        private void Invite(SipMessage request, TcpClient connection, Action<byte[]> send)
        {
            send(request.Response(100, "Trying", null));
            var callId = request["Call-ID"];
            var user = SipMessage.UserOf(request["From"]);
            var room = SipMessage.UserOf(request.Uri);
            // A repeated INVITE of a call in progress is answered again without a new join.
            bool isNew = !_calls.TryGetValue(callId, out var call);
            if (isNew && (user == null || !_registrations.ContainsKey(user)))
            {
                send(request.Response(403, "Forbidden", NewTag()));
                return;
            }
            if (isNew && (room == null || !_roomExists(room)))
            {
                send(request.Response(404, "Not Found", NewTag()));
                return;
            }
            if (isNew && !_isMember(_accounts[user].AccountId, room))
            {
                send(request.Response(403, "Forbidden", NewTag()));
                return;
            }
            var answer = Answer(request.Body);
            if (answer == null)
            {
                send(request.Response(488, "Not Acceptable Here", NewTag()));
                return;
            }
            if (isNew)
                call = new Call { Room = room, User = user, Tag = NewTag() };
            call.Invite = request;
            call.Connection = connection;
            _calls[callId] = call;
            send(request.Response(200, "OK", call.Tag, $"Contact: <{request.Uri}>\r\n", answer));
            if (isNew)
                _broker.PublishEvent("add-member", room, user);
        }

        /// <summary>
        /// The SDP answer: the first audio format of the offer that the server takes, the offer's
        /// first crypto suite with a new key of the same length (SDES), and the media port.
        /// </summary>
        private string Answer(string offer)
        {
            var lines = offer.Split('\n').Select(line => line.TrimEnd('\r')).ToList();
            var media = lines.FirstOrDefault(line => line.StartsWith("m=audio "));
            if (media == null)
                return null;
            var parts = media.Split(' ');
            foreach (var format in parts.Skip(3))
            {
                var rtpmap = lines.FirstOrDefault(line => line.StartsWith($"a=rtpmap:{format} "));
                if (!SupportedFormats.Contains(rtpmap == null ? format : rtpmap.Split(' ')[1].Split('/')[0]))
                    continue;
                var id = DateTime.UtcNow.Ticks;
                var sdp = new StringBuilder($"v=0\r\no=- {id} {id} IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\n");
                sdp.Append($"m=audio {((IPEndPoint)_media.Client.LocalEndPoint).Port} {parts[2]} {format}\r\n");
                foreach (var line in lines.Where(line => line.StartsWith($"a=rtpmap:{format} ") || line.StartsWith($"a=fmtp:{format} ")))
                    sdp.Append(line + "\r\n");
                var crypto = lines.FirstOrDefault(line => line.StartsWith("a=crypto:"));
                if (crypto != null)
                {
                    var suite = crypto.Split(' ');
                    int keyLength = Convert.FromBase64String(suite[2].Substring("inline:".Length).Split('|')[0]).Length;
                    sdp.Append($"{suite[0]} {suite[1]} inline:{Convert.ToBase64String(RandomNumberGenerator.GetBytes(keyLength))}\r\n");
                }
                return sdp.Append("a=sendrecv\r\n").ToString();
            }
            return null;
        }

        private void LeaveWhere(Func<Call, bool> predicate)
        {
            foreach (var entry in _calls.Where(entry => predicate(entry.Value)).ToList())
            {
                _calls.Remove(entry.Key);
                _broker.PublishEvent("del-member", entry.Value.Room, entry.Value.User);
            }
        }

        private void DropExpiredRegistrations()
        {
            lock (_sync)
            {
                foreach (var user in _registrations.Where(entry => entry.Value < DateTime.UtcNow).Select(entry => entry.Key).ToList())
                {
                    _registrations.Remove(user);
                    LeaveWhere(call => call.User == user);
                }
            }
        }

        private static string NewTag()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant();
        }

        private static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
