using System;

namespace Hymn
{
    public enum MediaState
    {
        Stop, Play, Pause
    }

    public delegate void StateChanged(MediaState state);

    public delegate void PlayProgress(TimeSpan current, TimeSpan total);

    public partial class AudioPlayer
    {
        /// <summary>
        /// Disposes the player and reader, so nothing plays after it. The handler is detached first:
        /// disposing stops the player, and its late PlaybackStopped would otherwise release the
        /// next file's player.
        /// </summary>
        private void Release()
        {
            IsPlaying = false;
            if (player != null)
            {
                player.PlaybackStopped -= OnPlaybackStopped;
                player.Dispose();
                player = null;
            }
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
        }
    }
}
