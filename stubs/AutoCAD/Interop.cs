// Stand-in for AutoCAD: Autodesk.AutoCAD.Interop, the COM application, its documents, preferences
// and plot object, over the open documents of the shared host model (CadHost).
using System;
using System.Diagnostics;
using Autodesk.AutoCAD.Interop.Common;
using CadModel;

namespace Autodesk.AutoCAD.Interop
{
    public class AcadApplication
    {
        /// <summary>The active document of the host, null when none is open.</summary>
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

        public long HWND
        {
            get { return Process.GetCurrentProcess().MainWindowHandle.ToInt64(); }
        }
    }

    public class AcadDocuments
    {
        /// <summary>Opens the drawing (or takes it if already open) and makes it the active document.</summary>
        public AcadDocument Open(string name, object readOnly, object password)
        {
            return new AcadDocument(CadHost.OpenDocument(name));
        }
    }

    public class AcadDocument
    {
        internal CadDrawing Drawing;

        internal AcadDocument(CadDrawing drawing)
        {
            Drawing = drawing;
        }

        /// <summary>The file name with its extension, e.g. "Plan.dwg".</summary>
        public string Name
        {
            get { return Drawing.GetVariable("DWGNAME").ToString(); }
        }

        public AcadUtility Utility
        {
            get { return new AcadUtility(); }
        }

        public void SetVariable(string name, object value)
        {
            Drawing.SetVariable(name, value);
        }

        public dynamic GetVariable(string name)
        {
            return Drawing.GetVariable(name);
        }

        public AcadPlotConfigurations PlotConfigurations
        {
            get { return new AcadPlotConfigurations(Drawing); }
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

        public AcadLayouts Layouts
        {
            get { return new AcadLayouts(Drawing); }
        }

        public AcadLayout ActiveLayout
        {
            get { return new AcadLayout(Drawing, Drawing.ActiveLayout); }
            set { Drawing.ActiveLayoutName = value.Name; }
        }

        public AcadDictionaries Dictionaries
        {
            get { return new AcadDictionaries(Drawing); }
        }

        public AcadLineTypes Linetypes
        {
            get { return new AcadLineTypes(Drawing); }
        }

        public AcadPlot Plot
        {
            get { return new AcadPlot(Drawing); }
        }

        /// <summary>Extents and views are worked out from the model when asked for, so nothing is cached to redo.</summary>
        public void Regen(AcRegenType whichViewports)
        {
        }

        public void Save()
        {
            Drawing.Save(Drawing.FileName);
        }

        public void SaveAs(string fullFileName, object saveAsType, object securityParams)
        {
            Drawing.Save(fullFileName);
        }

        /// <summary>Closes the document, saving it first (under fileName if given) when saveChanges is true.</summary>
        public void Close(object saveChanges, object fileName)
        {
            if (saveChanges is bool && (bool)saveChanges)
            {
                Drawing.Save(fileName is string ? (string)fileName : Drawing.FileName);
            }
            CadHost.CloseDocument(Drawing);
        }

        /// <summary>Puts the command on the host's command line.</summary>
        public void SendCommand(string command)
        {
            CadHost.CommandLine.Add(command);
        }

        public object HandleToObject(string handle)
        {
            object o = Drawing.FindByHandle(handle);
            if (o == null)
            {
                throw new ArgumentException("No object with handle " + handle);
            }
            if (o is CadAttribute)
            {
                return new AcadAttributeReference((CadAttribute)o);
            }
            CadBlock owner = Drawing.Blocks.Find(b => b.Entities.Contains((CadEntity)o));
            return AcadEntity.For(Drawing, owner, (CadEntity)o);
        }
    }

    public class AcadUtility
    {
        /// <summary>Writes the text on the host's command line.</summary>
        public void Prompt(string message)
        {
            CadHost.CommandLine.Add(message);
        }
    }

    public class AcadPreferences
    {
        public AcadPreferencesOutput Output
        {
            get { return new AcadPreferencesOutput(); }
        }

        public AcadPreferencesFiles Files
        {
            get { return new AcadPreferencesFiles(); }
        }
    }

    /// <summary>Plot preferences, kept in the host's environment (PSTYLEPOLICY, DEFLPLSTYLE, DEFPLSTYLE).</summary>
    public class AcadPreferencesOutput
    {
        public AcPlotPolicy PlotPolicy
        {
            get
            {
                string policy;
                return CadHost.Environment.TryGetValue("PSTYLEPOLICY", out policy) && policy == "0" ? AcPlotPolicy.acPolicyNamed : AcPlotPolicy.acPolicyLegacy;
            }
            set { CadHost.Environment["PSTYLEPOLICY"] = value == AcPlotPolicy.acPolicyNamed ? "0" : "1"; }
        }

        public string DefaultPlotStyleForLayer
        {
            get { return CadHost.Environment.ContainsKey("DEFLPLSTYLE") ? CadHost.Environment["DEFLPLSTYLE"] : ""; }
            set { CadHost.Environment["DEFLPLSTYLE"] = value; }
        }

        public string DefaultPlotStyleForObjects
        {
            get { return CadHost.Environment.ContainsKey("DEFPLSTYLE") ? CadHost.Environment["DEFPLSTYLE"] : ""; }
            set { CadHost.Environment["DEFPLSTYLE"] = value; }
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

    public class AcadPlot
    {
        private CadDrawing drawing;
        private string[] layouts;

        internal AcadPlot(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        public int NumberOfCopies { get; set; }

        public void SetLayoutsToPlot(object layoutList)
        {
            layouts = (string[])layoutList;
        }

        /// <summary>Plots the layouts set to plot (else the active one) with their settings to the file.</summary>
        public bool PlotToFile(string plotFile, object plotConfig)
        {
            foreach (string name in layouts ?? new[] { drawing.ActiveLayout.Name })
            {
                CadLayout layout = drawing.Layout(name);
                CadHost.PlotToFile(plotFile, drawing, layout.Name, layout.Plot);
            }
            return true;
        }
    }
}
