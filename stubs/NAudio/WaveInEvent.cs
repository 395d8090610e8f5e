// Stand-in for NAudio's WaveInEvent (winmm capture; Windows only): the stand-in device captures silence.
using System;
using System.Threading;

namespace NAudio.Wave
{
    public class WaveInEvent : IDisposable
    {
        private Timer _timer;

        public int DeviceNumber { get; set; } = -1;
        public WaveFormat WaveFormat { get; set; } = new WaveFormat(8000, 1);
        public int BufferMilliseconds { get; set; } = 100;

        public event EventHandler<WaveInEventArgs> DataAvailable;
        public event EventHandler RecordingStopped;

        public void StartRecording()
        {
            WaveInterop.CheckDevice(DeviceNumber, WaveInterop.waveInGetNumDevs(), "waveInOpen");
            int bytes = WaveFormat.AverageBytesPerSecond * BufferMilliseconds / 1000;
            _timer = new Timer(_ => DataAvailable?.Invoke(this, new WaveInEventArgs(new byte[bytes], bytes)), null, BufferMilliseconds, BufferMilliseconds);
        }

        public void StopRecording()
        {
            if (_timer == null)
            {
                return;
            }

            _timer.Dispose();
            _timer = null;
            RecordingStopped?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            StopRecording();
        }
    }
}
