using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Hymn.Models
{
    public class ImageCollection : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler first so an unsubscribe between the null check and the call cannot
        /// cause a null call; the loop runs at most once.
        /// </summary>
        void Post(string s)
        {
            var h = PropertyChanged;
            while (h != null)
            {
                h(this, new PropertyChangedEventArgs(s));
                break;
            }
        }
        public int Id { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public string LoginName { get; set; }
        public void Refresh()
        {
            // Raises change notice under the name "r", which listeners treat as a refresh signal,
            // not a real property.
            Post("r");
        }
    }
}
