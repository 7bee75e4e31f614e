// Stand-in for the Civil 3D .NET API (corridors): only what SmartSM calls, not the real product. The corridor
// points a real corridor computes from its assemblies are kept in the drawing as given: baselines with their
// regions, the assemblies applied at stations (links with codes and calculated points as station / offset /
// elevation to the baseline they hook to), offset baselines and feature lines. Station / offset / elevation
// turn into XYZ through the geometry of the baseline's alignment.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices
{
    public enum CorridorBaselineType { AlignmentAndProfile = 0, FeatureLine = 1, Profile = 2 }

    public partial class Corridor : Entity
    {
        public List<Baseline> BaselineList { get; set; } = new List<Baseline>();
        public BaselineCollection Baselines => new BaselineCollection(BaselineList);
    }

    public class BaselineCollection : CivilItems<Baseline> { internal BaselineCollection(List<Baseline> items) : base(items) { } }

    /// <summary>A baseline a subassembly can hook to: an alignment along which station / offset / elevation is measured.</summary>
    public abstract class BaseBaseline
    {
        public string Name { get; set; } = "";
        public ObjectId AlignmentId { get; set; }
        public abstract CorridorBaselineType BaselineType { get; }

        /// <summary>World point of (station, offset right, elevation) along this baseline's alignment.</summary>
        public Point3d StationOffsetElevationToXYZ(Point3d soe)
        {
            var a = (Alignment)AlignmentId.Db.Resolve(AlignmentId);
            double x = 0, y = 0;
            a.PointLocation(soe.X, soe.Y, ref x, ref y);
            return new Point3d(x, y, soe.Z);
        }
    }

    public class Baseline : BaseBaseline
    {
        public ObjectId ProfileId { get; set; }
        public List<BaselineRegion> Regions { get; set; } = new List<BaselineRegion>();
        /// <summary>Feature lines along this baseline.</summary>
        public List<CorridorFeatureLine> FeatureLines { get; set; } = new List<CorridorFeatureLine>();
        public List<OffsetBaseline> OffsetBaselines { get; set; } = new List<OffsetBaseline>();
        public override CorridorBaselineType BaselineType => CorridorBaselineType.AlignmentAndProfile;

        public BaselineRegionCollection BaselineRegions
        {
            get
            {
                foreach (BaselineRegion r in Regions)
                    foreach (AppliedAssembly a in r.Assemblies)
                        foreach (CalculatedLink l in a.LinkList)
                            foreach (CalculatedPoint p in l.Points) p.Main = this;
                return new BaselineRegionCollection(Regions);
            }
        }

        /// <summary>Every station where an assembly is applied, in order.</summary>
        public double[] SortedStations() => Regions.SelectMany(r => r.Assemblies.Select(a => a.Station)).Distinct().OrderBy(s => s).ToArray();
        public BaselineFeatureLines MainBaselineFeatureLines => new BaselineFeatureLines(FeatureLines);
        public BaselineFeatureLinesCollection OffsetBaselineFeatureLinesCol => new BaselineFeatureLinesCollection(OffsetBaselines.Select(o => new BaselineFeatureLines(o.FeatureLines)).ToList());
    }

    /// <summary>An offset baseline: its own alignment (an offset alignment), or a profile-type baseline.</summary>
    public class OffsetBaseline : BaseBaseline
    {
        public CorridorBaselineType Type { get; set; } = CorridorBaselineType.AlignmentAndProfile;
        public List<CorridorFeatureLine> FeatureLines { get; set; } = new List<CorridorFeatureLine>();
        public override CorridorBaselineType BaselineType => Type;
    }

    public class BaselineRegion
    {
        public string Name { get; set; } = "";
        public double StartStation { get; set; }
        public double EndStation { get; set; }
        public List<AppliedAssembly> Assemblies { get; set; } = new List<AppliedAssembly>();
        public AppliedAssemblyCollection AppliedAssemblies => new AppliedAssemblyCollection(Assemblies);
    }

    public class BaselineRegionCollection : CivilItems<BaselineRegion> { internal BaselineRegionCollection(List<BaselineRegion> items) : base(items) { } }

    /// <summary>The assembly applied at one station of a region.</summary>
    public class AppliedAssembly
    {
        public double Station { get; set; }
        public List<CalculatedLink> LinkList { get; set; } = new List<CalculatedLink>();
        public CalculatedLinkCollection Links => new CalculatedLinkCollection(LinkList);
    }

    public class AppliedAssemblyCollection : CivilItems<AppliedAssembly>
    {
        internal AppliedAssemblyCollection(List<AppliedAssembly> items) : base(items) { }
        /// <summary>The assembly applied at that station; throws when none is.</summary>
        public AppliedAssembly GetItemAt(double station) =>
            Items.FirstOrDefault(a => Math.Abs(a.Station - station) < 1e-5) ?? throw new ArgumentException("No assembly is applied at station " + station + ".");
    }

    public class CalculatedLink
    {
        public List<string> Codes { get; set; } = new List<string>();
        public List<CalculatedPoint> Points { get; set; } = new List<CalculatedPoint>();
        public CalculatedPointCollection CalculatedPoints => new CalculatedPointCollection(Points);
        public CorridorCodeCollection CorridorCodes => new CorridorCodeCollection(Codes);
    }

    public class CalculatedLinkCollection : CivilItems<CalculatedLink> { internal CalculatedLinkCollection(List<CalculatedLink> items) : base(items) { } }

    public class CalculatedPoint
    {
        /// <summary>Station, offset and elevation to the baseline the point's subassembly hooks to.</summary>
        public Point3d StationOffsetElevationToBaseline { get; set; }
        public List<string> Codes { get; set; } = new List<string>();
        /// <summary>Name of the offset baseline the point's subassembly hooks to; empty for the baseline itself.</summary>
        public string HookedTo { get; set; } = "";
        internal Baseline Main;
        public AppliedSubassembly SubassemblyBelongedTo =>
            new AppliedSubassembly(HookedTo == "" ? (BaseBaseline)Main : Main.OffsetBaselines.FirstOrDefault(o => o.Name == HookedTo) ?? throw new ArgumentException("No offset baseline " + HookedTo + "."));
    }

    public class CalculatedPointCollection : CivilItems<CalculatedPoint> { internal CalculatedPointCollection(List<CalculatedPoint> items) : base(items) { } }

    public class CorridorCodeCollection : CivilItems<string> { internal CorridorCodeCollection(List<string> items) : base(items) { } }

    public class AppliedSubassembly
    {
        internal AppliedSubassembly(BaseBaseline hooked) { BaselineHookedTo = hooked; }
        public BaseBaseline BaselineHookedTo { get; }
    }

    public class FeatureLinePoint
    {
        public double Station { get; set; }
        public Point3d XYZ { get; set; }
    }

    public class FeatureLinePointCollection : CivilItems<FeatureLinePoint> { internal FeatureLinePointCollection(List<FeatureLinePoint> items) : base(items) { } }

    public class CorridorFeatureLine
    {
        public string CodeName { get; set; } = "";
        /// <summary>Its points in station order.</summary>
        public List<FeatureLinePoint> Points { get; set; } = new List<FeatureLinePoint>();
        public FeatureLinePointCollection FeatureLinePoints => new FeatureLinePointCollection(Points.OrderBy(p => p.Station).ToList());
    }

    /// <summary>The feature lines of one code.</summary>
    public class FeatureLineCollection : CivilItems<CorridorFeatureLine> { internal FeatureLineCollection(List<CorridorFeatureLine> items) : base(items) { } }

    /// <summary>The feature lines of a baseline grouped by code.</summary>
    public class FeatureLineCollectionMap : CivilItems<FeatureLineCollection>
    {
        internal FeatureLineCollectionMap(IEnumerable<CorridorFeatureLine> lines) : base(lines.GroupBy(l => l.CodeName).Select(g => new FeatureLineCollection(g.ToList())).ToList()) { }
    }

    public class BaselineFeatureLines
    {
        private readonly List<CorridorFeatureLine> lines;
        internal BaselineFeatureLines(List<CorridorFeatureLine> lines) { this.lines = lines; }
        public string[] CodeNames() => lines.Select(l => l.CodeName).Distinct().ToArray();
        public FeatureLineCollectionMap FeatureLineCollectionMap => new FeatureLineCollectionMap(lines);
    }

    public class BaselineFeatureLinesCollection : CivilItems<BaselineFeatureLines>
    {
        internal BaselineFeatureLinesCollection(List<BaselineFeatureLines> items) : base(items) { }
        public string[] CodeNames() => Items.SelectMany(i => i.CodeNames()).Distinct().ToArray();
    }
}
