/*
 * Plays one audio file at a time through NAudio and reports its state and position to callbacks
 * passed in with Play. Play opens a file reader and an output device, starts a one-second
 * dispatcher timer that feeds the progress callback, and moves the state to Play. Pause, Replay,
 * Seek and Stop all work on that same reader and device. When the device raises PlaybackStopped,
 * the timer stops, the state becomes Stop and Release is called. Instance hands out one shared
 * object, though the constructor is public too.
 */
using System;
using NAudio.Wave;
using System.Windows.Threading;

namespace Hymn
{
    public partial class AudioPlayer
    {
        /// <summary>
        /// Set on the first Instance call and returned unchanged after that.
        /// </summary>
        private static AudioPlayer instance;

        private WaveOutEvent player;
        private AudioFileReader reader;

        public StateChanged stateChanged;
        public PlayProgress playProgress;

        private DispatcherTimer timer;

        /// <summary>
        /// Holds the last state given to SetState; each change is also passed to stateChanged.
        /// </summary>
        private MediaState _state = MediaState.Stop;

        /// <summary>
        /// Path of the last file opened; Play falls back to it when it is called with a null path.
        /// </summary>
        private string filePath;

        public static AudioPlayer Instance()
        {
            return instance ?? (instance = new AudioPlayer());
        }

        public bool IsPlaying { get; private set; } = false;

        public object Owner { get; private set; } = null;

        public double TotalSeconds
        {
            get
            {
                // Zero when no file is open.
                if (reader == null) return 0;
                return reader.TotalTime.TotalSeconds;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public AudioPlayer()
        {
            timer = new DispatcherTimer();
            // Progress is reported at most once a second, on the dispatcher thread that created
            // the timer.
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += Timer_Tick;
            timer.Stop();
        }

        #region private methods

        private void SetState(MediaState state)
        {
            _state = state;
            // With no callback set, the state is only recorded.
            if (stateChanged != null)
            {
                stateChanged(state);
            }
        }

        /// <summary>
        /// event bridge for media end
        /// </summary>
        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            timer.Stop();
            SetState(MediaState.Stop);
            Release();
        }
        #endregion

        #region public methods

        /// <summary>
        /// play a audio file
        /// </summary>
        public void Play(string path, 
            StateChanged stateChanged = null, 
            PlayProgress playProgress = null, 
            object owner = null)
        {
            // With neither a new path nor a remembered one, there is nothing to play.
            if (path == null && filePath == null) return;
            path = path ?? filePath;

            // If the same file still has a player, playback resumes instead of reopening the file,
            // so Play(null) after Pause continues from the paused position.
            if (path == filePath && player != null)
            {
                Replay();
                return;
            }

            Release();

            // Callbacks and owner from an earlier call are replaced, including by nulls.
            this.stateChanged = stateChanged;
            this.playProgress = playProgress;
            Owner = owner;
            // filePath takes the new path before the reader opens it, so it holds that path even
            // if opening throws.
            reader = new AudioFileReader(filePath = path);
            player = new WaveOutEvent();
            player.Volume = (float)App.Current.Config.AppSettings.Music.MusicVolumeAmpMax;
            // Hooked before Play, so reaching the end of the file goes through OnPlaybackStopped.
            player.PlaybackStopped += OnPlaybackStopped;
            player.Init(reader);
            player.Play();
            IsPlaying = true;
            SetState(MediaState.Play);

            timer.Start();
        }

        /// <summary>
        /// pause the audio player
        /// </summary>
        public void Pause()
        {
            if (player == null)
            {
                return;
            }
            // Pausing keeps the player and its position; a Stop would raise PlaybackStopped, which
            // releases the file, and Replay would find nothing to resume.
            TimeSpan current = reader.CurrentTime;
            player.Pause();
            reader.CurrentTime = current;
            IsPlaying = false;
            SetState(MediaState.Pause);
        }

        /// <summary>
        /// replay a audio file in pause
        /// </summary>
        public void Replay()
        {
            if (player == null) return;
            player.Play();
            IsPlaying = true;
            SetState(MediaState.Play);
            timer.Start();
        }

        /// <summary>
        /// stop playing
        /// </summary>
        public void Stop()
        {
            // The position returns to zero before Release is called.
            if (reader != null) reader.CurrentTime = TimeSpan.FromSeconds(0);
            Release();
        }

        /// <summary>
        /// seek a position
        /// </summary>
        /// <param name="ts"></param>
        public void Seek(TimeSpan ts)
        {
            if(reader == null)
            {
                return;
            }
            reader.CurrentTime = ts;
            // Progress is pushed at once rather than on the next tick, and this happens even while
            // paused.
            if (playProgress != null)
            {
                playProgress(ts, reader.TotalTime);
            }
        }

        /// <summary>
        /// timer event
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Nothing is reported while paused, with no file open, or with no callback set.
            if (reader != null && IsPlaying && playProgress != null)
            {
                var current = reader.CurrentTime;
                playProgress(current, reader.TotalTime);    // update progress
            }
        }
        #endregion
    }
}
