// Stand-in for NAudio's WaveInterop (winmm's device calls; winmm is Windows only): two stand-in devices each way.
using System;

namespace NAudio.Wave
{
    public static class WaveInterop
    {
        internal static readonly string[] InputNames = { "Stand-in Microphone", "Stand-in Line In" };
        internal static readonly string[] OutputNames = { "Stand-in Speakers", "Stand-in Headphones" };

        public static int waveInGetNumDevs() => InputNames.Length;

        public static int waveOutGetNumDevs() => OutputNames.Length;

        public static MmResult waveInGetDevCaps(IntPtr deviceID, out WaveInCapabilities waveInCaps, int waveInCapsSize)
        {
            int id = (int)deviceID;
            waveInCaps = new WaveInCapabilities(id >= 0 && id < InputNames.Length ? InputNames[id] : null);
            return waveInCaps.ProductName == null ? MmResult.BadDeviceId : MmResult.NoError;
        }

        public static MmResult waveOutGetDevCaps(IntPtr deviceID, out WaveOutCapabilities waveOutCaps, int waveOutCapsSize)
        {
            int id = (int)deviceID;
            waveOutCaps = new WaveOutCapabilities(id >= 0 && id < OutputNames.Length ? OutputNames[id] : null);
            return waveOutCaps.ProductName == null ? MmResult.BadDeviceId : MmResult.NoError;
        }

        /// <summary>
        /// -1 is the default device (WAVE_MAPPER); any other number must name a listed device.
        /// </summary>
        internal static void CheckDevice(int deviceNumber, int count, string function)
        {
            MmException.Try(deviceNumber >= -1 && deviceNumber < count ? MmResult.NoError : MmResult.BadDeviceId, function);
        }
    }
}
