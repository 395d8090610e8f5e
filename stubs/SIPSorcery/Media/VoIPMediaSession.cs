// Stand-in for SIPSorcery's VoIPMediaSession (SIPSorcery is not served here): one audio stream over RTP (SRTP keyed by SDES when asked).
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using SIPSorcery.Net;
using SIPSorcery.SIP;
using SIPSorceryMedia.Abstractions;

namespace SIPSorcery.Media
{
    /// <summary>
    /// The answer picks the first of its formats that the offer has. Once started, the source's samples go as RTP to
    /// the answer's address and the RTP received goes to the sink.
    /// </summary>
    public class VoIPMediaSession : IDisposable
    {
        private readonly VoIPMediaSessionConfig _config;
        /// <summary>
        /// One socket carries RTP only. This stub sends and reads no RTCP, unlike SIPSorcery's RTP
        /// session, which also exchanges RTCP reports.
        /// </summary>
        private readonly UdpClient _rtp = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
        private readonly uint _ssrc = (uint)RandomNumberGenerator.GetInt32(int.MaxValue);
        private ushort _sequence;
        private uint _timestamp;
        private SDP _offer;
        private AudioFormat _format;
        private IPEndPoint _remote;
        private SrtpContext _sendContext;
        private SrtpContext _receiveContext;
        private bool _closed;

        public bool IsStarted { get; private set; }

        public VoIPMediaSession(VoIPMediaSessionConfig config)
        {
            _config = config;
        }

        /// <summary>IPAddress.Any stands for this machine's address on its default route.</summary>
        public SDP CreateOffer(IPAddress connectionAddress)
        {
            var audio = new SDPMediaAnnouncement { Port = ((IPEndPoint)_rtp.Client.LocalEndPoint).Port };
            audio.Formats.AddRange(_config.MediaEndPoint.AudioSource.GetAudioSourceFormats());
            if (_config.RtpSecureMediaOption == RtpSecureMediaOptionEnum.SdpCryptoNegotiation)
            {
                var key = RandomNumberGenerator.GetBytes(30);
                _sendContext = new SrtpContext(key);
                audio.Transport = "RTP/SAVP";
                audio.Crypto.Add($"1 {SrtpContext.Suite} inline:{Convert.ToBase64String(key)}");
            }

            var address = connectionAddress.Equals(IPAddress.Any) ? SIPChannel.LocalAddressFor(IPAddress.Parse("192.0.2.1")) : connectionAddress;
            _offer = new SDP { ConnectionAddress = address.ToString() };
            _offer.Media.Add(audio);
            return _offer;
        }

        public SetDescriptionResultEnum SetRemoteDescription(SdpType sdpType, SDP sessionDescription)
        {
            var audio = sessionDescription.Media.FirstOrDefault(m => m.Media == "audio" && m.Port > 0);
            _format = audio?.Formats.FirstOrDefault(f => _offer.Media[0].Formats.Any(o => string.Equals(o.FormatName, f.FormatName, StringComparison.OrdinalIgnoreCase) && o.ClockRate == f.ClockRate));
            if (_format == null)
            {
                return SetDescriptionResultEnum.NoMatchingMediaType;
            }

            if (_sendContext != null)
            {
                string crypto = audio.Crypto.Select(c => c.Split(' ')).Where(c => c.Length > 2 && c[1] == SrtpContext.Suite).Select(c => c[2]).FirstOrDefault();
                if (crypto == null || !crypto.StartsWith("inline:"))
                {
                    return SetDescriptionResultEnum.CryptoNegotiationFailed;
                }

                _receiveContext = new SrtpContext(Convert.FromBase64String(crypto.Substring(7).Split('|')[0]));
            }

            _remote = new IPEndPoint(IPAddress.Parse(audio.ConnectionAddress ?? sessionDescription.ConnectionAddress), audio.Port);
            return SetDescriptionResultEnum.OK;
        }

        /// <summary>
        /// This only hooks the source's samples and starts receiving. SIPSorcery's
        /// VoIPMediaSession.Start also starts the audio source, which this stub never does.
        /// </summary>
        public Task Start()
        {
            if (!IsStarted)
            {
                IsStarted = true;
                _config.MediaEndPoint.AudioSource.OnAudioSourceEncodedSample += SendAudio;
                ReceiveLoop();
            }

            return Task.CompletedTask;
        }

        public void Close(string reason)
        {
            _closed = true;
            _config.MediaEndPoint.AudioSource.OnAudioSourceEncodedSample -= SendAudio;
            _rtp.Close();
        }

        public void Dispose()
        {
            Close(null);
        }

        private void SendAudio(uint durationRtpUnits, byte[] sample)
        {
            var packet = new byte[12 + sample.Length];
            packet[0] = 0x80;
            packet[1] = (byte)_format.FormatID;
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), _sequence++);
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(4), _timestamp);
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(8), _ssrc);
            _timestamp += durationRtpUnits;
            sample.CopyTo(packet, 12);
            packet = _sendContext?.Protect(packet, 12) ?? packet;
            if (!_closed)
            {
                _rtp.Send(packet, packet.Length, _remote);
            }
        }

        private async void ReceiveLoop()
        {
            while (!_closed)
            {
                try
                {
                    var packet = (await _rtp.ReceiveAsync()).Buffer;
                    // The fixed 12 bytes, the CSRCs, then an extension whose length is in 32-bit words.
                    int header = 12 + 4 * (packet[0] & 0x0F);
                    header += (packet[0] & 0x10) == 0 ? 0 : 4 + 4 * (packet[header + 2] << 8 | packet[header + 3]);
                    packet = _receiveContext == null ? packet : _receiveContext.Unprotect(packet, header);
                    if (packet != null && (packet[1] & 0x7F) == _format.FormatID)
                    {
                        _config.MediaEndPoint.AudioSink.GotAudioRtp(packet.Skip(header).ToArray());
                    }
                }
                catch (Exception)
                {
                    // Closed, a short packet or an ICMP error.
                }
            }
        }
    }
}
