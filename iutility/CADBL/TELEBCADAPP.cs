namespace iutility.CADBL
{
    /// <summary>
    /// Runs when BricsCAD loads this extension.
    /// </summary>
    public class TELEBCADAPP : Teigha.Runtime.IExtensionApplication
    {
        public void Initialize()
        {
            GblVal.ParentModuleName = "bcad";
            DLLWraper.GetCADApp();
        }
        public void Terminate()
        {
        }
    }
}
