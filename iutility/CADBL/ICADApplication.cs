/*
 * Abstract contract for driving a CAD host: system and environment variables, opening, importing
 * and saving drawings, attribute updates, plotting queries and commands. Every member is abstract
 * and there is no shared state, so a concrete subclass must override all of them before it can be
 * instantiated. Callers reach an implementation through CADApplication.Get.
 */
using System.Collections.Generic;

namespace iutility.CADBL
{
    public abstract class ICADApplication
    {
        public abstract void SetSystemVariable(string variable, object value);
        public abstract object GetSystemVariable(string variable);
        /// <summary>
        /// UpdateAttributes and ImportDrawing both take a DataMap and an OpenMode and hand a
        /// DataMap back to the caller.
        /// </summary>
        public abstract DataMap UpdateAttributes(string filename, DataMap dwgdata, OpenMode mode);
        public abstract void OpenDrawing(string filename);
        public abstract DataMap ImportDrawing(string filename, DataMap dwgdata, OpenMode mode);
        public abstract void WriteMessage(string message);
        public abstract object GetPlotDeviceNames();
        public abstract List<string> GetPlotConfigurationNameList();
        public abstract object GetPlotStyleTableNames();
        public abstract void SetEnvironment(string variable, string value);
        public abstract string GetEnvironment(string variable);
        public abstract List<string> GetTextStyleList();
        public abstract void AddTextStyle(string drawingfilename);
        public abstract List<string> GetLineTypeList();
        public abstract bool AddSupportPath();
        public abstract void RunCommand(string command);
        public abstract DrawingType GetDrawingType(string filename, string[] blocknamelist);
        public abstract void CopyAttribute(string targetHandle, string targettag, string sourcevalue);
        /// <summary>
        /// Plot reads its settings from an IxdeRoLayout and reports back as a string.
        /// </summary>
        public abstract string Plot(string filename, IxdeRoLayout layoutconfig);
        public abstract object GetPaperList();
        public abstract object GetPaperListByPlotDevice(string plotdevicename);
        public abstract void SetLTCXData(DataMap data);

        public abstract void UnLoadIxdeRoTELE();
        public abstract void SaveAsDrawing(string filename);
        public abstract bool IsPlotToFile(string plotdevicename);
        public abstract bool IsPlotFinished(string filename);

    }
}
