// Stand-in for SIPSorcery's SIPURI (SIPSorcery is not served here).
using System;
using System.Text.RegularExpressions;

namespace SIPSorcery.SIP
{
    public class SIPURI
    {
        internal SIPSchemesEnum Scheme;
        internal string User;
        internal string Host;
        /// <summary>0 when the URI names no port.</summary>
        internal int Port;
        internal string Parameters;

        internal string Transport => SIPMessage.Param(Parameters, "transport");

        /// <summary>Parses a sip: or sips: URI, bare or in angle brackets; a URI without a scheme is taken as sip:.</summary>
        internal static SIPURI Parse(string uri)
        {
            var match = Regex.Match(uri, @"^\s*<?(?:(sips?):)?(?:([^@>:]+)@)?(\[[^\]]+\]|[^:;>?]+)(?::(\d+))?([^>?]*)");
            if (!match.Success)
            {
                throw new FormatException($"Not a SIP URI: {uri}");
            }

            return new SIPURI
            {
                Scheme = match.Groups[1].Value == "sips" ? SIPSchemesEnum.sips : SIPSchemesEnum.sip,
                User = match.Groups[2].Success ? match.Groups[2].Value : null,
                Host = match.Groups[3].Value,
                Port = match.Groups[4].Success ? int.Parse(match.Groups[4].Value) : 0,
                Parameters = match.Groups[5].Value
            };
        }

        public override string ToString()
        {
            return $"{Scheme}:{(User == null ? "" : User + "@")}{Host}{(Port > 0 ? ":" + Port : "")}{Parameters}";
        }
    }
}
