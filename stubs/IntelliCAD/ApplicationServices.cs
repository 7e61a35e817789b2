// Stand-in for IntelliCAD's managed application API (IntelliCAD.ApplicationServices): the document
// manager and its active document, over the shared drawing model (CadModel.CadHost).
using CadModel;

namespace IntelliCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager
        {
            get { return new DocumentCollection(); }
        }
    }
}

namespace IntelliCAD.ApplicationServices
{
    public class DocumentCollection
    {
        /// <summary>The active document, or null when none is open.</summary>
        public Document MdiActiveDocument
        {
            get { return CadHost.ActiveDocument == null ? null : new Document(CadHost.ActiveDocument); }
        }
    }

    public class Document
    {
        private readonly CadDrawing drawing;

        internal Document(CadDrawing drawing)
        {
            this.drawing = drawing;
        }

        /// <summary>The drawing's full file name.</summary>
        public string Name
        {
            get { return drawing.FileName; }
        }
    }
}
