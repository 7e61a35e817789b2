// Stand-in for AutoCAD: Autodesk.AutoCAD.PlottingServices, the plot configurations of the host
// (CadHost's devices) and a plot engine that writes the plot file through CadHost.PlotToFile.
using System;
using Autodesk.AutoCAD.DatabaseServices;
using CadModel;

namespace Autodesk.AutoCAD.PlottingServices
{
    public enum RefreshCode
    {
        All
    }

    public enum PlotToFileCapability
    {
        NoPlotToFile,
        PlotToFileAllowed,
        MustPlotToFile
    }

    public class PlotConfig
    {
        internal PlotConfig(string deviceName)
        {
            DeviceName = deviceName;
        }

        public string DeviceName { get; private set; }

        public PlotToFileCapability PlotToFileCapability
        {
            get
            {
                if (CadHost.MustPlotToFileDevices.Contains(DeviceName))
                    return PlotToFileCapability.MustPlotToFile;
                return DeviceName == "None" ? PlotToFileCapability.NoPlotToFile : PlotToFileCapability.PlotToFileAllowed;
            }
        }
    }

    public static class PlotConfigManager
    {
        private static PlotConfig current = new PlotConfig("None");

        /// <summary>Makes an installed device current; an unknown name throws.</summary>
        public static PlotConfig SetCurrentConfig(string deviceName)
        {
            if (!CadHost.Devices.ContainsKey(deviceName))
            {
                throw new ArgumentException("Unknown plot device: " + deviceName);
            }
            current = new PlotConfig(deviceName);
            return current;
        }

        /// <summary>Reads the installed devices again; the current one is dropped if it is gone.</summary>
        public static void RefreshList(RefreshCode code)
        {
            if (!CadHost.Devices.ContainsKey(current.DeviceName))
            {
                current = new PlotConfig("None");
            }
        }

        public static PlotConfig CurrentConfig
        {
            get { return current; }
        }
    }

    public class PlotInfo
    {
        public ObjectId Layout { get; set; }
        public PlotSettings OverrideSettings { get; set; }
    }

    public class PlotInfoValidator
    {
        /// <summary>The plot info must name a layout of a drawing.</summary>
        public void Validate(PlotInfo info)
        {
            if (!(info.Layout.Target is CadLayout))
            {
                throw new ArgumentException("PlotInfo.Layout is not a layout");
            }
        }
    }

    public class PlotPageInfo
    {
    }

    public static class PlotFactory
    {
        public static PlotEngine CreatePublishEngine()
        {
            return new PlotEngine();
        }
    }

    /// <summary>Plots each page of a document to the document's plot file.</summary>
    public class PlotEngine : IDisposable
    {
        private string fileName;
        private bool plotToFile;
        private PlotInfo page;

        public void BeginPlot(object plotProgressDialog, object parameters)
        {
        }

        public void BeginDocument(PlotInfo plotInfo, string documentName, object parameters, int copies, bool plotToFile, string fileName)
        {
            this.plotToFile = plotToFile;
            this.fileName = fileName;
        }

        public void BeginPage(PlotPageInfo pageInfo, PlotInfo plotInfo, bool lastPage, object parameters)
        {
            page = plotInfo;
        }

        public void BeginGenerateGraphics(object parameters)
        {
        }

        public void EndGenerateGraphics(object parameters)
        {
        }

        /// <summary>Writes the page's layout, with the override settings if given, to the plot file.</summary>
        public void EndPage(object parameters)
        {
            CadLayout layout = (CadLayout)page.Layout.Target;
            CadPlotSettings settings = page.OverrideSettings != null ? page.OverrideSettings.Settings : layout.Plot;
            if (plotToFile)
            {
                CadHost.PlotToFile(fileName, page.Layout.Drawing, layout.Name, settings);
            }
        }

        public void EndDocument(object parameters)
        {
        }

        public void EndPlot(object parameters)
        {
        }

        public void Dispose()
        {
        }
    }
}
