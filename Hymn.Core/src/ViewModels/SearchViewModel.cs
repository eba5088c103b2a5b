/*
 * Searches hymn songs in one of three sources and collects the matches into an observable result
 * list. The two-argument Search splits the text into Keys and clears SearchResult. Type 1 matches
 * lyrics in the local SQLite book database, type 2 asks OfflineDB, and type 3 posts Keys to a
 * remote endpoint through the parameterless Search. Each search returns an empty string on success
 * or an error message. GetText fetches an image resource by id.
 */
using Hymn.Models;
using Hymn.Utils;
using Newtonsoft.Json;
using RestSharp;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Hymn.ViewModels
{
    public class SearchViewModel : BaseViewModel
    {
        public ObservableCollection<HymnSong> SearchResult { get; private set; }
        public List<string> Keys { get; private set; }

        public SearchViewModel()
        {
            SearchResult = new ObservableCollection<HymnSong>();
            Keys = new List<string>();
        }

        /// <summary>
        /// Adds to SearchResult without clearing it, so a direct call appends to earlier results;
        /// the two-argument overload clears first.
        /// </summary>
        public async Task<string> Search()
        {
            var request = NewRestRequest("api/favorite", Method.POST);
            request.AddHeader("LoginName", Global.LoginName);
            request.AddJsonBody(Keys);
            var result = await ExecuteAsync(request);

            // 代表沒有發生例外
            if (string.IsNullOrEmpty(result.Msg))
            {
                string json = result.Result.ToString();
                var songs = JsonConvert.DeserializeObject<List<HymnSong>>(json);

                foreach (var song in songs)
                {
                    // Remote songs are kept only when their book name matches a locally known
                    // book.
                    if (Book.FindByName(song.BookName) != null)
                        SearchResult.Add(song);
                }
            }

            // An empty Msg means success; otherwise the message goes back to the caller.
            return result.Msg;
        }

        public async Task<string> Search(string searchText, int type)
        {
            if (string.IsNullOrEmpty(searchText)) return string.Empty;

            var keys = searchText.Replace('　', ' ').Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            Keys.Clear();
            foreach (var key in keys) Keys.Add(key);

            SearchResult.Clear();

            // Any type other than 1, 2 or 3 leaves SearchResult empty and returns an empty string.
            if (type == 1)
            {
                try
                {
                    var db = SqliteUtils.GetConnection(Book.dbName);
                    var lyricSql = "";
                    foreach (var key in Keys)
                    {
                        // Single quotes are doubled because each key is placed inside a quoted SQL
                        // literal. '$' is the ESCAPE character of the LIKE below, so '$' becomes
                        // "$$" and a literal '%' "$%".
                        var escapedKey = key.Replace("$", "$$").Replace("'", "''").Replace("%", "$%").Trim();
                        // Keys that become empty after trimming add no condition; the rest are
                        // joined with AND, so a song must contain every key.
                        if (string.IsNullOrEmpty(escapedKey)) continue;
                        if (string.IsNullOrEmpty(lyricSql))
                            lyricSql = $"([Lyric] LIKE '%{escapedKey}%' ESCAPE '$')";
                        else
                            lyricSql += $" AND ([Lyric] LIKE '%{escapedKey}%' ESCAPE '$')";
                    }
                    var sql = $@"SELECT * FROM HymnSong WHERE {lyricSql}";

                    // The personal database is attached for the length of the query and detached
                    // after it, also when the query fails.
                    SqliteUtils.Execute(db, $"ATTACH '{Personal.dbName}' AS Personal;");

                    try
                    {
                        foreach (var song in db.Query<HymnSong>(sql))
                        {
                            // The book name is filled in from the book table, and songs whose
                            // BookId matches no known book are skipped.
                            var book = Book.FindById(song.BookId);
                            if (book == null) continue;

                            song.BookName = book.Name;
                            SearchResult.Add(song);
                        }
                    }
                    finally
                    {
                        SqliteUtils.Execute(db, "DETACH Personal");
                        SqliteUtils.Close(Book.dbName);
                    }
                }
                catch (Exception ex)
                {
                    // Songs added before the failure stay in SearchResult.
                    LogUtils.Error("搜尋資料庫錯誤", ex);
                    return "搜尋資料庫錯誤";
                }
            }
            else if (type == 2)
            {
                foreach (var song in OfflineDB.Search(Keys))
                {
                    SearchResult.Add(song);
                }
            }
            else if (type == 3)
            {
                // Keys are already set and SearchResult is cleared at this point, so the remote
                // search starts from an empty list.
                return await Search();
            }

            return string.Empty;
        }

        public async Task<ActionResult> GetText(int imageId)
        {
            var request = NewRestRequest($"api/Image/{imageId}", Method.GET);
            return await ExecuteAsync(request);
        }
    }
}
