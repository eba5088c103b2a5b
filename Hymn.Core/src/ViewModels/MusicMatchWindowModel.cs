/*
 * Backs the same-tune matching window by loading what is known about one source song and sending
 * new tune matches to the server. InitMatchResultAsync resolves the song's book and music file. It
 * then walks the books in order through Search, looking for a stored match whose source side is
 * this song, and turns the first hit into a one-song HymnProgram. Search reads match pairs from
 * the local SQLite database and gives each row a color value. AddMatchAsync passes a chosen pair's
 * ids to MatchMusic, which posts them with the login name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Hymn.Models;
using Hymn.Utils;
using RestSharp;

namespace Hymn.ViewModels
{
    public class MusicMatchWindowModel : BaseViewModel
    {
        public ObservableCollection<Book> SourceBooks { get; set; }
        private List<string> Names;

        #region 同曲匹配窗口
        /// <summary>
        /// The song whose tune is matched, set by the window's opener.
        /// </summary>
        public HymnSong SrcSong { get; set; }
        public string SrcBook { get; private set; }
        /// <summary>
        /// The song's MP3 in the data folder (it may not be downloaded yet).
        /// </summary>
        public Uri SrcTrack { get; private set; }
        /// <summary>
        /// Where the song's tune was matched before, or null.
        /// </summary>
        public HymnProgram ExpectedHymnProgram { get; private set; }

        /// <summary>
        /// The destination song's id becomes the destination image id, and the source song supplies
        /// both its id and its GId, the latter as the music id.
        /// </summary>
        public Task<ActionResult> AddMatchAsync(MatchResult match)
        {
            return MatchMusic(match.DestSong.Id, match.SrcSong.Id, match.SrcSong.GId);
        }

        /// <summary>
        /// Reads the song's book, music file and earlier match (its row on the source side of
        /// Search in any destination book).
        /// </summary>
        public Task InitMatchResultAsync()
        {
            if (SrcSong == null)
                return Task.CompletedTask;
            var srcBook = Book.FindById(SrcSong.BookId);
            SrcBook = srcBook?.Name;
            var path = SrcSong.SearchMusicPath(true);
            // A path found by SearchMusicPath is used if present; otherwise the expected location
            // from the song's GId is used, so SrcTrack is set even when no file exists yet.
            // GetFullPath makes the path absolute, which the Uri constructor needs.
            SrcTrack = new Uri(System.IO.Path.GetFullPath(string.IsNullOrEmpty(path) ? Global.GetMusicPath(SrcSong.GId) : path));
            MatchResult found = null;
            foreach (var book in Book.AllBooks)
            {
                // With no source book the loop ends on its first pass and nothing is found;
                // otherwise it stops at the first book whose match rows include this song on the
                // source side (ImageId2).
                if (srcBook == null || (found = Search(book, srcBook).Find(r => r.ImageId2 == SrcSong.Id)) != null)
                    break;
            }
            var dest = found == null ? null : Book.GetSongById(found.ImageId1);
            var destBook = dest == null ? null : Book.FindById(dest.BookId);
            if (destBook != null)
            {
                ExpectedHymnProgram = new HymnProgram();
                // SongNumber is the song's 1-based position in its book, e.g. index 4 gives "5".
                ExpectedHymnProgram.Songs.Add(new HymnProgramSong { Book = destBook.Name, SongNumber = (destBook.Songs.IndexOf(dest) + 1).ToString() });
                OnPropertyChanged(nameof(ExpectedHymnProgram));
            }
            return Task.CompletedTask;
        }
        #endregion
        public async Task<ActionResult> MatchMusic(int destImageId, int srcImageId, int srcMusicId)
        {
            // The body carries the logged-in user's name with the three ids, and the outcome comes
            // back from ExecuteAsync as an ActionResult.
            var request = NewRestRequest("user/match/same/music", Method.POST);
            request.AddJsonBody(new MatchSameMusic()
            {
                LoginName = Global.LoginName,
                DestImageId = destImageId,
                SrcImageId = srcImageId,
                SrcMusicId = srcMusicId
            });
            return await ExecuteAsync(request);
        }
        public List<MatchResult> Search(Book destBook, Book srcBook)
        {
            // Song a is the destination side (image_id1) and song b the source side (image_id2).
            // The two ? placeholders bind in order to destBook.Id and srcBook.Id and filter each
            // side by its book through the image table. Book k supplies the source song's book
            // name.
            string strSql = @"select m.image_id1 as aid,a.No as ano,a.mt as amt,a.a as aa,a.n as an,
m.image_id2 as bid,b.No as bno,b.mt as bmt,b.a as ba,b.n as bn,k.Name as name,b.GId as gid
from match_same_music m 
inner join HymnSong a on a.Id==m.image_id1
inner join HymnSong b on b.Id==m.image_id2
inner join Book k on k.Id==b.bookid
inner join image d on d.id==m.image_id1 and d.book_id==?
inner join image s on s.id==m.image_id2 and s.book_id==?
order by m.image_id1,m.qupu,m.opern,m.memo";
            object[] args = { destBook.Id, srcBook.Id };
            // A source book id of 0 means all books: the source-side book filter is dropped and
            // only the destination id is bound.
            if (srcBook.Id == 0)
            {
                strSql = @"select m.image_id1 as aid,a.No as ano,a.mt as amt,a.a as aa,a.n as an,
m.image_id2 as bid,b.No as bno,b.mt as bmt,b.a as ba,b.n as bn,k.Name as name,b.GId as gid
from match_same_music m 
inner join HymnSong a on a.Id==m.image_id1
inner join HymnSong b on b.Id==m.image_id2
inner join Book k on k.Id==b.bookid
inner join image d on d.id==m.image_id1 and d.book_id==?
inner join image s on s.id==m.image_id2
order by m.image_id1,m.qupu,m.opern,m.memo";
                args = new object[] { destBook.Id };
            }
            var matchResults = SqliteUtils.GetConnection(Book.dbName).Query<MatchResult>(strSql, args);
            int destImageId = 0;
            foreach (var result in matchResults)
            {
                result.BookName1 = destBook.Name;
                if (srcBook.Id == 0) //查找全部时目标折页渲染的背景色不同
                {
                    // Rows are ordered by image_id1, so matches for one destination song are
                    // adjacent. The first row of each run gets #ecfde2 and the rest get #bdf0c8,
                    // e.g. ImageId1 values 5, 5, 7 get #ecfde2, #bdf0c8, #ecfde2.
                    if (destImageId != result.ImageId1)
                    {
                        destImageId = result.ImageId1;
                        result.ForegroundColor = "#ecfde2";
                    }
                    else
                    {
                        result.ForegroundColor = "#bdf0c8";
                    }
                }
                else
                {
                    result.ForegroundColor = "#bdf0c8";
                }
            }
            // The connection is closed only after all rows have been read and annotated.
            SqliteUtils.Close(Book.dbName);
            return matchResults;
        }
    }
}
