using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using iutility.CADBL;

namespace iutility
{
    /// <summary>
    /// Host-level globals shared by the CAD wrappers, DLLWraper and the dialogs.
    /// </summary>
    public class GblVal
    {
        /// <summary>"acad", "icad" or "bcad"; set by the host's start.</summary>
        public static string ParentModuleName;
        /// <summary>"2012" selects the acad.exe exports, anything else accore.dll.</summary>
        public static string acadexe;
        public static string AppPath = Path.GetDirectoryName(typeof(GblVal).Assembly.Location);
        public static bool Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
        public static string dwg2pdfpc3 = "DWG To PDF.pc3";
        public static string LogFile = Path.Combine(Path.GetTempPath(), "IxdeRoTELE.log");
        public static ICADApplication CADApp;
        public static bool CloseNewDrawing;
        public static Dictionary<string, Control> ControlsCollection;
        public static string pklass = "";
        public static string cklass = "";
        public static Dictionary<string, bool> PlotStatus = new Dictionary<string, bool>();
        public static object LastDrawing;
        public static object ICADWorkingDatabase;
        public static object ICADHostApplicationService;
        /// <summary>Stores title-block values read from a drawing in its project database.</summary>
        public static Action<DataMap, string> updateDrawingData = ProjectDatabase.UpdateDrawingData;

        public static void AppendLog(string message)
        {
            File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
