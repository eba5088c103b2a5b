using System;
using System.Windows;
using Hymn.Utils;

namespace Hymn.Dialogs
{
    public partial class UpdateWindow
    {
        /// <summary>
        /// The check after the load (Settings.CheckUpdate, 启动后检查更新): shows the release only when
        /// the updater would change a file in the program's folder and the user has not skipped it.
        /// </summary>
        public static async void CheckAtStart(Window owner)
        {
            if (!Settings.CheckUpdate || await AppUpdateHelper.CheckAsync(AppDomain.CurrentDomain.BaseDirectory) == null)
                return;
            var window = new UpdateWindow { Owner = owner };
            window.webBrowser.Navigate(new Uri(AppUpdateHelper.ReleaseInfo.UpdateUrl));
            window.ShowDialog();
        }
    }
}
