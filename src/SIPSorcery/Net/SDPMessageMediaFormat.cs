/*
 * Plain data holder for address, port, endpoint and accepted type strings.
 */
using System.Collections.Generic;


namespace SIPSorcery.Net
{
    public class SDPMessageMediaFormat
    {
        public string IP;
        public string Port;
        public string Endpoint;
        /// <summary>
        /// Starts null, since nothing here creates the list.
        /// </summary>
        public List<string> AcceptTypes;
    }
}
