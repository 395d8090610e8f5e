// Stand-in for SIPSorcery's SIP message base (SIPSorcery is not served here): headers, body, parsing and building.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SIPSorcery.SIP
{
    public abstract class SIPMessage
    {
        private static readonly Dictionary<string, string> CompactNames = new Dictionary<string, string>
        {
            { "v", "Via" }, { "f", "From" }, { "t", "To" }, { "i", "Call-ID" }, { "m", "Contact" }, { "l", "Content-Length" }, { "c", "Content-Type" }
        };

        internal readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

        public string Body { get; set; }

        protected abstract string StartLine { get; }

        internal string Branch => Param(Header("Via"), "branch");
        internal int CSeq => int.Parse(Header("CSeq").Split(' ')[0]);
        internal string CSeqMethod => Header("CSeq").Split(' ').Last();

        internal string Header(string name) => AllHeaders(name).FirstOrDefault();

        internal List<string> AllHeaders(string name)
        {
            return Headers.Where(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).ToList();
        }

        internal void Add(string name, string value)
        {
            Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>A parameter of a header value (e.g. tag of To, expires of Contact); null when absent.</summary>
        internal static string Param(string value, string name)
        {
            var match = Regex.Match(value ?? "", @"[;,]\s*" + name + @"=""?([^;,""\s>]+)", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : null;
        }

        public override string ToString()
        {
            var text = new StringBuilder(StartLine + "\r\n");
            foreach (var header in Headers.Where(h => h.Key != "Content-Length"))
            {
                text.Append($"{header.Key}: {header.Value}\r\n");
            }

            return text.Append($"Content-Length: {Encoding.UTF8.GetByteCount(Body ?? "")}\r\n\r\n{Body}").ToString();
        }

        /// <summary>Parses one whole message (a datagram or a frame cut from a stream); null if it is not SIP.</summary>
        internal static SIPMessage Parse(byte[] data)
        {
            string text = Encoding.UTF8.GetString(data);
            int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string[] lines = Regex.Replace(text.Substring(0, Math.Max(end, 0)), @"\r\n[ \t]+", " ").Split("\r\n");
            string[] start = lines[0].Split(' ', 3);
            SIPMessage message = start[0] == "SIP/2.0" ? new SIPResponse(int.Parse(start[1]), start.ElementAtOrDefault(2))
                : start.Length == 3 && start[2] == "SIP/2.0" ? new SIPRequest(start[0], start[1]) : (SIPMessage)null;
            if (end < 0 || message == null)
            {
                return null;
            }

            foreach (string line in lines.Skip(1).Where(l => l.Contains(':')))
            {
                string name = line.Substring(0, line.IndexOf(':')).Trim();
                // Only these seven compact header names are expanded to full names here; any other
                // compact name, such as s or k, is kept as written, while SIPSorcery's parser maps
                // more of them.
                message.Add(CompactNames.TryGetValue(name, out var full) ? full : name, line.Substring(line.IndexOf(':') + 1).Trim());
            }

            int headerBytes = Encoding.UTF8.GetByteCount(text.Substring(0, end + 4));
            int length = Math.Min(data.Length - headerBytes, int.TryParse(message.Header("Content-Length"), out int declared) ? declared : int.MaxValue);
            message.Body = length > 0 ? Encoding.UTF8.GetString(data, headerBytes, length) : null;
            return message;
        }
    }
}
