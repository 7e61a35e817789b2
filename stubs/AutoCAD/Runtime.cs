// Stand-in for AutoCAD: Autodesk.AutoCAD.Runtime, the plug-in start interface, the LISP function
// attribute and the runtime class of database objects.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>What the host calls when it loads and unloads the plug-in.</summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>Marks a method the host registers as a LISP function under GlobalName.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; private set; }
    }

    /// <summary>Type codes of LISP values in a result buffer.</summary>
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

    public class RXClass
    {
        public RXClass(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class RXObject
    {
        /// <summary>The runtime class, named "AcDb" and the object's kind.</summary>
        public virtual RXClass GetRXClass()
        {
            return new RXClass("AcDb" + GetType().Name);
        }
    }
}
