using Hymn.ViewModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Hymn
{
    public partial class LoadPage : Page
    {
        LoadPageModel model;

        /// <summary>
        /// Called on the UI thread once the load chain has finished.
        /// </summary>
        public Action OnClose;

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
        /// async void because it is started from an event handler; exceptions from Load are not
        /// caught here.
        /// </summary>
        private async void ExecuteAfterLoad()
        {
            // Load reports its end through a callback that may run off the UI thread; awaiting it
            // here comes back on the UI thread.
            var loaded = new TaskCompletionSource<bool>();
            model.Load(() => loaded.SetResult(true));
            await loaded.Task;
            OnClose?.Invoke();
        }
    }
}
