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
        /// <summary>
        /// Posts the pairing of two page images with the source music id, recorded under the
        /// current login name.
        /// </summary>
        public async Task<ActionResult> MatchMusic(int destImageId, int srcImageId, int srcMusicId)
        {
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
            string strSql = @"select m.*,d.book_id as dest_book_id,d.page as dest_page,s.book_id as src_book_id,s.page as src_page,
d.image_url as dest_url, m.image_id1 as ImageId1, s.image_url as src_url, m.image_id2 as ImageId2, m.qupu,m.opern,m.memo 
from match_same_music m 
inner join image d on d.id==m.image_id1 and d.book_id==?
inner join image s on s.id==m.image_id2 and s.book_id==?
order by m.image_id1,m.qupu,m.opern,m.memo";
            object[] args = { destBook.Id, srcBook.Id };
            // An Id of 0 means "all source books": the source book filter and its argument are
            // both dropped, so the placeholder count still matches args.
            if (srcBook.Id == 0)
            {
                strSql = @"select m.*,d.book_id as dest_book_id,d.page as dest_page,s.book_id as src_book_id,s.page as src_page,
d.image_url as dest_url, m.image_id1 as ImageId1, s.image_url as src_url, m.image_id2 as ImageId2, m.qupu,m.opern,m.memo 
from match_same_music m 
inner join image d on d.id==m.image_id1 and d.book_id==?
inner join image s on s.id==m.image_id2
order by m.image_id1,m.qupu,m.opern,m.memo";
                args = new object[] { destBook.Id };
            }
            var matchResults = SqliteUtils.GetConnection(Book.dbName).Query<MatchResult>(strSql, args);
            // This relies on the query's order by image_id1: the first row of each destination
            // image gets the lighter colour and the following rows the darker one.
            int destImageId = 0;
            foreach (var result in matchResults)
            {
                result.BookName1 = destBook.Name;
                if (srcBook.Id == 0) //查找全部时目标折页渲染的背景色不同
                {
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
            // SQLite-net's Query returns a fully read list, so the connection can be closed before
            // the results are returned.
            SqliteUtils.Close(Book.dbName);
            return matchResults;
        }
    }
}
