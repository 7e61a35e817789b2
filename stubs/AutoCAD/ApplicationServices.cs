// Stand-in for AutoCAD: Autodesk.AutoCAD.ApplicationServices, the host application and its
// documents, over the open documents of the shared host model (CadHost).
using Autodesk.AutoCAD.DatabaseServices;
using CadModel;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        /// <summary>The host's COM application object.</summary>
        public static object AcadApplication
        {
            get { return new Autodesk.AutoCAD.Interop.AcadApplication(); }
        }

        public static DocumentCollection DocumentManager
        {
            get { return new DocumentCollection(); }
        }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument
        {
            get { return CadHost.ActiveDocument == null ? null : new Document(CadHost.ActiveDocument); }
        }
    }

    public class Document
    {
        private CadDrawing drawing;

        internal Document(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        public Database Database
        {
            get { return new Database(drawing); }
        }

        /// <summary>The full path of the drawing file.</summary>
        public string Name
        {
            get { return drawing.FileName; }
        }
    }
}
