// Stand-in: additions to the shared drawing model for the IntelliCAD stand-in: the automation
// document a drawing is open as, and the host's search and output folders.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CadModel
{
    public partial class CadDrawing
    {
        /// <summary>The IntelliCAD automation document of this drawing while the host has it open.</summary>
        [XmlIgnore] public object IcadDocument;
    }

    public static partial class CadHost
    {
        /// <summary>IntelliCAD's folder lists (BlockFilePath, PrintStylePath, ...), each separated by ';'.</summary>
        public static Dictionary<string, string> FilePaths = new Dictionary<string, string>();
        /// <summary>Makes the automation document of an open drawing; set once the IntelliCAD host runs.</summary>
        public static System.Func<CadDrawing, object> NewIcadDocument;
    }
}
