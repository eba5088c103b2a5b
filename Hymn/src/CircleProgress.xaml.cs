/*
 * Shows a circular progress display made of two ellipses and a text block. InnerValue and
 * OuterValue read and write each ellipse's Height directly, and Text forwards to the text block.
 * Setting DataContext to itself lets the XAML bind to the control's own properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Hymn
{
    public partial class CircleProgress : UserControl
    {
        public CircleProgress()
        { 
            InitializeComponent();
            DataContext = this;
        }

        public double InnerValue
        {
            get { return (double)this.Inner.GetValue(Ellipse.HeightProperty); }
            set { this.Inner.SetValue(Ellipse.HeightProperty, value); }
        }

        public double OuterValue
        {
            get { return (double)this.Outer.GetValue(Ellipse.HeightProperty); }
            set { this.Outer.SetValue(Ellipse.HeightProperty, value); }
        }

        public string Text
        {
            get { return this.textBlock.Text; }
            set { this.textBlock.Text = value; }
        }
    }
}
