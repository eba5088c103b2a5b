using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Hymn.ViewModels;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Hymn
{
    /// <summary>
    /// The LAN transfer view's helpers.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Reads a listing through TransferViewModel.Get. The program's server answers at the path
        /// right after the port, so the view's "dir/" and "file/" markers are dropped and its escaped
        /// path is passed plain. Throws when nothing readable came back, as a failed connect must.
        /// </summary>
        public static JToken Get(RestClient client, RestRequest request)
        {
            string path = Uri.UnescapeDataString(Regex.Replace(request.Resource, "^/?(dir|file)/", "")).TrimStart('/');
            return JToken.Parse(TransferViewModel.Get(client.BaseUrl.ToString().TrimEnd('/') + "/" + path));
        }

        public static string BytesToAuto(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int i = 0;
            for (; size >= 1024 && i < units.Length - 1; i++)
                size /= 1024;
            return Math.Round(size, 2) + " " + units[i];
        }

        public static string ConvertPath(string path)
        {
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// The transfer key (Settings.Default.Safety_TransferKey) as an AES key of length bytes.
        /// </summary>
        public static byte[] GetAESKey(string key, int length)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(key ?? "");
            Array.Resize(ref bytes, length);
            return bytes;
        }

        public static byte[] AESEncrypt(byte[] data, byte[] key, sbyte[] iv)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return aes.EncryptCbc(data, iv.Select(b => (byte)b).ToArray());
            }
        }

        public static byte[] AESDecrypt(byte[] data, byte[] key, sbyte[] iv)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return aes.DecryptCbc(data, iv.Select(b => (byte)b).ToArray());
            }
        }
    }

    public static partial class StreamHelper
    {
        public static byte[] ReadFully(Stream stream)
        {
            return Misc.ToByteArray(stream);
        }
    }

    /// <summary>
    /// What the transfer view keeps between runs, in Options.xml.
    /// </summary>
    public static class AppData
    {
        public static AppSettings Settings { get; } = new AppSettings();

        // The last folder shown in Explorer, per group.
        public static void BreadHistory(string path, string group)
        {
            OptionHelper.WriteString(nameof(BreadHistory), group, path);
        }

        public class AppSettings
        {
            public bool SaveTransferHostHistory => OptionHelper.ReadBool(nameof(AppData), nameof(SaveTransferHostHistory), true);
            public HostHistory TransferHost { get; } = new HostHistory();
        }

        public class HostHistory
        {
            // The hosts connected to, oldest first.
            public string[] Header
            {
                get => OptionHelper.ReadString(nameof(AppData), "TransferHost", "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                set => OptionHelper.WriteString(nameof(AppData), "TransferHost", string.Join(";", value));
            }
        }
    }

    public class Updater
    {
        public static Updater Shared { get; } = new Updater();

        public string AppVersionString => Global.Ver;
    }
}
