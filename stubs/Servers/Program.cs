// Stand-in for the exhibition's cloud API server, SIP conference server and multiplayer relay: the program's entry.
using System;
using System.IO;

namespace Servers
{
    internal static class Program
    {
        // The ports and broker of src/lanrolin-settings.json.
        private const int CLOUD_API_PORT = 8780;
        private const int SIP_PORT = 5061;
        private const int MULTIPLAYER_PORT = 8790;
        private const string BROKER_HOST = "localhost";
        private const int BROKER_PORT = 5672;

        private static void Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--make-cert")
            {
                SipCertificate.EnsurePem(args[1]);
                return;
            }

            CloudApiServer cloudApi = ServersHost.StartCloudApi(ServersHost.DataFolder, CLOUD_API_PORT);
            using (BrokerPublisher broker = new BrokerPublisher(BROKER_HOST, BROKER_PORT))
            {
                ServersHost.StartSip(cloudApi, broker, ServersHost.CertificatePemPath, SIP_PORT);
                ServersHost.StartRelay(MULTIPLAYER_PORT);
                Console.WriteLine($"Cloud API at http://127.0.0.1:{CLOUD_API_PORT}/api/ (admin /admin/site/, catalog /catalog/, files /files/ and /uploads/), SIP (TLS, TCP, UDP) at localhost:{SIP_PORT}, certificate {ServersHost.CertificatePemPath}, multiplayer relay at 127.0.0.1:{MULTIPLAYER_PORT}. Ctrl+C stops.");
                cloudApi.WaitForShutdown();
                cloudApi.Stop();
            }
        }
    }
}
