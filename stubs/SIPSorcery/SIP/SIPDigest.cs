// Stand-in for SIPSorcery's digest authentication (SIPSorcery is not served here): RFC 2617 MD5, with or without qop=auth.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace SIPSorcery.SIP
{
    internal static class SIPDigest
    {
        /// <summary>The header (Authorization or Proxy-Authorization) and value that answer a 401 or 407 challenge.</summary>
        internal static KeyValuePair<string, string> Answer(SIPResponse challenge, string method, string uri, string user, string password, int nonceCount)
        {
            var fields = Fields(challenge);
            string realm = fields.GetValueOrDefault("realm");
            string nonce = fields.GetValueOrDefault("nonce");
            // The answer always uses MD5, whatever algorithm the challenge names, unlike
            // SIPSorcery's digest code, which can also answer with SHA-256.
            string ha1 = Md5($"{user}:{realm}:{password}");
            string ha2 = Md5($"{method}:{uri}");
            string value = $"Digest username=\"{user}\",realm=\"{realm}\",nonce=\"{nonce}\",uri=\"{uri}\",algorithm=MD5";
            if (fields.GetValueOrDefault("qop", "").Split(',').Any(q => q.Trim() == "auth"))
            {
                string nc = nonceCount.ToString("x8");
                string cnonce = SIPRequest.NewTag();
                value += $",response=\"{Md5($"{ha1}:{nonce}:{nc}:{cnonce}:auth:{ha2}")}\",qop=auth,nc={nc},cnonce=\"{cnonce}\"";
            }
            else
            {
                value += $",response=\"{Md5($"{ha1}:{nonce}:{ha2}")}\"";
            }

            value += fields.ContainsKey("opaque") ? $",opaque=\"{fields["opaque"]}\"" : "";
            return new KeyValuePair<string, string>(challenge.StatusCode == 407 ? "Proxy-Authorization" : "Authorization", value);
        }

        /// <summary>A challenge with stale=true means the nonce ran out, not that the password is wrong.</summary>
        internal static bool IsStale(SIPResponse challenge)
        {
            return string.Equals(Fields(challenge).GetValueOrDefault("stale"), "true", StringComparison.OrdinalIgnoreCase);
        }

        private static Dictionary<string, string> Fields(SIPResponse challenge)
        {
            string header = challenge.Header(challenge.StatusCode == 407 ? "Proxy-Authenticate" : "WWW-Authenticate") ?? "";
            return Regex.Matches(header, @"(\w+)\s*=\s*(?:""([^""]*)""|([^,\s]+))").GroupBy(m => m.Groups[1].Value.ToLowerInvariant())
                .ToDictionary(g => g.Key, g => g.First().Groups[2].Success ? g.First().Groups[2].Value : g.First().Groups[3].Value);
        }

        private static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
