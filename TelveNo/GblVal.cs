using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls;
using iutility;

namespace TelveNo
{
    /// <summary>
    /// The batch-plot wizard's globals. The host-level ones live in iutility.GblVal; the Pointer*
    /// fields are the calls the wizard makes into the project database and the CAD host.
    /// </summary>
    public class GblVal
    {
        /// <summary>The opened project database (*.sqlite); null until a project is opened.</summary>
        public static FileInfo IxdeRoTeleProjectFileInfo;
        public static string PlotToFolder;
        public static bool PlotDateTime;
        public static bool OpenPDF;
        public static bool FitToScale;
        public static bool bIsTeleRegProject;
        /// <summary>Path of the run's PlotLog_*.txt.</summary>
        public static string logfile = string.Empty;
        /// <summary>The settings of the run, cloned when the settings page is committed.</summary>
        public static IxdeRoPlotConfiguration PlotSettings;
        public static List<string> FilesToRotate = new List<string>();
        public static bool ThreadCompleted;
        public static int ThreadIndex;
        public static StackPanel stackwarning;
        public static Label viewlog;

        /// <summary>"acad", "icad" or "bcad": the host's, from iutility.GblVal.</summary>
        public static string ParentModuleName
        {
            get { return iutility.GblVal.ParentModuleName; }
            set { iutility.GblVal.ParentModuleName = value; }
        }

        /// <summary>Name of the PDF plot device, from iutility.GblVal.</summary>
        public static string dwg2pdfpc3
        {
            get { return iutility.GblVal.dwg2pdfpc3; }
            set { iutility.GblVal.dwg2pdfpc3 = value; }
        }

        #region pointers
        public static Func<object> PointerGetPlotDeviceNames = DLLWraper.GetPlotDeviceNames;
        public static Func<object> PointerGetPlotStyleTableNames = DLLWraper.GetPlotStyleTableNames;
        /// <summary>(project database) : the drawings, columns FileName, SearchPath, dwg_lkey</summary>
        public static Func<string, DataTable> PointerGetDrawingList = ProjectDatabase.GetDrawingList;
        /// <summary>(project database, dwg_lkey) : the drawing's values, e.g. BLANKETTYPListSelectedValue</summary>
        public static Func<string, int, DataMap> PointerGetBlankettypeSelectedValue = ProjectDatabase.GetBlankettypeSelectedValue;
        /// <summary>(project database) : true for a project imported from a register</summary>
        public static Func<string, bool> PointerIsTeleRegProject = ProjectDatabase.IsTeleRegProject;
        /// <summary>(project database) : the project's last-used plot settings, null if none</summary>
        public static Func<FileInfo, DataMap> PointerGetPlotSettings = ProjectDatabase.GetPlotSettings;
        /// <summary>(project database, settings) : stores the project's last-used plot settings</summary>
        public static Action<FileInfo, DataMap> PointerBulkInsertPlotSettings = ProjectDatabase.BulkInsertPlotSettings;
        /// <summary>(table) : names of the saved plot settings</summary>
        public static Func<string, string[]> PointerReadColumnSaveNames = ProjectDatabase.ReadColumnSaveNames;
        /// <summary>(settings, name)</summary>
        public static Action<DataMap, string> PointerSavePlotSettings = ProjectDatabase.SavePlotSettings;
        /// <summary>(name) : the saved plot settings, null if none</summary>
        public static Func<string, DataMap> PointerOpenPlotSettings = ProjectDatabase.OpenPlotSettings;
        /// <summary>(table, name)</summary>
        public static Action<string, string> PointerDeletePlotSettings = ProjectDatabase.DeletePlotSettings;
        /// <summary>(table, project database) : names of the project's saved drawing selections</summary>
        public static Func<string, string, string[]> PointerPlotSelectionReadColumnSaveNames = ProjectDatabase.PlotSelectionReadColumnSaveNames;
        /// <summary>(dwg_lkey to 1 or 0, name, project database)</summary>
        public static Action<DataMap, string, string> PointerSavePlotSelectionSettings = ProjectDatabase.SavePlotSelectionSettings;
        /// <summary>(name, project database) : dwg_lkey to 1 or 0</summary>
        public static Func<string, string, DataMap> PointerOpenPlotSelectionSettings = ProjectDatabase.OpenPlotSelectionSettings;
        /// <summary>(table, name, project database)</summary>
        public static Action<string, string, string> PointerDeletePlotSelectionSettings = ProjectDatabase.DeletePlotSelectionSettings;
        #endregion

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>
        /// A path on a mapped network drive ("X:\dir") is returned in its UNC form
        /// ("\\server\share\dir"); local and UNC paths are returned unchanged.
        /// </summary>
        public static string UNCPath(string path)
        {
            if (path.Length > 1 && path[1] == ':')
            {
                var remoteName = new StringBuilder(1024);
                var length = remoteName.Capacity;
                if (WNetGetConnection(path.Substring(0, 2), remoteName, ref length) == 0)
                {
                    return remoteName.ToString().TrimEnd('\\') + path.Substring(2);
                }
            }
            return path;
        }
    }
}
