/*
 * A setup dialog locates Hymnal.mdb and stores its path in the registry. On load it lists every
 * ready drive with its label and free space. OK looks for the file either in the selected drive's
 * root or in a folder picked with a folder browser, depending on the radio buttons; it writes the
 * path under LocalMachine and closes with DialogResult true. Cancel asks for confirmation and then
 * shuts the whole application down.
 */
namespace Hymn
{
    using DiskPartitions;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RootWindow.xaml
    /// </summary>
    public partial class RootWindow : System.Windows.Window
    {
        /// <summary>
        /// Holds the drives listed in cbDrive; it is filled once in Window_Loaded.
        /// </summary>
        private List<PartitionInfo> SearchedList = new List<PartitionInfo>();

        public RootWindow()
        {
            this.InitializeComponent();
        }

        private double BytesToMegaBytes(double bytes, int decimals)
        {
            // Rounds megabytes to the given number of decimals by formatting and reparsing: 1572864
            // bytes with decimals = 2 gives 1.5.
            return Convert.ToDouble(string.Format("{0:0." + string.Format("{0}", "".PadLeft(decimals, '0')) + "}", bytes / 1048576.0));
        }

        private List<PartitionInfo> GetPartitions()
        {
            var list = new List<PartitionInfo>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // Drives that are not ready, such as an empty disc drive, are skipped before their
                // label and free space are read. A drive labelled System with 1572864 bytes free
                // is listed as "System (1.5 MB)".
                if (drive.IsReady)
                    list.Add(new PartitionInfo(drive.Name, string.Format("{0} ({1} MB)", drive.VolumeLabel, this.BytesToMegaBytes(drive.AvailableFreeSpace, 2))));
            }
            return list;
        }

        private void bOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PartitionInfo partition = this.cbDrive.SelectedItem as PartitionInfo;
                // With rb2 checked, the typed or browsed folder is used; otherwise the selected
                // drive's root is used. With no drive selected, the path is empty and fails the
                // existence check.
                string mdbPath = !this.rb2.IsChecked.Value ? (partition == null ? string.Empty : Path.Combine(partition.Key, "Hymnal.mdb")) : Path.Combine(this.txtPath.Text, "Hymnal.mdb");
                if (!File.Exists(mdbPath))
                {
                    System.Windows.MessageBox.Show("MDB 파일을 찾을 수 없습니다\n", "에러", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                else
                {
                    // Writing under LocalMachine can fail without sufficient rights; any exception
                    // goes to the catch below, which shows its message and leaves the dialog open.
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\TORROVEX\\HSPro"))
                        key.SetValue("MDBPath", mdbPath, RegistryValueKind.String);
                    this.DialogResult = true;
                }
                // A missing file returned above, so the dialog stays open for another path.
                this.Close();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "에러", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.rb1.IsChecked = !this.SearchedList.Any<PartitionInfo>() || !File.Exists(@"C:\Program Files (x86)\HYTEK\HSWorship2013\Hymnal.mdb");
            // Drives are gathered when the window loads, and the first one, if any, is
            // preselected.
            foreach (PartitionInfo partition in this.GetPartitions())
                this.SearchedList.Add(partition);
            this.cbDrive.ItemsSource = this.SearchedList;
            this.cbDrive.SelectedItem = this.SearchedList.FirstOrDefault<PartitionInfo>();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                this.txtPath.Text = dialog.SelectedPath;
            }
        }

        private void updateInfo(object sender, SelectionChangedEventArgs e)
        {
            PartitionInfo partition = this.cbDrive.SelectedItem as PartitionInfo;
            // A null selection leaves tbInfo bound to the previous drive.
            if (partition == null)
                return;
            this.tbInfo.DataContext = partition;
        }

        private void checkClicked(object sender, RoutedEventArgs e)
        {
            bool? isChecked = this.rb2.IsChecked;
            // The drive list is enabled only when rb2 is definitely unchecked; a true or null
            // state disables it.
            this.cbDrive.IsEnabled = !isChecked.GetValueOrDefault() && isChecked.HasValue;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("MDB 파일을 선택하지 않을 경우 프로그램이 종료됩니다. 종료하시겠습니까?", "선택 취소", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Answering Yes keeps this true, and No makes it false, so the nullable value always
            // has a value here.
            bool? isWindowClosed = true;
            if (messageBoxResult == System.Windows.MessageBoxResult.No)
                isWindowClosed = false;
            if (!isWindowClosed.HasValue || !isWindowClosed.Value)
                return;
            // The main window is closed and hidden with zero size and opacity before the
            // application shuts down.
            System.Windows.Window mainWindow = Application.Current.MainWindow;
            mainWindow.Close();
            mainWindow.Height = 0;
            mainWindow.Width = 0;
            mainWindow.Opacity = 0;
            Application.Current.Shutdown();
        }
    }
}
