// Stand-in for the Civil 3D .NET API (styles): only what SmartSM calls, not the real product.
// Styles are named objects of the drawing; StylesRoot is partial: each area adds its style collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.ApplicationServices
{
    public partial class CivilDocument
    {
        public Autodesk.Civil.DatabaseServices.Styles.StylesRoot Styles => new Autodesk.Civil.DatabaseServices.Styles.StylesRoot(this);
    }
}

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public partial class StylesRoot
    {
        internal StylesRoot(CivilDocument doc) { Doc = doc; }
        internal readonly CivilDocument Doc;
        public SurfaceStyleCollection SurfaceStyles => new SurfaceStyleCollection(Doc);
        public ParcelStyleCollection ParcelStyles => new ParcelStyleCollection(Doc);
    }

    public partial class StyleBase : DBObject
    {
        public string Name { get; set; } = "";
    }

    /// <summary>The styles of type T in the drawing, in handle order.</summary>
    public partial class StyleCollectionBase<T> : IEnumerable where T : StyleBase, new()
    {
        internal StyleCollectionBase(CivilDocument doc) { Doc = doc; }
        internal readonly CivilDocument Doc;
        public int Count => Doc.All<T>().Count();
        public bool Contains(string name) => Doc.All<T>().Any(s => s.Name == name);
        public ObjectId Add(string name)
        {
            if (Contains(name)) throw new ArgumentException("The style name " + name + " already exists.");
            return Doc.Db.AddObject(new T { Name = name }, ObjectId.Null).ObjectId;
        }
        public IEnumerator GetEnumerator() => Doc.IdsOf<T>().GetEnumerator();
    }

    public enum SurfaceDisplayStyleType { Border, MajorContour, MinorContour, UserContours, Grid, Points, Triangles, Watersheds }

    public partial class DisplayStyle
    {
        public SurfaceDisplayStyleType Component { get; set; }
        public bool Visible { get; set; } = true;
        public short ColorIndex { get; set; } = 256;
        /// <summary>
        /// The setter keeps only the colour's index, so a true colour set here reads back as an
        /// index colour in this stub, whereas Civil 3D keeps the colour as given.
        /// </summary>
        public Autodesk.AutoCAD.Colors.Color Color { get => Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, ColorIndex); set => ColorIndex = value.ColorIndex; }
    }

    public partial class SurfaceContourStyle
    {
        internal SurfaceContourStyle(SurfaceStyle style) { Style = style; }
        internal readonly SurfaceStyle Style;
        public double BaseElevationInterval { get => Style.BaseElevationInterval; set => Style.BaseElevationInterval = value; }
        public double MajorContourInterval { get => Style.MajorContourInterval; set => Style.MajorContourInterval = value; }
    }

    public partial class SurfaceStyle : StyleBase
    {
        public double BaseElevationInterval { get; set; }
        public double MajorContourInterval { get; set; } = 5.0;
        public List<DisplayStyle> PlanDisplayStyles { get; set; } = new List<DisplayStyle>();
        public SurfaceContourStyle ContourStyle => new SurfaceContourStyle(this);
        public DisplayStyle GetDisplayStylePlan(SurfaceDisplayStyleType component)
        {
            DisplayStyle d = PlanDisplayStyles.FirstOrDefault(s => s.Component == component);
            // A component missing from the list is added on first request with default visibility
            // and colour; a Civil 3D surface style already holds every plan display component.
            if (d == null) PlanDisplayStyles.Add(d = new DisplayStyle { Component = component });
            return d;
        }
    }
    public partial class SurfaceStyleCollection : StyleCollectionBase<SurfaceStyle> { internal SurfaceStyleCollection(CivilDocument doc) : base(doc) { } }

    public partial class ParcelStyle : StyleBase { }
    public partial class ParcelStyleCollection : StyleCollectionBase<ParcelStyle> { internal ParcelStyleCollection(CivilDocument doc) : base(doc) { } }
}
