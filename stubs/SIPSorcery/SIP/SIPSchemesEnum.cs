// Stand-in for SIPSorcery's SIPSchemesEnum (SIPSorcery is not served here).
namespace SIPSorcery.SIP
{
    public enum SIPSchemesEnum
    {
        sip,
        sips
    }
}
