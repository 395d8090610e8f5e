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
    }
}
