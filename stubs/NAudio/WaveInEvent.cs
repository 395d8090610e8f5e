// Stand-in for NAudio's WaveInEvent (winmm capture; Windows only): the stand-in device captures silence.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NAudio.Wave
{
    public class WaveInEvent : IDisposable
    {
        private PeriodicTimer _timer;

        public int DeviceNumber { get; set; } = -1;
        public WaveFormat WaveFormat { get; set; } = new WaveFormat(8000, 1);
        public int BufferMilliseconds { get; set; } = 100;

        public event EventHandler<WaveInEventArgs> DataAvailable;

        /// <summary>Hands on one buffer of silence every BufferMilliseconds, one after another on a pool thread.</summary>
        public void StartRecording()
        {
            WaveInterop.CheckDevice(DeviceNumber, WaveInterop.waveInGetNumDevs(), "waveInOpen");
            int bytes = WaveFormat.AverageBytesPerSecond * BufferMilliseconds / 1000;
            var timer = _timer = new PeriodicTimer(TimeSpan.FromMilliseconds(BufferMilliseconds));
            Task.Run(async () =>
            {
                while (await timer.WaitForNextTickAsync())
                {
                    DataAvailable?.Invoke(this, new WaveInEventArgs(new byte[bytes], bytes));
                }
            });
        }

        public void StopRecording()
        {
            _timer?.Dispose();
            _timer = null;
        }

        public void Dispose()
        {
            StopRecording();
        }
    }
}
