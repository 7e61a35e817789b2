// Stand-in for the Teigha runtime of BricsCAD and IntelliCAD (Teigha.Runtime): how the host loads an
// extension and registers its LISP functions. Members used only by IntelliCAD code are in IntelliCADUses.cs.
using System;

namespace Teigha.Runtime
{
    /// <summary>Implemented by the plug-in's start; the host calls Initialize when it loads the assembly.</summary>
    public partial interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>Registers a method as a LISP function under its global name.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public partial class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; private set; }
    }

    /// <summary>Type codes of the values a LISP function takes and returns.</summary>
    public enum LispDataType
    {
        Double = 5001,
        Int16 = 5003,
        Text = 5005,
        Int32 = 5010,
        ListBegin = 5016,
        ListEnd = 5017,
        Nil = 5019,
        T_atom = 5021
    }
}
