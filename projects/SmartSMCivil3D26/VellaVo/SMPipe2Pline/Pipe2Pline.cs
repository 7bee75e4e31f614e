/*
 * Two AutoCAD commands build 3D polylines that follow Civil 3D pipe network parts. SM_P23DP
 * prompts for a start part and an optional end part, and its keywords change the chord length and
 * elevation type, which are saved as drawing settings through SMTools. It checks that a network
 * path exists and then builds one polyline. SM_P23DPD picks a network in a dialog and builds one
 * polyline per pipe. BuildPolyline opens a transaction kept in _tr, collects the ordered parts,
 * turns pipes into offset and densified vertices in GetPipesEnds, and appends the result to model
 * space through CreatePolyline and AppendEntity.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

using VellaVo.ACADTools;

namespace VellaVo.SMPipe2Pline
{
    /// <summary>
    /// Each instance carries one start part, end part and vertical position, and the static
    /// commands create a new instance for every polyline they build, plus a separate one just to
    /// test the path.
    /// </summary>
    public class Pipe2Pline
    {
        /// <summary>
        /// Vertical reference used for vertex elevations: GetPipesEnds offsets the pipe centerline
        /// by +outer/2 for Top, +inner/2 for Crown, 0 for Center, -inner/2 for Invert and -outer/2
        /// for Bottom.
        /// </summary>
        public enum VerticalPosition
        {
            Top,
            Crown,
            Center,
            Invert,
            Bottom
        }

        /// <summary>
        /// Structure or pipe ids handed to FindShortestNetworkPath; in the single-pipe cases both
        /// hold the same pipe.
        /// </summary>
        private ObjectId _partFrom;
        private ObjectId _partTo;
        private readonly VerticalPosition _vertPos;

        private const LineWeight POLY_OPTIONS_LINE_WEIGHT = LineWeight.ByLayer;

        /// <summary>
        /// Set by BuildPolyline or CheckNetwork when they start a transaction, and read by
        /// GetPipesEnds and CreatePolyline, so those two work only while BuildPolyline's
        /// transaction is open.
        /// </summary>
        private Transaction _tr;

        /// <summary>
        /// Keeps the options form after ShowModalDialog returns so its fields can be read; a null
        /// NetworkName makes the command stop.
        /// </summary>
        public static FrmPipeNetworkOptions dialog;

        [CommandMethod("LorreZoCommands", "SM_P23DP", null, CommandFlags.Modal, null, "LorreZo25.chm", "P23DP")]
        public static void PipeNetworkToPolyline3D()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            // Both settings persist in the drawing under these keys, with defaults of 10.0 and
            // "Invert" when unset; GetPipesEnds reads the chord length key again itself.
            double chordLength = SMTools.GetDwg("LorreZoPipeLength", 10.0);
            string elevType = SMTools.GetDwg("LorreZoPipeElevationType", "Invert");
            // Any stored string other than the five names leaves Invert in place.
            VerticalPosition vertPos = VerticalPosition.Invert;
            switch (elevType)
            {
                case "Top":
                    vertPos = VerticalPosition.Top;
                    break;
                case "Crown":
                    vertPos = VerticalPosition.Crown;
                    break;
                case "Center":
                    vertPos = VerticalPosition.Center;
                    break;
                case "Invert":
                    vertPos = VerticalPosition.Invert;
                    break;
                case "Bottom":
                    vertPos = VerticalPosition.Bottom;
                    break;
            }

            ed.WriteMessage("\nCreate a planview 3D polyline along a Civil 3D pipe network. ");

            ObjectId startPart = new ObjectId();
            ObjectId endPart = new ObjectId();

            bool ok = true;
            // Repeats after each keyword so the updated settings line is shown again; picking a
            // part ends the loop and any other status ends the command.
            while (ok)
            {
                ed.WriteMessage("\nSettings: Chord Length = " + chordLength.ToString("0.00") + ", Elevation Type: " + elevType);
                PromptEntityOptions peo1 = new PromptEntityOptions("\nSelect starting structure or pipe or");
                peo1.SetRejectMessage("\nSelected entity must be of type: Structure, Pipe ");
                peo1.AddAllowedClass(typeof(Pipe), true);
                peo1.AddAllowedClass(typeof(Structure), true);
                peo1.Keywords.Add("Chord", "Chord", "Chord length");
                peo1.Keywords.Add("Elevation", "Elevation", "Elevation type");
                peo1.AppendKeywordsToMessage = true;

                PromptEntityResult per1 = ed.GetEntity(peo1);

                if (per1.Status == PromptStatus.OK)
                {
                    startPart = per1.ObjectId;
                    ok = false;
                    // ok is false here, so continue leaves the loop with startPart set.
                    continue;
                }
                else if (per1.Status == PromptStatus.Keyword)
                {
                    string kWord = per1.StringResult;
                    if (kWord == "Chord")
                    {
                        PromptDoubleOptions pdo = new PromptDoubleOptions("\nEnter chord length");
                        pdo.DefaultValue = chordLength;
                        pdo.AllowNegative = false;
                        pdo.AllowZero = false;
                        // With the default enabled, Enter returns the current length, so it is
                        // stored again unchanged.
                        pdo.UseDefaultValue = true;

                        PromptDoubleResult pdr = ed.GetDouble(pdo);

                        // Only Cancel ends the command; every other result stores pdr.Value.
                        if (pdr.Status == PromptStatus.Cancel)
                        {
                            return;
                        }
                        else
                        {
                            chordLength = pdr.Value;
                            SMTools.SetDwg("LorreZoPipeLength", chordLength);
                            continue;
                        }
                    }
                    else if (kWord == "Elevation")
                    {
                        // The global keyword names match the switch strings below, so the chosen
                        // word maps directly to a VerticalPosition.
                        PromptKeywordOptions keyope = new PromptKeywordOptions("\nPipe elevation to use [Top/CRown/CEnter/Invert/Bottom]",
                            "Top Crown Center Invert Bottom");
                        keyope.Keywords.Default = elevType;
                        PromptResult pr = ed.GetKeywords(keyope);
                        if (pr.Status == PromptStatus.Cancel)
                        {
                            return;
                        }
                        else
                        {
                            elevType = pr.StringResult;
                            SMTools.SetDwg("LorreZoPipeElevationType", elevType);
                            switch (elevType)
                            {
                                case "Top":
                                    vertPos = VerticalPosition.Top;
                                    break;
                                case "Crown":
                                    vertPos = VerticalPosition.Crown;
                                    break;
                                case "Center":
                                    vertPos = VerticalPosition.Center;
                                    break;
                                case "Invert":
                                    vertPos = VerticalPosition.Invert;
                                    break;
                                case "Bottom":
                                    vertPos = VerticalPosition.Bottom;
                                    break;
                            }
                            continue;
                        }
                    }
                }
                else
                {
                    return;
                }
            }

            PromptEntityOptions peo2 = new PromptEntityOptions("\nSelect ending structure or pipe (enter for single pipe): ");
            peo2.SetRejectMessage("\nSelected entity must be of type: Structure, Pipe ");
            peo2.AddAllowedClass(typeof(Pipe), true);
            peo2.AddAllowedClass(typeof(Structure), true);
            // AllowNone makes Enter return PromptStatus.None, which below means "single pipe".
            peo2.AllowNone = true;

            ok = true;
            bool isSingleOnly = false;
            while (ok)
            {
                PromptEntityResult per2 = ed.GetEntity(peo2);

                if (per2.Status == PromptStatus.Cancel)
                {
                    return;
                }

                // Enter is accepted only when the start part is a pipe, because a lone structure
                // gives no pipe ends to trace.
                if (per2.Status == PromptStatus.None)
                {
                    if (startPart.ObjectClass == Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Pipe)))
                    {
                        isSingleOnly = true;
                    }
                    else
                    {
                        ed.WriteMessage("\nError: Must select a pipe if only selecting a starting object. ");
                        return;
                    }
                }

                // Once isSingleOnly is set, endPart stays empty and BuildPolyline uses only
                // startPart.
                if (isSingleOnly)
                {
                    ok = false;
                    continue;
                }
                else
                {
                    endPart = per2.ObjectId;
                    // Picking the same structure twice is rejected, but the same pipe twice is
                    // allowed and BuildPolyline treats it as a single pipe.
                    if (startPart == endPart && endPart.ObjectClass == Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Structure)))
                    {
                        ed.WriteMessage("\nError: Same structure selected for starting and ending. ");
                        return;
                    }

                    //check path
                    Pipe2Pline test = new Pipe2Pline(startPart, endPart, VerticalPosition.Invert);
                    // CheckNetwork returns true when no path is found, which keeps ok true and
                    // asks for the end part again; the test instance uses Invert because only the
                    // path matters here.
                    ok = test.CheckNetwork();
                    continue;
                }
            }

            // The final builder gets the chosen vertical position, unlike the path test above.
            Pipe2Pline pp = new Pipe2Pline(startPart, endPart, vertPos);

            ObjectId id = pp.BuildPolyline(isSingleOnly, startPart, endPart);

            // BuildPolyline returns ObjectId.Null when the path or the vertex list comes out
            // empty.
            if (id == ObjectId.Null)
            {
                ed.WriteMessage("\nError: Could not create the polyline. ");
            }
            else
            {
                ed.WriteMessage("\n3D Polyline successfully created. ");
            }
        }
        /// <summary>
        /// Only stores the ids and position; no transaction is opened until BuildPolyline or
        /// CheckNetwork runs.
        /// </summary>
        public Pipe2Pline(ObjectId i_from, ObjectId i_to, VerticalPosition i_vertPos)
        {
            _partFrom = i_from;
            _partTo = i_to;
            _vertPos = i_vertPos;
        }

        /// <summary>
        /// The parameters only decide the single-part case, while GetShortestPath uses the fields
        /// from the constructor. The early returns leave the using block without Commit, so the
        /// transaction is aborted and nothing is added to the drawing.
        /// </summary>
        public ObjectId BuildPolyline(bool single, ObjectId i_from, ObjectId i_to)
        {
            ObjectId retId = ObjectId.Null;

            _tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
            using (_tr)
            {
                ObjectIdCollection path = null;

                // A single pipe becomes a one-item path; same-id pipes land here too, so
                // SM_P23DPD's per-pipe calls never query a network path.
                if (single || (i_from == i_to && i_to.ObjectClass == Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Pipe))))
                {
                    path = new ObjectIdCollection();
                    path.Add(i_from);
                }
                else
                {
                    path = GetShortestPath();
                }

                if (path.Count == 0)
                    return retId;

                Point3dCollection verts = GetPipesEnds(path);

                if (verts.Count == 0)
                    return retId;

                retId = CreatePolyline(verts);

                // Commit after the append so the new polyline becomes part of the drawing.
                _tr.Commit();
            }
            return retId;
        }

        /// <summary>
        /// Returns true when no path exists, not when the check passes. That inverted result is
        /// what the SM_P23DP end-part loop uses to keep prompting. The path and length are
        /// discarded because only the absence of an exception matters.
        /// </summary>
        public bool CheckNetwork()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            bool retVal = false;

            _tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
            using (_tr)
            {
                double length = Double.NaN;
                try
                {
                    // Any exception from the path search counts as "no valid path".
                    ObjectIdCollection path = Network.FindShortestNetworkPath(_partFrom, _partTo, ref length);
                }
                catch
                {
                    ed.WriteMessage("\nError: No valid path between selected objects. ");
                    retVal = true;
                }

                _tr.Commit();
            }
            return retVal;
        }

        /// <summary>
        /// Returns the parts from FindShortestNetworkPath, and when the end part is a pipe it adds
        /// that pipe last so GetPipesEnds also takes its vertices.
        /// </summary>
        private ObjectIdCollection GetShortestPath()
        {
            double length = Double.NaN;
            // Runs inside BuildPolyline's transaction, but an exception here is not caught, unlike
            // in CheckNetwork.
            ObjectIdCollection path = Network.FindShortestNetworkPath(_partFrom, _partTo, ref length);
            if (path.Count != 0)
            {
                System.Diagnostics.Debug.Print(String.Format("\nFrom {0}: {1} to {2}:{3}",
                    _partFrom.ObjectClass.Name, _partFrom, _partTo.ObjectClass.Name, _partTo));
            }

            if (_partTo.ObjectClass == Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Pipe)))
                path.Add(_partTo);

            return path;
        }

        /// <summary>
        /// Walks the path in order and adds vertices only for pipes, so structures add nothing of
        /// their own. A gap between consecutive pipes becomes a straight segment of the polyline.
        /// Each pipe is oriented to continue from the last vertex, shifted vertically by the chosen
        /// position, and densified along curves.
        /// </summary>
        private Point3dCollection GetPipesEnds(ObjectIdCollection i_path)
        {
            Point3dCollection retVal = new Point3dCollection();

            foreach (ObjectId entId in i_path)
            {
                System.Diagnostics.Debug.Print(String.Format("  {0}:{1}", entId.ObjectClass.Name, entId));

                if (entId.ObjectClass == Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Pipe)))
                {
                    Pipe pipe = _tr.GetObject(entId, OpenMode.ForRead) as Pipe;
                    double radius = pipe.Radius;

                    // Exactly two points exist after one straight first pipe, whose direction was
                    // only a guess. If the second pipe starts nearer the first point, the pair is
                    // reversed. Example: first pipe (0,0)->(10,0) and second pipe starting at
                    // (0,0) give dist1=0 and dist2=10, so the list becomes (10,0),(0,0).
                    if (retVal.Count == 2)
                    {
                        double dist1 = (pipe.StartPoint - retVal[0]).Length;
                        double dist2 = (pipe.StartPoint - retVal[1]).Length;
                        if (dist2 > dist1)
                        {
                            Point3d firstPnt = retVal[0];
                            Point3d secondPnt = retVal[1];
                            retVal[1] = firstPnt;
                            retVal[0] = secondPnt;
                        }
                    }

                    Point3d startPt;
                    Point3d endPt;
                    // The first pipe keeps its stored direction; every later pipe is entered from
                    // whichever end lies nearer the last vertex.
                    if (retVal.Count < 2)
                    {
                        startPt = pipe.StartPoint;
                        endPt = pipe.EndPoint;
                    }
                    else
                    {
                        double distS = (pipe.StartPoint - retVal[retVal.Count - 1]).Length;
                        double distE = (pipe.EndPoint - retVal[retVal.Count - 1]).Length;
                        if (distS < distE)
                        {
                            startPt = pipe.StartPoint;
                            endPt = pipe.EndPoint;
                        }
                        else
                        {
                            startPt = pipe.EndPoint;
                            endPt = pipe.StartPoint;
                        }
                    }

                    //our vertical offset in the plan view
                    double zAdj = 0.0;
                    // Heights are halved because the start and end points lie on the pipe
                    // centerline.
                    switch (_vertPos)
                    {
                        case (VerticalPosition.Bottom):
                            zAdj = -1.0 * (pipe.OuterHeight / 2);
                            break;
                        case (VerticalPosition.Invert):
                            zAdj = -1.0 * (pipe.InnerHeight / 2);
                            break;
                        case (VerticalPosition.Center):
                            zAdj = 0.0;
                            break;
                        case (VerticalPosition.Crown):
                            zAdj = pipe.InnerHeight / 2;
                            break;
                        case (VerticalPosition.Top):
                            zAdj = pipe.OuterHeight / 2;
                            break;
                    }

                    //incorporate the slope into the vertical offset
                    double slopeAngle = Math.Asin((endPt.Z - startPt.Z) / pipe.Length3DCenterToCenter);
                    // The offset is measured square to the sloped pipe, so its vertical part
                    // shrinks by cos(slope). Example: Invert with inner height 1.0 gives -0.5; a
                    // 1.0 rise over a 3D length of 10 gives asin(0.1)=0.1002 and cos=0.995, so
                    // zAdj=-0.4975.
                    zAdj = zAdj * Math.Cos(slopeAngle);

                    //our adjusted vertices
                    Point3d newStart = new Point3d(startPt.X, startPt.Y, startPt.Z + zAdj);
                    Point3d newEnd = new Point3d(endPt.X, endPt.Y, endPt.Z + zAdj);

                    //add first point - check if it is different from the last one already added
                    int count = retVal.Count;
                    if (0 < count)
                    {
                        Point3d lastPnt = retVal[count - 1];
                        if (!SMMath.SmEqual(lastPnt.X, newStart.X, 1e-6) || !SMMath.SmEqual(lastPnt.Y, newStart.Y, 1e-6) || !SMMath.SmEqual(lastPnt.Z, newStart.Z, 1e-6))
                        {
                            retVal.Add(newStart);
                        }
                    }
                    else
                    {
                        retVal.Add(newStart);
                    }

                    //decide on arc
                    if (0.0 == radius)  //regular pipe
                    {
                        retVal.Add(newEnd);
                        continue;
                    }

                    //arcs
                    //must calculate points along the arc (horz only)
                    double startParam = pipe.StartParam;
                    double endParam = pipe.EndParam;
                    double midParam = (startParam + endParam) / 2.0;
                    Point3d midPnt = pipe.GetPointAtParam(midParam);

                    //a circle has been created from 3 points (incl two endings of the pipe)
                    SMMath.Arc3Pnts a3p = SMMath.SmArc3Pnts(startPt, midPnt, endPt);

                    Point3d pnt1 = a3p.stPnt;  //start on the arc
                    Point3d pnt2 = a3p.edPnt;  //end on the arc
                    Point3d pnt0 = a3p.radPnt;  //center of the arc

                    double startAng = SMPoints.Angle(pnt0, pnt1);
                    double endAng = SMPoints.Angle(pnt0, pnt2);
                    // AATR turns the two center angles into the swept angle, and angle times
                    // radius gives the arc length that drives the spacing.
                    double arcAngle = SMMath.AATR(startAng, endAng);

                    double arcLength = arcAngle * radius;

                    // The chord length is read from the drawing setting at this point, so a value
                    // just saved by either command applies.
                    double chordLength = SMTools.GetDwg("LorreZoPipeLength", 10.0);

                    double prevLength = chordLength;

                    double startElev = newStart.Z;
                    double endElev = newEnd.Z;
                    // Elevation change per unit of arc length, so the intermediate points
                    // interpolate linearly between the offset end elevations.
                    double elevStep = (endElev - startElev) / arcLength;

                    SMMath.Arc2Bulge a2b = SMMath.SmArc2Bulge(startAng, endAng, pnt0, radius);
                    double bulge = a2b.bulge;

                    // When the pipe's end is not the end point from the 3-point fit, the arc runs
                    // the other way, so the bulge sign is flipped.
                    if (!SMMath.SmEqual(newEnd.X, pnt2.X, 1e-6) || !SMMath.SmEqual(newEnd.Y, pnt2.Y, 1e-6))
                    {
                        bulge = bulge * -1;
                    }

                    double deltaAngle;
                    double startAngle;

                    // A positive bulge walks with rising angles from startAng; otherwise the walk
                    // starts at endAng with falling angles.
                    if (0.0 < bulge)
                    {
                        deltaAngle = chordLength / radius;
                        startAngle = startAng;
                    }
                    else
                    {
                        deltaAngle = -1.0 * (chordLength / radius);
                        startAngle = endAng;
                    }

                    // Points are placed every chordLength of arc length and measured as angle
                    // steps of chordLength/radius. Example: radius 50, a quarter turn (arc 78.54)
                    // and chord 10 step 0.2 rad and add points at distances 10 through 70, which
                    // is seven points.
                    while (prevLength < arcLength)
                    {
                        double newElev = startElev + (elevStep * prevLength);
                        prevLength += chordLength;
                        startAngle += deltaAngle;
                        pnt2 = SMPoints.Polar(pnt0, startAngle, radius);
                        pnt2 = new Point3d(pnt2.X, pnt2.Y, newElev);
                        retVal.Add(pnt2);
                    }

                    // The end is added unless the last computed point already sits on it in plan;
                    // if the loop never ran, pnt2 is still the arc end from the fit.
                    if (!SMMath.SmEqual(newEnd.X, pnt2.X, 1e-6) || !SMMath.SmEqual(newEnd.Y, pnt2.Y, 1e-6))
                    {
                        retVal.Add(newEnd);
                    }
                }
            }
            return retVal;
        }
        
        /// <summary>
        /// Builds an open simple 3D polyline through the vertices in order, and appends it through
        /// _tr, so it relies on BuildPolyline's open transaction.
        /// </summary>
        private ObjectId CreatePolyline(Point3dCollection i_vertices)
        {
            ObjectId plId;
            Autodesk.AutoCAD.DatabaseServices.Polyline3d pl = new Autodesk.AutoCAD.DatabaseServices.Polyline3d(
                Autodesk.AutoCAD.DatabaseServices.Poly3dType.SimplePoly, i_vertices, false);
            pl.SetDatabaseDefaults();
            // Set after SetDatabaseDefaults so the ByLayer lineweight overrides the current
            // default.
            pl.LineWeight = POLY_OPTIONS_LINE_WEIGHT;
            plId = AppendEntity(pl, _tr);
            return plId;
        }

        /// <summary>
        /// Adds the entity to model space of the working database. AddNewlyCreatedDBObject
        /// registers it with the given transaction, so it is kept only if that transaction commits.
        /// </summary>
        public static ObjectId AppendEntity(Autodesk.AutoCAD.DatabaseServices.Entity i_Ent, Transaction i_Tr)
        {
            Database db = HostApplicationServices.WorkingDatabase;

            BlockTable blkTbl = (BlockTable)i_Tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            BlockTableRecord blkTblRec = (BlockTableRecord)i_Tr.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

            ObjectId retVal = blkTblRec.AppendEntity(i_Ent);
            i_Tr.AddNewlyCreatedDBObject(i_Ent, true);
            return retVal;
        }

        /// <summary>
        /// Builds one 3D polyline for every pipe of a chosen network. One transaction reads the
        /// network names for the dialog, and a second one runs BuildPolyline once per pipe.
        /// </summary>
        [CommandMethod("LorreZoCommands", "SM_P23DPD", null, CommandFlags.Modal, null, "LorreZo26.chm", "P23DPD")]
        public static void PipeNetworkToPolyline()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            double chordLength = SMTools.GetDwg("LorreZoPipeLength", 10.0);
            string elevType = SMTools.GetDwg("LorreZoPipeElevationType", "Invert");

            ed.WriteMessage("\nCreate a planview 3D polyline along a Civil 3D pipe network. ");
            ed.WriteMessage("\nSettings: Chord Length = " + chordLength.ToString("0.00") + ", Elevation: " + elevType);

            string pipeName = "";

            CivilDocument civDoc = CivilApplication.ActiveDocument;
            ObjectIdCollection civPN = civDoc.GetPipeNetworkIds();
            List<string> civPNNames = new List<string>();

            // Read-only pass that only collects network names for the dialog.
            using (Transaction trx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in civPN)
                {
                    Network network = (Network)trx.GetObject(id, OpenMode.ForRead);
                    string networkName = network.Name;
                    civPNNames.Add(networkName);
                }
                trx.Commit();
            }

            if (civPNNames.Count < 1)
            {
                ed.WriteMessage("\nNo Pipe Networks found. ");
                return;
            }
            else
            {
                dialog = new FrmPipeNetworkOptions(chordLength, elevType, civPNNames);
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dialog);
            }

            // A null NetworkName means nothing was chosen, so the settings are not saved.
            if (dialog.NetworkName == null)
                return;

            // Dialog was OK

            elevType = dialog.elevType;
            chordLength = dialog.chordLength;

            // The dialog values are saved back to the drawing, so the next run of either command
            // starts from them.
            SMTools.SetDwg("LorreZoPipeElevationType", elevType);

            SMTools.SetDwg("LorreZoPipeLength", chordLength);

            VerticalPosition vertPos = VerticalPosition.Invert;
            switch (elevType)
            {
                case "Top":
                    vertPos = VerticalPosition.Top;
                    break;
                case "Crown":
                    vertPos = VerticalPosition.Crown;
                    break;
                case "Center":
                    vertPos = VerticalPosition.Center;
                    break;
                case "Invert":
                    vertPos = VerticalPosition.Invert;
                    break;
                case "Bottom":
                    vertPos = VerticalPosition.Bottom;
                    break;
            }

            // Each BuildPolyline call starts its own transaction while trx is open, so its work is
            // nested inside trx and becomes final with the commit below.
            using (Transaction trx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in civPN)
                {
                    Network network = (Network)trx.GetObject(id, OpenMode.ForRead);
                    string networkName = network.Name;

                    // Networks are matched by name, so every network carrying the selected name is
                    // processed.
                    if (dialog.NetworkName == networkName)
                    {
                        ObjectIdCollection pipes = network.GetPipeIds();
                        // The try wraps the whole pipe loop, so an exception skips the remaining
                        // pipes of this network and reports the last pipe name read.
                        try
                        {
                            int counter = 0;
                            ObjectIdCollection objIds = new ObjectIdCollection();
                            foreach (ObjectId pipeId in pipes)
                            {
                                Pipe pipe = (Pipe)trx.GetObject(pipeId, OpenMode.ForRead);
                                pipeName = pipe.Name;

                                // Same id for start and end makes BuildPolyline take the
                                // single-pipe path without a network search.
                                Pipe2Pline pp = new Pipe2Pline(pipeId, pipeId, vertPos);

                                ObjectId objId = pp.BuildPolyline(true, pipeId, pipeId);

                                if (objId == ObjectId.Null)
                                    ed.WriteMessage("\nError: Could not create the polyline for pipe: " + pipeName);
                                else
                                    objIds.Add(objId);
                                counter++;
                            }
                            // counter counts attempted pipes, while the message reports only the
                            // polylines that were created.
                            if (counter != 0)
                            {
                                ed.WriteMessage("\nCreated " + objIds.Count.ToString() + " 3D Polylines. ");
                            }
                        }
                        catch
                        {
                            ed.WriteMessage("\nError: Could not create the polyline for pipe: " + pipeName);
                        }
                    }
                }
                trx.Commit();
            }
        }
    }
}
