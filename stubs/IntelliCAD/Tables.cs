// Stand-in for IntelliCAD: a drawing's named dictionaries with their xrecords, its text styles and
// its line types, over the shared drawing model (CadModel.CadDictionary, CadXRecord, CadTextStyle).
using System.Linq;
using CadModel;

namespace IntelliCAD
{
    /// <summary>The drawing's named object dictionaries.</summary>
    public class Dictionaries
    {
        private readonly CadDrawing drawing;

        internal Dictionaries(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        /// <summary>The dictionary with the name, or null.</summary>
        public Dictionary Item(string name)
        {
            CadDictionary d = drawing.Dictionary(name, false);
            return d == null ? null : new Dictionary(d);
        }

        public Dictionary Add(string name)
        {
            return new Dictionary(drawing.Dictionary(name, true));
        }
    }

    public class Dictionary
    {
        private readonly CadDictionary data;

        internal Dictionary(CadDictionary data)
        {
            this.data = data;
        }

        /// <summary>The entry with the name, or null.</summary>
        public object Item(string name)
        {
            CadXRecord x = data.XRecord(name, false);
            return x == null ? null : new XRecord(x);
        }

        public XRecord AddXRecord(string name)
        {
            return new XRecord(data.XRecord(name, true));
        }
    }

    public class XRecord
    {
        private readonly CadXRecord data;

        internal XRecord(CadXRecord data)
        {
            this.data = data;
        }

        /// <summary>Replaces the record's data with the values and their type codes.</summary>
        public void SetXRecordData(short[] types, object[] values)
        {
            data.Data.Clear();
            for (int i = 0; i < types.Length; i++)
            {
                // Values are stored as invariant-culture strings, so GetXRecordData gives back
                // strings instead of the numbers or other typed values a host xrecord keeps.
                data.Data.Add(new CadXData { Code = types[i], Value = System.Convert.ToString(values[i], System.Globalization.CultureInfo.InvariantCulture) });
            }
        }

        /// <summary>The type codes (short[]) and the values (object[]) of the record.</summary>
        public void GetXRecordData(out object types, out object values)
        {
            types = data.Data.Select(x => x.Code).ToArray();
            values = data.Data.Select(x => (object)x.Value).ToArray();
        }
    }

    public class TextStyles
    {
        private readonly CadDrawing drawing;

        internal TextStyles(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        public int Count
        {
            get { return drawing.TextStyles.Count; }
        }

        public TextStyle Item(int index)
        {
            return new TextStyle(drawing.TextStyles[index]);
        }

        /// <summary>Adds a text style, or gives the one with that name.</summary>
        public TextStyle Add(string name)
        {
            CadTextStyle s = drawing.TextStyles.FirstOrDefault(x => string.Equals(x.Name, name, System.StringComparison.OrdinalIgnoreCase));
            if (s == null)
            {
                s = new CadTextStyle { Name = name };
                drawing.TextStyles.Add(s);
            }
            return new TextStyle(s);
        }
    }

    public class TextStyle
    {
        private readonly CadTextStyle data;

        internal TextStyle(CadTextStyle data)
        {
            this.data = data;
        }

        public string Name
        {
            get { return data.Name; }
        }

        public string FontFile
        {
            set { data.FileName = value; }
        }

        public double Height
        {
            set { data.TextSize = value; }
        }
    }

    public class Linetypes
    {
        private readonly CadDrawing drawing;

        internal Linetypes(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        public int Count
        {
            get { return drawing.LineTypes.Count; }
        }

        public Linetype Item(int index)
        {
            return new Linetype(drawing.LineTypes[index]);
        }
    }

    public class Linetype
    {
        internal Linetype(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
