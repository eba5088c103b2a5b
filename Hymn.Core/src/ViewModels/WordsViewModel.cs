/*
 * Loads a song's lyric text from the server. It sends a REST request built from the song id and
 * deserializes the returned result into SongWord. Non-empty content is stored in OfflineDB before
 * it is returned.
 */
using System;
using System.Threading.Tasks;
using Hymn.ApiControllers;
using Hymn.Models;
using Hymn.Utils;
using Hymn.XamarinPlugin;
using System.Xml.Serialization;

namespace Hymn.ViewModels
{
    public class WordsViewModel : BaseViewModel
    {
        public async Task<string> GetSongTextOnline(HymnSong song)
        {
            var req = NewRestRequest($"api/HymnBook/Lyric/{song.Id}");
            var resultModel = await ExecuteAsync(req);
            string songText;
            // An empty Msg is taken as success. Any message gives string.Empty, and nothing is
            // saved.
            if (string.IsNullOrEmpty(resultModel.Msg))
            {
                var songWord = Newtonsoft.Json.JsonConvert.DeserializeObject<SongWord>(resultModel.Result.ToString());
                if (!string.IsNullOrEmpty(songWord.Content))
                {
                    songText = songWord.Content;
                    OfflineDB.SaveText(song.Id, songWord.Content);
                }
                else
                {
                    // Empty or null content is returned as it is, so the result can be null, and
                    // it is not stored offline.
                    songText = songWord.Content;
                }
            }
            else
                songText = string.Empty;
            return songText;
        }
    }
}
