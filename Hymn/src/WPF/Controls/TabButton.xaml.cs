/*
 * A tab header whose text, text colour, checked state and underline brush are dependency
 * properties, each pushing its new value into the label or rectangle defined in the XAML. A
 * mouse-up checks the tab if it was unchecked and raises CheckedChanged and Tapped. When Click has
 * subscribers, the mouse-up also runs Select, so sibling tabs in the same Panel are unchecked
 * before Click fires.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Hymn.WPF.Controls
{
    /// <summary>
    /// TabButton.xaml 的交互逻辑
    /// </summary>
    public partial class TabButton : UserControl
    {
        public event EventHandler CheckedChanged;
        public event EventHandler Tapped;
        /// <summary>
        /// Raised on every click, checked or not, after Select(): the owner switches on it.
        /// </summary>
        public event RoutedEventHandler Click;

        /// <summary>
        /// Changed-callbacks run only when the value actually changes, so the default empty string
        /// never reaches the label; it keeps its XAML content until Text is set to something
        /// different.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TabButton), new PropertyMetadata(string.Empty, (d, e) =>
            {
                if (d is TabButton tabbutton) tabbutton.label.Content = e.NewValue;
            }));

        public static readonly DependencyProperty TextColorProperty =
            DependencyProperty.Register("TextColor", typeof(Color), typeof(TabButton), new PropertyMetadata(Color.FromRgb(0,0,0), (d, e) =>
            {
                if (d is TabButton tabbutton) tabbutton.label.Foreground = new SolidColorBrush((Color)e.NewValue);
            }));

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(TabButton), new PropertyMetadata(false, (d, e) =>
            {
                // Hidden rather than Collapsed keeps the rectangle's layout space, so checking or
                // unchecking a tab does not change its size.
                if (d is TabButton tabbutton) tabbutton.rectangle.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Hidden;
            }));

        /// <summary>
        /// This default brush is one instance, shared by every TabButton that never sets LineBrush.
        /// </summary>
        public static readonly DependencyProperty LineBrushProperty =
            DependencyProperty.Register("LineBrush", typeof(Brush), typeof(TabButton), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0, 0, 0)), (d, e) =>
            {
                if (d is TabButton tabbutton) tabbutton.rectangle.Fill = (Brush)e.NewValue;
            }));


        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public Color TextColor
        {
            get
            {
                return (Color)GetValue(TextColorProperty);
            }
            set
            {
                SetValue(TextColorProperty, value);
            }
        }

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        public Brush LineBrush
        {
            get
            {
                return (Brush)GetValue(LineBrushProperty);
            }
            set
            {
                SetValue(LineBrushProperty, value);
            }
        }

        public TabButton()
        {
            InitializeComponent();
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // CheckedChanged and Tapped fire only when the tab goes from unchecked to checked, so
            // a click on an already checked tab skips both.
            if (sender is TabButton tabbutton && !tabbutton.IsChecked)
            {
                tabbutton.IsChecked = true;
                CheckedChanged?.Invoke(this, new EventArgs());
                Tapped?.Invoke(this, new EventArgs());
            }
            // Without Click subscribers Select never runs, and sibling tabs keep whatever
            // IsChecked value they had.
            if (Click != null)
            {
                Select();
                Click(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Checks this tab and clears the other tabs in its panel.
        /// </summary>
        public void Select()
        {
            // Each TabButton child gets IsChecked = (tab == this): with three tabs and the second
            // clicked, they end as false, true, false. Children that are not TabButtons are left
            // alone, and the siblings raise no CheckedChanged.
            if (Parent is Panel panel)
                foreach (var tab in panel.Children.OfType<TabButton>())
                    tab.IsChecked = tab == this;
            else
                IsChecked = true;
        }
    }
}
