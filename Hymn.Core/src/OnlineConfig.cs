/*
 * Fetches app configuration entries from a remote service, persists them compressed in local
 * options, and serves them from an in-memory cache. Update asks the current service host first
 * and, if that fails, falls back through a static host list, sending the last stored timestamp.
 * Request persists and caches each returned entry and records the highest timestamp seen. Get
 * reads the cache, then local storage, then the caller's default, and caches whatever it returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Hymn.Utils;
using Hymn.ViewModels;

namespace Hymn
{
    public class OnlineConfig
    {
        /// <summary>
        /// Fallback hosts, consumed from the front by Update, so a later Update call resumes with
        /// the hosts not yet tried and, once the list is empty, asks only the current service host.
        /// </summary>
        private static List<string> Services;

        /// <summary>
        /// Key-to-value cache shared by Get and Request; Request overwrites entries so fetched
        /// values replace ones Get cached earlier.
        /// </summary>
        private static Dictionary<string, string> CacheValues;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async static void Update()
        {
            // Platforms other than UWP and macOS keep 15; the WPF branch assigns the same value.
            int appId = 15;
            if (Platform.Name == Platform.PlatformName.UWP)
            {
                appId = 7;
            }
            else if (Platform.Name == Platform.PlatformName.WPF)
            {
                appId = 15;
            }
            else if (Platform.Name == Platform.PlatformName.macOS)
            {
                appId = 16;
            }

            int timestamp = OptionHelper.ReadInt("DATA", "Timestamp", 0);
            // A true result means the response parsed into a non-null result, so no fallback host
            // is tried.
            if (await OnlineConfig.Request(Global.ServiceHost, appId, timestamp))
            {
                return;
            }

            while (Services.Count > 0)
            {
                string host = Services[0];
                Services.RemoveAt(0);
                LogUtils.Debug("Try service host: " + host);

                if (await OnlineConfig.Request(host, appId, timestamp))
                {
                    break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static async Task<bool> Request(string host, int appId, int timestamp)
        {
            var client = new RestSharp.RestClient(host);
            // The timestamp query value is the one saved by a previous successful Request, or 0
            // when none was saved.
            var req = new RestSharp.RestRequest(string.Format("/Config/GetAppConfig/{0}?timestamp={1}", appId, timestamp));
            var resp = await client.ExecuteAsync(req);
            ActionResult result = null;
            try
            {
                // Parse errors are swallowed so that a bad body counts as failure below and Update
                // moves on to the next host.
                result = Newtonsoft.Json.JsonConvert.DeserializeObject<ActionResult>(resp.Content);
            }
            catch (Exception)
            {

            }

            if (result == null)
            {
                return false;
            }

            string oldHost = Global.ServiceHost;
            int maxTimestamp = 0;
            foreach (var config in Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.AppConfig>>(result.Result.ToString()))
            {
                OptionHelper.WriteString("SYSTEM", config.Key, EncryptUtils.CompressToUtf16(config.Value));

                // Removing before Add replaces an existing entry; Add alone would throw on a
                // duplicate key.
                if (OnlineConfig.CacheValues.ContainsKey(config.Key))
                {
                    OnlineConfig.CacheValues.Remove(config.Key);
                }

                OnlineConfig.CacheValues.Add(config.Key, config.Value);

                if (config.Timestamp > maxTimestamp)
                {
                    maxTimestamp = config.Timestamp;
                }

                LogUtils.Debug("CacheValues: " + config.Key + ": " + config.Value);
            }

            // Example: stored 10 with entries stamped 5, 12 and 9 gives 12, which is saved; an
            // empty list leaves 0 and nothing is written.
            if (maxTimestamp != 0 && maxTimestamp != timestamp)
            {
                OptionHelper.WriteInt("DATA", "Timestamp", maxTimestamp);
            }

            // Only when Global.ServiceHost differs from its value before the loop does this
            // rebuild the host list through a new LoadPageModel.
            if (oldHost != Global.ServiceHost)
            {
                LogUtils.Debug("Refresh Bings Urls...");
                var vm = new LoadPageModel();
                vm.UpdateHosts(null);
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static OnlineConfig()
        {
            OnlineConfig.Services = new List<string>()
            {
                "https://config01.example",
                "https://config02.example",
                "https://config03.example",
                "https://config04.example",
                "https://config05.example",
                "https://config06.example",
                "https://config07.example",
                "https://config08.example",
                "https://config09.example",
                "https://config10.example",
                "https://config11.example",
                "https://config12.example",
                "https://config13.example",
                "https://config14.example",
                "https://config15.example",
                "https://config16.example",
                "https://config17.example",
                "https://config18.example",
                "https://config19.example",
                "https://config20.example",
                "https://config21.example",
                "https://config22.example",
                "https://config23.example",
                "https://config24.example",
                "https://config25.example",
                "https://config26.example",
                "https://config27.example",
                "https://config28.example",
                "https://config29.example",
                "https://config30.example"
            };
            OnlineConfig.CacheValues = new Dictionary<string, string>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Get(string key, string defaultValue = "")
        {
            string value = "";
            if (OnlineConfig.CacheValues.TryGetValue(key, out value))
            {
                return value;
            }

            // 先从本地读取
            value = OptionHelper.ReadString("SYSTEM", key, "");
            if (!string.IsNullOrEmpty(value))
            {
                value = EncryptUtils.DecompressFromUtf16(value);
            }
            else
            {
                value = defaultValue;
            }

            // The default is cached too, so later calls for this key return it even if they pass a
            // different default, until Request replaces the entry.
            OnlineConfig.CacheValues.Add(key, value);
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime GetDeadline()
        {
            string deadline = OnlineConfig.Get("Deadline", "");
            if (string.IsNullOrEmpty(deadline))
            {
                // A fixed far-future date stands in when no deadline is configured.
                deadline = "2099-12-31";
            }
            // DateTime.Parse uses the current culture and throws FormatException when the stored
            // value cannot be parsed.
            return DateTime.Parse(deadline);
        }
    }
}
