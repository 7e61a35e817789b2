// Stand-in for BricsCAD's .NET API (Bricscad.ApplicationServices, Bricscad.EditorInput,
// Bricscad.PlottingServices): the application and its documents, the editor and the plot devices, over
// the shared drawing model (CadModel.CadHost).
using System;
using CadModel;

namespace Bricscad.ApplicationServices
{
    public static class Application
    {
        private static readonly BricscadApp.AcadApplication acadApplication = new BricscadApp.AcadApplication();

        /// <summary>The host's COM application object.</summary>
        public static object AcadApplication
        {
            get { return acadApplication; }
        }

        public static DocumentCollection DocumentManager
        {
            get { return new DocumentCollection(); }
        }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument
        {
            get { return CadHost.ActiveDocument == null ? null : new Document(CadHost.ActiveDocument); }
        }
    }

    /// <summary>An open drawing, seen from the .NET API: the same drawing as the COM document.</summary>
    public class Document
    {
        private readonly CadDrawing drawing;

        internal Document(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        public Teigha.DatabaseServices.Database Database
        {
            get { return new Teigha.DatabaseServices.Database(drawing); }
        }

        public Bricscad.EditorInput.Editor Editor
        {
            get { return new Bricscad.EditorInput.Editor(); }
        }
    }
}

namespace Bricscad.EditorInput
{
    public class Editor
    {
        /// <summary>The model is drawn from its data; there is no display to rebuild.</summary>
        public void Regen()
        {
        }
    }
}

namespace Bricscad.PlottingServices
{
    public enum PlotToFileCapability
    {
        NoPlotToFile = 0,
        PlotToFileAllowed = 1,
        MustPlotToFile = 2
    }

    public static class PlotConfigManager
    {
        public static PlotConfig CurrentConfig { get; private set; }

        public static PlotConfig SetCurrentConfig(string deviceName)
        {
            if (!CadHost.Devices.ContainsKey(deviceName))
            {
                throw new ArgumentException("Skrivaren finns inte: " + deviceName);
            }
            CurrentConfig = new PlotConfig(deviceName);
            return CurrentConfig;
        }
    }

    /// <summary>
    /// An installed plot device: one that only writes a file must plot to file, "None" plots nothing,
    /// any other prints and may write a file instead.
    /// </summary>
    public class PlotConfig
    {
        private readonly string deviceName;

        internal PlotConfig(string deviceName)
        {
            this.deviceName = deviceName;
        }

        public PlotToFileCapability PlotToFileCapability
        {
            get
            {
                if (CadHost.MustPlotToFileDevices.Contains(deviceName)) return PlotToFileCapability.MustPlotToFile;
                return deviceName == "None" ? PlotToFileCapability.NoPlotToFile : PlotToFileCapability.PlotToFileAllowed;
            }
        }
    }
}
