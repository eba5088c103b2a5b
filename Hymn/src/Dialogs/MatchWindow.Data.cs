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
