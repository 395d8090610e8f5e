// Stand-in for the Standalone File Browser's SFB.StandaloneFileBrowser (package not available here).
using System;

namespace SFB
{
    /// <summary>
    /// The file dialog; it will ask on the console for a path.
    /// </summary>
    public class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            throw new NotImplementedException();
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            throw new NotImplementedException();
        }
    }
}
