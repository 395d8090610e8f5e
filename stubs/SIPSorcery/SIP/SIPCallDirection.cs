// Stand-in for SIPSorcery's SIPCallDirection (SIPSorcery is not served here).
namespace SIPSorcery.SIP
{
    public enum SIPCallDirection
    {
        None,
        In,
        Out
    }
}
