// Stand-in for SIPSorcery's SIPResponseStatusCodesEnum (SIPSorcery is not served here).
namespace SIPSorcery.SIP
{
    /// <summary>
    /// The status codes this client names; any other code is still held as its number.
    /// </summary>
    public enum SIPResponseStatusCodesEnum
    {
        Trying = 100,
        Ringing = 180,
        SessionProgress = 183,
        Ok = 200,
        Unauthorised = 401,
        ProxyAuthenticationRequired = 407,
        RequestTimeout = 408,
        RequestTerminated = 487,
        NotImplemented = 501
    }
}
