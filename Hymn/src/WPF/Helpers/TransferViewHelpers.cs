using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Hymn.Utils;
using Hymn.ViewModels;

namespace Hymn.Views { }

namespace Hymn.WPF.Helpers
{
    /// <summary>
    /// The transfer view's texts, its busy state and its folder buttons.
    /// </summary>
    public static class TransferViewHelpers
    {
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            ["info"] = "提示",
            ["warning"] = "警告",
            ["no_wait_transfer"] = "没有等待传输的文件",
            ["file_exist"] = "文件 {0} 已存在，是否继续传输？",
            ["transfer_prog"] = "{0}：{1} / {2}，{3}",
            ["transfer_file_failed"] = "文件 {0} 传输失败",
            ["please_enter_effective_port"] = "请输入有效的端口",
            ["serve_from_root_only"] = "只能从根目录启动服务",
            ["restart"] = "重新启动",
            ["start_at"] = "服务已在端口 {0} 启动（{1}）",
            ["server_version_not_compatilized"] = "对方版本 {0} 与本机版本 {1} 不兼容",
            ["network_error"] = "网络错误",
            ["transfer_hash_error"] = "对方的应答无法识别",
            ["please_wait"] = "请等待传输完成",
            ["transfer_change"] = "切换将断开当前的连接，是否继续？",
        };

        public static string LanguageFind(this FrameworkElement element, string key)
        {
            return Texts.TryGetValue(key, out string text) ? text : key;
        }

        // Busy: the view takes no input while a transfer runs; its own gProgress shows the progress.
        public static Task HideAsync(this FrameworkElement element)
        {
            element.IsEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;
            return Task.CompletedTask;
        }

        public static Task ShowAsync(this FrameworkElement element, Window owner)
        {
            element.IsEnabled = true;
            Mouse.OverrideCursor = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// One button per folder from the root down to the one shown (LineItems); a click lists that
        /// folder again through reload. The plain buttons need no fitting to width.
        /// </summary>
        public static Task SetButtons(this TransferViewModel vm, StackPanel panel, double width, Func<Task> reload)
        {
            panel.Children.Clear();
            for (int i = 0; i <= vm.LineItems.Count; i++)
            {
                string path = string.Join("/", vm.LineItems.Take(i));
                var button = new Button { Content = i == 0 ? "根目录" : vm.LineItems[i - 1] };
                button.Click += async (s, e) =>
                {
                    (vm.ClientType == ClientType.Client ? vm.CurrentTree : vm.ClientTree).LocalPath = path;
                    await reload();
                    await vm.SetButtons(panel, width, reload);
                };
                panel.Children.Add(button);
            }
            return Task.CompletedTask;
        }
    }
}

namespace Hymn.WPF.Views
{
    public partial class TransferView
    {
        private void LogI(string msg)
        {
            LogUtils.Info(msg);
        }
    }
}
