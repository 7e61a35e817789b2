// Stand-in for IntelliCAD's .NET loader: the running object table through which the host hands out
// its automation application to the plug-in.
using System.Collections.Generic;

namespace IntellicadDotNetLoader
{
    public static class RunObjectsTable
    {
        /// <summary>
        /// The running objects whose display name contains the name asked for (ignoring case), by
        /// display name. The host registers its application for this process as "IntelliCAD.Application".
        /// </summary>
        public static Dictionary<string, List<object>> GetActiveObjectsList(string name)
        {
            Dictionary<string, List<object>> running = new Dictionary<string, List<object>>
            {
                { "IntelliCAD.Application", new List<object> { IntelliCAD.Application.ForThisProcess } }
            };
            Dictionary<string, List<object>> found = new Dictionary<string, List<object>>();
            foreach (KeyValuePair<string, List<object>> entry in running)
            {
                if (entry.Key.ToLower().Contains(name.ToLower()))
                {
                    found.Add(entry.Key, entry.Value);
                }
            }
            return found;
        }
    }
}
