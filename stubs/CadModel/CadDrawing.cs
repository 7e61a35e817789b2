// Stand-in: the small drawing model shared by the AutoCAD, BricsCAD (Teigha) and IntelliCAD stand-ins.
// A drawing is saved as a plain text file: the DWG version code on the first line (as a real DWG's
// first bytes are), then the drawing as XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CadModel
{
    public partial class CadDrawing
    {
        public string Version = "AC1024";
        [XmlIgnore] public string FileName;
        public long NextHandle = 0x100;
        public List<CadVariable> Variables = new List<CadVariable>();
        public List<CadBlock> Blocks = new List<CadBlock> { new CadBlock { Name = "*Model_Space" }, new CadBlock { Name = "*Paper_Space" } };
        public List<CadLayout> Layouts = new List<CadLayout> { new CadLayout { Name = "Model", BlockName = "*Model_Space", TabOrder = 0 }, new CadLayout { Name = "Layout1", BlockName = "*Paper_Space", TabOrder = 1 } };
        public List<CadPlotSettings> PageSetups = new List<CadPlotSettings>();
        public List<CadTextStyle> TextStyles = new List<CadTextStyle> { new CadTextStyle { Name = "Standard", FileName = "txt" } };
        public List<string> LineTypes = new List<string> { "ByBlock", "ByLayer", "Continuous" };
        public List<string> Layers = new List<string> { "0" };
        public List<CadDictionary> Dictionaries = new List<CadDictionary>();
        public string ActiveLayoutName = "Model";

        public static CadDrawing Open(string path)
        {
            string[] lines = File.ReadAllLines(path);
            if (lines.Length < 2 || !lines[0].StartsWith("AC"))
            {
                throw new InvalidDataException("Not a drawing: " + path);
            }
            CadDrawing d;
            using (StringReader r = new StringReader(string.Join("\n", lines.Skip(1))))
            {
                d = (CadDrawing)new XmlSerializer(typeof(CadDrawing)).Deserialize(r);
            }
            // XmlSerializer adds to the lists the field initialisers already filled.
            CadDrawing fresh = new CadDrawing();
            d.Blocks.RemoveRange(0, fresh.Blocks.Count);
            d.Layouts.RemoveRange(0, fresh.Layouts.Count);
            d.TextStyles.RemoveRange(0, fresh.TextStyles.Count);
            d.LineTypes.RemoveRange(0, fresh.LineTypes.Count);
            d.Layers.RemoveRange(0, fresh.Layers.Count);
            d.Version = lines[0].Trim();
            d.FileName = Path.GetFullPath(path);
            return d;
        }

        public void Save(string path)
        {
            using (StringWriter w = new StringWriter())
            {
                new XmlSerializer(typeof(CadDrawing)).Serialize(w, this);
                File.WriteAllText(path, Version + "\n" + w.ToString());
            }
            FileName = Path.GetFullPath(path);
        }

        public string NewHandle()
        {
            return (NextHandle++).ToString("X");
        }

        public CadBlock Block(string name)
        {
            return Blocks.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public CadBlock AddBlock(string name)
        {
            CadBlock b = Block(name);
            if (b == null)
            {
                b = new CadBlock { Name = name };
                Blocks.Add(b);
            }
            return b;
        }

        public CadLayout Layout(string name)
        {
            return Layouts.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public CadLayout ActiveLayout
        {
            get { return Layout(ActiveLayoutName) ?? Layouts[0]; }
        }

        public CadBlock ModelSpace
        {
            get { return Block("*Model_Space"); }
        }

        /// <summary>The block of the active paper layout, or of the first one when Model is active.</summary>
        public CadBlock PaperSpace
        {
            get
            {
                CadLayout l = ActiveLayout.Name == "Model" ? Layouts.Where(x => x.Name != "Model").OrderBy(x => x.TabOrder).FirstOrDefault() : ActiveLayout;
                return l == null ? null : Block(l.BlockName);
            }
        }

        public CadEntity AddBlockReference(CadBlock space, string blockName, double[] point, params string[] tagsAndTexts)
        {
            AddBlock(blockName);
            CadEntity e = new CadEntity { Handle = NewHandle(), Kind = "BlockReference", Name = blockName, Point = point };
            for (int i = 0; i + 1 < tagsAndTexts.Length; i += 2)
            {
                e.Attributes.Add(new CadAttribute { Handle = NewHandle(), Tag = tagsAndTexts[i], Text = tagsAndTexts[i + 1], Point = point });
            }
            space.Entities.Add(e);
            return e;
        }

        /// <summary>An entity or attribute found by its handle in any block.</summary>
        public object FindByHandle(string handle)
        {
            foreach (CadBlock b in Blocks)
            {
                foreach (CadEntity e in b.Entities)
                {
                    if (string.Equals(e.Handle, handle, StringComparison.OrdinalIgnoreCase)) return e;
                    CadAttribute a = e.Attributes.FirstOrDefault(x => string.Equals(x.Handle, handle, StringComparison.OrdinalIgnoreCase));
                    if (a != null) return a;
                }
            }
            return null;
        }

        public object GetVariable(string name)
        {
            switch (name.ToUpper())
            {
                case "EXTMIN": return Extents()[0];
                case "EXTMAX": return Extents()[1];
                case "DWGNAME": return FileName == null ? "Drawing1.dwg" : Path.GetFileName(FileName);
                case "DWGPREFIX": return FileName == null ? "" : Path.GetDirectoryName(FileName) + "\\";
                case "TILEMODE": return (short)(ActiveLayoutName == "Model" ? 1 : 0);
            }
            CadVariable v = Variables.FirstOrDefault(x => x.Name == name.ToUpper());
            return v == null ? null : v.Typed();
        }

        public void SetVariable(string name, object value)
        {
            if (name.ToUpper() == "TILEMODE")
            {
                if (Convert.ToInt32(value) == 1) ActiveLayoutName = "Model";
                else if (ActiveLayoutName == "Model") ActiveLayoutName = Layouts.Where(x => x.Name != "Model").OrderBy(x => x.TabOrder).First().Name;
                return;
            }
            Variables.RemoveAll(x => x.Name == name.ToUpper());
            Variables.Add(new CadVariable(name.ToUpper(), value));
        }

        /// <summary>Model space extents from the entities' points, block contents included.</summary>
        public double[][] Extents()
        {
            List<double[]> pts = new List<double[]>();
            foreach (CadEntity e in ModelSpace.Entities)
            {
                pts.AddRange(e.Points());
                CadBlock def = e.Kind == "BlockReference" ? Block(e.Name) : null;
                if (def != null)
                {
                    foreach (CadEntity inner in def.Entities)
                    {
                        // Points inside a block are shifted only by the insertion point here, with
                        // no block scale or rotation applied, unlike the host, whose extents
                        // follow the transformed geometry.
                        pts.AddRange(inner.Points().Select(p => new[] { p[0] + e.Point[0], p[1] + e.Point[1], p[2] + e.Point[2] }));
                    }
                }
            }
            // An empty model space gives all-zero extents in this stub, unlike AutoCAD, where an
            // empty drawing reports EXTMIN as 1E+20 and EXTMAX as -1E+20 in each coordinate.
            if (pts.Count == 0)
            {
                return new[] { new double[] { 0, 0, 0 }, new double[] { 0, 0, 0 } };
            }
            return new[]
            {
                new[] { pts.Min(p => p[0]), pts.Min(p => p[1]), pts.Min(p => p[2]) },
                new[] { pts.Max(p => p[0]), pts.Max(p => p[1]), pts.Max(p => p[2]) }
            };
        }

        public CadDictionary Dictionary(string name, bool create)
        {
            CadDictionary d = Dictionaries.FirstOrDefault(x => x.Name == name);
            if (d == null && create)
            {
                d = new CadDictionary { Name = name, Handle = NewHandle() };
                Dictionaries.Add(d);
            }
            return d;
        }
    }

    public class CadVariable
    {
        public string Name;
        public string Type;
        public string Value;

        public CadVariable() { }

        public CadVariable(string name, object value)
        {
            Name = name;
            Type = value == null ? "String" : value is double[] ? "Point" : value.GetType().Name;
            Value = value is double[] ? string.Join(",", ((double[])value).Select(x => x.ToString(System.Globalization.CultureInfo.InvariantCulture))) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public object Typed()
        {
            System.Globalization.CultureInfo c = System.Globalization.CultureInfo.InvariantCulture;
            switch (Type)
            {
                case "Int16": return short.Parse(Value, c);
                case "Int32": return int.Parse(Value, c);
                case "Double": return double.Parse(Value, c);
                case "Boolean": return bool.Parse(Value);
                case "Point": return Value.Split(',').Select(x => double.Parse(x, c)).ToArray();
                default: return Value;
            }
        }
    }

    public partial class CadBlock
    {
        public string Name;
        public List<CadEntity> Entities = new List<CadEntity>();
    }

    public partial class CadEntity
    {
        public string Handle;
        /// <summary>"BlockReference", "Line", "Text", ...</summary>
        public string Kind;
        /// <summary>Block name of a block reference, text of a text.</summary>
        public string Name;
        public double[] Point = { 0, 0, 0 };
        /// <summary>Second point of a line; the far corner of a block definition's frame.</summary>
        public double[] EndPoint;
        public string Layer = "0";
        public List<CadAttribute> Attributes = new List<CadAttribute>();
        public List<CadXData> XData = new List<CadXData>();

        public IEnumerable<double[]> Points()
        {
            yield return Point;
            if (EndPoint != null) yield return EndPoint;
        }
    }

    public partial class CadAttribute
    {
        public string Handle;
        public string Tag;
        public string Text;
        public double[] Point = { 0, 0, 0 };
    }

    public class CadXData
    {
        public short Code;
        public string Value;
    }

    public partial class CadLayout
    {
        public string Name;
        public string BlockName;
        public int TabOrder;
        public CadPlotSettings Plot = new CadPlotSettings();
    }

    /// <summary>Plot settings of a layout, or a named page setup.</summary>
    public partial class CadPlotSettings
    {
        public string Name = "";
        public string ConfigName = "None";
        public string CanonicalMediaName = "";
        public string StyleSheet = "";
        public bool PlotWithPlotStyles = true;
        public string PlotType = "Layout";
        public string PlotRotation = "0";
        public bool UseStandardScale = true;
        public string StandardScale = "ScaleToFit";
        public double Numerator = 1;
        public double Denominator = 1;
        public string PaperUnits = "Millimeters";
        public double[] PlotOrigin = { 0, 0 };
        public bool CenterPlot;
        public bool ModelType;

        public CadPlotSettings Copy()
        {
            return (CadPlotSettings)MemberwiseClone();
        }
    }

    public partial class CadTextStyle
    {
        public string Name;
        public string FileName = "";
        public double TextSize;
    }

    public partial class CadDictionary
    {
        public string Name;
        public string Handle;
        public List<CadXRecord> XRecords = new List<CadXRecord>();

        public CadXRecord XRecord(string name, bool create)
        {
            CadXRecord x = XRecords.FirstOrDefault(r => r.Name == name);
            if (x == null && create)
            {
                x = new CadXRecord { Name = name };
                XRecords.Add(x);
            }
            return x;
        }
    }

    public partial class CadXRecord
    {
        public string Name;
        public List<CadXData> Data = new List<CadXData>();
    }
}
