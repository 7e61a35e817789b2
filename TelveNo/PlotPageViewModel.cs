/*
 * Batch plotting of drawings from a plot configuration. ValidatePlot checks that the five required
 * selections are present. GetPlotSettingsDM flattens the configuration into a DataMap. Plot saves
 * that map, builds one IxdeRoLayout shared by all selected drawings, hands each drawing to
 * DLLWraper.Plot, and records the outcome on the Drawing and in log files. Plot shares state
 * through GblVal: it reads folders and flags from it and sets ThreadIndex, ThreadCompleted,
 * logfile and FilesToRotate as it runs.
 */
namespace TelveNo{

    using iutility;
    using iutility.CADBL;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Text;

    public class PlotPageViewModel : ViewModelBase
    {
        public PlotPageViewModel() { }

        /// <summary>
        /// Stays null until Plot passes its checks. Plot then replaces it with a new instance,
        /// which keeps the last run's values after Plot returns.
        /// </summary>
        public IxdeRoLayout IxdeRoLayout
        {
            get;
            set;
        }
        /// <summary>
        /// Checks the selections in a fixed order and stops at the first missing one. It shows one
        /// message box naming that selection and returns false. True only means all five are
        /// non-null, not that their values are usable. A null plotconfig throws at the first check,
        /// and the catch turns that into false with no message.
        /// </summary>
        public bool ValidatePlot(IxdeRoPlotConfiguration plotconfig)
        {
            try
            {
                if (plotconfig.SelectedPlotConfig == null)
                {
                    System.Windows.Forms.MessageBox.Show("PlotPageViewModel: Invalid PageSetup");
                    return false;
                }

                if (plotconfig.SelectedPlotDevice == null)
                {
                    System.Windows.Forms.MessageBox.Show("PlotPageViewModel: Invalid PlotDevice");
                    return false;
                }

                if (plotconfig.SelectedPaperSize == null)
                {
                    System.Windows.Forms.MessageBox.Show("PlotPageViewModel: Invalid Papersize");
                    return false;
                }

                if (plotconfig.SelectedPaperArea == null)
                {
                    System.Windows.Forms.MessageBox.Show("PlotPageViewModel: Invalid Paperarea");
                    return false;
                }

                if (plotconfig.SelectedPlotStyle == null)
                {
                    System.Windows.Forms.MessageBox.Show("PlotPageViewModel: Invalid Plotstyle name");
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;

        }
        /// <summary>
        /// Builds the settings map with one SetParam call per setting. Each call sits in its own
        /// try, so a missing selection just leaves its key out and the rest are still written. For
        /// example, with no paper size chosen the map has no SelectedPaperSize key. Plot hands the
        /// result to GblVal.PointerBulkInsertPlotSettings.
        /// </summary>
        public DataMap GetPlotSettingsDM(IxdeRoPlotConfiguration plotconfig)
        {
            DataMap _data = new DataMap();
            #region
            try
            {
                _data.SetParam("SelectedPlotDevice", plotconfig.SelectedPlotDevice.DisplayName);
            }
            catch (Exception)
            {

            }
            try
            {
                _data.SetParam("SelectedPlotStyle", plotconfig.SelectedPlotStyle.DisplayName);
            }
            catch (Exception)
            {

            }
            try
            {
                // Flags and numbers go in as ToString text, e.g. "True" or "False". CenterPlot,
                // StrukturForFilnamnIsChecked and the GblVal values are passed without conversion.
                _data.SetParam("PlotToFile", plotconfig.PlotToFile.ToString());
            }
            catch (Exception)
            {

            }
            try
            {
                _data.SetParam("FitToScale", plotconfig.FitToScale.ToString());
                // ChkFitToScale comes from the global GblVal.FitToScale, not from plotconfig, so
                // the two fit-to-scale keys can hold different values.
                _data.SetParam("ChkFitToScale", GblVal.FitToScale);
            }
            catch (Exception)
            {

            }
            try
            {
                _data.SetParam("SelectedPaperSize", plotconfig.SelectedPaperSize.DisplayName);
            }
            catch (Exception)
            {

            }
            try
            {
                _data.SetParam("SelectedPaperArea", plotconfig.SelectedPaperArea.DisplayName);
            }
            catch (Exception)
            {

            }
            try
            {
                _data.SetParam("CenterPlot", plotconfig.CenterPlot);
            }
            catch (Exception)
            {

            }
            // The scale is stored only when fit-to-scale is off. With FitToScale true the map gets
            // no SelectedPlotScale key, even if a scale is selected.
            if (!plotconfig.FitToScale)
            {
                try
                {
                    _data.SetParam("SelectedPlotScale", plotconfig.SelectedPlotScale.DisplayName);
                }
                catch (Exception)
                {

                }
            }
            try
            {
                _data.SetParam("SelectedUnits", plotconfig.SelectedUnits.DisplayName);
            }
            catch (Exception)
            {

            }
            try
            {
                _data.SetParam("Numerator", plotconfig.Numerator.ToString());
            }
            catch (Exception)
            {

            }
            try
            {
                _data.SetParam("Denominator", plotconfig.Denominator.ToString());
            }
            catch (Exception)
            {

            }
            try
            {
                _data.SetParam("ChoosePaperSizeAsDwg", plotconfig.ChoosePaperSizeAsDwg.ToString());
            }
            catch (Exception)
            {

            }
            // added 20110307\\
            _data.SetParam("PlotToFolder", GblVal.PlotToFolder);
            // These global values are set outside any try, so an exception from SetParam here
            // reaches the caller instead of only dropping the key.
            _data.SetParam("PlotDateTime", GblVal.PlotDateTime); // added 20110308\\
            _data.SetParam("OpenPDF", GblVal.OpenPDF); // added 20110404\\
            // added 20110512\\
            try
            {
                // Only the checked state of the file-name structure option goes into the map. Its
                // enabled state is passed to the layout in Plot but not stored here.
                _data.SetParam("StrukturForFilnamnIsChecked", plotconfig.StrukturForFilnamnIsChecked);
            }
            catch (Exception)
            {

            }
            #endregion
            return _data;
        }
        /// <summary>
        /// Starts the program without the shell and reads all of its standard output, echoing it to
        /// the console. It then waits for exit and returns true only for exit code 0. Output is
        /// read to the end before WaitForExit, so a child that fills the output pipe can't stall
        /// while this method waits.
        /// </summary>
        private static bool CallCommandlineApp(string progPath, string arguments)
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                FileName = progPath,
                Arguments = arguments,
            };
            System.Diagnostics.Process p = new System.Diagnostics.Process { StartInfo = startInfo };

            // Start the process
            p.Start();
            // Disposing the reader closes the redirected stream only after ReadToEnd has consumed
            // all the output.
            using (System.IO.StreamReader sr = p.StandardOutput)
            {
                string result = sr.ReadToEnd();
                Console.WriteLine(result);
            }

            // Wait for it to exit
            p.WaitForExit();

            return (p.ExitCode == 0);

        }
        /// <summary>
        /// Plots every drawing marked DrawingSelected, one at a time, with a single IxdeRoLayout
        /// built from the configuration. Each drawing is marked green/100 or red/99, and a summary
        /// log is written to the project folder. Any exception that escapes is shown in a message
        /// box.
        /// </summary>
        public void Plot(IxdeRoPlotConfiguration plotconfig)
        {
            try
            {
                // Retrieve a list of selected drawings
                List<Drawing> selectedDrawings = plotconfig.SelectedDrawingList.Where(drawing => drawing.DrawingSelected == true).ToList(); // added 20110303\\
                // The settings are saved for the project file before the selections below are
                // checked, so they are stored even when a check stops the plot. selectedDrawings
                // is a snapshot taken on entry, so ticking or unticking drawings while Plot runs
                // doesn't change which are plotted.
                DataMap _data_map_plotsettings = GetPlotSettingsDM(plotconfig);
                GblVal.PointerBulkInsertPlotSettings(GblVal.IxdeRoTeleProjectFileInfo, _data_map_plotsettings);
                // These are the same five checks and messages as ValidatePlot, but a failure ends
                // the method instead of returning false.
                if (plotconfig.SelectedPlotConfig == null)
                {
                    System.Windows.Forms.MessageBox.Show("PlotPageViewModel: Invalid PageSetup");
                    return;
                }
                if (plotconfig.SelectedPlotDevice == null)
                {
                    System.Windows.Forms.MessageBox.Show("PlotPageViewModel: Invalid PlotDevice");
                    return;
                }
                if (plotconfig.SelectedPaperSize == null)
                {
                    System.Windows.Forms.MessageBox.Show("PlotPageViewModel: Invalid Papersize");
                    return;
                }
                if (plotconfig.SelectedPaperArea == null)
                {
                    System.Windows.Forms.MessageBox.Show("PlotPageViewModel: Invalid Paperarea");
                    return;
                }
                if (plotconfig.SelectedPlotStyle == null)
                {
                    System.Windows.Forms.MessageBox.Show("PlotPageViewModel: Invalid Plotstyle name");
                    return;
                }
                #region
                // layoutValues receives each layout value as text in the same order the layout is
                // filled. A null selection adds an empty string, so every value keeps its position.
                List<string> layoutValues = new List<string>();
                // A fresh layout is made on each call and reused for every drawing. Only
                // BLANKETTYPListSelectedValue changes inside the loop, so all drawings in one run
                // share every other setting.
                IxdeRoLayout = new iutility.CADBL.IxdeRoLayout();
                IxdeRoLayout.CenterPlot = plotconfig.CenterPlot;
                layoutValues.Add(plotconfig.CenterPlot.ToString());
                IxdeRoLayout.ChoosePaperSizeAsDrawing = plotconfig.ChoosePaperSizeAsDwg;
                layoutValues.Add(plotconfig.ChoosePaperSizeAsDwg.ToString());
                IxdeRoLayout.FitToScale = plotconfig.FitToScale;
                layoutValues.Add(plotconfig.FitToScale.ToString());
                if (plotconfig.SelectedPaperArea != null)
                {
                    IxdeRoLayout.PaperArea = plotconfig.SelectedPaperArea.DisplayName;
                    layoutValues.Add(plotconfig.SelectedPaperArea.DisplayName);
                }
                else
                {
                    layoutValues.Add(string.Empty);
                }
                if (plotconfig.SelectedPaperSize != null)
                {
                    IxdeRoLayout.PaperSize = plotconfig.SelectedPaperSize.DisplayName;
                    layoutValues.Add(plotconfig.SelectedPaperSize.DisplayName);
                }
                else
                {
                    layoutValues.Add(string.Empty);
                }
                // Read without a null guard. The PageSetup check at the top of the method
                // guarantees a selection here.
                IxdeRoLayout.PlotConfig = plotconfig.SelectedPlotConfig.DisplayName;
                layoutValues.Add(plotconfig.SelectedPlotConfig.DisplayName);
                if (plotconfig.SelectedPlotDevice != null)
                {
                    IxdeRoLayout.PlotDevice = plotconfig.SelectedPlotDevice.DisplayName;
                    layoutValues.Add(plotconfig.SelectedPlotDevice.DisplayName);
                }
                else
                {
                    layoutValues.Add(string.Empty);
                }
                IxdeRoLayout.PlotFile = plotconfig.PlotToFile;
                layoutValues.Add(plotconfig.PlotToFile.ToString());
                // Rotation is always 0 for the plot itself. The rotate step in the loop only
                // queues file names in GblVal.FilesToRotate.
                IxdeRoLayout.PlotRotation = 0;
                layoutValues.Add("0");
                if (plotconfig.SelectedPlotScale != null)
                {
                    IxdeRoLayout.PlotScale = plotconfig.SelectedPlotScale.DisplayName;
                    layoutValues.Add(plotconfig.SelectedPlotScale.DisplayName);
                }
                else
                {
                    layoutValues.Add(string.Empty);
                }
                if (plotconfig.SelectedPlotStyle != null)
                {
                    IxdeRoLayout.PlotStyle = plotconfig.SelectedPlotStyle.DisplayName;
                    layoutValues.Add(plotconfig.SelectedPlotStyle.DisplayName);
                }
                else
                {
                    layoutValues.Add(string.Empty);
                }
                // Plot styles are used only when a style is chosen and its name isn't "none" in
                // any letter case. For example, "None" gives false and a style named "Mono" gives
                // true.
                bool PlotWithPlotStyle = ((plotconfig.SelectedPlotStyle != null &&
                    plotconfig.SelectedPlotStyle.DisplayName.ToLower() != "none") ? true : false);
                IxdeRoLayout.PlotWithPlotStyles = PlotWithPlotStyle;
                layoutValues.Add(PlotWithPlotStyle.ToString());
                // A standard scale needs fit-to-scale off and a chosen scale not named "custom" in
                // any case. For example, FitToScale false with scale "1:100" gives true, while
                // FitToScale true or scale "Custom" gives false.
                bool UseStandardScale = ((!plotconfig.FitToScale && plotconfig.SelectedPlotScale != null &&
                    plotconfig.SelectedPlotScale.DisplayName.ToLower() != "custom") ? true : false);
                IxdeRoLayout.UseStandardScale = UseStandardScale;
                layoutValues.Add(UseStandardScale.ToString());
                IxdeRoLayout.Numerator = plotconfig.Numerator;
                layoutValues.Add(plotconfig.Numerator.ToString());
                IxdeRoLayout.Denominator = plotconfig.Denominator;
                layoutValues.Add(plotconfig.Denominator.ToString());
                // added 20110302\\
                IxdeRoLayout.StrukturForFilnamnIsChecked = plotconfig.StrukturForFilnamnIsChecked;
                layoutValues.Add(plotconfig.StrukturForFilnamnIsChecked.ToString());
                IxdeRoLayout.StrukturForFilnamnIsEnabled = plotconfig.StrukturForFilnamnIsEnabled;
                layoutValues.Add(plotconfig.StrukturForFilnamnIsEnabled.ToString());
                // end of added 20110302\\

                StringBuilder sb = new StringBuilder();

                // The summary log is named with the start time as ddMMyyyyHHmmss, day first and
                // time to the second, and sits in the project file's folder. Two runs started in
                // the same second get the same name, and the later WriteAllText replaces the
                // earlier content.
                GblVal.logfile = GblVal.IxdeRoTeleProjectFileInfo.Directory.FullName + "\\PlotLog_" + DateTime.Now.ToString("ddMMyyyyHHmmss") + ".txt";
                // added 20110307\\
                IxdeRoLayout.PlotToFolder = GblVal.PlotToFolder;
                // PlotToFolder, PlotDateTime and TeleRegProject come from GblVal, not plotconfig.
                // Whatever GblVal holds when Plot starts is used for the whole run.
                layoutValues.Add(GblVal.PlotToFolder);
                // added 20110308\\
                IxdeRoLayout.PlotDateTime = GblVal.PlotDateTime;
                layoutValues.Add(GblVal.PlotDateTime.ToString());
                // These are global and reset before the loop. ThreadIndex then holds the index of
                // the drawing being plotted. ThreadCompleted turns true only after the last
                // drawing.
                GblVal.ThreadCompleted = false;
                GblVal.ThreadIndex = 0;

                IxdeRoLayout.TeleRegProject = GblVal.bIsTeleRegProject;
                layoutValues.Add(GblVal.bIsTeleRegProject.ToString());

                string[] _PlotData = layoutValues.ToArray();
                // Drawings are plotted one after another on the calling thread. A failed plot is
                // marked and the loop goes on. An exception from a step without its own try ends
                // the whole run at the outer catch, and later drawings keep their old progress.
                for (int i = 0; i < selectedDrawings.Count; i++)
                {

                    GblVal.ThreadIndex = i;
                    // FileInfo here only composes the path and gives the file name. It doesn't
                    // require the file to exist.
                    System.IO.FileInfo drawingFile = new System.IO.FileInfo(selectedDrawings[i].DrawingPath + "\\" + selectedDrawings[i].DrawingName); // row added for faster retrieving of fileinformation\\
                    IxdeRoLayout.BLANKETTYPListSelectedValue = selectedDrawings[i].BlanketType;//Get blankett typ decived within projectbundle
                    // IxdeRoPlot.log in the project folder is appended to and never cleared. It
                    // gets one timestamped line with the drawing path, then one line per layout
                    // value.
                    string ErrgetplottingstatusFiletextPath = GblVal.IxdeRoTeleProjectFileInfo.Directory.FullName  + "\\IxdeRoPlot.log";
                    System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + drawingFile.FullName);
                    #region
                    // Each value is logged in its own try. When reading or converting a value
                    // throws, for example ToString on a null, the property name with the exception
                    // message and stack is logged instead, and the remaining values are still
                    // written.
                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.TeleRegProject.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " TeleRegProject " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.BLANKETTYPListSelectedValue.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " BLANKETTYPListSelectedValue " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.PlotRotation.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " PlotRotation " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.PlotWithPlotStyles.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " PlotWithPlotStyles " + ex.Message + " " + ex.StackTrace); }
                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.CenterPlot.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " CenterPlot " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.ChoosePaperSizeAsDrawing.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " ChoosePaperSizeAsDrawing " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.PaperArea.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " PaperArea " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.PaperSize.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " PaperSize " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.PlotConfig.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " PlotConfig " + ex.Message + " " + ex.StackTrace); }



                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.PlotDevice.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " PlotDevice " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.PlotStyle.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " PlotStyle " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.FitToScale.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " FitToScale " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.UseStandardScale.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " UseStandardScale " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.PlotScale.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " PlotScale " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.Numerator.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " Numerator " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.Denominator.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " Denominator " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.PlotFile.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " PlotFile " + ex.Message + " " + ex.StackTrace); }


                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.PlotToFolder.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " PlotToFolder " + ex.Message + " " + ex.StackTrace); }


                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.StrukturForFilnamnIsChecked.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " StrukturForFilnamnIsChecked " + ex.Message + " " + ex.StackTrace); }


                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.StrukturForFilnamnIsEnabled.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " StrukturForFilnamnIsEnabled " + ex.Message + " " + ex.StackTrace); }

                    try
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " " + IxdeRoLayout.PlotDateTime.ToString()); }
                    catch (Exception ex)
                    { System.IO.File.AppendAllText(ErrgetplottingstatusFiletextPath, System.Environment.NewLine + DateTime.Now.ToString() + " PlotDateTime " + ex.Message + " " + ex.StackTrace); }
                    #endregion
                    // DLLWraper.Plot plots one file with the shared layout and returns text. The
                    // only test made on that text is the case-insensitive "plot error:" search
                    // below, so any other text, including an empty string, counts as success. A
                    // null result would throw at ToLower and end the run.
                    string result = DLLWraper.Plot(drawingFile.FullName, IxdeRoLayout);
                    #region
                    // These repeat the reads made for logging after the plot call. A property that
                    // throws is reported in a message box naming it, and the loop then continues.
                    try
                    { IxdeRoLayout.TeleRegProject.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" TeleRegProject " + ex.Message + " " + ex.StackTrace); }

                    try
                    { IxdeRoLayout.BLANKETTYPListSelectedValue.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" BLANKETTYPListSelectedValue " + ex.Message + " " + ex.StackTrace); }

                    try
                    { IxdeRoLayout.PlotRotation.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" PlotRotation " + ex.Message + " " + ex.StackTrace); }

                    try
                    { IxdeRoLayout.PlotWithPlotStyles.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" PlotWithPlotStyles " + ex.Message + " " + ex.StackTrace); }
                    try
                    { IxdeRoLayout.CenterPlot.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" CenterPlot " + ex.Message + " " + ex.StackTrace); }

                    try
                    { IxdeRoLayout.ChoosePaperSizeAsDrawing.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" ChoosePaperSizeAsDrawing " + ex.Message + " " + ex.StackTrace); }

                    try
                    { IxdeRoLayout.PaperArea.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" PaperArea " + ex.Message + " " + ex.StackTrace); }

                    try
                    { IxdeRoLayout.PaperSize.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" PaperSize " + ex.Message + " " + ex.StackTrace); }

                    try
                    { IxdeRoLayout.PlotConfig.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" PlotConfig " + ex.Message + " " + ex.StackTrace); }



                    try
                    { IxdeRoLayout.PlotDevice.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" PlotDevice " + ex.Message + " " + ex.StackTrace); }

                    try
                    { IxdeRoLayout.PlotStyle.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" PlotStyle " + ex.Message + " " + ex.StackTrace); }

                    try
                    { IxdeRoLayout.FitToScale.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" FitToScale " + ex.Message + " " + ex.StackTrace); }

                    try
                    { IxdeRoLayout.UseStandardScale.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" UseStandardScale " + ex.Message + " " + ex.StackTrace); }



                    try
                    { IxdeRoLayout.Numerator.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" Numerator " + ex.Message + " " + ex.StackTrace); }

                    try
                    { IxdeRoLayout.Denominator.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" Denominator " + ex.Message + " " + ex.StackTrace); }

                    try
                    { IxdeRoLayout.PlotFile.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" PlotFile " + ex.Message + " " + ex.StackTrace); }



                    try
                    { IxdeRoLayout.PlotToFolder.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" PlotToFolder " + ex.Message + " " + ex.StackTrace); }


                    try
                    { IxdeRoLayout.StrukturForFilnamnIsChecked.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" StrukturForFilnamnIsChecked " + ex.Message + " " + ex.StackTrace); }


                    try
                    { IxdeRoLayout.StrukturForFilnamnIsEnabled.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" StrukturForFilnamnIsEnabled " + ex.Message + " " + ex.StackTrace); }

                    try
                    { IxdeRoLayout.PlotDateTime.ToString(); }
                    catch (Exception ex)
                    { System.Windows.Forms.MessageBox.Show(" PlotDateTime " + ex.Message + " " + ex.StackTrace); }
                    #endregion
                    // Case-insensitive match: "PLOT ERROR: no device" marks the drawing red at 99,
                    // while "Plot done" marks it green at 100.
                    if (result.ToLower().Contains("plot error:"))
                    {
                        selectedDrawings[i].ProgressColor = System.Windows.Media.Brushes.Red;
                        selectedDrawings[i].ProgressPercentage = 99;
                        selectedDrawings[i].ProgressPercentageString = "99%";
                    }
                    else
                    {
                        selectedDrawings[i].ProgressColor = System.Windows.Media.Brushes.Green;
                        selectedDrawings[i].ProgressPercentage = 100;
                        selectedDrawings[i].ProgressPercentageString = "100%";
                    }
                    // Rotate if required
                    if (GblVal.ParentModuleName.ToLower() == "acad" || GblVal.ParentModuleName.ToLower() == "bcad")
                    {
                        // For host modules acad or bcad, in any case, the layout's canonical media
                        // name is read after DLLWraper.Plot returns. If it ends in "mml", the
                        // expected PDF path is queued whether or not the plot succeeded. The path
                        // is PlotToFolder + "\" + the lower-cased file name with ".dwg" replaced
                        // by ".pdf", e.g. Plan.DWG becomes plan.pdf.
                        if (IxdeRoLayout.CanonicalMediaName != null && IxdeRoLayout.CanonicalMediaName.ToLower().EndsWith("mml"))
                        {
                            GblVal.FilesToRotate.Add(GblVal.PlotToFolder + "\\" + drawingFile.Name.ToLower().Replace(".dwg", ".pdf"));
                        }
                    }
                    sb.AppendLine(drawingFile.FullName);
                    // Each drawing adds its full path, then an indented success line, or "Plot
                    // Failed:" followed by the raw result text indented further.
                    if (selectedDrawings[i].ProgressPercentage == 100)
                    {
                        sb.AppendLine("     Multiutsktift genomförd");
                    }
                    else
                    {
                        sb.AppendLine("     Plot Failed:");
                        sb.AppendLine("          " + result);
                    }
                }
                // Set only after the loop finishes, so an exception inside the loop leaves
                // ThreadCompleted false.
                GblVal.ThreadCompleted = true;

                try
                {
                    // The summary log is written only once, after all drawings. A write failure is
                    // reported in its own message box and doesn't reach the outer catch.
                    if (GblVal.logfile != string.Empty)
                    {
                        System.IO.File.WriteAllText(GblVal.logfile, sb.ToString());
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Fel vid skrivning av logfilen " + ex.Message + " " + ex.StackTrace);
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any other exception ends the run and is shown with its stack trace. That covers
                // the checks, the settings save, the per-drawing log appends and DLLWraper.Plot.
                // Drawings not yet reached keep their previous progress values.
                System.Windows.Forms.MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
        }

        public static void RotatePDF(string filePath)
        {
        }
    }

}
