/*
 * Bindable model for one book with three size strings and three check flags. Each flag setter
 * stores the value and raises PropertyChanged with that property's name only when the value
 * differs, so assigning the same value again stays silent. The sizes and the visibility getters
 * raise nothing, so a bound view is not told when they change.
 */
#region using

using System.ComponentModel;

#endregion

namespace Hymn.Models
{
    public class DownloadBook : INotifyPropertyChanged
    {
        #region Property

        public event PropertyChangedEventHandler PropertyChanged;

        void RaisePropertyChanged(string s)
        {
            // Reading the event into a local first keeps the null check and the call on the same
            // delegate if a handler detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(s));
            }
        }

        public string BookName { get; set; }
        public string BSize { get; set; }
        public string GSize { get; set; }
        public string PSize { get; set; }


        private bool bChecked;
        public bool BChecked
        {
            get { return bChecked; }
            set
            {
                if (bChecked != value)
                {
                    bChecked = value;
                    RaisePropertyChanged("BChecked");
                }
            }
        }

        private bool gChecked;
        public bool GChecked
        {
            get { return gChecked; }
            set
            {
                if (gChecked != value)
                {
                    gChecked = value;
                    RaisePropertyChanged("GChecked");
                }
            }
        }

        private bool pChecked;
        public bool PChecked
        {
            get { return pChecked; }
            set
            {
                if (pChecked != value)
                {
                    pChecked = value;
                    RaisePropertyChanged("PChecked");
                }
            }
        }

        /// <summary>
        /// Null and empty BSize both give false.
        /// </summary>
        public bool IsBVisible
        {
            get { return !string.IsNullOrEmpty(BSize); }
        }

        public bool IsGVisible
        {
            get { return !string.IsNullOrEmpty(GSize); }
        }

        #endregion
    }
}
