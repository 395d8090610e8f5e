// Stand-in for SIPSorceryMedia.Abstractions' IAudioSource (SIPSorcery is not served here).
using System;
using System.Collections.Generic;

namespace SIPSorceryMedia.Abstractions
{
    public interface IAudioSource
    {
        /// <summary>Raised with the RTP timestamp units the sample covers and the encoded sample.</summary>
        event Action<uint, byte[]> OnAudioSourceEncodedSample;

        List<AudioFormat> GetAudioSourceFormats();
    }
}
