// Stand-in for the BricsCAD .NET API: namespaces that the BricsCAD plug-ins import but take no type from
// (a using directive needs the namespace to exist); not the real product.
namespace Bricscad.Runtime { internal static class ImportedOnly { } }
namespace Bricscad.PlottingServices { internal static class ImportedOnly { } }
namespace Teigha.GraphicsSystem { internal static class ImportedOnly { } }
namespace Teigha.GraphicsInterface { internal static class ImportedOnly { } }
