// Stand-in for NAudio's BufferedWaveProvider: a bounded queue of PCM bytes (overflow dropped).
using System;

namespace NAudio.Wave
{
    public class BufferedWaveProvider
    {
        private readonly byte[] _buffer;
        private int _count;

        public WaveFormat WaveFormat { get; }
        public int BufferedBytes { get { lock (_buffer) { return _count; } } }

        public BufferedWaveProvider(WaveFormat waveFormat)
        {
            WaveFormat = waveFormat;
            _buffer = new byte[waveFormat.AverageBytesPerSecond * 5];
        }

        public void AddSamples(byte[] buffer, int offset, int count)
        {
            lock (_buffer)
            {
                count = Math.Min(count, _buffer.Length - _count);
                Buffer.BlockCopy(buffer, offset, _buffer, _count, count);
                _count += count;
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (_buffer)
            {
                count = Math.Min(count, _count);
                Buffer.BlockCopy(_buffer, 0, buffer, offset, count);
                Buffer.BlockCopy(_buffer, count, _buffer, 0, _count - count);
                _count -= count;
                return count;
            }
        }
    }
}
