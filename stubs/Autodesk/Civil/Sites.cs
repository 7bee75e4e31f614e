// Stand-in for the Civil 3D .NET API (sites): only what SmartSM calls, not the real product.
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.ApplicationServices
{
    public partial class CivilDocument
    {
        public ObjectIdCollection GetSiteIds() => IdsOf<Autodesk.Civil.DatabaseServices.Site>();
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>A site: a named object of the drawing that other objects (alignments, feature lines) name.</summary>
    public partial class Site : DBObject
    {
        public string Name { get; set; } = "";
        public static ObjectId Create(CivilDocument doc, string name)
        {
            if (doc.All<Site>().Any(s => s.Name == name)) throw new ArgumentException("Site " + name + " already exists.");
            return doc.Db.AddObject(new Site { Name = name }, ObjectId.Null).ObjectId;
        }
    }
}
