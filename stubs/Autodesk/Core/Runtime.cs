// Stand-in for the AutoCAD / BricsCAD .NET API (Runtime): only what SmartSM calls, not the real product.
using System;
using System.Collections.Generic;
#if BRICSCAD
namespace Teigha.Runtime
#else
namespace Autodesk.AutoCAD.Runtime
#endif
{
    /// <summary>LISP result type codes (the ADS RT* values).</summary>
    public enum LispDataType
    {
        None = 5000, Double = 5001, Point2d = 5002, Int16 = 5003, Angle = 5004, Text = 5005, ObjectId = 5006,
        SelectionSet = 5007, Orientation = 5008, Point3d = 5009, Int32 = 5010, Void = 5014, ListBegin = 5016,
        ListEnd = 5017, DottedPair = 5018, Nil = 5019, DxfName = 5020, T_atom = 5021
#if BRICSCAD
        , Boolean = 5022 // written with false by the BricsCAD Civil code; prints as nil
#endif
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    [Flags]
    public enum CommandFlags { Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, NoPaperSpace = 8, Session = 0x200000 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public CommandMethodAttribute(string globalName, CommandFlags flags) { GlobalName = globalName; }
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags) { GlobalName = globalName; }
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags) { GlobalName = globalName; }
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags,
            Type contextMenuExtensionType, string helpFileName, string helpTopic) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    public enum ErrorStatus { OK = 0, KeyNotFound = 1, InvalidInput = 2, NotApplicable = 3, NullObjectId = 4, WasErased = 5, NotOpenForWrite = 6, FilerError = 7 }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(ErrorStatus status) : base(status.ToString()) { ErrorStatus = status; }
        public Exception(ErrorStatus status, string message) : base(message) { ErrorStatus = status; }
        public ErrorStatus ErrorStatus { get; }
    }

    public class RXObject : IDisposable
    {
        public virtual void Dispose() { }
        public static RXClass GetClass(Type type) => RXClass.GetClass(type);
    }

    public class RXClass
    {
        public RXClass(Type t) { Name = "AcDb" + t.Name; DxfName = t.Name.ToUpperInvariant(); }
        public string Name { get; }
        public string DxfName { get; }
        public static RXClass GetClass(Type t) => new RXClass(t);
        /// <summary>Two descriptions of one class are equal (an id's ObjectClass against GetClass(typeof(...))).</summary>
        public static bool operator ==(RXClass a, RXClass b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.Name == b.Name && a.DxfName == b.DxfName);
        public static bool operator !=(RXClass a, RXClass b) => !(a == b);
        public override bool Equals(object o) => o is RXClass c && c == this;
        public override int GetHashCode() => Name.GetHashCode();
    }

    public class DynamicLinker
    {
        internal readonly List<string> Modules = new List<string>();
        public System.Collections.Specialized.StringCollection GetLoadedModules()
        {
            var c = new System.Collections.Specialized.StringCollection();
            c.AddRange(Modules.ToArray());
            return c;
        }
    }

    public static class SystemObjects
    {
        public static DynamicLinker DynamicLinker { get; } = new DynamicLinker();
    }
}
