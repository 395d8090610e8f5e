// Stand-in for NAudio's WaveOutCapabilities (winmm is Windows only).
using System.Runtime.InteropServices;

namespace NAudio.Wave
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct WaveOutCapabilities
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        private string _productName;

        public string ProductName => _productName;

        internal WaveOutCapabilities(string productName)
        {
            _productName = productName;
        }
    }
}
