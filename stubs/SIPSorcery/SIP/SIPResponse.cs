// Stand-in for SIPSorcery's SIPResponse (SIPSorcery is not served here).
namespace SIPSorcery.SIP
{
    public class SIPResponse : SIPMessage
    {
        public int StatusCode { get; }
        public string ReasonPhrase { get; }
        public SIPResponseStatusCodesEnum Status => (SIPResponseStatusCodesEnum)StatusCode;

        protected override string StartLine => $"SIP/2.0 {StatusCode} {ReasonPhrase}";

        internal SIPResponse(int statusCode, string reasonPhrase)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }
    }
}
