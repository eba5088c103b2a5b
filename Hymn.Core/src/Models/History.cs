/*
 * Keeps the song history in the song_history table and mirrors it in the shared static All
 * collection, newest first. Load rebuilds All from the table. AddToHistory removes any earlier
 * entry for the same song from both the table and All, then puts the new one on top. Clear empties
 * both.
 */
using SQLite;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Hymn.Utils;
using Hymn.Extensions;

namespace Hymn.Models {
    public class History {
        /// <summary>
        /// Shared by all callers; as an ObservableCollection it raises a change notification for
        /// each Add, RemoveAt, Insert and Clear below.
        /// </summary>
        public static ObservableCollection<History> All;

        static History() { All = new ObservableCollection<History>(); }
        public int Id { get; set; }
        public int No { get; set; }

        [Column("n")]
        public string Name { get; set; }


        [Column("bn")]
        public string BookName { get; set; }


        [Column("mt")]
        public string MultiTag { get; set; }


        [Column("a")]
        public bool IsAddendum { get; set; }


        [Column("t")]
        public string Time { get; set; }
        /// <summary>
        /// The first ten characters of Time are its yyyy/MM/dd part; a null Time, or one shorter
        /// than ten characters, throws here.
        /// </summary>
        public string Time2 { get { return Time.Substring(0, 10); } }

        public static void Load() {
            All.Clear();
            try {
                // t is written as zero-padded yyyy/MM/dd HH:mm:ss, so sorting the text in
                // descending order puts the newest entry first.
                var result = SqliteUtils.GetConnection(Personal.dbName).Query<History>(@"select * from song_history order by t desc");
                All.Clear();
                foreach (var item in result) {
                    All.Add(item);
                }
                SqliteUtils.Close(Personal.dbName);
            } catch (Exception ex) {
                LogUtils.Error("An error occured while loading history", ex);
            }
        }
        public static void AddToHistory(HymnSong song) {
            History item;
            DateTime dt = DateTime.Now;
            string time = dt.ToString("yyyy/MM/dd HH:mm:ss");

            // Deleting the same song first leaves one row per song, so replaying a song moves it
            // to the top instead of adding a duplicate.
            SqliteUtils.Execute(Personal.dbName, @"delete from song_history where bn = ? and n = ? and no = ? and mt = ? and a = ?", song.BookName, song.Name, song.No, song.MultiTag, song.IsAddendum ? 1 : 0);

            SqliteUtils.Execute(Personal.dbName, @"insert into song_history (bn, n, no, mt, a, t, ts) values (?, ?, ?, ?, ?, ?, ?)", song.BookName, song.Name, song.No, song.MultiTag, song.IsAddendum ? 1 : 0, time, DateUtils.GetTimestamp());

            item = new History();
            item.Name = song.Name;
            item.No = song.No;
            item.MultiTag = song.MultiTag;
            item.IsAddendum = song.IsAddendum;
            item.BookName = song.BookName;
            item.Time = time;

            if (All.Count > 0) {
                // Walks backwards so that RemoveAt does not shift entries that are still to be
                // checked.
                for (int i = All.Count - 1; i >= 0; i--) {
                    var entry = All[i];
                    // The same match as the SQL delete, so list and table keep the same entries.
                    if (entry.BookName.Equals(song.BookName)
                        && entry.Name == song.Name
                        && entry.No == song.No
                        && entry.MultiTag.Equals(song.MultiTag)
                        && entry.IsAddendum == song.IsAddendum) {
                        All.RemoveAt(i);
                    }
                }
            }
            // Index 0 holds the newest entry, matching the order Load produces.
            All.Insert(0, item);
        }

        public static void Clear() {
            SqliteUtils.Execute(Personal.dbName, @"delete from song_history");
            All.Clear();
        }
    }
}
