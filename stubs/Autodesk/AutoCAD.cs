// Stand-in for the AutoCAD .NET API (parts with no BricsCAD counterpart here): only what SmartSM calls,
// not the real product.
using System;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    /// <summary>The accoremgd face of the application: the same application as ApplicationServices.Application.</summary>
    public static class Application
    {
        public static DocumentCollection DocumentManager => Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
        public static Version Version => Autodesk.AutoCAD.ApplicationServices.Application.Version;
        public static UserConfigurationManager UserConfigurationManager => Autodesk.AutoCAD.ApplicationServices.Application.UserConfigurationManager;
        public static Autodesk.AutoCAD.Windows.Window MainWindow => Autodesk.AutoCAD.ApplicationServices.Application.MainWindow;
        public static object GetSystemVariable(string name) => Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable(name, value);
        public static event BeginQuitEventHandler BeginQuit
        {
            add => Autodesk.AutoCAD.ApplicationServices.Application.BeginQuit += value;
            remove => Autodesk.AutoCAD.ApplicationServices.Application.BeginQuit -= value;
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Events
{
    internal static class EventsNamespace { }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    internal static class GraphicsInterfaceNamespace { }
}

namespace Autodesk.AutoCAD.Internal.Forms
{
    /// <summary>Help viewer: there is none here, so it only notes the topic asked for.</summary>
    public class HelpProvider
    {
        public string HelpFileName { get; set; }
        public void InvokeHelp(string topic) => StubHost.Session.Out.Write("\n[help " + HelpFileName + " " + topic + "]");
    }
}

namespace Autodesk.Windows
{
    /// <summary>The ribbon's component manager; no ribbon is drawn here.</summary>
    public static class ComponentManager
    {
        public static event EventHandler UIElementActivated;
        internal static void Raise() => UIElementActivated?.Invoke(null, EventArgs.Empty);
    }
}
