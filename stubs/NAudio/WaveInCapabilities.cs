// Stand-in for NAudio's WaveInCapabilities (winmm is Windows only).
namespace NAudio.Wave
{
    public struct WaveInCapabilities
    {
        public string ProductName { get; }

        internal WaveInCapabilities(string productName)
        {
            ProductName = productName;
        }
    }
}
