// Stand-in for SIPSorcery's SIPResponseStatusCodesEnum (SIPSorcery is not served here).
namespace SIPSorcery.SIP
{
    /// <summary>The codes named here; any other code is held as its number.</summary>
    public enum SIPResponseStatusCodesEnum
    {
        SessionProgress = 183,
        Ok = 200,
        RequestTimeout = 408
    }
}
