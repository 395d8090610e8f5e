// Stand-in for NAudio's WaveInterop (winmm's device calls; winmm is Windows only): two stand-in devices each way.
using System;

namespace NAudio.Wave
{
    public static class WaveInterop
    {
        private static readonly string[] InputNames = { "Stand-in Microphone", "Stand-in Line In" };
        private static readonly string[] OutputNames = { "Stand-in Speakers", "Stand-in Headphones" };

        public static int waveInGetNumDevs() => InputNames.Length;

        public static int waveOutGetNumDevs() => OutputNames.Length;

        public static MmResult waveInGetDevCaps(IntPtr deviceID, out WaveInCapabilities waveInCaps, int waveInCapsSize)
        {
            waveInCaps = new WaveInCapabilities(Name(InputNames, (int)deviceID));
            return waveInCaps.ProductName == null ? MmResult.BadDeviceId : MmResult.NoError;
        }

        public static MmResult waveOutGetDevCaps(IntPtr deviceID, out WaveOutCapabilities waveOutCaps, int waveOutCapsSize)
        {
            waveOutCaps = new WaveOutCapabilities(Name(OutputNames, (int)deviceID));
            return waveOutCaps.ProductName == null ? MmResult.BadDeviceId : MmResult.NoError;
        }

        /// <summary>-1 is the default device (WAVE_MAPPER); any other number must name a listed device.</summary>
        internal static void CheckDevice(int deviceNumber, int count, string function)
        {
            MmException.Try(deviceNumber >= -1 && deviceNumber < count ? MmResult.NoError : MmResult.BadDeviceId, function);
        }

        private static string Name(string[] names, int id) => id >= 0 && id < names.Length ? names[id] : null;
    }
}
