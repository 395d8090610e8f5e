// Stand-in for SIPSorceryMedia.Abstractions' MediaEndPoints (SIPSorcery is not served here).
namespace SIPSorceryMedia.Abstractions
{
    public class MediaEndPoints
    {
        public IAudioSource AudioSource { get; set; }
        public IAudioSink AudioSink { get; set; }
    }
}
