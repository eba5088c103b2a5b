/*
 * Keeps per-user book settings (favorite flag and custom order) and favorite song-image records in
 * a local SQLite file, and reconciles them with a REST server. LoadBooks resets every book in
 * Book.AllBooks and then reapplies the stored rows. UpdateBook and the favorite methods write
 * locally first and upload only when the network is available and a login name is set. Sync
 * creates the tables and calls CheckOnline, which reads two stored download timestamps and starts
 * the book and image merges on the main thread. Each merge downloads changes, applies them in one
 * transaction, stores the newest timestamp and then uploads local rows. Every database step opens
 * through SqliteUtils.GetConnection(dbName) and ends with SqliteUtils.Close(dbName).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Hymn.Extensions;
using Hymn.Models;
using Hymn.Utils;
using Hymn.ViewModels;
using Newtonsoft.Json;
using RestSharp;
using SQLite;

namespace Hymn
{
    public class Personal : BaseViewModel
    {
        /// <summary>
        /// Backing field for Default, which creates the instance on its first read and returns the
        /// same object after that.
        /// </summary>
        private static Personal _instance;
        /// <summary>
        /// Local database path, built once from Settings.PersonalPath as data/data.db3. It is
        /// shared by every instance and by the static IsFavorite, so all reads and writes here go
        /// to one file.
        /// </summary>
        public static string dbName = Path.Combine(Settings.PersonalPath, "data", "data.db3");

        public static Personal Default {
            get {
                if (_instance == null) {
                    _instance = new Personal();
                }
                return _instance;
            }
        }

        /// <summary>
        /// NoInlining keeps this and every other method in its own stack frame instead of letting
        /// the JIT fold it into callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadBooks()
        {
            //清空排序数据
            foreach (var book in Book.AllBooks)
            {
                // Every book is reset before the stored rows are read, so a book with no row ends
                // non-favorite with order 99. Books are also left in this reset state when the
                // connection fails.
                book.IsFavorite = false;
                book.CustomOrder = 99;
            }

            var connect = SqliteUtils.GetConnection(dbName);
            if (connect == null)
            {
                // No connection was opened, so there is nothing to close; the books keep the reset
                // values.
                return;
            }

            var fvBooks = connect.Query<FavoriteBook>(Sqls.FavoriteBooksSelect);
            foreach (var fav in fvBooks)
            {
                // Rows whose BookId matches no known book are skipped instead of failing the load.
                var book = Book.FindById(fav.BookId);
                if (book == null) continue;
                // The flag is stored as an integer; only 1 counts as favorite, so 0 or any other
                // value clears it.
                book.IsFavorite = fav.IsFavorite == 1;
                book.CustomOrder = fav.OrderIndex;
            }
            
            SqliteUtils.Close(dbName);
        }

        /// <summary>
        /// Pushes one book's settings to the server. As async void it cannot be awaited, so callers
        /// continue at once and several calls can be in flight together. The response is ignored
        /// and any exception is only logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void UpdateOnline(int bookId, bool isMarked, int customOrder)
        {
            try
            {
                var url = "api/book/custom";
                var request = NewRestRequest(url, Method.POST);
                request.AddJsonBody(new BookCustom()
                {
                    LoginName = Global.LoginName,
                    BookId = bookId,
                    IsMarked = isMarked,
                    CustomOrder = customOrder
                });
                await ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                LogUtils.Error("用户设置上传失败", ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateBook(Book book)
        {
            // The two local statements always run first, even offline: one records the book id for
            // upload, the other saves the flag as 1/0 together with the order. UpdateOnline then
            // runs without being awaited, so this method returns before the POST finishes.
            SqliteUtils.Execute(dbName, string.Format(Sqls.UploadBookCustomHistoryAdd, book.Id));
            SqliteUtils.Execute(dbName, string.Format(Sqls.FavoriteBookSave, book.Id, book.IsFavorite ? 1 : 0, book.CustomOrder));
            if (NetworkUtils.IsAvailable())
            {
                if (!string.IsNullOrEmpty(Global.LoginName))
                {
                    UpdateOnline(book.Id, book.IsFavorite, book.CustomOrder);
                }
            }
        }

        /// <summary>
        /// Downloads book settings relative to ts and merges them into the local table. It then
        /// uploads every local row back through UpdateOnline. It is async void, so CheckOnline
        /// cannot wait for it or learn whether it succeeded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CheckBooksOnline(long ts)
        {
            try
            {
                // Tracks the largest server timestamp. For records stamped 5, 9 and 7 it ends at
                // 9, and only that value is stored as the next download point.
                long timestamp = 0;
                
                var url = $"api/book/custom/{ts}";
                var request = NewRestRequest(url, Method.GET);
                request.AddHeader("X-Valronex-Username", Global.LoginName);
                var result = await ExecuteAsync(request);
                // An empty Msg is treated as success; any message skips both the merge and the
                // upload step.
                if (string.IsNullOrEmpty(result.Msg))
                {
                    var books = JsonConvert.DeserializeObject<List<BookCustom>>(result.Result.ToString());
                    if(books!=null)
                    {
                        var sqls = new List<string>();
                        foreach (var book in books)
                        {
                            if (timestamp < book.Timestamp)
                            {
                                timestamp = book.Timestamp;
                            }

                            sqls.Add(string.Format(Sqls.FavoriteBookAddOrUpdate, new object[]
                            {
                                book.BookId, book.IsMarked ? 1 : 0, book.CustomOrder, book.Timestamp
                            }));
                        }

                        if (sqls.Count > 0)
                        {
                            //自动导入
                            sqls.Insert(0, Sqls.FavoriteBooksCreate);   //若表不存在，则自动创建
                            var connect = SqliteUtils.GetConnection(dbName);
                            if (connect == null)
                            {
                                // Returning here skips LoadBooks and the upload loop below.
                                return;
                            }
                            try
                            {
                                // When every record carries timestamp 0, the remove and timestamp
                                // statements are left out, so the next check asks again from the
                                // same point.
                                if (timestamp > 0)
                                {
                                    sqls.Add(Sqls.FavoriteBookRemove);
                                    sqls.Add(string.Format(Sqls.SettingsSetTimestamp, timestamp));
                                }
                                // Running all statements in one transaction keeps the rows and the
                                // stored timestamp together. If one statement throws, nothing is
                                // committed, the error is logged, and LoadBooks still runs against
                                // the unchanged table.
                                connect.BeginTransaction();
                                foreach (var sql in sqls)
                                {
                                    SqliteUtils.Execute(connect, sql);
                                } 
                                connect.Commit();
                            }
                            catch (Exception ex)
                            {
                                LogUtils.Error("导入/更新离线存储失败", ex);
                            }
                            SqliteUtils.Close(dbName);
                            //使更改生效
                            LoadBooks();
                        }
                    }

                    // This upload step also runs when the server returned no list. It sends every
                    // row returned by FavoriteBookSelect, not only the rows that changed.
                    var localConnect = SqliteUtils.GetConnection(dbName);
                    if (localConnect == null)
                    {
                        return;
                    }
                    var list = localConnect.Query<FavoriteBook>(Sqls.FavoriteBookSelect);
                    SqliteUtils.Close(dbName);
                    foreach (var item in list)
                    {
                        // Each call is fire-and-forget, so these POSTs overlap and their failures
                        // are only logged.
                        UpdateOnline(item.BookId, item.IsFavorite==1, item.OrderIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtils.Error("导入/更新离线存储失败", ex);
            }
        }

        /// <summary>
        /// Returns the server's image records relative to ts. It returns null on a server message,
        /// on an exception, or when the body deserializes to null, and CheckImagesOnline treats
        /// null as a failed download.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<List<FavoriteImage>> GetImagesFromServer(int ts)
        {
            try
            {
                var url = $"api/image/collection/{ts}";
                var request = NewRestRequest(url, Method.GET);
                request.AddHeader("X-Valronex-Username", Global.LoginName);
                var result = await ExecuteAsync(request);
                if (string.IsNullOrEmpty(result.Msg))
                {
                    return JsonConvert.DeserializeObject<List<FavoriteImage>>(result.Result.ToString());
                }
            }
            catch (Exception ex)
            {
                LogUtils.Error("歌本图片下载失败", ex);
            }
            return null;
        }

        /// <summary>
        /// Posts one favorite image and returns the server's Msg, or null after an exception. Both
        /// callers shown await the call but discard the value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<string> SaveImageOnline(int imageId, string imageCode, int collectionId,int localTimestamp)
        {
            try
            {
                var url = "api/image/add";
                var request = NewRestRequest(url, Method.POST);
                request.AddJsonBody(new FavoriteImage()
                {
                    LoginName = Global.LoginName,
                    ImageId = imageId,
                    ImageCode = imageCode,
                    CollectionId= collectionId,
                    LocalTimestamp= localTimestamp
                });
                var result =await ExecuteAsync(request);
                return result.Msg;
            }
            catch (Exception ex)
            {
                LogUtils.Error("歌本图片设置上传失败", ex);
            }
            return null;
        }

        /// <summary>
        /// Same request shape as SaveImageOnline but sent to the delete endpoint; CollectionId is
        /// not set, so it goes out as 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<string> DeleteImageOnline(int imageId, string imageCode, int localTimestamp)
        {
            try
            {
                var url = "api/image/delete";
                var request = NewRestRequest(url, Method.POST);
                request.AddJsonBody(new FavoriteImage()
                {
                    LoginName = Global.LoginName,
                    ImageId = imageId,
                    ImageCode = imageCode,
                    LocalTimestamp = localTimestamp
                });
                var result = await ExecuteAsync(request);
                return result.Msg;
            }
            catch (Exception ex)
            {
                LogUtils.Error("歌本图片设置上传失败", ex);
            }
            return null;
        }

        /// <summary>
        /// One image record, shared by the local query results and the JSON exchanged with the
        /// server.
        /// </summary>
        public class FavoriteImage
        {
            public int ImageId { get; set; }

            public string ImageCode { get; set; }

            public int CollectionId { get; set; }

            public bool IsDeleted { get; set; }

            /// <summary>
            /// Maps to the column lt when read through SQLite queries; it holds the time of the
            /// user's local change and decides which side wins during a merge.
            /// </summary>
            [Column("lt")]
            public int LocalTimestamp { get; set; }

            /// <summary>
            /// 上传/下载 时间戳
            /// </summary>
            [Column("ut")]
            public int UploadTimestamp { get; set; }
            
            /// <summary>
            /// Only filled when the record is sent to the server; local rows leave it null.
            /// </summary>
            public string LoginName { get; set; }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: a'b becomes
        /// a''b. A null value stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Merges server image records into the local table, then uploads local rows that have
        /// UploadTimestamp 0. The callback gets false when the download fails or the transaction
        /// fails, and true otherwise. If the first connection cannot be opened, the method returns
        /// without invoking the callback.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async void CheckImagesOnline(int ts, Action<bool> callback = null)
        {
            var merged = true;
            try
            {
                var connect = SqliteUtils.GetConnection(dbName);
                if (connect == null)
                {
                    return;
                }

                // If the query below throws, this stays empty, so every server record is treated
                // as new and nothing is uploaded.
                List<FavoriteImage> localImages = new List<FavoriteImage>() ;
                try
                {
                    localImages = connect.Query<FavoriteImage>(Sqls.FavoriteImageSelect);
                }
                catch (Exception ex)
                {
                    LogUtils.Error("导入离线书本图片记录失败", ex);
                }
                finally
                {
                    SqliteUtils.Close(dbName);
                }

                try
                {
                    //获取线上数据
                    var images = await GetImagesFromServer(ts);
                    // A failed download reports false and returns early, so the upload loop at the
                    // end does not run.
                    if (images==null)
                    {
                        callback?.Invoke(false);
                        return;
                    }
                    var timestamp = 0L;
                    var sqls = new List<string>();
                    // Each server record is matched to at most one local row, then inserted,
                    // deleted, updated or ignored as statements added to the batch.
                    foreach (var image in images)
                    {
                        if (image.UploadTimestamp > timestamp)
                        {
                            timestamp = image.UploadTimestamp;
                        }

                        FavoriteImage localImage = null;
                        foreach (var local in localImages)
                        {
                            // Records with a non-zero ImageId match on ImageId; records with
                            // ImageId 0 match on ImageCode. Both cases also need the same
                            // CollectionId, so a server record {ImageId 0, code x, collection 2}
                            // does not match a local row with code x in collection 3 and is
                            // treated as new.
                            if (image.ImageId != 0 && image.ImageId == local.ImageId)
                            {
                                if (image.CollectionId == local.CollectionId)
                                {
                                    localImage = local;
                                    break;
                                }
                            }
                            else if (image.ImageId == 0 && image.ImageCode.Equals(local.ImageCode))
                            {
                                if (image.CollectionId == local.CollectionId)
                                {
                                    localImage = local;
                                    break;
                                }
                            }
                        }

                        if (localImage == null)
                        {
                            // A record that is unknown locally and already deleted on the server
                            // is not inserted.
                            if (!image.IsDeleted)
                            {
                                sqls.Add(string.Format(Sqls.FavoriteImageAddOrUpdate, new object[]
                                {
                                    image.ImageId, EscapeSql(image.ImageCode), image.CollectionId, image.IsDeleted ? 1 : 0, image.LocalTimestamp,
                                    image.UploadTimestamp
                                }));
                                LogUtils.Debug($"插入离线书本图片记录:{image.ImageId}");
                            }
                            else
                            {
                                LogUtils.Debug($"线上书本图片记录已删除:{image.ImageId}");
                            }
                        }
                        else
                        {
                            // The server version wins only when its LocalTimestamp is at least the
                            // local one. With server 100 and local 120 the local row is kept and,
                            // if never uploaded, is pushed by the loop below.
                            if (image.LocalTimestamp >= localImage.LocalTimestamp)
                            {
                                if (image.IsDeleted)
                                {
                                    // Setting the upload time on the in-memory row keeps the
                                    // upload loop from sending this row back, since the server
                                    // version has already been applied.
                                    localImage.UploadTimestamp = image.UploadTimestamp;
                                    if (image.ImageId != 0)
                                    {
                                        sqls.Add(string.Format(Sqls.FavoriteImageDelete, image.ImageId));
                                    }
                                    else
                                    {
                                        // The closing quote is appended here, and EscapeSql
                                        // doubles any quote inside the code so the literal cannot
                                        // end early.
                                        sqls.Add(Sqls.FavoriteImageDeleteByCode + EscapeSql(image.ImageCode) + "'");
                                    }

                                    LogUtils.Debug($"离线书本图片记录已被线上刪除:{image.ImageId}, {image.ImageCode}");
                                }
                                else
                                {
                                    // Same reason as the deleted branch: marking the row as
                                    // uploaded in memory keeps the server's version from being
                                    // sent back.
                                    localImage.UploadTimestamp = image.UploadTimestamp;
                                    if (image.ImageId != 0)
                                    {
                                        sqls.Add(string.Format(Sqls.FavoriteImageUpdate,
                                            new object[]{image.CollectionId, image.LocalTimestamp,image.UploadTimestamp,image.ImageId}));
                                    }
                                    else
                                    {
                                        sqls.Add(string.Format(Sqls.FavoriteImageUpdateByCode,
                                            new object[] { image.CollectionId, image.LocalTimestamp, image.UploadTimestamp, EscapeSql(image.ImageCode) }));
                                    }

                                    LogUtils.Debug($"离线书本图片记录被线上更改:{image.ImageId}, {image.ImageCode}");
                                }
                            }
                        }
                    }

                    if (sqls.Count > 0)
                    {
                        //自动导入
                        connect = SqliteUtils.GetConnection(dbName);
                        try
                        {
                            // With every record at timestamp 0, the stored download point for
                            // images stays unchanged.
                            if (timestamp > 0)
                            {
                                sqls.Add(Sqls.FavoriteImageRemove);
                                sqls.Add(string.Format(Sqls.SettingsSetTimestampForImages, timestamp));
                            }

                            // All statements run in one transaction so the download point is only
                            // advanced together with the merged rows; an exception is logged, the
                            // connection is closed without a commit and the callback gets false.
                            connect.BeginTransaction();
                            foreach (var sql in sqls)
                            {
                                SqliteUtils.Execute(connect, sql);
                            }

                            connect.Commit();
                        }
                        catch (Exception ex)
                        {
                            LogUtils.Error("导入/更新离线书本图片记录失败", ex);
                            merged = false;
                        }

                        SqliteUtils.Close(dbName);
                    }
                }
                catch (Exception ex)
                {
                    // A download or merge exception is logged but leaves merged true, and the
                    // upload loop still runs.
                    LogUtils.Error("书本图片记录下载失败", ex);
                }
                
                // Rows with UploadTimestamp 0 are uploaded one at a time with await. Deleted rows
                // go to the delete endpoint and all others to the save endpoint. The local upload
                // time is not changed here.
                foreach (var item in localImages)
                {
                    if (item.UploadTimestamp == 0)
                    {
                        if (item.IsDeleted)
                        {
                            await DeleteImageOnline(item.ImageId, item.ImageCode, item.LocalTimestamp);
                            LogUtils.Debug($"离线书本图片待删除的记录上传至线上:{item.ImageId}, {item.ImageCode}");
                        }
                        else
                        {
                            await SaveImageOnline(item.ImageId, item.ImageCode, item.CollectionId, item.LocalTimestamp);
                            LogUtils.Debug($"离线书本图片待保存的记录上传至线上:{item.ImageId}, {item.ImageCode}");
                        }
                    }
                }

                localImages = null;
            }
            catch (Exception ex)
            {
                // Any exception in the upload loop is logged, and the callback still receives the
                // merge result.
                LogUtils.Error("书本图片记录上传失败", ex);
            }

            callback?.Invoke(merged);
        }

        /// <summary>
        /// Starts both merges only when the network is available and a login name is set. In every
        /// other case, including a failed connection, it returns without invoking the callback.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckOnline(Action<bool> callback = null)
        {
            //判断是否在线，以及是否需要从服务器上下载信息
            if (NetworkUtils.IsAvailable())
            {
                if (!string.IsNullOrEmpty(Global.LoginName))
                {
                    var connect = SqliteUtils.GetConnection(dbName);
                    if (connect == null)
                    {
                        return;
                    }

                    // Both timestamps default to 0, so missing metadata or a failed read makes the
                    // merges download from 0. When a value fails int.Parse, the loop stops but
                    // keeps the values parsed before it.
                    var ts = 0;
                    var imageTs = 0;
                    try
                    {
                        var metadatas = connect.Query<Metadata>(Sqls.SettingsGetTimestamp);
                        foreach (var m in metadatas)
                        {
                            // Names are compared after ToLower, so any letter case of
                            // imagetimestamp or timestamp matches.
                            if (m.Name.ToLower().Equals("imagetimestamp"))
                            {
                                imageTs = int.Parse(m.Value);
                            }
                            else if (m.Name.ToLower().Equals("timestamp"))
                            {
                                ts = int.Parse(m.Value);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtils.Error("读取数据库所有表失败", ex);
                    }
                    finally
                    {
                        SqliteUtils.Close(dbName);
                    }

                    /// 检查个人设置
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // Both merges are async void and start back to back without awaiting, so
                        // they run interleaved. Only the image merge receives the callback, so the
                        // result reflects images alone.
                        CheckBooksOnline(ts);
                        CheckImagesOnline(imageTs, callback);
                    });
                }
            }
        }

        /// <summary>
        /// Needs both an available network and Global.IsLogin; otherwise the callback is never
        /// invoked. If table creation fails, the error is logged and CheckOnline still runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Sync(Action<bool> callback)
        {
            if (NetworkUtils.IsAvailable() && Global.IsLogin)
            {
                try
                {
                    var connect = SqliteUtils.GetConnection(dbName);
                    SqliteUtils.Execute(connect, Sqls.SettingsCreate);

                    SqliteUtils.Execute(connect, Sqls.UploadFavoriteBookCreate);
                    SqliteUtils.Close(dbName);
                }
                catch (Exception ex)
                {
                    LogUtils.Error("同步失败", ex);
                }

                CheckOnline(callback);
            }
            
        }

        /// <summary>
        /// Returns false when the lookup throws. Online songs are looked up by Id, all others by
        /// ImageCode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsFavorite(HymnSong song)
        {
            var fav = false;
            try
            {
                var connect = SqliteUtils.GetConnection(dbName);

                if (song.IsOnline)
                {
                    fav = SqliteUtils.Check(connect, string.Format(Sqls.IsFavoriteById, song.Id));
                }
                else
                {
                    fav = SqliteUtils.Check(connect, string.Format(Sqls.IsFavorite, song.ImageCode.SqlParam()));
                }
                SqliteUtils.Close(dbName);
            }
            catch (Exception ex)
            {
                LogUtils.Error("IsFavorite()", ex);
            }
            
            return fav;
        }

        /// <summary>
        /// Updates the song's row if one exists and inserts it otherwise, stamping it with the
        /// current time. The same time is sent to the server, so CheckImagesOnline can compare
        /// LocalTimestamp values across devices. The result reflects only the local write; an
        /// upload failure is logged inside SaveImageOnline and leaves it unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> AddFavorite(HymnSong song, int collectionId)
        {
            var updated = false;
            try
            {
                var connect = SqliteUtils.GetConnection(dbName);

                var time = DateUtils.GetTimestamp();
                if (song.IsOnline)
                {
                    if (SqliteUtils.Check(connect, string.Format(Sqls.IsFavoriteById, song.Id)))
                    {
                        updated = SqliteUtils.Execute(connect, string.Format(Sqls.FavoriteImageModifyById, collectionId, time, song.Id));
                    }
                    else
                    {
                        updated = SqliteUtils.Execute(connect, string.Format(Sqls.FavoriteImageAdd, song.Id, collectionId, time));
                    }
                }
                else
                {
                    if(SqliteUtils.Check(connect, string.Format(Sqls.IsFavorite, song.ImageCode.SqlParam())))
                    {
                        updated = SqliteUtils.Execute(connect, string.Format(Sqls.FavoriteImageModify, collectionId, time, song.ImageCode.SqlParam()));
                    }
                    else
                    {
                        updated = SqliteUtils.Execute(connect, string.Format(Sqls.FavoriteImageAddByCode, song.ImageCode.SqlParam(), collectionId, time));
                    }
                }
                SqliteUtils.Close(dbName);

                if (NetworkUtils.IsAvailable())
                {
                    if (!string.IsNullOrEmpty(Global.LoginName))
                    {
                        // song.Id is sent together with the ImageCode for every song, whichever
                        // lookup was used locally.
                        await SaveImageOnline(song.Id, song.ImageCode, collectionId, time);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtils.Error("AddFavorite()", ex);
            }
            
            return updated;
        }

        /// <summary>
        /// Writes the deletion with the current time through the MarkDeleted statements and then
        /// sends the same time to the server. The result reflects only the local statement.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> DeleteFavorite(Models.HymnSong song)
        {
            var deleted = false;
            try
            {
                var connect = SqliteUtils.GetConnection(dbName);

                var time = DateUtils.GetTimestamp();
                if (song.IsOnline)
                {
                    deleted = SqliteUtils.Execute(connect, string.Format(Sqls.FavoriteImageMarkDeletedById, time, song.Id));
                }
                else
                {
                    deleted = SqliteUtils.Execute(connect, string.Format(Sqls.FavoriteImageMarkDeleted, time, song.ImageCode.SqlParam()));
                }
                SqliteUtils.Close(dbName);

                if (NetworkUtils.IsAvailable())
                {
                    if (!string.IsNullOrEmpty(Global.LoginName))
                    {
                        await DeleteImageOnline(song.Id, song.ImageCode, time);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtils.Error("DeleteFavorite()", ex);
            }
            
            return deleted;
        }
    }
}
