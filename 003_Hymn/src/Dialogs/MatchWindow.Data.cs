using System.Collections.Generic;
using Hymn.Models;

namespace Hymn.Utils
{
    public static class LibraryData
    {
        public static List<Book> Books
        {
            get { return Book.AllBooks; }
        }
    }
}

namespace Hymn.Dialogs
{
    public static class MatchWindowExtensions
    {
        extension(HymnSong song)
        {
            /// <summary>
            /// Stand-in: the book database keeps no list of songs sung by persons, so none is listed.
            /// </summary>
            public bool IsPersons
            {
                get { return false; }
            }
        }
    }
}
