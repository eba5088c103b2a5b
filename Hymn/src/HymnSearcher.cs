using System.Linq;
using System.Threading.Tasks;
using Hymn.Models;
using Hymn.ViewModels;

namespace Hymn
{
    /// <summary>
    /// The search view's search, over SearchViewModel.Search. The view's types are 1 title, 2 lyrics,
    /// 3 number; the view model's are 1 lyrics, 2 titles (offline database), 3 titles online, which a
    /// title search asks when the offline database has none.
    /// </summary>
    public class HymnSearcher
    {
        private readonly string key;
        private readonly int type;

        public HymnSearcher(string key, int type)
        {
            this.key = key;
            this.type = type;
        }

        public async Task<HymnSong[]> SearchResult()
        {
            // The view model has no number search: the local books' songs are matched here.
            if (type == 3)
                return Book.AllBooks.SelectMany(b => b.Songs).Where(s => s.No.ToString() == key.Trim()).ToArray();
            var vm = new SearchViewModel();
            await vm.Search(key, type == 1 ? 2 : 1);
            if (type == 1 && vm.SearchResult.Count == 0)
                await vm.Search(key, 3);
            // The offline database's titles carry no book: the local book's song of that id has it.
            return vm.SearchResult.Select(s => Book.GetSongById(s.Id) ?? s).ToArray();
        }
    }
}
