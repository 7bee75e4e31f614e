// Stand-in for the Civil 3D .NET API (base types): only what SmartSM calls, not the real product.
// Every class is partial: each area of the API (points, pipes, alignments, surfaces, corridors) adds
// its members in a file of its own.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.ApplicationServices
{
    public static partial class CivilApplication
    {
        /// <summary>The Civil 3D document of the working drawing (a view on its database).</summary>
        public static CivilDocument ActiveDocument => GetCivilDocument(HostApplicationServices.WorkingDatabase);
        public static CivilDocument GetCivilDocument(Database db) => db == null ? null : new CivilDocument(db);
    }

    public partial class CivilDocument
    {
        internal CivilDocument(Database db) { Db = db; }
        internal readonly Database Db;

        /// <summary>The ids of every live object of type T in the drawing, in handle order.</summary>
        internal ObjectIdCollection IdsOf<T>() where T : DBObject =>
            new ObjectIdCollection(Db.Objects.Values.Where(o => o is T && !o.IsErased).OrderBy(o => o.H).Select(o => o.ObjectId).ToArray());
        internal IEnumerable<T> All<T>() where T : DBObject => Db.Objects.Values.OfType<T>().Where(o => !o.IsErased).OrderBy(o => o.H);
        /// <summary>The drawing's one object of type T (settings, point groups), made when the drawing has none.</summary>
        internal T Single<T>() where T : DBObject, new() => All<T>().FirstOrDefault() ?? (T)Db.AddObject(new T(), ObjectId.Null);
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>A Civil 3D entity; it is an AutoCAD curve, so curve members reach it.</summary>
    public partial class Entity : Autodesk.AutoCAD.DatabaseServices.Curve
    {
        public string Name { get; set; } = "";
        private string description = "";
        public string Description { get => description; set => description = ReadOnly ? throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.NotOpenForWrite) : value; }
        public ObjectId StyleId { get; set; }
        public string StyleName { get; set; } = "";
        public override string DxfName => "AECC_" + GetType().Name.ToUpperInvariant();
        /// <summary>An entity with no curve geometry of its own is a point at the origin.</summary>
        protected internal override List<Piece> Pieces() => new List<Piece> { Piece.Line(Point3d.Origin, Point3d.Origin) };
    }

    public partial class Feature : Entity { }
}

namespace Autodesk.Civil
{
    internal static class CivilNamespace { }
}

namespace Autodesk.Civil.DatabaseServices.Styles
{
    internal static class StylesNamespace { }
}

namespace Autodesk.Civil.Settings
{
    internal static class SettingsNamespace { }
}

namespace Autodesk.Civil.SettingsGroups
{
    internal static class SettingsGroupsNamespace { }
}
