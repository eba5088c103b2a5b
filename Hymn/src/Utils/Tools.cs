using System;
using System.IO;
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
        /// Reads the server's JSON answer through TransferViewModel.Get, at the request's resource after
        /// the base (HttpServer answers "dir/" and "file/" with the escaped path). Throws when nothing
        /// readable came back, as a failed connect must.
        /// </summary>
        public static JToken Get(RestClient client, RestRequest request)
        {
            return JToken.Parse(TransferViewModel.Get(client.BaseUrl.ToString().TrimEnd('/') + "/" + request.Resource.TrimStart('/')));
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

        // The AES helper lives in the core (AESHelper), which HttpServer shares.
        public static byte[] GetAESKey(string key, int length) => AESHelper.GetAESKey(key, length);

        public static byte[] AESEncrypt(byte[] data, byte[] key, sbyte[] iv) => AESHelper.AESEncrypt(data, key, iv);

        public static byte[] AESDecrypt(byte[] data, byte[] key, sbyte[] iv) => AESHelper.AESDecrypt(data, key, iv);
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
