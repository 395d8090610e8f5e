// Stand-in for the Standalone File Browser's SFB.StandaloneFileBrowser (package not available here).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SFB
{
    /// <summary>
    /// The file dialog asks on the console for the path of an existing file that one of the filters
    /// allows (asking again otherwise); an empty line or the end of the input cancels, giving no
    /// path. One path is picked even when multiselect is asked for.
    /// </summary>
    public class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string[] allowed = extensions == null ? new string[0] : extensions.SelectMany(filter => filter.Extensions).ToArray();
            string filters = extensions == null ? string.Empty : string.Join("; ", extensions.Select(filter => filter.Name + " (" + string.Join(", ", filter.Extensions) + ")"));
            while (true)
            {
                Console.WriteLine((string.IsNullOrEmpty(title) ? "Open file" : title) + (filters.Length > 0 ? " [" + filters + "]" : string.Empty) + ": enter a path, or an empty line to cancel");
                string line = Console.ReadLine();
                if (string.IsNullOrWhiteSpace(line))
                {
                    return new string[0];
                }

                string path = Path.GetFullPath(line.Trim(), string.IsNullOrEmpty(directory) ? Environment.CurrentDirectory : directory);
                string extension = Path.GetExtension(path).TrimStart('.');
                if (!File.Exists(path))
                {
                    Console.WriteLine("No such file: " + path);
                }
                else if (allowed.Length > 0 && !allowed.Contains(extension, StringComparer.OrdinalIgnoreCase))
                {
                    Console.WriteLine("Not an allowed file type: " + path);
                }
                else
                {
                    return new[] { path };
                }
            }
        }

        /// <summary>
        /// Asks off the caller's thread and hands the paths back through the caller's
        /// synchronization context (the player loop's), as the dialog's callback comes.
        /// </summary>
        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            Task.Run(() =>
            {
                string[] paths = OpenFilePanel(title, directory, extensions, multiselect);
                if (context != null)
                {
                    context.Post(_ => cb(paths), null);
                }
                else
                {
                    cb(paths);
                }
            });
        }
    }
}
