// Stand-in for SIPSorcery's SIPTransport (SIPSorcery is not served here): its channels, client transactions, and answers to requests from the server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace SIPSorcery.SIP
{
    public class SIPTransport
    {
        private const int T1 = 500;
        private const int T2 = 4000;

        /// <summary>
        /// A request waiting for responses, by branch and method (a CANCEL shares its INVITE's branch).
        /// </summary>
        private class Transaction
        {
            public Action<SIPResponse> Handler;
            public bool Responded;
        }

        private readonly List<SIPChannel> _channels = new List<SIPChannel>();
        private readonly ConcurrentDictionary<string, Transaction> _transactions = new ConcurrentDictionary<string, Transaction>();
        private bool _traceLogs;
        private bool _shutdown;

        public void AddSIPChannel(SIPChannel sipChannel)
        {
            sipChannel.Transport = this;
            _channels.Add(sipChannel);
        }

        public void EnableTraceLogs()
        {
            _traceLogs = true;
        }

        public void Shutdown()
        {
            _shutdown = true;
            _transactions.Clear();
            foreach (var channel in _channels)
            {
                channel.Close();
            }
        }

        /// <summary>
        /// The channel and end point a request to uri goes to: sips over TLS, else the transport parameter's
        /// protocol or UDP; the default port 5061 for TLS, 5060 otherwise.
        /// </summary>
        internal SIPChannel Resolve(SIPURI uri, out IPEndPoint remote)
        {
            string protocol = uri.Scheme == SIPSchemesEnum.sips ? "TLS" : (uri.Transport ?? "UDP").ToUpperInvariant();
            var channel = _channels.FirstOrDefault(c => c.Protocol == protocol) ?? throw new ApplicationException($"No {protocol} channel for {uri}.");
            string host = uri.Host.Trim('[', ']');
            if (!IPAddress.TryParse(host, out var address))
            {
                var addresses = Dns.GetHostAddresses(host);
                address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
            }

            remote = new IPEndPoint(address, uri.Port > 0 ? uri.Port : protocol == "TLS" ? 5061 : 5060);
            return channel;
        }

        /// <summary>
        /// Sends a request with its Via (and Contact) for the local end point. With a handler it is a client transaction:
        /// each response goes to the handler, the request is sent again over UDP until a response comes, and a
        /// 408 made here goes to the handler when none came in 32 s. INVITE transactions stay open, so repeated
        /// final responses still reach the handler (to be acknowledged again).
        /// </summary>
        internal void SendRequest(SIPChannel channel, IPEndPoint remote, string host, SIPRequest request, Action<SIPResponse> handler)
        {
            var local = channel.Connect(remote, host);
            request.Headers.RemoveAll(h => h.Key == "Via" || h.Key == "Contact");
            request.Headers.Insert(0, new KeyValuePair<string, string>("Via", $"SIP/2.0/{channel.Protocol} {local};rport;branch={request.ViaBranch}"));
            if (request.ContactUser != null)
            {
                string scheme = channel.Protocol == "TLS" ? "sips" : "sip";
                request.Add("Contact", $"<{scheme}:{request.ContactUser}@{local}{(channel.Protocol == "TCP" ? ";transport=tcp" : "")}>");
            }

            if (handler == null)
            {
                Send(channel, remote, request);
                return;
            }

            string key = request.ViaBranch + request.Method;
            var transaction = new Transaction { Handler = handler };
            _transactions[key] = transaction;
            Send(channel, remote, request);
            Retransmit(channel, remote, request, key, transaction);
        }

        internal void Send(SIPChannel channel, IPEndPoint remote, SIPMessage message)
        {
            string text = message.ToString();
            if (_traceLogs)
            {
                Debug.Log($"SIP {channel.Protocol} sent to {remote}:\n{text}");
            }

            channel.Send(remote, Encoding.UTF8.GetBytes(text));
        }

        internal void Receive(SIPChannel channel, IPEndPoint remote, byte[] data)
        {
            if (_shutdown)
            {
                return;
            }

            try
            {
                var message = SIPMessage.Parse(data);
                if (_traceLogs && message != null)
                {
                    Debug.Log($"SIP {channel.Protocol} received from {remote}:\n{message}");
                }

                if (message is SIPResponse response)
                {
                    string key = response.Branch + response.CSeqMethod;
                    if (_transactions.TryGetValue(key, out var transaction))
                    {
                        transaction.Responded = true;
                        if (response.StatusCode >= 200 && response.CSeqMethod != "INVITE")
                        {
                            _transactions.TryRemove(key, out _);
                        }

                        transaction.Handler(response);
                    }
                }
                else if (message is SIPRequest request && request.Method != "ACK")
                {
                    // The server's BYE, OPTIONS or NOTIFY only need an answer here.
                    bool known = request.Method == "BYE" || request.Method == "OPTIONS" || request.Method == "NOTIFY";
                    Send(channel, remote, request.CreateResponse(known ? 200 : 501, known ? "OK" : "Not Implemented"));
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"SIP message from {remote} failed: {e}");
            }
        }

        private async void Retransmit(SIPChannel channel, IPEndPoint remote, SIPRequest request, string key, Transaction transaction)
        {
            int interval = T1;
            for (int waited = 0; waited < 64 * T1; waited += interval, interval = Math.Min(interval * 2, T2))
            {
                await Task.Delay(interval);
                if (transaction.Responded || _shutdown || !_transactions.ContainsKey(key))
                {
                    return;
                }

                if (channel.Protocol == "UDP")
                {
                    try
                    {
                        Send(channel, remote, request);
                    }
                    catch (SocketException)
                    {
                        // Sent again at the next interval.
                    }
                }
            }

            if (_transactions.TryRemove(key, out _) && !_shutdown)
            {
                transaction.Handler(new SIPResponse((int)SIPResponseStatusCodesEnum.RequestTimeout, "Request Timeout"));
            }
        }
    }
}
