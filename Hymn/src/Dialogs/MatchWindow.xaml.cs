/*
 * A dialog that picks a source song and a destination song, each by book and then by song, from
 * LibraryData.Books, and after a yes/no confirmation returns them through SrcSong and DestSong
 * with DialogResult true. Changing either book combo box fills the matching song combo box with
 * that book's songs, and the button handler reads all four selections by index. The caller should
 * read the two properties only after ShowDialog returns true, since the Close button and a
 * declined confirmation leave them unset.
 */
using System.Windows;
using System.Windows.Controls;
using Hymn.Models;
using Hymn.Utils;

namespace Hymn.Dialogs
{
    public partial class MatchWindow : Window
    {
        HymnSong destSong;
        HymnSong srcSong;

        public HymnSong DestSong { get => destSong; set => destSong = value; }
        public HymnSong SrcSong { get => srcSong; set => srcSong = value; }

        public MatchWindow()
        {
            InitializeComponent();
        }

        private void cbSrcBook_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected index goes straight into LibraryData.Books, so the combo box items must
            // be listed in the same order as that list; -1 means no selection and is skipped.
            var index = cbSrcBook.SelectedIndex;
            if (index < 0) {
                return;
            }
            cbSrcImage.ItemsSource = LibraryData.Books[index].Songs;
            cbSrcImage.SelectedIndex = 0;
        }

        private void cbDestBook_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = cbDestBook.SelectedIndex;
            if (index < 0) {
                return;
            }
            cbDestImage.ItemsSource = LibraryData.Books[index].Songs;
            cbDestImage.SelectedIndex = 0;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var indexSrcBook = cbSrcBook.SelectedIndex;
            var indexSrcImage = cbSrcImage.SelectedIndex;
            if (indexSrcBook < 0 || indexSrcImage < 0) {
                return;
            }
            var indexDestBook = cbDestBook.SelectedIndex;
            var indexDestImage = cbDestImage.SelectedIndex;
            if (indexDestBook < 0 || indexDestImage < 0) {
                return;
            }
            var srcInfo = LibraryData.Books[indexSrcBook].Songs[indexSrcImage];
            var destInfo = LibraryData.Books[indexDestBook].Songs[indexDestImage];

            var sWarning = string.Empty;
            // The warning text builds up in steps. If only the destination is flagged, only its
            // note is added; if only the source is, only the source note is added. If both are
            // flagged, the destination note is followed by the note naming both songs.
            if (destInfo.IsPersons) { 
                sWarning += "移動先の讃美歌は人称唱歌に登録済です。";
            }
            if (srcInfo.IsPersons) {
                if (sWarning == string.Empty) {
                    sWarning += "対象の讃美歌は人称唱歌に登録されています。";
                } else {
                    sWarning += "対象、移動先の両方の讃美歌が人称唱歌に登録されています。";
                }
            }
            string msg = string.Format("対象「{0} {1}」、移動先「{2} {3}」が交換しますか？ 曲情報も入れ替わりますので戻せません！！！",
                LibraryData.Books[indexSrcBook].Name, srcInfo.No,
                LibraryData.Books[indexDestBook].Name, destInfo.No);
            if (sWarning != string.Empty) {
                msg += sWarning;
            }
            // Any answer other than Yes leaves the dialog open with SrcSong and DestSong
            // unchanged.
            var res = MessageBoxHelper.ShowMessageBox(msg, MessageBoxType.YesNo);
            if (res != MessageBoxResult.Yes) {
                return;
            }

            // The properties are set only after a Yes. Setting DialogResult then closes the modal
            // dialog, so the caller sees them only together with a true result.
            SrcSong = srcInfo;
            DestSong = destInfo;
            DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
