using Hymn.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Hymn
{
    public partial class LoadPage : Page
    {
        LoadPageModel model;

        public LoadPage()
        {
            InitializeComponent();
            tbVer.Text = "Ver 4.5.0";
            DataContext = model = new LoadPageModel();

            this.Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Skip startup work in the designer, where Loaded also fires.
            if (false == DesignerProperties.GetIsInDesignMode(this))
            {
                ExecuteAfterLoad();
            }
        }

        /// <summary>
        /// async void because it is started from an event handler; exceptions from ExecAfterLoad
        /// are not caught here.
        /// </summary>
        private async void ExecuteAfterLoad()
        {
            await model.ExecAfterLoad();
        }
    }
}
