// Stand-in for SIPSorceryMedia.Abstractions' AudioFormat (SIPSorcery is not served here).
namespace SIPSorceryMedia.Abstractions
{
    /// <summary>One audio format as SDP names it: payload type, codec name, clock rate, channels and fmtp parameters.</summary>
    public class AudioFormat
    {
        public int FormatID;
        public string FormatName;
        public int ClockRate;
        public int ChannelCount;
        public string Parameters;

        public AudioFormat(int formatID, string formatName, int clockRate, int channelCount, string parameters)
        {
            FormatID = formatID;
            FormatName = formatName;
            ClockRate = clockRate;
            ChannelCount = channelCount;
            Parameters = parameters;
        }
    }
}
