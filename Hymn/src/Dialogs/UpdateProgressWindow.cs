using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Hymn.Utils;

namespace Hymn.Dialogs
{
    /// <summary>
    /// Hands the update in Status to the updater, AutoUpdate, built into the program's folder:
    /// once shown, starts it from Status.BaseDir with the application's name and the manifest URL. The
    /// updater shows the download's progress, ends this program and starts it again.
    /// </summary>
    public class UpdateProgressWindow : ProgressDialog
    {
        public UpdateProgressWindow(string url, Progress<string> progress) : base(url)
        {
            bar.IsIndeterminate = true;
            EventHandler<string> show = (s, message) => text.Text = message;
            progress.ProgressChanged += show;
            Closed += (s, e) => progress.ProgressChanged -= show;
            Loaded += (s, e) => StartUpdater(progress);
        }

        private static void StartUpdater(IProgress<string> progress)
        {
            var start = new ProcessStartInfo(Path.Combine(Status.BaseDir, "AutoUpdate.exe")) { WorkingDirectory = Status.BaseDir };
            start.ArgumentList.Add(Assembly.GetEntryAssembly().GetName().Name);
            start.ArgumentList.Add(Global.UpdateManifestUrl);
            progress.Report(start.FileName + " " + string.Join(" ", start.ArgumentList));
            try
            {
                Process.Start(start);
            }
            catch (Exception ex)
            {
                progress.Report(ex.Message);
            }
        }
    }
}
