/*
 * Reads and writes a local SQLite database of hymn data: score text, lyrics, descriptions, a
 * version record and a title search. Each method opens a connection through SqliteUtils with the
 * shared dbName path and calls Close with that same path. The read methods close in a finally
 * block, while the write methods close after their statements run. Errors are logged, not thrown,
 * and the read methods then return a default: an empty string, int.MaxValue or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hymn.Models;
using Hymn.Utils;
using SQLite;

namespace Hymn
{
    public class OfflineDB
    {
        /// <summary>
        /// Path of the offline database under Settings.PersonalPath, which every method here passes
        /// to both GetConnection and Close.
        /// </summary>
        public static string dbName = System.IO.Path.Combine(Settings.PersonalPath, "data.db");

        #region 查歌词及内容
        /// <summary>
        /// Returns the content of the text row whose id equals song.Id, or an empty string when no
        /// row matches or the read fails. A null song throws inside the try, so it is logged and
        /// also gives an empty string.
        /// </summary>
        public static string GetText(HymnSong song)
        {
            var text = "";

            try
            {
                var common = SqliteUtils.GetConnection(dbName).Query<Models.Offline.Common>($"select [content] from text where id = {song.Id}").FirstOrDefault();

                if (common != null)
                {
                    text = common.Content;
                }
            }
            catch (Exception e)
            {
                LogUtils.Error("从数据库中解析歌谱出错", e);
            }
            finally
            {
                // Runs after both success and failure, so the connection is closed before the
                // method returns.
                SqliteUtils.Close(dbName);
            }
            return text;
        }

        /// <summary>
        /// 保存歌谱
        /// </summary>
        public static void SaveText(int id, string text)
        {
            try
            {
                // Parameters bind in order, so text fills the first placeholder and id the second.
                // If no row has this id, nothing changes, so a row must already exist, for example
                // one made by AddEmptyTexts.
                SqliteUtils.Execute(SqliteUtils.GetConnection(dbName), "update Text set [Content] = ? where Id = ?", new object[] { text, id });
                SqliteUtils.Close(dbName);
            }
            catch (Exception e)
            {
                LogUtils.Error("保存歌谱出错", e);
            }
        }

        /// <summary>
        /// 新诗歌的空歌谱行，在线获取的歌词文本由 SaveText 存入
        /// </summary>
        public static void AddEmptyTexts(IEnumerable<int> ids)
        {
            try
            {
                var sqlite = SqliteUtils.GetConnection(dbName);
                foreach (var id in ids)
                    SqliteUtils.Execute(sqlite, "insert or ignore into text(id, content) values(?, '')", new object[] { id });
                SqliteUtils.Close(dbName);
            }
            catch (Exception e)
            {
                LogUtils.Error("保存歌谱出错", e);
            }
        }

        /// <summary>
        /// Does the same lookup as GetText, but against the lrc table and keyed by a plain id.
        /// </summary>
        public static string GetLrc(int id)
        {
            var text = "";

            try
            {
                var common = SqliteUtils.GetConnection(dbName).Query<Models.Offline.Common>($"select [content] from lrc where id = {id}").FirstOrDefault();

                if (common != null)
                {
                    text = common.Content;
                }
            }
            catch (Exception e)
            {
                LogUtils.Error("从数据库中解析歌词出错", e);
            }
            finally
            {
                SqliteUtils.Close(dbName);
            }
            return text;
        }
        #endregion

        /// <summary>
        /// 获取本地版本
        /// </summary>
        public static int GetLocalVer()
        {
            // When Details is empty or can't be read, int.MaxValue is returned, so no version
            // compared against it is larger.
            var localVer = int.MaxValue;

            try
            {
                // Only the first row of Details is used, and its VersionCode is taken as the local
                // version.
                var details = SqliteUtils.GetConnection(dbName).Query<Models.Offline.Details>("select * from Details").FirstOrDefault();

                if (details != null)
                {
                    localVer = details.VersionCode;
                }
            }
            catch (Exception e)
            {
                LogUtils.Error("从数据库中解析版本信息出错", e);
            }
            finally
            {
                SqliteUtils.Close(dbName);
            }
            return localVer;
        }

        /// <summary>
        /// 按完整词组或单字
        /// </summary>
        /// <param name="keys"></param>
        public static List<HymnSong> Search(List<string> keys)
        {
            var songs = new List<HymnSong>();

            // A null or empty list returns at once without opening the database, and this check is
            // what makes keys[0] below safe to read.
            if (keys == null || keys.Count == 0)
            {
                return songs;
            }

            try
            {
                var sqlite = SqliteUtils.GetConnection(dbName);

                SqliteUtils.Execute(sqlite, $"attach '{Book.dbName}' as Book;");
                SqliteUtils.Execute(sqlite, $"attach '{Personal.dbName}' as Personal;");

                // The first keyword seeds the WHERE clause and argument list, and each further
                // keyword appends one "OR Name LIKE ?" with its argument, so placeholders and
                // arguments always match in count and order. For keys ["a","b"] the filter is
                // "Name LIKE ? OR Name LIKE ?" with "%a%" and "%b%", so a title matching any one
                // keyword is returned. Name and number are aliased to HymnSong's n and No.
                var args = new List<object> { $"%{keys[0]}%" };
                var sql = "select id, number as No, page, Name as n, Name1, Name2, Author, MakeBy, Description, Collected from (select Id, [Number], Page, Name, Name1, Name2, Author, MakeBy, Description, 0 as Collected from Book where Name LIKE ?";
                for (var i = 1; i < keys.Count; i++)
                {
                    sql += " OR Name LIKE ?";
                    args.Add($"%{keys[i]}%");
                }
                // Sorts by Id, highest first. For example, matches with ids 3, 7 and 5 come back
                // as 7, 5, 3, and every row has Collected set to 0.
                sql += ") order by Id desc";

                // If the query throws, the databases are still detached and closed, and an empty
                // list is returned.
                try
                {
                    songs = sqlite.Query<HymnSong>(sql, args.ToArray());
                }
                finally
                {
                    SqliteUtils.Execute(sqlite, "DETACH Book;");
                    SqliteUtils.Execute(sqlite, "DETACH Personal;");
                    SqliteUtils.Close(dbName);
                }
            }
            catch (Exception e)
            {
                LogUtils.Error("搜索出错", e);
            }
            return songs;
        }

        /// <summary>
        /// 按诗歌Id查详情
        /// </summary>
        public static string GetDescription(int id)
        {
            string description = "";

            try
            {
                // Reads the description table by id, and returns an empty string when no row
                // matches or the read fails.
                var common = SqliteUtils.GetConnection(dbName).Query<Models.Offline.Common>($"select [content] from description where id = {id}").FirstOrDefault();

                if (common != null)
                {
                    description = common.Content;
                }
            }
            catch (Exception e)
            {
                LogUtils.Error("从数据库中解析诗歌详情出错", e);
            }
            finally
            {
                SqliteUtils.Close(dbName);
            }
            return description;
        }
    }
}
