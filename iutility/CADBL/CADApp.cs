/*
 * Factory that maps a CADApplicationType value to a new application wrapper, and returns a fresh
 * instance on every call.
 */
using System;
using System.Windows.Forms;

namespace iutility.CADBL
{
    public class CADApp : CADApplication
    {
        public override ICADApplication Get(CADApplicationType apptype){
            switch (apptype)
            {
                case (CADApplicationType.acad):
                    return new AutoCADApplication();
                case (CADApplicationType.icad):
                    return new IntelliCADApplication();
                case (CADApplicationType.bcad):
                    return new BCADApplication();
                default:
                    // Any enum value without a case, including a value cast from an unlisted
                    // integer, raises ApplicationException naming it.
                    throw new ApplicationException(string.Format("Application '{0}' cannot be created",apptype.ToString()));
            }
        }
    }
}
