// Stand-in for NAudio's WaveOutEvent (winmm playback; Windows only): the stand-in device plays to nowhere, consuming the provider in real time.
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
            var period = new byte[_provider.WaveFormat.AverageBytesPerSecond * PeriodMs / 1000];
            _timer = new Timer(_ => _provider.Read(period, 0, period.Length), null, PeriodMs, PeriodMs);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
