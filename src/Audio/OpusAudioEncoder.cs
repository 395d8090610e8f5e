using System;
using System.Collections.Generic;
using Concentus;
using Concentus.Enums;
using SIPSorceryMedia.Abstractions;

namespace CustomEncoders
{
    /// <summary>
    /// Opus voice codec through Concentus: 48 kHz mono PCM in 20 ms frames, announced as opus/48000/2 as RFC 7587 asks.
    /// </summary>
    public class OpusAudioEncoder
    {
        public const int SampleRate = 48000;
        public const int FrameSamples = SampleRate / 50;
        private const int MaxPacketBytes = 1275;

        private readonly IOpusEncoder _encoder = OpusCodecFactory.CreateEncoder(SampleRate, 1, OpusApplication.OPUS_APPLICATION_VOIP);
        private readonly IOpusDecoder _decoder = OpusCodecFactory.CreateDecoder(SampleRate, 1);

        public List<AudioFormat> SupportedFormats { get; } = new List<AudioFormat> { new AudioFormat(111, "opus", SampleRate, 2, "useinbandfec=1") };

        /// <summary>Encodes one frame of FrameSamples samples.</summary>
        public byte[] EncodeAudio(short[] pcm)
        {
            var packet = new byte[MaxPacketBytes];
            int length = _encoder.Encode(pcm, FrameSamples, packet, packet.Length);
            Array.Resize(ref packet, length);
            return packet;
        }

        public short[] DecodeAudio(byte[] encoded)
        {
            // 120 ms is the longest frame an Opus packet may hold.
            var pcm = new short[SampleRate * 120 / 1000];
            int samples = _decoder.Decode(encoded, pcm, pcm.Length, false);
            Array.Resize(ref pcm, samples);
            return pcm;
        }
    }
}
