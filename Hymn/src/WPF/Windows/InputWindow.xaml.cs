/*
 * Asks for one text value, prefilled with a title and an initial value. It closes with a true
 * dialog result only when the supplied validator accepts the text.
 */
using System;
using System.Windows;

namespace Hymn.WPF.Windows
{
    /// <summary>
    /// InputWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InputWindow : Window
    {
        private readonly Func<string, bool> func;

        public InputWindow()
        {
            InitializeComponent();
        }

        public InputWindow(string title, string value, Func<string, bool> func)
        {
            InitializeComponent();
            tbTitle.Text = title;
            textBox.Text = value;
            this.func = func;
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            // Rejected input shows a message and keeps the window open, so the user can correct
            // it.
            if (func(textBox.Text))
            {
                DialogResult = true;
                Close();
            }
            else
            {
                _ = MessageBox.Show("输入错误!");
            }
        }
    }
}
