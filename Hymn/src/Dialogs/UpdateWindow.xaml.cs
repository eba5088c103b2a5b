/*
 * A dialog offering three choices for the release held in AppUpdateHelper.ReleaseInfo: ignore it,
 * install it now, or cancel. Ignoring, after a yes/no confirmation, stores that release's update
 * URL as PrevIgnoredUrl and commits the settings. Updating fills the shared Status fields and
 * shows an UpdateProgressWindow modally. Every path except a declined confirmation sets
 * DialogResult and closes this window.
 */
using System;
using System.IO;
using System.Windows;
using Hymn.Utils;

namespace Hymn.Dialogs
{
    public partial class UpdateWindow : Window
    {
        public UpdateWindow()
        {
            InitializeComponent();
        }

        private void btnIgnore_Click(object sender, RoutedEventArgs e)
        {
            var msg = "この更新を無視しますか？";
            var res = MessageBoxHelper.ShowMessageBox(msg, MessageBoxType.YesNo, Owner);
            if (res != MessageBoxResult.Yes) {
                return;
            }
            Libs.SettingManager.Instance.PrevIgnoredUrl = AppUpdateHelper.ReleaseInfo.UpdateUrl;
            // Committed at once so the ignored URL is kept even if the app exits right after this
            // dialog.
            Libs.SettingManager.Instance.CommitSettings();

            this.DialogResult = true;
            this.Close();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            var msg = "今すぐ更新しますか？";
            var res = MessageBoxHelper.ShowMessageBox(msg, MessageBoxType.YesNo, Owner);
            if (res != MessageBoxResult.Yes) {
                return;
            }
            var dlg = new Dialogs.UpdateProgressWindow(AppUpdateHelper.ReleaseInfo.UpdateUrl, Status.Progress);
            // The Status fields are set before dlg.ShowDialog, which blocks until the progress
            // window closes; only then does this dialog report true.
            Status.BaseDir = Helpers.ConvertToAppDir(AppDomain.CurrentDomain.BaseDirectory);
            Status.TempDir = Helpers.ConvertToAppDir(System.IO.Path.GetTempPath());
            Status.Item = AppUpdateHelper.ReleaseInfo;
            Status.ParentDialog = dlg;
            dlg.Owner = Owner;
            dlg.ShowDialog();

            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
