// Stand-in for BricsCAD's COM application level (BricscadApp): the application, its documents, the
// command line and plotting, over the shared drawing model (CadModel.CadHost and CadDrawing).
using System;
using System.IO;
using System.Linq;
using BricscadDb;
using CadModel;
using Microsoft.Win32;

namespace BricscadApp
{
    public class AcadApplication
    {
        public AcadDocument ActiveDocument
        {
            get { return CadHost.ActiveDocument == null ? null : new AcadDocument(CadHost.ActiveDocument); }
        }

        public AcadDocuments Documents
        {
            get { return new AcadDocuments(); }
        }

        public AcadPreferences Preferences
        {
            get { return new AcadPreferences(); }
        }
    }

    public class AcadDocuments
    {
        /// <summary>Opens the drawing (or takes it when already open) and makes it the active document.</summary>
        public AcadDocument Open(string Name)
        {
            return new AcadDocument(CadHost.OpenDocument(Name));
        }
    }

    public class AcadPreferences
    {
        public AcadPreferencesFiles Files
        {
            get { return new AcadPreferencesFiles(); }
        }
    }

    public class AcadPreferencesFiles
    {
        public string SupportPath
        {
            get { return CadHost.SupportPath; }
            set { CadHost.SupportPath = value; }
        }
    }

    public interface IAcadDocument
    {
        void Close(object SaveChanges, object FileName = null);
    }

    public delegate void _DAcadDocumentEvents_EndPlotEventHandler(string DrawingName);

    /// <summary>An open drawing of the host.</summary>
    public class AcadDocument : IAcadDocument
    {
        /// <summary>Raised when a plot of the drawing has ended, with the drawing's full name.</summary>
        public event _DAcadDocumentEvents_EndPlotEventHandler EndPlot;

        internal readonly CadDrawing Drawing;

        internal AcadDocument(CadDrawing drawing)
        {
            Drawing = drawing;
        }

        public string Name
        {
            get { return Path.GetFileName(Drawing.FileName); }
        }

        public AcadUtility Utility
        {
            get { return new AcadUtility(); }
        }

        public void SetVariable(string Name, object Value)
        {
            Drawing.SetVariable(Name, Value);
        }

        public object GetVariable(string Name)
        {
            return Drawing.GetVariable(Name);
        }

        /// <summary>The model is drawn from its data; there is no display to rebuild.</summary>
        public void Regen(AcRegenType WhichViewports)
        {
        }

        public AcadModelSpace ModelSpace
        {
            get { return new AcadModelSpace(Drawing, Drawing.ModelSpace); }
        }

        /// <summary>The block of the active paper layout.</summary>
        public AcadPaperSpace PaperSpace
        {
            get { return new AcadPaperSpace(Drawing, Drawing.PaperSpace); }
        }

        public AcadLayout ActiveLayout
        {
            get { return new AcadLayout(Drawing, Drawing.ActiveLayout); }
            set { Drawing.ActiveLayoutName = value.Name; }
        }

        public AcadLayouts Layouts
        {
            get { return new AcadLayouts(Drawing); }
        }

        public AcadPlotConfigurations PlotConfigurations
        {
            get { return new AcadPlotConfigurations(Drawing); }
        }

        public AcadDictionaries Dictionaries
        {
            get { return new AcadDictionaries(Drawing); }
        }

        public AcadLineTypes Linetypes
        {
            get { return new AcadLineTypes(Drawing); }
        }

        /// <summary>The entity or attribute with this handle.</summary>
        public object HandleToObject(string Handle)
        {
            foreach (CadBlock b in Drawing.Blocks)
            {
                foreach (CadEntity e in b.Entities)
                {
                    if (string.Equals(e.Handle, Handle, StringComparison.OrdinalIgnoreCase)) return AcadEntity.Of(Drawing, b, e);
                    CadAttribute a = e.Attributes.FirstOrDefault(x => string.Equals(x.Handle, Handle, StringComparison.OrdinalIgnoreCase));
                    if (a != null) return new AcadAttributeReference(a);
                }
            }
            throw new ArgumentException("Ogiltigt handtag: " + Handle);
        }

        public AcadPlot Plot
        {
            get { return new AcadPlot(this); }
        }

        internal void OnEndPlot()
        {
            if (EndPlot != null) EndPlot(Drawing.FileName);
        }

        /// <summary>The command goes to the host's command line.</summary>
        public void SendCommand(string Command)
        {
            CadHost.CommandLine.Add(Command);
        }

        public void Save()
        {
            Drawing.Save(Drawing.FileName);
        }

        /// <summary>Closes the document, saving it first (under FileName when given) if SaveChanges is true.</summary>
        public void Close(object SaveChanges, object FileName = null)
        {
            if (Convert.ToBoolean(SaveChanges))
            {
                Drawing.Save(FileName == null ? Drawing.FileName : Convert.ToString(FileName));
            }
            CadHost.CloseDocument(Drawing);
        }
    }

    public class AcadUtility
    {
        /// <summary>Writes the text on the host's command line.</summary>
        public void Prompt(string Message)
        {
            CadHost.CommandLine.Add(Message);
        }
    }

    /// <summary>Plots layouts of a drawing to a device.</summary>
    public class AcadPlot
    {
        private readonly AcadDocument document;
        private readonly CadDrawing drawing;
        private string[] layouts;

        internal AcadPlot(AcadDocument document)
        {
            this.document = document;
            drawing = document.Drawing;
        }

        public int NumberOfCopies { get; set; }

        public void SetLayoutsToPlot(object layoutList)
        {
            layouts = (string[])layoutList;
        }

        /// <summary>
        /// Plots the chosen layouts (or the active one) with their settings on the device given. The
        /// device's output goes where the IxdeRo PDF Writer is told to write it (its OutputFile value).
        /// </summary>
        public bool PlotToDevice(object plotConfig)
        {
            string output = Registry.CurrentUser.OpenSubKey("SOFTWARE\\IxdeRo PDF Writer")?.GetValue("OutputFile") as string;
            foreach (string name in layouts ?? new[] { drawing.ActiveLayout.Name })
            {
                CadPlotSettings settings = drawing.Layout(name).Plot.Copy();
                settings.ConfigName = Convert.ToString(plotConfig);
                if (output != null)
                {
                    CadHost.PlotToFile(output, drawing, name, settings);
                }
            }
            document.OnEndPlot();
            return true;
        }
    }
}
