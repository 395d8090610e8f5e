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
        /// <summary>
        /// The header (Authorization or Proxy-Authorization) and its value that answer the challenge of a 401 or 407 response.
        /// </summary>
        internal static KeyValuePair<string, string> Answer(SIPResponse challenge, string method, string uri, string user, string password, int nonceCount)
        {
            bool proxy = challenge.StatusCode == 407;
            var fields = Fields(challenge);
            fields.TryGetValue("realm", out var realm);
            fields.TryGetValue("nonce", out var nonce);
            string ha1 = Md5($"{user}:{realm}:{password}");
            string ha2 = Md5($"{method}:{uri}");
            var value = new StringBuilder($"Digest username=\"{user}\",realm=\"{realm}\",nonce=\"{nonce}\",uri=\"{uri}\",algorithm=MD5");
            if (fields.TryGetValue("qop", out var qop) && qop.Split(',').Any(q => q.Trim() == "auth"))
            {
                string nc = nonceCount.ToString("x8");
                string cnonce = SIPRequest.NewTag();
                value.Append($",response=\"{Md5($"{ha1}:{nonce}:{nc}:{cnonce}:auth:{ha2}")}\",qop=auth,nc={nc},cnonce=\"{cnonce}\"");
            }
            else
            {
                value.Append($",response=\"{Md5($"{ha1}:{nonce}:{ha2}")}\"");
            }

            if (fields.TryGetValue("opaque", out var opaque))
            {
                value.Append($",opaque=\"{opaque}\"");
            }

            return new KeyValuePair<string, string>(proxy ? "Proxy-Authorization" : "Authorization", value.ToString());
        }

        /// <summary>
        /// A challenge that says stale=true means the nonce ran out, not that the password is wrong.
        /// </summary>
        internal static bool IsStale(SIPResponse challenge)
        {
            return Fields(challenge).TryGetValue("stale", out var stale) && stale.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        private static Dictionary<string, string> Fields(SIPResponse challenge)
        {
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string header = challenge.Header(challenge.StatusCode == 407 ? "Proxy-Authenticate" : "WWW-Authenticate") ?? "";
            foreach (Match match in Regex.Matches(header, @"(\w+)\s*=\s*(?:""([^""]*)""|([^,\s]+))"))
            {
                fields[match.Groups[1].Value] = match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value;
            }

            return fields;
        }

        private static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
