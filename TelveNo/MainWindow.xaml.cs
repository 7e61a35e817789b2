/*
 * Runs a multi-page wizard that loads drawings from a project database, collects plot settings and
 * prints the selected drawings to PDF through PlotPageViewModel. btnOpen_Click fills the shared
 * IxdeRoPlotConfiguration that every page binds to. The page Initialize and Commit handlers,
 * chosen by page name, check that state and copy it into the static GblVal: the PlotSettings
 * snapshot, PlotToFolder and the option flags. The page 3 commit must run before the page 4
 * Initialize and before Finish, because both of those read GblVal.PlotSettings. Registry flags are
 * set just before plotting and reset when the window closes. Named plot settings and named drawing
 * selections are saved, loaded and deleted through small WinForms dialogs and GblVal pointer
 * functions.
 */
using System.Collections.ObjectModel;
using AvalonWizard;
using iutility;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MessageBox = System.Windows.MessageBox; 
using FileAttributes = System.IO.FileAttributes;
namespace TelveNo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Backing field for getInstance; it stays null until getInstance is first called, and a
        /// MainWindow built with new elsewhere is not stored here.
        /// </summary>
        private static MainWindow _instance;
        /// <summary>
        /// Set once Finish passes the folder check; while it is true FinishButtonClickEvent returns
        /// at once, so a second Finished event cannot start another plot run in this window.
        /// </summary>
        private bool WizardFinished = false;
        /// <summary>
        /// Receives an EventLogItem from each wizard and page event handler in this class; it is
        /// built first in the constructor, before any handler is wired.
        /// </summary>
        private readonly EventLogWindow logWindow;
       
        /// <summary>
        /// Main window constructor
        /// </summary>
        /// <remarks>
        /// Set the list sources of the list boxes to various
        /// different enums.
        /// </remarks>
        public MainWindow()
        {
            logWindow = new EventLogWindow();
            InitializeComponent();
            // The combos are filled with the enum values themselves, so a selected item is the
            // enum value and not its text.
            cmbWizardStyle.Items.Add(WizardStyle.Aero);
            cmbWizardStyle.Items.Add(WizardStyle.Classic);
            cmbWizardStyle.Items.Add(WizardStyle.Modern);

            cmbAeroGlowStyle.Items.Add(AeroGlowStyle.None);
            cmbAeroGlowStyle.Items.Add(AeroGlowStyle.KeepText);
            cmbAeroGlowStyle.Items.Add(AeroGlowStyle.KeepGlowAndFont);
            cmbAeroGlowStyle.Items.Add(AeroGlowStyle.KeepTextRender);

            
            // Wire up our various events
            wizard.Finished += FinishButtonClickEvent;
            // Cancelled closes the window; after a plot run the cancel button is relabelled, so
            // this same event is also how the user leaves a finished run.
            wizard.Cancelled += CancelWizardEvent;
            wizard.CurrentPageChanged += LogWizardEvent;
            wizard.PageSetupSelected += wizard_PageSetupSelected;

            Closing += MainWindow_Closing;

            // Wire up the commit, rollback, and initializing
            // events so we can update the activity window
            foreach (WizardPage page in wizard.Pages)
            {
                // Commit and Rollback share LogPageEvent, which tells them apart by routed event
                // name; Initialize goes to LogPageInit, which also prepares each page beyond
                // logging it.
                page.Commit += LogPageEvent;
                page.Rollback += LogPageEvent;
                page.Initialize += LogPageInit;
            }
            // FinishButtonClickEvent replaces this text once plotting is done.
            wizard.CancelButtonContent = "Avbryt";

            // The shared configuration becomes the binding source for the window; DrawingList is
            // replaced with an empty collection so the drawing grid stays empty until
            // btnOpen_Click loads a project.
            this.DataContext = IxdeRoPlotConfiguration.getInstance(true);
            ((IxdeRoPlotConfiguration)this.DataContext).DrawingList = new ObservableCollection<Drawing>();
            PlotStyleListCombobox.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs however the window is closed. It turns the BypassSaveAs registry value back to "0"
        /// after FinishButtonClickEvent set it to "1". Then, for two host module names compared
        /// case-insensitively, it sends a fixed command string to the host through DLLWraper.
        /// </summary>
        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            WriteValue(Registry.CurrentUser, "SOFTWARE\\IxdeRo PDF Writer", "BypassSaveAs", "0");

            if (iutility.GblVal.ParentModuleName.ToLower()=="icad" || iutility.GblVal.ParentModuleName.ToLower() == "bcad")
            {
                DLLWraper.RunCommand("(command) ");
            }
        }

        /// <summary>
        /// Creates or opens subKey under regGroup and writes KeyName with Value, so strings passed
        /// by this class are stored as string values. A null key from CreateSubKey ends the call
        /// quietly, and exceptions from SetValue are swallowed, so callers get no sign that the
        /// write failed.
        /// </summary>
        public static void WriteValue(RegistryKey regGroup, string subKey, string KeyName, object Value)
        {
            var writeHere = regGroup.CreateSubKey(subKey);


            if (writeHere == null)
                return;

            try
            {
                writeHere.SetValue(KeyName, Value);
                writeHere.Close();
            }

            catch (Exception)
            {
            }
        }

       
        /// <summary>
        /// MainWindow singleton accessor
        /// </summary>
        /// <returns>The shared MainWindow</returns>
        public static MainWindow getInstance()
        {
            // Lazy creation: the first call builds the window, and every later call returns that
            // same instance.
            if (_instance == null)
            {
                _instance = new MainWindow();
            }
            return _instance;
        }

        void wizard_PageSetupSelected(object sender, RoutedEventArgs e)
        {
            var combo = (ComboBox)sender;
        }

       
        /// <summary>
        /// Handles the wizard's Finished event. The print folder is checked, and created if
        /// missing, first. Next the options are copied from the check boxes into GblVal and the
        /// registry flags are set. Only then does PlotPageViewModel.Plot run, using the
        /// GblVal.PlotSettings snapshot taken when page 3 was committed.
        /// </summary>
        void FinishButtonClickEvent(object sender, RoutedEventArgs e)
        {
            if (WizardFinished == true)
            {
                return;
            }

            logWindow.AddLogItem(new EventLogItem
            {
                Sender = "Wizard",
                EventName = e.RoutedEvent.Name
            });
            try
            {
                // A missing or uncreatable folder sends the user back one page instead of
                // finishing; WizardFinished stays false, so Finish can be tried again.
                if (!validatePrintFolder())
                {
                    wizard.PreviousPage();
                    return;
                }
                // Set before plotting starts, so if Plot throws, the catch shows the error and
                // every later Finished event is still ignored.
                WizardFinished = true;
                // .Value on the nullable IsChecked needs a definite state; a null state would
                // throw InvalidOperationException into the catch below.
                GblVal.PlotDateTime = chkPlotDateTime.IsChecked.Value;
                GblVal.OpenPDF = chkOpenPDF.IsChecked.Value;

                var pvm = new PlotPageViewModel();
               
                stackwarning.Visibility = Visibility.Visible;
                txtWarning.Text = "Utskrift pågår.\nStäng inte dialogen.";
                // The warning panel and the log link are stored in GblVal, which makes them
                // reachable by other code while Plot runs.
                GblVal.stackwarning = stackwarning;
                GblVal.viewlog = viewlog;

                Stopwatch stopwatch = Stopwatch.StartNew();
                

                // BypassSaveAs "1" is written before Plot and reset to "0" in MainWindow_Closing;
                // ViewPDF mirrors the Open PDF option as "1" or "0".
                WriteValue(Registry.CurrentUser, "SOFTWARE\\IxdeRo PDF Writer", "BypassSaveAs", "1");
                WriteValue(Registry.CurrentUser, "SOFTWARE\\IxdeRo PDF Writer", "ViewPDF", GblVal.OpenPDF ? "1" : "0");

                // GblVal.FilesToRotate starts as a new empty list before Plot runs.
                GblVal.FilesToRotate = new List<string>();
                pvm.Plot(GblVal.PlotSettings);
                // Counts only the drawings still marked selected in the snapshot's
                // SelectedDrawingList; page 4 already kept only selected drawings, so this is
                // normally that list's length.
                var totalfiles = GblVal.PlotSettings.SelectedDrawingList.Where(s => s.DrawingSelected == true).ToList().Count;

                if (iutility.GblVal.ParentModuleName.ToLower() == "icad")
                {
                    // For this one host name the calling thread sleeps 5 seconds per drawing
                    // before the warning is hidden. With 3 selected drawings that is 5000 * 3 =
                    // 15000 ms, during which the window does not respond.
                    Thread.Sleep(5000 * totalfiles);
                    stackwarning.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    stackwarning.Visibility = Visibility.Hidden;
                }
                // After a run the page is locked with no back, next or finish. Only the relabelled
                // cancel button is left, and it closes the window through CancelWizardEvent.
                wizard.CurrentPage.AllowBack = false;
               
                wizard.CurrentPage.AllowNext = false;
                wizard.CurrentPage.ShowNext = false;
                wizard.CurrentPage.AllowFinish = false;
                
                wizard.CancelButtonContent = "Slutför";
                // Restores a minimized window and brings it forward; switching Topmost on and then
                // off raises it above other windows without leaving it pinned on top.
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                Activate();

                Topmost = true;
                Topmost = false;
                this.Focus();
            }
            catch (Exception  ex)
            {
                // Any exception from the run is shown with its stack trace; WizardFinished may
                // already be true here, which keeps the finish path blocked.
                MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Logs page changes only; unlike LogPageInit it does no page setup.
        /// </summary>
        void LogWizardEvent(object sender, RoutedEventArgs e)
        {
            logWindow.AddLogItem(new EventLogItem
            {
                Sender = "Wizard",
                EventName = e.RoutedEvent.Name
            });
        }

        /// <summary>
        /// Closing from here also runs MainWindow_Closing, so the bypass registry flag is reset
        /// whether the wizard is left before or after plotting.
        /// </summary>
        void CancelWizardEvent(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handles both Commit and Rollback for every page, but only commits do any work. Which
        /// checks run is chosen by wizard.CurrentPage.Name, compared lowercased, not by e.Page. A
        /// failed check sets e.Cancel to true, and nothing here sets it back to false.
        /// </summary>
        void LogPageEvent(object sender, WizardPageConfirmEventArgs e)
        {
            // The entry is logged before any check runs, so ParameterValue shows the Cancel value
            // as it arrived, not the result of the checks below.
            logWindow.AddLogItem(new EventLogItem 
            { 
                Sender = e.Page != null ? e.Page.Header.ToString() : "null" ,
                EventName = e.RoutedEvent.Name,
                ParameterName= "Cancel",
                ParameterValue = e.Cancel.ToString()
            });


            if (e.RoutedEvent.Name.ToLower() == "commit")
            {
                // Page 3 commit: it checks the plot settings and stores the snapshot that Finish
                // plots. Page 4's Initialize writes SelectedDrawingList into GblVal.PlotSettings,
                // so this commit must have run before it.
                if (wizard.CurrentPage.Name.ToLower() == "awwizardpage3")
                {
                    // plot pagging
                    IxdeRoPlotConfiguration pc = null;
                    try
                    {
                        // If pc ends up null, ValidatePlot's own catch returns false, so the
                        // commit is cancelled with no message, and the Clone call below then fails
                        // into its own message box.
                        pc = (IxdeRoPlotConfiguration)this.DataContext;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Ln 176 " + ex.Message + " " + ex.StackTrace);
                    }

                    try
                    {
                        // ValidatePlot also writes the device, the paper size and PlotToFile into
                        // pc, so those values are set before the clone below is taken.
                        if (!ValidatePlot(pc))
                        {
                            e.Cancel = true;

                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Ln 190 " + ex.Message + " " + ex.StackTrace);
                    }

                    try
                    {
                        // The clone is taken even when validation has just cancelled the commit;
                        // the next commit of this page replaces it.
                        GblVal.PlotSettings = (IxdeRoPlotConfiguration)pc.Clone();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Ln 199 " + ex.Message + " " + ex.StackTrace);
                    }
                }

                // Page 2 commit: the project file must exist and at least one drawing must be
                // selected. When acadexe is "2012", no selected drawing may carry the header tag
                // that DwgIs2013 checks.
                if (wizard.CurrentPage.Name.ToLower() == "awwizardpage2")
                {
                    try
                    {
                        // Any exception while reading Exists is treated the same as a missing
                        // project file.
                        if (!GblVal.IxdeRoTeleProjectFileInfo.Exists)
                        {
                            MessageBox.Show("Projektfil saknas");
                            e.Cancel = true;
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Projektfil saknas");
                        e.Cancel = true;
                    }
                    
                    try
                    {
                        if (((IxdeRoPlotConfiguration)this.DataContext).DrawingList.Where(d => d.DrawingSelected == true).ToArray().Length == 0)
                        {
                            MessageBox.Show("Välj ritningar för utskrift");
                            e.Cancel = true;
                        }
                        
                        // Each selected drawing is checked at SearchPath + "\" + FileName, and
                        // every match is collected so that one message lists them all, one path
                        // per line. Example: with a.dwg and c.dwg tagged and b.dwg not, the
                        // message ends with the paths of a and c, and the commit is cancelled
                        // once.
                        var drawings = ((IxdeRoPlotConfiguration)this.DataContext).DrawingList.Where(d => d.DrawingSelected == true).ToArray();
                        var isdwg2013 = false;
                        var dwgstring = new StringBuilder();
                        for (var i = 0; i <= drawings.Length - 1; i++)
                        {
                            if (iutility.GblVal.acadexe=="2012")
                            { 
                                if (DwgIs2013(drawings[i].DrawingPath + "\\" + drawings[i].DrawingName) == true)
                                {
                                    dwgstring.AppendLine(drawings[i].DrawingPath + "\\" + drawings[i].DrawingName);
                                    isdwg2013 = true;
                                }
                            }
                        }

                        if (isdwg2013)
                        {
                            MessageBox.Show("Ritningen kan inte hanteras eftersom den är skapat i ett nyare filformat. " + Environment.NewLine + dwgstring.ToString());
                            e.Cancel = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception in this block, including one from DwgIs2013 while reading
                        // a file, is reported with the same "choose drawings" message and not with
                        // its real cause.
                        MessageBox.Show("Välj ritningar för utskrift");
                        e.Cancel = true;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Opens the file as text and compares the first six characters of its first line with a
        /// fixed tag, returning true on a match. The file must exist and its first line must hold
        /// at least six characters; otherwise OpenText, ReadLine or Substring throws to the caller.
        /// </summary>
        public bool DwgIs2013(string filename)
        {
            var isdwg2013 = false;
            var objStrmReader = System.IO.File.OpenText(filename);
            var dwg_version = objStrmReader.ReadLine();
            objStrmReader.Close();
            objStrmReader = null;
            if (dwg_version.Substring(0, 6) == "AC1027")
            {
                isdwg2013 = true;
            }
            else
            {
                isdwg2013 = false;
            }
            return isdwg2013;
        }

        /// <summary>
        /// Runs as each page is entered. It logs the entry with the previous page's header, then
        /// prepares the page by name. Page 2 gates the Next button, page 3 fills the print folder
        /// and scale controls from the project's last saved settings, and page 4 builds the
        /// numbered list of drawings to plot.
        /// </summary>
        void LogPageInit(object sender, WizardPageInitEventArgs e)
        {
            logWindow.AddLogItem(new EventLogItem 
            { 
                Sender = e.Page != null ? e.Page.Header.ToString() : "null", 
                EventName = e.RoutedEvent.Name,
                ParameterName = "Previous Page",
                ParameterValue = e.PreviousPage != null ? e.PreviousPage.Header.ToString() : "null"

            });
            // Next is allowed only when the project file exists and at least one drawing is
            // selected, and either check throwing counts as a failure. This runs only on entering
            // the page; btnOpen_Click sets AllowNext itself after it loads a project.
            if (wizard.CurrentPage.Name.ToLower() == "awwizardpage2")
            {
                
                var next = true;
                try
                {
                    if (!GblVal.IxdeRoTeleProjectFileInfo.Exists)
                    {
                        next = false;
                    }
                }
                catch (Exception)
                {
                    next = false;
                }
                try
                {

                    if (((IxdeRoPlotConfiguration)this.DataContext).DrawingList.Where(d => d.DrawingSelected == true).ToArray().Length == 0)
                    {
                        next = false;
                    }
                }
                catch (Exception)
                {
                    next = false;
                }
                wizard.CurrentPage.AllowNext = next;
            }

            if (wizard.CurrentPage.Name.ToLower() == "awwizardpage3")
            {
                var config = (IxdeRoPlotConfiguration)this.DataContext;
                // The print folder box starts at the project's directory, and PlotToFolder takes
                // its UNC form; both may be replaced below by the folder saved with the project's
                // previous settings.
                txtPrintFolder.Text = GblVal.IxdeRoTeleProjectFileInfo.Directory.FullName;
            

                GblVal.PlotToFolder = GblVal.UNCPath(txtPrintFolder.Text);

                // Previous settings are read for the project file and passed through
                // SetPreviousSettings. Its return value is used as the settings map, and null
                // leads to the fit-to-scale defaults further down.
                var pdm = GblVal.PointerGetPlotSettings(GblVal.IxdeRoTeleProjectFileInfo);
               

                var previousSettings = config.SetPreviousSettings(pdm);
                if (previousSettings != null)
                {
                    // Same decision table as restore_print_settings. A saved FitToScale of true
                    // means fit, with all scale controls off. Otherwise the saved
                    // SelectedPlotScale is looked up by display name, ignoring case, with only the
                    // list side trimmed. A match named custom enables the scale list, the units
                    // and both unit boxes; any other match enables only the scale list; no match
                    // falls back to fit. Example: a saved "1:50" finds an item shown as "1:50 "
                    // and enables only cmbScaleList.
                    if (System.Convert.ToBoolean(previousSettings["FitToScale"]) == true)
                    {
                        config.FitToScale = true;
                        cmbScaleList.IsEnabled = false;
                        cmbUnits.IsEnabled = false;
                        txtUnit1.IsEnabled = false;
                        txtUnit2.IsEnabled = false;

                    }
                    else
                    {
                        var plotscales = config.PlotScaleList.ToList().Where(d => d.DisplayName.ToLower().Trim() == previousSettings.GetStrParam("SelectedPlotScale").ToLower());
                        var plotscalefirst = plotscales.FirstOrDefault();
                        if (plotscalefirst != null)
                        {
                            config.SelectedPlotScale = plotscalefirst;
                            if (config.SelectedPlotScale.DisplayName.ToLower() == "custom")
                            {
                                config.FitToScale = false;
                                cmbScaleList.IsEnabled = true;
                                cmbUnits.IsEnabled = true;
                                txtUnit1.IsEnabled = true;
                                txtUnit2.IsEnabled = true;

                            }
                            else
                            {
                                config.FitToScale = false;
                                cmbScaleList.IsEnabled = true;
                                cmbUnits.IsEnabled = false;
                                txtUnit1.IsEnabled = false;
                                txtUnit2.IsEnabled = false;

                            }
                        }
                        else
                        {
                            config.FitToScale = true;
                            cmbScaleList.IsEnabled = false;
                            cmbUnits.IsEnabled = false;
                            txtUnit1.IsEnabled = false;
                            txtUnit2.IsEnabled = false;

                        }
                    }

                    try
                    {
                        // Any exception here is swallowed, which leaves PlotToFolder at the UNC
                        // project directory set above.
                        GblVal.PlotToFolder = previousSettings.GetStrParam("PlotToFolder");
                    }
                    catch (Exception ex)
                    {

                    }

                    // An empty saved folder must not blank the text box. The box, and the folder
                    // plotted to, keep the project directory in that case.
                    if (GblVal.PlotToFolder != null && GblVal.PlotToFolder != string.Empty)
                    {
                        txtPrintFolder.Text = GblVal.PlotToFolder;
                    }
                    else
                    {
                        GblVal.PlotToFolder = GblVal.UNCPath(txtPrintFolder.Text);
                    }
                    try
                    {
                        // The saved PlotDateTime goes into GblVal, but a disabled check box is
                        // forced to unchecked. btnOpen_Click disables the box for projects flagged
                        // by PointerIsTeleRegProject, so for those Finish reads false from the box
                        // and overwrites GblVal.PlotDateTime with it.
                        GblVal.PlotDateTime = System.Convert.ToBoolean(previousSettings.GetStrParam("PlotDateTime"));
                        if (chkPlotDateTime.IsEnabled)
                        { 
                            chkPlotDateTime.IsChecked = GblVal.PlotDateTime;
                        }
                        else
                        {
                            chkPlotDateTime.IsChecked = false;
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    
                    try
                    {
                        // Same pattern for the Open PDF option: the saved value goes into GblVal,
                        // and the box shows it only while the box is enabled.
                        GblVal.OpenPDF = System.Convert.ToBoolean(previousSettings.GetStrParam("OpenPDF"));
                        if (chkOpenPDF.IsEnabled)
                        { 
                            chkOpenPDF.IsChecked = GblVal.OpenPDF;
                        }
                        else
                        {
                            chkOpenPDF.IsChecked = false;

                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    
                    // Disables the box again for flagged projects, since IsEnabled is otherwise
                    // set only in btnOpen_Click.
                    if (GblVal.bIsTeleRegProject== true)
                    {
                        chkPlotDateTime.IsEnabled = false;
                    }
                    

                }
                else
                {

                    // With no previous settings the page starts in fit-to-scale mode, with every
                    // scale control off.
                    config.FitToScale = true;
                    cmbScaleList.IsEnabled = false;
                    cmbUnits.IsEnabled = false;
                    txtUnit1.IsEnabled = false;
                    txtUnit2.IsEnabled = false;

                }

                // Shows the device name that ValidatePlot also writes into SelectedPlotDevice.
                txtPlotDeviceName.Text = GblVal.dwg2pdfpc3;

                // Whichever branch above ran, the scale controls end up disabled whenever config
                // is left in fit-to-scale mode.
                if (config.FitToScale==true) {
                    config.FitToScale = true;
                    cmbScaleList.IsEnabled = false;
                    cmbUnits.IsEnabled = false;
                    txtUnit1.IsEnabled = false;
                    txtUnit2.IsEnabled = false;
                    
                }
            }
            

            // Page 4: each selected drawing is copied into a new Drawing, numbered from 1 in list
            // order. Example: A selected, B not, C selected gives A with SNo 1 and C with SNo 2.
            // Because these are new objects, changes made to them do not reach the items in
            // DrawingList.
            if (wizard.CurrentPage.Name.ToLower() == "awwizardpage4")
            {
                var allDrawings = ((IxdeRoPlotConfiguration)this.DataContext).DrawingList;
                var checkeddrawings = new List<Drawing>(allDrawings.Where(d => d.DrawingSelected == true).ToList());
                var selectedrawings = checkeddrawings.Select((dwg, i) => new Drawing
                {
                    DrawingName = dwg.DrawingName,
                    DrawingPath = dwg.DrawingPath,
                    dwglkey = dwg.dwglkey,
                    DrawingSelected = dwg.DrawingSelected,
                    SNo = i + 1,
                    ProgressColor = dwg.ProgressColor,
                    ProgressPercentage = dwg.ProgressPercentage,
                    ProgressPercentageString = dwg.ProgressPercentageString,
                    BlanketType = dwg.BlanketType

                }).ToList();

                // The same collection instance goes to the binding and to GblVal.PlotSettings,
                // which the page 3 commit must already have set.
                var onlySelected = new ObservableCollection<Drawing>(selectedrawings);
                ((IxdeRoPlotConfiguration)this.DataContext).SelectedDrawingList = onlySelected;
                GblVal.PlotSettings.SelectedDrawingList = onlySelected;


            }
        }
        
        /// <summary>
        /// Goes through the installed printers and asks WMI for each one's Win32_Printer record. It
        /// returns the first record whose driver name starts with a fixed prefix followed by
        /// converterVersion and whose DeviceID contains "pdf". The four-digit numbers in that name
        /// are rewritten according to a host key read from a file. If no record qualifies, a fixed
        /// default name is returned.
        /// </summary>
        public string GetPrinterInfo()
        {
            foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                var managementScope = new ManagementScope(ManagementPath.DefaultPath);
                managementScope.Connect();
                // Backslashes and single quotes are escaped for the WQL string literal. Example: a
                // printer named \\srv\pdf becomes \\\\srv\\pdf in the query, and O'Neil becomes
                // O\'Neil.
                var query = new SelectQuery { QueryString = "SELECT * FROM Win32_Printer WHERE Name = '" + printer.Replace("\\", "\\\\").Replace("'", "\\'") + "'" };
                var searcher = new ManagementObjectSearcher(managementScope, query);
                var found = searcher.Get();
                var converterVersion = "500";
                var teleInFile = new FileInfo(iutility.GblVal.AppPath + "\\IxdeRoTELE.in");

                // The host key is the lowercased first line of the .in file in the application
                // folder; this file is read again for every printer in the loop.
                var hostKey = File.ReadAllLines(teleInFile.FullName)[0].ToLower();
                // && binds tighter than ||, so the last test requires both the product folder text
                // and "\r17" in the key. converterVersion is already "500", so this branch changes
                // nothing; only an r13 key switches it to "450".
                if (hostKey.Contains("progecad\\r14") || hostKey.Contains("progecad\\r15") || hostKey.Contains("progecad\\r16") || hostKey.Contains("progecad") && hostKey.Contains("\\r17"))
                {
                    converterVersion = "500";
                }
                if (hostKey.Contains("progecad\\r13"))
                {
                    converterVersion = "450"; 
                }
                foreach (var objManagement in found)
                {
                    // Returns from the first qualifying record. A key that matches none of the
                    // four branches returns nothing here and the search goes on, so such a key
                    // always ends at the default name. Example: with an r15 key, the three other
                    // numbers in that branch's Replace calls all become that branch's target
                    // number.
                    if (objManagement["DriverName"].ToString().ToLower().StartsWith("amyuni document converter " + converterVersion) && objManagement["DeviceID"].ToString().ToLower().Contains("pdf"))
                    {
                        if (hostKey.Contains("progecad\\r14"))
                        {
                            return objManagement["Name"].ToString().Replace("2015","2014").Replace("2016", "2014").Replace("2017", "2014");
                        }
                        else if (hostKey.Contains("progecad\\r15"))
                        {
                            return objManagement["Name"].ToString().Replace("2014", "2015").Replace("2016", "2015").Replace("2017", "2015");

                        }
                        else if (hostKey.Contains("progecad\\r16"))
                        {
                            return objManagement["Name"].ToString().Replace("2014", "2016").Replace("2015", "2016").Replace("2017", "2016");

                        }
                        else if (hostKey.Contains("progecad") && hostKey.Contains("\\r17"))
                        {
                            return objManagement["Name"].ToString().Replace("2014", "2017").Replace("2015", "2017").Replace("2016", "2017");

                        }
                        
                    }
                }
            }
            return "progeCAD PDF Printer 2014";
        }

        /// <summary>
        /// Sets the next wizard page to the page chosen in the combo box
        /// </summary>
        /// <param name="sender">The combo box holding the page choice</param>
        /// <param name="e">Standard SelectionChanged event arguments</param>
        void OnNextPageChanged(object sender, SelectionChangedEventArgs e)
        {
            // Points the current page's NextPage at the wizard page three places after the combo's
            // selected index: index 0 picks Pages[3] and index 1 picks Pages[4], and an index past
            // the end gives null. On page 3 nothing changes when ValidatePlot fails.
            var combo = (ComboBox)sender;

            if (wizard.CurrentPage.Name.ToLower() == "awwizardpage3")
            {
                if (!ValidatePlot((IxdeRoPlotConfiguration)this.DataContext))
                {
                    return;
                }
            }

            wizard.CurrentPage.NextPage = wizard.Pages.ElementAtOrDefault(combo.SelectedIndex + 3);
        }



        /// <summary>
        /// Checks the settings in a fixed order and stops at the first failure with one message:
        /// page setup, paper area, plot style, then print folder. Each call also writes into
        /// plotconfig: the device from GblVal.dwg2pdfpc3, paper "A4" and PlotToFile true. Any
        /// exception returns false with no message.
        /// </summary>
        public bool ValidatePlot(IxdeRoPlotConfiguration plotconfig)
        {
            try
            {
                
                if (plotconfig.SelectedPlotConfig == null)
                {
                    MessageBox.Show("PlotPageViewModel: Invalid PageSetup");
                    return false;
                }
                plotconfig.SelectedPlotDevice = new PlotDevice() { DisplayName = GblVal.dwg2pdfpc3 };
                plotconfig.SelectedPaperSize = new PaperSize() {DisplayName = "A4"};
               
                // Because PlotToFile is set to true here, the folder check below always runs.
                plotconfig.PlotToFile = true;
                if (plotconfig.SelectedPaperArea == null)
                {
                    MessageBox.Show("Ogiltig pappersyta");
                    return false;
                }
                
                if (plotconfig.SelectedPlotStyle == null)
                {
                    MessageBox.Show("Ogiltig plottstil");
                    return false;
                }
                if (plotconfig.PlotToFile)
                {
                    if (GblVal.PlotToFolder == null || GblVal.PlotToFolder == string.Empty)
                    {
                        MessageBox.Show("Utskriftskattalog är tom");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        private void log(string msg)
        {
        }
        private static bool CallCommandlineApp(string progPath, string arguments)
        {
            var startinfo = new ProcessStartInfo
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                FileName = progPath,
                Arguments = arguments
            };
            var process = new Process { StartInfo = startinfo };
            process.Start();
            using (var reader = process.StandardOutput)
            {
                var output = reader.ReadToEnd();
                Console.WriteLine(output);
            }
            process.WaitForExit();
            return process.ExitCode == 0;
        }

        /// <summary>
        /// Reads the folder's inherited and explicit access rules, keyed by SID. It looks only at
        /// rules whose identity the current user holds as a role and whose rights include
        /// WriteData. Any such Deny returns false at once; otherwise the result is true if at least
        /// one such Allow was seen. Example: an Allow for Users plus a Deny for a group the user
        /// belongs to gives false, whatever their order. Only UnauthorizedAccessException is caught
        /// here.
        /// </summary>
        public static bool HasWritePermission(string pstrPath)
        {
            try
            {
                var blnReturn = false;

                // The current user's principal, used to check role membership

                var objPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                // Obtains the access control list of the sub directory in question
                var objAcl = Directory.GetAccessControl(pstrPath);

                var objAccessRules = objAcl.GetAccessRules(true, true, typeof(SecurityIdentifier));
                foreach (FileSystemAccessRule Rule in objAccessRules)
                {
                    if (objPrincipal.IsInRole(Rule.IdentityReference as SecurityIdentifier))
                    {
                        if ((FileSystemRights.WriteData & Rule.FileSystemRights) == FileSystemRights.WriteData)
                        {
                            if (Rule.AccessControlType == AccessControlType.Allow)
                            {

                                blnReturn = true;
                            }
                            else if (Rule.AccessControlType == AccessControlType.Deny)
                            {
                                return false;
                            }
                        }
                    }

                }

                return blnReturn;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads a project database chosen by the user. The path goes through GblVal.UNCPath, the
        /// file's read-only bit is cleared and the folder must pass a write test. Drawing rows are
        /// then read and split into drawings that can be listed and drawings that cannot, and the
        /// second group is shown in frmAlert. Cancelling that alert leaves the previous drawing
        /// list in place.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            using (var openFileDialog1 = new System.Windows.Forms.OpenFileDialog())
            {
                openFileDialog1.Filter = "*.sqlite|*.sqlite";
                if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    log("before db file selection");
                    txtProjectFileName.Text = GblVal.UNCPath(openFileDialog1.FileName);
                    log("after db file selection");
                    GblVal.IxdeRoTeleProjectFileInfo = new FileInfo(GblVal.UNCPath(txtProjectFileName.Text));
                    log("test1");
                    if (!GblVal.IxdeRoTeleProjectFileInfo.Exists)
                    {
                        MessageBox.Show("Projektfil saknas");
                    }
                    log("test2");
                    // Only the ReadOnly bit is removed; the file's other attributes are written
                    // back unchanged.
                    FileAttributes attributes = File.GetAttributes(GblVal.IxdeRoTeleProjectFileInfo.FullName);
                    log("test3");
                    attributes &= ~FileAttributes.ReadOnly;
                    log("test4");
                    File.SetAttributes(GblVal.IxdeRoTeleProjectFileInfo.FullName, attributes);
                    log("test5");
                    // The write test creates and deletes a file in the project's directory.
                    // GblVal.IxdeRoTeleProjectFileInfo has already been replaced at this point, so
                    // later pages see the new project even if loading stops here.
                    if (!access_permission(GblVal.UNCPath(GblVal.IxdeRoTeleProjectFileInfo.Directory.FullName)))
                    {
                        MessageBox.Show("Folder is ReadOnly");
                        return;
                    }

                    GblVal.IxdeRoTeleProjectFileInfo.Directory.Attributes &= ~System.IO.FileAttributes.ReadOnly;
                    log("test6");
                    // The wait cursor stays until one of the later exits resets it; the
                    // empty-table return and the alert-cancel return each restore the arrow
                    // themselves.
                    Mouse.OverrideCursor = Cursors.Wait;
                    log("test7");
                    
                    log("test8");
                    var dt = GblVal.PointerGetDrawingList(GblVal.IxdeRoTeleProjectFileInfo.FullName);

                    log("test9");
                    // An empty table disables Next and stops; otherwise Next is enabled before the
                    // rows are filtered.
                    if (dt.Rows.Count == 0)
                    {
                        wizard.CurrentPage.AllowNext = false;
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                        System.Windows.MessageBox.Show("Projektet saknar filer. Välj en projektdatabas som har filer i samma kattalog som projektet.");
                        return;
                    }
                    wizard.CurrentPage.AllowNext = true;
                    log("test10");
                    // A row is kept when FileName contains ".dwg" in any case, the file exists at
                    // SearchPath\FileName, and SearchPath's full name equals the project file's
                    // directory, ignoring case. SNo counts only kept rows, from 1, and BlanketType
                    // comes from a separate GblVal lookup per row. Example: with the project in
                    // \\srv\p, a row in \\srv\p\sub is left out even if its file exists.
                    var tmpDrawingList = dt.Rows.Cast<DataRow>().Where(d => Convert.ToString(d["FileName"]).ToLower().Contains(".dwg") && File.Exists(Convert.ToString(d["SearchPath"]) + "\\" + Convert.ToString(d["FileName"])) && new DirectoryInfo(Convert.ToString(d["SearchPath"])).FullName.ToLower() == new System.IO.FileInfo(GblVal.UNCPath(txtProjectFileName.Text)).Directory.FullName.ToLower()).Select((d, index) => new Drawing
                                              {
                                                  SNo = index + 1,
                                                  DrawingName = Convert.ToString(d["FileName"]),
                                                  DrawingPath = Convert.ToString(d["SearchPath"]),
                                                  dwglkey =Convert.ToInt32(d["dwg_lkey"]),
                                                  DrawingSelected = true,
                                                  ProgressPercentage = 0,
                                                  ProgressPercentageString = "0%",
                                                  BlanketType = GblVal.PointerGetBlankettypeSelectedValue(GblVal.IxdeRoTeleProjectFileInfo.FullName, Convert.ToInt32(d["dwg_lkey"])).GetStrParam("BLANKETTYPListSelectedValue")
                                              }).ToList();
                    log("test11");
                    // The other .dwg rows, whose file is missing or sits in another folder, form
                    // the not-found list. Rows whose FileName lacks ".dwg" land in neither list
                    // and are dropped without notice.
                    var notfoundlist = dt.Rows.Cast<DataRow>().Where(d => Convert.ToString(d["FileName"]).ToLower().Contains(".dwg") && (!File.Exists(Convert.ToString(d["SearchPath"]) + "\\" + Convert.ToString(d["FileName"])) || new DirectoryInfo(Convert.ToString(d["SearchPath"])).FullName.ToLower() != new System.IO.FileInfo(GblVal.UNCPath(txtProjectFileName.Text)).Directory.FullName.ToLower())).Select((d, index) => new Drawing
                                              {
                                                  SNo = index + 1,
                                                  DrawingName = Convert.ToString(d["FileName"]),

                                              }).ToList();
                    log("test12");
                    var notfoundlist_names = notfoundlist.Select(d => d.DrawingName).ToArray();
                    log("test13");
                    if (notfoundlist_names.Length != 0)
                    {
                        // The names are joined with commas for the alert, and only OK continues.
                        using (frmAlert frm_alert = new frmAlert(String.Join(",", notfoundlist_names)))
                        {
                            if (frm_alert.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                            }
                            else
                            {
                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                return;
                            }
                        }
                    }
                    log("test14");
                    
                    var drawingList = new ObservableCollection<Drawing>(tmpDrawingList);
                    log("test15");

                    var pc = (IxdeRoPlotConfiguration)this.DataContext;
                    log("test16");
                    // DrawingList and SelectedDrawingList get the same collection, and the print
                    // folder resets to the project directory, replacing any folder picked before.
                    pc.DrawingList = drawingList;
                    log("test17");
                    pc.SelectedDrawingList = drawingList;
                    log("test18");
                    pc.ProjectName = openFileDialog1.FileName;
                    log("test19");
                    
                    GblVal.PlotToFolder = GblVal.IxdeRoTeleProjectFileInfo.Directory.FullName;
                    log("test20");
                    // GblVal.bIsTeleRegProject is read later by page 3's Initialize and by
                    // btnOpenSettings_Click, which keep the date/time option disabled for such
                    // projects.
                    if (GblVal.PointerIsTeleRegProject(pc.ProjectName)==true)
                    {
                        chkPlotDateTime.IsEnabled = false;
                        GblVal.bIsTeleRegProject = true;
                    }
                    else
                    {
                        GblVal.bIsTeleRegProject = false;
                        chkPlotDateTime.IsEnabled = true;
                    }
                    log("test21");
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// The first entry of the scale list enables the unit fields, and any other index,
        /// including -1 for no selection, disables them. The fit-to-scale handlers call this with
        /// null arguments; neither argument is read, so that has no effect.
        /// </summary>
        private void cmbScaleList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbScaleList.SelectedIndex == 0)
            {
                txtUnit1.IsEnabled = true;
                txtUnit2.IsEnabled = true;
                cmbUnits.IsEnabled = true;
                
            }
            else
            {
                txtUnit1.IsEnabled = false;
                txtUnit2.IsEnabled = false;
                cmbUnits.IsEnabled = false;
            }
        }

        /// <summary>
        /// The Checked and Unchecked handlers share one body and both read the box's current state,
        /// so either one leaves GblVal.FitToScale and the controls matching the box. Unchecking
        /// enables the scale list again and lets cmbScaleList_SelectionChanged decide the unit
        /// fields.
        /// </summary>
        private void chkFitToScale_Checked(object sender, RoutedEventArgs e)
        {
            GblVal.FitToScale = chkFitToScale.IsChecked.Value;
            if (chkFitToScale.IsChecked == true)
            {
                cmbScaleList.IsEnabled = false;
                txtUnit1.IsEnabled = false;
                txtUnit2.IsEnabled = false;
                cmbUnits.IsEnabled = false;
            }
            else
            {
                cmbScaleList.IsEnabled = true;
                cmbScaleList_SelectionChanged(null, null);
            }
        }

        private void chkFitToScale_Unchecked(object sender, RoutedEventArgs e)
        {
            GblVal.FitToScale = chkFitToScale.IsChecked.Value;
            if (chkFitToScale.IsChecked == true)
            {
                cmbScaleList.IsEnabled = false;
                txtUnit1.IsEnabled = false;
                txtUnit2.IsEnabled = false;
                cmbUnits.IsEnabled = false;
            }
            else
            {
                cmbScaleList.IsEnabled = true;
                cmbScaleList_SelectionChanged(null, null);
            }
        }

        /// <summary>
        /// Choosing a page setup unlocks the printer, paper, area and right-hand groups; nothing in
        /// this class locks them again.
        /// </summary>
        private void PlotConfigListCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            gprinter.IsEnabled = true;
            gpaper.IsEnabled = true;
            garea.IsEnabled = true;
            grightgrid.IsEnabled = true;
        }
        private void menuItemSelectAll_Click(object sender, RoutedEventArgs e)
        {
            var config = (IxdeRoPlotConfiguration)this.DataContext;
            var list = config.DrawingList;
            // Each drawing goes through Set with an action that assigns DrawingSelected, and
            // ToList runs that action for every item at once; DrawingList is then replaced by a
            // new collection of the results.
            var updatedlist = list.Cast<Drawing>().Select(
                dwg => dwg.Set(d => d.DrawingSelected = true));
            config.DrawingList=new ObservableCollection<Drawing>(updatedlist.ToList());
        }

        private void menuItemDeSelectAll_Click(object sender, RoutedEventArgs e)
        {
            var config = (IxdeRoPlotConfiguration)this.DataContext;
            var list = config.DrawingList;
            var updatedlist = list.Cast<Drawing>().Select(
                dwg => dwg.Set(d => d.DrawingSelected = false));
            config.DrawingList=new ObservableCollection<Drawing>(updatedlist.ToList());
        }

        private void menuItemSelectInverse_Click(object sender, RoutedEventArgs e)
        {
            var config = (IxdeRoPlotConfiguration)this.DataContext;
            var list = config.DrawingList;
            // Flips each drawing's flag, so selected drawings become deselected and deselected
            // ones become selected.
            var updatedlist = list.Cast<Drawing>().Select(
                dwg => dwg.Set(d => d.DrawingSelected = !d.DrawingSelected));
            config.DrawingList=new ObservableCollection<Drawing>(updatedlist.ToList());
           
        }

        private void hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens GblVal.logfile in Notepad only when the file exists; otherwise the click
                // does nothing.
                if (System.IO.File.Exists(GblVal.logfile))
                    System.Diagnostics.Process.Start("notepad.exe", GblVal.logfile);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message+" " + ex.StackTrace,"IxdeRo Multiutskrift");
            }
        }

        /// <summary>
        /// Needs a project name first. The chosen folder is converted to UNC and write-tested. On
        /// failure the box is cleared and GblVal.PlotToFolder keeps its earlier value; on success
        /// PlotToFolder takes the new path.
        /// </summary>
        private void btnOpenPrintFolder_Click(object sender, RoutedEventArgs e)
        {
            if (txtProjectFileName.Text == string.Empty)
            {
                System.Windows.Forms.MessageBox.Show("Felaktigt namn på projekt", "IxdeRo Multiutskrift");
                txtProjectFileName.Focus();
            }
            else
            {
                try
                {
                    var folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
                    if (folderBrowserDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        txtPrintFolder.Text = GblVal.UNCPath(folderBrowserDialog1.SelectedPath);
                        if (!access_permission(GblVal.UNCPath(txtPrintFolder.Text)))
                        {
                            System.Windows.Forms.MessageBox.Show("Användaren kanske inte har tillräkliga rättigheter.", "IxdeRo Multiutskrift");
                            txtPrintFolder.Text = string.Empty;
                            return;
                        }
                        GblVal.PlotToFolder = GblVal.UNCPath(txtPrintFolder.Text);
                    }

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message +" " + ex.StackTrace, "IxdeRo Multiutskrift");
                }
            }

        }

        /// <summary>
        /// Tests writability by creating the folder if needed and writing dummy.txt, which the
        /// finally block deletes. A failure to create or write gives false, and a failure to delete
        /// shows a message and also gives false. A dummy.txt already in that folder is overwritten
        /// and then deleted.
        /// </summary>
        private bool access_permission(string folderPath)
        {
            var hasAccess = true;
            var tempfile = new FileInfo(folderPath + "\\dummy.txt");

            try
            {
                try
                {
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    using (var writer = new StreamWriter(tempfile.FullName))
                    {
                        writer.WriteLine("test");
                    }
                }
                catch (Exception)
                {
                    hasAccess = false;
                }
            }
            finally
            {
                try
                {
                    if (tempfile.Exists) tempfile.Delete();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message + " " + ex.StackTrace, "IxdeRo Multiutskrift");
                    hasAccess = false;
                }
            }
            return hasAccess;
        }

        private void DeviceListCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        
        /// <summary>
        /// Updates the file-name structure label from the paper area. "modell" in any case gives
        /// the fixed model label and enables the option; any other area puts its own name in the
        /// label and disables the option. Exceptions, such as when no area is selected, are
        /// swallowed.
        /// </summary>
        private void PaperAreaComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var config = (IxdeRoPlotConfiguration)this.DataContext;
                if (config.SelectedPaperArea.DisplayName.ToLower() == "modell")
                {
                    config.StrukturForFilnamn = "Struktur för filnamn: Modell";
                    config.StrukturForFilnamnIsEnabled = true;
                }
                else
                {
                    config.StrukturForFilnamn = "Struktur för filnamn: " + config.SelectedPaperArea.DisplayName;
                    config.StrukturForFilnamnIsEnabled = false;
                }
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Builds a WinForms dialog that lists the saved plot-setting names as check boxes and
        /// returns the button result, passing the checked names back through checklist. In the 300
        /// by 270 client area the list is 290 by 223 at (5,5), OK sits at x 300-160 = 140 and
        /// Cancel at x 220, both at y 239. With ControlBox off, the dialog closes only through OK,
        /// Cancel, Enter or Esc.
        /// </summary>
        private System.Windows.Forms.DialogResult ShowInputDeleteDialog(ref List<string> checklist)
        {
            var size = new System.Drawing.Size(300, 270);
            var inputBox = new System.Windows.Forms.Form();
            inputBox.TopMost = true;
            inputBox.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            inputBox.ClientSize = size;

            inputBox.Text = "Radera namn för Utskriftinställning";


            var SettingName = new System.Windows.Forms.CheckedListBox();
            SettingName.Size = new System.Drawing.Size(size.Width - 10, 223);
            SettingName.CheckOnClick = true;
            SettingName.Location = new System.Drawing.Point(5, 5);
            SettingName.Name = "SettingName";
            var varNamesData = GblVal.PointerReadColumnSaveNames("tplotsettings");

            SettingName.Items.AddRange(varNamesData);


            inputBox.Controls.Add(SettingName);

            var okButton = new System.Windows.Forms.Button();
            okButton.Anchor =
                   System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.Text = "&OK";
            okButton.Location = new System.Drawing.Point(size.Width - 80 - 80, 239);
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            inputBox.Controls.Add(okButton);
            var cancelButton = new System.Windows.Forms.Button();
            cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.Text = "&Cancel";
            cancelButton.Location = new System.Drawing.Point(size.Width - 80, 239);
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            inputBox.Controls.Add(cancelButton);
            
            inputBox.AcceptButton = okButton;
            inputBox.CancelButton = cancelButton;


            inputBox.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            inputBox.ControlBox = false;

            var result = inputBox.ShowDialog();
            // Read after ShowDialog returns and before Dispose, while the list's checked items can
            // still be read.
            checklist= (from string i in SettingName.CheckedItems select i).ToList();
            inputBox.Dispose();
            
            return result;
        }

        /// <summary>
        /// Asks for a plot-setting name in an editable combo that is prefilled with input and lists
        /// the saved names. The combo's text at close, typed or picked, goes back through input.
        /// mode 0 titles the dialog for entering a name and mode 1 for choosing one; any other
        /// value leaves the title empty. In the 300 by 70 area both buttons sit at y 39, OK at x
        /// 140 and Cancel at x 220.
        /// </summary>
        private System.Windows.Forms.DialogResult ShowInputDialog(ref string input, int mode)
        {


            var size = new System.Drawing.Size(300, 70);
            var inputBox = new System.Windows.Forms.Form();
            inputBox.TopMost = true;
            inputBox.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            inputBox.ClientSize = size;
            var SettingName = new System.Windows.Forms.ComboBox();
            SettingName.Size = new System.Drawing.Size(size.Width - 10, 23);
            SettingName.Location = new System.Drawing.Point(5, 5);
            SettingName.Text = input;
            SettingName.Name = "SettingName";

            if (mode == 0)
            {
                inputBox.Text = "Ange namn för Utskriftinställning";
            }
            else if (mode == 1)
            {
                inputBox.Text = "Välj namn för att Utskriftinställning";
            }

            var varNamesData = GblVal.PointerReadColumnSaveNames("tplotsettings");

            SettingName.Items.AddRange(varNamesData);
            inputBox.Controls.Add(SettingName);

            var okButton = new System.Windows.Forms.Button();

            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.Text = "&OK";
            okButton.Location = new System.Drawing.Point(size.Width - 80 - 80, 39);
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            inputBox.Controls.Add(okButton);

            var cancelButton = new System.Windows.Forms.Button();



            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.Text = "&Cancel";
            cancelButton.Location = new System.Drawing.Point(size.Width - 80, 39);
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            inputBox.Controls.Add(cancelButton);

            inputBox.AcceptButton = okButton;
            inputBox.CancelButton = cancelButton;


            inputBox.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            inputBox.ControlBox = false;

            var result = inputBox.ShowDialog();
            // The combo is found again by its Name; Find searches the child controls, and index 0
            // is the only match.
            var control = inputBox.Controls.Find("SettingName", true)[0];
            input = control.Text;
            inputBox.Dispose();
            return result;
        }

        /// <summary>
        /// Same dialog as ShowInputDialog, but the names come from the selection table filtered by
        /// the current project file, so GblVal must already hold a project.
        /// </summary>
        private System.Windows.Forms.DialogResult ShowInputDialogSelection(ref string input, int mode)
        {


            var size = new System.Drawing.Size(300, 70);
            var inputBox = new System.Windows.Forms.Form();
            inputBox.TopMost = true;
            inputBox.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            inputBox.ClientSize = size;
            var SettingName = new System.Windows.Forms.ComboBox();
            SettingName.Size = new System.Drawing.Size(size.Width - 10, 23);
            SettingName.Location = new System.Drawing.Point(5, 5);
            SettingName.Text = input;
            SettingName.Name = "SettingName";

            if (mode == 0)
            {
                inputBox.Text = "Ange namn för Utskriftinställning";
            }
            else if (mode == 1)
            {
                inputBox.Text = "Välj namn för att Utskriftinställning";
            }

            var varNamesData = GblVal.PointerPlotSelectionReadColumnSaveNames("tplotselectionsettings", GblVal.IxdeRoTeleProjectFileInfo.FullName);

            SettingName.Items.AddRange(varNamesData);
            inputBox.Controls.Add(SettingName);

            var okButton = new System.Windows.Forms.Button();

            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.Text = "&OK";
            okButton.Location = new System.Drawing.Point(size.Width - 80 - 80, 39);
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            inputBox.Controls.Add(okButton);

            var cancelButton = new System.Windows.Forms.Button();



            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.Text = "&Cancel";
            cancelButton.Location = new System.Drawing.Point(size.Width - 80, 39);
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            inputBox.Controls.Add(cancelButton);

            inputBox.AcceptButton = okButton;
            inputBox.CancelButton = cancelButton;


            inputBox.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            inputBox.ControlBox = false;

            var result = inputBox.ShowDialog();
            var control = inputBox.Controls.Find("SettingName", true)[0];
            input = control.Text;
            inputBox.Dispose();
            return result;
        }

        /// <summary>
        /// Same as ShowInputDeleteDialog, but it lists the saved drawing-selection names of the
        /// current project.
        /// </summary>
        private System.Windows.Forms.DialogResult ShowInputDeleteDialogSelection(ref List<string> checklist)
        {
            var size = new System.Drawing.Size(300, 270);
            var inputBox = new System.Windows.Forms.Form();
            inputBox.TopMost = true;
            inputBox.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            inputBox.ClientSize = size;

            inputBox.Text = "Radera namn för Utskriftinställning";


            var SettingName = new System.Windows.Forms.CheckedListBox();
            SettingName.Size = new System.Drawing.Size(size.Width - 10, 223);
            SettingName.CheckOnClick = true;
            SettingName.Location = new System.Drawing.Point(5, 5);
            SettingName.Name = "SettingName";
            var varNamesData = GblVal.PointerPlotSelectionReadColumnSaveNames("tplotselectionsettings", GblVal.IxdeRoTeleProjectFileInfo.FullName);

            SettingName.Items.AddRange(varNamesData);


            inputBox.Controls.Add(SettingName);

            var okButton = new System.Windows.Forms.Button();
            okButton.Anchor =
                   System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.Text = "&OK";
            okButton.Location = new System.Drawing.Point(size.Width - 80 - 80, 239);
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            inputBox.Controls.Add(okButton);
            var cancelButton = new System.Windows.Forms.Button();
            cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.Text = "&Cancel";
            cancelButton.Location = new System.Drawing.Point(size.Width - 80, 239);
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            inputBox.Controls.Add(cancelButton);
            
            inputBox.AcceptButton = okButton;
            inputBox.CancelButton = cancelButton;


            inputBox.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            inputBox.ControlBox = false;

            var result = inputBox.ShowDialog();
            checklist = (from string i in SettingName.CheckedItems select i).ToList();
            inputBox.Dispose();

            return result;
        }
        /// <summary>
        /// Asks for a name until a non-empty one is given or Cancel is pressed; OK with an empty
        /// box opens the dialog again. PlotPageViewModel.GetPlotSettingsDM turns the current
        /// configuration into a data map, which is stored under that name. Unlike drawing
        /// selections, these names are not tied to a project file.
        /// </summary>
        private void btnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var txtval = "";
                while (string.IsNullOrEmpty(txtval))
                {
                    var dialogResult = ShowInputDialog(ref txtval, 0);
                    if (dialogResult == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return;
                    }
                }
                var pc = ((IxdeRoPlotConfiguration)this.DataContext);
                var pvm = new PlotPageViewModel();
                var pdm = pvm.GetPlotSettingsDM(pc);
                GblVal.PointerSavePlotSettings(pdm, txtval);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ln 992 " + ex.Message + " " + ex.StackTrace);
            }

        }
        /// <summary>
        /// Loads named settings into the configuration, then copies optional values to the UI, each
        /// in its own try so one failing value does not stop the rest. Unlike page 3's Initialize,
        /// a saved empty print folder here does replace the text box.
        /// </summary>
        private void btnOpenSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var txtval = "";
                while (string.IsNullOrEmpty(txtval))
                {
                    var dialogResult = ShowInputDialog(ref txtval, 1);
                    if (dialogResult == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return;
                    }
                }
                var pc = ((IxdeRoPlotConfiguration)this.DataContext);
                var pdm = GblVal.PointerOpenPlotSettings(txtval);
                pc.SetPreviousSettings(pdm);

                if (pdm != null)
                {
                    try
                    {
                        GblVal.PlotDateTime = System.Convert.ToBoolean(pdm.GetStrParam("PlotDateTime"));
                        chkPlotDateTime.IsChecked = GblVal.PlotDateTime;
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        GblVal.OpenPDF = System.Convert.ToBoolean(pdm.GetStrParam("OpenPDF"));
                        chkOpenPDF.IsChecked = GblVal.OpenPDF;
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        GblVal.PlotToFolder = pdm.GetStrParam("PlotToFolder");
                        txtPrintFolder.Text = GblVal.PlotToFolder;
                    }
                    catch (Exception ex)
                    {

                    }
                    // Sets config's scale mode and the control states from the map before the
                    // fit-to-scale box is set below.
                    restore_print_settings(pdm,pc);
                    
                    try
                    {
                        // Setting IsChecked to a different value raises the Checked or Unchecked
                        // handler, which updates GblVal.FitToScale and the scale controls once
                        // more.
                        chkFitToScale.IsChecked = pdm.GetBoolParam("FitToScale");
                    }
                    catch (Exception ex)
                    {

                    }
                }
                // Keeps the date/time box disabled for flagged projects after the restore above.
                if (GblVal.bIsTeleRegProject == true)
                {
                    chkPlotDateTime.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ln 1010 " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the scale part of a settings map to config and the scale controls; a null map
        /// changes nothing. If Convert.ToBoolean cannot convert the FitToScale value it throws, and
        /// the caller's outer catch reports the error.
        /// </summary>
        private void restore_print_settings(DataMap dm,IxdeRoPlotConfiguration config)
        {
            if (dm != null)
            {
                if (System.Convert.ToBoolean(dm["FitToScale"]) == true)
                {
                    config.FitToScale = true;
                    cmbScaleList.IsEnabled = false;
                    cmbUnits.IsEnabled = false;
                    txtUnit1.IsEnabled = false;
                    txtUnit2.IsEnabled = false;

                }
                else
                {
                    // Saved names are matched ignoring case, with only the list's display name
                    // trimmed. Example: a saved "Custom" matches "custom" and enables the scale
                    // list, the units and both unit boxes; a saved name that is not in the list
                    // falls back to fit to scale.
                    var plotscales = config.PlotScaleList.ToList().Where(d => d.DisplayName.ToLower().Trim() == dm.GetStrParam("SelectedPlotScale").ToLower());
                    var plotscalefirst = plotscales.FirstOrDefault();
                    if (plotscalefirst != null)
                    {
                        config.SelectedPlotScale = plotscalefirst;
                        if (config.SelectedPlotScale.DisplayName.ToLower() == "custom")
                        {
                            config.FitToScale = false;
                            cmbScaleList.IsEnabled = true;
                            cmbUnits.IsEnabled = true;
                            txtUnit1.IsEnabled = true;
                            txtUnit2.IsEnabled = true;

                        }
                        else
                        {
                            config.FitToScale = false;
                            cmbScaleList.IsEnabled = true;
                            cmbUnits.IsEnabled = false;
                            txtUnit1.IsEnabled = false;
                            txtUnit2.IsEnabled = false;

                        }
                    }
                    else
                    {
                        config.FitToScale = true;
                        cmbScaleList.IsEnabled = false;
                        cmbUnits.IsEnabled = false;
                        txtUnit1.IsEnabled = false;
                        txtUnit2.IsEnabled = false;

                    }
                }




            }
        }
        /// <summary>
        /// Deletes each checked plot-setting name from the tplotsettings table; OK with nothing
        /// checked shows the dialog again.
        /// </summary>
        private void btnDeleteSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> checklist = new List<string>();
                while (checklist.Count==0)
                {
                    var dialogResult = ShowInputDeleteDialog(ref checklist);
                    if (dialogResult == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return;
                    }
                }
                foreach (string delitem in checklist)
                { 
                    GblVal.PointerDeletePlotSettings("tplotsettings", delitem);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("error : 6037 : " + ex.Message + " " + ex.StackTrace);
            }

        }

        /// <summary>
        /// An empty PlotToFolder fails with a message. A missing folder is created, and a failure
        /// to create it fails with a message. Returns true when the folder exists or was just
        /// created; FinishButtonClickEvent calls this before anything else.
        /// </summary>
        private bool validatePrintFolder()
        {
            if (GblVal.PlotToFolder == null || GblVal.PlotToFolder == string.Empty)
            {
                MessageBox.Show("Utskriftskattalog är tom");
                return false;
                
            }
            else
            {
                if (!new DirectoryInfo(GblVal.PlotToFolder).Exists)
                {
                    try
                    {
                        new DirectoryInfo(GblVal.PlotToFolder).Create();
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Fel ogiltig utskriftsregister");
                        return false;
                    }
                }
                
            }
            return true;
         }

        /// <summary>
        /// Keeps GblVal.OpenPDF in step with the box; Finish also reads the box again before
        /// plotting.
        /// </summary>
        private void chkOpenPDF_Checked(object sender, RoutedEventArgs e)
        {
            GblVal.OpenPDF = chkOpenPDF.IsChecked.Value;
        }

        private void chkOpenPDF_Unchecked(object sender, RoutedEventArgs e)
        {
            GblVal.OpenPDF = chkOpenPDF.IsChecked.Value;
        }

        /// <summary>
        /// Keeps GblVal.PlotDateTime in step with the box; Finish also reads the box again before
        /// plotting.
        /// </summary>
        private void chkPlotDateTime_Checked(object sender, RoutedEventArgs e)
        {
            GblVal.PlotDateTime = chkPlotDateTime.IsChecked.Value;
        }

        private void chkPlotDateTime_Unchecked(object sender, RoutedEventArgs e)
        {
            GblVal.PlotDateTime = chkPlotDateTime.IsChecked.Value;
        }

        /// <summary>
        /// Stores the checked state of every drawing under a name within the current project, keyed
        /// by its dwglkey as text, with 1 for selected and 0 for not. Example: drawing 12 selected
        /// and drawing 15 not give {"12":1, "15":0}.
        /// </summary>
        private void MenuItemSaveSelection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var txtval = "";
                while (string.IsNullOrEmpty(txtval))
                {
                    var dialogResult = ShowInputDialogSelection(ref txtval, 0);
                    if (dialogResult == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return;
                    }
                }
                var pc = ((IxdeRoPlotConfiguration)this.DataContext);

                var selecteditem = new DataMap();
                foreach (Drawing dwg in pc.DrawingList)
                { 
                    selecteditem.SetParam(dwg.dwglkey.ToString(),dwg.DrawingSelected?1:0);
                }
                GblVal.PointerSavePlotSelectionSettings(selecteditem, txtval, GblVal.IxdeRoTeleProjectFileInfo.FullName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ln 1724 " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restores a named selection. Drawings whose key is in the saved map take its value, where
        /// 1 means selected and anything else not, and drawings missing from the map become
        /// selected. Example: map {"12":1,"15":0} with drawings 12, 15 and 20 selects 12 and 20.
        /// The Drawing objects are changed in place, and a new collection of them replaces both
        /// DrawingList and SelectedDrawingList.
        /// </summary>
        private void MenuItemRestoreSelection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var txtval = "";
                while (string.IsNullOrEmpty(txtval))
                {
                    var dialogResult = ShowInputDialogSelection(ref txtval, 1);
                    if (dialogResult == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return;
                    }
                }
                var pc = ((IxdeRoPlotConfiguration)this.DataContext);
                var pdm = GblVal.PointerOpenPlotSelectionSettings(txtval, GblVal.IxdeRoTeleProjectFileInfo.FullName);
                var allDrawings = ((IxdeRoPlotConfiguration)this.DataContext).DrawingList.ToList();
                foreach (Drawing dwg in allDrawings)
                {
                    if (pdm.Keys.Contains(dwg.dwglkey.ToString()))
                    {
                        dwg.DrawingSelected = pdm.GetIntParam(dwg.dwglkey.ToString()) == 1 ? true : false;
                    }
                    else
                    {
                        dwg.DrawingSelected = true;
                    }
                }
                var selectedrawings = new ObservableCollection<Drawing>(allDrawings);

                ((IxdeRoPlotConfiguration)this.DataContext).DrawingList = selectedrawings;
                ((IxdeRoPlotConfiguration)this.DataContext).SelectedDrawingList = selectedrawings;
                
            }
            catch (Exception ex)
            {
                MessageBox.Show("error : 1786 : " + ex.Message + " " + ex.StackTrace);
            }

        }

        /// <summary>
        /// Deletes each checked selection name of the current project; OK with nothing checked
        /// opens the dialog again.
        /// </summary>
        private void MenuItemDeleteSelection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var checklist =new List<string>();
                while (checklist.Count == 0)
                {
                    var dialogResult = ShowInputDeleteDialogSelection(ref checklist);
                    if (dialogResult == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return;
                    }
                }
                foreach(string delitem in checklist)
                { 
                    GblVal.PointerDeletePlotSelectionSettings("tplotselectionsettings", delitem, GblVal.IxdeRoTeleProjectFileInfo.FullName);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("error : 1786 : " + ex.Message + " " + ex.StackTrace);
            }
        }
    }
}
