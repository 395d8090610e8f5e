// Stand-in for SIPSorcery's SDPMediaAnnouncement (SIPSorcery is not served here): one m= section with its formats and SDES crypto lines.
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>The a=crypto values, e.g. "1 AES_CM_128_HMAC_SHA1_80 inline:KEY".</summary>
        public List<string> Crypto = new List<string>();

        internal void ParseAttribute(string attribute)
        {
            string[] parts = attribute.Split(new[] { ':', ' ' }, 3);
            var format = parts.Length == 3 && int.TryParse(parts[1], out int id) ? Formats.FirstOrDefault(f => f.FormatID == id) : null;
            if (parts[0] == "crypto")
            {
                Crypto.Add(attribute.Substring(7));
            }
            else if (parts[0] == "rtpmap" && format != null)
            {
                string[] codec = parts[2].Split('/');
                format.FormatName = codec[0];
                format.ClockRate = int.Parse(codec[1]);
                format.ChannelCount = codec.Length > 2 ? int.Parse(codec[2]) : 1;
            }
            else if (parts[0] == "fmtp" && format != null)
            {
                format.Parameters = parts[2];
            }
        }

        public override string ToString()
        {
            string address = ConnectionAddress == null ? "" : $"c=IN {(ConnectionAddress.Contains(':') ? "IP6" : "IP4")} {ConnectionAddress}\r\n";
            string formats = string.Concat(Formats.Where(f => f.FormatName != null).Select(f => $"a=rtpmap:{f.FormatID} {f.FormatName}/{f.ClockRate}{(f.ChannelCount > 1 ? "/" + f.ChannelCount : "")}\r\n"
                + (f.Parameters == null ? "" : $"a=fmtp:{f.FormatID} {f.Parameters}\r\n")));
            return $"m={Media} {Port} {Transport} {string.Join(" ", Formats.Select(f => f.FormatID))}\r\n{address}{formats}"
                + string.Concat(Crypto.Select(c => $"a=crypto:{c}\r\n")) + "a=sendrecv\r\n";
        }
    }
}
