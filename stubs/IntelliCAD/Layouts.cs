// Stand-in for IntelliCAD: layouts with their plot settings, named plot configurations and the plot
// manager, over the shared drawing model (CadModel.CadLayout, CadPlotSettings, CadHost devices).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CadModel;
using Microsoft.Win32;

namespace IntelliCAD
{
    public enum IcPlotType
    {
        vicExtents
    }

    public enum IcPlotRotation
    {
        vic0degrees,
        vic90degrees
    }

    public enum IcPlotScale
    {
        vicToFit,
        vic1_1,
        vic1_2,
        vic1_4,
        vic1_8,
        vic1_10,
        vic1_16,
        vic1_20,
        vic1_30,
        vic1_40,
        vic1_50,
        vic1_100,
        vic2_1,
        vic4_1,
        vic8_1,
        vic10_1,
        vic100_1
    }

    public enum IcPlotPaperUnits
    {
        vicMillimeters
    }

    /// <summary>A layout (Model or a paper layout) and the plot settings kept with it.</summary>
    public class Layout
    {
        private readonly CadDrawing drawing;
        private readonly CadLayout data;

        internal Layout(CadDrawing drawing, CadLayout data)
        {
            this.drawing = drawing;
            this.data = data;
        }

        public string Name
        {
            get { return data.Name; }
        }

        public Block Block
        {
            get { return new Block(drawing, drawing.Block(data.BlockName)); }
        }

        /// <summary>
        /// Plot properties here have setters only, so they cannot be read back in this stub, unlike
        /// the IntelliCAD automation layout, where they can also be read.
        /// </summary>
        public IcPlotType PlotType
        {
            set { data.Plot.PlotType = value.ToString().Substring(3); }
        }

        public IcPlotRotation PlotRotation
        {
            set { data.Plot.PlotRotation = value == IcPlotRotation.vic90degrees ? "90" : "0"; }
        }

        public bool PlotWithPlotStyles
        {
            set { data.Plot.PlotWithPlotStyles = value; }
        }

        public bool UseStandardScale
        {
            set { data.Plot.UseStandardScale = value; }
        }

        /// <summary>Kept as "ScaleToFit" or as the ratio, e.g. "1:50".</summary>
        public IcPlotScale StandardScale
        {
            set { data.Plot.StandardScale = value == IcPlotScale.vicToFit ? "ScaleToFit" : value.ToString().Substring(3).Replace('_', ':'); }
        }

        public void SetCustomScale(double numerator, double denominator)
        {
            data.Plot.UseStandardScale = false;
            data.Plot.Numerator = numerator;
            data.Plot.Denominator = denominator;
        }

        public IcPlotPaperUnits PaperUnits
        {
            set { data.Plot.PaperUnits = value.ToString().Substring(3); }
        }

        public Point PlotOrigin
        {
            set { data.Plot.PlotOrigin = new[] { value.x, value.y }; }
        }

        public bool CenterPlot
        {
            set { data.Plot.CenterPlot = value; }
        }

        public string StyleSheet
        {
            set { data.Plot.StyleSheet = value; }
        }

        /// <summary>The plot device; it must be one the host has.</summary>
        public string ConfigName
        {
            set
            {
                if (!CadHost.Devices.ContainsKey(value))
                {
                    throw new ArgumentException("Okänd plotter: " + value);
                }
                data.Plot.ConfigName = value;
            }
        }

        /// <summary>The paper; it must be one the layout's plot device offers.</summary>
        public string CanonicalMediaName
        {
            set
            {
                if (!Media().Contains(value))
                {
                    throw new ArgumentException("Plottern " + data.Plot.ConfigName + " har inte pappret " + value);
                }
                data.Plot.CanonicalMediaName = value;
            }
        }

        /// <summary>
        /// This does nothing in this stub; in the host it rereads the plot device, paper and plot
        /// style information after ConfigName changes.
        /// </summary>
        public void RefreshPlotDeviceInfo()
        {
        }

        /// <summary>The papers of the layout's plot device.</summary>
        public object GetCanonicalMediaNames()
        {
            return Media().ToArray();
        }

        private List<string> Media()
        {
            List<string> media;
            return CadHost.Devices.TryGetValue(data.Plot.ConfigName, out media) ? media : new List<string>();
        }
    }

    /// <summary>The layouts of a drawing in tab order, Model first.</summary>
    public class Layouts : IEnumerable
    {
        private readonly CadDrawing drawing;

        internal Layouts(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        private List<CadLayout> Ordered()
        {
            return drawing.Layouts.OrderBy(l => l.TabOrder).ToList();
        }

        public int Count
        {
            get { return drawing.Layouts.Count; }
        }

        /// <summary>A layout by index, or by name.</summary>
        public Layout Item(object index)
        {
            CadLayout l = index is string ? drawing.Layout((string)index) : Ordered()[Convert.ToInt32(index)];
            if (l == null)
            {
                throw new ArgumentException("Layouten finns inte: " + index);
            }
            return new Layout(drawing, l);
        }

        public IEnumerator GetEnumerator()
        {
            return Ordered().Select(l => new Layout(drawing, l)).ToList().GetEnumerator();
        }
    }

    /// <summary>The named page setups of a drawing.</summary>
    public class PlotConfigurations : IEnumerable
    {
        private readonly CadDrawing drawing;

        internal PlotConfigurations(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        public IEnumerator GetEnumerator()
        {
            return drawing.PageSetups.Select(p => new PlotConfiguration(p)).ToList().GetEnumerator();
        }
    }

    public class PlotConfiguration
    {
        private readonly CadPlotSettings data;

        internal PlotConfiguration(CadPlotSettings data)
        {
            this.data = data;
        }

        public string Name
        {
            get { return data.Name; }
        }
    }

    /// <summary>
    /// Plots layouts of the active document with their own settings. Printing goes to the device; the
    /// file it writes is the one the IxdeRo PDF Writer is told to write (its OutputFile value).
    /// </summary>
    public class PlotManager
    {
        private readonly Application application;
        private string[] layouts;

        internal PlotManager(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// This is stored but never read by the plot methods here, whereas the host prints that
        /// many copies.
        /// </summary>
        public int NumberOfCopies { get; set; }

        public void SetLayoutsToPlot(string[] layoutNames)
        {
            layouts = layoutNames;
        }

        /// <summary>
        /// This stub sends nothing to a device: it writes each layout to the file named by
        /// OutputFile under the registry key, and writes nothing when that value is missing.
        /// </summary>
        public void PrintToDevice()
        {
            string output = null;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\IxdeRo PDF Writer"))
            {
                if (key != null)
                {
                    output = key.GetValue("OutputFile") as string;
                }
            }
            foreach (CadLayout l in ToPlot())
            {
                if (output != null)
                {
                    CadHost.PlotToFile(output, application.ActiveDocument.Drawing, l.Name, l.Plot);
                }
            }
        }

        public void PlotToFile(string fileName)
        {
            foreach (CadLayout l in ToPlot())
            {
                CadHost.PlotToFile(fileName, application.ActiveDocument.Drawing, l.Name, l.Plot);
            }
        }

        private IEnumerable<CadLayout> ToPlot()
        {
            CadDrawing d = application.ActiveDocument.Drawing;
            return layouts == null ? new[] { d.ActiveLayout } : layouts.Select(n => d.Layout(n));
        }
    }
}
