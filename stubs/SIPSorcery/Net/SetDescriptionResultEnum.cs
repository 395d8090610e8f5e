// Stand-in for SIPSorcery's SetDescriptionResultEnum (SIPSorcery is not served here).
namespace SIPSorcery.Net
{
    public enum SetDescriptionResultEnum
    {
        OK,
        NoMatchingMediaType,
        CryptoNegotiationFailed
    }
}
