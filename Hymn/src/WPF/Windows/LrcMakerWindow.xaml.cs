/*
 * A WPF window for timing lyric lines against a playing track. It binds its own `lrcModel` as
 * DataContext. The lyric view's `LrcChanged` event drives `UpdateTime`, which keeps the line
 * counter, slider and time label in step with the view's current line. Lyrics come from settings
 * through `SetMusic`, from a local LRC file, or from shared works fetched through `SentryMethods`;
 * the current song and notes can be uploaded after a confirmation. `Play` must load a source
 * before playback: `MediaOpened` sizes the slider, and the play button or Space then starts and
 * stops the view clock, the media and any running `SoundCapture` together.
 */
using Hymn.Common.Extensions;
using Hymn.Models;
using Hymn.Utils;
using Hymn.ViewModels;
using Hymn.WPF.Models;
using Hymn.WPF.Services;
using Hymn.WPF.Utilities;
using Hymn.WPF.Views;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Hymn.WPF.Windows
{
    public partial class LrcMakerWindow : Window
    {
        private LrcMakerModel lrcModel;
        private DispatcherTimer timer;
        private List<int> speakers;
        private int lastLrcViewChange;
        /// <summary>
        /// Chooses which branch `btnPlay_Click` takes; `MediaEnded` clears it so the next press
        /// starts playback instead of pausing.
        /// </summary>
        private bool isPlaying;

        public LrcMakerWindow()
        {
            InitializeComponent();

            lrcModel = new LrcMakerModel();
            DataContext = lrcModel;
            // Every line change in the view refreshes the counter, slider and label.
            lrcView.LrcChanged += (sender, e) => UpdateTime();
            speakers = new List<int>();
        }

        private async void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            // The upload button stays hidden while the dialog and upload are pending, so it can't
            // be clicked again meanwhile.
            btnUpload.Visibility = Visibility.Hidden;
            var result = MessageBox.Show(this, "提词会被上传到公网进行所有人共享。你确定要上传吗？", "提醒", MessageBoxButton.YesNo, MessageBoxImage.Question);

            // Declining, or having no notes, brings the button back and sends nothing.
            if (result != MessageBoxResult.Yes || LrcMaker.Notes == null)
            {
                btnUpload.Visibility = Visibility.Visible;
                return;
            }
            // Loading shared works is blocked while the upload runs.
            btnCheck.IsEnabled = false;

            if (!await SentryMethods.UploadWorkAsync(LrcMaker.Song, LrcMaker.Notes))
            {
                MessageBox.Show("Ops, 提词上传失败");
            }

            btnUpload.Visibility = Visibility.Visible;
            btnCheck.IsEnabled = true;
        }

        /// <summary>
        /// Pairs the song with the lyrics saved in settings under the same music id.
        /// </summary>
        public void SetMusic(HymnSong song, int musicId) => LrcMaker.SetLrc(song, musicId, SettingService.GetSongLrc(musicId));

        private async void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            // The `finally` re-enables the button on every exit, including both early returns.
            btnCheck.IsEnabled = false;

            try
            {
                if (LrcMaker.Song == null)
                {
                    MessageBox.Show("请搜歌曲。");
                    return;
                }

                var works = await SentryMethods.GetWorksAsync(LrcMaker.MusicId);
                // Only null means there are no works; an empty list still opens the selector.
                if (works == null)
                {
                    MessageBox.Show("暂无共享提词。");
                    return;
                }

                var workSelector = new WorkSelectorWindow(works);
                workSelector.ShowDialog();

                // Cancelling or choosing no positive id leaves the current song and lyrics
                // untouched.
                if (workSelector.DialogResult == true && workSelector.WorkId > 0)
                {
                    var work = new SentryWork(workSelector.WorkId, LrcMaker.MusicId);
                    LrcMaker.Song = HymnSong.TryParse(work.Song);
                    LrcMaker.SetLrc(work.Notes);
                }
            }
            finally
            {
                btnCheck.IsEnabled = true;
            }
        }

        private void btnOpenLrc_Click(object sender, RoutedEventArgs e)
        {
            if (LrcMaker.Song == null)
            {
                MessageBox.Show("请搜歌曲。");
                return;
            }

            try
            {
                var ofd = new OpenFileDialog
                {
                    Title = "请选择 LRC 文件。",
                    Filter = "LRC 歌词文件(*.lrc)|*.lrc"
                };

                if (ofd.ShowDialog() == true)
                {
                    // The whole file is read as text and handed to `SetLrc`; any failure opening
                    // or reading it ends in the message box.
                    using var sr = File.OpenText(ofd.FileName);
                    var lrc = sr.ReadToEnd();
                    sr.Close();

                    LrcMaker.SetLrc(lrc);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("AAAAAAAAAAAA: 文件好像被玩坏了。");
            }
        }

        public async void Play(int musicId)
        {
            var url = await SentryMethods.GetMusicUrlAsync(musicId);
            // A null or empty URL means there is no source, and nothing is loaded.
            if (string.IsNullOrEmpty(url))
            {
                MessageBox.Show("音源不存在。");
                return;
            }

            mediaElement.Source = new Uri(url);
            // Playback is left to `btnPlay_Click`; `MediaOpened` does the slider setup once the
            // source loads.
            mediaElement.Pause();
        }

        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The button's caption selects its action: "收录" captures a line, "暂停" pauses and "继续"
            // resumes; any other caption does nothing.
            if (btnAdd.Content.ToString() == "收录")
            {
                // The view marks its current line, and that index is copied into the model.
                lrcView.Click();
                lrcModel.NoteIndex = lrcView.Current;

                // The button stays disabled for 500 ms after each capture.
                btnAdd.IsEnabled = false;
                await Task.Delay(500);
                btnAdd.IsEnabled = true;

                // With the mode box checked, the view moves to the next line, so successive
                // presses capture consecutive lines.
                if (chkMode.IsChecked == true)
                {
                    lrcView.Next();
                }

                return;
            }

            if (btnAdd.Content.ToString() == "暂停")
            {
                lrcView.Stop();
                mediaElement.Pause();
                // Flipping the caption makes the next click do the opposite.
                btnAdd.Content = "继续";
                return;
            }

            if (btnAdd.Content.ToString() == "继续")
            {
                lrcView.Start();
                mediaElement.Play();
                btnAdd.Content = "暂停";
                return;
            }
        }

        private void btnReplace_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text is rejected before it reaches the view.
            if (String.IsNullOrWhiteSpace(txtWords.Text))
            {
                MessageBox.Show("请填空白内容。");
                return;
            }

            lrcView.Input(txtWords.Text);
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (isPlaying)
            {
                lrcView.Stop();

                mediaElement.Pause();
                playIcon.Kind = PackIconKind.Play;
                isPlaying = false;

                // A running capture is flagged stopped whenever playback pauses.
                if (SoundCapture.IsRunning)
                {
                    SoundCapture.ViewModel.IsStop = true;
                }

                return;
            }

            // Playback resumes from the slider truncated to whole seconds. With the slider at 83.7
            // and the media at 83.4 s, the target is 83 s; the two differ, so the media seeks back
            // to 83 s.
            var time = TimeSpan.FromSeconds((int)slider.Value);

            if (mediaElement.Position != time)
            {
                mediaElement.Position = time;
            }

            lrcView.Start();
            mediaElement.Play();
            playIcon.Kind = PackIconKind.Pause;
            isPlaying = true;

            if (SoundCapture.IsRunning)
            {
                SoundCapture.ViewModel.IsStop = false;
            }
        }

        /// <summary>
        /// A slider drag seeks the media; UpdateTime sets the slider without it, so a line change
        /// seeks nothing.
        /// </summary>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is truncated the same way, so 12.9 seeks to 12 s.
            var time = TimeSpan.FromSeconds((int)slider.Value);

            if (mediaElement.Position != time)
            {
                mediaElement.Position = time;
            }
        }

        private void btnSeek_Click(object sender, RoutedEventArgs e)
        {
            // Holds the view on its current line, then seeks the media to the slider's whole
            // second.
            lrcView.Pause(lrcView.Current);
            mediaElement.Position = TimeSpan.FromSeconds((int)slider.Value);
        }

        private void UpdateTime()
        {
            tbInfo.Text = (lrcView.Current + 1).ToString();
            // Unsubscribing first keeps this programmatic set from seeking the media; the handler
            // is reattached right after.
            slider.ValueChanged -= slider_ValueChanged;
            slider.Value = lrcView.CurrentTime;
            slider.ValueChanged += slider_ValueChanged;
            // For example, 125.6 is truncated to 125 s and shown as 02:05. Hours are not shown, so
            // 3725 s also reads 02:05.
            label.Content = TimeSpan.FromSeconds((int)slider.Value).ToString(@"mm\:ss");
        }

        private void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            lrcView.Stop();
            lrcView.Part = LrcViewPart.CenterTop;
            // The slider spans the whole track in seconds.
            slider.Maximum = mediaElement.NaturalDuration.TimeSpan.TotalSeconds;
            tbTotal.Text = LrcModel.LineCount.ToString();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Space toggles playback and End acts as the add button. Both handlers are called with
            // null arguments, which neither of them reads.
            if (e.Key == Key.Space)
            {
                btnPlay_Click(null, null);
                return;
            }

            if (e.Key == Key.End)
            {
                btnAdd_Click(null, null);
            }
        }

        private void mediaElement_MediaEnded(object sender, EventArgs e)
        {
            playIcon.Kind = PackIconKind.Play;
            // Stop rewinds the media; the slider keeps its last value until the next line change.
            // The clock stops with it, as on pause, so the next line chosen sets it again.
            lrcView.Stop();
            mediaElement.Stop();
            // Cleared so that Space or the play button starts playback again.
            isPlaying = false;

            // A running capture is stopped along with the media.
            if (SoundCapture.IsRunning)
            {
                SoundCapture.ViewModel.IsStop = true;
            }
        }
    }
}
