/*
 * Exposes AutoLISP functions that read survey point data from references to the block named POINT
 * in the working drawing. Each function checks its LISP arguments and selects every such INSERT
 * with Editor.SelectAll. It then opens the selected references read-only inside one transaction.
 * All functions except the count read the POINT, ELEV and DESC attribute values and pack the
 * results into a ResultBuffer, which AutoLISP receives as a list or nil. PointData carries one
 * block's values from the reading loop to the list building in SmGetSMPointCollection. No function
 * writes to the drawing, and the transactions are committed only to close them.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;

using ACAD2024 = Autodesk.AutoCAD.ApplicationServices.Application;

namespace VellaVo.COGO_Points
{
    public class SMCOGOPoints
    {
        /// <summary>
        /// Plain holder for the values read from one POINT block; its public fields are set
        /// directly.
        /// </summary>
        public class PointData
        {
            public int pointNumber;
            public string description = "";
            public double elevation;
            public double rotationAngle;
            public Point3d insertionPoint;

            /// <summary>
            /// Arguments come in the order number, insertion point, elevation, description, angle,
            /// which differs from the field declaration order.
            /// </summary>
            public PointData(int pnum, Point3d iPt, double elv, string dsc, double ang)
            {
                this.pointNumber = pnum;
                this.insertionPoint = iPt;
                this.elevation = elv;
                this.description = dsc;
                this.rotationAngle = ang;

            }
            /// <summary>
            /// Point number 0 here is the same value that SmGetSMPointCollection treats as "no
            /// number".
            /// </summary>
            public PointData()
            {
                pointNumber = 0;
                insertionPoint = new Point3d();
                description = "";
                elevation = 0;
                rotationAngle = 0;
            }
        }

        /// <summary>
        /// Takes no arguments and returns a LISP list of the integer POINT attribute values, one
        /// per block whose value parses, in selection order. It returns nil when any argument is
        /// passed, when no POINT block exists, or when an exception occurs.
        /// </summary>
        [LispFunction("smGetSMPointNumbers")]
        public static ResultBuffer SmGetSMPointNumbers(ResultBuffer resBuf)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            Autodesk.AutoCAD.DatabaseServices.Database db = HostApplicationServices.WorkingDatabase;
            ResultBuffer rb = new ResultBuffer();
            
            // A null buffer means the LISP call passed no arguments. Anything else is rejected
            // with an error message styled like AutoLISP's own.
            if (resBuf != null)
            {
                ed.WriteMessage("\n; error: too many arguments " );
                return null;
            }
            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    int pointNumber;
                    // The filter matches entity type INSERT with block name POINT, so blocks with
                    // any other name are never read, whatever their attributes.
                    TypedValue[] filterlist = new TypedValue[2] { new TypedValue((int)DxfCode.Start, "INSERT")
                        , new TypedValue((int)DxfCode.BlockName, "POINT")  };
                    SelectionFilter filter = new SelectionFilter(filterlist);
                    PromptSelectionResult psr = ed.SelectAll(filter);
                    // SelectAll reports a non-OK status when nothing matches, so a drawing without
                    // POINT blocks yields nil rather than an empty list.
                    if (psr.Status == PromptStatus.OK)
                    {
                        ObjectId[] oids = psr.Value.GetObjectIds();
                        if (oids.Length > 0)
                        {
                            rb.Add(new TypedValue((int)LispDataType.ListBegin));

                            foreach (ObjectId oid in oids)
                            {
                                // Every selected id is an INSERT, so the cast to BlockReference
                                // holds.
                                BlockReference br = (BlockReference)tr.GetObject(oid, OpenMode.ForRead);
                                foreach (ObjectId attOid in br.AttributeCollection)
                                {
                                    AttributeReference att = (AttributeReference)tr.GetObject(attOid, OpenMode.ForRead);
                                    // The tag test ignores case here and in
                                    // SmGetSMPointCollection, but SmGetSMCivilPoint compares tags
                                    // exactly.
                                    if (att.Tag.Equals("POINT", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        try
                                        {
                                            // AttributeReference derives from DBText, so the cast
                                            // exposes TextString. Text such as "12A" throws
                                            // FormatException, and that block adds nothing to the
                                            // list.
                                            pointNumber = int.Parse(((DBText)att).TextString);
                                            rb.Add(new TypedValue((int)LispDataType.Int32, pointNumber));
                                        }
                                        catch (FormatException e)
                                        {
                                            Console.WriteLine(e.Message);
                                        }
                                        // Only the first POINT-tagged attribute of a block is
                                        // read, even when its value fails to parse.
                                        break;
                                    }
                                }

                            }

                            // If every POINT value fails to parse, the result holds only the list
                            // delimiters, an empty list.
                            rb.Add(new TypedValue((int)LispDataType.ListEnd));

                        }
                        else
                        {
                            rb = null;
                        }
                    }
                    else
                    {
                        rb = null;
                    }
                    // Nothing is opened for write, so committing only ends the transaction.
                    tr.Commit();
                    return rb;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Counts POINT block references regardless of their attributes. It returns 0 when an
        /// argument is passed, when none exist, or on an exception, so 0 does not tell these cases
        /// apart.
        /// </summary>
        [LispFunction("smGetSMPointCount")]
        public static int SmGetSMPointCount(ResultBuffer resBuf)
        {

            Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            Autodesk.AutoCAD.DatabaseServices.Database db = HostApplicationServices.WorkingDatabase;
            int iCount = 0;

            if (resBuf != null)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return iCount;
            }
            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    TypedValue[] filterlist = new TypedValue[2] { new TypedValue((int)DxfCode.Start, "INSERT")
                        , new TypedValue((int)DxfCode.BlockName, "POINT")  };
                    SelectionFilter filter = new SelectionFilter(filterlist);
                    PromptSelectionResult psr = ed.SelectAll(filter);
                    if (psr.Status == PromptStatus.OK)
                    {
                        ObjectId[] oids = psr.Value.GetObjectIds();
                        if (oids.Length > 0)
                        {
                            iCount = oids.Length;
                        }
                    }
                    tr.Commit();
                    return iCount;
                }
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Expects exactly one numeric argument, the point number. It returns the data of the first
        /// POINT block whose POINT attribute equals that number, or nil when no block matches.
        /// </summary>
        [LispFunction("smGetSMCivilPoint")]
        public static ResultBuffer SmGetSMCivilPoint(ResultBuffer resBuf)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            Autodesk.AutoCAD.DatabaseServices.Database db = HostApplicationServices.WorkingDatabase;
            ResultBuffer rb = null;

            if (resBuf == null) {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            // AsArray is called here for the count check and again below for the type check; both
            // read the same buffer contents.
            System.Array lispArgs = resBuf.AsArray();
            if (lispArgs.Length < 1) {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            } else if (1 < lispArgs.Length) {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] tarr = resBuf.AsArray();
            // Only real, short and long integer arguments are accepted. A string or list prints a
            // numberp error with its value.
            if (!(tarr[0].TypeCode == (int)LispDataType.Double || tarr[0].TypeCode == (int)LispDataType.Int16 || tarr[0].TypeCode == (int)LispDataType.Int32))
            {
                string badArgDesc = Convert.ToString(((TypedValue)lispArgs.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: numberp " + badArgDesc + " ");
                return null;
            }
            // Convert.ToInt32 rounds a real to the nearest integer with ties to even: 12.4 gives
            // 12, 12.5 gives 12 and 13.5 gives 14.
            int iPointNo = Convert.ToInt32(((TypedValue)lispArgs.GetValue(0)).Value);

            double y = 0.0;
            double x = 0.0;
            double z = 0.0;
            string desc = "";
            double rot = 0.0;
            bool isGood = false;
            string handle = null;

            try  {
                using (Transaction tr = db.TransactionManager.StartTransaction()) {
                    TypedValue[] filterlist = new TypedValue[2] { new TypedValue((int)DxfCode.Start, "INSERT"),
                        new TypedValue((int)DxfCode.BlockName, "POINT") };
                    SelectionFilter filter = new SelectionFilter(filterlist);
                    PromptSelectionResult psr = ed.SelectAll(filter);
                    if (psr.Status == PromptStatus.OK) {
                        ObjectId[] oids = psr.Value.GetObjectIds();
                        if (oids.Length > 0) {
                            // Each block overwrites handle, rotation, X, Y, Z and description.
                            // Breaking on a match keeps these values tied to the matched block.
                            foreach (ObjectId oid in oids) {
                                BlockReference br = (BlockReference)tr.GetObject(oid, OpenMode.ForRead);
                                handle = br.Handle.ToString();
                                rot = br.Rotation;
                                x = br.Position.X;
                                y = br.Position.Y;
                                // Z is reset because it comes from the ELEV attribute, not from
                                // the insertion point, so a block without ELEV reports 0.
                                z = 0.0;
                                desc = "";
                                foreach (ObjectId attOid in br.AttributeCollection) {
                                    AttributeReference att = (AttributeReference)tr.GetObject(attOid, OpenMode.ForRead);
                                    string attTag = att.Tag;
                                    // The tag comparison here is exact and case-sensitive.
                                    if (attTag == "POINT") {
                                        try {
                                            int pointNumber = int.Parse(((DBText)att).TextString);
                                            // A match sets isGood, but the attribute loop
                                            // continues, so ELEV and DESC stored after POINT are
                                            // still read for the matching block.
                                            if (iPointNo == pointNumber) {
                                                isGood = true;
                                            }
                                        } catch { }
                                    } else if (attTag == "ELEV") {
                                        try {
                                            z = Convert.ToDouble(((DBText)att).TextString);
                                        } catch {
                                            z = 0.0;
                                        }
                                    } else if (attTag == "DESC") {
                                        desc = ((DBText)att).TextString;
                                    }
                                }
                                // Duplicate point numbers resolve to the first matching block in
                                // selection order.
                                if (isGood) {
                                    break; // expected to be one match
                                }
                                rb = null;
                            }
                            
                            if (isGood) {
                                // The list layout is fixed by position: number, X, Y, Z,
                                // description, description, empty string, rotation in radians, two
                                // empty strings, then the handle as a hexadecimal string.
                                ResultBuffer outBuf = new ResultBuffer();
                                outBuf.Add(new TypedValue((int)LispDataType.ListBegin));
                                outBuf.Add(new TypedValue((int)LispDataType.Int32, iPointNo)); // point number
                                outBuf.Add(new TypedValue((int)LispDataType.Double, x)); // point x
                                outBuf.Add(new TypedValue((int)LispDataType.Double, y)); // point y
                                outBuf.Add(new TypedValue((int)LispDataType.Double, z)); // point z
                                outBuf.Add(new TypedValue((int)LispDataType.Text, desc));
                                outBuf.Add(new TypedValue((int)LispDataType.Text, desc));
                                outBuf.Add(new TypedValue((int)LispDataType.Text, ""));
                                outBuf.Add(new TypedValue((int)LispDataType.Double, rot));
                                outBuf.Add(new TypedValue((int)LispDataType.Text, ""));
                                outBuf.Add(new TypedValue((int)LispDataType.Text, ""));
                                outBuf.Add(new TypedValue((int)LispDataType.Text, handle));
                                outBuf.Add(new TypedValue((int)LispDataType.ListEnd));
                                rb = outBuf;
                            }
                        } else {
                            rb = null;
                        }
                    } else {
                        rb = null;
                    }
                    tr.Commit();
                    return rb;
                }
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Returns a list with one sublist per POINT block that has a nonzero parsed point number.
        /// Each sublist is (number insertion-point elevation description rotation).
        /// </summary>
        [LispFunction("smGetSMPointCollection")]
        public static ResultBuffer SmGetSMPointCollection(ResultBuffer resBuf)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            Autodesk.AutoCAD.DatabaseServices.Database db = HostApplicationServices.WorkingDatabase;
            // The buffer is created up front, so when blocks exist but none qualifies it is
            // returned with nothing added.
            ResultBuffer rb = new ResultBuffer();
            if (resBuf != null)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }
            List<PointData> ptArr = new List<PointData>();
                
            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    int pointNumber;
                    double elevation;
                    string description;
                    double angle;
                    Point3d insPoint;

                    TypedValue[] filterlist = new TypedValue[2] { new TypedValue((int)DxfCode.Start, "INSERT"), new TypedValue((int)DxfCode.BlockName, "POINT") };
                    SelectionFilter filter = new SelectionFilter(filterlist);
                    PromptSelectionResult psr = ed.SelectAll(filter);
                    if (psr.Status == PromptStatus.OK)
                    {
                        ObjectId[] oids = psr.Value.GetObjectIds();
                        if (oids.Length > 0)
                        {
                            foreach (ObjectId oid in oids)
                            {
                                BlockReference br = (BlockReference)tr.GetObject(oid, OpenMode.ForRead);
                                insPoint = br.Position;
                                angle = br.Rotation;               
                                // These values are reset for each block. pointNumber 0 doubles as
                                // the no-number flag tested below.
                                pointNumber = 0;
                                description = "";
                                elevation = 0;
                                
                                foreach (ObjectId attOid in br.AttributeCollection)
                                {
                                    AttributeReference att = (AttributeReference)tr.GetObject(attOid, OpenMode.ForRead);
                                    if (att.Tag.Equals("POINT", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        try
                                        {
                                            pointNumber = int.Parse(((DBText)att).TextString);
                                        }
                                        catch { }
                                    }
                                    else if (att.Tag.Equals("ELEV", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        try
                                        {
                                            // Double.Parse follows the current culture's decimal
                                            // separator, and an unparseable ELEV leaves elevation
                                            // at 0.
                                            elevation = Double.Parse(((DBText)att).TextString);
                                        }
                                        catch { }
                                    }
                                    else if (att.Tag.Equals("DESC", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        try
                                        {
                                            description = ((DBText)att).TextString;
                                        }
                                        catch { }
                                    }
                                }
                                // Blocks whose POINT attribute is missing, unparseable or
                                // literally "0" are left out, so a block with POINT "0" and one
                                // with no POINT attribute are treated alike.
                                if (pointNumber != 0)
                                {
                                    PointData anItem = new PointData(pointNumber, insPoint, elevation, description, angle);
                                    ptArr.Add(anItem);
                                }
                            }

                            if (0 < ptArr.Count) {
                                rb.Add(new TypedValue((int)LispDataType.ListBegin));
                                foreach(PointData bItem in ptArr) {
                                    rb.Add(new TypedValue((int)LispDataType.ListBegin));
                                    rb.Add(new TypedValue((int)LispDataType.Int32, bItem.pointNumber));
                                    // The insertion point keeps the block's own Z, while elevation
                                    // is the separate ELEV attribute value, so the two can differ.
                                    rb.Add(new TypedValue((int)LispDataType.Point3d, bItem.insertionPoint));
                                    rb.Add(new TypedValue((int)LispDataType.Double, bItem.elevation));
                                    rb.Add(new TypedValue((int)LispDataType.Text, bItem.description));
                                    rb.Add(new TypedValue((int)LispDataType.Double, bItem.rotationAngle));
                                    rb.Add(new TypedValue((int)LispDataType.ListEnd));
                                }
                                rb.Add(new TypedValue((int)LispDataType.ListEnd));
                            }
                        }
                        else
                        {
                            rb = null;
                        }
                    }
                    else
                    {
                        rb = null;
                    }
                    tr.Commit();
                    return rb;
                }
            }
            catch
            {
                // Any exception while reading returns nil and discards the results gathered so
                // far.
                return null;
            }
        }
    }
}
