using Hymn.Models;
using Newtonsoft.Json;
using RestSharp;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Hymn.ViewModels
{
    public class LrcListWindowModel : BaseViewModel
    {
        /// <summary>
        /// The setters are private, so each list object stays the same for the life of the model
        /// and the loaders refill it in place.
        /// </summary>
        public ObservableCollection<Lrc> TodoList { get; private set; }
        public ObservableCollection<Lrc> DoneList { get; private set; }
        public ObservableCollection<Lrc> TocheckList { get; private set; }

        public LrcListWindowModel()
        {
            TodoList = new ObservableCollection<Lrc>();
            DoneList = new ObservableCollection<Lrc>();
            TocheckList = new ObservableCollection<Lrc>();
        }

        public async Task<string> GetTodo(Book book)
        {
            // The list is cleared before the request, so a failed call leaves it empty rather than
            // showing the previous book's records.
            TodoList.Clear();

            var request = NewRestRequest(string.Format("/api/lrcs/book/old/{0}?state=todo", book.Id), Method.GET);
            var ret = await ExecuteAsync(request);
            if (string.IsNullOrEmpty(ret.Msg))
            {
                List<Lrc> lrcs = JsonConvert.DeserializeObject<List<Lrc>>(ret.Result.ToString());
                foreach (Lrc lrc in lrcs)
                {
                    // The break stops the search at the first matching song, so an lrc is added
                    // once even if song ids repeat.
                    foreach (HymnSong song in book.Songs)
                    {
                        if (song.Id == lrc.ImageId)
                        {
                            lrc.Song = song;
                            TodoList.Add(lrc);
                            break;
                        }
                    }
                }
            }
            return ret.Msg;
        }

        public async Task<string> GetDone(Book book)
        {
            DoneList.Clear();

            var request = NewRestRequest(string.Format("/api/lrcs/book/old/{0}?state=done", book.Id), Method.GET);
            var ret = await ExecuteAsync(request);
            if (string.IsNullOrEmpty(ret.Msg))
            {
                List<Lrc> lrcs = JsonConvert.DeserializeObject<List<Lrc>>(ret.Result.ToString());
                foreach (Lrc lrc in lrcs)
                {
                    foreach (HymnSong song in book.Songs)
                    {
                        if (song.Id == lrc.ImageId)
                        {
                            lrc.Song = song;
                            DoneList.Add(lrc);
                            break;
                        }
                    }
                }
            }

            return ret.Msg;
        }

        public async Task<string> GetToCheck(Book book)
        {
            TocheckList.Clear();

            var request = NewRestRequest(string.Format("/api/lrcs/book/old/{0}?state=wait_check", book.Id), Method.GET);
            var ret = await ExecuteAsync(request);
            if (string.IsNullOrEmpty(ret.Msg))
            {
                List<Lrc> lrcs = JsonConvert.DeserializeObject<List<Lrc>>(ret.Result.ToString());
                foreach (Lrc lrc in lrcs)
                {
                    // Here the song comes from Book.GetSongById instead of a loop over book.Songs,
                    // and a null result drops the record.
                    HymnSong song = Book.GetSongById(lrc.ImageId);
                    if (song != null)
                    {
                        lrc.Song = song;
                        TocheckList.Add(lrc);
                    }
                }

                // This loader raises a change notice after refilling its list, and the other two
                // loaders do not.
                OnPropertyChanged("TocheckList");
            }

            return ret.Msg;
        }
    }
}
