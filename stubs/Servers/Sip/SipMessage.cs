// Stand-in for the exhibition's SIP conference server: one SIP request as it arrived, and the responses to it.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Servers
{
    public class SipMessage
    {
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

        public string Method { get; private set; }
        public string Uri { get; private set; }
        public string Body { get; set; }

        /// <summary>
        /// Reads the start line and headers of head, the text before the blank line.
        /// </summary>
        public static SipMessage Parse(string head)
        {
            var lines = head.Split("\r\n");
            var start = lines[0].Split(' ');
            var message = new SipMessage { Method = start[0], Uri = start[1] };
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon <= 0)
                    continue;
                message._headers.Add(new KeyValuePair<string, string>(lines[i].Substring(0, colon).Trim(), lines[i].Substring(colon + 1).Trim()));
            }
            return message;
        }

        public string this[string name]
        {
            get
            {
                foreach (var header in _headers)
                {
                    if (string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase))
                        return header.Value;
                }
                return null;
            }
        }

        /// <summary>
        /// The user part of a SIP address: "Anna" &lt;sips:1011@localhost&gt;;tag=1 gives 1011.
        /// </summary>
        public static string UserOf(string address)
        {
            var match = Regex.Match(address ?? "", @"sips?:([^@;>]+)@");
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// A response that copies Via, From, To (with toTag added unless the To has a tag), Call-ID
        /// and CSeq from this request; extraHeaders are whole lines, each ending with CRLF.
        /// </summary>
        public byte[] Response(int code, string reason, string toTag, string extraHeaders = "", string body = "")
        {
            var text = new StringBuilder($"SIP/2.0 {code} {reason}\r\n");
            foreach (var header in _headers)
            {
                if (header.Key == "Via")
                    text.Append($"Via: {header.Value}\r\n");
            }
            var to = this["To"];
            if (toTag != null && !to.Contains(";tag="))
                to += ";tag=" + toTag;
            text.Append($"From: {this["From"]}\r\nTo: {to}\r\nCall-ID: {this["Call-ID"]}\r\nCSeq: {this["CSeq"]}\r\n");
            text.Append(extraHeaders);
            if (body.Length > 0)
                text.Append("Content-Type: application/sdp\r\n");
            text.Append($"Content-Length: {Encoding.UTF8.GetByteCount(body)}\r\n\r\n{body}");
            return Encoding.UTF8.GetBytes(text.ToString());
        }
    }
}
