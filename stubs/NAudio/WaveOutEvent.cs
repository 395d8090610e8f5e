// Stand-in for NAudio's WaveOutEvent (winmm playback; Windows only): the stand-in device plays to nowhere, in real time.
using System;
using System.Threading;

namespace NAudio.Wave
{
    public class WaveOutEvent : IDisposable
    {
        private const int PeriodMs = 100;
        private BufferedWaveProvider _provider;
        private Timer _timer;

        public int DeviceNumber { get; set; } = -1;

        public void Init(BufferedWaveProvider provider)
        {
            WaveInterop.CheckDevice(DeviceNumber, WaveInterop.waveOutGetNumDevs(), "waveOutOpen");
            _provider = provider;
        }

        public void Play()
        {
            _timer = new Timer(_ => _provider.Drain(_provider.WaveFormat.AverageBytesPerSecond * PeriodMs / 1000), null, PeriodMs, PeriodMs);
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
