using System;
using System.Diagnostics;
using System.Windows.Controls;

namespace Hymn.WPF.Views
{
    /// <summary>
    /// LrcMaker's lines with the current one selected, and a clock that runs with the music:
    /// Click stamps the current line with the clock's time.
    /// </summary>
    public partial class LrcView : UserControl
    {
        private readonly Stopwatch clock = new Stopwatch();
        private double offset;

        /// <summary>
        /// Raised when the current line changes.
        /// </summary>
        public event EventHandler LrcChanged;

        public LrcView()
        {
            InitializeComponent();
            list.ItemsSource = LrcMaker.Lines;
        }

        public int Current
        {
            get { return list.SelectedIndex; }
        }

        /// <summary>
        /// The current line's time, or the clock's while the line is not timed.
        /// </summary>
        public double CurrentTime
        {
            get { return Current >= 0 && LrcMaker.Lines[Current].Time >= 0 ? LrcMaker.Lines[Current].Time : Time; }
        }

        public LrcViewPart Part { get; set; }

        private double Time
        {
            get { return offset + clock.Elapsed.TotalSeconds; }
        }

        public void Start()
        {
            clock.Start();
        }

        public void Stop()
        {
            clock.Stop();
        }

        public void Click()
        {
            // Nothing selected yet after a load: the first line is the one to mark.
            if (Current < 0)
                list.SelectedIndex = 0;
            if (Current < 0)
                return;
            LrcMaker.Lines[Current].Time = Time;
        }

        public void Next()
        {
            if (Current < list.Items.Count - 1)
                list.SelectedIndex++;
        }

        /// <summary>
        /// Goes back to the line's time; the window's 定位 then seeks the music there.
        /// </summary>
        public void Pause(int index)
        {
            if (index < 0 || index >= LrcMaker.Lines.Count)
                return;
            list.SelectedIndex = index;
            SetClock();
            LrcChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The clock goes to CurrentTime in whole seconds, where the window seeks the music (定位,
        /// play), so later marks match the music.
        /// </summary>
        private void SetClock()
        {
            bool running = clock.IsRunning;
            double time = Math.Truncate(CurrentTime);
            clock.Reset();
            offset = time;
            if (running)
                clock.Start();
        }

        /// <summary>
        /// Replaces the current line's text; with no line, adds one.
        /// </summary>
        public void Input(string text)
        {
            if (Current < 0)
            {
                LrcMaker.Lines.Add(new LrcLine { Text = text });
                list.SelectedIndex = LrcMaker.Lines.Count - 1;
                return;
            }
            LrcMaker.Lines[Current].Text = text;
        }

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (list.SelectedItem != null)
                list.ScrollIntoView(list.SelectedItem);
            // While the music plays, the clock runs with it: a new line leaves it be.
            if (!clock.IsRunning)
                SetClock();
            LrcChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
