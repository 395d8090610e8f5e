using System;
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// The addresses of the servers that the client talks to, read from lanrolin-settings.json beside
/// the program. The host may change them before it starts the scene.
/// </summary>
public class ApplicationSettings
{
    public const string FILE_NAME = "lanrolin-settings.json";

    public string CloudApiLink;
    public string AdminLink;
    public string CatalogApiLink;
    public string SipServer;
    public int SipPort;
    public string BrokerHost;
    public int BrokerPort;
    public string MultiplayerHost;
    public int MultiplayerPort;

    public static ApplicationSettings Load()
    {
        string path = Path.Combine(AppContext.BaseDirectory, FILE_NAME);
        return JsonConvert.DeserializeObject<ApplicationSettings>(File.ReadAllText(path));
    }
}
