using System.Windows;
using WForms = System.Windows.Forms;
#region addede
using System;
using System.Collections.Concurrent;
#endregion

namespace TelveNo
{
    using System.Windows.Controls;
    using System.Windows.Input;
    using iutility;
    using System.Windows.Media.Animation;
    using System.ComponentModel;
    /// <summary>
    /// A bindable file entry. Every setter raises PropertyChanged, even when the new value equals
    /// the old one.
    /// </summary>
    public class CFile : System.ComponentModel.INotifyPropertyChanged
    {
        private string plottedresult;
        public string Plottedresult
        {
            get { return plottedresult; }
            set { plottedresult = value; OnPropertyChanged("Plottedresult"); }
        }
        private string fullname;
        public string Fullname
        {
            get { return fullname; }
            set { fullname = value; OnPropertyChanged("Fullname"); }
        }
        private int index;
        public int Index
        {
            get { return index; }
            set { index = value; OnPropertyChanged("Index"); }
        }
        private bool selected;
        public bool Selected
        {
            get { return selected; }
            set { selected = value; OnPropertyChanged("Selected"); }
        }
        private string projectPath;
        public string ProjectPath
        {
            get { return projectPath; }
            set { projectPath = value; OnPropertyChanged("ProjectPath"); }
        }
        #region  iutility.ViewModelBase Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first. A subscriber removed between the null check and
        /// the call then cannot cause a null reference.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Raises PropertyChanged with the name taken from a property lambda such as () =&gt;
        /// Fullname. A lambda whose body is not a member access raises nothing.
        /// </summary>
        public void FirePropertyChanged<TValue>(System.Linq.Expressions.Expression<Func<TValue>> propertySelector)
        {
            if (PropertyChanged != null)
            {
                System.Linq.Expressions.MemberExpression MemberExpression = propertySelector.Body as System.Linq.Expressions.MemberExpression;
                if (MemberExpression != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(MemberExpression.Member.Name));
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Bindable holder for a plot scale name. Plot treats "custom" specially, in any case.
    /// </summary>
    public class PlotScale : ViewModelBase
    {
        #region props
        private string _displayname;
        public string DisplayName
        {
            get { return _displayname; }
            set { _displayname = value; OnPropertyChanged("DisplayName"); }
        }
        #endregion
    }
    /// <summary>
    /// Bindable holder for a plot style name. Plot treats "none" as plotting without styles.
    /// </summary>
    public class PlotStyle : ViewModelBase
    {
        #region props
        private string _displayname;
        public string DisplayName
        {
            get { return _displayname; }
            set { _displayname = value; OnPropertyChanged("DisplayName"); }
        }
        #endregion
    }
    public class PlotToFileType : ViewModelBase
    {
        #region props
        private string _displayname;
        public string DisplayName
        {
            get { return _displayname; }
            set { _displayname = value; OnPropertyChanged("DisplayName"); }
        }
        #endregion
    }

    public class Unit : ViewModelBase
    {
        #region props
        private string _displayname;
        public string DisplayName
        {
            get { return _displayname; }
            set { _displayname = value; OnPropertyChanged("DisplayName"); }
        }
        #endregion
    }
    /// <summary>
    /// Bindable holder for a plot device name, e.g. the PDF device.
    /// </summary>
    public class PlotDevice : ViewModelBase
    {
        #region props
        private string _displayname;
        public string DisplayName
        {
            get { return _displayname; }
            set { _displayname = value; OnPropertyChanged("DisplayName"); }
        }
        #endregion
    }
    /// <summary>
    /// Bindable holder for a page setup name.
    /// </summary>
    public class PlotConfig : ViewModelBase
    {
        #region props
        private string _displayname;
        public string DisplayName
        {
            get { return _displayname; }
            set { _displayname = value; OnPropertyChanged("DisplayName"); }
        }
        #endregion
    }
    /// <summary>
    /// Bindable holder for a paper size name, e.g. "A4".
    /// </summary>
    public class PaperSize : ViewModelBase
    {
        #region props
        private string _displayname;
        public string DisplayName
        {
            get { return _displayname; }
            set { _displayname = value; OnPropertyChanged("DisplayName"); }
        }
        #endregion
    }
    /// <summary>
    /// Bindable holder for what is plotted: "Modell", "Layouts" or "Model & Layouts".
    /// </summary>
    public class PaperArea : ViewModelBase
    {
        #region props
        private string _displayname;
        public string DisplayName
        {
            get { return _displayname; }
            set { _displayname = value; OnPropertyChanged("DisplayName"); }
        }
        #endregion
    }
    /// <summary>
    /// One drawing of the project database as listed in the wizard's grids: its row number, file
    /// name, folder (no trailing '\'), key in the database, whether it is ticked for plotting, its
    /// blankett type and its plot progress.
    /// </summary>
    public class Drawing : ViewModelBase
    {
        #region props
        private int _sno;
        public int SNo
        {
            get { return _sno; }
            set { _sno = value; OnPropertyChanged("SNo"); }
        }
        private string _drawingname;
        public string DrawingName
        {
            get { return _drawingname; }
            set { _drawingname = value; OnPropertyChanged("DrawingName"); }
        }
        private string _drawingpath;
        public string DrawingPath
        {
            get { return _drawingpath; }
            set { _drawingpath = value; OnPropertyChanged("DrawingPath"); }
        }
        private int _dwglkey;
        public int dwglkey
        {
            get { return _dwglkey; }
            set { _dwglkey = value; OnPropertyChanged("dwglkey"); }
        }
        private bool _drawingselected;
        public bool DrawingSelected
        {
            get { return _drawingselected; }
            set { _drawingselected = value; OnPropertyChanged("DrawingSelected"); }
        }
        private System.Windows.Media.Brush _progresscolor;
        public System.Windows.Media.Brush ProgressColor
        {
            get { return _progresscolor; }
            set { _progresscolor = value; OnPropertyChanged("ProgressColor"); }
        }
        private int _progresspercentage;
        public int ProgressPercentage
        {
            get { return _progresspercentage; }
            set { _progresspercentage = value; OnPropertyChanged("ProgressPercentage"); }
        }
        private string _progresspercentagestring;
        public string ProgressPercentageString
        {
            get { return _progresspercentagestring; }
            set { _progresspercentagestring = value; OnPropertyChanged("ProgressPercentageString"); }
        }
        private string _blankettype;
        public string BlanketType
        {
            get { return _blankettype; }
            set { _blankettype = value; OnPropertyChanged("BlanketType"); }
        }
        #endregion
    }

    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The worker starts only after the window content is rendered, so the progress bar is
        /// visible before any updates arrive.
        /// </summary>
        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Reports 0 to 99 in 100 steps of 100 ms, so the window stays open for about ten seconds.
        /// It never reports 100.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Dispatcher.Invoke(new Action(() => Mouse.OverrideCursor = Cursors.Wait));
            for (int i = 0; i < 100; i++)
            {
                (sender as BackgroundWorker).ReportProgress(i);
                System.Threading.Thread.Sleep(100);
            }
            Dispatcher.Invoke(new Action(() => Mouse.OverrideCursor = Cursors.Arrow));
            Dispatcher.Invoke(new Action(this.Close));
        }
        /// <summary>
        /// ProgressChanged is raised on the thread that started the worker, here the UI thread, so
        /// pbStatus can be set directly.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.pbStatus.Value = e.ProgressPercentage;
        }
    }
}
