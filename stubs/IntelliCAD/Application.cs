// Stand-in for IntelliCAD: the automation application of the running host, its documents,
// preferences and plot manager, over the shared drawing model (CadModel.CadHost).
using System.Diagnostics;
using System.IO;
using System.Linq;
using CadModel;

namespace IntelliCAD
{
    /// <summary>The host application; one per process, handed out by the running object table.</summary>
    public class Application
    {
        private static Application process;
        private readonly PlotManager plotManager;

        private Application()
        {
            plotManager = new PlotManager(this);
            CadHost.NewIcadDocument = Document.For;
        }

        /// <summary>The application of this process.</summary>
        internal static Application ForThisProcess
        {
            get
            {
                if (process == null)
                {
                    process = new Application();
                }
                return process;
            }
        }

        public Document ActiveDocument
        {
            get { return Document.For(CadHost.ActiveDocument); }
        }

        public Documents Documents
        {
            get { return new Documents(); }
        }

        public Preferences Preferences
        {
            get { return new Preferences(); }
        }

        public PlotManager PlotManager
        {
            get { return plotManager; }
        }

        public int ProcessID
        {
            get { return Process.GetCurrentProcess().Id; }
        }

        /// <summary>Full path of the host's program file.</summary>
        public string FullName
        {
            get { return Process.GetCurrentProcess().MainModule.FileName; }
        }
    }

    /// <summary>The open documents of the host.</summary>
    public class Documents
    {
        public int Count
        {
            get { return CadHost.Documents.Count; }
        }

        /// <summary>A document by index, or by its file name.</summary>
        public Document Item(object index)
        {
            if (index is string)
            {
                CadDrawing d = CadHost.Documents.FirstOrDefault(x => string.Equals(Path.GetFileName(x.FileName), (string)index, System.StringComparison.OrdinalIgnoreCase));
                if (d == null)
                {
                    throw new System.ArgumentException("Ritningen är inte öppen: " + index);
                }
                return Document.For(d);
            }
            return Document.For(CadHost.Documents[System.Convert.ToInt32(index)]);
        }

        /// <summary>Opens a drawing and makes it the active document.</summary>
        public Document Open(string fileName, bool readOnly)
        {
            return Document.For(CadHost.OpenDocument(fileName));
        }
    }

    /// <summary>The host's options.</summary>
    public class Preferences
    {
        public PreferencesFiles Files
        {
            get { return new PreferencesFiles(); }
        }
    }

    /// <summary>The host's search and output folders, each a list separated by ';'.</summary>
    public class PreferencesFiles
    {
        public string BlockFilePath { get { return Get("BlockFilePath"); } set { Set("BlockFilePath", value); } }
        public string ColorBookPath { get { return Get("ColorBookPath"); } set { Set("ColorBookPath", value); } }
        public string DrawingFilePath { get { return Get("DrawingFilePath"); } set { Set("DrawingFilePath", value); } }
        public string FontFilePath { get { return Get("FontFilePath"); } set { Set("FontFilePath", value); } }
        public string HelpFilePath { get { return Get("HelpFilePath"); } set { Set("HelpFilePath", value); } }
        public string LogFilePath { get { return Get("LogFilePath"); } set { Set("LogFilePath", value); } }
        public string PrintOutputPath { get { return Get("PrintOutputPath"); } set { Set("PrintOutputPath", value); } }
        public string PrintStylePath { get { return Get("PrintStylePath"); } set { Set("PrintStylePath", value); } }

        private static string Get(string name)
        {
            string value;
            return CadHost.FilePaths.TryGetValue(name, out value) ? value : string.Empty;
        }

        private static void Set(string name, string value)
        {
            CadHost.FilePaths[name] = value;
        }
    }
}
