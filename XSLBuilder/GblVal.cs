using System;

namespace XSLBuilder
{
    /// <summary>
    /// The mapping dialog's globals.
    /// </summary>
    public class GblVal
    {
        /// <summary>Copies a value into the attribute (tag) of the block found by handle in the host's drawing.</summary>
        public static Action<string, string, string> CopyAttributePointer = iutility.DLLWraper.CopyAttribute;
    }
}
