// Stand-in for the exhibition's cloud API server (later also its SIP conference server and multiplayer relay): the program's entry.
using System;

namespace Servers
{
    internal static class Program
    {
        // The port of CloudApiLink in src/lanrolin-settings.json.
        private const int CLOUD_API_PORT = 8780;

        private static void Main()
        {
            CloudApiServer cloudApi = ServersHost.StartCloudApi(ServersHost.DataFolder, CLOUD_API_PORT);
            Console.WriteLine($"Cloud API at http://127.0.0.1:{CLOUD_API_PORT}/api/ (admin /admin/site/, catalog /catalog/, files /files/ and /uploads/). Ctrl+C stops.");
            cloudApi.WaitForShutdown();
            cloudApi.Stop();
        }
    }
}
