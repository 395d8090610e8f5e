// Stand-in for NAudio's WaveInCapabilities (winmm is Windows only).
using System.Runtime.InteropServices;

namespace NAudio.Wave
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct WaveInCapabilities
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        private string _productName;

        public string ProductName => _productName;

        internal WaveInCapabilities(string productName)
        {
            _productName = productName;
        }
    }
}
