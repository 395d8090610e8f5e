// Stand-in for SIPSorcery's SIPTransport (SIPSorcery is not served here): its channels, client transactions, and answers to the server's requests.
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
        /// <summary>Where requests to a URI go: the channel, the end point, and the host name (for TLS).</summary>
        internal class Destination
        {
            public SIPChannel Channel;
            public IPEndPoint Remote;
            public string Host;
        }

        /// <summary>A request waiting for responses.</summary>
        private class Transaction
        {
            public Action<SIPResponse> Handler;
            public bool Responded;
        }

        private readonly List<SIPChannel> _channels = new List<SIPChannel>();
        /// <summary>By branch and method (a CANCEL shares its INVITE's branch).</summary>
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
            _channels.ForEach(c => c.Close());
        }

        /// <summary>
        /// sips goes over TLS, else over the transport parameter's protocol or UDP; the default port is 5061 for TLS, else 5060.
        /// </summary>
        internal Destination Resolve(SIPURI uri)
        {
            string protocol = uri.Scheme == SIPSchemesEnum.sips ? "TLS" : (uri.Transport ?? "UDP").ToUpperInvariant();
            string host = uri.Host.Trim('[', ']');
            if (!IPAddress.TryParse(host, out var address))
            {
                var addresses = Dns.GetHostAddresses(host);
                address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
            }

            return new Destination
            {
                Channel = _channels.FirstOrDefault(c => c.Protocol == protocol) ?? throw new ApplicationException($"No {protocol} channel for {uri}."),
                Remote = new IPEndPoint(address, uri.Port > 0 ? uri.Port : protocol == "TLS" ? 5061 : 5060),
                Host = host
            };
        }

        /// <summary>
        /// Writes Via (and Contact) for the local end point. With a handler it is a client transaction: responses go to
        /// the handler, a 408 made here if none came in 32 s. INVITE transactions stay open for repeated final responses.
        /// </summary>
        internal void SendRequest(Destination to, SIPRequest request, Action<SIPResponse> handler)
        {
            var local = to.Channel.Connect(to.Remote, to.Host);
            string protocol = to.Channel.Protocol;
            request.Headers.RemoveAll(h => h.Key == "Via" || h.Key == "Contact");
            request.Headers.Insert(0, new KeyValuePair<string, string>("Via", $"SIP/2.0/{protocol} {local};rport;branch={request.ViaBranch}"));
            if (request.ContactUser != null)
            {
                request.Add("Contact", $"<{(protocol == "TLS" ? "sips" : "sip")}:{request.ContactUser}@{local}{(protocol == "TCP" ? ";transport=tcp" : "")}>");
            }

            // The transaction is recorded first, so a reply that comes back at once finds it.
            Transaction transaction = null;
            if (handler != null)
            {
                transaction = new Transaction { Handler = handler };
                _transactions[request.ViaBranch + request.Method] = transaction;
            }
            Send(to.Channel, to.Remote, request);
            if (transaction != null)
            {
                Retransmit(to, request, transaction);
            }
        }

        internal void Receive(SIPChannel channel, IPEndPoint remote, byte[] data)
        {
            try
            {
                var message = SIPMessage.Parse(data);
                if (_shutdown || message == null)
                {
                    return;
                }

                Trace($"received from {channel.Protocol} {remote}", message);
                if (message is SIPResponse response && _transactions.TryGetValue(response.Branch + response.CSeqMethod, out var transaction))
                {
                    transaction.Responded = true;
                    if (response.StatusCode >= 200 && response.CSeqMethod != "INVITE")
                    {
                        _transactions.TryRemove(response.Branch + response.CSeqMethod, out _);
                    }

                    transaction.Handler(response);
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

        private void Send(SIPChannel channel, IPEndPoint remote, SIPMessage message)
        {
            Trace($"sent to {channel.Protocol} {remote}", message);
            channel.Send(remote, Encoding.UTF8.GetBytes(message.ToString()));
        }

        private void Trace(string what, SIPMessage message)
        {
            if (_traceLogs)
            {
                Debug.Log($"SIP {what}:\n{message}");
            }
        }

        /// <summary>Timers A/E and B/F of RFC 3261: T1 = 500 ms doubling up to T2 = 4 s, giving up after 64 T1.</summary>
        private async void Retransmit(Destination to, SIPRequest request, Transaction transaction)
        {
            try
            {
                int interval = 500;
                for (int waited = 0; waited < 32000; waited += interval, interval = Math.Min(interval * 2, 4000))
                {
                    await Task.Delay(interval);
                    if (transaction.Responded || _shutdown)
                    {
                        return;
                    }

                    if (to.Channel.Protocol == "UDP")
                    {
                        Send(to.Channel, to.Remote, request);
                    }
                }

                if (_transactions.TryRemove(request.ViaBranch + request.Method, out _))
                {
                    transaction.Handler(new SIPResponse((int)SIPResponseStatusCodesEnum.RequestTimeout, "Request Timeout"));
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"SIP {request.Method} to {to.Remote} failed: {e}");
            }
        }
    }
}
