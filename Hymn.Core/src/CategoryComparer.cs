using Hymn.Models;
using System.Collections.Generic;

namespace Hymn
{
    /// <summary>
    /// 分类排序
    /// </summary>
    public class CategoryComparer : IComparer<HymnSong>
    {
        List<string> Categories;

        public CategoryComparer(List<string> list)
        {
            Categories = list;
        }

        /// <summary>
        /// Flattens the items of every category, in list order, into one ranking list.
        /// </summary>
        public CategoryComparer(List<Category> list)
        {
            Categories = new List<string>();

            foreach (Category category in list)
                foreach (string item in category.Items)
                    Categories.Add(item);
        }

        public int Compare(HymnSong song1, HymnSong song2)
        {
            if (Categories != null)
            {
                // A null Category sorts before any category, as string.CompareTo puts null first.
                if (song1.Category != null)
                {
                    // Same category falls back to book order: main book before addenda, then No,
                    // then MultiTag.
                    if (song1.Category.Equals(song2.Category))
                    {
                        if (song1.IsAddendum != song2.IsAddendum)
                            return song1.IsAddendum ? 1 : -1;

                        if (song1.No == song2.No)
                            return song1.MultiTag.CompareTo(song2.MultiTag);

                        return song1.No > song2.No ? 1 : -1;
                    }

                    // Ranks by position in the flattened list; a category not in it gets -1 and
                    // sorts before all listed ones, and two such categories by their names.
                    int index1 = Categories.IndexOf(song1.Category), index2 = Categories.IndexOf(song2.Category);
                    return index1 != index2 ? (index1 > index2 ? 1 : -1) : song1.Category.CompareTo(song2.Category);
                }

                return song2.Category == null ? 0 : -1;
            }

            return 0;
        }
    }
}
