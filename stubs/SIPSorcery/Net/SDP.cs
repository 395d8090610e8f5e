// Stand-in for SIPSorcery's SDP (SIPSorcery is not served here): session descriptions, parsed and written.
using System;
using System.Collections.Generic;
using System.Linq;
using SIPSorceryMedia.Abstractions;

namespace SIPSorcery.Net
{
    public class SDP
    {
        public const string SDP_MIME_CONTENTTYPE = "application/sdp";

        public string SessionId = new Random().Next(1, int.MaxValue).ToString();
        /// <summary>The session's c= address, used by media without their own.</summary>
        public string ConnectionAddress;
        public List<SDPMediaAnnouncement> Media = new List<SDPMediaAnnouncement>();

        public static SDP ParseSDPDescription(string sdpDescription)
        {
            var sdp = new SDP();
            SDPMediaAnnouncement media = null;
            foreach (string line in sdpDescription.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 2 && l[1] == '='))
            {
                string[] parts = line.Substring(2).Split(' ');
                switch (line[0])
                {
                    case 'o':
                        sdp.SessionId = parts[1];
                        break;
                    case 'c' when media == null:
                        sdp.ConnectionAddress = parts[^1];
                        break;
                    case 'c':
                        media.ConnectionAddress = parts[^1];
                        break;
                    case 'm':
                        media = new SDPMediaAnnouncement { Media = parts[0], Port = int.Parse(parts[1]), Transport = parts[2] };
                        media.Formats.AddRange(parts.Skip(3).Select(id => new AudioFormat(int.Parse(id), null, 8000, 1, null)));
                        sdp.Media.Add(media);
                        break;
                    case 'a':
                        media?.ParseAttribute(line.Substring(2));
                        break;
                }
            }

            return sdp;
        }

        public override string ToString()
        {
            string address = $"IN {(ConnectionAddress.Contains(':') ? "IP6" : "IP4")} {ConnectionAddress}";
            return $"v=0\r\no=- {SessionId} 0 {address}\r\ns=-\r\nc={address}\r\nt=0 0\r\n" + string.Concat(Media);
        }
    }
}
