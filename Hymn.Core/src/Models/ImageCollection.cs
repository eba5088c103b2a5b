using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Hymn.Models
{
    public class ImageCollection : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler first so an unsubscribe between the null check and the call cannot
        /// cause a null call; the loop runs at most once.
        /// </summary>
        void RaisePropertyChanged(string s)
        {
            var handler = PropertyChanged;
            while (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(s));
                break;
            }
        }
        public int Id { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public string LoginName { get; set; }
        /// <summary>
        /// Stores a new collection on the server through UpdateCollection, which gives it the
        /// server's Id and adds it to the list; a refusal throws with the server's message.
        /// </summary>
        public async Task StoreDataAsync(ViewModels.FavoriteViewModel owner)
        {
            string msg = await owner.UpdateCollection(this);
            if (!string.IsNullOrEmpty(msg)) throw new Exception(msg);
        }
        public void Refresh()
        {
            // Raises change notice under the name "r", which listeners treat as a refresh signal,
            // not a real property.
            RaisePropertyChanged("r");
        }
    }
}
