// Stand-in for AutoCAD: Autodesk.AutoCAD.DatabaseServices, the managed drawing database, as thin
// shapes over the shared drawing model (CadModel). Objects are read and changed in place on the
// model; a transaction hands them out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using CadModel;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public enum DwgVersion
    {
        AC1024,
        /// <summary>The format of the running host, AC1032.</summary>
        Current
    }

    public class SecurityParameters
    {
    }

    /// <summary>The tables and dictionaries a database owns.</summary>
    internal enum DbTable
    {
        Blocks,
        TextStyles,
        Layouts,
        PlotSettings,
        NamedObjects
    }

    /// <summary>Points at an object of the drawing model (or one of the drawing's tables).</summary>
    public struct ObjectId
    {
        internal CadDrawing Drawing;
        internal object Target;

        internal ObjectId(CadDrawing drawing, object target)
        {
            Drawing = drawing;
            Target = target;
        }
    }

    public class Database : IDisposable
    {
        internal CadDrawing Drawing;

        /// <summary>
        /// Both arguments are ignored in this stub, which always starts an empty model drawing. In
        /// AutoCAD, true builds the default tables and objects, and false leaves a bare database
        /// meant for ReadDwgFile.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            Drawing = new CadDrawing();
        }

        internal Database(CadDrawing drawing)
        {
            Drawing = drawing;
        }

        /// <summary>The file read in, held open as the host holds it until CloseInput(true) or Dispose.</summary>
        private FileStream input;

        /// <summary>
        /// allowCPConversion and password are ignored in this stub. AutoCAD uses the password to
        /// open an encrypted drawing.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, fileSharing);
            try
            {
                Drawing = CadDrawing.Open(fileName);
            }
            catch
            {
                file.Dispose();
                throw;
            }
            input = file;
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

        /// <summary>The COM object of this database.</summary>
        public object AcadDatabase
        {
            get { return new Autodesk.AutoCAD.Interop.Common.AcadDatabase(Drawing); }
        }

        public TransactionManager TransactionManager
        {
            get { return new TransactionManager(this); }
        }

        public ObjectId BlockTableId
        {
            get { return new ObjectId(Drawing, DbTable.Blocks); }
        }

        public ObjectId TextStyleTableId
        {
            get { return new ObjectId(Drawing, DbTable.TextStyles); }
        }

        public ObjectId LayoutDictionaryId
        {
            get { return new ObjectId(Drawing, DbTable.Layouts); }
        }

        public ObjectId PlotSettingsDictionaryId
        {
            get { return new ObjectId(Drawing, DbTable.PlotSettings); }
        }

        public ObjectId NamedObjectsDictionaryId
        {
            get { return new ObjectId(Drawing, DbTable.NamedObjects); }
        }

        public SecurityParameters SecurityParameters
        {
            get { return new SecurityParameters(); }
        }

        /// <summary>Saving over the file still held open as input fails, as in the host.</summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            if (input != null && string.Equals(Path.GetFullPath(input.Name), Path.GetFullPath(fileName), StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("eFileSharingViolation: " + fileName);
            }
            Drawing.Version = version == DwgVersion.Current ? "AC1032" : version.ToString();
            Drawing.Save(fileName);
        }

        public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, SecurityParameters security)
        {
            if (bBakAndRename && File.Exists(fileName))
            {
                File.Copy(fileName, Path.ChangeExtension(fileName, ".bak"), true);
            }
            SaveAs(fileName, version);
        }

        public void Dispose()
        {
            CloseInput(true);
        }
    }

    public static class HostApplicationServices
    {
        /// <summary>The database of the active document.</summary>
        public static Database WorkingDatabase
        {
            get { return CadHost.ActiveDocument == null ? null : new Database(CadHost.ActiveDocument); }
        }
    }

    public class TransactionManager
    {
        private Database database;

        internal TransactionManager(Database database)
        {
            this.database = database;
        }

        public Transaction StartTransaction()
        {
            return new Transaction(database);
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return DBObject.Open(id, mode);
        }

        /// <summary>
        /// openErased and forceOpenOnLockedLayer are ignored in this stub. AutoCAD refuses an
        /// erased object unless openErased is true, and refuses a write open on a locked layer
        /// unless forced.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            return DBObject.Open(id, mode);
        }
    }

    /// <summary>Hands out the objects of a database; changes go straight to the drawing model.</summary>
    public class Transaction : IDisposable
    {
        private Database database;
        private bool committed;

        internal Transaction(Database database)
        {
            this.database = database;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return DBObject.Open(id, mode);
        }

        /// <summary>An object joins the drawing when it is added to its owner (SetAt, Add); this ties it to this database.</summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add && obj.Drawing == null)
            {
                obj.Drawing = database.Drawing;
            }
        }

        public void Commit()
        {
            committed = true;
        }

        /// <summary>
        /// Disposing an uncommitted transaction does nothing in this stub, so every change made
        /// through it stays in the model. In AutoCAD, disposing without Commit aborts the
        /// transaction and undoes its changes.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DBObject : RXObject, IDisposable
    {
        internal CadDrawing Drawing;
        internal object Target;

        public ObjectId ObjectId
        {
            get { return new ObjectId(Drawing, Target); }
        }

        /// <summary>True when the object was opened for write (or upgraded to it).</summary>
        public bool IsWriteEnabled { get; private set; }

        internal static DBObject Open(ObjectId id, OpenMode mode)
        {
            DBObject o;
            if (id.Target is CadEntity)
                o = ((CadEntity)id.Target).Kind == "BlockReference" ? new BlockReference() : new Entity();
            else if (id.Target is CadAttribute)
                o = new AttributeReference();
            else if (id.Target is CadBlock)
                o = new BlockTableRecord();
            else if (id.Target is CadLayout)
                o = new Layout();
            else if (id.Target is CadPlotSettings)
                o = new PlotSettings();
            else if (id.Target is CadDictionary)
                o = new DBDictionary();
            else if (id.Target is CadXRecord)
                o = new Xrecord();
            else if (id.Target is CadTextStyle)
                o = new TextStyleTableRecord();
            else if (id.Target is DbTable && (DbTable)id.Target == DbTable.Blocks)
                o = new BlockTable();
            else if (id.Target is DbTable && (DbTable)id.Target == DbTable.TextStyles)
                o = new SymbolTable();
            else if (id.Target is DbTable)
                o = new DBDictionary();
            else
                throw new ArgumentException("Object not found in the drawing");
            o.Drawing = id.Drawing;
            o.Target = id.Target;
            o.IsWriteEnabled = mode == OpenMode.ForWrite;
            return o;
        }

        /// <summary>As the host: an object already open for write refuses (eWasOpenForWrite).</summary>
        public void UpgradeOpen()
        {
            if (IsWriteEnabled)
            {
                throw new InvalidOperationException("eWasOpenForWrite");
            }
            IsWriteEnabled = true;
        }

        /// <summary>
        /// In this stub only entities can get one, because Target is cast to CadEntity. In AutoCAD,
        /// any DBObject can own an extension dictionary.
        /// </summary>
        public void CreateExtensionDictionary()
        {
            CadEntity e = (CadEntity)Target;
            if (e.ExtensionDictionary == null)
            {
                e.ExtensionDictionary = new CadDictionary { Name = "", Handle = Drawing.NewHandle() };
            }
        }

        public ObjectId ExtensionDictionary
        {
            get { return new ObjectId(Drawing, ((CadEntity)Target).ExtensionDictionary); }
        }

        public void Dispose()
        {
        }
    }

    public class Entity : DBObject
    {
        public override RXClass GetRXClass()
        {
            return new RXClass("AcDb" + ((CadEntity)Target).Kind);
        }
    }

    public class BlockReference : Entity
    {
        public string Name
        {
            get { return ((CadEntity)Target).Name; }
        }

        public AttributeCollection AttributeCollection
        {
            get { return new AttributeCollection(Drawing, (CadEntity)Target); }
        }
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        private CadDrawing drawing;
        private CadEntity owner;

        internal AttributeCollection(CadDrawing drawing, CadEntity owner)
        {
            this.drawing = drawing;
            this.owner = owner;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return owner.Attributes.Select(a => new ObjectId(drawing, a)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class AttributeReference : Entity
    {
        public override RXClass GetRXClass()
        {
            return new RXClass("AcDbAttribute");
        }

        public string Tag
        {
            get { return ((CadAttribute)Target).Tag; }
        }

        /// <summary>As the host: an attribute opened for read refuses a new text (eNotOpenForWrite).</summary>
        public string TextString
        {
            get { return ((CadAttribute)Target).Text; }
            set
            {
                if (!IsWriteEnabled)
                {
                    throw new InvalidOperationException("eNotOpenForWrite");
                }
                ((CadAttribute)Target).Text = value;
            }
        }
    }

    public class SymbolTableRecord : DBObject
    {
    }

    /// <summary>A symbol table of the drawing: its text styles, or (as BlockTable) its blocks.</summary>
    public class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        public IEnumerator<ObjectId> GetEnumerator()
        {
            IEnumerable<object> records = (DbTable)Target == DbTable.Blocks ? Drawing.Blocks.Cast<object>() : Drawing.TextStyles.Cast<object>();
            return records.Select(r => new ObjectId(Drawing, r)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public ObjectId Add(SymbolTableRecord record)
        {
            if (record is TextStyleTableRecord)
                Drawing.TextStyles.Add((CadTextStyle)record.Target);
            else
                Drawing.Blocks.Add((CadBlock)record.Target);
            record.Drawing = Drawing;
            return record.ObjectId;
        }
    }

    public class BlockTable : SymbolTable
    {
        public ObjectId this[string key]
        {
            get
            {
                CadBlock b = Drawing.Block(key);
                if (b == null)
                {
                    // This stub throws KeyNotFoundException for a missing name. AutoCAD throws its
                    // own runtime exception with eKeyNotFound, so handlers written for one will
                    // not catch the other.
                    throw new KeyNotFoundException(key);
                }
                return new ObjectId(Drawing, b);
            }
        }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public static string ModelSpace = "*Model_Space";

        /// <summary>True for the block of model space or of a paper layout.</summary>
        public bool IsLayout
        {
            get { return Drawing.Layouts.Any(l => string.Equals(l.BlockName, ((CadBlock)Target).Name, StringComparison.OrdinalIgnoreCase)); }
        }

        public BlockTableRecordEnumerator GetEnumerator()
        {
            return new BlockTableRecordEnumerator(((CadBlock)Target).Entities.Select(e => new ObjectId(Drawing, e)).ToList());
        }

        IEnumerator<ObjectId> IEnumerable<ObjectId>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class BlockTableRecordEnumerator : IEnumerator<ObjectId>
    {
        private List<ObjectId> ids;
        private int index = -1;

        internal BlockTableRecordEnumerator(List<ObjectId> ids)
        {
            this.ids = ids;
        }

        public ObjectId Current
        {
            get { return ids[index]; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            return ++index < ids.Count;
        }

        public void Reset()
        {
            index = -1;
        }

        public void Dispose()
        {
        }
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public TextStyleTableRecord()
        {
            Target = new CadTextStyle();
        }

        public string Name
        {
            get { return ((CadTextStyle)Target).Name; }
            set { ((CadTextStyle)Target).Name = value; }
        }

        public double TextSize
        {
            get { return ((CadTextStyle)Target).TextSize; }
            set { ((CadTextStyle)Target).TextSize = value; }
        }

        public string FileName
        {
            get { return ((CadTextStyle)Target).FileName; }
            set { ((CadTextStyle)Target).FileName = value; }
        }
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value)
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

    /// <summary>
    /// A dictionary of the drawing: the named objects dictionary (the drawing's dictionaries), one
    /// of those (its xrecords), the layouts, or the page setups.
    /// </summary>
    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        public DBDictionary()
        {
            Target = new CadDictionary();
        }

        private IEnumerable<KeyValuePair<string, object>> Entries()
        {
            if (Target is CadDictionary)
                return ((CadDictionary)Target).XRecords.Select(x => new KeyValuePair<string, object>(x.Name, x));
            switch ((DbTable)Target)
            {
                case DbTable.NamedObjects:
                    return Drawing.Dictionaries.Select(x => new KeyValuePair<string, object>(x.Name, x));
                case DbTable.Layouts:
                    return Drawing.Layouts.OrderBy(x => x.TabOrder).Select(x => new KeyValuePair<string, object>(x.Name, x));
                default:
                    return Drawing.PageSetups.Select(x => new KeyValuePair<string, object>(x.Name, x));
            }
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator()
        {
            return Entries().Select(e => new DBDictionaryEntry(e.Key, new ObjectId(Drawing, e.Value))).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(string key)
        {
            return Entries().Any(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        public ObjectId GetAt(string key)
        {
            foreach (KeyValuePair<string, object> e in Entries())
            {
                if (string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    return new ObjectId(Drawing, e.Value);
                }
            }
            throw new KeyNotFoundException(key);
        }

        public ObjectId this[string key]
        {
            get { return GetAt(key); }
        }

        /// <summary>Adds the object under key, replacing an entry of that name.</summary>
        public ObjectId SetAt(string key, DBObject value)
        {
            if (Target is CadDictionary)
            {
                CadDictionary d = (CadDictionary)Target;
                CadXRecord x = (CadXRecord)value.Target;
                x.Name = key;
                d.XRecords.RemoveAll(r => string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));
                d.XRecords.Add(x);
            }
            else if ((DbTable)Target == DbTable.NamedObjects)
            {
                CadDictionary d = (CadDictionary)value.Target;
                d.Name = key;
                if (d.Handle == null)
                    d.Handle = Drawing.NewHandle();
                Drawing.Dictionaries.RemoveAll(r => string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));
                Drawing.Dictionaries.Add(d);
            }
            else if ((DbTable)Target == DbTable.PlotSettings)
            {
                CadPlotSettings p = (CadPlotSettings)value.Target;
                p.Name = key;
                Drawing.PageSetups.RemoveAll(r => string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));
                Drawing.PageSetups.Add(p);
            }
            else
            {
                throw new ArgumentException("The layout dictionary takes layouts only through the layout manager");
            }
            value.Drawing = Drawing;
            return value.ObjectId;
        }
    }

    public class Xrecord : DBObject
    {
        public Xrecord()
        {
            Target = new CadXRecord();
        }

        public ResultBuffer Data
        {
            get { return new ResultBuffer(((CadXRecord)Target).Data.Select(x => new TypedValue(x.Code, x.Value)).ToArray()); }
            // This stub stores every value as an invariant-culture string, so the getter returns
            // strings: a TypedValue(40, 2.5) comes back as (40, "2.5"). AutoCAD keeps the value
            // typed according to its group code.
            set
            {
                ((CadXRecord)Target).Data = value.AsArray().Select(v => new CadXData { Code = v.TypeCode, Value = Convert.ToString(v.Value, CultureInfo.InvariantCulture) }).ToList();
            }
        }
    }

    /// <summary>Plot settings: a named page setup of the drawing, or (as Layout) a layout's own.</summary>
    public class PlotSettings : DBObject
    {
        internal PlotSettings()
        {
        }

        public PlotSettings(bool modelType)
        {
            Target = new CadPlotSettings { ModelType = modelType };
        }

        internal virtual CadPlotSettings Settings
        {
            get { return (CadPlotSettings)Target; }
            set
            {
                int i = Drawing == null ? -1 : Drawing.PageSetups.IndexOf((CadPlotSettings)Target);
                if (i >= 0)
                    Drawing.PageSetups[i] = value;
                Target = value;
            }
        }

        public string PlotSettingsName
        {
            get { return Settings.Name; }
            set { Settings.Name = value; }
        }

        public virtual bool ModelType
        {
            get { return Settings.ModelType; }
        }

        public void AddToPlotSettingsDictionary(Database db)
        {
            db.Drawing.PageSetups.RemoveAll(r => string.Equals(r.Name, Settings.Name, StringComparison.OrdinalIgnoreCase));
            db.Drawing.PageSetups.Add(Settings);
            Drawing = db.Drawing;
        }

        public void CopyFrom(PlotSettings source)
        {
            Settings = source.Settings.Copy();
        }
    }

    public class Layout : PlotSettings
    {
        internal override CadPlotSettings Settings
        {
            get { return ((CadLayout)Target).Plot; }
            set { ((CadLayout)Target).Plot = value; }
        }

        public override bool ModelType
        {
            get { return ((CadLayout)Target).Name == "Model"; }
        }

        public ObjectId BlockTableRecordId
        {
            get { return new ObjectId(Drawing, Drawing.Block(((CadLayout)Target).BlockName)); }
        }
    }

    public class LayoutManager
    {
        public static LayoutManager Current
        {
            get { return new LayoutManager(); }
        }

        /// <summary>The active layout of the active document.</summary>
        public string CurrentLayout
        {
            get { return CadHost.ActiveDocument.ActiveLayout.Name; }
        }

        public ObjectId GetLayoutId(string name)
        {
            CadLayout l = CadHost.ActiveDocument.Layout(name);
            if (l == null)
            {
                throw new KeyNotFoundException(name);
            }
            return new ObjectId(CadHost.ActiveDocument, l);
        }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode)
            : this(typeCode, null)
        {
        }

        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; private set; }
        public object Value { get; private set; }
    }

    public class ResultBuffer : IEnumerable<TypedValue>, IDisposable
    {
        private List<TypedValue> values = new List<TypedValue>();

        public ResultBuffer()
        {
        }

        public ResultBuffer(params TypedValue[] values)
        {
            this.values.AddRange(values);
        }

        public void Add(TypedValue value)
        {
            values.Add(value);
        }

        public TypedValue[] AsArray()
        {
            return values.ToArray();
        }

        public IEnumerator<TypedValue> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
