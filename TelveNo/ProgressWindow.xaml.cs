/*
 * Shows a progress bar that fills in about ten seconds and then closes itself. After the content
 * renders, a background worker reports 0 to 99 every 100 ms, and the UI thread moves each value
 * into pbStatus.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace TelveNo
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            // Without this, ReportProgress throws and the bar never moves.
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerAsync();
        }
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The cursor and Close belong to the UI thread, so the worker reaches them only
            // through Dispatcher.Invoke.
            Dispatcher.Invoke(new Action(() => Mouse.OverrideCursor = Cursors.Wait));
            for (int i = 0; i < 100; i++)
            {
                (sender as BackgroundWorker).ReportProgress(i);
                System.Threading.Thread.Sleep(100);
            }
            Dispatcher.Invoke(new Action(() => Mouse.OverrideCursor = Cursors.Arrow));
            Dispatcher.Invoke(new Action(this.Close));
        }
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.pbStatus.Value = e.ProgressPercentage;
        }
    }
}
