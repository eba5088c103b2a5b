using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Hymn.Models.TransferModel
{
    /// <summary>
    /// A folder on one side of a transfer: its listing as HttpServer.GetInfo makes it (here, or read
    /// from another machine's server) and the sub-folder looked at (LocalPath, "" is the root).
    /// </summary>
    public class Directory
    {
        private readonly Func<JArray> read;
        private JArray listing;

        public string LocalPath { get; set; } = "";

        // LocalPath as it goes into a URL after the port.
        public string HttpName => string.Join("/", LocalPath.Split('/', '\\').Select(Uri.EscapeDataString));

        public Directory(DirectoryInfo dir, bool asServer = false)
        {
            // Listed only when needed: the data folder can be large.
            read = () => HttpServer.GetInfo(dir, asServer);
        }

        private Directory(JArray listing)
        {
            this.listing = listing;
        }

        public static Directory FromJToken(JToken token)
        {
            return new Directory(token as JArray ?? new JArray());
        }

        /// <summary>
        /// Makes the folder at path (below this machine's data folder) and the folders the listing names.
        /// </summary>
        public void Create(string path)
        {
            string root = HttpServer.Root;
            System.IO.Directory.CreateDirectory(Path.Combine(root, path));
            foreach (var item in listing ?? read())
            {
                if ((string)item["type"] == "folder")
                    System.IO.Directory.CreateDirectory(Path.Combine(root, ((string)item["path"]).TrimStart('/')));
            }
        }
    }
}
