/*
 * Shows a transient text notice over a WPF panel and removes it through two chained storyboards.
 * Show adds a TextBlock to the given panel or to the main grid. After delayMs it starts a 1000 ms
 * animation of the background brush opacity. When that ends, a second 1000 ms opacity animation
 * runs, and its completion takes the label off the container.
 */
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
        /// grid when no panel is passed, and removes it about delayMs + 2000 ms later.
        /// </summary>
        public static void Show(string msg, Panel panel = null, string title = null, int delayMs = 2000)
        {
            var grid = panel == null ? Helpers.GetMainGrid() : panel;

            string text = msg;
            if (title != null) {
                // For example, title "Error" with msg "x" gives "Error: x". A null title leaves
                // msg as it is, while an empty title still adds ": ".
                text = title + ": " + msg;
            }
            var lbl = new TextBlock {
                Text = text,
                TextWrapping = TextWrapping.WrapWithOverflow,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(64, 64, 64)),
                Foreground = new SolidColorBrush(Colors.White),
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Width = 400,
                FontSize = 24,
                Padding = new Thickness(30)
            };

            // The label sits until firstStoryboard starts after a delay of delayMs ms (2000 by
            // default), so the notice stays readable for that long.
            Grid.SetRow(lbl, 1);
            // Row 1 applies only when the container is a Grid; other panels ignore this attached
            // row value.
            grid.Children.Add(lbl);
            var firstAnimation = new DoubleAnimation();
            firstAnimation.From = 0.0;
            firstAnimation.To = 1.0;
            firstAnimation.Duration = TimeSpan.FromMilliseconds(1000);
            var firstStoryboard = new Storyboard();
            // The second stage, and with it the removal, starts only when the first animation has
            // ended. With delayMs 500, for example, the label is removed at about 2500 ms.
            firstStoryboard.Completed += (sender, args) => {
                var secondAnimation = new DoubleAnimation();
                secondAnimation.From = 0.0;
                secondAnimation.To = 1.0;
                secondAnimation.Duration = TimeSpan.FromMilliseconds(1000);
                var secondStoryboard = new Storyboard();
                secondStoryboard.Completed += (s, e) => {
                    if (panel == null) {
                        // When a panel is passed, grid and panel are the same object, so either
                        // branch removes the label from the container it was added to.
                        grid.Children.Remove(lbl);
                    } else {
                        panel.Children.Remove(lbl);
                    }
                    // Removing the storyboard drops its hold on the animated opacity once the
                    // label is gone.
                    secondStoryboard.Remove();
                };
                Storyboard.SetTarget(secondAnimation, lbl);
                Storyboard.SetTargetProperty(secondAnimation, new PropertyPath("(TextBlock.Background).(Brush.Opacity)"));
                secondStoryboard.Children.Add(secondAnimation);
                secondStoryboard.Begin();
            };
            Storyboard.SetTarget(firstAnimation, lbl);
            Storyboard.SetTargetProperty(firstAnimation, new PropertyPath("(TextBlock.Background).(Brush.Opacity)"));
            firstStoryboard.Children.Add(firstAnimation);
            firstStoryboard.BeginTime = TimeSpan.FromMilliseconds(delayMs);
            firstStoryboard.Begin();
        }
    }
}
