/*
 * Lists every connected monitor with its number and resolution, pre-checks the primary one, and
 * lets the user tick monitors before confirming. SelectedScreens maps each ticked entry back to
 * System.Windows.Forms.Screen.AllScreens by its 1-based number. It therefore relies on that list
 * keeping the order it had when the window was built, and it is evaluated only when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Hymn.WPF.Common;

namespace Hymn.WPF.Windows
{
    /// <summary>
    /// ScreenWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenWindow : Window
    {
        /// <summary>
        /// Holds one row per monitor; its number is the 1-based position in AllScreens and feeds
        /// both DisplayName and the lookup in SelectedScreens.
        /// </summary>
        class ScreenEntry
        {
            private int sortIndex;

            public int GetSortIndex()
            {
                return sortIndex;
            }

            public void SetSortIndex(int value)
            {
                sortIndex = value;
            }

            public string DisplayName => $"监视器{GetSortIndex()}";
            public int Width { get; set; }
            public int Height { get; set; }
            public string ExtendInfo => $"{Width}x{Height}";
            public bool IsChecked { get; set; }
        }

        List<ScreenEntry> Monitors = new List<ScreenEntry>();

        /// <summary>
        /// The checked monitors, found by their number in the system's list.
        /// </summary>
        public IEnumerable<System.Windows.Forms.Screen> SelectedScreens => Monitors.Where(x => x.IsChecked).Select(x => System.Windows.Forms.Screen.AllScreens[x.GetSortIndex() - 1]);

        public ScreenWindow()
        {
            InitializeComponent();
            int index = 1;
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                var entry = new ScreenEntry() {
                    Width = screen.Bounds.Width,
                    Height = screen.Bounds.Height,
                    IsChecked = screen.Primary
                };
                entry.SetSortIndex(index++);
                Monitors.Add(entry);
            }
            listView.ItemsSource = Monitors;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With nothing ticked, confirming needs a yes to the prompt, and SelectedScreens is
            // then empty.
            if (Monitors.Count(x => x.IsChecked) == 0)
            {
                if (Msg.Ask("未选择监视器，是否继续?"))
                    this.DialogResult = true;
            }
            else
            {
                this.DialogResult = true;
            }
        }
    }
}
