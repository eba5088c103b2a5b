using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;

namespace Hymn
{
    /// <summary>
    /// What the main window's left part shows; the catalogue sends its song there.
    /// </summary>
    public enum LeftWindow { LoadSong }

    public enum ChooserType { Song }

    public static class VisualHelper
    {
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    yield return found;
                foreach (var inner in FindVisualChildren<T>(child))
                    yield return inner;
            }
        }
    }

    /// <summary>
    /// The catalogue's fades. An element faded out is collapsed at the end (unless visible), so it
    /// no longer takes clicks over the one faded in the same cell.
    /// </summary>
    public static class PropertyHelper
    {
        private static readonly TimeSpan Duration = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// delaySteps delays the fade by that many 100 ms steps, so it starts when the others are out.
        /// </summary>
        public static void IncreaseOpacity(UIElement element, int delaySteps = 0, bool visible = true, TimeSpan explicitDuration = default)
        {
            if (visible)
                element.Visibility = Visibility.Visible;
            Fade(element, 1, TimeSpan.FromMilliseconds(100 * delaySteps), explicitDuration, false);
        }

        public static void DecreaseOpacity(UIElement element, bool visible = false, TimeSpan explicitDuration = default)
        {
            Fade(element, 0, TimeSpan.Zero, explicitDuration, !visible);
        }

        private static void Fade(UIElement element, double to, TimeSpan delay, TimeSpan duration, bool collapse)
        {
            var animation = new DoubleAnimation(to, duration == default ? Duration : duration) { BeginTime = delay };
            if (collapse)
                animation.Completed += (s, a) => { if (element.Opacity == 0) element.Visibility = Visibility.Collapsed; };
            element.BeginAnimation(UIElement.OpacityProperty, animation);
        }
    }
}

namespace Hymn.WPF
{
    /// <summary>
    /// The catalogue's settings, kept in Options.xml through OptionHelper. It sits in Hymn.WPF so it
    /// wins over System.Configuration's class in the catalogue's code.
    /// </summary>
    public static class ConfigurationManager
    {
        // Keys may hold blanks, which an XML element name can't.
        public static bool GetValue(string key, bool defaultValue)
        {
            return OptionHelper.ReadBool(OptionHelper.SEC_USER_SETTING, XmlConvert.EncodeLocalName(key), defaultValue);
        }

        public static void SetValue(string key, bool value)
        {
            OptionHelper.WriteBool(OptionHelper.SEC_USER_SETTING, XmlConvert.EncodeLocalName(key), value);
        }
    }
}

namespace Hymn.WPF.Extensions
{
    public static class ButtonExtensions
    {
        /// <summary>
        /// Runs the button's Click handlers as a click would.
        /// </summary>
        public static void CallOnClick(this Button button)
        {
            button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, button));
        }
    }
}
