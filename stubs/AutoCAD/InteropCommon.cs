// Stand-in for AutoCAD: Autodesk.AutoCAD.Interop.Common, the COM drawing objects (blocks,
// entities, attributes, layouts and their plot settings, dictionaries, line types) over the shared
// drawing model (CadModel).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CadModel;

namespace Autodesk.AutoCAD.Interop.Common
{
    public enum AcRegenType
    {
        acAllViewports
    }

    public enum AcPlotPolicy
    {
        acPolicyNamed,
        acPolicyLegacy
    }

    public enum AcPlotType
    {
        acExtents
    }

    public enum AcPlotScale
    {
        acScaleToFit,
        ac1_1,
        ac1_2,
        ac1_4,
        ac1_5,
        ac1_8,
        ac1_10,
        ac1_16,
        ac1_20,
        ac1_30,
        ac1_40,
        ac1_50,
        ac1_100,
        ac2_1,
        ac4_1,
        ac8_1,
        ac10_1,
        ac100_1
    }

    public enum AcPlotPaperUnits
    {
        acMillimeters
    }

    public enum AcPlotRotation
    {
        ac0degrees
    }

    public class AcadDatabase
    {
        internal CadDrawing Drawing;

        internal AcadDatabase(CadDrawing drawing)
        {
            Drawing = drawing;
        }
    }

    public class AcadBlocks
    {
    }

    public class AcadLayers
    {
    }

    public class AcadEntity
    {
        internal CadDrawing Drawing;
        internal CadBlock Owner;
        internal CadEntity Entity;

        internal static AcadEntity For(CadDrawing drawing, CadBlock owner, CadEntity entity)
        {
            AcadEntity e = entity.Kind == "BlockReference" ? new AcadBlockReference() : new AcadEntity();
            e.Drawing = drawing;
            e.Owner = owner;
            e.Entity = entity;
            return e;
        }

        /// <summary>"AcDb" and the entity's kind, e.g. "AcDbBlockReference".</summary>
        public string EntityName
        {
            get { return "AcDb" + Entity.Kind; }
        }

        public void Delete()
        {
            Owner.Entities.Remove(Entity);
        }
    }

    public class AcadBlockReference : AcadEntity
    {
        public string Name
        {
            get { return Entity.Name; }
        }

        public bool HasAttributes
        {
            get { return Entity.Attributes.Count > 0; }
        }

        public object[] GetAttributes()
        {
            return Entity.Attributes.Select(a => (object)new AcadAttributeReference(a)).ToArray();
        }

        public double[] InsertionPoint
        {
            get { return (double[])Entity.Point.Clone(); }
        }
    }

    public class AcadAttributeReference
    {
        private CadAttribute attribute;

        internal AcadAttributeReference(CadAttribute attribute)
        {
            this.attribute = attribute;
        }

        public string ObjectName
        {
            get { return "AcDbAttribute"; }
        }

        public string TagString
        {
            get { return attribute.Tag; }
        }

        public string TextString
        {
            get { return attribute.Text; }
            set { attribute.Text = value; }
        }

        public double[] InsertionPoint
        {
            get { return (double[])attribute.Point.Clone(); }
        }
    }

    /// <summary>A block of the drawing: model space, a paper layout's block or a block definition.</summary>
    public class AcadBlock : IEnumerable
    {
        internal CadDrawing Drawing;
        internal CadBlock Block;

        internal AcadBlock(CadDrawing drawing, CadBlock block)
        {
            Drawing = drawing;
            Block = block;
        }

        public int Count
        {
            get { return Block.Entities.Count; }
        }

        public AcadEntity Item(object index)
        {
            return AcadEntity.For(Drawing, Block, Block.Entities[Convert.ToInt32(index)]);
        }

        public IEnumerator GetEnumerator()
        {
            return Block.Entities.ToList().Select(e => AcadEntity.For(Drawing, Block, e)).GetEnumerator();
        }

        /// <summary>
        /// Inserts a reference to the named block; a drawing file's model space is first defined as
        /// a block named after the file.
        /// </summary>
        public AcadBlockReference InsertBlock(double[] insertionPoint, string name, double xscale, double yscale, double zscale, double rotation, object password)
        {
            string blockname = name;
            if (File.Exists(name))
            {
                blockname = Path.GetFileNameWithoutExtension(name);
                if (Drawing.Block(blockname) == null)
                {
                    CadDrawing source = CadDrawing.Open(name);
                    foreach (CadBlock b in source.Blocks.Where(b => !b.Name.StartsWith("*") && Drawing.Block(b.Name) == null))
                    {
                        Drawing.Blocks.Add(b);
                    }
                    Drawing.AddBlock(blockname).Entities.AddRange(source.ModelSpace.Entities);
                    foreach (CadEntity e in source.Blocks.SelectMany(b => b.Entities))
                    {
                        e.Handle = Drawing.NewHandle();
                        e.Attributes.ForEach(a => a.Handle = Drawing.NewHandle());
                    }
                }
            }
            else if (Drawing.Block(name) == null)
            {
                throw new ArgumentException("No block or drawing named " + name);
            }
            CadEntity reference = Drawing.AddBlockReference(Block, blockname, (double[])insertionPoint.Clone());
            return (AcadBlockReference)AcadEntity.For(Drawing, Block, reference);
        }
    }

    public class AcadModelSpace : AcadBlock
    {
        internal AcadModelSpace(CadDrawing drawing, CadBlock block)
            : base(drawing, block)
        {
        }

        /// <summary>The layout whose block is model space.</summary>
        public AcadLayout Layout
        {
            get { return new AcadLayout(Drawing, Drawing.Layouts.First(l => string.Equals(l.BlockName, Block.Name, StringComparison.OrdinalIgnoreCase))); }
        }
    }

    public class AcadPaperSpace : AcadBlock
    {
        internal AcadPaperSpace(CadDrawing drawing, CadBlock block)
            : base(drawing, block)
        {
        }
    }

    public class AcadPlotConfigurations
    {
        private CadDrawing drawing;

        internal AcadPlotConfigurations(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        /// <summary>Adds a page setup of that name to the drawing, or takes the one it has.</summary>
        public AcadPlotConfiguration Add(string name, object modelType)
        {
            CadPlotSettings p = drawing.PageSetups.FirstOrDefault(x => x.Name == name);
            if (p == null)
            {
                p = new CadPlotSettings { Name = name, ModelType = modelType is bool && (bool)modelType };
                drawing.PageSetups.Add(p);
            }
            return new AcadPlotConfiguration(p);
        }
    }

    /// <summary>Plot settings: a page setup, or (as AcadLayout) a layout's own.</summary>
    public class AcadPlotConfiguration
    {
        private CadPlotSettings settings;

        internal AcadPlotConfiguration(CadPlotSettings settings)
        {
            this.settings = settings;
        }

        internal virtual CadPlotSettings Settings
        {
            get { return settings; }
        }

        /// <summary>The host's installed plot devices.</summary>
        public object GetPlotDeviceNames()
        {
            return CadHost.Devices.Keys.ToArray();
        }

        /// <summary>The host's plot style tables.</summary>
        public object GetPlotStyleTableNames()
        {
            return CadHost.PlotStyleTables.ToArray();
        }

        /// <summary>The media the plot device offers.</summary>
        public object GetCanonicalMediaNames()
        {
            List<string> media;
            return CadHost.Devices.TryGetValue(Settings.ConfigName, out media) ? media.ToArray() : new string[0];
        }

        /// <summary>Reads the device's media again; a media name it does not offer is dropped.</summary>
        public void RefreshPlotDeviceInfo()
        {
            string[] media = (string[])GetCanonicalMediaNames();
            if (!media.Contains(Settings.CanonicalMediaName))
            {
                Settings.CanonicalMediaName = media.FirstOrDefault() ?? "";
            }
        }

        public string ConfigName
        {
            get { return Settings.ConfigName; }
            set { Settings.ConfigName = value; }
        }

        public string CanonicalMediaName
        {
            get { return Settings.CanonicalMediaName; }
            set { Settings.CanonicalMediaName = value; }
        }

        public string StyleSheet
        {
            get { return Settings.StyleSheet; }
            set { Settings.StyleSheet = value; }
        }

        public bool PlotWithPlotStyles
        {
            get { return Settings.PlotWithPlotStyles; }
            set { Settings.PlotWithPlotStyles = value; }
        }

        /// <summary>
        /// PlotType, PlotRotation, PaperUnits and StandardScale can only be set in this stub,
        /// unlike AutoCAD, where they can also be read.
        /// </summary>
        public AcPlotType PlotType
        {
            set { Settings.PlotType = value.ToString().Substring(2); }
        }

        public AcPlotRotation PlotRotation
        {
            set { Settings.PlotRotation = value.ToString().Substring(2).Replace("degrees", ""); }
        }

        public AcPlotPaperUnits PaperUnits
        {
            set { Settings.PaperUnits = value.ToString().Substring(2); }
        }

        public bool UseStandardScale
        {
            get { return Settings.UseStandardScale; }
            set { Settings.UseStandardScale = value; }
        }

        /// <summary>Kept as "ScaleToFit" or as the ratio, e.g. "1:50" for ac1_50.</summary>
        public AcPlotScale StandardScale
        {
            set { Settings.StandardScale = value.ToString().Substring(2).Replace("_", ":"); }
        }

        public void SetCustomScale(double numerator, double denominator)
        {
            Settings.UseStandardScale = false;
            Settings.Numerator = numerator;
            Settings.Denominator = denominator;
        }

        public double[] PlotOrigin
        {
            get { return (double[])Settings.PlotOrigin.Clone(); }
            set { Settings.PlotOrigin = (double[])value.Clone(); }
        }

        public bool CenterPlot
        {
            get { return Settings.CenterPlot; }
            set { Settings.CenterPlot = value; }
        }
    }

    public class AcadLayout : AcadPlotConfiguration
    {
        private CadDrawing drawing;
        private CadLayout layout;

        internal AcadLayout(CadDrawing drawing, CadLayout layout)
            : base(null)
        {
            this.drawing = drawing;
            this.layout = layout;
        }

        internal override CadPlotSettings Settings
        {
            get { return layout.Plot; }
        }

        public string Name
        {
            get { return layout.Name; }
        }

        public AcadBlock Block
        {
            get { return new AcadBlock(drawing, drawing.Block(layout.BlockName)); }
        }
    }

    /// <summary>The drawing's layouts in tab order, Model first.</summary>
    public class AcadLayouts : IEnumerable
    {
        private CadDrawing drawing;

        internal AcadLayouts(CadDrawing drawing)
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

        /// <summary>The layout at a tab index, or by name.</summary>
        public AcadLayout Item(object index)
        {
            CadLayout l = index is string ? drawing.Layout((string)index) : Ordered()[Convert.ToInt32(index)];
            if (l == null)
            {
                throw new ArgumentException("No layout " + index);
            }
            return new AcadLayout(drawing, l);
        }

        public IEnumerator GetEnumerator()
        {
            return Ordered().Select(l => new AcadLayout(drawing, l)).GetEnumerator();
        }
    }

    public class AcadDictionaries
    {
        private CadDrawing drawing;

        internal AcadDictionaries(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        /// <summary>The named dictionary; a missing name throws.</summary>
        public object Item(object index)
        {
            CadDictionary d = drawing.Dictionary((string)index, false);
            if (d == null)
            {
                throw new ArgumentException("No dictionary " + index);
            }
            return new AcadDictionary(d);
        }

        public AcadDictionary Add(string name)
        {
            return new AcadDictionary(drawing.Dictionary(name, true));
        }
    }

    public class AcadDictionary
    {
        private CadDictionary dictionary;

        internal AcadDictionary(CadDictionary dictionary)
        {
            this.dictionary = dictionary;
        }

        /// <summary>The named xrecord; a missing name throws.</summary>
        public object Item(string name)
        {
            CadXRecord x = dictionary.XRecord(name, false);
            if (x == null)
            {
                throw new ArgumentException("No object " + name);
            }
            return new AcadXRecord(x);
        }

        public AcadXRecord AddXRecord(string name)
        {
            return new AcadXRecord(dictionary.XRecord(name, true));
        }
    }

    public class AcadXRecord
    {
        private CadXRecord record;

        internal AcadXRecord(CadXRecord record)
        {
            this.record = record;
        }

        /// <summary>Replaces the record's data with the pairs of group code and value.</summary>
        public void SetXRecordData(object XRecordDataType, object XRecordData)
        {
            Array codes = (Array)XRecordDataType;
            Array values = (Array)XRecordData;
            record.Data = Enumerable.Range(0, codes.Length).Select(i => new CadXData { Code = Convert.ToInt16(codes.GetValue(i)), Value = Convert.ToString(values.GetValue(i), CultureInfo.InvariantCulture) }).ToList();
        }

        public void GetXRecordData(out object XRecordDataType, out object XRecordData)
        {
            XRecordDataType = record.Data.Select(x => x.Code).ToArray();
            XRecordData = record.Data.Select(x => (object)x.Value).ToArray();
        }
    }

    public class AcadLineTypes
    {
        private CadDrawing drawing;

        internal AcadLineTypes(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        public int Count
        {
            get { return drawing.LineTypes.Count; }
        }

        public AcadLineType Item(object index)
        {
            return new AcadLineType(drawing.LineTypes[Convert.ToInt32(index)]);
        }
    }

    public class AcadLineType
    {
        internal AcadLineType(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
