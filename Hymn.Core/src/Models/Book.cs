using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Hymn.Utils;
using Newtonsoft.Json;

namespace Hymn.Models
{
    /// <summary>
    /// A hymn book of the book database, with its songs in book order.
    /// </summary>
    public class Book
    {
        public static string dbName = Path.Combine(Settings.PersonalPath, "data", "book.db");

        public static List<Book> AllBooks { get; } = new List<Book>();

        public int Id { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public int BookType { get; set; }
        /// <summary>
        /// Below zero the book is hidden from the catalogue.
        /// </summary>
        public int OrderIndex { get; set; }
        [SQLite.Ignore]
        public bool IsFavorite { get; set; }
        [SQLite.Ignore]
        public int CustomOrder { get; set; } = 99;
        [SQLite.Ignore, JsonIgnore]
        public List<HymnSong> Songs { get; set; } = new List<HymnSong>();
        // The catalogue view's names: BookID is Id, Index the number of the song to open.
        [SQLite.Ignore, JsonIgnore]
        public int BookID { get { return Id; } }
        [SQLite.Ignore, JsonIgnore]
        public int Index { get; set; }

        /// <summary>
        /// Returns the Name, so a list bound to the books themselves shows their names.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public static Book FindById(int id)
        {
            return AllBooks.FirstOrDefault(b => b.Id == id);
        }

        public static Book FindByName(string name)
        {
            return AllBooks.FirstOrDefault(b => b.Name == name);
        }

        public static HymnSong GetSongById(int imageId)
        {
            return AllBooks.SelectMany(b => b.Songs).FirstOrDefault(s => s.Id == imageId);
        }

        /// <summary>
        /// The title with blanks and punctuation removed, so "主祷文" and "主 祷文！" compare equal.
        /// </summary>
        public static string GetSortedName(string songName)
        {
            return new string((songName ?? "").Where(char.IsLetterOrDigit).ToArray());
        }

        /// <summary>
        /// The songs of every book whose sorted title equals the song's, the song itself included.
        /// </summary>
        public static List<HymnSong> GetSameNames(HymnSong song)
        {
            var name = GetSortedName(song.Name);
            return AllBooks.SelectMany(b => b.Songs).Where(s => GetSortedName(s.Name) == name).ToList();
        }

        public static void LoadBooksFromDB()
        {
            AllBooks.Clear();
            var connect = SqliteUtils.GetConnection(dbName);
            if (connect == null)
            {
                return;
            }
            try
            {
                var books = connect.Query<Book>("select Id, Name, Remark, BookType, OrderIndex from Book order by OrderIndex, Id");
                var songs = connect.Query<HymnSong>("select * from HymnSong where IsDeleted = 0");
                foreach (var book in books)
                {
                    book.Songs = songs.Where(s => s.BookId == book.Id).ToList();
                    book.Songs.ForEach(s => s.BookName = book.Name);
                    book.Songs.Sort(new SongComparer());
                    AllBooks.Add(book);
                }
            }
            catch (Exception ex)
            {
                LogUtils.Error("读取歌本失败", ex);
            }
            SqliteUtils.Close(dbName);
        }

        /// <summary>
        /// Stores what the catalogue sync fetched in the book database, then reads the books again
        /// as the load does. A song's local columns (ip, gp, bp, Lyric) stay as they are; a new song gets
        /// its empty offline text row, as the shipped ones without text have.
        /// </summary>
        public static bool SaveBooksToDB(List<Book> books, List<HymnSong> songs)
        {
            var connect = SqliteUtils.GetConnection(dbName);
            if (connect == null)
                return false;
            bool saved = false;
            try
            {
                connect.RunInTransaction(() =>
                {
                    foreach (var book in books)
                        connect.Execute("insert or replace into Book(Id, Name, Remark, BookType, OrderIndex) values(?, ?, ?, ?, ?)",
                            book.Id, book.Name, book.Remark, book.BookType, book.OrderIndex);
                    foreach (var s in songs)
                    {
                        connect.Execute("insert or ignore into HymnSong(Id) values(?)", s.Id);
                        connect.Execute("update HymnSong set No = ?, n = ?, bookid = ?, mt = ?, a = ?, GId = ?, BId = ?, NumberOfStrokes = ?, FirstLetter = ?, Category = ?, IsDeleted = ?, Timestamp = ?, fs = ? where Id = ?",
                            s.No, s.Name, s.BookId, s.MultiTag, s.IsAddendum, s.GId, s.BId, s.NumberOfStrokes, s.FirstLetter, s.Category, s.IsDeleted, s.Timestamp, s.FileSize, s.Id);
                    }
                });
                saved = true;
            }
            catch (Exception ex)
            {
                LogUtils.Error("保存目录失败", ex);
            }
            SqliteUtils.Close(dbName);
            if (saved)
            {
                OfflineDB.AddEmptyTexts(songs.Select(s => s.Id));
                LoadBooksFromDB();
                RefreshCustomBooks();
            }
            return saved;
        }

        /// <summary>
        /// Applies the favourite and custom-order settings; books the user ordered come first, the
        /// others keep the book database's order.
        /// </summary>
        public static void RefreshCustomBooks()
        {
            Personal.Default.LoadBooks();
            var sorted = AllBooks.OrderBy(b => b.CustomOrder).ToList();
            AllBooks.Clear();
            AllBooks.AddRange(sorted);
        }
    }
}
