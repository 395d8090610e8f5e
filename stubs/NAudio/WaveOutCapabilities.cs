// Stand-in for NAudio's WaveOutCapabilities (winmm is Windows only).
namespace NAudio.Wave
{
    public struct WaveOutCapabilities
    {
        public string ProductName { get; }

        internal WaveOutCapabilities(string productName)
        {
            ProductName = productName;
        }
    }
}
