/*
 * Downloads an XML update manifest, works out which listed files inside the application directory
 * are missing or differ by MD5, and then fetches them one at a time, checking each against its
 * manifest MD5 before writing it. The constructor's completion handler fills list and totalSize
 * and then calls Update, which kills running copies of the target program and starts the download
 * chain. Each Download completion starts the next item, while offset carries the finished bytes so
 * one progress bar spans all files. Existing files are moved under a backup folder before being
 * replaced, and Recover moves them back when a step fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Xml.Linq;

namespace AutoUpdate
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Taken from the manifest's ExeName element; Update uses it to find running copies and
        /// btnStart_Click to launch the program, so it stays empty until the manifest has arrived.
        /// </summary>
        string exeName = "";
        /// <summary>
        /// Files to fetch, in manifest order; Download walks it by index and Recover scans all of
        /// it.
        /// </summary>
        List<UpdateItem> list = new List<UpdateItem>();
        /// <summary>
        /// Sum of the manifest FileSize values of the queued files only, used as the progress bar
        /// maximum.
        /// </summary>
        long totalSize;
        /// <summary>
        /// Bytes of files already written; progress shows offset plus the current file's received
        /// bytes, e.g. after a 300-byte file, 50 bytes into the next shows 350.
        /// </summary>
        long offset;
        public MainWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// WebClient raises its completion events on the context that started the request, here the
        /// UI thread, so the handlers below can set controls directly.
        /// </summary>
        public MainWindow(string appName, string url) : this()
        {
            Title = $"{appName} - 自动更新";
            btnStart.Content = $"启动 {appName}";
            var webClient = GetWebClient();
            webClient.DownloadStringCompleted += (sender, args) =>
            {
                // Any manifest download failure ends the whole application after the message box.
                if (args.Error != null)
                {
                    MessageBox.Show("网络错误");
                    Application.Current.Shutdown();
                    return;
                }
                var doc = XDocument.Parse(args.Result);
                // A random query value gives each navigation a different address, so the page
                // shown is not a cached copy.
                var updateUrl = doc.Root.Element("UpdateUrl").Value + $"?x={new Random().Next()}";
                webBrowser.Navigate(new Uri(updateUrl, UriKind.Absolute));
                exeName = doc.Root.Element("ExeName").Value;
                var downUrl = doc.Root.Element("DownloadUrl").Value;
                var baseDir = GetBaseDirectory();
                foreach (var ele in doc.Root.Element("Files").Elements())
                {
                    var item = new UpdateItem();
                    item.Path = ele.Attribute("Path").Value;
                    // Manifest paths are joined to the application directory and normalized, so a
                    // path such as ..\x.dll resolves outside it and the prefix check below drops
                    // it.
                    item.DestPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, item.Path));
                    if (!item.DestPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    var needDown = true;
                    // An existing file is skipped only when its MD5 matches the manifest value;
                    // both sides are lower-cased because ToHexString gives upper case.
                    if (File.Exists(item.DestPath))
                    {
                        var fs = new FileStream(item.DestPath, FileMode.Open, FileAccess.Read);
                        var md5Code = new MD5CryptoServiceProvider().ComputeHash(fs).ToHexString();
                        fs.Close();
                        needDown = !md5Code.ToLower().Equals(ele.Attribute("MD5").Value.ToLower());
                    }
                    if (needDown)
                    {
                        // Backslashes become slashes for the URL, e.g. Path lib\a.dll gives the
                        // DownloadUrl value followed by /lib/a.dll.
                        item.Url = $"{downUrl}/{ele.Attribute("Path").Value.Replace("\\","/")}";
                        item.Md5 = ele.Attribute("MD5").Value;
                        totalSize += long.Parse(ele.Attribute("FileSize").Value);
                        list.Add(item);
                    }
                }
                // Update is called only after the list and the total have been built.
                progressBar.Maximum = totalSize;
                Update();
            };
            webClient.DownloadStringAsync(new Uri(url, UriKind.Absolute));
        }
        private static string GetBaseDirectory()
        {
            // A trailing separator is added so the prefix test cannot match a sibling folder, e.g.
            // base C:\App\ rejects C:\AppData\x; Download also uses its length to cut off the
            // relative part.
            var baseDir = System.IO.Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            if (!baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += System.IO.Path.DirectorySeparatorChar;
            }
            return baseDir;
        }
        public static WebClient GetWebClient()
        {
            // UTF-8 decodes the manifest text; the no-store cache policy and the no-cache header
            // ask for fresh copies of the manifest and of every file.
            return new WebClient() {
                Encoding = Encoding.UTF8,
                CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore),
                Headers = { { "Cache-Control", "no-cache" } }
            };
        }
        void Update()
        {
            try
            {
                // Running copies are matched first by process name and then by full executable
                // path, both lower-cased, so a program of the same name in another folder is left
                // running.
                var appPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName).ToLower();
                var processName = exeName.ToLower().Replace(".exe", "");
                foreach (var process in Process.GetProcesses())
                {
                    if (process.ProcessName.Equals(processName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        string fileName;
                        try
                        {
                            fileName = process.MainModule.FileName;
                        }
                        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException)
                        {
                            // 读不到模块的同名进程（位数不同、权限不足或已退出）跳过，不中止更新
                            continue;
                        }
                        if (appPath.Equals(fileName.ToLower()))
                        {
                            // The target is stopped so its files can be replaced; this happens
                            // even when nothing needs downloading.
                            process.Kill();
                            process.Close();
                        }
                    }
                }
                // With nothing queued, the start button appears at once and no backup or progress
                // update happens.
                if (list.Count == 0)
                {
                    btnStart.Visibility = Visibility.Visible;
                    return;
                }
                // Only the first download starts here; each later one starts from the previous
                // completion handler, so the files are fetched strictly one after another.
                Download(list.First(), (ex)=> {
                    Recover();
                    return;
                });
                
            }
            catch (Exception ex)
            {
                // This catch only sees failures raised before the first request is sent; download
                // errors arrive later through onError.
                Recover();
            }
        }
        void Download(UpdateItem item, Action<Exception> onError)
        {
            tbInfo.Text = $"正在更新 {item.Path}";
            var wc = GetWebClient();
            wc.DownloadProgressChanged += (sender, args) => {
                // Adds the bytes of earlier files so the bar keeps rising across files instead of
                // restarting.
                progressBar.Value = offset + args.BytesReceived;
            };
            wc.DownloadDataCompleted += (sender, args) => {
                if (args.Error != null)
                {
                    onError(args.Error);
                    return;
                }
                try
                {
                    // 内容与清单的 MD5 不符则按下载失败处理，不写入文件
                    if (!new MD5CryptoServiceProvider().ComputeHash(args.Result).ToHexString().ToLower().Equals(item.Md5.ToLower()))
                    {
                        throw new InvalidDataException($"{item.Path} MD5 不符");
                    }
                    var fileInfo = new FileInfo(item.DestPath);
                    if(fileInfo.Exists)
                    {
                        // The existing file is moved, not copied, under backup with the same
                        // relative path, e.g. base C:\App\ and C:\App\lib\a.dll give
                        // C:\App\backup\lib\a.dll; setting BackupPath is what Recover checks
                        // later.
                        var backupDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backup");
                        if (!Directory.Exists(backupDir))
                        {
                            Directory.CreateDirectory(backupDir);
                        }
                        item.BackupPath = System.IO.Path.Combine(backupDir, item.DestPath.Substring(GetBaseDirectory().Length));
                        var backupFile = new FileInfo(item.BackupPath);
                        // A leftover backup from an earlier run is deleted first so that MoveTo
                        // does not fail on an existing target.
                        if(backupFile.Exists)
                        {
                            backupFile.Delete();
                        }
                        else if(!backupFile.Directory.Exists)
                        {
                            backupFile.Directory.Create();
                        }                        
                        fileInfo.MoveTo(item.BackupPath);
                    }
                    else if(!fileInfo.Directory.Exists)
                    {
                        fileInfo.Directory.Create();
                    }
                    File.WriteAllBytes(item.DestPath, args.Result);
                    // Only counted after the write succeeds, so a failed file adds nothing.
                    offset += args.Result.Length;
                    // The position in list decides whether this was the last file or which one
                    // comes next.
                    var index = list.IndexOf(item);
                    if (index == list.Count - 1)
                    {
                        tbInfo.Text = $"更新完毕！";
                        btnStart.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Every later step also rolls back through Recover, just as the first call
                        // does.
                        Download(list[index+1], (ex) => {
                            Recover();
                            return;
                        });
                    }
                }
                catch(Exception ex)
                {
                    onError(ex);
                }
            };
            wc.DownloadDataAsync(new Uri(item.Url));
        }
        void Recover()
        {
            // Only items whose old file was moved aside are restored; new files that had no
            // earlier copy stay in place, and items never reached have no BackupPath.
            foreach (var item in list)
            {
                if(!string.IsNullOrEmpty(item.BackupPath))
                {
                    if(File.Exists(item.DestPath))
                    {
                        File.Delete(item.DestPath);
                    }
                    File.Move(item.BackupPath, item.DestPath);
                }
            }
            btnStart.Visibility = Visibility.Visible;
            tbInfo.Text = "更新失败";
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // Reached after success, after failure, or when nothing needed updating; starts the
            // program from the application directory and then closes the updater.
            Process.Start(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName));
            Application.Current.Shutdown();
        }
    }

    public static class BytesExtension
    {
        /// <summary>
        /// Two upper-case hex digits per byte, e.g. {0x0A, 0xFF} gives 0AFF; an empty array gives
        /// an empty string.
        /// </summary>
        public static string ToHexString(this byte[] bytes)
        {
            var str = "";
            for (var i =0;i<bytes.Length;i++)
            {
                str += bytes[i].ToString("X2");
            }
            return str;
        }
    }
}
