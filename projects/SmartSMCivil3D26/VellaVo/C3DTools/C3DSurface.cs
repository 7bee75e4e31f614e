/*
 * Reads surface data from the active Civil 3D drawing and creates TIN volume surfaces. It returns
 * sorted names of ordinary surfaces, volume surfaces and surface styles, looks up a surface id by
 * name, finds the elevation at a point, samples elevations along a chain of points, and builds a
 * volume surface from two named surfaces. Surfaces are matched by exact, case-sensitive name, and
 * the elevation, sampling and creation methods call Exists before opening objects in their own
 * transactions. An instance keeps both name lists and a selected surface name, which SurfLstName
 * replaces with the first ordinary surface when the requested name is absent and at least one
 * ordinary surface exists.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Surface = Autodesk.Civil.DatabaseServices.Surface;

namespace VellaVo.C3DTools
{
    /// <summary>
    /// Holds the two sorted name lists and the selected surface name; every other member is static
    /// and can be called without an instance.
    /// </summary>
    public class C3DSurface
    {
        /// <summary>
        /// Holds only non-volume names, sorted, and is re-read each time SurfLstName runs.
        /// </summary>
        protected List<string> surfLst;         //list of all surface names
        /// <summary>
        /// Filled once in the constructor; SurfLstName does not refresh it.
        /// </summary>
        protected List<string> surfLstVol;      //list of all volume surface names
        /// <summary>
        /// After SurfLstName this is a member of surfLst whenever surfLst is non-empty; otherwise
        /// it keeps the name that was passed in.
        /// </summary>
        protected string surfName = "";

        public C3DSurface()
        {
            surfLst = GetSurfaceLst();
            surfLstVol = GetVolSurfaceLst();
            // With no ordinary surfaces, SurfLstName is skipped and surfName stays at its initial
            // value.
            if (0 < surfLst.Count)
            {
                // Starts from the value GetDwg returns for "SurfaceName"; SurfLstName swaps it for
                // the first sorted name when it is not an existing ordinary surface.
                SurfLstName(VellaVo.ACADTools.SMTools.GetDwg("SurfaceName", ""));
            }
        }
        /// <summary>
        /// Virtual so a derived class can extend the selection. The list is re-read first, so
        /// surfaces added since construction count. Example: with surfaces "EG" and "FG", the name
        /// "XX" becomes "EG" and "FG" stays "FG"; a volume surface name is also replaced, because
        /// volume surfaces are not in surfLst.
        /// </summary>
        public virtual void SurfLstName(string name)
        {
            surfName = name;
            surfLst = GetSurfaceLst();
            if (0 < surfLst.Count)
            {
                if (!surfLst.Contains(surfName)) surfName = surfLst[0];
            }
        }
        /// <summary>
        /// True when a surface of either kind, ordinary or volume, has this exact name, because
        /// GetSurfaceId scans every id from GetSurfaceIds.
        /// </summary>
        public static bool Exists(string surfName)
        {
            if (GetSurfaceId(surfName) != ObjectId.Null)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Scans the surfaces in document order and returns the first one whose Name equals
        /// surfName, so with duplicate names the earliest wins; it returns ObjectId.Null when
        /// nothing matches.
        /// </summary>
        public static ObjectId GetSurfaceId(string surfName)
        {
            // Return the current Civil 3D document
            CivilDocument civilDoc = CivilApplicationManager.ActiveCivilDocument;

            // ObjectId.GetObject opens through the top transaction, so one must be active.
            // Returning from inside the using ends it without a commit; nothing was opened for
            // write.
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId idSurf in civilDoc.GetSurfaceIds())
                {
                    var surface = idSurf.GetObject(OpenMode.ForRead) as Surface;
                    if (surface.Name == surfName)
                    {
                        return idSurf;
                    }
                }
            }
            return ObjectId.Null;
        }
        /// <summary>
        /// Keeps the surfaces whose IsVolumeSurface is false and sorts them with the default string
        /// comparer, so {"FG","EG"} gives {"EG","FG"}. A drawing without surfaces gives an empty
        /// list, not null.
        /// </summary>
        public static List<string> GetSurfaceLst()
        {
            List<string> surfLst = new List<string>();

            CivilDocument doc = CivilApplicationManager.ActiveCivilDocument;
            //Get ids of all Surface objects from CivilDocument.
            ObjectIdCollection surfaceIds = doc.GetSurfaceIds();

            //Check if there is at least one Surface in document.
            if (surfaceIds.Count > 0)
            {
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId surfaceId in surfaceIds)
                    {
                        // This is a direct cast, so an id that does not open as a Surface throws
                        // InvalidCastException to the caller.
                        Surface surface = (Surface)acTrans.GetObject(surfaceId, OpenMode.ForRead);
                        bool volSurf = surface.IsVolumeSurface;
                        if (!volSurf)
                        {
                            surfLst.Add(surface.Name);
                        }
                    }
                    acTrans.Commit();
                }
            }
            surfLst.Sort();
            return surfLst;
        }
        /// <summary>
        /// Builds a fresh volume list on each call, so every call reopens all surfaces.
        /// </summary>
        public static bool ExistsVol(string surfName)
        {
            List<string> surfList = GetVolSurfaceLst();

            if (surfList.Contains(surfName))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Follows the same membership pattern, using the sorted style names from GetSurfStyLst.
        /// </summary>
        public static bool ExistsSty(string surfStyName)
        {
            List<string> surfStyList = GetSurfStyLst();

            if (surfStyList.Contains(surfStyName))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Mirrors GetSurfaceLst but keeps only volume surfaces, again sorted; it gets the document
        /// through CivilApplication.ActiveDocument.
        /// </summary>
        public static List<string> GetVolSurfaceLst()
        {
            List<string> surfLst = new List<string>();

            CivilDocument doc = CivilApplication.ActiveDocument;
            //Get ids of all Surface objects from CivilDocument.
            ObjectIdCollection surfaceIds = doc.GetSurfaceIds();

            //Check if there is at least one Surface in document.
            if (surfaceIds.Count > 0)
            {
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId surfaceId in surfaceIds)
                    {
                        Surface surface = (Surface)acTrans.GetObject(surfaceId, OpenMode.ForRead);
                        bool volSurf = surface.IsVolumeSurface;
                        if (volSurf)
                        {
                            surfLst.Add(surface.Name);
                        }
                    }
                    acTrans.Commit();
                }
            }
            surfLst.Sort();
            return surfLst;
        }
        /// <summary>
        /// Returns the names of all surface styles, sorted. A style that cannot be opened as a
        /// SurfaceStyle is skipped by the empty catch, so the list can be shorter than the
        /// collection.
        /// </summary>
        public static List<string> GetSurfStyLst()
        {
            List<string> surfList = new List<string>();

            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            CivilDocument cividoc = CivilApplication.ActiveDocument;
            Autodesk.Civil.DatabaseServices.Styles.StylesRoot stylesRoot = cividoc.Styles;
            Autodesk.Civil.DatabaseServices.Styles.SurfaceStyleCollection surfaceStyleCollection = stylesRoot.SurfaceStyles;

            if (0 < surfaceStyleCollection.Count)
            {
                // Opens through the database of the MDI active document, while the surface methods
                // use HostApplicationServices.WorkingDatabase.
                using (Transaction Tx = db.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId objId in surfaceStyleCollection)
                    {
                        try
                        {
                            Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle sstyleAcc = (Autodesk.Civil.DatabaseServices.Styles.SurfaceStyle)Tx.GetObject(objId, OpenMode.ForRead);
                            surfList.Add(sstyleAcc.Name);
                        }
                        catch
                        { }
                    }
                    Tx.Commit();
                }
            }
            surfList.Sort();
            return surfList;
        }

        /// <summary>
        /// Calls FindElevationAtXY with only the point's X and Y, ignoring Z, for each surface with
        /// the given name. Returns true once any of them yields a value; with duplicates, elevation
        /// holds the last one found. Example: point (100, 200, 0) inside "EG" at height 12.5
        /// returns true with elevation 12.5.
        /// </summary>
        public static bool GetSurfaceElv(string surfName, Point3d point, out double elevation)
        {
            // Return the current Civil 3D document
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            // Collects the ids before Exists runs its own separate transaction.
            ObjectIdCollection surfIDs = civilDoc.GetSurfaceIds();
            
            bool bPtInSurf = false;
            // This value remains in elevation whenever no elevation is found, alongside a false
            // return.
            elevation = -9000000;

            if (Exists(surfName))
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId idSurf in surfIDs)
                    {
                        try
                        {
                            Surface surface = (Surface)tr.GetObject(idSurf, OpenMode.ForRead);
                            // FindElevationAtXY() generates an exception if the point is not within the surface area.
                            if (surfName == surface.Name)
                            {
                                double x = point.X;
                                double y = point.Y;
                                elevation = surface.FindElevationAtXY(x, y);
                                bPtInSurf = true;
                            }
                        }
                        catch
                        {
                            ACADTools.EditorUtils.Write("\nPoint not within surface area. ");
                        }
                    }
                    tr.Commit();
                }
            }
            else
            {
                ACADTools.EditorUtils.Write("\nSurface: " + surfName + " not found. ");
            }
            return bPtInSurf;
        }
        /// <summary>
        /// Samples the named surface along the chain of points one segment at a time and returns
        /// all sample points joined in order. Fewer than two points, or an unknown name, give an
        /// empty list.
        /// </summary>
        public static List<Point3d> SMGetSurfXS(string surfName, List<Point3d> pointLst)
        {
            Point3dCollection pointCollection = null;
            List<Point3d> pointLstOut = new List<Point3d>();

            if (Exists(surfName))
            {
                // Return the current Civil 3D document
                CivilDocument civilDoc = CivilApplicationManager.ActiveCivilDocument;

                //Get ids of all Surface objects from CivilDocument.
                ObjectIdCollection surfaceIds = civilDoc.GetSurfaceIds();

                //Check if there is at least one Surface in document.
                if (surfaceIds.Count > 0)
                {
                    using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        foreach (ObjectId surfaceId in surfaceIds)
                        {
                            string sName = "";
                            //Read Surface object
                            try
                            {
                                // Each surface is opened first as a TinSurface and then as a
                                // GridSurface. The cast that does not fit throws and is caught, so
                                // only the block for the surface's actual type samples it.
                                TinSurface surface = (TinSurface)acTrans.GetObject(surfaceId, OpenMode.ForRead);
                                sName = surface.Name;
                                if (surfName == sName)
                                {
                                    Point3d pointA = new Point3d();
                                    Point3d pointB = new Point3d();
                                    Point3d pointOut;
                                    for (int i = 0; i < pointLst.Count - 1; i++)
                                    {
                                        pointA = pointLst[i];
                                        pointB = pointLst[i + 1];
                                        // SampleElevations takes the id of a curve stored in the
                                        // database, so each segment becomes a temporary Line that
                                        // is added to the current database and erased right after
                                        // sampling.
                                        Line line = new Line(pointA, pointB);
                                        ObjectId idLine = ACADTools.SMTools.AddEntityToCurrentDatabase(line);
                                        pointCollection = surface.SampleElevations(idLine);
                                        line.Erase(true);
                                        for (int j = 0, count = pointCollection.Count; j < count; j++)
                                        {
                                            // Keeps every sample of the first segment but drops
                                            // index 0 of each later segment, where the start
                                            // vertex shared with the previous segment would
                                            // repeat. Example: with three points, 4 samples on
                                            // segment 0 and 3 on segment 1 give 4 + 2 = 6 points.
                                            if (j != 0 || (j == 0 && i == 0))
                                            {
                                                pointOut = pointCollection[j];
                                                pointLstOut.Add(pointOut);
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // Not tin surface
                                sName = "";
                            }
                            try
                            {
                                GridSurface surface = (GridSurface)acTrans.GetObject(surfaceId, OpenMode.ForRead);
                                sName = surface.Name;
                                if (surfName == sName)
                                {
                                    Point3d pointA = new Point3d();
                                    Point3d pointB = new Point3d();
                                    Point3d pointOut;
                                    for (int i = 0; i < pointLst.Count - 1; i++)
                                    {
                                        pointA = pointLst[i];
                                        pointB = pointLst[i + 1];
                                        Line line = new Line(pointA, pointB);
                                        ObjectId idLine = ACADTools.SMTools.AddEntityToCurrentDatabase(line);
                                        pointCollection = surface.SampleElevations(idLine);
                                        line.Erase(true);
                                        for (int j = 0, count = pointCollection.Count; j < count; j++)
                                        {
                                            if (j != 0 || (j == 0 && i == 0))
                                            {
                                                pointOut = pointCollection[j];
                                                pointLstOut.Add(pointOut);
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // Not grid surface
                                sName = "";
                            }
                        }
                        acTrans.Commit();
                    }
                }

                return pointLstOut;
            }
            else
            {
                ACADTools.EditorUtils.Write("\nSurface: " + surfName + " not found. ");
                return pointLstOut;
            }
        }

        /// <summary>
        /// Builds a TIN volume surface from baseSurf and comparisonSurf, then sets its description
        /// and layer. A style that does not exist is replaced by "Standard" or, failing that, the
        /// first listed style, with a warning. If either source surface is missing, nothing is
        /// created and ObjectId.Null is returned.
        /// </summary>
        public ObjectId CreateTinVolumeSurface(string name, string description, string baseSurf, string comparisonSurf, string style, string layer)
        {
            ObjectId idTinA = ObjectId.Null;
            ObjectId idTinB = ObjectId.Null;
            ObjectId idStyle = ObjectId.Null;

            ObjectId surfaceId = ObjectId.Null;
            if (!SurfaceStyleManager.Exists(style))
            {
                string oldStyle = style;
                List<string> surfStyls = SurfaceStyleManager.GetStyleLst();
                if (surfStyls.Contains("Standard"))
                {
                    style = "Standard";
                }
                else
                {
                    style = surfStyls[0];
                }
                ACADTools.EditorUtils.Write("\nWarning: Surface style " + oldStyle + " not found. Setting style to " + style + ". ");
            }
            try
            {
                if (Exists(baseSurf) && Exists(comparisonSurf))
                {
                    idStyle = SurfaceStyleManager.GetStyleId(style);
                    idTinA = GetSurfaceId(baseSurf);
                    idTinB = GetSurfaceId(comparisonSurf);
                    // TinVolumeSurface.Create adds the surface itself; the description and layer
                    // are set afterwards in a separate write transaction.
                    surfaceId = TinVolumeSurface.Create(name, idTinA, idTinB, idStyle);

                    using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        var surface = surfaceId.GetObject(OpenMode.ForWrite) as TinVolumeSurface;
                        surface.Description = description;
                        surface.Layer = layer;
                        acTrans.Commit();
                    }
                }
            }
            finally
            {
            }
            return surfaceId;
        }
    }
}
