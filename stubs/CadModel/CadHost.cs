// Stand-in: the host configuration and plot output shared by the CAD stand-ins (installed plot
// devices, their media, plot style tables, support path) and the open documents of the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CadModel
{
    public static partial class CadHost
    {
        /// <summary>Installed plot devices and the media each offers.</summary>
        public static Dictionary<string, List<string>> Devices = new Dictionary<string, List<string>>
        {
            { "None", new List<string>() },
            { "DWG To PDF.pc3", new List<string> { "ISO_A4_(210.00_x_297.00_MM)", "ISO_A3_(297.00_x_420.00_MM)", "ISO_A2_(420.00_x_594.00_MM)", "ISO_A1_(594.00_x_841.00_MM)", "ISO_A0_(841.00_x_1189.00_MM)" } },
        };
        public static List<string> PlotStyleTables = new List<string> { "acad.ctb", "monochrome.ctb", "acad.stb" };
        public static string SupportPath = "";
        public static Dictionary<string, string> Environment = new Dictionary<string, string>();
        public static List<string> CommandLine = new List<string>();
        public static List<CadDrawing> Documents = new List<CadDrawing>();
        public static CadDrawing ActiveDocument;

        /// <summary>Opens a drawing as a document of the host, or returns it when already open.</summary>
        public static CadDrawing OpenDocument(string path)
        {
            string full = Path.GetFullPath(path);
            CadDrawing d = Documents.FirstOrDefault(x => string.Equals(x.FileName, full, StringComparison.OrdinalIgnoreCase));
            if (d == null)
            {
                d = CadDrawing.Open(full);
                Documents.Add(d);
            }
            ActiveDocument = d;
            return d;
        }

        public static void CloseDocument(CadDrawing d)
        {
            Documents.Remove(d);
            if (ActiveDocument == d) ActiveDocument = Documents.LastOrDefault();
        }

        /// <summary>
        /// Writes the plot as plain text naming drawing, layout, device, media, scale, rotation and
        /// origin.
        /// </summary>
        public static void PlotToFile(string outputFile, CadDrawing d, string layoutName, CadPlotSettings p)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            File.WriteAllLines(outputFile, new[]
            {
                "Drawing: " + d.FileName,
                "Layout: " + layoutName,
                "Device: " + p.ConfigName,
                "Media: " + p.CanonicalMediaName,
                "PlotType: " + p.PlotType,
                "Scale: " + (p.UseStandardScale ? p.StandardScale : p.Numerator.ToString(c) + ":" + p.Denominator.ToString(c)),
                "Rotation: " + p.PlotRotation,
                "Origin: " + string.Join(",", p.PlotOrigin.Select(x => x.ToString(c))),
                "Centered: " + p.CenterPlot,
                "StyleSheet: " + p.StyleSheet,
            });
        }
    }
}
