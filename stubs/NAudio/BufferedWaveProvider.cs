// Stand-in for NAudio's BufferedWaveProvider: counts the queued PCM bytes (at most 5 s) that the stand-in output device drains; the sound itself is dropped.
namespace NAudio.Wave
{
    public class BufferedWaveProvider
    {
        private int _bufferedBytes;

        public WaveFormat WaveFormat { get; }

        public BufferedWaveProvider(WaveFormat waveFormat)
        {
            WaveFormat = waveFormat;
        }

        public void AddSamples(byte[] buffer, int offset, int count)
        {
            lock (this)
            {
                _bufferedBytes = System.Math.Min(_bufferedBytes + count, WaveFormat.AverageBytesPerSecond * 5);
            }
        }

        internal void Drain(int count)
        {
            lock (this)
            {
                _bufferedBytes = System.Math.Max(_bufferedBytes - count, 0);
            }
        }
    }
}
