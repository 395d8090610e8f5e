// Stand-in for NAudio's MmResult (winmm result codes; winmm is Windows only).
namespace NAudio
{
    public enum MmResult
    {
        NoError = 0,
        BadDeviceId = 2
    }
}
