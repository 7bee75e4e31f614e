// Stand-in for the Civil 3D .NET API (COGO points and point groups): only what SmartSM calls, not the real product.
// COGO points are entities of the drawing; the point groups sit in one collection object, in draw order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.Civil.ApplicationServices
{
    public partial class CivilDocument
    {
        public CogoPointCollection CogoPoints => new CogoPointCollection(this);
        public PointGroupCollection PointGroups => Single<PointGroupCollection>();
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    public partial class CogoPoint : Entity
    {
        public uint PointNumber { get; set; }
        public double Easting { get; set; }
        public double Northing { get; set; }
        public double Elevation { get; set; }
        public Point3d Location => new Point3d(Easting, Northing, Elevation);
        private Point3d? label;
        /// <summary>Where the label sits: at the point until it is dragged.</summary>
        public Point3d LabelLocation { get => label ?? Location; set => label = value; }
        public void ResetLabelLocation() => label = null;
        protected internal override List<Piece> Pieces() => new List<Piece> { Piece.Line(Location, Location) };
    }

    public partial class CogoPointCollection : IEnumerable
    {
        internal CogoPointCollection(Autodesk.Civil.ApplicationServices.CivilDocument doc) { Doc = doc; }
        internal readonly Autodesk.Civil.ApplicationServices.CivilDocument Doc;
        public uint Count => (uint)Doc.All<CogoPoint>().Count();
        public bool Contains(uint pointNumber) => Doc.All<CogoPoint>().Any(p => p.PointNumber == pointNumber);
        public ObjectId GetPointByPointNumber(uint pointNumber) =>
            (Doc.All<CogoPoint>().FirstOrDefault(p => p.PointNumber == pointNumber) ?? throw new ArgumentException("Point number " + pointNumber + " does not exist.")).ObjectId;
        public IEnumerator GetEnumerator() => Doc.IdsOf<CogoPoint>().GetEnumerator();
    }

    public partial class PointGroup : DBObject
    {
        public string Name { get; set; } = "";
        /// <summary>The point numbers the group includes: "*" (all) or ranges such as "1-5,9".</summary>
        public string IncludeNumbers { get; set; } = "";
    }

    /// <summary>The drawing's point groups, kept in draw order.</summary>
    public partial class PointGroupCollection : DBObject, IEnumerable
    {
        public PointGroupCollection() { }
        internal List<ObjectId> Groups = new List<ObjectId>();
        public int Count => Groups.Count;
        public bool Contains(string name) => Groups.Any(i => ((PointGroup)Db.Resolve(i)).Name == name);
        /// <summary>The groups in draw order; a new order must name every group once.</summary>
        public ObjectIdCollection DrawOrder
        {
            get => new ObjectIdCollection(Groups.ToArray());
            set
            {
                if (value.Count != Groups.Count || value.Distinct().Count() != Groups.Count || value.Any(i => !Groups.Contains(i)))
                    throw new ArgumentException("The draw order must name every point group once.");
                Groups = value.ToList();
            }
        }
        public IEnumerator GetEnumerator() => Groups.ToList().GetEnumerator();
        internal override IEnumerable<KeyValuePair<string, ObjectId>> Owned => Groups.Select(i => new KeyValuePair<string, ObjectId>(null, i));
        internal override void Adopt(DBObject child, string key) => Groups.Add(child.ObjectId);
    }
}
