using Hymn.Models;
using Hymn.Models.TransferModel;
using Hymn.ViewModels;
using Hymn.Views;
using Hymn.WPF.Helpers;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using RestSharp;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Directory = Hymn.Models.TransferModel.Directory;

namespace Hymn.WPF.Views
{
    /// <summary>
    /// Interaction logic for TransferView.xaml
    /// </summary>
    public partial class TransferView
    {
        public Action OnClose = null;
        private TransferViewModel ViewModel = null;
        private HttpServer httpServer = null;
        private bool uploadFile = false;
        private bool setCancel = false;

        public TransferView()
        {
            InitializeComponent();
            ViewModel = new TransferViewModel();
            DataContext = ViewModel;
        }

        /// <summary>
        /// 下载或上传数据
        /// </summary>
        private async void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            if (listView.SelectedItems.Count == 0)
            {
                var pendingItems = ViewModel.Items.Where(it => !it.Downloaded);
                if (pendingItems.Count() == 0)
                {
                    await DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("info"), this.LanguageFind("no_wait_transfer"));
                    return;
                }
                foreach (TransferViewModel.Item item in pendingItems)
                {
                    ViewModel.SelectedItem = item;
                    listView.SelectedItem = item;
                    if ((ViewModel.SelectedItem as TransferViewModel.Item).IsDownload)
                    {
                        await Downloader();
                    }
                    else
                    {
                        await Upload();
                    }
                }
            }
            else if ((ViewModel.SelectedItem as TransferViewModel.Item).IsDownload)
            {
                await Downloader();
            }
            else
            {
                await Upload();
            }
        }

        /// <summary>
        /// 文件下载
        /// </summary>
        private async Task Downloader()
        {
            if (listView.SelectedItems.Count == 0 || !(ViewModel.SelectedItem as TransferViewModel.Item).IsDownload || (ViewModel.SelectedItem as TransferViewModel.Item).Downloaded)
            {
                return;
            }


            gProgress.Visibility = Visibility.Visible;
            gProgress.Opacity = 1;
            await this.HideAsync();
            Stopwatch stopwatch = new Stopwatch();

            RestClient client = null;
            if (ViewModel.RemoteRoot.LocalPath != "")
            {
                client = new RestClient(string.Format("http://{0}:{1}/{2}", ViewModel.ServerHost, ViewModel.ServerPort, ViewModel.RemoteRoot.HttpName));
            }
            else
            {
                client = new RestClient(string.Format("http://{0}:{1}", ViewModel.ServerHost, ViewModel.ServerPort));
            }
            var request = new RestRequest(string.Format("{0}/{1}", (ViewModel.SelectedItem as TransferViewModel.Item).IsDirectory ? "dir" : "file", System.Uri.EscapeDataString((ViewModel.SelectedItem as TransferViewModel.Item).RHttpPath.Replace("\\", "/"))), Method.GET);
            if ((ViewModel.SelectedItem as TransferViewModel.Item).IsDirectory)
            {
                try
                {
                    var dir = Directory.FromJToken(Tools.Get(client, request));
                    dir.Create((ViewModel.SelectedItem as TransferViewModel.Item).LocalPath);
                }
                catch
                {
                    await DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), this.LanguageFind("network_error"), MessageDialogStyle.Affirmative);
                }
            }
            else
            {
                string path = System.IO.Path.Combine(ViewModel.ClientRoot, (ViewModel.SelectedItem as TransferViewModel.Item).LocalDirectory, (ViewModel.SelectedItem as TransferViewModel.Item).Name);
                try
                {
                    var writer = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                        if (writer.Length > 0)
                        {
                            if (await DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), string.Format(this.LanguageFind("file_exist"), (ViewModel.SelectedItem as TransferViewModel.Item).LocalPath), MessageDialogStyle.AffirmativeAndNegative) != MessageDialogResult.Affirmative)
                            {
                                writer.Close();
                                await this.ShowAsync(global::Hymn.WPF.MainWindow.Instance);
                                gProgress.Visibility = Visibility.Hidden;
                                gProgress.Opacity = 0;
                                return;
                            }
                            HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Post, string.Format("http://{0}:{1}/file/{2}", ViewModel.ServerHost, ViewModel.ServerPort, System.Uri.EscapeDataString((ViewModel.SelectedItem as TransferViewModel.Item).RHttpPath.Replace("\\", "/"))));
                            httpRequest.Headers.Add("skip", writer.Length.ToString());
                            httpRequest.Headers.Add("as-slice", "1");
                            writer.Seek(0, SeekOrigin.End);
                            stopwatch.Start();
                            using (var resp = await new HttpClient().SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead))
                            using (var stream = await resp.Content.ReadAsStreamAsync())
                            {
                                var buffer = new byte[65535];
                                long total = long.Parse(resp.Headers.GetValues("compress-size").ToArray()[0]);
                                long readBytes = writer.Length;
                                int len = 0;
                                bool directlyShow = Settings.Default.Transfer_DirectlyShow;
                                while ((len = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                                {
                                    readBytes += len;
                                    if (uploadFile)
                                    {
                                        (ViewModel.SelectedItem as TransferViewModel.Item).Downloaded = false;
                                        (ViewModel.SelectedItem as TransferViewModel.Item).IsDownload = true;
                                        ViewModel.SelectedItem = (ViewModel.Items.Where(it => it == ViewModel.SelectedItem)).First();
                                        uploadFile = false;
                                        break;
                                    }
                                    tbInfo.Text = string.Format(this.LanguageFind("transfer_prog"), (ViewModel.SelectedItem as TransferViewModel.Item).Name, Tools.BytesToAuto(readBytes), Tools.BytesToAuto(total), Tools.BytesToAuto((long) (readBytes / stopwatch.Elapsed.TotalSeconds)) + "/s");
                                    tbPercent.Text = Math.Round(readBytes / (double) total * 100, 2) + "%";
                                    writer.Write(buffer, 0, len);
                                    directlyShow = Settings.Default.Transfer_DirectlyShow;
                                }
                                stopwatch.Stop();
                                if (readBytes == total)
                                {
                                    writer.Close();
                                    if (!directlyShow)
                                    {
                                        (ViewModel.SelectedItem as TransferViewModel.Item).Downloaded = true;
                                        (ViewModel.SelectedItem as TransferViewModel.Item).CouldDel = true;
                                    }
                                    string dirPrefix = (ViewModel.SelectedItem as TransferViewModel.Item).LocalDirectory == "" ? "" : (ViewModel.SelectedItem as TransferViewModel.Item).LocalDirectory + "\\";
                                    string parent = dirPrefix == "" ? "" : dirPrefix.Substring(0, dirPrefix.Length - 1);
                                    ViewModel.SelectedItem = (ViewModel.Items.Where((it) =>
                                    {
                                        return it.LocalDirectory + '\\' + it.Name == parent + System.IO.Path.DirectorySeparatorChar + (ViewModel.SelectedItem as TransferViewModel.Item).Name;
                                    })).First();
                                    ViewModel.ClientTree = new Directory(new DirectoryInfo(ViewModel.ClientRoot), true);
                                    if (parent == "") directlyShow = false;
                                    if (Settings.Default.Transfer_DirectlyShow && directlyShow)
                                    {
                                        try
                                        {
                                            byte[] sentHash = Convert.FromBase64String(resp.Headers.GetValues("Full-File-MD5").First());
                                            MD5 md5 = MD5.Create();
                                            FileStream fileStream = new FileStream(path, FileMode.Open);
                                            byte[] savedHash = md5.ComputeHash(fileStream);
                                            fileStream.Close();
                                            if (Convert.ToBase64String(savedHash) == Convert.ToBase64String(sentHash))
                                            {
                                                try
                                                {
                                                    System.Diagnostics.Process.Start("EXPLORER.EXE", "/select, \"" + ((ViewModel.SelectedItem as TransferViewModel.Item).IsDownload ? System.IO.Path.Combine(ViewModel.ClientRoot, (ViewModel.SelectedItem as TransferViewModel.Item).LocalPath, (ViewModel.SelectedItem as TransferViewModel.Item).Name) : ((ViewModel.SelectedItem as TransferViewModel.Item).RHttpPath)) + '"');
                                                    AppData.BreadHistory(Tools.ConvertPath((ViewModel.SelectedItem as TransferViewModel.Item).IsDownload ? System.IO.Path.Combine(ViewModel.ClientRoot, (ViewModel.SelectedItem as TransferViewModel.Item).LocalPath, (ViewModel.SelectedItem as TransferViewModel.Item).Name) : ((ViewModel.SelectedItem as TransferViewModel.Item).RHttpPath)), "default");
                                                }
                                                catch { }
                                            }
                                            else
                                            {
                                                throw new Exception();
                                            }
                                        }
                                        catch
                                        {
                                            await DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), string.Format(this.LanguageFind("transfer_file_failed"), (ViewModel.SelectedItem as TransferViewModel.Item).Name), MessageDialogStyle.AffirmativeAndNegative);
                                        }
                                    }
                                }
                                else
                                {
                                    writer.Close();
                                    System.IO.File.Delete(path);
                                }
                            }
                        }
                        else
                        {
                            writer.Close();
                            System.IO.File.Delete(path);
                            HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Post, string.Format("http://{0}:{1}/file/{2}", ViewModel.ServerHost, ViewModel.ServerPort, System.Uri.EscapeDataString((ViewModel.SelectedItem as TransferViewModel.Item).RHttpPath.Replace("\\", "/"))));
                            stopwatch.Start();
                            using (var resp = await new HttpClient().SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead))
                            using (var stream = await resp.Content.ReadAsStreamAsync())
                            using (var gstream = new GZipStream(new MemoryStream(Tools.AESDecrypt(await Task.Run(() => StreamHelper.ReadFully(stream)), Tools.GetAESKey(Settings.Default.Safety_TransferKey, 16), new sbyte[16]).ToArray()), CompressionMode.Decompress, true))
                            using (FileStream fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
                            {
                                var buffer = new byte[65535];
                                long total = long.Parse(resp.Headers.GetValues("compress-size").ToArray()[0]);
                                long readBytes = 0;
                                int len = 0;
                                bool directlyShow = Settings.Default.Transfer_DirectlyShow;
                                while ((len = await gstream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                                {
                                    readBytes += len;
                                    if (uploadFile)
                                    {
                                        (ViewModel.SelectedItem as TransferViewModel.Item).Downloaded = false;
                                        (ViewModel.SelectedItem as TransferViewModel.Item).IsDownload = true;
                                        ViewModel.SelectedItem = (ViewModel.Items.Where(it => it == ViewModel.SelectedItem)).First();
                                        uploadFile = false;
                                        break;
                                    }
                                    tbInfo.Text = string.Format(this.LanguageFind("transfer_prog"), (ViewModel.SelectedItem as TransferViewModel.Item).Name, Tools.BytesToAuto(readBytes), Tools.BytesToAuto(total), Tools.BytesToAuto((long)(readBytes / stopwatch.Elapsed.TotalSeconds)) + "/s");
                                    tbPercent.Text = Math.Round(readBytes / (double)total * 100, 2) + "%";
                                    fileStream.Write(buffer, 0, len);
                                    directlyShow = Settings.Default.Transfer_DirectlyShow;
                                }
                                stopwatch.Stop();
                                fileStream.Close();
                                if (readBytes == total)
                                {
                                    if (!directlyShow)
                                    {
                                        (ViewModel.SelectedItem as TransferViewModel.Item).Downloaded = true;
                                        (ViewModel.SelectedItem as TransferViewModel.Item).CouldDel = true;
                                    }
                                    string dirPrefix = (ViewModel.SelectedItem as TransferViewModel.Item).LocalDirectory == "" ? "" : (ViewModel.SelectedItem as TransferViewModel.Item).LocalDirectory + "\\";
                                    string parent = dirPrefix == "" ? "" : dirPrefix.Substring(0, dirPrefix.Length - 1);
                                    ViewModel.SelectedItem = (ViewModel.Items.Where((it) =>
                                    {
                                        return it.LocalDirectory + '\\' + it.Name == parent + System.IO.Path.DirectorySeparatorChar + (ViewModel.SelectedItem as TransferViewModel.Item).Name;
                                    })).First();
                                    ViewModel.ClientTree = new Directory(new DirectoryInfo(ViewModel.ClientRoot), true);
                                    if (parent == "") directlyShow = false;
                                    if (Settings.Default.Transfer_DirectlyShow && directlyShow)
                                    {
                                        try
                                        {
                                            byte[] sentHash = Convert.FromBase64String(resp.Headers.GetValues("Full-File-MD5").First());
                                            MD5 md5 = MD5.Create();
                                            FileStream savedFile = new FileStream(path, FileMode.Open);
                                            byte[] savedHash = md5.ComputeHash(savedFile);
                                            savedFile.Close();
                                            if (Convert.ToBase64String(savedHash) == Convert.ToBase64String(sentHash))
                                            {
                                                try
                                                {
                                                    System.Diagnostics.Process.Start("EXPLORER.EXE", "/select, \"" + ((ViewModel.SelectedItem as TransferViewModel.Item).IsDownload ? System.IO.Path.Combine(ViewModel.ClientRoot, (ViewModel.SelectedItem as TransferViewModel.Item).LocalPath, (ViewModel.SelectedItem as TransferViewModel.Item).Name) : ((ViewModel.SelectedItem as TransferViewModel.Item).RHttpPath)) + '"');
                                                    AppData.BreadHistory(Tools.ConvertPath((ViewModel.SelectedItem as TransferViewModel.Item).IsDownload ? System.IO.Path.Combine(ViewModel.ClientRoot, (ViewModel.SelectedItem as TransferViewModel.Item).LocalPath, (ViewModel.SelectedItem as TransferViewModel.Item).Name) : ((ViewModel.SelectedItem as TransferViewModel.Item).RHttpPath)), "default");
                                                }
                                                catch { }
                                            }
                                            else
                                            {
                                                throw new Exception();
                                            }
                                        }
                                        catch
                                        {
                                            await DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), string.Format(this.LanguageFind("transfer_file_failed"), (ViewModel.SelectedItem as TransferViewModel.Item).Name), MessageDialogStyle.AffirmativeAndNegative);
                                        }
                                    }
                                }
                                else
                                {
                                    System.IO.File.Delete(path);
                                }
                            }
                        }
                }
                catch
                {

                }
            }
            await this.ShowAsync(global::Hymn.WPF.MainWindow.Instance);
            gProgress.Visibility = Visibility.Hidden;
            gProgress.Opacity = 0;
            await ViewModel.SetButtons(spButtons, Width, ViewModel.LoadData);
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        private async Task Upload()
        {
            if (listView.SelectedItems.Count == 0 || (ViewModel.SelectedItem as TransferViewModel.Item).IsDownload || (ViewModel.SelectedItem as TransferViewModel.Item).Downloaded)
            {
                return;
            }

            gProgress.Visibility = Visibility.Visible;
            gProgress.Opacity = 1;
            await this.HideAsync();
            Stopwatch stopwatch = new Stopwatch();

            RestClient client = null;
            if (ViewModel.RemoteRoot.LocalPath != "")
            {
                client = new RestClient(string.Format("http://{0}:{1}/{2}", ViewModel.ServerHost, ViewModel.ServerPort, ViewModel.RemoteRoot.HttpName));
            }
            else
            {
                client = new RestClient(string.Format("http://{0}:{1}", ViewModel.ServerHost, ViewModel.ServerPort));
            }
            var request = new RestRequest(string.Format("/{0}/{1}", (ViewModel.SelectedItem as TransferViewModel.Item).IsDirectory ? "dir" : "file", System.Uri.EscapeDataString((ViewModel.SelectedItem as TransferViewModel.Item).RHttpPath.Replace("\\", "/"))), Method.GET);
            if ((ViewModel.SelectedItem as TransferViewModel.Item).IsDirectory)
            {
                // A folder sends the files under it, each as its own upload; the other PC makes their
                // folders as it stores them.
                var folder = ViewModel.SelectedItem as TransferViewModel.Item;
                foreach (var file in ViewModel.Items.Where(it => !it.IsDirectory && !it.Downloaded && it.LocalPath.StartsWith(folder.LocalPath + "/")).ToList())
                {
                    ViewModel.SelectedItem = file;
                    listView.SelectedItem = file;
                    await Upload();
                }
                await this.ShowAsync(global::Hymn.WPF.MainWindow.Instance);
                gProgress.Visibility = Visibility.Hidden;
                gProgress.Opacity = 0;
            }
            else
            {
                string path = System.IO.Path.Combine(ViewModel.ClientRoot, (ViewModel.SelectedItem as TransferViewModel.Item).LocalPath);
                FileStream fileStream = null;
                try
                {
                fileStream = new FileStream(path, FileMode.Open);
                var start = long.Parse(Tools.Get(client, request).ToString());
                HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Put, string.Format("http://{0}:{1}/file/{2}", ViewModel.ServerHost, ViewModel.ServerPort, System.Uri.EscapeDataString((ViewModel.SelectedItem as TransferViewModel.Item).RHttpPath.Replace("\\", "/"))));
                httpRequest.Headers.Add("skip", start.ToString());
                fileStream.Seek(start, SeekOrigin.Begin);
                stopwatch.Start();
                using (var outStream = new MemoryStream())
                {
                    using (GZipStream gzip = new GZipStream(outStream, CompressionMode.Compress))
                    using (MD5 md5 = MD5.Create())
                    {
                        await fileStream.CopyToAsync(gzip);
                        gzip.Close();
                        setCancel = true;
                        var buffer = outStream.ToArray();
                        httpRequest.Content = new ByteArrayContent(Tools.AESEncrypt(buffer, Tools.GetAESKey(Settings.Default.Safety_TransferKey, 16), new sbyte[16]));
                        httpRequest.Headers.ConnectionClose = false;
                        httpRequest.Headers.Add("size", buffer.LongLength.ToString());
                        httpRequest.Headers.Add("full-size", fileStream.Length.ToString());
                        fileStream.Seek(0, SeekOrigin.Begin);
                        httpRequest.Headers.Add("full-file-md5", Convert.ToBase64String(md5.ComputeHash(fileStream)));
                        stopwatch.Stop();
                        httpRequest.Headers.ExpectContinue = false;
                        using (var response = await new HttpClient().SendAsync(httpRequest))
                        {
                            response.EnsureSuccessStatusCode();
                            long total = fileStream.Length - start;
                            string dirPrefix = (ViewModel.SelectedItem as TransferViewModel.Item).LocalDirectory == "" ? "" : (ViewModel.SelectedItem as TransferViewModel.Item).LocalDirectory + "\\";
                            string parent = dirPrefix == "" ? "" : dirPrefix.Substring(0, dirPrefix.Length - 1);
                            ViewModel.SelectedItem = (ViewModel.Items.Where((it) =>
                            {
                                return it.LocalDirectory + '\\' + it.Name == parent + System.IO.Path.DirectorySeparatorChar + (ViewModel.SelectedItem as TransferViewModel.Item).Name;
                            })).First();
                            if (!Settings.Default.Transfer_DirectlyShow || parent == "")
                            {
                                (ViewModel.SelectedItem as TransferViewModel.Item).Downloaded = true;
                                (ViewModel.SelectedItem as TransferViewModel.Item).CouldDel = true;
                            }
                            ViewModel.RemoteTree = Directory.FromJToken(Tools.Get(client, new RestRequest("dir/", Method.GET)));
                            ViewModel.RemoteRoot = ViewModel.RemoteTree;
                            ViewModel.SelectedItem = (ViewModel.Items.Where((it) =>
                            {
                                return it.LocalDirectory + '\\' + it.Name == parent + System.IO.Path.DirectorySeparatorChar + (ViewModel.SelectedItem as TransferViewModel.Item).Name;
                            })).First();

                            if (Settings.Default.Transfer_DirectlyShow && parent != "")
                            {
                                using (response)
                                {
                                    using (var stream = await response.Content.ReadAsStreamAsync())
                                    {
                                        var buf = new byte[65536];
                                        long readBytes = 0;
                                        int len = 0;
                                        while ((len = await stream.ReadAsync(buf, 0, buf.Length)) > 0)
                                        {
                                            readBytes += len;
                                            tbInfo.Text = string.Format(this.LanguageFind("transfer_prog"), (ViewModel.SelectedItem as TransferViewModel.Item).Name, Tools.BytesToAuto(readBytes), Tools.BytesToAuto(total), Tools.BytesToAuto((long)(readBytes / stopwatch.Elapsed.TotalSeconds)) + "/s");
                                            tbPercent.Text = Math.Round(readBytes / (double)total * 100, 2) + "%";
                                        }
                                        stopwatch.Stop();
                                        if (readBytes == total)
                                        {
                                            RestClient hashClient = null;
                                            if (ViewModel.RemoteRoot.LocalPath != "")
                                            {
                                                hashClient = new RestClient(string.Format("http://{0}:{1}/{2}", ViewModel.ServerHost, ViewModel.ServerPort, ViewModel.RemoteRoot.HttpName));
                                            }
                                            else
                                            {
                                                hashClient = new RestClient(string.Format("http://{0}:{1}", ViewModel.ServerHost, ViewModel.ServerPort));
                                            }
                                            var req = new RestRequest(string.Format("stream/{0}", System.Uri.EscapeDataString((ViewModel.SelectedItem as TransferViewModel.Item).RHttpPath.Replace("\\", "/"))), Method.GET);
                                            var fileMD5 = Tools.Get(hashClient, req).ToString();
                                            fileStream.Close();
                                            MD5 mD = MD5.Create();
                                            fileStream = new FileStream(path, FileMode.Open);
                                            if (Convert.ToBase64String(mD.ComputeHash(fileStream)) == fileMD5)
                                            {
                                                (ViewModel.SelectedItem as TransferViewModel.Item).Downloaded = true;
                                                (ViewModel.SelectedItem as TransferViewModel.Item).CouldDel = true;
                                                ViewModel.RemoteTree = Directory.FromJToken(Tools.Get(client, new RestRequest("dir/", Method.GET)));
                                                ViewModel.RemoteRoot = ViewModel.RemoteTree;
                                                ViewModel.SelectedItem = (ViewModel.Items.Where((it) =>
                                                {
                                                    return it.LocalDirectory + '\\' + it.Name == parent + System.IO.Path.DirectorySeparatorChar + (ViewModel.SelectedItem as TransferViewModel.Item).Name;
                                                })).First();
                                            }
                                            else
                                            {
                                                await DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), string.Format(this.LanguageFind("transfer_file_failed"), (ViewModel.SelectedItem as TransferViewModel.Item).Name), MessageDialogStyle.AffirmativeAndNegative);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                using (response)
                                {
                                    response.Content.ReadAsStringAsync();
                                }
                                fileStream.Close();
                            }
                            ViewModel.SelectedItem = ViewModel.Items.Where(it => it == ViewModel.SelectedItem).First();
                            await this.ShowAsync(global::Hymn.WPF.MainWindow.Instance);
                            gProgress.Visibility = Visibility.Hidden;
                            gProgress.Opacity = 0;
                            await ViewModel.SetButtons(spButtons, Width, ViewModel.LoadData);
                        }
                    }
                }
                }
                catch
                {
                    // The other PC is gone, refused the file or answered what was not asked: a warning,
                    // and the view comes back.
                    fileStream?.Close();
                    await DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), string.Format(this.LanguageFind("transfer_file_failed"), (ViewModel.SelectedItem as TransferViewModel.Item).Name), MessageDialogStyle.Affirmative);
                    await this.ShowAsync(global::Hymn.WPF.MainWindow.Instance);
                    gProgress.Visibility = Visibility.Hidden;
                    gProgress.Opacity = 0;
                }
            }
        }

        /// <summary>
        /// 改变主机
        /// </summary>
        private async void HostChange()
        {
            if (ViewModel.ClientType == ClientType.Server)
            {
                MessageDialogResult result = await DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), this.LanguageFind("transfer_change"), MessageDialogStyle.AffirmativeAndNegative);
                if (result != MessageDialogResult.Affirmative)
                {
                    return;
                }
            }
            bool currentUpload = Settings.Default.Transfer_Upload;
            RestClient client = null;
            if (ViewModel.CurrentTree.LocalPath != "")
            {
                client = new RestClient(string.Format("http://{0}:{1}/{2}", ViewModel.ServerHost, ViewModel.ServerPort, ViewModel.CurrentTree.HttpName));
            }
            else
            {
                client = new RestClient(string.Format("http://{0}:{1}", ViewModel.ServerHost, ViewModel.ServerPort));
            }
            var request = new RestRequest("dir/", Method.GET);
            var rTree = Directory.FromJToken(Tools.Get(client, request));
            Settings.Default.Transfer_Upload = currentUpload;
            var cTree = new Directory(new DirectoryInfo(ViewModel.ClientRoot));
            if (ViewModel.ClientType == ClientType.Client)
            {
                ViewModel.RemoteTree = rTree;
                ViewModel.RemoteRoot = ViewModel.RemoteTree;
                ViewModel.ClientTree = cTree;
            }
            else
            {
                ViewModel.RemoteTree = rTree;
                ViewModel.RemoteRoot = ViewModel.RemoteTree;
                ViewModel.ClientTree = cTree;
            }
            ViewModel.SelectedItem = ViewModel.Items.First();
            listView.SelectedItem = ViewModel.Items.First();
        }

        /// <summary>
        /// 改变客户端类型
        /// </summary>
        private async void CheckedChanged(object sender, EventArgs e)
        {
            if (ViewModel.ClientType == ClientType.Server)
            {
                MessageDialogResult result = await DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), this.LanguageFind("transfer_change"), MessageDialogStyle.AffirmativeAndNegative);
                if (result != MessageDialogResult.Affirmative)
                {
                    return;
                }
            }
            // 上传 lists this PC's files, 下载 the other PC's.
            Settings.Default.Transfer_Upload = sender != rbDownloadMode;
            await ViewModel.LoadData();
            await ViewModel.SetButtons(spButtons, Width, ViewModel.LoadData);
            if (ViewModel.SelectedItem == null && ViewModel.Items.Any())
            {
                ViewModel.SelectedItem = ViewModel.Items.Last();
            }
        }

        /// <summary>
        /// 删除已完成的传输
        /// </summary>
        private async void btnClear_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.SetButtons(spButtons, Width, ViewModel.LoadData);
            await ViewModel.LoadData();
        }

        /// <summary>
        /// 中止传输或删除传输记录
        /// </summary>
        private async void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            await this.HideAsync();
            setCancel = ViewModel.RemoveItem();
            await Task.Delay(500);
            ViewModel.RootPanelVisibility = Visibility.Hidden;
            ViewModel.RootPanelWidth = 0;
            await this.ShowAsync(global::Hymn.WPF.MainWindow.Instance);
        }

        /// <summary>
        /// 清空已完成的文件传输
        /// </summary>
        private async void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            await this.HideAsync();
            await Task.Delay(500);
            ViewModel.Items.Clear();
            await ViewModel.SetButtons(spButtons, Width, ViewModel.LoadData);
            await this.ShowAsync(global::Hymn.WPF.MainWindow.Instance);
        }

        #region Server

        /// <summary>
        /// 开启 httpserver
        /// </summary>
        private void btnStartServer_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.CurrentPort <= 0)
            {
                DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), this.LanguageFind("please_enter_effective_port"), MessageDialogStyle.Affirmative);
                return;
            }
            if (ViewModel.ClientTree.LocalPath != "")
            {
                DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), this.LanguageFind("serve_from_root_only"), MessageDialogStyle.Affirmative);
                return;
            }
            if (httpServer != null)
            {
                try
                {
                    httpServer.Stop();
                }
                catch
                {

                }
            }

            httpServer = new HttpServer(ViewModel.CurrentPort, ViewModel.ClientTree.LocalPath);
            httpServer.bytes();
            httpServer.Start();
            ViewModel.StartStopContent = this.LanguageFind("restart");
            ViewModel.ServerMessage = string.Format(this.LanguageFind("start_at"), ViewModel.CurrentPort, DateTime.Now);
            ViewModel.Save();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType != NetworkInterfaceType.Wireless80211) continue;
                foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ViewModel.IP = ip.Address.ToString();
                        return;
                    }
                }
            }
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ViewModel.IP = ip.Address.ToString();
                            return;
                        }
                    }
                }
            }
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.Name.Contains("Virtual") && ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ViewModel.IP = ip.Address.ToString();
                            return;
                        }
                    }
                }
            }
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ViewModel.IP = ip.Address.ToString();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 允许/禁止文件上传
        /// </summary>
        private void chkAcceptPost_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;
            TransferManager.Shared.AcceptPost = ViewModel.AcceptPost;
        }

        /// <summary>
        /// 当文件已存在时，覆盖或略过
        /// </summary>
        private void rbServerIgnore_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;
            TransferManager.Shared.IgnoreWhenExists = ViewModel.IgnoreWhenExists;
        }

        #endregion
        #region Client
        /// <summary>
        /// 设置下载后是否清除服务器临时文件
        /// </summary>
        private void rbKeepSource_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;
            Settings.Default.CleanServer = false;
            Settings.Default.Save();
        }

        /// <summary>
        /// 设置下载后是否清除服务器临时文件
        /// </summary>
        private void rbCleanSource_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;
            Settings.Default.CleanServer = true;
            Settings.Default.Save();
        }

        /// <summary>
        /// 当文件已存在时，覆盖或略过
        /// </summary>
        private void rbIgnore_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;
            Settings.Default.Transfer_Overwrite = false;
            Settings.Default.Save();
        }

        /// <summary>
        /// 当文件已存在时，覆盖或略过
        /// </summary>
        private void rbOverWrite_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;
            Settings.Default.Transfer_Overwrite = true;
            Settings.Default.Save();
        }

        /// <summary>
        /// 连接
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (txtHost.Text == "") return;
            if (AppData.Settings.SaveTransferHostHistory && (AppData.Settings.TransferHost.Header.Length == 0 || !AppData.Settings.TransferHost.Header.Contains(txtHost.Text)))
            {
                AppData.Settings.TransferHost.Header = AppData.Settings.TransferHost.Header.Append(txtHost.Text).ToArray();
            }

            var current = ViewModel.CurrentTree;
            RestClient client = null;
            if (current.LocalPath != "")
            {
                client = new RestClient(string.Format("http://{0}:{1}/{2}", ViewModel.ServerHost, ViewModel.ServerPort, current.HttpName));
            }
            else
            {
                client = new RestClient(string.Format("http://{0}:{1}", ViewModel.ServerHost, ViewModel.ServerPort));
            }
            var request = new RestRequest("dir/", Method.GET);
            try
            {
                var dir = Directory.FromJToken(Tools.Get(client, request));
            }
            catch
            {
                string sURL;
                sURL = string.Format("http://{0}:{1}", ViewModel.ServerHost, ViewModel.ServerPort);

                WebRequest wrGETURL;
                wrGETURL = WebRequest.Create(sURL);

                HttpWebResponse myWebResponse;
                try
                {
                    myWebResponse = (HttpWebResponse)wrGETURL.GetResponse();
                }
                catch (WebException ex) when (ex.Status == WebExceptionStatus.ProtocolError)
                {
#if !NightlyBuild
                    DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), string.Format(this.LanguageFind("server_version_not_compatilized"), ((HttpWebResponse) (ex.Response)).Headers.Get("AppVersion"), Updater.Shared.AppVersionString), MessageDialogStyle.Affirmative);
#elif NightlyBuild
                    DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), string.Format(this.LanguageFind("server_version_not_compatilized"), ((HttpWebResponse) (ex.Response)).Headers.Get("AppVersion"), Updater.Shared.AppVersionString) + "\n\n" + string.Format(this.LanguageFind("nightly_build_note"), Updater.Shared.NightyBuildString), MessageDialogStyle.Affirmative);
#endif
                    return;
                }
                catch (Exception)
                {
                    DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), this.LanguageFind("network_error"), MessageDialogStyle.Affirmative);
                    return;
                }
                StreamReader sr;
                sr = new StreamReader(myWebResponse.GetResponseStream(), Encoding.Default);
                string line = sr.ReadToEnd();
                DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), this.LanguageFind("transfer_hash_error"), MessageDialogStyle.Affirmative);
                LogI("Transfer Begin");
                LogI(line);
                LogI("Transfer End");
                return;
            }
            ViewModel.ServerHost = txtHost.Text;
            ViewModel.ClientTree.LocalPath = "";
            ViewModel.CurrentHost = null;
            ViewModel.CurrentTree = null;
            ViewModel.RemoteRoot = null;
            ViewModel.LineItems.Clear();
            ViewModel.ClientTree = new Directory(new DirectoryInfo(ViewModel.ClientRoot));
            ViewModel.LoadData();
        }
        #endregion

        /// <summary>
        /// 关闭数据传输工具
        /// </summary>
        private async void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.Busy)
            {
                await DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), this.LanguageFind("please_wait"));
                return;
            }

            if (ViewModel.ClientType == ClientType.Client)
            {
                MessageDialogResult result = await DialogCoordinator.Instance.ShowMessageAsync(global::Hymn.WPF.MainWindow.Instance.ViewModel, this.LanguageFind("warning"), this.LanguageFind("transfer_change"), MessageDialogStyle.AffirmativeAndNegative);
                if (result != MessageDialogResult.Affirmative)
                {
                    return;
                }
            }

            try
            {
                httpServer.Stop();
            }
            catch
            {

            }
            finally
            {
                httpServer = null;
            }
            OnClose();
            GC.Collect();
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is GridViewColumnHeader header)
            {
                var desc = new SortDescription(header.Tag as string, ListSortDirection.Ascending);
                listView.Items.SortDescriptions.Clear();
                listView.Items.SortDescriptions.Add(desc);
                ViewModel.Compare = (
                    a, b) => { return ((TransferViewModel.Item) a).Name[0].CompareTo(((TransferViewModel.Item) b).Name[0]); };
            }
        }
    }
}
