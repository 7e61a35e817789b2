// Stand-in: what the AutoCAD stand-in adds to the shared drawing model: an entity's extension
// dictionary and the plot devices of the host configuration that can only plot to a file.
using System.Collections.Generic;

namespace CadModel
{
    public partial class CadEntity
    {
        public CadDictionary ExtensionDictionary;
    }

    public static partial class CadHost
    {
        /// <summary>Installed plot devices that write a file and cannot plot to a port.</summary>
        public static List<string> MustPlotToFileDevices = new List<string> { "DWG To PDF.pc3" };
    }
}
