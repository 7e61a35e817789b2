// Stand-in for IntelliCAD: an open drawing (automation document) over the shared drawing model
// (CadModel.CadDrawing), with its command line, system variables, spaces, layouts and tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CadModel;

namespace IntelliCAD
{
    public interface IIcadDocument
    {
        void Close(bool saveChanges, string fileName);
    }

    public class Document : IIcadDocument
    {
        internal readonly CadDrawing Drawing;

        private Document(CadDrawing drawing)
        {
            Drawing = drawing;
        }

        /// <summary>The one document of a drawing, or null for no drawing.</summary>
        internal static Document For(CadDrawing drawing)
        {
            if (drawing == null)
            {
                return null;
            }
            if (drawing.IcadDocument == null)
            {
                drawing.IcadDocument = new Document(drawing);
            }
            return (Document)drawing.IcadDocument;
        }

        public Application Application
        {
            get { return Application.ForThisProcess; }
        }

        /// <summary>File name with extension.</summary>
        public string Name
        {
            get { return Path.GetFileName(Drawing.FileName); }
        }

        public Utility Utility
        {
            get { return new Utility(); }
        }

        /// <summary>Runs a command line: OPEN opens the quoted or given file; every line is echoed.</summary>
        public void SendCommand(string command)
        {
            // Every line is only recorded, and OPEN is the only command acted on, unlike the
            // host's SendCommand, which runs any command in the drawing.
            CadHost.CommandLine.Add(command);
            Match open = Regex.Match(command.Trim(), "^_?OPEN\\s+\"?([^\"]+)\"?", RegexOptions.IgnoreCase);
            if (open.Success)
            {
                CadHost.OpenDocument(open.Groups[1].Value.Trim());
            }
        }

        /// <summary>
        /// Does nothing in this stub, unlike the host's Regen, which regenerates the drawing's
        /// display.
        /// </summary>
        public void Regen(WhichViewport viewports)
        {
        }

        public void Activate()
        {
            CadHost.ActiveDocument = Drawing;
        }

        /// <summary>A system variable; points (EXTMIN, EXTMAX) come back as Point.</summary>
        public dynamic GetVariable(string name)
        {
            object value = Drawing.GetVariable(name);
            if (value is double[])
            {
                return new Point((double[])value);
            }
            return value;
        }

        public void SetVariable(string name, object value)
        {
            if (value is Point)
            {
                value = ((Point)value).ToArray();
            }
            Drawing.SetVariable(name, value);
        }

        public void Save()
        {
            Drawing.Save(Drawing.FileName);
        }

        public void SaveAs(string fileName, FileVersions version)
        {
            Drawing.Version = FileVersionCodes.Code(version);
            Drawing.Save(fileName);
        }

        public void Close(bool saveChanges, string fileName)
        {
            if (saveChanges)
            {
                Drawing.Save(string.IsNullOrEmpty(fileName) ? Drawing.FileName : fileName);
            }
            CadHost.CloseDocument(Drawing);
        }

        /// <summary>Removes the block definitions that nothing refers to.</summary>
        public void PurgeAll()
        {
            List<string> used = new List<string>();
            foreach (CadBlock b in Drawing.Blocks)
            {
                used.AddRange(b.Entities.Where(e => e.Kind == "BlockReference").Select(e => e.Name.ToLower()));
            }
            used.AddRange(Drawing.Layouts.Select(l => l.BlockName.ToLower()));
            // Only unreferenced block definitions are removed here, unlike the host's PurgeAll,
            // which also purges unused layers, linetypes, text styles and other named objects.
            Drawing.Blocks.RemoveAll(b => !b.Name.StartsWith("*") && !used.Contains(b.Name.ToLower()));
        }

        public ModelSpace ModelSpace
        {
            get { return new ModelSpace(Drawing); }
        }

        /// <summary>The block of the active paper layout (the first one while Model is active).</summary>
        public PaperSpace PaperSpace
        {
            get { return new PaperSpace(Drawing); }
        }

        public Layout ActiveLayout
        {
            get { return new Layout(Drawing, Drawing.ActiveLayout); }
            set { Drawing.ActiveLayoutName = value.Name; }
        }

        public Layouts Layouts
        {
            get { return new Layouts(Drawing); }
        }

        public PlotConfigurations PlotConfigurations
        {
            get { return new PlotConfigurations(Drawing); }
        }

        public Dictionaries Dictionaries
        {
            get { return new Dictionaries(Drawing); }
        }

        public TextStyles TextStyles
        {
            get { return new TextStyles(Drawing); }
        }

        public Linetypes Linetypes
        {
            get { return new Linetypes(Drawing); }
        }

        /// <summary>The entity or attribute with the handle, or null.</summary>
        public object HandleToObject(string handle)
        {
            foreach (CadBlock b in Drawing.Blocks)
            {
                foreach (CadEntity e in b.Entities)
                {
                    if (string.Equals(e.Handle, handle, StringComparison.OrdinalIgnoreCase))
                    {
                        return Entity.For(Drawing, b, e);
                    }
                    CadAttribute a = e.Attributes.FirstOrDefault(x => string.Equals(x.Handle, handle, StringComparison.OrdinalIgnoreCase));
                    if (a != null)
                    {
                        return new Attribute(a);
                    }
                }
            }
            return null;
        }
    }

    /// <summary>The command line of the document.</summary>
    public class Utility
    {
        public void Prompt(string message)
        {
            CadHost.CommandLine.Add(message);
        }
    }

    public enum WhichViewport
    {
        vicAllViewports
    }

    public enum FileVersions
    {
        vicVersionR2007
    }

    internal static class FileVersionCodes
    {
        /// <summary>The DWG version code written on a drawing's first line.</summary>
        internal static string Code(FileVersions version)
        {
            switch (version)
            {
                case FileVersions.vicVersionR2007: return "AC1021";
            }
            throw new ArgumentException("Okänd filversion: " + version);
        }
    }

    /// <summary>A point of the automation API.</summary>
    public class Point
    {
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }

        internal Point(double[] p)
        {
            x = p[0];
            y = p[1];
            z = p.Length > 2 ? p[2] : 0;
        }

        internal double[] ToArray()
        {
            return new[] { x, y, z };
        }
    }
}
