// Stand-in for SIPSorcery's VoIPMediaSession (SIPSorcery is not served here): one audio stream over RTP (SRTP keyed by SDES when asked).
using System;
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
    /// The offer lists the audio source's formats; the answer picks the format both sides have. Once started,
    /// the source's encoded samples go out as RTP to the answer's address and RTP received goes to the sink.
    /// </summary>
    public class VoIPMediaSession : IDisposable
    {
        private const int RtpHeaderLength = 12;

        private readonly VoIPMediaSessionConfig _config;
        private readonly uint _ssrc = (uint)RandomNumberGenerator.GetInt32(int.MaxValue);
        private UdpClient _rtp;
        private SDP _offer;
        private AudioFormat _format;
        private IPEndPoint _remote;
        private SrtpContext _sendContext;
        private SrtpContext _receiveContext;
        private ushort _sequence;
        private uint _timestamp;
        private bool _closed;

        public bool IsStarted { get; private set; }

        public VoIPMediaSession(VoIPMediaSessionConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// IPAddress.Any stands for this machine's address on its default route.
        /// </summary>
        public SDP CreateOffer(IPAddress connectionAddress)
        {
            _rtp = _rtp ?? new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            var address = connectionAddress.Equals(IPAddress.Any) ? SIPChannel.LocalAddressFor(IPAddress.Parse("192.0.2.1")) : connectionAddress;
            var audio = new SDPMediaAnnouncement { Port = ((IPEndPoint)_rtp.Client.LocalEndPoint).Port };
            audio.Formats.AddRange(_config.MediaEndPoint.AudioSource.GetAudioSourceFormats());
            if (_config.RtpSecureMediaOption == RtpSecureMediaOptionEnum.SdpCryptoNegotiation)
            {
                var key = RandomNumberGenerator.GetBytes(30);
                _sendContext = new SrtpContext(key);
                audio.Transport = "RTP/SAVP";
                audio.Crypto.Add($"1 {SrtpContext.Suite} inline:{Convert.ToBase64String(key)}");
            }

            _offer = new SDP { ConnectionAddress = address.ToString() };
            _offer.Media.Add(audio);
            return _offer;
        }

        public SetDescriptionResultEnum SetRemoteDescription(SdpType sdpType, SDP sessionDescription)
        {
            var audio = sessionDescription.Media.FirstOrDefault(m => m.Media == "audio" && m.Port > 0);
            var format = audio?.Formats.FirstOrDefault(f => _offer.Media[0].Formats.Any(o => string.Equals(o.FormatName, f.FormatName, StringComparison.OrdinalIgnoreCase) && o.ClockRate == f.ClockRate));
            if (format == null)
            {
                return SetDescriptionResultEnum.NoMatchingMediaType;
            }

            if (_sendContext != null)
            {
                string crypto = audio.Crypto.FirstOrDefault(c => c.Split(' ').ElementAtOrDefault(1) == SrtpContext.Suite);
                if (crypto == null)
                {
                    return SetDescriptionResultEnum.CryptoNegotiationFailed;
                }

                string key = crypto.Split(' ')[2].Substring("inline:".Length).Split('|')[0];
                _receiveContext = new SrtpContext(Convert.FromBase64String(key));
            }

            _format = format;
            _remote = new IPEndPoint(IPAddress.Parse(audio.ConnectionAddress ?? sessionDescription.ConnectionAddress), audio.Port);
            return SetDescriptionResultEnum.OK;
        }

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
            _rtp?.Close();
        }

        public void Dispose()
        {
            Close(null);
        }

        private void SendAudio(uint durationRtpUnits, byte[] sample)
        {
            var packet = new byte[RtpHeaderLength + sample.Length];
            packet[0] = 0x80;
            packet[1] = (byte)_format.FormatID;
            packet[2] = (byte)(_sequence >> 8);
            packet[3] = (byte)_sequence++;
            for (int i = 0; i < 4; i++)
            {
                packet[4 + i] = (byte)(_timestamp >> (24 - 8 * i));
                packet[8 + i] = (byte)(_ssrc >> (24 - 8 * i));
            }

            _timestamp += durationRtpUnits;
            Buffer.BlockCopy(sample, 0, packet, RtpHeaderLength, sample.Length);
            packet = _sendContext?.Protect(packet, RtpHeaderLength) ?? packet;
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
                    // Header: 12 bytes, the CSRCs, then an extension whose length is in 32-bit words.
                    int header = RtpHeaderLength + 4 * (packet[0] & 0x0F);
                    if ((packet[0] & 0x10) != 0)
                    {
                        header += 4 + 4 * (packet[header + 2] << 8 | packet[header + 3]);
                    }

                    packet = _receiveContext == null ? packet : _receiveContext.Unprotect(packet, header);
                    if (packet != null && (packet[1] & 0x7F) == _format.FormatID)
                    {
                        _config.MediaEndPoint.AudioSink.GotAudioRtp(packet.Skip(header).ToArray());
                    }
                }
                catch (Exception) when (!_closed)
                {
                    // A short packet or an ICMP error: wait for the next one.
                }
                catch (Exception)
                {
                    return;
                }
            }
        }
    }
}
