/*
 * Holds the settings of a batch plot dialog as one shared view model. Each property setter stores
 * its value and then raises PropertyChanged with the property's name for WPF bindings. getInstance
 * hands out a single static instance and, when asked, fills it through InitializeMasterValues:
 * option lists come from GblVal device and plot style names plus fixed lists, and the selections
 * get defaults. SetPreviousSettings then lays values saved from an earlier run over those
 * defaults, so it must follow initialization for its list lookups to find entries. Clone makes a
 * detached copy of the selections, and WriteToFile passes lines to GblVal's log.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using iutility;

#endregion

namespace TelveNo
{
    public class IxdeRoPlotConfiguration : ViewModelBase, ICloneable
    {
        /// <summary>
        /// The shared instance returned by getInstance; it is set by the first constructor call and
        /// never cleared in this class.
        /// </summary>
        private static IxdeRoPlotConfiguration _vm;
        private string projectname;
        /// <summary>
        /// Each list field pairs with a Selected field below. The lists are filled only by
        /// InitializeMasterValues, except DrawingList and PaperSizeList, which this class never
        /// assigns.
        /// </summary>
        private ObservableCollection<Drawing> _drawinglist;
        private ObservableCollection<Drawing> _selecteddrawinglist;
        private ObservableCollection<PlotDevice> _devicelist;
        private PlotDevice _selectedplotdevice;
        private ObservableCollection<PlotConfig> _plotconfiglist;
        private PlotConfig _selectedplotconfig;
        private ObservableCollection<PlotStyle> _plotstylelist;
        private PlotStyle _selectedplotstyle;
        private ObservableCollection<PaperSize> _papersizelist;
        private PaperSize _selectedpapersize;
        private ObservableCollection<PaperArea> _paperarealist;
        private PaperArea _selectedpaperarea;
        private ObservableCollection<PlotToFileType> _plottofiletypelist;
        private ObservableCollection<PlotScale> _plotscalelist;
        private PlotScale _selectedplotscale;
        private PaperArea _selectedplottofiletype;
        private ObservableCollection<Unit> _unitslist;
        private Unit _selectedunits;
        private bool _centerplot;
        private bool _fittoscale;
        private bool _choosepapersizeasdwg;
        private bool _plottofile;
        /// <summary>
        /// Text, enabled flag and checked flag of the file name structure option; the first two
        /// follow SelectedPaperArea, and the third comes from saved settings.
        /// </summary>
        private string _strukturforfilnamn;
        private bool _strukturforfilnamnisenabled;
        private bool _strukturforfilnamnischecked;
        /// <summary>
        /// Both start at 1 in InitializeMasterValues and can be restored as doubles from saved
        /// settings.
        /// </summary>
        private double _numerator;
        private double _denominator;

        #region constructor(s)

        public IxdeRoPlotConfiguration()
        {
            // The first instance constructed becomes the shared one; later ones, such as the
            // copies made by Clone, leave it in place.
            if (_vm == null) _vm = this;
        }
        #endregion

        #region functions
        /// <summary>
        /// Rebuilds every option list and resets the selections to defaults. Each call replaces the
        /// collections, so bindings pick up the new objects through PropertyChanged. A failure to
        /// read device or style names is shown in a message box and leaves that list empty, apart
        /// from the "None" added for styles.
        /// </summary>
        private void InitializeMasterValues()
        {
            string[] devicelist = new string[0];
            try
            {
                // The cast to string[] is inside the try, so a result of another type is caught
                // and reported like any other failure.
                devicelist = (string[])GblVal.PointerGetPlotDeviceNames();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + " " + e.StackTrace);
            }
            // Each name becomes one PlotDevice; with the empty fallback array the list ends up
            // empty.
            DeviceList = new ObservableCollection<PlotDevice>(devicelist.Select(d => new PlotDevice { DisplayName = d }).ToList());
            // Drops devices named "none" in any case and with surrounding spaces, so " NONE " is
            // removed while "None2" stays.
            DeviceList = new ObservableCollection<PlotDevice>(DeviceList.Where(d => d.DisplayName.ToLower().Trim() != "none").ToList());
            List<string> plotconfiglist = new List<string>();
            plotconfiglist.Remove("setup_15072014");
            // plotconfiglist holds no names at this point, so this list starts empty and the check
            // below leaves "None" as its only entry.
            PlotConfigList = new ObservableCollection<PlotConfig>(plotconfiglist.Select(d => new PlotConfig { DisplayName = d }).ToList());
            // "None" is added only when no entry matches it, ignoring case and spaces. This
            // guarantees the page setup selection below finds an entry.
            if (PlotConfigList.Where(d => d.DisplayName.ToLower().Trim() == "none").ToArray().Length == 0)
            {
                PlotConfigList.Add(new PlotConfig { DisplayName = "None" });
            }
            string[] plotstylenames = new string[0];
            try
            {
                plotstylenames = (string[])GblVal.PointerGetPlotStyleTableNames();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + " " + e.StackTrace);
            }
            // Style names map one to one onto PlotStyle entries, keeping their order and any
            // duplicates.
            PlotStyleList = new ObservableCollection<PlotStyle>(plotstylenames.Select(d => new PlotStyle { DisplayName = d }).ToList());
            // Adds "None" in the same way as the config list, so the default style selection below
            // is never null.
            if (PlotStyleList.Where(d => d.DisplayName.ToLower().Trim() == "none").ToArray().Length == 0)
            {
                PlotStyleList.Add(new PlotStyle { DisplayName = "None" });
            }
            // Fixed areas; "Modell" is the one that the default selection and the
            // SelectedPaperArea setter treat specially.
            PaperAreaList = new ObservableCollection<PaperArea>
            {
                new PaperArea{DisplayName="Modell"},
                new PaperArea{DisplayName="Layouts"},
                new PaperArea{DisplayName="Model & Layouts"}
            };
            PlotToFileTypeList = new ObservableCollection<PlotToFileType>
            {
                new PlotToFileType{DisplayName="PDF"},
                new PlotToFileType{DisplayName="CAL"}
            };
            // Fixed scale names with "Custom" first; this method does not choose a
            // SelectedPlotScale, so that property keeps its earlier value, which is null on the
            // first run.
            PlotScaleList = new ObservableCollection<PlotScale>(new List<PlotScale>
            {
                new PlotScale {DisplayName="Custom"},
                new PlotScale {DisplayName="1:1"},
                new PlotScale {DisplayName="1:2"},
                new PlotScale {DisplayName="1:4"},
                new PlotScale {DisplayName="1:8"},
                new PlotScale {DisplayName="1:10"},
                new PlotScale {DisplayName="1:16"},
                new PlotScale {DisplayName="1:20"},
                new PlotScale {DisplayName="1:30"},
                new PlotScale {DisplayName="1:40"},
                new PlotScale {DisplayName="1:50"},
                new PlotScale {DisplayName="1:100"},
                new PlotScale {DisplayName="2:1"},
                new PlotScale {DisplayName="4:1"},
                new PlotScale {DisplayName="8:1"},
                new PlotScale {DisplayName="10:1"},
                new PlotScale {DisplayName="100:1"}
            });
            UnitsList = new ObservableCollection<Unit>
            {
                new Unit{DisplayName="mm"},
                new Unit{DisplayName="Inches"}
            };
            // Both parts are set to 1 on every initialization, replacing any value restored
            // earlier.
            Numerator = 1;
            Denominator = 1;
            CenterPlot = true;
            // This lookup cannot return null because "None" was guaranteed above; the same holds
            // for the style lookup that follows.
            SelectedPlotConfig = PlotConfigList.ToList().Where(d => d.DisplayName.ToLower().Trim() == "none").FirstOrDefault();
            SelectedPlotStyle = PlotStyleList.ToList().Where(d => d.DisplayName.ToLower().Trim() == "none").FirstOrDefault();
            // Matches the "Modell" entry through lowercasing; the setter then fills in the file
            // name structure text and enables it.
            SelectedPaperArea = PaperAreaList.ToList().Where(d => d.DisplayName.ToLower().Trim() == "modell").FirstOrDefault();
            // This repeats what the setter just did. If the area lookup returned null, the setter
            // would already have thrown, before this block is reached.
            try
            {
                if (SelectedPaperArea.DisplayName.ToLower() == "modell")
                {
                    StrukturForFilnamn = "Struktur for filnamn: Modell";
                    StrukturForFilnamnIsEnabled = true;
                }
                else
                {
                    StrukturForFilnamn = "Struktur for filnamn: " + SelectedPaperArea.DisplayName;
                    StrukturForFilnamnIsEnabled = false;
                }
            }
            catch (Exception)
            {
            }
            // The device is a new object made from a GblVal value rather than an entry taken from
            // DeviceList, so it is a different object from every list item.
            SelectedPlotDevice = new PlotDevice { DisplayName = GblVal.dwg2pdfpc3 };
            ChoosePaperSizeAsDwg = true;
            // Paper size as the drawing is switched on by default, with a separate "A4" object as
            // the chosen size; this method does not fill PaperSizeList.
            SelectedPaperSize = new PaperSize { DisplayName = "A4" };
            SelectedUnits = UnitsList.ToList().Where(d => d.DisplayName.ToLower().Trim() == "mm").FirstOrDefault();
        }

        /// <summary>
        /// Visa inställningar som användaren använt vid tidigare plottillfälle
        /// </summary>
        /// <param name="lastplotsettingsdata">DataMap med plotinfo</param>
        public DataMap SetPreviousSettings(DataMap lastplotsettingsdata)
        {
            // With null input nothing changes. Otherwise each setting is read in its own try
            // block, so one missing or bad value leaves only that setting as it was and the rest
            // still load.
            if (lastplotsettingsdata != null)
            {
                try
                {
                    // The folder goes into GblVal rather than onto this view model.
                    GblVal.PlotToFolder = lastplotsettingsdata.GetStrParam("PlotToFolder");
                }
                catch (Exception)
                {
                }
                try
                {
                    // Convert.ToBoolean accepts "True" or "false" in any case and maps a null
                    // string to false; any other text throws, and the exception is ignored here.
                    StrukturForFilnamnIsChecked =
                        Convert.ToBoolean(lastplotsettingsdata.GetStrParam("StrukturForFilnamnIsChecked"));
                }
                catch (Exception)
                {
                }
                try
                {
                    // Compares each list name, lowercased and trimmed, with the saved name,
                    // lowercased only. A saved "Basic" therefore matches an entry "basic ", but a
                    // saved "Basic " matches nothing because its space is kept. No match keeps the
                    // current style, and a null list throws inside the try.
                    var plotstyle =
                        PlotStyleList.ToList().Where(
                            d =>
                            d.DisplayName.ToLower().Trim() ==
                            lastplotsettingsdata.GetStrParam("SelectedPlotStyle").ToLower()).FirstOrDefault();
                    if (plotstyle != null)
                    {
                        SelectedPlotStyle = plotstyle;
                    }
                }
                catch (Exception)
                {
                }
                // Plot to file is turned on whenever saved data exists, whatever was saved.
                PlotToFile = true;
                try
                {
                    // A matched area goes through the SelectedPaperArea setter, which also updates
                    // the file name structure text and its enabled flag.
                    var paperarea =
                        PaperAreaList.ToList().Where(
                            d =>
                            d.DisplayName.ToLower().Trim() ==
                            lastplotsettingsdata.GetStrParam("SelectedPaperArea").ToLower()).FirstOrDefault();
                    if (paperarea != null)
                    {
                        SelectedPaperArea = paperarea;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // Same conversion rules as for StrukturForFilnamnIsChecked.
                    CenterPlot = Convert.ToBoolean(lastplotsettingsdata.GetStrParam("CenterPlot"));
                }
                catch (Exception)
                {
                }
                try
                {
                    // Same matching as the style lookup: a saved "MM" finds the "mm" entry.
                    var unit =
                        UnitsList.ToList().Where(
                            d =>
                            d.DisplayName.ToLower().Trim() ==
                            lastplotsettingsdata.GetStrParam("SelectedUnits").ToLower()).FirstOrDefault();
                    if (unit != null)
                    {
                        SelectedUnits = unit;
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // Numerator and Denominator are restored independently, so a failure in one
                    // still loads the other.
                    Numerator = lastplotsettingsdata.GetDoubleParam("Numerator");
                }
                catch (Exception)
                {
                }
                try
                {
                    Denominator = lastplotsettingsdata.GetDoubleParam("Denominator");
                }
                catch (Exception)
                {
                }
            }
            // Returns the argument unchanged, null included.
            return lastplotsettingsdata;
        }
        #endregion
       
        #region properties
        /// <summary>
        /// this static instance of the viewmodel
        /// </summary>
        /// <param name="init">Set to true to initialize the master values</param>
        /// <returns></returns>
        public static IxdeRoPlotConfiguration getInstance(bool init)
        {
            // Creates the shared instance on first use; the constructor also records it as shared,
            // so both paths agree.
            if (_vm == null)
            {
                _vm = new IxdeRoPlotConfiguration();
            }
            // With init true, every call reruns InitializeMasterValues, rebuilding the lists and
            // resetting the selections. This discards values applied by SetPreviousSettings, so
            // that method has to be called afterwards.
            if(init) _vm.InitializeMasterValues();
            return _vm;
        }

        public string ProjectName
        {
            get
            {
                return projectname;
            }
            set
            {
                projectname = value;
                OnPropertyChanged("ProjectName");
            }
        }

        public ObservableCollection<Drawing> DrawingList
        {
            get
            {
                return _drawinglist;
            }
            set
            {
                _drawinglist = value;
                OnPropertyChanged("DrawingList");
            }
        }

        public ObservableCollection<Drawing> SelectedDrawingList
        {
            get
            {
                return _selecteddrawinglist;
            }
            set
            {
                _selecteddrawinglist = value;
                OnPropertyChanged("SelectedDrawingList");
            }
        }

        public ObservableCollection<PlotDevice> DeviceList
        {
            get
            {
                return _devicelist;
            }
            set
            {
                _devicelist = value;
                OnPropertyChanged("DeviceList");
            }
        }

        public PlotDevice SelectedPlotDevice
        {
            get
            {
                return _selectedplotdevice;
            }
            set
            {
                _selectedplotdevice = value;
                OnPropertyChanged("SelectedPlotDevice");
            }
        }

        public ObservableCollection<PlotConfig> PlotConfigList
        {
            get
            {
                return _plotconfiglist;
            }
            set
            {
                _plotconfiglist = value;
                OnPropertyChanged("PlotConfigList");
            }
        }

        public PlotConfig SelectedPlotConfig
        {
            get
            {
                return _selectedplotconfig;
            }
            set
            {
                _selectedplotconfig = value;
                OnPropertyChanged("SelectedPlotConfig");
            }
        }

        public ObservableCollection<PlotStyle> PlotStyleList
        {
            get
            {
                return _plotstylelist;
            }
            set
            {
                _plotstylelist = value;
                OnPropertyChanged("PlotStyleList");
            }
        }

        public PlotStyle SelectedPlotStyle
        {
            get
            {
                return _selectedplotstyle;
            }
            set
            {
                _selectedplotstyle = value;
                OnPropertyChanged("SelectedPlotStyle");
            }
        }

        public ObservableCollection<PaperSize> PaperSizeList
        {
            get
            {
                return _papersizelist;
            }
            set
            {
                _papersizelist = value;
                OnPropertyChanged("PaperSizeList");
            }
        }

        public PaperSize SelectedPaperSize
        {
            get
            {
                return _selectedpapersize;
            }
            set
            {
                _selectedpapersize = value;
                OnPropertyChanged("SelectedPaperSize");
            }
        }

        public ObservableCollection<PaperArea> PaperAreaList
        {
            get
            {
                return _paperarealist;
            }
            set
            {
                _paperarealist = value;
                OnPropertyChanged("PaperAreaList");
            }
        }

        /// <summary>
        /// The setter needs a non-null value with a non-null DisplayName, because it reads the name
        /// before notifying. "modell" in any case gives fixed text and enables the structure
        /// option; any other area, such as "Layouts", gives "Struktur for filnamn: Layouts" and
        /// disables it.
        /// </summary>
        public PaperArea SelectedPaperArea
        {
            get
            {
                return _selectedpaperarea;
            }
            set
            {
                _selectedpaperarea = value;
                if (_selectedpaperarea.DisplayName.ToLower() == "modell")
                {
                    StrukturForFilnamn = "Struktur for filnamn: Modell";
                    StrukturForFilnamnIsEnabled = true;
                }
                else
                {
                    StrukturForFilnamn = "Struktur for filnamn: " + _selectedpaperarea.DisplayName;
                    StrukturForFilnamnIsEnabled = false;
                }
                // SelectedPaperArea is announced after the two structure properties, so listeners
                // see them already updated.
                OnPropertyChanged("SelectedPaperArea");
            }
        }

        public ObservableCollection<PlotToFileType> PlotToFileTypeList
        {
            get
            {
                return _plottofiletypelist;
            }
            set
            {
                _plottofiletypelist = value;
                OnPropertyChanged("PlotToFileTypeList");
            }
        }

        public ObservableCollection<PlotScale> PlotScaleList
        {
            get
            {
                return _plotscalelist;
            }
            set
            {
                _plotscalelist = value;
                OnPropertyChanged("PlotScaleList");
            }
        }

        public PlotScale SelectedPlotScale
        {
            get
            {
                return _selectedplotscale;
            }
            set
            {
                _selectedplotscale = value;
                OnPropertyChanged("SelectedPlotScale");
            }
        }

        public PaperArea SelectedPlotToFileType
        {
            get
            {
                return _selectedplottofiletype;
            }
            set
            {
                _selectedplottofiletype = value;
                OnPropertyChanged("SelectedPlotToFileType");
            }
        }

        public ObservableCollection<Unit> UnitsList
        {
            get
            {
                return _unitslist;
            }
            set
            {
                _unitslist = value;
                OnPropertyChanged("UnitsList");
            }
        }

        public Unit SelectedUnits
        {
            get
            {
                return _selectedunits;
            }
            set
            {
                _selectedunits = value;
                OnPropertyChanged("SelectedUnits");
            }
        }

        public bool CenterPlot
        {
            get
            {
                return _centerplot;
            }
            set
            {
                _centerplot = value;
                OnPropertyChanged("CenterPlot");
            }
        }

        public bool FitToScale
        {
            get
            {
                return _fittoscale;
            }
            set
            {
                _fittoscale = value;
                OnPropertyChanged("FitToScale");
            }
        }

        public bool ChoosePaperSizeAsDwg
        {
            get
            {
                return _choosepapersizeasdwg;
            }
            set
            {
                _choosepapersizeasdwg = value;
                OnPropertyChanged("ChoosePaperSizeAsDwg");
            }
        }

        public bool PlotToFile
        {
            get
            {
                return _plottofile;
            }
            set
            {
                _plottofile = value;
                OnPropertyChanged("PlotToFile");
            }
        }

        public string StrukturForFilnamn
        {
            get
            {
                return _strukturforfilnamn;
            }
            set
            {
                _strukturforfilnamn = value;
                OnPropertyChanged("StrukturForFilnamn");
            }
        }

        /// <summary>
        /// Driven by SelectedPaperArea: true only for the "Modell" area, unless it is set directly
        /// afterwards, as Clone does.
        /// </summary>
        public bool StrukturForFilnamnIsEnabled
        {
            get
            {
                return _strukturforfilnamnisenabled;
            }
            set
            {
                _strukturforfilnamnisenabled = value;
                OnPropertyChanged("StrukturForFilnamnIsEnabled");
            }
        }

        public bool StrukturForFilnamnIsChecked
        {
            get
            {
                return _strukturforfilnamnischecked;
            }
            set
            {
                _strukturforfilnamnischecked = value;
                OnPropertyChanged("StrukturForFilnamnIsChecked");
            }
        }

        public double Numerator
        {
            get
            {
                return _numerator;
            }
            set
            {
                _numerator = value;
                OnPropertyChanged("Numerator");
            }
        }

        public double Denominator
        {
            get
            {
                return _denominator;
            }
            set
            {
                _denominator = value;
                OnPropertyChanged("Denominator");
            }
        }
#endregion

        /// <summary>
        /// Passes each string to GblVal.AppendLog in list order; an empty list logs nothing and a
        /// null list throws.
        /// </summary>
        public void WriteToFile(List<string> stringlist)
        {
            for (int i = 0; i < stringlist.Count; i++)
            {
                iutility.GblVal.AppendLog(stringlist[i]);
            }
        }

        /// <summary>
        /// Shallow copy: the drawing list and the selected option objects are shared with the
        /// source, not copied. Lists, ProjectName and StrukturForFilnamn are not copied. The
        /// clone does not become the shared instance.
        /// </summary>
        public object Clone()
        {
            // The new instance has no PropertyChanged subscribers yet, so the setters below raise
            // no events.
            IxdeRoPlotConfiguration vmclone = new IxdeRoPlotConfiguration();
            vmclone.PlotToFile = PlotToFile;
            vmclone.CenterPlot = CenterPlot;
            vmclone.ChoosePaperSizeAsDwg = ChoosePaperSizeAsDwg;
            vmclone.Denominator = Denominator;
            vmclone.FitToScale = FitToScale;
            vmclone.Numerator = Numerator;
            vmclone.SelectedDrawingList = SelectedDrawingList;
            // The source must have a non-null SelectedPaperArea, because the area setter reads its
            // name; the setter also rebuilds the clone's structure text from that area.
            vmclone.SelectedPaperArea = SelectedPaperArea;
            vmclone.SelectedPlotConfig = SelectedPlotConfig;
            try
            {
                vmclone.SelectedPlotDevice = SelectedPlotDevice;
            }
            catch (Exception)
            {
            }
            vmclone.SelectedPaperSize = SelectedPaperSize;
            vmclone.SelectedPlotScale = SelectedPlotScale;
            vmclone.SelectedPlotStyle = SelectedPlotStyle;
            vmclone.SelectedPlotToFileType = SelectedPlotToFileType;
            vmclone.SelectedUnits = SelectedUnits;
            vmclone.StrukturForFilnamnIsChecked = StrukturForFilnamnIsChecked;
            // Must follow the SelectedPaperArea copy, because the area setter overwrites IsEnabled;
            // copying it afterwards keeps the source's value.
            vmclone.StrukturForFilnamnIsEnabled = StrukturForFilnamnIsEnabled;
            return vmclone;
        }
    }
}
