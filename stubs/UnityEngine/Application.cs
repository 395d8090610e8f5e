// Stand-in for Unity's UnityEngine.Application (engine not available here).
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // Every URL that OpenURL was asked to open, in order (there is no browser to hand it to here).
        public static readonly List<string> OpenedUrls = new List<string>();

        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        // Kept between runs, in the user's configuration folder.
        public static string persistentDataPath => Directory.CreateDirectory(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create), "lanrolin")).FullName;

        public static string temporaryCachePath => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lanrolin-cache")).FullName;
    }
}
