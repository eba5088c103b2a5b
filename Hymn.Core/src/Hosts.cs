/*
 * Keeps the list of download hosts and picks which one to use. The static constructor loads the
 * saved host list, which is stored encrypted through OptionHelper, into Default, and Parse
 * replaces Default and saves the new JSON encrypted. DownloadHost and PDownloadHost rank eligible
 * hosts by AVGSpeed and then ResponseTime. SetSpeed and SetError change Speed and ErrorCount on
 * every host whose Url is a prefix of a given URL.
 */
using System;
using System.Collections.Generic;
using Hymn.Models;
using Hymn.Utils;
using Newtonsoft.Json;

namespace Hymn
{
	public class Hosts
	{
		private string _defaultHost;

		public static Hosts Default { get; private set; }

        static Hosts()
        {
            // Returns an empty string when nothing is saved, which gives a new Hosts with an empty
            // DownloadHosts list.
            string text = OptionHelper.ReadString(RC.Get(1312), RC.Get(1948), "");
            if (string.IsNullOrEmpty(text))
            {
                Default = new Hosts();
            }
            else
            {
                Default = JsonConvert.DeserializeObject<Hosts>(EncryptUtils.GetInstance().Decrypt(text));
            }
        }

        public static void Parse(string json)
		{
            Default = JsonConvert.DeserializeObject<Hosts>(json);
            // The JSON is deserialized before it is saved, so malformed input throws before
            // Default or the stored value changes.
            OptionHelper.WriteString(RC.Get(1312), RC.Get(1948), EncryptUtils.GetInstance().Encrypt(json));
        }

		public int DefaultGroup { get; set; }
		public string GroupNames { get; set; }
		public string UploadHost { get; set; }
		public List<DownloadHost> DownloadHosts { get; set; } = new List<DownloadHost>();

		public string DownloadHost
        {
			get
			{
				DownloadHost downloadHost = null;
				// A nonzero Settings.HostGroup overrides DefaultGroup. A group of 0 skips the
				// group search.
				int group = Settings.HostGroup == 0 ? DefaultGroup : Settings.HostGroup;
				if (group != 0)
				{
					foreach (DownloadHost candidate in DownloadHosts)
					{
						// A host is eligible if its Type is 1 or 3 and its ResponseTime is at most
						// 9999. The first match is taken, and a later match replaces it only if it
						// is faster or ties on speed with a lower ResponseTime. For example, A
						// (speed 5, 100) followed by B (speed 5, 50) ends with B.
						if (downloadHost == null && candidate.Group == group && (candidate.Type == 1 || candidate.Type == 3) && candidate.ResponseTime <= 0x270F)
						{
							downloadHost = candidate;
						}
						else if (candidate.Group == group && (candidate.Type == 1 || candidate.Type == 3) && candidate.ResponseTime <= 0x270F)
						{
							if (downloadHost == null || candidate.AVGSpeed > downloadHost.AVGSpeed)
							{
								downloadHost = candidate;
							}
							else if (candidate.AVGSpeed == downloadHost.AVGSpeed && candidate.ResponseTime < downloadHost.ResponseTime)
							{
								downloadHost = candidate;
							}
						}
					}
				}

				// Runs the same ranking over all groups when the chosen group has no eligible
				// host.
				if (downloadHost == null)
                {
					foreach (DownloadHost candidate in DownloadHosts)
                    {
						if (downloadHost == null && (candidate.Type == 1 || candidate.Type == 3) && candidate.ResponseTime <= 0x270F)
						{
							downloadHost = candidate;
						}
						else if ((candidate.Type == 1 || candidate.Type == 3) && candidate.ResponseTime <= 0x270F)
                        {
							if (candidate.AVGSpeed > downloadHost.AVGSpeed)
							{
								downloadHost = candidate;
							}
							else if (downloadHost.AVGSpeed == candidate.AVGSpeed && downloadHost.ResponseTime > candidate.ResponseTime)
							{
								downloadHost = candidate;
							}
						}
					}
				}

				// When no host is eligible at all, the result is DefaultHost.
				string result = DefaultHost;
				if (downloadHost != null)
                {
					result = downloadHost.Url;
				}
				return result;
			}
		}

		public string DefaultHost
		{
			get
			{
				// The value is cached after the first non-empty read, and an empty result is
				// fetched again on the next read.
				if (string.IsNullOrEmpty(_defaultHost))
                {
					_defaultHost = OnlineConfig.Get(RC.Get(1962), RC.Get(2004));
				}
				return _defaultHost;
			}
		}

		public DownloadHost PDownloadHost
		{
			get
			{
				DownloadHost result = null;
				foreach (DownloadHost downloadHost in DownloadHosts)
                {
					// Accepts Type 2 or 3 with the same limit and ranking. Returns null when none
					// match and has no fallback.
					if ((downloadHost.Type == 2 || downloadHost.Type == 3) && downloadHost.ResponseTime <= 0x270F && (result == null || (result.AVGSpeed < downloadHost.AVGSpeed || (result.AVGSpeed == downloadHost.AVGSpeed && result.ResponseTime > downloadHost.ResponseTime))))
                    {
						result = downloadHost;
                    }
                }
				return result;
			}
		}

        public void SetSpeed(string url, double speed)
        {
            using (List<DownloadHost>.Enumerator enumerator = DownloadHosts.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var downloadHost = enumerator.Current;
                    // Because this is a prefix match, every matching host is updated, not just the
                    // first.
                    if (!url.StartsWith(downloadHost.Url))
                    {
                        continue;
                    }
                    downloadHost.Speed = speed;
                    LogUtils.Debug(string.Format(RC.Get(2064), url, speed));
                }
            }
        }

        public void SetError(string url)
        {
            foreach (var downloadHost in DownloadHosts)
            {
                if (!url.StartsWith(downloadHost.Url))
                {
                    continue;
                }

                downloadHost.ErrorCount++;
                // From the third error on, Speed is set to 0. ErrorCount is never reset here.
                if (downloadHost.ErrorCount >= 3)
                {
                    downloadHost.Speed = 0.0;
                }
            }
        }
    }
}
