// Stand-in for SIPSorcery's SDPMediaAnnouncement (SIPSorcery is not served here): one m= section with its formats and SDES crypto lines.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SIPSorceryMedia.Abstractions;

namespace SIPSorcery.Net
{
    public class SDPMediaAnnouncement
    {
        public string Media = "audio";
        public int Port;
        public string Transport = "RTP/AVP";
        /// <summary>This section's own c= address, if it has one.</summary>
        public string ConnectionAddress;
        public List<AudioFormat> Formats = new List<AudioFormat>();
        /// <summary>The a=crypto values: tag, suite and key parameters, e.g. "1 AES_CM_128_HMAC_SHA1_80 inline:...".</summary>
        public List<string> Crypto = new List<string>();

        internal void ParseAttribute(string attribute)
        {
            int colon = attribute.IndexOf(':');
            string name = colon < 0 ? attribute : attribute.Substring(0, colon);
            string value = colon < 0 ? "" : attribute.Substring(colon + 1);
            string[] parts = value.Split(' ', 2);
            var format = int.TryParse(parts[0], out int id) ? Formats.FirstOrDefault(f => f.FormatID == id) : null;
            switch (name)
            {
                case "rtpmap" when format != null && parts.Length > 1:
                    string[] codec = parts[1].Split('/');
                    format.FormatName = codec[0];
                    format.ClockRate = int.Parse(codec[1]);
                    format.ChannelCount = codec.Length > 2 ? int.Parse(codec[2]) : 1;
                    break;
                case "fmtp" when format != null && parts.Length > 1:
                    format.Parameters = parts[1];
                    break;
                case "crypto":
                    Crypto.Add(value);
                    break;
            }
        }

        public override string ToString()
        {
            var text = new StringBuilder($"m={Media} {Port} {Transport} {string.Join(" ", Formats.Select(f => f.FormatID))}\r\n");
            if (ConnectionAddress != null)
            {
                text.Append($"c=IN {(ConnectionAddress.Contains(':') ? "IP6" : "IP4")} {ConnectionAddress}\r\n");
            }

            foreach (var format in Formats.Where(f => f.FormatName != null))
            {
                text.Append($"a=rtpmap:{format.FormatID} {format.FormatName}/{format.ClockRate}{(format.ChannelCount > 1 ? "/" + format.ChannelCount : "")}\r\n");
                if (format.Parameters != null)
                {
                    text.Append($"a=fmtp:{format.FormatID} {format.Parameters}\r\n");
                }
            }

            foreach (string crypto in Crypto)
            {
                text.Append($"a=crypto:{crypto}\r\n");
            }

            return text.Append("a=sendrecv\r\n").ToString();
        }
    }
}
