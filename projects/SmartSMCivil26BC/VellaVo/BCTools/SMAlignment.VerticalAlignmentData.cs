/*
 * These LISP-callable methods each take one argument, a hexadecimal handle string, and read
 * alignment objects from the active drawing inside a transaction without opening anything for
 * write. Every method runs the same checks first: the buffer must not be null, it must hold
 * exactly one value, and that value must be Text. Each method then parses the hex string into a
 * Handle, resolves the ObjectId and opens the object for read. One method collects the vertical
 * alignment view handles of a horizontal alignment, or of a 3D alignment's base horizontal
 * alignment. The others walk a vertical alignment's element chain from FirstVAElementId through
 * NextElementId to flatten its geometry into nested LISP lists, classify its type or detect arcs.
 * Failures are written to the command line and returned as null or a fixed default value rather
 * than thrown.
 */
using System;
using System.Collections.Generic;


// BricsCAD Open API
using Bricscad.Runtime;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Bricscad.Windows;
using Bricscad.Civil;

// Teigha Platform
using Teigha.Geometry;
using Teigha.DatabaseServices;
using Teigha.Runtime;


namespace VellaVo.BCTools
{
    public partial class SMAlignment
    {
        /// <summary>
        /// This method given the alignment handle gets all the vertical alignment views for it s horizontal alignment
        /// </summary>
        /// <param name="resBuf"></param>
        /// <returns></returns>
        [LispFunction("smGetAlignmentVAVHandles")]
        public ResultBuffer smGetAlignmentVAVHandles(ResultBuffer resBuf)
        {

            // The editor of the active document receives every message, and the messages follow
            // the LISP "; error:" style so they read like the host's own argument errors.
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            // A null buffer counts as no arguments, and this check must come before AsArray, which
            // cannot be called on null.
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            var inputArguments = resBuf.AsArray();

            // Exactly one argument is accepted, and both count errors return null to the caller.
            if (inputArguments.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            if (inputArguments.Length > 1)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            // Only a Text value passes, so a handle given as a number or entity name is rejected
            // with a stringp message that echoes the value received.
            TypedValue[] resbuff = resBuf.AsArray();
            if (resbuff[0].TypeCode != (int)LispDataType.Text)
            {
                string Data = Convert.ToString(inputArguments[0].Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + Data + " ");
                return null;
            }

            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            // obh holds the handle as hexadecimal text, the same form Handle.ToString produces for
            // the output below.
            string obh = Convert.ToString(inputArguments[0].Value);
            try
            {
                // The transaction comes from the working database while the ObjectId is resolved
                // from the active document's database, so the lookup relies on both being the same
                // drawing.
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // The text is parsed in base 16, so for example "1A3" becomes 419. Text that
                    // is not valid hexadecimal throws, and the catch below reports the exception.
                    Int64 ObjectHandle = Convert.ToInt64(obh, 16);
                    Handle hand = new Handle(ObjectHandle);
                    var Vhandles = new List<Handle>();
                    // Passing false means a handle that is not in the database is not created, so
                    // an unknown handle fails here and is handled by the catch.
                    ObjectId ObjId = acCurDb.GetObjectId(false, hand, 0);
                    DBObject obj = trans.GetObject(ObjId, OpenMode.ForRead);

                    // Two source kinds are accepted: a horizontal alignment that owns its views
                    // directly, or a 3D alignment whose base horizontal alignment owns them. Any
                    // other object type leaves the list empty and the method returns null.
                    if (obj is AlignmentHorizontal)
                    {
                        var horizontalalignment = trans.GetObject(ObjId, OpenMode.ForRead) as AlignmentHorizontal;

                        if (horizontalalignment != null)
                        {
                            // The views are read by index from 0 to VerticalAlignmentViewCount -
                            // 1, and the index is cast to uint to match get_VerticalAlignmentView.
                            // Handles are collected in index order.
                            var NoOfVA = horizontalalignment.VerticalAlignmentViewCount;
                            for (var q = 0; q < NoOfVA; q++)
                            {
                                var VAID = horizontalalignment.get_VerticalAlignmentView((uint)q);
                                var VObj = trans.GetObject(VAID, OpenMode.ForRead) as AlignmentViewVertical;
                                var VHandle = VObj.Handle;
                                Vhandles.Add(VHandle);
                            }
                        }
                    }
                    else if (obj is Alignment3d)
                    {
                        var Alignment3dobj = trans.GetObject(ObjId, OpenMode.ForRead) as Alignment3d;

                        // BaseHorizontalAlignment is the ObjectId of the horizontal alignment that
                        // this 3D alignment is built on, and the views are read from that
                        // alignment.
                        var hAlignmentId = Alignment3dobj.BaseHorizontalAlignment;

                        var hAlignment = trans.GetObject(hAlignmentId, OpenMode.ForRead) as AlignmentHorizontal;

                        var NoOfVA = hAlignment.VerticalAlignmentViewCount;
                        for (var q = 0; q < NoOfVA; q++)
                        {
                            var VAID = hAlignment.get_VerticalAlignmentView((uint)q);
                            var VObj = trans.GetObject(VAID, OpenMode.ForRead) as AlignmentViewVertical;
                            var VHandle = VObj.Handle;
                            Vhandles.Add(VHandle);

                        }
                    }

                    // Nothing was opened for write, so committing only ends the transaction.
                    trans.Commit();

                    // Returning null for zero views also covers an unsupported object type, so the
                    // caller cannot tell those two cases apart.
                    if (Vhandles.Count == 0)
                    {
                        return null;
                    }

                    // The result is one flat LISP list of hex handle strings, for example ("2B4"
                    // "2B5").
                    var outvars = new ResultBuffer();
                    outvars.Add(new TypedValue((int)LispDataType.ListBegin));
                    foreach (var h in Vhandles)
                    {
                        outvars.Add(new TypedValue((int)LispDataType.Text, h.ToString()));
                    }
                    outvars.Add(new TypedValue((int)LispDataType.ListEnd));

                    return outvars;
                }
            }
            catch (System.Exception e)
            {
                // Exceptions from parsing, handle lookup or object access all end here, and the
                // message is reported before null is returned.
                ed.WriteMessage("\nException Message is  : " + e.Message.ToString());
                return null;
            }
        }

         /// <summary>
        /// This method is a global method to get the vertical alignment curves and tangents populated into a result buffer that can be for example in .net and further created into a user interface
        /// </summary>
        /// <param name="resBuf"></param>
        /// <returns></returns>
        [LispFunction("smGetVAlignmentData")]
        public ResultBuffer smGetVAlignmentData(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            var inputArguments = resBuf.AsArray();

            if (inputArguments.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            if (inputArguments.Length > 1)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] resbuff = resBuf.AsArray();
            if (resbuff[0].TypeCode != (int)LispDataType.Text)
            {
                string Data = Convert.ToString(inputArguments[0].Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + Data + " ");
                return null;
            }

            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            string obh = Convert.ToString(inputArguments[0].Value);
            try
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ObjectHandle = Convert.ToInt64(obh, 16);
                    Handle hand = new Handle(ObjectHandle);
                    var outvars = new ResultBuffer();
                    // ccount counts the elements actually written. The loop compares it with
                    // nElement to find the last element, and after the loop a value of 0 makes the
                    // method return null.
                    int ccount = 0;
                    ObjectId ObjId = acCurDb.GetObjectId(false, hand, 0);
                    DBObject obj = trans.GetObject(ObjId, OpenMode.ForRead);

                    // Only a vertical alignment produces rows. Any other object type leaves ccount
                    // at 0, so the method returns null.
                    if (obj is AlignmentVertical)
                    {
                        var VAlignment = trans.GetObject(ObjId, OpenMode.ForRead) as AlignmentVertical;

                        // The elements form a chain: the walk starts at FirstVAElementId and
                        // follows NextElementId for VAElementCount steps.
                        var ElementId = VAlignment.FirstVAElementId;

                        AlignmentVerticalElement VElement = null;

                        var nElement = VAlignment.VAElementCount;
                       // The outer list is opened before the loop and closed after it, so each
                       // element adds one inner list.
                       outvars.Add(new TypedValue((int)LispDataType.ListBegin));

                         for (var i = 0; i < nElement; i++)
                        {
                            VElement = VAlignment.get_VAElement(ElementId);

                            var VType = VElement.ElementType;

                            // An arc row holds eight values: start X and Y, the code 2, the PVI X
                            // and Y, the horizontal length, end X and end Y. Parabola rows have
                            // the same layout with code 3, and tangent rows hold only start X,
                            // start Y and 0.
                            if (VElement is AlignmentVerticalArc)
                            {
                                var vArc = (AlignmentVerticalArc)VElement;

                                // GetPVIAtCurve returns the PVI that the curve is attached to, and
                                // its Location provides the PVI coordinates in the row.
                                var vPvi = VAlignment.GetPVIAtCurve(vArc);

                                var startX = vArc.StartPoint.X;

                                var endX = vArc.EndPoint.X;

                                // The length is the difference in X only, the station span, and
                                // not the curve's arc length. For example, a start at 100 and an
                                // end at 180 gives 80.
                                var length = endX - startX;

                                outvars.Add(new TypedValue((int)LispDataType.ListBegin));                               
                                outvars.Add(new TypedValue((int)LispDataType.Double, vArc.StartPoint.X));
                                outvars.Add(new TypedValue((int)LispDataType.Double, vArc.StartPoint.Y));//key
                                outvars.Add(new TypedValue((int)LispDataType.Int32, 2));
                                outvars.Add(new TypedValue((int)LispDataType.Double, vPvi.Location.X));
                                outvars.Add(new TypedValue((int)LispDataType.Double, vPvi.Location.Y));//key
                                outvars.Add(new TypedValue((int)LispDataType.Double, length));
                                outvars.Add(new TypedValue((int)LispDataType.Double, endX));
                                outvars.Add(new TypedValue((int)LispDataType.Double, vArc.EndPoint.Y));
                                outvars.Add(new TypedValue((int)LispDataType.ListEnd));

                                ccount += 1;

                                // Rows otherwise record only start points, so after the last
                                // element a closing row (endX endY 0) adds the alignment's end
                                // point. ccount rises only for arc, parabola or tangent elements,
                                // so if any element is of another type, ccount never reaches
                                // nElement and no closing row is written.
                                if (ccount == nElement)
                                {
                                    outvars.Add(new TypedValue((int)LispDataType.ListBegin));
                                    outvars.Add(new TypedValue((int)LispDataType.Double, vArc.EndPoint.X));
                                    outvars.Add(new TypedValue((int)LispDataType.Double, vArc.EndPoint.Y));
                                    outvars.Add(new TypedValue((int)LispDataType.Double, 0));
                                    outvars.Add(new TypedValue((int)LispDataType.ListEnd));
                                }
                            }
                            else if (VElement is AlignmentVerticalParabola)
                            {
                                var vPara = (AlignmentVerticalParabola)VElement;

                                // The parabola branch follows the arc branch step for step, and
                                // the only difference in the row is the code 3.
                                var vPvi = VAlignment.GetPVIAtCurve(vPara);

                                var startX = vPara.StartPoint.X;

                                var endX = vPara.EndPoint.X;

                                var length = endX - startX;

                                outvars.Add(new TypedValue((int)LispDataType.ListBegin));
                                outvars.Add(new TypedValue((int)LispDataType.Double, vPara.StartPoint.X));
                                outvars.Add(new TypedValue((int)LispDataType.Double, vPara.StartPoint.Y));//key
                                outvars.Add(new TypedValue((int)LispDataType.Int32, 3));
                                outvars.Add(new TypedValue((int)LispDataType.Double, vPvi.Location.X));
                                outvars.Add(new TypedValue((int)LispDataType.Double, vPvi.Location.Y));//key
                                outvars.Add(new TypedValue((int)LispDataType.Double, length));
                                outvars.Add(new TypedValue((int)LispDataType.Double, endX));
                                outvars.Add(new TypedValue((int)LispDataType.Double, vPara.EndPoint.Y));
                                outvars.Add(new TypedValue((int)LispDataType.ListEnd));

                                ccount += 1;

                                // The same closing row as in the arc branch is written when the
                                // parabola is the final element.
                                if (ccount == nElement)
                                {
                                    outvars.Add(new TypedValue((int)LispDataType.ListBegin));
                                    outvars.Add(new TypedValue((int)LispDataType.Double, vPara.EndPoint.X));
                                    outvars.Add(new TypedValue((int)LispDataType.Double, vPara.EndPoint.Y));
                                    outvars.Add(new TypedValue((int)LispDataType.Double, 0));
                                    outvars.Add(new TypedValue((int)LispDataType.ListEnd));
                                }
                            }
                            else if (VElement is AlignmentVerticalTangent)
                            {

                                var vTan = (AlignmentVerticalTangent)VElement;

                                var startX = vTan.StartPoint.X;

                                // A tangent contributes only its start point and a 0 marker,
                                // because its end is the start of the next row. For example, a
                                // tangent, a parabola from 50 to 110 with its PVI at (80,102), and
                                // a tangent from (110,103) to (200,105) give ((0 100 0) (50 101 3
                                // 80 102 60 110 103) (110 103 0) (200 105 0)).
                                outvars.Add(new TypedValue((int)LispDataType.ListBegin));
                                outvars.Add(new TypedValue((int)LispDataType.Double, startX));
                                outvars.Add(new TypedValue((int)LispDataType.Double, vTan.StartPoint.Y));//key
                                outvars.Add(new TypedValue((int)LispDataType.Double, 0));
                                outvars.Add(new TypedValue((int)LispDataType.ListEnd));

                                ccount += 1;

                                if (ccount == nElement)
                                {
                                    outvars.Add(new TypedValue((int)LispDataType.ListBegin));
                                    outvars.Add(new TypedValue((int)LispDataType.Double, vTan.EndPoint.X));
                                    outvars.Add(new TypedValue((int)LispDataType.Double, vTan.EndPoint.Y));
                                    outvars.Add(new TypedValue((int)LispDataType.Double, 0));
                                    outvars.Add(new TypedValue((int)LispDataType.ListEnd));
                                }
                            }

                            // The walk advances for every element, including one of an
                            // unrecognized type, so the loop still covers the whole chain.
                            ElementId = VElement.NextElementId;

                        }

                        outvars.Add(new TypedValue((int)LispDataType.ListEnd));
                    }

                    trans.Commit();

                    // An empty alignment or a non-vertical object returns null instead of an empty
                    // list.
                    if (ccount ==0)
                    {
                        return null;
                    }
                    return outvars;

                }
            }
            catch (System.Exception e)
            {
                ed.WriteMessage("\nException Message is  : " + e.Message.ToString());
                return null;
            }

        }

        /// <summary>
        /// This method given the vertical alignment handle returns a code for its vertical alignment type
        /// </summary>
        /// <param name="resBuf"></param>
        /// <returns></returns>
        [LispFunction("smIsVAlignmentReadOnly")]
        public int smIsVAlignmentReadOnly(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // The value 3 is returned for every validation failure, for a non-vertical object and
            // for any exception, so it marks "could not be classified". The codes 0, 1 and 2 come
            // only from a successfully read alignment.
            int typeCode = 3;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return typeCode;
            }

            var inputArguments = resBuf.AsArray();

            if (inputArguments.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return typeCode;
            }
            if (inputArguments.Length > 1)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return typeCode;
            }

            TypedValue[] resbuff = resBuf.AsArray();
            if (resbuff[0].TypeCode != (int)LispDataType.Text)
            {
                string Data = Convert.ToString(inputArguments[0].Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + Data + " ");
                return typeCode;
            }

            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            string obh = Convert.ToString(inputArguments[0].Value);
            try
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ObjectHandle = Convert.ToInt64(obh, 16);
                    Handle hand = new Handle(ObjectHandle);
                    ObjectId ObjId = acCurDb.GetObjectId(false, hand, 0);
                    DBObject obj = trans.GetObject(ObjId, OpenMode.ForRead);

                    if (obj is AlignmentVertical)
                    {
                        var VAlignment = trans.GetObject(ObjId, OpenMode.ForRead) as AlignmentVertical;

                        // Simple maps to 1, Compound and Reversed both map to 2, and any other
                        // VAType value maps to 0.
                        if (VAlignment.Type == VAType.Simple)
                        {
                            typeCode = 1;
                        }
                        else if (VAlignment.Type == VAType.Compound || VAlignment.Type == VAType.Reversed)
                        {
                            typeCode = 2;
                        }
                        else
                        {
                            typeCode = 0;
                        }
                    }
                    else
                    {
                        // The early return skips Commit, and the using block disposes the
                        // transaction, which is harmless because nothing was modified.
                        ed.WriteMessage("\nError: Object is not a Vertical Alignment. ");
                        return typeCode;                       
                    }
                    trans.Commit();
                    return typeCode;
                }
            }
            catch (System.Exception e)
            {
                ed.WriteMessage("\nException Message is  : " + e.Message.ToString());
                return typeCode;
            }
         
        }

        /// <summary>
        /// This method returns true when at least one element in the vertical alignment's chain is
        /// an AlignmentVerticalArc. Parabolic curves do not count, so an alignment built only from
        /// tangents and parabolas returns false.
        /// </summary>
        [LispFunction("smIsVAlignmentWithArcVC")]
        public bool smIsVAlignmentWithArcVC(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // false is also the result for bad arguments, a wrong object type or an exception, so
            // only the editor message separates an error from "no arcs".
            bool ok = false;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return ok;
            }

            var inputArguments = resBuf.AsArray();

            if (inputArguments.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return ok;
            }
            if (inputArguments.Length > 1)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return ok;
            }

            TypedValue[] resbuff = resBuf.AsArray();
            if (resbuff[0].TypeCode != (int)LispDataType.Text)
            {
                string Data = Convert.ToString(inputArguments[0].Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + Data + " ");
                return ok;
            }

            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            string obh = Convert.ToString(inputArguments[0].Value);
            try
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ObjectHandle = Convert.ToInt64(obh, 16);
                    Handle hand = new Handle(ObjectHandle);
                    ObjectId ObjId = acCurDb.GetObjectId(false, hand, 0);
                    DBObject obj = trans.GetObject(ObjId, OpenMode.ForRead);

                    if (obj is AlignmentVertical)
                    {
                        var VAlignment = trans.GetObject(ObjId, OpenMode.ForRead) as AlignmentVertical;

                        var ElementId = VAlignment.FirstVAElementId;

                        AlignmentVerticalElement VElement = null;

                        var nElement = VAlignment.VAElementCount;
   

                        // The loop does not stop at the first arc. It walks the whole chain, and
                        // the result does not depend on how many arcs are found.
                        for (var i = 0; i < nElement; i++)
                        {
                            VElement = VAlignment.get_VAElement(ElementId);

                            if (VElement is AlignmentVerticalArc)
                            {
                                ok = true;
                            }

                            ElementId = VElement.NextElementId;
                        }                       
                    }
                    else
                    {
                        ed.WriteMessage("\nError: Object is not a Vertical Alignment. ");
                        return ok;
                    }
                    trans.Commit();
                    return ok;
                }
            }
            catch (System.Exception e)
            {
                ed.WriteMessage("\nException Message is  : " + e.Message.ToString());
                return ok;
            }

        }

        /// <summary>
        /// This method pairs each tangent with the curve that directly follows it and writes one
        /// row per tangent: (startX startY endX endY length tangentId curveId). The tangent's
        /// endpoints come from its through points, while length and curveId come from the following
        /// arc or parabola, or are 0 when no curve follows.
        /// </summary>
        [LispFunction("smGetVAlignmentDataWithIds")]
        public ResultBuffer smGetVAlignmentDataWithIds(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            var inputArguments = resBuf.AsArray();

            if (inputArguments.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            if (inputArguments.Length > 1)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] resbuff = resBuf.AsArray();
            if (resbuff[0].TypeCode != (int)LispDataType.Text)
            {
                string Data = Convert.ToString(inputArguments[0].Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + Data + " ");
                return null;
            }

            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            string obh = Convert.ToString(inputArguments[0].Value);
            try
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 ObjectHandle = Convert.ToInt64(obh, 16);
                    Handle hand = new Handle(ObjectHandle);
                    var outvars = new ResultBuffer();
                    // Unlike the previous method, ccount here is the total element count and not
                    // the number of rows written. A vertical alignment with elements therefore
                    // returns the list, while a non-vertical object leaves ccount at 0 and returns
                    // null.
                    uint ccount = 0;
                    ObjectId ObjId = acCurDb.GetObjectId(false, hand, 0);
                    DBObject obj = trans.GetObject(ObjId, OpenMode.ForRead);

                    if (obj is AlignmentVertical)
                    {
                        var VAlignment = trans.GetObject(ObjId, OpenMode.ForRead) as AlignmentVertical;

                        var ElementId = VAlignment.FirstVAElementId;

                        AlignmentVerticalElement VElement = null;

                        ccount = VAlignment.VAElementCount;


                        outvars.Add(new TypedValue((int)LispDataType.ListBegin));

                        double StartX;
                        double StartY;
                        double Length;
                        UInt64 CurveId;

                        UInt64 TangentId;

                        for (uint i = 0; i < ccount; i++)
                        {
                            VElement = VAlignment.get_VAElement(ElementId);

                            // Only a tangent starts a row. A curve is consumed together with the
                            // tangent before it, so it never gets a row of its own.
                            if (VElement is AlignmentVerticalTangent)
                            {

                                var vTan = (AlignmentVerticalTangent)VElement;

                                 // The tangent's endpoints are taken from ThroughPoint1 and
                                 // ThroughPoint2 rather than StartPoint and EndPoint.
                                 StartX = vTan.ThroughPoint1.X;
                                 StartY = vTan.ThroughPoint1.Y;
                                double EndX = vTan.ThroughPoint2.X;
                                double EndY = vTan.ThroughPoint2.Y;
                                 TangentId = vTan.ElementId;

                                 // These defaults stay in place when the next element is not an
                                 // arc or parabola, so the tangent's row has length 0 and curveId
                                 // 0.
                                 Length = 0.0;
                                 CurveId = 0;

                                // The walk looks one element ahead to see whether a curve follows
                                // this tangent.
                                ElementId = vTan.NextElementId;

                                VElement = VAlignment.get_VAElement(ElementId);

                                if (VElement is AlignmentVerticalArc)
                                {
                                    var vArc = (AlignmentVerticalArc)VElement;

                                    var startX = vArc.StartPoint.X;

                                    var endX = vArc.EndPoint.X;

                                    // As in the other method, the length is the X span of the
                                    // curve. For example, a curve from station 200 to 260 gives
                                    // 60.
                                    Length = endX - startX;

                                     CurveId = vArc.ElementId;

                                    // Advancing i here stops the for loop from visiting the
                                    // consumed curve again, so the loop still runs ccount steps in
                                    // total. For example, with tangent, parabola, tangent: at i=0
                                    // a row pairs the first tangent with the parabola, i moves to
                                    // 2, the last tangent gets a row with 0 and 0, and the loop
                                    // ends at 3.
                                    i += 1;
                                    ElementId = vArc.NextElementId;
                                }
                                else if (VElement is AlignmentVerticalParabola)
                                {
                                    var vPara = (AlignmentVerticalParabola)VElement;

                                    var startX = vPara.StartPoint.X;

                                    var endX = vPara.EndPoint.X;

                                    Length = endX - startX;

                                     CurveId = vPara.ElementId;

                                    i += 1;
                                    // When no curve follows, ElementId already points at the next
                                    // element from the earlier step, so the next pass reads that
                                    // element directly.
                                    ElementId = vPara.NextElementId;

                                }


                                outvars.Add(new TypedValue((int)LispDataType.ListBegin));
                                outvars.Add(new TypedValue((int)LispDataType.Double, StartX));
                                outvars.Add(new TypedValue((int)LispDataType.Double, StartY));
                                outvars.Add(new TypedValue((int)LispDataType.Double, EndX));
                                outvars.Add(new TypedValue((int)LispDataType.Double, EndY));
                                outvars.Add(new TypedValue((int)LispDataType.Double, Length));
                                // Both element ids are written as Double values, which hold
                                // integers exactly up to 2^53.
                                outvars.Add(new TypedValue((int)LispDataType.Double, TangentId));
                                outvars.Add(new TypedValue((int)LispDataType.Double, CurveId));
                                outvars.Add(new TypedValue((int)LispDataType.ListEnd));

                            }
                        }

                        outvars.Add(new TypedValue((int)LispDataType.ListEnd));
                    }

                    trans.Commit();

                    // The result is null only when ccount is 0, which covers an empty alignment
                    // and any object that is not a vertical alignment.
                    if (ccount == 0)
                    {
                        return null;
                    }
                    return outvars;

                }
            }
            catch (System.Exception e)
            {
                ed.WriteMessage("\nException Message is  : " + e.Message.ToString());
                return null;
            }

        }



    }
}
