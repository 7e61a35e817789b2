// Stand-in for BricsCAD's COM database level (BricscadDb): blocks and their entities, attributes,
// layouts and plot configurations, dictionaries and xrecords, line types, over the shared drawing
// model (CadModel.CadDrawing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CadModel;

namespace BricscadDb
{
    /// <summary>
    /// Wraps the shared drawing model in COM-style classes. Most wrappers keep references into a
    /// CadDrawing, so a change made through one wrapper is seen through every other wrapper of the
    /// same part. Only a few of the COM members and enum values are present.
    /// </summary>
    public enum AcRegenType
    {
        acAllViewports = 1
    }

    public enum AcPlotType
    {
        acExtents = 1
    }

    public enum AcPlotRotation
    {
        ac0degrees = 0,
        ac90degrees = 1
    }

    public enum AcPlotScale
    {
        acScaleToFit = 0,
        ac1_1 = 16,
        ac1_2 = 17,
        ac1_4 = 18,
        ac1_5 = 19,
        ac1_8 = 20,
        ac1_10 = 21,
        ac1_16 = 22,
        ac1_20 = 23,
        ac1_30 = 24,
        ac1_40 = 25,
        ac1_50 = 26,
        ac1_100 = 27,
        ac2_1 = 28,
        ac4_1 = 29,
        ac8_1 = 30,
        ac10_1 = 31,
        ac100_1 = 32
    }

    public enum AcPlotPaperUnits
    {
        acMillimeters = 1
    }

    public interface IAcadBlock
    {
        int Count { get; }
        AcadEntity Item(object Index);
        AcadBlockReference InsertBlock(object InsertionPoint, string Name, double Xscale, double Yscale, double Zscale, double Rotation);
    }

    /// <summary>A block: its entities, in drawing order.</summary>
    public class AcadBlock : IAcadBlock, IEnumerable
    {
        internal readonly CadDrawing Drawing;
        internal readonly CadBlock Block;

        internal AcadBlock(CadDrawing drawing, CadBlock block)
        {
            Drawing = drawing;
            Block = block;
        }

        public int Count
        {
            get { return Block.Entities.Count; }
        }

        public AcadEntity Item(object Index)
        {
            return AcadEntity.Of(Drawing, Block, Block.Entities[Convert.ToInt32(Index)]);
        }

        /// <summary>The layout drawn by this block.</summary>
        public AcadLayout Layout
        {
            get { return new AcadLayout(Drawing, Drawing.Layouts.First(l => string.Equals(l.BlockName, Block.Name, StringComparison.OrdinalIgnoreCase))); }
        }

        /// <summary>
        /// Inserts a block reference. Name is a block of the drawing, or a drawing file, whose model
        /// space then becomes a block named after the file.
        /// </summary>
        public AcadBlockReference InsertBlock(object InsertionPoint, string Name, double Xscale, double Yscale, double Zscale, double Rotation)
        {
            // Xscale, Yscale, Zscale and Rotation are not passed on in this stub, unlike BricsCAD,
            // which applies them to the new reference.
            string blockname = Name;
            if (File.Exists(Name))
            {
                blockname = Path.GetFileNameWithoutExtension(Name);
                if (Drawing.Block(blockname) == null)
                {
                    CadBlock definition = Drawing.AddBlock(blockname);
                    foreach (CadEntity e in CadDrawing.Open(Name).ModelSpace.Entities)
                    {
                        e.Handle = Drawing.NewHandle();
                        definition.Entities.Add(e);
                    }
                }
            }
            else if (Drawing.Block(blockname) == null)
            {
                throw new ArgumentException("Blocket finns inte: " + Name);
            }
            return (AcadBlockReference)AcadEntity.Of(Drawing, Block, Drawing.AddBlockReference(Block, blockname, (double[])InsertionPoint));
        }

        public IEnumerator GetEnumerator()
        {
            return Block.Entities.ToList().Select(e => AcadEntity.Of(Drawing, Block, e)).GetEnumerator();
        }
    }

    public class AcadModelSpace : AcadBlock
    {
        internal AcadModelSpace(CadDrawing drawing, CadBlock block) : base(drawing, block)
        {
        }
    }

    public class AcadPaperSpace : AcadBlock
    {
        internal AcadPaperSpace(CadDrawing drawing, CadBlock block) : base(drawing, block)
        {
        }
    }

    /// <summary>
    /// Empty in this stub, unlike the BricsCAD Blocks collection, which has members such as Count,
    /// Item and Add.
    /// </summary>
    public class AcadBlocks
    {
    }

    /// <summary>
    /// Empty in this stub, unlike the BricsCAD Layers collection, which has members such as Count,
    /// Item and Add.
    /// </summary>
    public class AcadLayers
    {
    }

    public class AcadEntity
    {
        internal readonly CadDrawing Drawing;
        internal readonly CadBlock Owner;
        internal readonly CadEntity Entity;

        internal AcadEntity(CadDrawing drawing, CadBlock owner, CadEntity entity)
        {
            Drawing = drawing;
            Owner = owner;
            Entity = entity;
        }

        internal static AcadEntity Of(CadDrawing drawing, CadBlock owner, CadEntity entity)
        {
            return entity.Kind == "BlockReference" ? new AcadBlockReference(drawing, owner, entity) : new AcadEntity(drawing, owner, entity);
        }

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
        internal AcadBlockReference(CadDrawing drawing, CadBlock owner, CadEntity entity) : base(drawing, owner, entity)
        {
        }

        public string Name
        {
            get { return Entity.Name; }
        }

        public double[] InsertionPoint
        {
            get { return Entity.Point; }
        }

        public bool HasAttributes
        {
            get { return Entity.Attributes.Count > 0; }
        }

        /// <summary>The attribute references, in order.</summary>
        public object GetAttributes()
        {
            return Entity.Attributes.Select(a => new AcadAttributeReference(a)).ToArray();
        }
    }

    public class AcadAttributeReference
    {
        internal readonly CadAttribute Attribute;

        internal AcadAttributeReference(CadAttribute attribute)
        {
            Attribute = attribute;
        }

        public string ObjectName
        {
            get { return "AcDbAttribute"; }
        }

        public string TagString
        {
            get { return Attribute.Tag; }
        }

        public string TextString
        {
            get { return Attribute.Text; }
            set { Attribute.Text = value; }
        }

        public double[] InsertionPoint
        {
            get { return Attribute.Point; }
        }
    }

    public class AcadLayouts : IEnumerable
    {
        private readonly CadDrawing drawing;

        internal AcadLayouts(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        public int Count
        {
            get { return drawing.Layouts.Count; }
        }

        /// <summary>The layout at an index, or of a name.</summary>
        public AcadLayout Item(object Index)
        {
            CadLayout layout = Index is string ? drawing.Layout((string)Index) : drawing.Layouts[Convert.ToInt32(Index)];
            if (layout == null)
            {
                throw new ArgumentException("Layouten finns inte: " + Index);
            }
            return new AcadLayout(drawing, layout);
        }

        public IEnumerator GetEnumerator()
        {
            return drawing.Layouts.ToList().Select(l => new AcadLayout(drawing, l)).GetEnumerator();
        }
    }

    /// <summary>Named plot settings (a page setup) of a drawing.</summary>
    public class AcadPlotConfiguration
    {
        internal readonly CadDrawing Drawing;
        internal readonly CadPlotSettings Settings;

        internal AcadPlotConfiguration(CadDrawing drawing, CadPlotSettings settings)
        {
            Drawing = drawing;
            Settings = settings;
        }

        public virtual string Name
        {
            get { return Settings.Name; }
        }

        public string ConfigName
        {
            get { return Settings.ConfigName; }
            set { Settings.ConfigName = value; }
        }

        public object GetPlotDeviceNames()
        {
            return CadHost.Devices.Keys.ToArray();
        }

        public object GetPlotStyleTableNames()
        {
            return CadHost.PlotStyleTables.ToArray();
        }

        /// <summary>Device information is read from the host when asked for.</summary>
        public void RefreshPlotDeviceInfo()
        {
        }

        /// <summary>The media of the configured device.</summary>
        public object GetCanonicalMediaNames()
        {
            List<string> media;
            return CadHost.Devices.TryGetValue(Settings.ConfigName, out media) ? media.ToArray() : new string[0];
        }

        /// <summary>
        /// Write-only in this stub, as are PlotType, PlotRotation, UseStandardScale, PaperUnits and
        /// PlotOrigin. In BricsCAD these properties can also be read.
        /// </summary>
        public string CanonicalMediaName
        {
            set { Settings.CanonicalMediaName = value; }
        }

        public AcPlotType PlotType
        {
            set { Settings.PlotType = value.ToString().Substring(2); }
        }

        public AcPlotRotation PlotRotation
        {
            set { Settings.PlotRotation = value == AcPlotRotation.ac90degrees ? "90" : "0"; }
        }

        public bool PlotWithPlotStyles
        {
            get { return Settings.PlotWithPlotStyles; }
            set { Settings.PlotWithPlotStyles = value; }
        }

        public bool UseStandardScale
        {
            set { Settings.UseStandardScale = value; }
        }

        /// <summary>Kept in the drawing as "1:100", or "ScaleToFit".</summary>
        public AcPlotScale StandardScale
        {
            get { return (AcPlotScale)Enum.Parse(typeof(AcPlotScale), "ac" + Settings.StandardScale.Replace(':', '_')); }
            set { Settings.StandardScale = value.ToString().Substring(2).Replace('_', ':'); }
        }

        public void SetCustomScale(double Numerator, double Denominator)
        {
            Settings.UseStandardScale = false;
            Settings.Numerator = Numerator;
            Settings.Denominator = Denominator;
        }

        public AcPlotPaperUnits PaperUnits
        {
            set { Settings.PaperUnits = value.ToString().Substring(2); }
        }

        public object PlotOrigin
        {
            set { Settings.PlotOrigin = (double[])value; }
        }

        public bool CenterPlot
        {
            get { return Settings.CenterPlot; }
            set { Settings.CenterPlot = value; }
        }

        public string StyleSheet
        {
            get { return Settings.StyleSheet; }
            set { Settings.StyleSheet = value; }
        }
    }

    /// <summary>A layout of a drawing: its block and its plot settings.</summary>
    public class AcadLayout : AcadPlotConfiguration
    {
        internal readonly CadLayout Layout;

        internal AcadLayout(CadDrawing drawing, CadLayout layout) : base(drawing, layout.Plot)
        {
            Layout = layout;
        }

        public override string Name
        {
            get { return Layout.Name; }
        }

        public AcadBlock Block
        {
            get { return new AcadBlock(Drawing, Drawing.Block(Layout.BlockName)); }
        }
    }

    public interface IAcadPlotConfigurations
    {
        AcadPlotConfiguration Add(string Name);
    }

    public class AcadPlotConfigurations : IAcadPlotConfigurations, IEnumerable
    {
        private readonly CadDrawing drawing;

        internal AcadPlotConfigurations(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        /// <summary>Adds a named page setup, or gives the one of that name.</summary>
        public AcadPlotConfiguration Add(string Name)
        {
            CadPlotSettings settings = drawing.PageSetups.FirstOrDefault(p => p.Name == Name);
            if (settings == null)
            {
                settings = new CadPlotSettings { Name = Name };
                drawing.PageSetups.Add(settings);
            }
            return new AcadPlotConfiguration(drawing, settings);
        }

        public IEnumerator GetEnumerator()
        {
            return drawing.PageSetups.ToList().Select(p => new AcadPlotConfiguration(drawing, p)).GetEnumerator();
        }
    }

    public class AcadDictionaries
    {
        private readonly CadDrawing drawing;

        internal AcadDictionaries(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        /// <summary>The dictionary of this name, or null.</summary>
        public object Item(string Name)
        {
            CadDictionary d = drawing.Dictionary(Name, false);
            return d == null ? null : new AcadDictionary(d);
        }

        public AcadDictionary Add(string Name)
        {
            return new AcadDictionary(drawing.Dictionary(Name, true));
        }
    }

    public class AcadDictionary
    {
        private readonly CadDictionary dictionary;

        internal AcadDictionary(CadDictionary dictionary)
        {
            this.dictionary = dictionary;
        }

        /// <summary>The xrecord of this name, or null.</summary>
        public object Item(string Name)
        {
            CadXRecord x = dictionary.XRecord(Name, false);
            return x == null ? null : new AcadXRecord(x);
        }

        public AcadXRecord AddXRecord(string Name)
        {
            return new AcadXRecord(dictionary.XRecord(Name, true));
        }
    }

    public class AcadXRecord
    {
        private readonly CadXRecord xrecord;

        internal AcadXRecord(CadXRecord xrecord)
        {
            this.xrecord = xrecord;
        }

        public void SetXRecordData(object XRecordDataType, object XRecordData)
        {
            short[] types = (short[])XRecordDataType;
            object[] values = (object[])XRecordData;
            // Each value is stored as invariant-culture text, so GetXRecordData gives back
            // strings: 2.5 comes back as "2.5". BricsCAD returns the values with their own types.
            xrecord.Data = types.Select((t, i) => new CadXData { Code = t, Value = Convert.ToString(values[i], CultureInfo.InvariantCulture) }).ToList();
        }

        public void GetXRecordData(out object XRecordDataType, out object XRecordData)
        {
            XRecordDataType = xrecord.Data.Select(d => d.Code).ToArray();
            XRecordData = xrecord.Data.Select(d => (object)d.Value).ToArray();
        }
    }

    public class AcadLineTypes
    {
        private readonly CadDrawing drawing;

        internal AcadLineTypes(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        public int Count
        {
            get { return drawing.LineTypes.Count; }
        }

        public AcadLineType Item(object Index)
        {
            return new AcadLineType(drawing.LineTypes[Convert.ToInt32(Index)]);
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
