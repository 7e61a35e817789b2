using Autodesk.AutoCAD.Runtime;

namespace iutility.CADBL
{
    /// <summary>
    /// Runs when AutoCAD loads this extension.
    /// </summary>
    public class TELEACADAPP : IExtensionApplication
    {
        public void Initialize()
        {
            GblVal.ParentModuleName = "acad";
            DLLWraper.GetCADApp();
        }
        public void Terminate()
        {
        }
    }
}
