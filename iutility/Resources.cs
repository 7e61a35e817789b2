/*
 * Returns the IXDERO_TELE string from the embedded iutility.Resources resource set through one
 * shared ResourceManager, or null if that name is absent.
 */
using System.Resources;

namespace iutility
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan = new ResourceManager("iutility.Resources", typeof(Resources).Assembly);

        internal static string IXDERO_TELE
        {
            get { return resourceMan.GetString("IXDERO_TELE"); }
        }
    }
}
