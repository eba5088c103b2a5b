/*
 * A view model for a screen where song word explanations are viewed, edited, uploaded and checked,
 * talking to a REST service through NewRestRequest and ExecuteAsync. Every call treats an empty
 * ActionResult.Msg as success with JSON in Result, and returns that Msg as the error text. Show is
 * the entry point: it caches the admin flag and reloads the to-do ids and the to-check songs when
 * the book changes. It then loads the song's explanation into WordsText and InfoText. GetNext and
 * GetNextCheck walk those lists from CurrentSong, and Upload sends edits guarded by Version.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Hymn.Models;

using Newtonsoft.Json;
using RestSharp;

namespace Hymn.ViewModels
{
    public class SongWordsViewModel : BaseViewModel
    {
        bool? isAdmin;
        /// <summary>
        /// The explanation most recently loaded by Show. Version reads its Id, so an Upload sent
        /// before any Show carries version 0.
        /// </summary>
        SongWord songWord;
        public Book CurrentBook { get; private set; }
        public HymnSong CurrentSong { get; private set; }
        /// <summary>
        /// Song ids from CurrentBook that still need explaining, in server order. Ids with no local
        /// song are dropped in GetTodo.
        /// </summary>
        public List<int> TodoList { get; private set; } = new List<int>();

        /// <summary>
        /// Stored through OptionHelper under the "Mobile" section rather than in a field. A value
        /// that was never saved reads as 20.
        /// </summary>
        public int SongWordsFontSize
        {
            get
            {
                return OptionHelper.ReadInt("Mobile", "SongWordsFontSize", 20);
            }
            set
            {
                OptionHelper.WriteInt("Mobile", "SongWordsFontSize", value);
                OnPropertyChanged("SongWordsFontSize");
            }
        }

        public int CheckCount { get; private set; } = 0;
        /// <summary>
        /// The shown explanation's version (its Id), which Upload must send back.
        /// </summary>
        public int Version { get { return songWord == null ? 0 : songWord.Id; } }
        public bool IsModeVisible { get; set; } = false;

        public string TotalText { get; set; }
        public string InfoText { get; set; }
        public bool IsInfoVisible { get; set; } = false;
        public string WordsText { get; set; }
        public ObservableCollection<HymnSong> TocheckList { get; private set; } = new ObservableCollection<HymnSong>();
        public ObservableCollection<SWB> SWBs { get; private set; } = new ObservableCollection<SWB>();


        #region GetBooklist

        /// <summary>
        /// Replaces SWBs with the server's list. On failure SWBs stays empty and the message is
        /// returned.
        /// </summary>
        public async Task<string> GetBooklist()
        {
            SWBs.Clear();
            RestRequest request = NewRestRequest("Organization/GetToTodoWords");
            ActionResult result = await ExecuteAsync(request);
            if (string.IsNullOrEmpty(result.Msg))
            {
                List<SWB> swbs = JsonConvert.DeserializeObject<List<SWB>>(result.Result.ToString());
                foreach (var swb in swbs)
                {
                    SWBs.Add(swb);
                }
            }
            return result.Msg;

        }

        public async Task<string> GetTodo(Book book)
        {
            TodoList.Clear();
            RestRequest request = NewRestRequest("Organization/GetTodoIdsWithOrg?Book=" + book.Id);
            ActionResult result = await ExecuteAsync(request);
            if (string.IsNullOrEmpty(result.Msg))
            {
                List<int> ids = JsonConvert.DeserializeObject<List<int>>(result.Result.ToString());
                foreach (int id in ids)
                {
                    if (Book.GetSongById(id) != null)
                    {
                        TodoList.Add(id);
                    }
                }
            }
            return result.Msg;

        }

        /// <summary>
        /// Returns void, so callers cannot await it. TocheckList and CheckCount fill in whenever
        /// the request completes, and CheckCount is left unchanged on failure.
        /// </summary>
        public async void GetToCheck(Book book)
        {
            TocheckList.Clear();
            RestRequest request = NewRestRequest("Organization/GetToCheckWordsWithOrg?Book=" + book.Id);
            ActionResult result = await ExecuteAsync(request);
            if (string.IsNullOrEmpty(result.Msg))
            {
                List<int> ids = JsonConvert.DeserializeObject<List<int>>(result.Result.ToString());
                foreach (int id in ids)
                {
                    HymnSong song = Book.GetSongById(id);
                    if (song != null)
                    {
                        TocheckList.Add(song);
                    }
                }
                CheckCount = TocheckList.Count;
                OnPropertyChanged("CheckCount");
            }
        }

        /// <summary>
        /// A failed request counts as not admin. Show stores that result, so a failure is not
        /// retried on later calls.
        /// </summary>
        private async Task<bool> GetAdmin()
        {
            RestRequest request = NewRestRequest("User/GetAdmin");
            request.AddHeader("Authorization", Global.LoginName);
            ActionResult result = await ExecuteAsync(request);
            if (string.IsNullOrEmpty(result.Msg))
            {
                return bool.Parse(result.Result.ToString());
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region GetSongWord
        /// <summary>
        /// Uses the same route as Upload, but with GET to read the current explanation instead of
        /// saving one.
        /// </summary>
        private async Task<ActionResult> GetSongWord(int imageId)
        {
            RestRequest request;
            request = NewRestRequest($"Org/Save/{imageId}", Method.GET);

            return await ExecuteAsync(request);
        }
        #endregion

        /// <summary>
        /// Returns an empty string on success or on a skipped reload. Otherwise it returns the
        /// server message.
        /// </summary>
        public async Task<string> Show(HymnSong song, bool refresh = false)
        {
            // Reselecting the shown song does nothing unless refresh is true. This keeps unsaved
            // WordsText from being overwritten.
            if (CurrentSong != null && CurrentSong.Id == song.Id && !refresh)
            {
                return "";
            }
            CurrentSong = song;
            // isAdmin acts as a three-state cache: null means the admin flag has not been
            // fetched yet, so GetAdmin is called only once per view model.
            IsModeVisible = isAdmin == true;
            if (isAdmin == null)
            {
                isAdmin = await GetAdmin();
                IsModeVisible = isAdmin == true;
                OnPropertyChanged("IsModeVisible");
            }
            Book book = Book.FindByName(song.BookName);
            if (book != CurrentBook)
            {
                await GetTodo(book);
                CurrentBook = book;
                TotalText = string.Format("{0} 总计 要解释 {1} 个词汇。", CurrentBook.Name, TodoList.Count);
                OnPropertyChanged("TotalText");
                // Not awaited. Show may return before the check list arrives.
                GetToCheck(book);
            }
            ActionResult result = await GetSongWord(song.Id);
            // On failure, CurrentSong has already moved to the new song while WordsText and
            // songWord still hold the previous one.
            if (!string.IsNullOrEmpty(result.Msg)){
                return result.Msg;
            }
            songWord = JsonConvert.DeserializeObject<SongWord>(result.Result.ToString());
            WordsText = songWord.Content;
            InfoText = "";
            // Editor and auditor parts are appended only when present. If both are empty, InfoText
            // stays empty and IsInfoVisible becomes false.
            if (!string.IsNullOrEmpty(songWord.Editor))
            {
                InfoText = InfoText + string.Format("解释人：{0}  ", songWord.Editor);
            }
            if (!string.IsNullOrEmpty(songWord.Auditor))
            {
                InfoText = InfoText + string.Format("审核人：{0}  ", songWord.Auditor);
            }
            IsInfoVisible = !string.IsNullOrEmpty(InfoText);

            OnPropertyChanged("WordsText");
            OnPropertyChanged("InfoText");
            OnPropertyChanged("IsInfoVisible");
            return result.Msg;
        }

        /// <summary>
        /// Does nothing and reports success when no song is shown. The login name is sent as the
        /// Authorization header.
        /// </summary>
        public async Task<string> Check()
        {
            if (CurrentSong == null)
            {
                return "";
            }

            RestRequest request;
            request = NewRestRequest($"User/AddCheck/{CurrentSong.Id}", Method.GET);
            request.AddHeader("Authorization", Global.LoginName);

            ActionResult result = await ExecuteAsync(request);
            if (string.IsNullOrEmpty(result.Msg))
            {
                InfoText = "检查成功。";
                IsInfoVisible = true;
                OnPropertyChanged("InfoText");
                OnPropertyChanged("IsInfoVisible");
            }
            return result.Msg;

        }

        /// <summary>
        /// The version is sent as a quoted If-Match value, for example 7 becomes "7". Callers pass
        /// Version so the save applies to the explanation last shown. The text is posted as a JSON
        /// string body.
        /// </summary>
        public async Task<string> Upload(int imageId, string text, int version)
        {
            RestRequest request;
            request = NewRestRequest($"Org/Save/{imageId}", Method.POST);

            request.AddHeader("If-Match", string.Format("\"{0}\"", version));
            request.AddJsonBody(text);
            request.AddHeader("Authorization", Global.LoginName);

            ActionResult result = await ExecuteAsync(request);
            if (string.IsNullOrEmpty(result.Msg))
            {
                InfoText = "保存成功。";
                IsInfoVisible = true;
                OnPropertyChanged("InfoText");
                OnPropertyChanged("IsInfoVisible");
            }
            return result.Msg;

        }

        /// <summary>
        /// Gives the first to-check song when none is shown. It returns null when the shown song is
        /// not in TocheckList.
        /// </summary>
        public HymnSong GetNextCheck()
        {
            if (TocheckList.Count == 0)
            {
                return null;
            }
            if (CurrentSong == null)
            {
                return TocheckList[0];
            }
            foreach (HymnSong song in TocheckList)
            {
                if (song.Id == CurrentSong.Id)
                {
                    // Wraps around: with three songs and the current one at index 2, the index
                    // becomes 3 and resets to 0.
                    int index = TocheckList.IndexOf(song) + 1;
                    if (index >= TocheckList.Count)
                    {
                        index = 0;
                    }
                    return TocheckList[index];
                }
            }

            return null;
        }
        public HymnSong GetNext()
        {
            if (TodoList.Count == 0)
            {
                return null;
            }
            // IndexOf gives -1 for a song not in the list, so i becomes 0 and the first to-do item
            // is chosen. With ids [5, 8, 9] and current 9, i is 3, which resets to 0, giving song
            // 5.
            int i = TodoList.IndexOf(CurrentSong.Id) + 1;
            if (i < 0 || i >= TodoList.Count)
            {
                i = 0;
            }
            int id = TodoList[i];
            foreach (var song in CurrentBook.Songs)
            {
                if (song.Id == id)
                {
                    return song;
                }
            }
            return null;
        }
    }
}
