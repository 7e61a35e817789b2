/*
 * Bindable model classes for the plot settings and the drawing list. Each setter stores its value
 * and then raises a change notification named after the property, so a bound view refreshes. CFile
 * implements INotifyPropertyChanged itself. The display-name holders and Drawing inherit from
 * ViewModelBase and call its OnPropertyChanged. PlotPageViewModel reads the DisplayName of the
 * selected holders into layout settings and writes plot results back into Drawing.
 */
using System;

namespace TelveNo
{
    /// <summary>
    /// Raises its own change event instead of going through ViewModelBase. Every setter notifies
    /// even when the new value equals the old one, because no setter compares the values first.
    /// </summary>
    public class CFile : System.ComponentModel.INotifyPropertyChanged
    {
        private string plottedresult;
        /// <summary>
        /// The string passed to OnPropertyChanged must match the property name exactly, or bindings
        /// to it won't refresh. Renaming a property here means changing its literal too.
        /// </summary>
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
        #region INotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call can't cause a null reference.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Takes the property name from a lambda such as () =&gt; Fullname, so the name follows a
        /// rename. No field changes; only the event is raised.
        /// </summary>
        public void FirePropertyChanged<TValue>(System.Linq.Expressions.Expression<Func<TValue>> propertySelector)
        {
            if (PropertyChanged != null)
            {
                // The as cast yields null when the body is not a plain member access, for example
                // () => Fullname + "x". The next check then turns the call into a silent no-op.
                System.Linq.Expressions.MemberExpression memberExpression = propertySelector.Body as System.Linq.Expressions.MemberExpression;
                if (memberExpression != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(memberExpression.Member.Name));
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Like the other holders below, it carries only a display string. Equality is reference-based,
    /// so two instances with the same DisplayName are different items to a list.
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
        /// <summary>
        /// Plot joins this to DrawingName with a single '\', e.g. C:\Proj and a.dwg give
        /// C:\Proj\a.dwg.
        /// </summary>
        public string DrawingPath
        {
            get { return _drawingpath; }
            set { _drawingpath = value; OnPropertyChanged("DrawingPath"); }
        }
        private int _dwglkey;
        /// <summary>
        /// The lower-case property name is also the notification string, so bindings must use
        /// dwglkey exactly.
        /// </summary>
        public int dwglkey
        {
            get { return _dwglkey; }
            set { _dwglkey = value; OnPropertyChanged("dwglkey"); }
        }
        private bool _drawingselected;
        /// <summary>
        /// Plot takes only drawings where this is true, in list order, and reads it once when
        /// plotting starts.
        /// </summary>
        public bool DrawingSelected
        {
            get { return _drawingselected; }
            set { _drawingselected = value; OnPropertyChanged("DrawingSelected"); }
        }
        private System.Windows.Media.Brush _progresscolor;
        /// <summary>
        /// Plot sets Green on success, or Red when the plot result contains "plot error:".
        /// </summary>
        public System.Windows.Media.Brush ProgressColor
        {
            get { return _progresscolor; }
            set { _progresscolor = value; OnPropertyChanged("ProgressColor"); }
        }
        private int _progresspercentage;
        /// <summary>
        /// Plot sets 100 on success and 99 on error. The summary log then tests for exactly 100 to
        /// pick its line, so this value doubles as the status flag.
        /// </summary>
        public int ProgressPercentage
        {
            get { return _progresspercentage; }
            set { _progresspercentage = value; OnPropertyChanged("ProgressPercentage"); }
        }
        private string _progresspercentagestring;
        /// <summary>
        /// Kept separately from ProgressPercentage. Plot sets both together, e.g. 99 and "99%", and
        /// nothing in this class keeps them in step.
        /// </summary>
        public string ProgressPercentageString
        {
            get { return _progresspercentagestring; }
            set { _progresspercentagestring = value; OnPropertyChanged("ProgressPercentageString"); }
        }
        private string _blankettype;
        /// <summary>
        /// Copied into the layout's BLANKETTYPListSelectedValue just before this drawing is
        /// plotted.
        /// </summary>
        public string BlanketType
        {
            get { return _blankettype; }
            set { _blankettype = value; OnPropertyChanged("BlanketType"); }
        }
        #endregion
    }
}
