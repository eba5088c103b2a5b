/*
 * Pairs a source hymn recording with a destination hymn from a chosen songbook, saving each
 * pairing through the view model. On load the view model's match state is initialised, and the
 * source song's lyrics image is fetched asynchronously. When the view model publishes an expected
 * program, the destination book and list jump to that program's first song. Each saved match moves
 * the destination list one song forward, so a book can be matched in order. Source playback runs
 * on a worker thread, and Play button state is marshalled back through the Dispatcher.
 */
using Hymn.Helpers;
using Hymn.Configuration;
using Hymn.Models;
using Hymn.ViewModels;
using NAudio.Wave;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Packaging;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MahApps.Metro.Controls;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using Brush = System.Windows.Media.Brush;

namespace Hymn
{
    /// <summary>
    /// Interaction logic for MusicMatchWindow.xaml
    /// </summary>
    public partial class MusicMatchWindow : Window
    {
		/// <summary>
		/// Also serves as the DataContext; its PropertyChanged events steer the destination
		/// selection.
		/// </summary>
		private MusicMatchWindowModel viewModel = new MusicMatchWindowModel();
        FileStream tempMidFileStream; // keeping a lock on the file
        public MusicMatchWindow()
        {
            InitializeComponent();

            this.cbSrcBook.ItemsSource = SongbookHelper.AllSongbooks;
            this.cbSrcBook.SelectedIndex = 1;
            this.cbDestBook.ItemsSource = SongbookHelper.AllSongbooks;
            this.cbDestBook.SelectedIndex = 1;

            this.SetResourceReference(Window.TitleProperty, "Heading3_ExtractSynthMusic");
            this.DataContext = this.viewModel;

            this.viewModel.PropertyChanged +=
                (s, e) =>
                {
                    // Only ExpectedHymnProgram changes move the destination selection; other
                    // property changes are ignored.
                    if (e.PropertyName == nameof(MusicMatchWindowModel.ExpectedHymnProgram))
                    {
                        if(this.viewModel.ExpectedHymnProgram != null)
                        {
                            var song = this.viewModel.ExpectedHymnProgram.Songs[0];
                            // The song number maps straight to a list position, so hymn "12"
                            // selects index 11; a non-numeric number makes Int32.Parse throw. The
                            // book is set before the index so that any list reload caused by the
                            // book change happens first.
                            int hymnNo = Int32.Parse(song.SongNumber);
                            this.cbDestBook.SelectedValue = song.Book;
                            this.listView.SelectedIndex = hymnNo - 1;
                            this.listView.ScrollIntoView(this.listView.SelectedItem);
                        }

                    }
                };
        }

        private void Close_(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private System.Windows.Media.Imaging.BitmapImage GetBitmapImage(string fileName)
        {
            // The file name is appended as-is to a pack URI for an application resource under
            // Resources/HymnImages.
            var uri = new Uri("Pack://application:,,,/Resources/HymnImages/" + fileName, UriKind.RelativeOrAbsolute);
            return new BitmapImage(uri);
        }

        private async void Show(HymnSong song, Image image, ScrollViewer scrollViewer, ProgressRing progressRing)
        {
            progressRing.IsActive = true;

            try
            {
                var bitmapImage = await Helpers.HymnLyricsRuntime.TryLoadHymnLyricsImageAsync(song);
                // A null image is treated as a failed load: the image is cleared and a
                // request-failure toast is shown, separate from the exception path below.
                if (bitmapImage == null)
                {
                    image.Source = null;
                    ToastHelper.Toast(Properties.Resources.HTTP_RequestException + " --build image data");
                }
                else
                {
                    image.Source = bitmapImage;
                }
            }
            catch (Exception ex)
            {
                image.Source = null;
                ToastHelper.ToastError(ex);
            }
            finally
            {
                // Runs on both the success and failure paths, so the ring never stays spinning.
                progressRing.IsActive = false;
            }
        }

        private void cbBookSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Always reads the destination combo, whichever combo raised the event, then selects
            // the first song.
            this.listView.ItemsSource = HymnHelper.AllSongs(this.cbDestBook.SelectedValue as string);
            this.listView.SelectedIndex = 0;
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last song without wrapping around.
            if (this.listView.SelectedIndex < this.listView.Items.Count - 1)
            {
                this.listView.SelectedIndex ++;
                this.listView.ScrollIntoView(this.listView.SelectedItem);
            }
        }

        private async void FreeMatch_Click(object sender, RoutedEventArgs e)
		{
            // Captures the selections as they are at click time; DestSong is null if no list item
            // is selected.
            var map = new MatchResult
            {
                Src = this.cbSrcBook.SelectedValue as string,
                SrcSong = this.viewModel.SrcSong,
                SrcTrack = this.viewModel.SrcTrack,
                Dest = this.cbDestBook.SelectedValue as string,
                DestSong = this.listView.SelectedValue as HymnSong,
                DestProgram = this.viewModel.ExpectedHymnProgram,
                Status = MatchStatus.Normal
            };

            // A match is saved only when a source recording is loaded and exists on disk; otherwise
            // the click does nothing, not even a message.
            if (File.Exists(viewModel.SrcTrack?.LocalPath))
            {
                this.chkConfirm.IsChecked = true;

                await this.viewModel.AddMatchAsync(map);

                // Advancing after the save lets consecutive hymns be matched one after another.
                Next_Click(this, e);
            }
		}

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            var srcTrack = this.viewModel.SrcTrack;
            if (srcTrack == null || !File.Exists(srcTrack.LocalPath))
            {
                return;
            }

            // Plays on the thread pool so the UI stays responsive. The polling loop blocks the
            // worker until playback ends, so the using blocks don't dispose the output and reader
            // mid-playback.
            Task.Run(() =>
            {
                using (WaveOutEvent waveOut = new WaveOutEvent())
                using (var reader = new AudioFileReader(srcTrack.LocalPath))
                {
                    this.Dispatcher.Invoke(() => ChangeControlsWhileMidiPlaying(MediaState.Play));

                    // Re-enables Play through the Dispatcher because this event may fire off the
                    // UI thread.
                    waveOut.PlaybackStopped += (s, args) =>
                    {
                        this.Dispatcher.Invoke(() => ChangeControlsWhileMidiPlaying(MediaState.Stop));
                    };

                    waveOut.Init(reader);
                    waveOut.Play();

                    while (waveOut.PlaybackState == PlaybackState.Playing)
                    {
                        // Because of the one-second polling, the worker can linger up to a second
                        // after audio stops.
                        Thread.Sleep(1000);
                    }
                }
            });
        }

        private void ChangeControlsWhileMidiPlaying(MediaState state)
        {
            // Any other state leaves the button unchanged.
            if (state == MediaState.Play)
            {
                this.btnPlay.IsEnabled = false;
            }
            if (state == MediaState.Stop)
            {
                this.btnPlay.IsEnabled = true;
            }
        }
        private async void window_loaded(object sender, RoutedEventArgs e)
        {
			Mouse.OverrideCursor = Cursors.Wait;

			await this.viewModel.InitMatchResultAsync();

            if (this.viewModel.SrcSong != null)
            {
                this.cbSrcBook.SelectedValue = this.viewModel.SrcBook;
                this.tbSrcInfo.Text = $"{this.viewModel.SrcSong.FullName}";
                // Not awaited: the image loads behind its own progress ring, so the wait cursor is
                // cleared before the image appears.
                this.Show(this.viewModel.SrcSong, this.imgSrc, this.scrollViewer2, this.progressRing2);
            }
            else
            {
                this.imgSrc.Source = null;
            }

			Mouse.OverrideCursor = null;
		}

		private void window_closed(object sender, EventArgs e)
		{
            // Null-conditional, since the stream may never have been opened.
            tempMidFileStream?.Close();
        }
    }
}
