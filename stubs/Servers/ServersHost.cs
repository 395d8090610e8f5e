// Stand-in for the exhibition's cloud API server (and its other servers): starts them on loopback, for the program and for tests in-process.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Servers
{
    public static class ServersHost
    {
        /// <summary>
        /// The data folder copied beside the program (data.json and files/).
        /// </summary>
        public static string DataFolder => Path.Combine(AppContext.BaseDirectory, "data");

        /// <summary>
        /// The SIP server's certificate. Clients trust it through SSL_CERT_FILE naming a bundle that holds it, set
        /// before they start (README, .ci/run).
        /// </summary>
        public static readonly string CertificatePemPath = Path.Combine(Path.GetTempPath(), "lanrolin-sip.pem");

        /// <summary>
        /// Starts the cloud API on 127.0.0.1:port; port 0 takes a free one (see Port).
        /// </summary>
        public static CloudApiServer StartCloudApi(string dataFolder, int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            CloudApiServer server = new CloudApiServer(dataFolder, port);
            server.Start();
            return server;
        }

        /// <summary>
        /// Connects the cloud API to the broker and starts the SIP conference server over its accounts and rooms on
        /// 127.0.0.1:port (0 takes a free one); its TLS certificate is the PEM file at certificatePemPath, made when missing.
        /// </summary>
        public static SipServer StartSip(CloudApiServer cloudApi, BrokerPublisher broker, string certificatePemPath, int port)
        {
            cloudApi.Store.Broker = broker;
            SipServer sip = new SipServer(cloudApi.Store.SipAccounts, cloudApi.Store.RoomExists, cloudApi.Store.IsRoomMember, broker, certificatePemPath);
            sip.Start(port);
            return sip;
        }

        /// <summary>
        /// Starts the multiplayer relay on 127.0.0.1:port; port 0 takes a free one (see Port).
        /// </summary>
        public static RelayServer StartRelay(int port)
        {
            RelayServer relay = new RelayServer(port);
            relay.Start();
            return relay;
        }
    }
}
