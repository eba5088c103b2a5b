// Stand-in for MaterialDesignThemes, a WPF control library the program's windows use: only the members the program uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind { Play, Pause }

    /// <summary>
    /// Draws the kind as a text glyph instead of the library's vector icons.
    /// </summary>
    public class PackIcon : ContentControl
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register("Kind", typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(PackIconKind.Play,
                (d, e) => ((PackIcon)d).Content = (PackIconKind)e.NewValue == PackIconKind.Pause ? "❚❚" : "▶"));

        public PackIcon()
        {
            Content = "▶";
        }

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }
    }
}
