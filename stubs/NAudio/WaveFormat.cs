// Stand-in for NAudio's WaveFormat (16-bit PCM only).
namespace NAudio.Wave
{
    public class WaveFormat
    {
        public int SampleRate { get; }
        public int Channels { get; }
        public int AverageBytesPerSecond => SampleRate * Channels * 2;

        public WaveFormat(int sampleRate, int channels)
        {
            SampleRate = sampleRate;
            Channels = channels;
        }
    }
}
