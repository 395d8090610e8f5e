// Stand-in for SIPSorcery's SdpType (SIPSorcery is not served here).
namespace SIPSorcery.Net
{
    public enum SdpType
    {
        answer,
        offer
    }
}
