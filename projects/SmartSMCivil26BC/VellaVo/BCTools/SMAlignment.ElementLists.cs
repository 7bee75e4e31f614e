/*
 * Exposes two LISP-callable functions. Each takes an alignment handle as a hexadecimal string and
 * returns that alignment's geometry as nested LISP lists. Each converts the handle to an ObjectId
 * and opens the object read-only inside a transaction. Only when the object is the expected
 * alignment kind does it walk the element chain by element id, appending one sublist per element
 * to a ResultBuffer. The horizontal function emits through points, radius, direction and element
 * id; the vertical one emits ids, a type code, endpoints, grades, a zero-grade point for curves,
 * the PVI and the horizontal length. Both print a message and return nil on bad arguments, on any
 * exception, or when nothing was collected.
 */
using System;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Bricscad.Civil;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Teigha.Geometry;

using BCApp = Bricscad.ApplicationServices.Application;
namespace VellaVo.BCTools
{
    public partial class SMAlignment
    {

        /// <summary>
        /// Expects the horizontal alignment's handle as a hex string in the first argument;
        /// arguments after it are not checked. The result is a list of sublists shaped (x1 y1 x2 y2
        /// radius direction elementId), one per element, in chain order.
        /// </summary>
        [LispFunction("smGetAlignmentDataWithIds")]
        public static ResultBuffer smGetAlignmentDataWithIds(ResultBuffer resBuf)
        {
            Editor editor = BCApp.DocumentManager.MdiActiveDocument.Editor;
            // A call with no arguments at all reaches .NET as a null buffer, so this check must
            // come before AsArray is called.
            if (resBuf == null)
            {
                editor.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            Array varArray = resBuf.AsArray();

            int startIx = 3;
            int endIx = varArray.Length - 1;
            string returnTypeStr = null;

            if (varArray.Length < 1)
            {
                editor.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else
            {
                /////// Get arguments ///////
                TypedValue[] tvArray = resBuf.AsArray();
                int index = 0;

                // Only the first argument's type is tested. A non-string value, such as an
                // integer, is echoed in the message and nil is returned before the database is
                // touched.
                if (tvArray[index++].TypeCode != (int)LispDataType.Text)
                {
                    String st = Convert.ToString(((TypedValue)varArray.GetValue(0)).Value);
                    editor.WriteMessage(String.Concat("\n; error: bad argument type: stringp ", st, " "));
                    return null;
                }
                String handleStr; // alignment handle
                // Convert.ToString turns the LISP string value into the handle text parsed below.
                handleStr = Convert.ToString(((TypedValue)varArray.GetValue(0)).Value);
                Document doc = BCApp.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                // The try covers parsing, lookup and opening. A string that is not valid hex makes
                // Convert.ToInt64 throw, and any exception from these steps is reported on the
                // command line and turned into a nil result.
                try
                {
                    // Start a transaction
                    using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        // *** Get the alignment from database using the handle
                        long id = Convert.ToInt64(handleStr, 16);
                        // Base-16 parsing means "2A" becomes handle 42 and "FF" becomes 255.
                        Handle h = new Handle(id);

                        ResultBuffer retBuffer = new ResultBuffer();
                        uint elements = 0;

                        // The false argument asks only for an existing id; no new one is created
                        // for the handle.
                        ObjectId oID = db.GetObjectId(false, h, 0);

                        DBObject obj2 = trans.GetObject(oID, OpenMode.ForRead);
                        
                        // Any other object kind leaves elements at 0, so the function ends by
                        // returning nil rather than an empty list.
                        if (obj2 is AlignmentHorizontal)
                        {                         
                            // select alignment
                            AlignmentHorizontal alignmentH = (AlignmentHorizontal)trans.GetObject(oID, OpenMode.ForRead);
                            ObjectId ALid = alignmentH.ObjectId;
                            // The stored count bounds the loop, while the next id is read from
                            // each element. The walk therefore relies on the chain starting at
                            // FirstHAElementId holding at least HAElementCount elements.
                            elements = alignmentH.HAElementCount;
                            ulong elmid = alignmentH.FirstHAElementId;

                            // data fro alignment
                            retBuffer.Add(new TypedValue((int)LispDataType.ListBegin, null));
                            // Each pass fetches the element by its current id, emits one sublist
                            // and then follows NextElementId.
                            for (int i = 0; i < elements; i++)
                            {
                                // These defaults stay in place for element kinds that are neither
                                // arc nor line. Such elements still produce a sublist of zero
                                // coordinates, zero radius and an empty direction, so list
                                // positions keep matching the chain.
                                Point2d p1 = new Point2d();
                                Point2d p2 = new Point2d();
                                double radius = 0.0;
                                String dir = "";
                                AlignmentHorizontalElement element = alignmentH.get_HAElement(elmid);

                                if (element is AlignmentHorizontalArc)
                                {
                                    AlignmentHorizontalArc el = (AlignmentHorizontalArc)element;
                                    radius = el.Radius;
                                    // The direction enum is sent as its name text, so the caller
                                    // compares strings rather than numbers.
                                    dir = el.Direction.ToString();
                                    p1 = el.ThroughPoint1;
                                    p2 = el.ThroughPoint2;
                                }
                                else if (element is AlignmentHorizontalLine)
                                {
                                    // A line has no radius or direction, so its sublist keeps 0.0
                                    // and an empty string in those slots.
                                    AlignmentHorizontalLine el = (AlignmentHorizontalLine)element;
                                    p1 = el.ThroughPoint1;
                                    p2 = el.ThroughPoint2;
                                }

                                retBuffer.Add(new TypedValue((int)LispDataType.ListBegin, null));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, p1.X));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, p1.Y));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, p2.X));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, p2.Y));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, radius));
                                retBuffer.Add(new TypedValue((int)LispDataType.Text, dir));
                                // The ulong element id is passed back as a LISP real, so the
                                // caller receives it as a floating-point number. elmid still names
                                // the current element here because it is advanced only afterwards.
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, elmid));
                                // ready with this string, advancingme to next
                                retBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                                // Advancing after the sublist is closed means each sublist carries
                                // the id of its own element.
                                elmid = element.NextElementId;
                            }
                            retBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                        }
                        //
                        // commit transaction
                        trans.Commit();
                        // Zero here means the handle did not lead to a horizontal alignment, or
                        // that alignment reports no elements.
                        if (elements == 0)
                        {
                            return null;
                        }
                        return retBuffer;

                    }
                }
                catch (System.Exception Exp)
                {
                    // Reports the message only; the caller sees nil, the same result as bad
                    // arguments.
                    editor.WriteMessage("\nException Message is  : " + Exp.Message.ToString());
                    return null;
                }
            }
        }

        /// <summary>
        /// Expects exactly one argument, the vertical alignment's handle as a hex string. The
        /// result is a list of 15-value sublists: (id prevId nextId type startX startY endX endY
        /// gradeIn gradeOut zeroX zeroElevation pviX pviY length). Type code 1 marks a tangent, 2
        /// an arc and 3 a parabola.
        /// </summary>
        [LispFunction("smGetVAlignmentELst")]
        public ResultBuffer smGetVAlignmentELst(ResultBuffer resBuf)
        {
            Editor editor = BCApp.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                editor.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            Array varArray = resBuf.AsArray();

            if (varArray.Length < 1)
            {
                editor.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else if (varArray.Length > 1)
            {
                editor.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            else
            {
                /////// Get arguments ///////
                TypedValue[] tvArray = resBuf.AsArray();
                int index = 0;

                // A non-string handle is echoed in the error text and nil is returned before any
                // database access.
                if (tvArray[index++].TypeCode != (int)LispDataType.Text)
                {
                    String st = Convert.ToString(((TypedValue)varArray.GetValue(0)).Value);
                    editor.WriteMessage(String.Concat("\n; error: bad argument type: stringp ", st, " "));
                    return null;
                }

                /////// Implementation /////       
                Document doc = BCApp.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                String handleStr; // alignment handle
                handleStr = Convert.ToString(((TypedValue)varArray.GetValue(0)).Value);
                // As in the horizontal function, bad hex, a failed lookup or a failed open all
                // land in the catch and yield nil.
                try
                {
                        // Start a transaction
                        using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                        {
                            // *** Get the alignment from database using the handle
                            long id = Convert.ToInt64(handleStr, 16);
                            Handle h = new Handle(id);
                            ResultBuffer retBuffer = new ResultBuffer();
                            // Counts emitted sublists. It stays 0 when the object is not a
                            // vertical alignment, and nil is then returned instead of a list.
                            int elmIndex = 0;

                            ObjectId oID = db.GetObjectId(false, h, 0);

                            DBObject obj2 = trans.GetObject(oID, OpenMode.ForRead);
                            if (obj2 is AlignmentVertical)
                            {                              
                                AlignmentVertical alignmentV = (AlignmentVertical)trans.GetObject(oID, OpenMode.ForRead);
                                // The walk is bounded by ids, not by a count. The loop handles
                                // every element from the first up to, but not including, the last,
                                // and a copy of the same branches after the loop handles the last.
                                // With one element, first equals last, the loop body never runs
                                // and only the trailing block emits.
                                ulong startid = alignmentV.FirstVAElementId;
                                ulong endid = alignmentV.LastVAElementId;
                                retBuffer.Add(new TypedValue((int)LispDataType.ListBegin, null));
                        // The loop overwrites this fetch on its first pass. When the loop does not
                        // run, the last element is fetched again after it.
                        AlignmentVerticalElement vael = alignmentV.get_VAElement(startid);
                        while (startid != endid)
                        {
                            vael = alignmentV.get_VAElement(startid);
                            if (vael is AlignmentVerticalArc)
                            {
                                AlignmentVerticalArc el = (AlignmentVerticalArc)vael;
                                // The PVI is the intersection of the incoming and outgoing
                                // tangents. It supplies the middle point of the grade calculation
                                // below and the pviX/pviY slots.
                                AlignmentVerticalPVI pvi = alignmentV.GetPVIAtCurve(el);
                                ulong eid = el.ElementId;
                                ulong prevID = el.PreviousElementId;
                                ulong nextID = el.NextElementId;

                                        retBuffer.Add(new TypedValue((int)LispDataType.ListBegin, null));
                                        // The ids are ulong values sent as LISP reals. Previous
                                        // and next ids let the caller rebuild the chain without
                                        // walking it again.
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, eid));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, prevID));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, nextID));

                                        // This slot holds the type code: 2 for an arc, while the
                                        // tangent and parabola branches write 1 and 3 in the same
                                        // position.
                                        retBuffer.Add(new TypedValue((int)LispDataType.Int32, 2));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.StartPoint.X));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.StartPoint.Y));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.EndPoint.X));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.EndPoint.Y));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.GradeIn));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.GradeOut));
                                // deltaXe1 is the curve's horizontal length L. deltaYe1 with the
                                // denominator on the next line gives the rise and run from start
                                // to PVI; deltaXe2 and deltaYe2 give those from PVI to end.
                                double deltaXe1 = el.EndPoint.X - el.StartPoint.X;
                                double deltaYe1 = pvi.Location.Y - el.StartPoint.Y;
                                double deltaXe2 = el.EndPoint.X - pvi.Location.X;
                                double deltaYe2 = el.EndPoint.Y - pvi.Location.Y;
                                            
                                // The grades are in percent. The zero-grade offset from the start
                                // is -g1 / ((g2 - g1) / L), the point where a grade changing
                                // linearly from g1 to g2 over L reaches zero. Example: start (100,
                                // 50), PVI (150, 51), end (200, 50) gives g1 = 2, g2 = -2, L =
                                // 100, offset = -2 / (-0.04) = 50, so cXlocation = 150.
                                double grade1 = (deltaYe1 / (pvi.Location.X - el.StartPoint.X)) * 100;
                                double grade2 = (deltaYe2 / deltaXe2) * 100;
                                double basic = -1.0 * grade1 / ((grade2 - grade1) / deltaXe1);
                                double cXlocation = basic + el.StartPoint.X;
                                double sc = el.StartPoint.X;
                                double ec = el.EndPoint.X;
                                // The point is reported only when it lies strictly inside the
                                // curve. With grades of the same sign it falls outside: g1 = 2, g2
                                // = 1, L = 100 gives an offset of -200. Equal grades make the
                                // division yield infinity or NaN, and both fail this test.
                                if ((sc < cXlocation) && (cXlocation < ec))
                                {
                                    // The elevation is read from the alignment at that station
                                    // rather than evaluated from the formula above.
                                    double cElevation = alignmentV.GetElevationAt(cXlocation);
                                    retBuffer.Add(new TypedValue((int)LispDataType.Double, cXlocation));
                                    retBuffer.Add(new TypedValue((int)LispDataType.Double, cElevation));
                                }
                                else
                                {
                                    // Two false placeholders replace the zero-grade station and
                                    // elevation, so the sublist keeps its fixed 15 positions.
                                    retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                                    retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                                }
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, pvi.Location.X));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, pvi.Location.Y));
                                        // The horizontal length closes every sublist, for curves
                                        // and tangents alike.
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, deltaXe1));
                                        retBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                                        elmIndex += 1;
                                    }
                            else if (vael is AlignmentVerticalParabola)
                            {
                                // The parabola branch computes the same fields in the same order
                                // as the arc branch; only the type code differs.
                                AlignmentVerticalParabola el = (AlignmentVerticalParabola)vael;
                                AlignmentVerticalPVI pvi = alignmentV.GetPVIAtCurve(el);
                                ulong eid = el.ElementId;
                                ulong prevID = el.PreviousElementId;
                                ulong nextID = el.NextElementId;

                                        retBuffer.Add(new TypedValue((int)LispDataType.ListBegin, null));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, eid));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, prevID));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, nextID));

                                        // Type code 3 marks a parabola.
                                        retBuffer.Add(new TypedValue((int)LispDataType.Int32, 3));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.StartPoint.X));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.StartPoint.Y));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.EndPoint.X));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.EndPoint.Y));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.GradeIn));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.GradeOut));
                                        double deltaXe1 = el.EndPoint.X - el.StartPoint.X;
                                        double deltaYe1 = pvi.Location.Y - el.StartPoint.Y;
                                        double deltaXe2 = el.EndPoint.X - pvi.Location.X;
                                        double deltaYe2 = el.EndPoint.Y - pvi.Location.Y;
                                        
                                        double grade1 = (deltaYe1 / (pvi.Location.X - el.StartPoint.X)) * 100;
                                        double grade2 = (deltaYe2 / deltaXe2) * 100;
                                        // Same zero-grade offset formula and same strict in-range
                                        // test as the arc branch.
                                        double basic = -1.0 * grade1 / ((grade2 - grade1) / deltaXe1);
                                        double cXlocation = basic + el.StartPoint.X;
                                        double sc = el.StartPoint.X;
                                        double ec = el.EndPoint.X;
                                        if ((sc < cXlocation) && (cXlocation < ec))
                                        {
                                            double cElevation = alignmentV.GetElevationAt(cXlocation);
                                            retBuffer.Add(new TypedValue((int)LispDataType.Double, cXlocation));
                                            retBuffer.Add(new TypedValue((int)LispDataType.Double, cElevation));
                                        }
                                        else
                                        {
                                            retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                                            retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                                        }
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, pvi.Location.X));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, pvi.Location.Y));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, deltaXe1));
                                        retBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                                        elmIndex += 1;
                                    }
                            else if (vael is AlignmentVerticalTangent)
                            {
                                // A tangent has no PVI, so its slots are filled from its own
                                // endpoints and placeholders.
                                AlignmentVerticalTangent el = (AlignmentVerticalTangent)vael;
                                ulong eid = el.ElementId;
                                ulong prevID = el.PreviousElementId;
                                ulong nextID = el.NextElementId;

                                        retBuffer.Add(new TypedValue((int)LispDataType.ListBegin, null));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, eid));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, prevID));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, nextID));

                                        // Type code 1 marks a tangent.
                                        retBuffer.Add(new TypedValue((int)LispDataType.Int32, 1));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.StartPoint.X));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.StartPoint.Y));
                                       retBuffer.Add(new TypedValue((int)LispDataType.Double, el.EndPoint.X));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.EndPoint.Y));

                                        double deltaXe1 = el.EndPoint.X - el.StartPoint.X;
                                        double deltaYe1 = el.EndPoint.Y - el.StartPoint.Y;

                                        // Tangent grade is plain rise over run and is not
                                        // multiplied by 100 as the curve grades are. A rise of 2
                                        // over 100 gives 0.02 here, while a curve with the same
                                        // slope reports 2.
                                        double grade = (deltaYe1 / deltaXe1) ;
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, grade));
                                            
                                        // The same grade fills both the grade-in and grade-out
                                        // slots, since a tangent's grade is constant.
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, grade));
                                        // Four false placeholders stand in for the zero-grade
                                        // station, its elevation and the PVI X and Y. Tangent
                                        // sublists thus line up with curve sublists position by
                                        // position.
                                        retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, deltaXe1));
                                        retBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                                        elmIndex += 1;
                                    }
                            // The next id is read from the element just fetched. An element of any
                            // other kind emits nothing but still advances the walk.
                            startid = vael.NextElementId;
                                }
                                // startid now equals endid, so this fetches the last element,
                                // which the loop condition excluded.
                                vael = alignmentV.get_VAElement(startid);
                                VAElementType ElType = vael.ElementType;
                                // These three branches repeat the loop's branches once for the
                                // last element. Any change to the sublist layout must be made in
                                // both places.
                                if (vael is AlignmentVerticalArc)
                                {
                                    AlignmentVerticalArc el = (AlignmentVerticalArc)vael;
                                    AlignmentVerticalPVI pvi = alignmentV.GetPVIAtCurve(el);
                                    ulong eid = el.ElementId;
                                    ulong prevID = el.PreviousElementId;
                                    ulong nextID = el.NextElementId;

                            retBuffer.Add(new TypedValue((int)LispDataType.ListBegin, null));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, eid));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, prevID));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, nextID));

                                // Arc type code, matching the in-loop arc branch.
                                retBuffer.Add(new TypedValue((int)LispDataType.Int32, 2));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, el.StartPoint.X));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, el.StartPoint.Y));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, el.EndPoint.X));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, el.EndPoint.Y));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, el.GradeIn));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, el.GradeOut));
                    double deltaXe1 = el.EndPoint.X - el.StartPoint.X;
                    double deltaYe1 = pvi.Location.Y - el.StartPoint.Y;
                    double deltaXe2 = el.EndPoint.X - pvi.Location.X;
                    double deltaYe2 = el.EndPoint.Y - pvi.Location.Y;
                    
                    // Zero-grade station for the last element, computed exactly as in the loop.
                    double grade1 = (deltaYe1 / (pvi.Location.X - el.StartPoint.X)) * 100;
                    double grade2 = (deltaYe2 / deltaXe2) * 100;
                    double basic = -1.0 * grade1 / ((grade2 - grade1) / deltaXe1);
                    double cXlocation = basic + el.StartPoint.X;
                    double sc = el.StartPoint.X;
                    double ec = el.EndPoint.X;
                    // Strict range test; falling outside, or an infinite or NaN result, writes two
                    // false placeholders.
                    if ((sc < cXlocation) && (cXlocation < ec))
                    {
                        double cElevation = alignmentV.GetElevationAt(cXlocation);
                        retBuffer.Add(new TypedValue((int)LispDataType.Double, cXlocation));
                        retBuffer.Add(new TypedValue((int)LispDataType.Double, cElevation));
                    }
                    else
                    {
                        retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                        retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                    }
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, pvi.Location.X));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, pvi.Location.Y));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, deltaXe1));
                                retBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                                elmIndex += 1;
                            }
                                else if (vael is AlignmentVerticalParabola)
                                {
                                    AlignmentVerticalParabola el = (AlignmentVerticalParabola)vael;
                                    AlignmentVerticalPVI pvi = alignmentV.GetPVIAtCurve(el);
                                    ulong eid = el.ElementId;
                                    ulong prevID = el.PreviousElementId;
                                    ulong nextID = el.NextElementId;

                                retBuffer.Add(new TypedValue((int)LispDataType.ListBegin, null));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, eid));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, prevID));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, nextID));

                                // Parabola type code, matching the in-loop parabola branch.
                                retBuffer.Add(new TypedValue((int)LispDataType.Int32, 3));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, el.StartPoint.X));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, el.StartPoint.Y));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, el.EndPoint.X));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, el.EndPoint.Y));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, el.GradeIn));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, el.GradeOut));
                        double deltaXe1 = el.EndPoint.X - el.StartPoint.X;
                        double deltaYe1 = pvi.Location.Y - el.StartPoint.Y;
                        double deltaXe2 = el.EndPoint.X - pvi.Location.X;
                        double deltaYe2 = el.EndPoint.Y - pvi.Location.Y;
                        
                        double grade1 = (deltaYe1 / (pvi.Location.X - el.StartPoint.X)) * 100;
                        double grade2 = (deltaYe2 / deltaXe2) * 100;
                        // Same offset formula. With equal grades the divisor is zero and the
                        // result fails the range test below.
                        double basic = -1.0 * grade1 / ((grade2 - grade1) / deltaXe1);
                        double cXlocation = basic + el.StartPoint.X;
                        double sc = el.StartPoint.X;
                        double ec = el.EndPoint.X;
                        if ((sc < cXlocation) && (cXlocation < ec))
                        {
                                            double cElevation = alignmentV.GetElevationAt(cXlocation);
                                            retBuffer.Add(new TypedValue((int)LispDataType.Double, cXlocation));
                                            retBuffer.Add(new TypedValue((int)LispDataType.Double, cElevation));
                                        }
                                        else
                                        {
                                            retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                                            retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                                        }
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, pvi.Location.X));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, pvi.Location.Y));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, deltaXe1));
                                        retBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                                        elmIndex += 1;
                                    }
                                    else if (vael is AlignmentVerticalTangent)
                                    {
                                        AlignmentVerticalTangent el = (AlignmentVerticalTangent)vael;
                                        ulong eid = el.ElementId;
                                        ulong prevID = el.PreviousElementId;
                                        ulong nextID = el.NextElementId;

                                retBuffer.Add(new TypedValue((int)LispDataType.ListBegin, null));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, eid));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, prevID));
                                retBuffer.Add(new TypedValue((int)LispDataType.Double, nextID));

                                        // Tangent type code for the last element.
                                        retBuffer.Add(new TypedValue((int)LispDataType.Int32, 1));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.StartPoint.X));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.StartPoint.Y));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.EndPoint.X));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, el.EndPoint.Y));

                                        double deltaXe1 = el.EndPoint.X - el.StartPoint.X;
                                        double deltaYe1 = el.EndPoint.Y - el.StartPoint.Y;

                                        // Plain ratio as in the loop, not a percentage.
                                        double grade = (deltaYe1 / deltaXe1);
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, grade));
                                        
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, grade));
                                        // Placeholders keep the last tangent's sublist at 15
                                        // values.
                                        retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Boolean, false));
                                        retBuffer.Add(new TypedValue((int)LispDataType.Double, deltaXe1));
                                        retBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                                        elmIndex += 1;
                                    }
                        // Closes the outer list opened before the walk. Both sit inside the
                        // vertical-alignment branch, so the brackets always pair up.
                        retBuffer.Add(new TypedValue((int)LispDataType.ListEnd));
                            }
                            // Commit ends the read-only transaction. The returns below run inside
                            // the using block, so disposal still follows.
                            trans.Commit();
                            // Zero means the object was not a vertical alignment, or no element
                            // matched the three handled kinds.
                            if (elmIndex == 0)
                            {
                                return null;
                            }
                            return retBuffer;

                        }
                }
                catch (System.Exception Exp)
                {
                    // Prints the exception text on the command line; the LISP caller gets nil, as
                    // with argument errors.
                    editor.WriteMessage("\nException Message is  : " + Exp.Message.ToString());
                    return null;
                }
            }
        }


    }
}
