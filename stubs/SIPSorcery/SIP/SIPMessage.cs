// Stand-in for SIPSorcery's SIP message base (SIPSorcery is not served here): headers, body, parsing and building.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SIPSorcery.SIP
{
    public abstract class SIPMessage
    {
        private static readonly Dictionary<string, string> CompactNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "v", "Via" }, { "f", "From" }, { "t", "To" }, { "i", "Call-ID" }, { "m", "Contact" }, { "l", "Content-Length" }, { "c", "Content-Type" }
        };

        internal readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

        public string Body { get; set; }

        protected abstract string StartLine { get; }

        internal string Header(string name)
        {
            foreach (var header in Headers)
            {
                if (string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return header.Value;
                }
            }

            return null;
        }

        internal List<string> AllHeaders(string name)
        {
            return Headers.FindAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).ConvertAll(h => h.Value);
        }

        internal void Add(string name, string value)
        {
            Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        internal string Branch => Regex.Match(Header("Via") ?? "", @"branch=([^;,\s]+)").Groups[1].Value;
        internal int CSeq => int.Parse(Header("CSeq").Split(' ')[0]);
        internal string CSeqMethod => Header("CSeq").Trim().Split(' ')[^1];

        /// <summary>
        /// The parameter of a header value, e.g. tag of To or expires of Contact; null when absent.
        /// </summary>
        internal static string Param(string value, string name)
        {
            var match = Regex.Match(value ?? "", @"[;,]\s*" + name + @"=""?([^;,""\s>]+)", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : null;
        }

        public override string ToString()
        {
            var text = new StringBuilder(StartLine).Append("\r\n");
            foreach (var header in Headers)
            {
                if (!string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    text.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
                }
            }

            return text.Append("Content-Length: ").Append(Encoding.UTF8.GetByteCount(Body ?? "")).Append("\r\n\r\n").Append(Body).ToString();
        }

        /// <summary>
        /// Parses one whole message (a datagram or a frame cut from a stream); null if it is not SIP.
        /// </summary>
        internal static SIPMessage Parse(byte[] data)
        {
            string text = Encoding.UTF8.GetString(data);
            int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (end < 0)
            {
                return null;
            }

            string[] lines = Regex.Replace(text.Substring(0, end), @"\r\n[ \t]+", " ").Split("\r\n");
            string[] start = lines[0].Split(' ', 3);
            SIPMessage message;
            if (start[0] == "SIP/2.0")
            {
                message = new SIPResponse(int.Parse(start[1]), start.Length > 2 ? start[2] : "");
            }
            else if (start.Length == 3 && start[2] == "SIP/2.0")
            {
                message = new SIPRequest(start[0], start[1]);
            }
            else
            {
                return null;
            }

            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                {
                    string name = lines[i].Substring(0, colon).Trim();
                    message.Add(CompactNames.TryGetValue(name, out var full) ? full : name, lines[i].Substring(colon + 1).Trim());
                }
            }

            int headerBytes = Encoding.UTF8.GetByteCount(text.Substring(0, end + 4));
            int length = data.Length - headerBytes;
            if (int.TryParse(message.Header("Content-Length"), out int declared) && declared < length)
            {
                length = declared;
            }

            message.Body = length > 0 ? Encoding.UTF8.GetString(data, headerBytes, length) : null;
            return message;
        }
    }
}
