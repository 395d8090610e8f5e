// Stand-in for NAudio's WaveInEventArgs.
using System;

namespace NAudio.Wave
{
    public class WaveInEventArgs : EventArgs
    {
        public byte[] Buffer { get; }
        public int BytesRecorded { get; }

        public WaveInEventArgs(byte[] buffer, int bytesRecorded)
        {
            Buffer = buffer;
            BytesRecorded = bytesRecorded;
        }
    }
}
