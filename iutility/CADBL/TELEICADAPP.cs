/*
 * Teigha extension entry point whose Initialize marks the module as icad, sets up the CAD wrapper,
 * then shows the host application's full name.
 */
using System;
using Teigha.DatabaseServices;
using System.Windows.Forms;


namespace iutility.CADBL
{
    public class TELEICADAPP: Teigha.Runtime.IExtensionApplication
    {
        public void Initialize()
        {
            GblVal.ParentModuleName = "icad";
            // This call sits outside the try, so its exceptions escape Initialize.
            DLLWraper.GetCADApp();
            try
            {
                HostApplicationServices hostApplicationServices = HostApplicationServices.Current;
                Database workingDatabase = HostApplicationServices.WorkingDatabase;
                // A failed cast here lands in the catch, which shows the message and stack trace.
                IntelliCAD.Document document = (IntelliCAD.Document)workingDatabase.AcadDatabase;
                IntelliCAD.Application application = document.Application;

                MessageBox.Show(application.FullName);
            }catch(System.Exception e)
            {
                MessageBox.Show(e.Message+" "+e.StackTrace);
            }
        }
        public void Terminate()
        {
        }

    }

}
