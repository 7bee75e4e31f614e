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
        /// <summary>The nearest of the first seven colour indexes (red, yellow, green, cyan, blue, magenta, white).</summary>
        public static Color FromRgb(byte red, byte green, byte blue) =>
            new Color((short)(1 + System.Array.IndexOf(Rgb7, System.Linq.Enumerable.First(System.Linq.Enumerable.OrderBy(Rgb7, c => System.Math.Abs(c[0] - red) + System.Math.Abs(c[1] - green) + System.Math.Abs(c[2] - blue))))));
        private static readonly int[][] Rgb7 = { new[] { 255, 0, 0 }, new[] { 255, 255, 0 }, new[] { 0, 255, 0 }, new[] { 0, 255, 255 }, new[] { 0, 0, 255 }, new[] { 255, 0, 255 }, new[] { 255, 255, 255 } };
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
