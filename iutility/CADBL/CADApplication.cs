/*
 * Base for factories that turn a CADApplicationType into an ICADApplication.
 */
using System.Windows.Forms;

namespace iutility.CADBL
{
    public abstract class CADApplication
    {
        public abstract ICADApplication Get(CADApplicationType apptype);
    }
}
