using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using VellaVo.ACADTools;

namespace VellaVo.COGO_Points
{
    public class SMCOGOPoints
    {
        public class PointData
        {
            public int pointNumber;
            public double elevation;
            public string description;
            public double rotationAngle;
            public Point3d insertionPoint;

            public PointData(int pnum, Point3d iPt, double elv, string dsc, double ang)
            {
                pointNumber = pnum;
                insertionPoint = iPt;
                elevation = elv;
                description = dsc;
                rotationAngle = ang;
            }
            public PointData() {
                pointNumber = 0;
                insertionPoint = new Point3d();
                description = "";
                elevation = 0.0;
                rotationAngle = 0.0;
            }
        }
        [LispFunction("smGetSMPointNumbers")]
        public ResultBuffer smGetSMPointNumbers(ResultBuffer resBuf)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = doc.Editor;

            ResultBuffer out_buffer = new ResultBuffer();

            if (resBuf != null)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }
            int num = 0;
            try
            {
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    SelectionFilter f = new SelectionFilter(
                        new TypedValue[] {
                            new TypedValue((int)DxfCode.Start, "INSERT"),
                            new TypedValue((int)DxfCode.BlockName, "POINT")
                        }
                    );
                    PromptSelectionResult psr = ed.SelectAll(f);

                    if (psr.Status == PromptStatus.OK)
                    {
                        ObjectId[] pntIDS = psr.Value.GetObjectIds();
                        if (pntIDS.Count() > 0)
                        {
                            out_buffer.Add(new TypedValue((int)LispDataType.ListBegin));
                            foreach (ObjectId pntID in pntIDS)
                            {
                                BlockReference blkPnt = (BlockReference)t.GetObject(pntID, OpenMode.ForRead);

                                foreach (ObjectId attID in blkPnt.AttributeCollection)
                                {
                                    AttributeReference attRef = (AttributeReference)t.GetObject(attID, OpenMode.ForRead);
                                    if (attRef.Tag.Equals("POINT", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        try
                                        {
                                            num = int.Parse(attRef.TextString);
                                            out_buffer.Add(new TypedValue((int)LispDataType.Int32, num));
                                        }
                                        catch (FormatException e)
                                        {
                                            Console.WriteLine(e.Message);
                                        }
                                        break;
                                    }
                                }
                            }
                            out_buffer.Add(new TypedValue((int)LispDataType.ListEnd));
                        }
                        else
                        {
                            out_buffer = null;
                        }
                    }
                    else
                    {
                        out_buffer = null;
                    }
                    t.Commit();
                    return out_buffer;
                }
            }
            catch
            {
                return null;
            }
        }
        [LispFunction("smGetSMPointCount")]
        public int smGetSMPointCount(ResultBuffer resBuf)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = doc.Editor;

            int out_buffer = 0;

            if (resBuf != null)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return out_buffer;
            }
            try
            {
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    SelectionFilter f = new SelectionFilter(
                        new TypedValue[] {
                            new TypedValue((int)DxfCode.Start, "INSERT"),
                            new TypedValue((int)DxfCode.BlockName, "POINT")
                        }
                    );
                    PromptSelectionResult psr = ed.SelectAll(f);

                    if (psr.Status == PromptStatus.OK)
                    {
                        ObjectId[] pntIDS = psr.Value.GetObjectIds();
                        if (pntIDS.Count() > 0)
                        {
                             out_buffer =pntIDS.Count();
                        }
                    }
                    t.Commit();
                    return out_buffer;
                }
            }
            catch
            {
                return 0;
            }
        }

        [LispFunction("smGetSMCivilPoint")]
        public ResultBuffer smGetSMCivilPoint(ResultBuffer resBuf)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = doc.Editor;

            ResultBuffer out_buffer = null;
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            Array array = resBuf.AsArray();
            if (array.Length < 1)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            if (1 < array.Length)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] args = resBuf.AsArray();

            if (!(args[0].TypeCode == (int)LispDataType.Double || args[0].TypeCode == (int)LispDataType.Int16 || args[0].TypeCode == (int)LispDataType.Int32))
            {
                string lispval = Convert.ToString(((TypedValue)array.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: numberp " + lispval + " ");
                return null;
            }
            int num = Convert.ToInt32(((TypedValue)array.GetValue(0)).Value);

            int tmpNum = 0;
            double X = 0;
            double Y = 0;
            double Elev = 0;
            string Desc = "";
            double Angle = 0;
            bool foundPoint = false; ;
            string handle = null;
            try
            {
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    SelectionFilter f = new SelectionFilter(
                        new TypedValue[] {
                            new TypedValue((int)DxfCode.Start, "INSERT"),
                            new TypedValue((int)DxfCode.BlockName, "POINT")
                        }
                    );
                    PromptSelectionResult psr = ed.SelectAll(f);

                    if (psr.Status == PromptStatus.OK)
                    {
                        ObjectId[] pntIDS = psr.Value.GetObjectIds();
                        if (pntIDS.Count() > 0)
                        {
                            foreach (ObjectId pntID in pntIDS)
                            {
                                BlockReference blkPnt = (BlockReference)t.GetObject(pntID, OpenMode.ForRead);
                                Handle hdl = blkPnt.Handle;
                                handle = hdl.ToString();
                                Angle = blkPnt.Rotation;
                                X = blkPnt.Position.X;
                                Y = blkPnt.Position.Y;

                                foreach (ObjectId attID in blkPnt.AttributeCollection)
                                {
                                    AttributeReference attRef = (AttributeReference)t.GetObject(attID, OpenMode.ForRead);
                                    string tagInfo = attRef.Tag.ToString();
                                    if (tagInfo == "POINT")
                                    {
                                        try
                                        {
                                            tmpNum = int.Parse(attRef.TextString);
                                            if (num == tmpNum)
                                            {
                                                foundPoint = true;
                                            }
                                        }
                                        catch { }

                                    }
                                    else if(tagInfo=="ELEV") { 
                                    
                                     try
                                        {
                                            Elev = Convert.ToDouble(attRef.TextString);
                                        }
                                    catch
                                        {
                                            Elev = 0;
                                        }
                                    }
                                    else if (tagInfo == "DESC")
                                    {
                                        Desc = attRef.TextString;
                                    }
                                }
                                if (foundPoint)
                                {
                                    break;
                                }
                                else
                                {
                                    out_buffer = null;
                                }
                            }

                            if (foundPoint)
                            {
                                out_buffer = new ResultBuffer();
                                out_buffer.Add(new TypedValue((int)LispDataType.ListBegin));
                                out_buffer.Add(new TypedValue((int)LispDataType.Int32, num));
                                out_buffer.Add(new TypedValue((int)LispDataType.Double, X));
                                out_buffer.Add(new TypedValue((int)LispDataType.Double, Y));
                                out_buffer.Add(new TypedValue((int)LispDataType.Double, Elev));
                                out_buffer.Add(new TypedValue((int)LispDataType.Text, Desc));
                                out_buffer.Add(new TypedValue((int)LispDataType.Text, Desc));
                                out_buffer.Add(new TypedValue((int)LispDataType.Text, ""));
                                out_buffer.Add(new TypedValue((int)LispDataType.Double, Angle));//the block angle
                                out_buffer.Add(new TypedValue((int)LispDataType.Text, ""));
                                out_buffer.Add(new TypedValue((int)LispDataType.Text, ""));
                                out_buffer.Add(new TypedValue((int)LispDataType.Text, handle));//the block handle
                                out_buffer.Add(new TypedValue((int)LispDataType.ListEnd));
                            }

                        }
                        else
                        {
                            out_buffer = null;
                        }
                    }
                    else
                    {
                        out_buffer = null;
                    }
                    t.Commit();
                    return out_buffer;
                }
            }
            catch
            {
                return null;
            }
        }
        [LispFunction("smGetSMPointCollection")]
        public ResultBuffer smGetSMPointCollection(ResultBuffer resBuf)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = doc.Editor;

            ResultBuffer out_buffer = new ResultBuffer();

            if (resBuf != null)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }
            List<PointData> ptData=new List<PointData>();
            int ptNum = 0;
            double Elev = 0;
            string Desc = "";
            double rotationAngle = 0;
            Point3d insertionPoint = new Point3d();
            try
            {
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    SelectionFilter f = new SelectionFilter(
                        new TypedValue[] {
                            new TypedValue((int)DxfCode.Start, "INSERT"),
                            new TypedValue((int)DxfCode.BlockName, "POINT")
                        }
                    );
                    PromptSelectionResult psr = ed.SelectAll(f);

                    if (psr.Status == PromptStatus.OK)
                    {
                        ObjectId[] pntIDS = psr.Value.GetObjectIds();
                        if (pntIDS.Count() > 0)
                        {
                            foreach (ObjectId pntID in pntIDS)
                            {
                                BlockReference blkPnt = (BlockReference)t.GetObject(pntID, OpenMode.ForRead);
                                insertionPoint = blkPnt.Position;
                                rotationAngle = blkPnt.Rotation;
                                ptNum = 0;
                                Desc = "";
                                Elev = 0;

                                foreach (ObjectId attID in blkPnt.AttributeCollection)
                                {
                                    AttributeReference attRef = (AttributeReference)t.GetObject(attID, OpenMode.ForRead);
                                    if (attRef.Tag.Equals("POINT",StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        try
                                        {
                                            ptNum = int.Parse(attRef.TextString);
                                        }catch { }
                                    }
                                    else if(attRef.Tag.Equals("ELEV", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        try
                                        {
                                            Elev = double.Parse(attRef.TextString);
                                        }catch { }
                                    }
                                    else if (attRef.Tag.Equals("DESC", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        try
                                        {
                                            Desc = attRef.TextString;
                                        }catch { }
                                    }
                                    
                                }
                                if (ptNum != 0)
                                {
                                    PointData data = new PointData(ptNum,insertionPoint, Elev, Desc, rotationAngle);
                                    ptData.Add(data);
                                }
                            }
                            if (0 < ptData.Count) { 
                                int i = 1;
                                out_buffer.Add(new TypedValue((int)LispDataType.ListBegin));
                                foreach (PointData data in ptData)
                                {
                                    out_buffer.Add(new TypedValue((int)LispDataType.ListBegin));
                                    out_buffer.Add(new TypedValue((int)LispDataType.Int32, data.pointNumber));
                                    out_buffer.Add(new TypedValue((int)LispDataType.Point3d, data.insertionPoint));
                                    out_buffer.Add(new TypedValue((int)LispDataType.Double, data.elevation));
                                    out_buffer.Add(new TypedValue((int)LispDataType.Text, data.description));
                                    out_buffer.Add(new TypedValue((int)LispDataType.Double, data.rotationAngle));
                                    out_buffer.Add(new TypedValue((int)LispDataType.ListEnd));
                                    i += 1;
                                }
                                out_buffer.Add(new TypedValue((int)LispDataType.ListEnd));
                            }

                        }
                        else
                        {
                            out_buffer = null;
                        }
                    }
                    else
                    {
                        out_buffer = null;
                    }
                    t.Commit();
                    return out_buffer;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
