// Stand-in for SIPSorcery's RtpSecureMediaOptionEnum (SIPSorcery is not served here).
namespace SIPSorcery.Net
{
    public enum RtpSecureMediaOptionEnum
    {
        None,
        SdpCryptoNegotiation
    }
}
