using System;
using System.Collections.Generic;
using System.Diagnostics;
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
    public class Pipe2Pline
    {
        public static frmPipeNetworkOptions dialog = null;
        const LineWeight POLY_OPTIONS_LINE_WEIGHT = LineWeight.ByLayer;

        public enum VerticalPosition
        {
            Top,
            Crown,
            Center,
            Invert,
            Bottom
        }

        private ObjectId _partFrom;
        private ObjectId _partTo;
        private Pipe2Pline.VerticalPosition _vertPos;
        private Transaction _tr;
        
        [CommandMethod("LorreZoCommands", "SM_P23DP", "LorreZo26.chm", "P23DP")]
        public static void PipeNetworkToPolyline3D()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            double chordLength = SMTools.GetDwg("LorreZoPipeLength", 10.0);
            string vertPosString = SMTools.GetDwg("LorreZoPipeElevationType", "Invert");
            VerticalPosition vertPos = VerticalPosition.Invert;
            switch (vertPosString)
            {
                case "Top":
                    vertPos = VerticalPosition.Top;
                    break;
                case "CRown":
                    vertPos = VerticalPosition.Crown;
                    break;
                case "CEnter":
                    vertPos = VerticalPosition.Center;
                    break;
                case "Invert":
                    vertPos = VerticalPosition.Invert;
                    break;
                case "Bottom":
                    vertPos = VerticalPosition.Bottom;
                    break;
            }

            EditorUtils.Write("\nCreate a planview 3D polyline along a Civil 3D pipe network. ");

            //  Start and end are the start and end of your path when you just
            //  simply want the shortest path between two parts.
            ObjectId from = new ObjectId();
            ObjectId to = new ObjectId();

            //  Do not allow cancel out of the selections or settings dialog
            bool validAnswer = true;

            while (validAnswer)
            {
                EditorUtils.Write("\nSettings: Chord Length = " + chordLength.ToString("0.00") +
                    ", Elevation Type: " + vertPosString);
                PromptEntityOptions peo1 = new PromptEntityOptions("\nSelect starting structure or pipe or");
                peo1.SetRejectMessage("\nSelected entity must be of type: Structure, Pipe ");
                peo1.AddAllowedClass(typeof (Autodesk.Civil.DatabaseServices.Pipe), true);
                peo1.AddAllowedClass(typeof (Autodesk.Civil.DatabaseServices.Structure), true);
                peo1.Keywords.Add("Chord length");
                peo1.Keywords.Add("Elevation type");
                peo1.AppendKeywordsToMessage = true;
                PromptEntityResult per1 = ed.GetEntity(peo1);
                if (per1.Status == PromptStatus.OK)
                {
                    from = per1.ObjectId;
                    validAnswer = false;
                    continue;
                }
                if (per1.Status != PromptStatus.Keyword)
                {
                    return;
                }

                string kWord = per1.StringResult;
                if (kWord == "Chord")
                {
                    PromptDoubleOptions pdo = new PromptDoubleOptions("\nEnter chord length");
                    pdo.DefaultValue = chordLength;
                    pdo.AllowNegative = false;
                    pdo.AllowZero = false;
                    pdo.UseDefaultValue = true;
                    PromptDoubleResult pdr = ed.GetDouble(pdo);
                    if (pdr.Status == PromptStatus.Cancel)
                    {
                        return;
                    }
                    chordLength = pdr.Value;
                    SMTools.SetDwg("LorreZoPipeLength", chordLength);
                    continue;
                }
                if (kWord != "Elevation")
                {
                    continue;
                }
                PromptKeywordOptions pko = new PromptKeywordOptions("\nPipe elevation to use [Top/CRown/CEnter/Invert/Bottom]", "Top CRown CEnter Invert Bottom");

                pko.Keywords.Default = vertPosString;
                PromptResult pr = ed.GetKeywords(pko);
                if (pr.Status == PromptStatus.Cancel)
                {
                    return;
                }
                vertPosString = pr.StringResult;
                SMTools.SetDwg("LorreZoPipeElevationType", vertPosString);
                switch (vertPosString)
                {
                    case "Top":
                        vertPos = VerticalPosition.Top;
                        break;
                    case "CRown":
                        vertPos = VerticalPosition.Crown;
                        break;
                    case "CEnter":
                        vertPos = VerticalPosition.Center;
                        break;
                    case "Invert":
                        vertPos = VerticalPosition.Invert;
                        break;
                    case "Bottom":
                        vertPos = VerticalPosition.Bottom;
                        break;
                }
            }

            PromptEntityOptions peo2 = new PromptEntityOptions("\nSelect ending structure or pipe (enter for single pipe): ");
            peo2.SetRejectMessage("\nSelected entity must be of type: Structure, Pipe ");
            peo2.AddAllowedClass(typeof (Autodesk.Civil.DatabaseServices.Pipe), true);
            peo2.AddAllowedClass(typeof (Autodesk.Civil.DatabaseServices.Structure), true);
            peo2.AllowNone = true;

            //  Do not allow cancel out of the selections or settings dialog
            validAnswer = true;
            bool singlePipe = false;
            while (validAnswer)
            {
                // Ask user to select the ending entity
                PromptEntityResult per2 = ed.GetEntity(peo2);
                if (per2.Status == PromptStatus.Cancel)
                {
                    return;
                }
                

                if (per2.Status == PromptStatus.None)
                {
                    if (from.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                        singlePipe = true;
                    else
                    {
                        EditorUtils.Write("\nError: Must select a pipe if only selecting a starting object. ");
                        return;
                    }
                }
                if (singlePipe)
                {
                    validAnswer = false;
                    continue;
                }

                to = per2.ObjectId;
                //  make sure user is not trying to select same
                //  structure for both the start and end of the network
                if ((from == to) && (to.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Structure))))
                {
                    EditorUtils.Write("\nError: Same structure selected for starting and ending. ");
                    return;
                }

                //  we need to check if there is a path between the selected entities (structure or pipe).
                //  if there is a valid path, we can exit the while loop, otherwise we'll keep asking the user to select entities	
                Pipe2Pline pp = new Pipe2Pline(from, to, VerticalPosition.Invert);
                validAnswer = pp.checkNetwork();
            }

            //Create the Pipe2Pline.

            Pipe2Pline p2p = new Pipe2Pline(from, to, vertPos);
            ObjectId i_polylineId = p2p.buildPolyline(singlePipe, from, to);
            if (i_polylineId == ObjectId.Null)
                EditorUtils.Write("\nError: Could not create the polyline. ");
            else
                EditorUtils.Write("\n3D Polyline successfully created. ");
        }

        public Pipe2Pline(ObjectId i_from, ObjectId i_to, VerticalPosition i_vertPos)
        {
            this._partFrom = i_from;
            this._partTo = i_to;
            this._vertPos = i_vertPos;
        }

        public ObjectId buildPolyline(bool single, ObjectId i_from, ObjectId i_to)
        {                   
            ObjectId polylineId = ObjectId.Null;

            this._tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
            using ( Transaction tr = this._tr )
            {
                ObjectIdCollection path = null;
                if (single || ((i_from == i_to) && (i_from.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))))
                {      // single pipe is desired
                    path = new ObjectIdCollection();
                    path.Add(i_from);
                }
                else
                    path = this.getShortestPath();


                if (path.Count == 0) 
                    return polylineId;

                Point3dCollection vertices = this.getPipesEnds(path);
                if (vertices.Count == 0) 
                    return polylineId;

                polylineId = this.createPolyline(vertices);                   

                tr.Commit();
            }
            return polylineId;
        }

        public bool checkNetwork()
        {
            bool cancelled = false;
            ObjectId polylineId = ObjectId.Null;

            this._tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
            using( Transaction tr = this._tr )
            {
                double minCost = Double.NaN;

                //  try to get the shortest path
                //  this is where a valid path will get pulled through.
                try
                {
                    ObjectIdCollection path = Network.FindShortestNetworkPath(this._partFrom, this._partTo, ref minCost);					
                }
                catch
                {
                    EditorUtils.Write("\nError: No valid path between selected objects. ");
                    cancelled = true;
                }
                
                tr.Commit();
            }

            return cancelled;
        }

        private ObjectIdCollection getShortestPath() 
        {
            //  Finds the shortest network path between the two selected parts.
            //  A pipe selected as the end part is added to the path.

            double minCost = Double.NaN;
            ObjectIdCollection path = Network.FindShortestNetworkPath(this._partFrom, this._partTo, ref minCost);
            Debug.Print(String.Format("\nFrom {0}: {1} to {2}:{3}",
                this._partFrom.ObjectClass.Name, this._partFrom,
                this._partTo.ObjectClass.Name, this._partTo));
            if (this._partTo.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                path.Add(this._partTo);
            return path;
        }

        private Point3dCollection getPipesEnds(ObjectIdCollection i_path)
        {
            Point3dCollection vertices = new Point3dCollection();

            foreach (ObjectId id in i_path)
            {
                Debug.Print(String.Format("  {0}:{1}", id.ObjectClass.Name, id));
                if (id.ObjectClass == RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.Pipe)))
                {
                    Autodesk.Civil.DatabaseServices.Pipe pipe = this._tr.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                    double pipeRadius = pipe.Radius;
                    Point3d start;
                    Point3d end;
                    //  Need to check if the users path is valid.
                    //  In other words, pipe2 may not necossarily connect to pipe1
                    if (vertices.Count == 2)
                    {
                        double stDist = (pipe.StartPoint - vertices[0]).Length;
                        double edDist = (pipe.StartPoint - vertices[1]).Length;
                        if (edDist > stDist)
                        {
                            Point3d swap = vertices[0];
                            vertices[0] = vertices[1];
                            vertices[1] = swap;
                        }
                    }
                    if (vertices.Count < 2)
                    {
                        start = pipe.StartPoint;
                        end = pipe.EndPoint;
                    }
                    else
                    {
                        double stDist = (pipe.StartPoint - vertices[vertices.Count - 1]).Length;
                        double edDist = (pipe.EndPoint - vertices[vertices.Count - 1]).Length;
                        if (stDist < edDist)
                        {
                            start = pipe.StartPoint;
                            end = pipe.EndPoint;
                        }
                        else
                        {
                            start = pipe.EndPoint;
                            end = pipe.StartPoint;
                        }
                    }

                    double zOffset = 0;
                    switch (this._vertPos)
                    {
                        case VerticalPosition.Bottom:
                            zOffset = -pipe.OuterHeight / 2;
                            break;
                        case VerticalPosition.Invert:
                            zOffset = -pipe.InnerHeight / 2;
                            break;
                        case VerticalPosition.Center:
                            zOffset = 0;
                            break;
                        case VerticalPosition.Crown:
                            zOffset = pipe.InnerHeight / 2;
                            break;
                        case VerticalPosition.Top:
                            zOffset = pipe.OuterHeight / 2;
                            break;
                    }
                    double slopeRad = Math.Asin((end.Z - start.Z) / pipe.Length3DCenterToCenter);
                    zOffset = zOffset * Math.Cos(slopeRad);

                    Point3d st3D = new Point3d(start.X, start.Y, start.Z + zOffset);
                    Point3d ed3D = new Point3d(end.X, end.Y, end.Z + zOffset);

                    int count = vertices.Count;
                    if (0 < count)
                    {
                        //  Make sure we don't have duplicates
                        Point3d lastST = vertices[count - 1];
                        if (!(SMMath.smEqual(lastST.X, st3D.X, 1e-6) &&
                            SMMath.smEqual(lastST.Y, st3D.Y, 1e-6) &&
                            SMMath.smEqual(lastST.Z, st3D.Z, 1e-6)))
                        {
                            vertices.Add(st3D);
                        }
                    }
                    else
                        vertices.Add(st3D);

                    if (0.0 == pipeRadius)
                    {
                        vertices.Add(ed3D);
                        continue;
                    }

                    double stParam = pipe.StartParam;
                    double edParam = pipe.EndParam;
                    double medParam = (stParam + edParam) / 2.0;
                    Point3d pt = pipe.GetPointAtParam(medParam);
                    SMMath.Arc3Pnts arc = SMMath.smArc3Pnts(start, pt, end);
                    Point3d arcStPt = arc.stPnt;
                    Point3d arcEdPt = arc.edPnt;
                    Point3d arcRadPt = arc.radPnt;
                    double arcStAngle = SMPoints.Angle(arcRadPt, arcStPt);
                    double arcEdAngle = SMPoints.Angle(arcRadPt, arcEdPt);
                    double arcAng = SMMath.AATR(arcStAngle, arcEdAngle);
                    double arcDist = arcAng * pipeRadius;
                    double chordLength = SMTools.GetDwg("LorreZoPipeLength", 10.0);
                    double slen = chordLength;

                    double elev = st3D.Z;
                    double slope = (ed3D.Z - elev) / arcDist;

                    SMMath.Arc2Bulge bulgeInfo = SMMath.smArc2Bulge(arcStAngle, arcEdAngle, arcRadPt, pipeRadius);
                    double bulge = bulgeInfo.bulge;
                    if (SMMath.smEqual(ed3D.X, arcEdPt.X, 1e-6) && SMMath.smEqual(ed3D.Y, arcEdPt.Y, 1e-6))
                        bulge = bulgeInfo.bulge;
                    else
                        bulge = -bulge;
                    double ang2Chord = 0.0;
                    double arcAng2 = 0.0;
                    if (0.0 < bulge)
                    {
                        ang2Chord = chordLength / pipeRadius;
                        arcAng2 = arcStAngle;
                    }
                    else
                    {
                        ang2Chord = -(chordLength / pipeRadius);
                        arcAng2 = arcEdAngle;
                    }

                    while (slen < arcDist)
                    {
                        double z = elev + (slope * slen);
                        slen += chordLength;
                        arcAng2 += ang2Chord;
                        arcEdPt = SMPoints.Polar(arcRadPt, arcAng2, pipeRadius);
                        arcEdPt = new Point3d(arcEdPt.X, arcEdPt.Y, z);
                        vertices.Add(arcEdPt);
                    }
                    if (!SMMath.smEqual(ed3D.X, arcEdPt.X, 1e-6) || !SMMath.smEqual(ed3D.Y, arcEdPt.Y, 1e-6))
                    {
                        vertices.Add(ed3D);
                    }
                }
            }
            return vertices;
        }

        private ObjectId createPolyline(Point3dCollection i_vertices)
        {
            ObjectId polylineId = ObjectId.Null;


            // Create the polyline, set properties, and add it to the drawing
            Polyline3d newPline = new Polyline3d(Poly3dType.SimplePoly, i_vertices, false);                            
            newPline.SetDatabaseDefaults();
            newPline.LineWeight = POLY_OPTIONS_LINE_WEIGHT;
            polylineId = Pipe2Pline.AppendEntity(newPline, this._tr);
            return polylineId;
        }
        
        public static ObjectId AppendEntity(Entity i_Ent, Transaction i_Tr)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            BlockTable bt;
            bt = (BlockTable)i_Tr.GetObject(db.BlockTableId, OpenMode.ForRead, false);
            BlockTableRecord btr;
            btr = (BlockTableRecord)i_Tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false);
            ObjectId id = btr.AppendEntity(i_Ent);
            i_Tr.AddNewlyCreatedDBObject(i_Ent, true);
            return id;
        }       

        [CommandMethod("LorreZoCommands", "SM_P23DPD", "LorreZo26.chm", "P23DPD")]
        public static void PipeNetworkToPolyline()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            double chordLength = SMTools.GetDwg("LorreZoPipeLength", 10.0);
            string vertPosString = SMTools.GetDwg("LorreZoPipeElevationType", "Invert");

            EditorUtils.Write("\nCreate a planview 3D polyline along a Civil 3D pipe network. ");
            EditorUtils.Write("\nSettings: Chord Length = " + chordLength.ToString("0.00") + 
                                       ", Elevation: " + vertPosString);

            string pipeName = "";

            //  Get network
            CivilDocument cdoc = CivilApplication.ActiveDocument;
            ObjectIdCollection networkIds = cdoc.GetPipeNetworkIds();
            List<string> networkNames = new List<string>();
            string name = "";
            ObjectId polylineId = ObjectId.Null;

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in networkIds)
                {
                    Network network = tr.GetObject(id, OpenMode.ForRead) as Network;
                    name = network.Name;
                    networkNames.Add(name);
                }
                tr.Commit();
            }

            if (networkNames.Count < 1)
            {
                EditorUtils.Write("\nNo Pipe Networks found. ");
                return;
            }
            else
            {
                dialog = new frmPipeNetworkOptions(chordLength, vertPosString, networkNames);
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dialog);
            }
            if (dialog.NetworkName == null)
                return;
            vertPosString = dialog.elevType;
            chordLength = dialog.chordLength;

            SMTools.SetDwg("LorreZoPipeElevationType", vertPosString);
            SMTools.SetDwg("LorreZoPipeLength", chordLength);

            VerticalPosition vertPos = VerticalPosition.Invert;
            switch (vertPosString)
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

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in networkIds)
                {
                    Network network = tr.GetObject(id, OpenMode.ForRead) as Network;
                    name = network.Name;
                    if (dialog.NetworkName != name)
                        continue;

                    ObjectIdCollection collection = network.GetPipeIds();
                    try
                    {
                        int count = 0;
                        ObjectIdCollection plineIds = new ObjectIdCollection();
                        foreach (ObjectId pipeId in collection)
                        {
                            Autodesk.Civil.DatabaseServices.Pipe pipe = (Autodesk.Civil.DatabaseServices.Pipe)tr.GetObject(pipeId, OpenMode.ForRead);

                            pipeName = pipe.Name;

                            //Create the Pipe2Pline.
                            Pipe2Pline p2p = new Pipe2Pline(pipeId, pipeId, vertPos);
                            polylineId = p2p.buildPolyline(true, pipeId, pipeId);
                            if (polylineId == ObjectId.Null)
                                EditorUtils.Write("\nError: Could not create the polyline for pipe: " + pipeName );
                            else
                                plineIds.Add(polylineId);
                            count++;
                        }
                        if (count != 0)
                        {
                            EditorUtils.Write("\nCreated " + count + " 3D Polylines. ");
                        }
                    }
                    catch
                    {
                        EditorUtils.Write("\nError: Could not create the polyline for pipe: " + pipeName);
                    }

                }
                tr.Commit();
            }
        }
    }
}
