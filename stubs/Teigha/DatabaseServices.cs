// Stand-in for the Teigha database API of BricsCAD and IntelliCAD (Teigha.DatabaseServices): a Database is
// a CadModel drawing, objects are reached through transactions by ObjectId, and LISP values travel in
// ResultBuffers. Members used only by IntelliCAD code are in IntelliCADUses.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CadModel;

namespace Teigha.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1
    }

    /// <summary>One LISP value: its type code (LispDataType) and the value.</summary>
    public partial struct TypedValue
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

    /// <summary>The arguments given to a LISP function, or the list it returns.</summary>
    public partial class ResultBuffer : IEnumerable<TypedValue>
    {
        private readonly List<TypedValue> values = new List<TypedValue>();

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
    }

    /// <summary>Points at an object of a drawing; a transaction's GetObject gives the object.</summary>
    public partial struct ObjectId
    {
        internal readonly DBObject Target;

        internal ObjectId(DBObject target)
        {
            Target = target;
        }
    }

    public partial class DBObject : IDisposable
    {
        /// <summary>The database the object belongs to; null for an object not yet added.</summary>
        public Database Database { get; internal set; }

        public ObjectId ObjectId
        {
            get { return new ObjectId(this); }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A drawing's database, over a CadModel drawing.</summary>
    public partial class Database : IDisposable
    {
        /// <summary>The drawing this database reads and writes.</summary>
        public CadDrawing Drawing { get; private set; }

        /// <summary>A new, empty drawing.</summary>
        public Database()
        {
            Drawing = new CadDrawing();
        }

        /// <summary>The database of a drawing the host already holds (an open document).</summary>
        public Database(CadDrawing drawing)
        {
            Drawing = drawing;
        }

        /// <summary>The file read in, held open as the host holds it until CloseInput(true) or Dispose.</summary>
        private FileStream input;

        /// <summary>Reads a drawing file into this database; a file that is no drawing throws.</summary>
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

        public TransactionManager TransactionManager
        {
            get { return new TransactionManager(this); }
        }

        public ObjectId TextStyleTableId
        {
            get { return new ObjectId(new TextStyleTable(this)); }
        }

        public void Dispose()
        {
            CloseInput(true);
            Drawing = null;
        }
    }

    public partial class TransactionManager
    {
        internal readonly Database Database;

        internal TransactionManager(Database database)
        {
            Database = database;
        }

        public Transaction StartTransaction()
        {
            return new Transaction(Database);
        }
    }

    /// <summary>
    /// Objects opened through a transaction are the drawing model's own, so a change is made in the
    /// drawing at once; Commit keeps it, as there is nothing held back.
    /// </summary>
    public partial class Transaction : IDisposable
    {
        internal readonly Database Database;

        internal Transaction(Database database)
        {
            Database = database;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return id.Target;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            obj.Database = add ? Database : null;
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The text styles of a drawing.</summary>
    public partial class TextStyleTable : DBObject, IEnumerable
    {
        internal TextStyleTable(Database database)
        {
            Database = database;
        }

        public ObjectId Add(TextStyleTableRecord record)
        {
            Database.Drawing.TextStyles.Add(record.Style);
            return record.ObjectId;
        }

        public IEnumerator GetEnumerator()
        {
            return Database.Drawing.TextStyles.Select(s => new ObjectId(new TextStyleTableRecord(s) { Database = Database })).ToList().GetEnumerator();
        }
    }

    /// <summary>A text style of a drawing.</summary>
    public partial class TextStyleTableRecord : DBObject
    {
        internal readonly CadTextStyle Style;

        public TextStyleTableRecord()
        {
            Style = new CadTextStyle();
        }

        internal TextStyleTableRecord(CadTextStyle style)
        {
            Style = style;
        }

        public string Name
        {
            get { return Style.Name; }
            set { Style.Name = value; }
        }

        public string FileName
        {
            get { return Style.FileName; }
            set { Style.FileName = value; }
        }

        public double TextSize
        {
            get { return Style.TextSize; }
            set { Style.TextSize = value; }
        }
    }

    /// <summary>The host's services to the database layer: its working database is the active document's.</summary>
    public partial class HostApplicationServices
    {
        private static HostApplicationServices current = new HostApplicationServices();

        public static HostApplicationServices Current
        {
            get { return current; }
            set { current = value; }
        }

        public static Database WorkingDatabase
        {
            get { return CadHost.ActiveDocument == null ? null : new Database(CadHost.ActiveDocument); }
        }
    }
}
