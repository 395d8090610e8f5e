// Stand-in for SIPSorceryMedia.Abstractions' IAudioSink (SIPSorcery is not served here).
namespace SIPSorceryMedia.Abstractions
{
    public interface IAudioSink
    {
        void GotAudioRtp(byte[] payload);
    }
}
