using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Hymn.Utils
{
    public class Toast
    {

        /// <summary>
        /// Shows a text notice anchored bottom-left in row 1 of the given panel, or of the main
        /// grid when no panel is passed, and removes it about ticks + 2000 ms later.
        /// </summary>
        public static void Show(string msg, Panel panel = null, string title = null, int ticks = 2000)
        {
            // The panel must already have a second row: Grid.SetRow(lbl, 1) only takes effect in a
            // Grid.
            var grid = panel == null ? Helpers.GetMainGrid() : panel;

            string mesg = msg;
            if (title != null) {
                mesg = title + ": " + msg;
            }
            var lbl = new TextBlock {
                Text = mesg,
                TextWrapping = TextWrapping.WrapWithOverflow,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(64, 64, 64)),
                Foreground = new SolidColorBrush(Colors.White),
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Width = 400,
                FontSize = 24,
                Padding = new Thickness(30)
            };

            // The label sits until sb3 starts after a delay of ticks ms (2000 by default), so the
            // notice stays readable for that long.
            Grid.SetRow(lbl, 1);
            grid.Children.Add(lbl);
            var a2 = new DoubleAnimation();
            a2.From = 0.0;
            a2.To = 1.0;
            a2.Duration = TimeSpan.FromMilliseconds(1000);
            var sb3 = new Storyboard();
            // Starts the second one-second animation only once the first has finished; its
            // Completed handler then takes the label out of the panel.
            sb3.Completed += (o, em) => {
                var a4 = new DoubleAnimation();
                a4.From = 0.0;
                a4.To = 1.0;
                a4.Duration = TimeSpan.FromMilliseconds(1000);
                var sb5 = new Storyboard();
                sb5.Completed += (comp2, off2) => {
                    // Both branches remove from the same panel, because grid equals panel whenever
                    // panel is not null.
                    if (panel == null) {
                        grid.Children.Remove(lbl);
                    } else {
                        panel.Children.Remove(lbl);
                    }
                    // Drops the finished storyboard's hold on the animated property.
                    sb5.Remove();
                };
                Storyboard.SetTarget(a4, lbl);
                Storyboard.SetTargetProperty(a4, new PropertyPath("(TextBlock.Background).(Brush.Opacity)"));
                sb5.Children.Add(a4);
                sb5.Begin();
            };
            Storyboard.SetTarget(a2, lbl);
            Storyboard.SetTargetProperty(a2, new PropertyPath("(TextBlock.Background).(Brush.Opacity)"));
            sb3.Children.Add(a2);
            sb3.BeginTime = TimeSpan.FromMilliseconds(ticks);
            sb3.Begin();
        }
    }
}
