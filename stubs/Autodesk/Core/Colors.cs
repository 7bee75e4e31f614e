// Stand-in for the AutoCAD / BricsCAD .NET API (Colors, Windows): only what SmartSM calls, not the real product.
#if BRICSCAD
namespace Teigha.Colors
#else
namespace Autodesk.AutoCAD.Colors
#endif
{
    public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195, None = 200 }

    public class Color
    {
        private Color(short index) { ColorIndex = index; }
        public short ColorIndex { get; }
        public static Color FromColorIndex(ColorMethod method, short index) => new Color(index);
        public override string ToString() => ColorIndex.ToString();
    }

    public struct EntityColor
    {
        public EntityColor(ColorMethod method, short index) { ColorMethod = method; ColorIndex = index; }
        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
    }
}

#if BRICSCAD
namespace Bricscad.Windows
#else
namespace Autodesk.AutoCAD.Windows
#endif
{
    /// <summary>The host's main window; it has no real window handle here.</summary>
    public class Window
    {
        public System.IntPtr Handle => System.IntPtr.Zero;
    }
}
