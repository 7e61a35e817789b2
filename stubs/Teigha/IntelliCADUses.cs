// Stand-in for the Teigha API of IntelliCAD: the members only IntelliCAD code uses (reading a
// drawing's model space, layouts and page setups through a side database), over the shared drawing
// model (CadModel.CadDrawing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CadModel;
using Teigha.Runtime;

namespace Teigha.Runtime
{
    /// <summary>The database services; held open while side databases are used.</summary>
    public partial class Services : IDisposable
    {
        /// <summary>
        /// This is empty in this stub; disposing Teigha's Services shuts down the database runtime
        /// it started.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>The runtime class of an object, e.g. "AcDbBlockReference".</summary>
    public partial class RXClass
    {
        internal RXClass(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace Teigha.DatabaseServices
{
    public enum DwgVersion
    {
        AC1027
    }

    public partial class Database
    {
        /// <summary>A new, empty drawing, to read a file into.</summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            // Both arguments are ignored here and the drawing is always empty, while Teigha builds
            // the default tables and objects when buildDefaultDrawing is true.
            Drawing = new CadDrawing();
        }

        public ObjectId BlockTableId
        {
            get { return new ObjectId(new BlockTable(this)); }
        }

        /// <summary>The layouts by name.</summary>
        public ObjectId LayoutDictionaryId
        {
            // The dictionary is built anew from the layouts at each call and is keyed
            // case-sensitively, so a name that differs only in case is not found, and two layouts
            // with one name make ToDictionary throw; Teigha's dictionary keys ignore case.
            get { return new ObjectId(new DBDictionary(this, Drawing.Layouts.ToDictionary(l => l.Name, l => (DBObject)new Layout(this, l)))); }
        }

        /// <summary>The named page setups by name.</summary>
        public ObjectId PlotSettingsDictionaryId
        {
            get { return new ObjectId(new DBDictionary(this, Drawing.PageSetups.ToDictionary(p => p.Name, p => (DBObject)new PlotSettings(this, p)))); }
        }

        /// <summary>The whole drawing is read already; closeFile closes the file read in.</summary>
        public void CloseInput(bool closeFile)
        {
            if (closeFile && input != null)
            {
                input.Dispose();
                input = null;
            }
        }

        /// <summary>Saving over the file still held open as input fails, as in the host.</summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            if (input != null && string.Equals(Path.GetFullPath(input.Name), Path.GetFullPath(fileName), StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("eFileSharingViolation: " + fileName);
            }
            Drawing.Version = version.ToString();
            Drawing.Save(fileName);
        }

        /// <summary>The IntelliCAD automation document the host has this drawing open as, or null.</summary>
        public object AcadDatabase
        {
            get { return Drawing.IcadDocument ?? (CadHost.NewIcadDocument != null && CadHost.Documents.Contains(Drawing) ? CadHost.NewIcadDocument(Drawing) : null); }
        }
    }

    public partial class TransactionManager
    {
        /// <summary>
        /// The open mode and flags are ignored in this stub, so an object got ForRead can still be
        /// changed; Teigha throws when an object not opened for write is modified.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return id.Target;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            return id.Target;
        }
    }

    /// <summary>The block definitions of a drawing.</summary>
    public partial class BlockTable : DBObject
    {
        internal BlockTable(Database database)
        {
            Database = database;
        }

        public ObjectId this[string name]
        {
            get
            {
                CadBlock b = Database.Drawing.Block(name);
                if (b == null)
                {
                    // A missing block throws ArgumentException here, where Teigha throws its own
                    // runtime exception.
                    throw new ArgumentException("Blocket finns inte: " + name);
                }
                return new ObjectId(new BlockTableRecord(Database, b));
            }
        }
    }

    /// <summary>A block definition (model space, a layout's paper space, or a named block) and its entities.</summary>
    public partial class BlockTableRecord : DBObject
    {
        public static readonly string ModelSpace = "*Model_Space";

        internal readonly CadBlock Block;

        internal BlockTableRecord(Database database, CadBlock block)
        {
            Database = database;
            Block = block;
        }

        public bool IsLayout
        {
            get { return Database.Drawing.Layouts.Any(l => string.Equals(l.BlockName, Block.Name, StringComparison.OrdinalIgnoreCase)); }
        }

        public BlockTableRecordEnumerator GetEnumerator()
        {
            return new BlockTableRecordEnumerator(Block.Entities.Select(e => new ObjectId(Entity.For(Database, e))).ToList());
        }
    }

    public partial class BlockTableRecordEnumerator
    {
        private readonly List<ObjectId> ids;
        private int index = -1;

        internal BlockTableRecordEnumerator(List<ObjectId> ids)
        {
            this.ids = ids;
        }

        public bool MoveNext()
        {
            index++;
            return index < ids.Count;
        }

        public ObjectId Current
        {
            get { return ids[index]; }
        }
    }

    public partial class Entity : DBObject
    {
        internal readonly CadEntity Data;

        internal Entity(Database database, CadEntity data)
        {
            Database = database;
            Data = data;
        }

        internal static Entity For(Database database, CadEntity data)
        {
            return data.Kind == "BlockReference" ? new BlockReference(database, data) : new Entity(database, data);
        }

        public RXClass GetRXClass()
        {
            return new RXClass("AcDb" + Data.Kind);
        }
    }

    public partial class BlockReference : Entity
    {
        internal BlockReference(Database database, CadEntity data)
            : base(database, data)
        {
        }

        public string Name
        {
            get { return Data.Name; }
        }

        public AttributeCollection AttributeCollection
        {
            get { return new AttributeCollection(Database, Data); }
        }
    }

    /// <summary>The attributes of a block reference.</summary>
    public partial class AttributeCollection : IEnumerable<ObjectId>
    {
        private readonly Database database;
        private readonly CadEntity owner;

        internal AttributeCollection(Database database, CadEntity owner)
        {
            this.database = database;
            this.owner = owner;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return owner.Attributes.Select(a => new ObjectId(new AttributeReference(database, a))).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public partial class AttributeReference : DBObject
    {
        private readonly CadAttribute data;

        internal AttributeReference(Database database, CadAttribute data)
        {
            Database = database;
            this.data = data;
        }

        public string Tag
        {
            get { return data.Tag; }
        }

        public string TextString
        {
            get { return data.Text; }
            set { data.Text = value; }
        }
    }

    /// <summary>A dictionary of named objects.</summary>
    public partial class DBDictionary : DBObject, IEnumerable
    {
        private readonly Dictionary<string, DBObject> entries;

        internal DBDictionary(Database database, Dictionary<string, DBObject> entries)
        {
            Database = database;
            this.entries = entries;
        }

        public bool Contains(string name)
        {
            return entries.ContainsKey(name);
        }

        public ObjectId GetAt(string name)
        {
            return new ObjectId(entries[name]);
        }

        public IEnumerator GetEnumerator()
        {
            return entries.Select(e => new DBDictionaryEntry(e.Key, new ObjectId(e.Value))).ToList().GetEnumerator();
        }
    }

    public partial struct DBDictionaryEntry
    {
        internal DBDictionaryEntry(string key, ObjectId value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; private set; }

        public ObjectId Value { get; private set; }

        public static explicit operator DictionaryEntry(DBDictionaryEntry entry)
        {
            return new DictionaryEntry(entry.Key, entry.Value);
        }
    }

    /// <summary>A named page setup.</summary>
    public partial class PlotSettings : DBObject
    {
        internal readonly CadPlotSettings Settings;

        internal PlotSettings(Database database, CadPlotSettings settings)
        {
            Database = database;
            Settings = settings;
        }

        public bool ModelType
        {
            get { return Settings.ModelType; }
        }
    }

    /// <summary>A layout: its plot settings and the block holding its entities.</summary>
    public partial class Layout : PlotSettings
    {
        private readonly CadLayout layout;

        internal Layout(Database database, CadLayout layout)
            : base(database, layout.Plot)
        {
            this.layout = layout;
        }

        public new bool ModelType
        {
            // Here this is true only for a layout named exactly Model, rather than read from the
            // plot settings as in Teigha.
            get { return layout.Name == "Model"; }
        }

        public ObjectId BlockTableRecordId
        {
            get { return new ObjectId(new BlockTableRecord(Database, Database.Drawing.Block(layout.BlockName))); }
        }
    }

    /// <summary>The layouts of the working database.</summary>
    public partial class LayoutManager
    {
        private static readonly LayoutManager current = new LayoutManager();

        public static LayoutManager Current
        {
            get { return current; }
        }

        public string CurrentLayout
        {
            get { return HostApplicationServices.WorkingDatabase.Drawing.ActiveLayout.Name; }
        }

        public ObjectId GetLayoutId(string name)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            return new ObjectId(new Layout(db, db.Drawing.Layout(name)));
        }
    }
}
