/*
 * Downloads a URL asynchronously and saves the bytes to a file under the given folder, reporting
 * through callbacks. Start attaches the progress and completion handlers to a web client before
 * starting the transfer, so it returns at once and results arrive later in the completion handler.
 * Failures and the speeds of large downloads are reported to Hosts.Default, keyed by the URL.
 */
using Hymn.Utils;
using RestSharp;
using System;
using System.IO;
using System.Net;
using System.Net.Http;

namespace Hymn
{
    public class Downloader
    {
        public static void Start(string url, string path, string fileName, Action onFinished, Action<WebClient, int> onDownloading = null, Action<Exception> onError = null)
        {
            try
            {
                DateTime begin = DateTime.Now;

                WebClient webclient = Hymn.ViewModels.BaseViewModel.GetWebClient();

                webclient.DownloadProgressChanged += (s, e) =>
                {
                    onDownloading?.Invoke(webclient, e.ProgressPercentage);
                };

                // On an error or empty data, onFinished is not called and any existing file is
                // kept.
                webclient.DownloadDataCompleted += (s, e) =>
                {
                    if (e.Error != null)
                    {
                        Hosts.Default.SetError(url);
                        onError?.Invoke(e.Error);

                        LogUtils.Error("下载数据失败", e.Error);

                        return;
                    }

                    string filePath = Path.Combine(path, fileName);

                    if (e.Result.Length == 0)
                    {
                        onError?.Invoke(new Exception("数据为空"));

                        return;
                    }

                    // The old file is deleted only after the empty check, so an empty response keeps it.
                    if (File.Exists(filePath))
                        File.Delete(filePath);

                    string message = FileUtils.Save(e.Result, filePath);

                    // FileUtils.Save returns a non-empty message on failure.
                    if (!string.IsNullOrEmpty(message))
                        onError?.Invoke(new Exception("继续失败，原因：" + message));
                    else
                        onFinished?.Invoke();

                    // Speed is recorded in KB per second only for downloads over 100 KB; for
                    // example, 204800 bytes over 2 seconds gives 100.
                    if (e.Result.Length > 1024 * 100)
                    {
                        double speed = e.Result.Length / 1024.0 / (DateTime.Now - begin).TotalSeconds;

                        Hosts.Default.SetSpeed(url, speed);
                    }
                };

                webclient.DownloadDataAsync(new Uri(url));

                LogUtils.Debug(string.Format("开始下载:{0}", url));
            }
            catch (Exception ex)
            {
                // Only errors raised during setup reach here; errors during the transfer come
                // through e.Error.
                LogUtils.Error("下载远程歌词配置失败", ex);
                onError?.Invoke(ex);
            }
        }
    }
}
