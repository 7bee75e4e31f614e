/*
 * Exposes the active drawing's civil survey points, point groups and point and label style lists
 * to LISP callers, through functions registered with LispFunction. Each function first checks its
 * ResultBuffer arguments by count and by LISP type code. On a mismatch it prints an AutoLISP-style
 * error and returns a nil-like value. Otherwise it opens a transaction and works on the point
 * group manager, a style manager, or one point found by handle. Points pass between calls as
 * hexadecimal handle strings: smGetCivilPointHnd and smAddCivilPoint produce them, and the get,
 * set, reset-label and rotation functions parse them back. smAddCivilPoint resolves style names
 * through the two non-LISP helpers at the end, which open their own transactions inside the
 * caller's.
 */
using global::Teigha.DatabaseServices;
using global::Teigha.Runtime;
using global::Teigha.Geometry;
using Bricscad.Civil;
using Bricscad.CivilExtensions;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using BricscadApp = Bricscad.ApplicationServices.Application;

namespace VellaVo.BCTools
{
    /// <summary>
    /// Holds no fields. Each method fetches the active document and editor afresh on every call, so
    /// the functions share nothing but the drawing itself.
    /// </summary>
    public class SMCivilPoint
    {
        /// <summary>
        /// Takes exactly one string, a point handle in hexadecimal. Returns the list (number
        /// easting northing elevation full-description raw-description name label-rotation
        /// label-position symbol-style-id label-style-id). The point number is sent as a real, and
        /// the two style entries are ObjectId string forms, not names or handles. Returns nil when
        /// the handle names something other than a civil point, when the point number is 0, or when
        /// an exception is caught.
        /// </summary>
        [LispFunction("smGetCivilPoint")]

        public ResultBuffer smGetCivilPoint(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            // A LISP call with no arguments arrives as a null buffer, so this test stands for the
            // zero-argument case; the length test below covers an empty but non-null buffer.
            if (resBuf == null)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return null;
            }
            System.Array dataArray = resBuf.AsArray();
            if (dataArray.Length < 1)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return null;
            }
            if (1 < dataArray.Length)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return null;
            }
            // The same buffer is read again as a typed array, so the type code of the first
            // argument can be tested without casting out of System.Array.
            TypedValue[] tVArray = resBuf.AsArray();
            if (tVArray[0].TypeCode != (int)LispDataType.Text)
            {
                // The offending value is echoed in the message, in the same form AutoLISP uses for
                // its own argument errors.
                string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);
                ed.WriteMessage('\n' + "; error: bad argument type: stringp " + iStr + " ");
                return null;
            }

            Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
            Database tmpdb = tmpdoc.Database;

            string vpn = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);

            try
            {
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Parses the handle text as base 16: "1A3" gives 419. Text that is not hex
                    // throws FormatException, and because this runs inside the try, the catch
                    // prints the message and returns nil instead of letting it reach LISP.
                    long pnb = System.Convert.ToInt64(vpn, 16);
                    string pns = "";
                    uint pnm = 0;
                    double pne = 0.0;
                    double pnn = 0.0;
                    double pnel = -9999;
                    double pnr = 0.0;
                    Point3d loc = new Point3d();
                    string das = "";
                    string daf = "";
                    ObjectId SymbId = new ObjectId();
                    ObjectId LabelId = new ObjectId();
                    Handle pnh = new Handle(pnb);
                    // Maps the handle to an ObjectId in the active document's database. The
                    // transaction that opens it comes from the working database's transaction
                    // manager.
                    ObjectId accId = tmpdb.GetObjectId(false, pnh, 0);
                    DBObject acEnt = acTrans.GetObject(accId, OpenMode.ForRead);
                    // Anything other than a civil point leaves pnm at 0, so the test after the
                    // commit turns it into nil.
                    if (acEnt is Bricscad.Civil.Point)
                    {
                        Bricscad.Civil.Point acPoint = (Bricscad.Civil.Point)acTrans.GetObject(accId, OpenMode.ForRead);
                        pnm = acPoint.PointNumber;
                        pne = acPoint.Easting;
                        pnn = acPoint.Northing;
                        pnel = acPoint.Elevation;
                        das = acPoint.RawDescription;
                        daf = acPoint.FullDescription;
                        pns = acPoint.Name;
                        pnr = acPoint.LabelRotation;
                        loc = acPoint.LabelPosition;
                        SymbId = acPoint.SymbolStyle;
                        LabelId = acPoint.LabelStyle;
                    }
                    // Committing a read-only transaction writes nothing. Every value was already
                    // copied into locals, so the list below is built from those copies and not
                    // from the opened point.
                    acTrans.Commit();
                    // A point whose number is 0 is reported the same way as a missing point, so
                    // callers cannot tell the two apart.
                    if (pnm == 0) return null;
                    ResultBuffer outBuf = new ResultBuffer();
                    // ListBegin and ListEnd bracket the values, so LISP receives one list of
                    // eleven items rather than separate values.
                    outBuf.Add(new TypedValue((int)LispDataType.ListBegin));
                    outBuf.Add(new TypedValue((int)LispDataType.Double, (double)pnm));
                    outBuf.Add(new TypedValue((int)LispDataType.Double, pne));
                    outBuf.Add(new TypedValue((int)LispDataType.Double, pnn));
                    outBuf.Add(new TypedValue((int)LispDataType.Double, pnel));
                    outBuf.Add(new TypedValue((int)LispDataType.Text, daf));
                    outBuf.Add(new TypedValue((int)LispDataType.Text, das));
                    outBuf.Add(new TypedValue((int)LispDataType.Text, pns));
                    outBuf.Add(new TypedValue((int)LispDataType.Double, pnr));
                    // The label position goes out as a 3D point item, which LISP reads as a list
                    // of three reals.
                    outBuf.Add(new TypedValue((int)LispDataType.Point3d, loc));
                    outBuf.Add(new TypedValue((int)LispDataType.Text, SymbId.ToString()));
                    outBuf.Add(new TypedValue((int)LispDataType.Text, LabelId.ToString()));
                    outBuf.Add(new TypedValue((int)LispDataType.ListEnd));
                    return outBuf;
                }
            }
            catch (System.Exception e)
            {
                ed.WriteMessage("\nException Message is  : " + e.Message.ToString());
                return null;
            }
        }

        /// <summary>
        /// Takes 2 to 4 arguments: a handle string, an elevation, an optional raw description and
        /// an optional name, and writes the given ones to that civil point. Elevation and
        /// description may be nil to leave that property unchanged. The name, when present, must be
        /// a string. Returns true only when the handle resolves to a civil point and the commit
        /// succeeds. Returns false on bad arguments, on another object type, or on a caught
        /// exception, whose message is printed.
        /// </summary>
        [LispFunction("smSetCivilPoint")]

        public bool smSetCivilPoint(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            bool outBool = false;
            if (resBuf == null)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return false;
            }
            System.Array dataArray = resBuf.AsArray();
            int DataArrayLength = dataArray.Length;
            if (DataArrayLength < 2)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return false;
            }
            if (4 < DataArrayLength)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return false;
            }
            TypedValue[] tVArray = resBuf.AsArray();
            if (tVArray[0].TypeCode != (int)LispDataType.Text)
            {
                string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);
                ed.WriteMessage('\n' + "; error: bad argument type: stringp " + iStr + " ");
                return false;
            }
            // Only a real passes as the elevation here. An integer such as 12 is rejected as
            // numberp, although the number arguments of the lookup functions accept Int16 and
            // Int32.
            if (tVArray[1].TypeCode != (int)LispDataType.Double)
            {
                if (tVArray[1].TypeCode != (int)LispDataType.Nil)
                {
                    string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(1))).Value);
                    ed.WriteMessage('\n' + "; error: bad argument type: numberp " + iStr + " ");
                    return false;
                }
            }

            if (2 < DataArrayLength)
            {
                if (tVArray[2].TypeCode != (int)LispDataType.Text)
                {
                    if (tVArray[2].TypeCode != (int)LispDataType.Nil)
                    {
                        string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(2))).Value);
                        ed.WriteMessage('\n' + "; error: bad argument type: stringp " + iStr + " ");
                        return false;
                    }
                }
            }
            // The name argument has no nil branch, so nil as the fourth argument is rejected;
            // leave the argument out to keep the current name.
            if (3 < DataArrayLength)
            {
                if (tVArray[3].TypeCode != (int)LispDataType.Text)
                {
                    string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(3))).Value);
                    ed.WriteMessage('\n' + "; error: bad argument type: stringp " + iStr + " ");
                    return false;
                }
            }

            Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
            Database tmpdb = tmpdoc.Database;

            string vpn = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);


            try
            {
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long pnb = System.Convert.ToInt64(vpn, 16);
                    double pnel = -9999;
                    string das = "";
                    string pns = "";
                    Handle pnh = new Handle(pnb);
                    ObjectId accId = tmpdb.GetObjectId(false, pnh, 0);
                    // The object is first opened for read only to test its type. It is reopened
                    // for write below only when it is a civil point, so other objects are never
                    // opened for write.
                    DBObject acEnt = acTrans.GetObject(accId, OpenMode.ForRead);
                    if (acEnt is Bricscad.Civil.Point)
                    {
                        Bricscad.Civil.Point acPoint = (Bricscad.Civil.Point)acTrans.GetObject(accId, OpenMode.ForWrite);
                        if (1 < DataArrayLength)
                            if (tVArray[1].TypeCode != (int)LispDataType.Nil)
                            {
                                pnel = System.Convert.ToDouble(((TypedValue)(dataArray.GetValue(1))).Value);
                                // -9999 means "no elevation". It is the same value smAddCivilPoint
                                // skips, so passing -9999.0 leaves the current elevation in place.
                                if (pnel != -9999) { acPoint.Elevation = pnel; }
                            }
                        if (2 < DataArrayLength)
                            if (tVArray[2].TypeCode != (int)LispDataType.Nil)
                            {
                                das = System.Convert.ToString(((TypedValue)(dataArray.GetValue(2))).Value);
                                // Only the raw description is written here; smAddCivilPoint also
                                // sets Description, and this path does not.
                                acPoint.RawDescription = das;
                            }
                        if (3 < DataArrayLength)
                        {
                            pns = System.Convert.ToString(((TypedValue)(dataArray.GetValue(3))).Value);
                            acPoint.Name = pns;
                        }
                    }
                    acTrans.Commit();
                    // The result comes from the object opened before the commit. It is true for
                    // any civil point, whether or not an optional argument actually changed
                    // something.
                    outBool = acEnt is Bricscad.Civil.Point;
                }
            }
            catch (System.Exception e)
            {
                ed.WriteMessage("\nException Message is  : " + e.Message.ToString());
                return false;
            }
            return outBool;
        }

        /// <summary>
        /// Takes one point number (integer or real) and returns the Position of a civil point with
        /// that number. Returns nil when none matches, when no point entity is selected, or on any
        /// exception, which is not printed.
        /// </summary>
        [LispFunction("smGetCivilPointPosition")]
        public Point3d? smGetCivilPointPosition(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Point3d outVal = new Point3d();
            // pn_found separates "no match" from a match that lies at the origin, since outVal
            // starts as (0,0,0).
            uint pn_n = 0; bool pn_found = false;
            if (resBuf == null)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return null;
            }
            System.Array dataArray = resBuf.AsArray();
            if (dataArray.Length < 1)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return null;
            }
            if (1 < dataArray.Length)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return null;
            }
            TypedValue[] tVArray = resBuf.AsArray();
            if ((tVArray[0].TypeCode != (int)LispDataType.Int16) &&
               (tVArray[0].TypeCode != (int)LispDataType.Int32) &&
               (tVArray[0].TypeCode != (int)LispDataType.Double))
            {
                string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);
                ed.WriteMessage('\n' + "; error: bad argument type: numberp " + iStr + " ");
                return null;
            }

            Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
            Database tmpdb = tmpdoc.Database;
            // Convert.ToUInt32 rounds a real to the nearest integer, with halves going to even:
            // 7.5 looks for point 8 and 6.5 looks for point 6. This conversion runs before the try
            // block.
            pn_n = System.Convert.ToUInt32(((TypedValue)(dataArray.GetValue(0))).Value);

            try
            {
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    TypedValue[] acTypValAr = new TypedValue[1];
                    // Filters the selection by entity type name, so only civil point entities come
                    // back and not every entity in the drawing.
                    acTypValAr.SetValue(new TypedValue((int)DxfCode.Start, "BsysCvDbPoint"), 0);
                    SelectionFilter acSelFtr = new SelectionFilter(acTypValAr);
                    // SelectAll gathers matches across the whole drawing without prompting the
                    // user. The loop below then opens them one at a time until the number is
                    // found.
                    PromptSelectionResult acPmtSelRes = ed.SelectAll(acSelFtr);
                    if (acPmtSelRes.Status == PromptStatus.OK)
                    {
                        SelectionSet acSSet = acPmtSelRes.Value;
                        foreach (ObjectId accId in acSSet.GetObjectIds())
                        {
                            DBObject acEnt = acTrans.GetObject(accId, OpenMode.ForRead);
                            if (acEnt is Bricscad.Civil.Point)
                            {
                                Bricscad.Civil.Point acPoint = (Bricscad.Civil.Point)acTrans.GetObject(accId, OpenMode.ForRead);
                                // Point numbers are compared as unsigned integers. The loop stops
                                // at the first match, so if two points share a number, only the
                                // first in selection order is returned.
                                if (pn_n == acPoint.PointNumber)
                                {
                                    outVal = acPoint.Position;
                                    pn_found = true;
                                    break;//break loop
                                }
                            }
                        }
                    }
                    else
                    {
                        // An empty or failed selection shows a modal alert. The function then
                        // commits and returns nil because pn_found is still false.
                        BricscadApp.ShowAlertDialog("Number of points selected: 0");
                    }
                    acTrans.Commit();
                    if (pn_found) return outVal;
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Takes one point number and returns that point's handle as a hex string, the form
        /// smGetCivilPoint and the other handle-based functions parse. It looks the number up
        /// through the "_All points" group instead of scanning the drawing. Returns nil for number
        /// 0, when no civil point is found, or on any exception.
        /// </summary>
        [LispFunction("smGetCivilPointHnd")]
        public string smGetCivilPointHnd(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            uint pn_n = 0;
            string pnh = null;
            if (resBuf == null)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return null;
            }
            System.Array dataArray = resBuf.AsArray();
            if (dataArray.Length < 1)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return null;
            }
            if (1 < dataArray.Length)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return null;
            }
            TypedValue[] tVArray = resBuf.AsArray();
            if ((tVArray[0].TypeCode != (int)LispDataType.Int16) &&
               (tVArray[0].TypeCode != (int)LispDataType.Int32) &&
               (tVArray[0].TypeCode != (int)LispDataType.Double))
            {
                string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);
                ed.WriteMessage('\n' + "; error: bad argument type: numberp " + iStr + " ");
                return null;
            }

            Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
            Database tmpdb = tmpdoc.Database;
            pn_n = System.Convert.ToUInt32(((TypedValue)(dataArray.GetValue(0))).Value);
            // 0 is rejected before any database work, matching smGetCivilPoint, which also treats
            // point number 0 as no point.
            if (pn_n == 0) return null;

            try
            {
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {

                    ObjectId pointGroupManagerId = (tmpdb).GetCivilPointGroupManager(true);
                    PointGroupManager pMgr =
                       (PointGroupManager)acTrans.GetObject(pointGroupManagerId,
                       OpenMode.ForRead);
                    // The lookup depends entirely on the group named "_All points"; a number is
                    // found only if FindPoint on that group yields it.
                    ObjectId acAllPoints = (pMgr).Find("_All points");
                    DBObject acEnt = acTrans.GetObject(acAllPoints, OpenMode.ForRead);
                    if (acEnt is PointGroup)
                    {
                        PointGroup acOPointGroup = (PointGroup)acTrans.GetObject(acAllPoints, OpenMode.ForRead);

                        // Any failure while opening the id FindPoint returns drops to the catch,
                        // which returns nil without printing anything.
                        ObjectId FoundPointId = acOPointGroup.FindPoint(pn_n);
                        DBObject aaEnt = acTrans.GetObject(FoundPointId, OpenMode.ForRead);
                        if (aaEnt is Bricscad.Civil.Point)
                        {
                            Bricscad.Civil.Point acPoint = (Bricscad.Civil.Point)acTrans.GetObject(FoundPointId, OpenMode.ForRead);
                            // Handle.ToString gives the hexadecimal form, so handle 419 becomes
                            // "1A3". That matches the base-16 parse in the handle-based functions.
                            pnh = acPoint.Handle.ToString();
                        }
                    }

                    acTrans.Commit();
                    return pnh;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Creates a civil point from 3 to 7 arguments: number, easting, northing, then optional
        /// elevation, description, symbol style name and label style name. Returns the new point's
        /// hex handle, or nil. An elevation of -9999 and empty description or style strings are
        /// skipped, so callers can pass placeholders to reach later arguments. Exceptions while
        /// building or adding the point are not printed; the caller only sees nil.
        /// </summary>
        [LispFunction("smAddCivilPoint")]
        public string smAddCivilPoint(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            string pnh = null;
            uint pn_n = 0;
            double pn_e = 0;
            double pn_north = 0;
            double pn_elev = 0;
            string pn_d = "";
            string pn_symbol = null;
            string pn_label = null;
            if (resBuf == null)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return null;
            }
            System.Array dataArray = resBuf.AsArray();
            int DataArrayLength = dataArray.Length;
            if (DataArrayLength < 3)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return null;
            }
            if (7 < DataArrayLength)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return null;
            }

            TypedValue[] tVArray = resBuf.AsArray();
            if ((tVArray[0].TypeCode != (int)LispDataType.Int16) &&
               (tVArray[0].TypeCode != (int)LispDataType.Int32) &&
               (tVArray[0].TypeCode != (int)LispDataType.Double))
            {
                string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);
                ed.WriteMessage('\n' + "; error: bad argument type: numberp " + iStr + " ");
                return null;
            }
            if (tVArray[1].TypeCode != (int)LispDataType.Double)
            {
                string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(1))).Value);
                ed.WriteMessage('\n' + "; error: bad argument type: numberp " + iStr + " ");
                return null;
            }
            if (tVArray[2].TypeCode != (int)LispDataType.Double)
            {
                string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(2))).Value);
                ed.WriteMessage('\n' + "; error: bad argument type: numberp " + iStr + " ");
                return null;
            }

            // Only the first five arguments are type-checked. The two style names are turned into
            // text with Convert.ToString, whatever their LISP type.
            if (3 < DataArrayLength)
                if (tVArray[3].TypeCode != (int)LispDataType.Double)
                {
                    string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(3))).Value);
                    ed.WriteMessage('\n' + "; error: bad argument type: numberp " + iStr + " ");
                    return null;
                }
            if (4 < DataArrayLength)
                if (tVArray[4].TypeCode != (int)LispDataType.Text)
                {
                    string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(4))).Value);
                    ed.WriteMessage('\n' + "; error: bad argument type: stringp " + iStr + " ");
                    return null;
                }

            Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
            Database tmpdb = tmpdoc.Database;


            try
            {
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {

                    Bricscad.Civil.Point acPoint = new Bricscad.Civil.Point();
                    // Convert.ToUInt32 rounds a real half to even and throws OverflowException on
                    // a negative number. Here that happens inside the try, so a negative number
                    // gives nil.
                    pn_n = System.Convert.ToUInt32(((TypedValue)(dataArray.GetValue(0))).Value);
                    acPoint.PointNumber = pn_n;
                    pn_e = System.Convert.ToDouble(((TypedValue)(dataArray.GetValue(1))).Value);
                    acPoint.Easting = pn_e;
                    pn_north = System.Convert.ToDouble(((TypedValue)(dataArray.GetValue(2))).Value);
                    acPoint.Northing = pn_north;
                    // With only three arguments, elevation is never assigned and keeps whatever
                    // value the new point starts with.
                    if (3 < DataArrayLength)
                    {
                        pn_elev = System.Convert.ToDouble(((TypedValue)(dataArray.GetValue(3))).Value);
                        if (pn_elev != -9999) { acPoint.Elevation = pn_elev; }
                    }
                    if (4 < DataArrayLength)
                    {
                        pn_d = System.Convert.ToString(((TypedValue)(dataArray.GetValue(4))).Value);
                        if (pn_d != "")
                        {
                            acPoint.RawDescription = pn_d;
                            // The same text goes to both RawDescription and Description, unlike
                            // smSetCivilPoint, which writes only the raw description.
                            acPoint.Description = pn_d;
                        }
                    }

                    // Database defaults are applied after the coordinates and description but
                    // before the styles. The styles looked up below are therefore the last values
                    // set before Update.
                    acPoint.SetDatabaseDefaults();
                    if (5 < DataArrayLength)
                    {
                        pn_symbol = System.Convert.ToString(((TypedValue)(dataArray.GetValue(5))).Value);
                        if (pn_symbol != "")
                        {
                            // The helper runs its own transaction, nested inside acTrans, and
                            // returns ObjectId.Null for an unknown name. In that case the point
                            // keeps the symbol style it had after SetDatabaseDefaults.
                            ObjectId SymbId = smGetCivilSymbolStyleId(pn_symbol);
                            if (SymbId != ObjectId.Null)
                            {
                                acPoint.SymbolStyle = SymbId;
                            }
                        }
                    }
                    if (6 < DataArrayLength)
                    {
                        pn_label = System.Convert.ToString(((TypedValue)(dataArray.GetValue(6))).Value);
                        if (pn_label != "")
                        {
                            // An unknown label style name likewise returns ObjectId.Null and
                            // leaves the label style as it was.
                            ObjectId PointLabelId = smGetCivilPointLabelStyleId(pn_label);
                            if (PointLabelId != ObjectId.Null)
                            {
                                acPoint.LabelStyle = PointLabelId;
                            }
                        }
                    }
                    // Update is called on the finished point before it is passed to
                    // Utils.AddToModelSpace. The handle is read only after that call.
                    acPoint.Update();
                    //AppendEntity
                    Utils.AddToModelSpace(acPoint);
                    pnh = acPoint.Handle.ToString();
                    // The commit comes after the handle is read. If the commit throws, the catch
                    // returns nil even though a handle was already captured.
                    acTrans.Commit();
                }
            }
            catch
            {
                return null;
            }
            return pnh;
        }

        /// <summary>
        /// Takes one handle string and calls ResetLabel on that civil point. Returns true only when
        /// the handle named a civil point and the transaction committed. Returns false otherwise,
        /// printing the exception message when one was caught.
        /// </summary>
        [LispFunction("smCivilPointResetLabel")]
        public bool smCivilPointResetLabel(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return false;
            }
            System.Array dataArray = resBuf.AsArray();
            if (dataArray.Length < 1)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return false;
            }
            if (1 < dataArray.Length)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return false;
            }
            TypedValue[] tVArray = resBuf.AsArray();
            if (tVArray[0].TypeCode != (int)LispDataType.Text)
            {
                string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);
                ed.WriteMessage('\n' + "; error: bad argument type: stringp " + iStr + " ");
                return false;
            }

            Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
            Database tmpdb = tmpdoc.Database;

            bool outBool = false;
            string vpn = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);

            try
            {
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long pnb = System.Convert.ToInt64(vpn, 16);
                    Handle pnh = new Handle(pnb);
                    ObjectId accId = tmpdb.GetObjectId(false, pnh, 0);
                    DBObject acEnt = acTrans.GetObject(accId, OpenMode.ForRead);
                    if (acEnt is Bricscad.Civil.Point)
                    {
                        // Reopened for write only after the read-only type test, so ResetLabel is
                        // never attempted on another object type.
                        Bricscad.Civil.Point acPoint = (Bricscad.Civil.Point)acTrans.GetObject(accId, OpenMode.ForWrite);
                        acPoint.ResetLabel();
                        outBool = true;
                    }
                    acTrans.Commit();
                }
            }
            catch (System.Exception e)
            {
                ed.WriteMessage("\nException Message is  : " + e.Message.ToString());
                return false;
            }

            return outBool;
        }



        /// <summary>
        /// Takes exactly a handle string and a real, and writes the real to the point's
        /// LabelRotation as given, with no conversion here. Returns true when the handle named a
        /// civil point. Returns false on bad arguments, on another object type, or on any
        /// exception, which is not printed.
        /// </summary>
        [LispFunction("smSetCivilPointLabelRotation")]

        public bool smSetCivilPointLabelRotation(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            bool outBool = false;
            if (resBuf == null)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return false;
            }
            System.Array dataArray = resBuf.AsArray();
            int DataArrayLength = dataArray.Length;
            if (DataArrayLength < 2)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return false;
            }
            if (2 < DataArrayLength)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return false;
            }
            TypedValue[] tVArray = resBuf.AsArray();
            if (tVArray[0].TypeCode != (int)LispDataType.Text)
            {
                string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);
                ed.WriteMessage('\n' + "; error: bad argument type: stringp " + iStr + " ");
                return false;
            }
            // An integer rotation such as 0 is rejected; callers must pass a real such as 0.0.
            if (tVArray[1].TypeCode != (int)LispDataType.Double)
            {
                string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(1))).Value);
                ed.WriteMessage('\n' + "; error: bad argument type: numberp " + iStr + " ");
                return false;
            }

            Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
            Database tmpdb = tmpdoc.Database;

            string vpn = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);

            try
            {
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long pnb = System.Convert.ToInt64(vpn, 16);
                    double labrot = 0.0;
                    Handle pnh = new Handle(pnb);
                    ObjectId accId = tmpdb.GetObjectId(false, pnh, 0);
                    DBObject acEnt = acTrans.GetObject(accId, OpenMode.ForRead);
                    if (acEnt is Bricscad.Civil.Point)
                    {
                        Bricscad.Civil.Point acPoint = (Bricscad.Civil.Point)acTrans.GetObject(accId, OpenMode.ForWrite);
                        labrot = System.Convert.ToDouble(((TypedValue)(dataArray.GetValue(1))).Value);
                        acPoint.LabelRotation = labrot;
                    }
                    acTrans.Commit();
                    outBool = acEnt is Bricscad.Civil.Point;
                }
            }
            catch
            {
                return false;
            }
            return outBool;
        }

        /// <summary>
        /// Takes no arguments and returns the manager's ElementCount as an int. Any argument, or
        /// any exception, yields 0, so a result of 0 does not prove the drawing has no point
        /// groups.
        /// </summary>
        [LispFunction("smGetPointGroupNumber")]
        public int smGetPointGroupNumber(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            int outValue = 0;
            // This function treats any non-null buffer as too many arguments, since a call with no
            // arguments arrives as null.
            if (resBuf != null)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return outValue;
            }
            else
            {
                uint pnb = 0;
                Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
                Database tmpdb = tmpdoc.Database;
                try
                {
                    using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        ObjectId pointGroupManagerId = (tmpdb).GetCivilPointGroupManager(true);
                        PointGroupManager pMgr =
                           (PointGroupManager)acTrans.GetObject(pointGroupManagerId,
                           OpenMode.ForRead);
                        pnb = pMgr.ElementCount;
                        // The unsigned count is cast to int for the LISP integer result.
                        outValue = (int)pnb;
                        acTrans.Commit();
                    }
                    return outValue;
                }
                catch
                {
                    return outValue;
                }
            }

        }

        /// <summary>
        /// Takes no arguments and returns a list of the point group names, in the order the
        /// manager's Names yields them. With no groups the list is empty; any exception gives nil.
        /// </summary>
        [LispFunction("smGetPointGroupList")]
        public ResultBuffer smGetPointGroupList(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            if (resBuf != null)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return null;
            }
            else
            {
                // Built before the transaction starts. On an exception it is dropped and nil is
                // returned, so a partly filled list never reaches LISP.
                ResultBuffer outBuff = new ResultBuffer();
                
                Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
                Database tmpdb = tmpdoc.Database;
                try
                {
                    using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        ObjectId pointGroupManagerId = (tmpdb).GetCivilPointGroupManager(true);
                        PointGroupManager pMgr =
                           (PointGroupManager)acTrans.GetObject(pointGroupManagerId,
                           OpenMode.ForRead);
                        System.Collections.Generic.IEnumerable<string> PointGroupsNames = pMgr.Names;
                        outBuff.Add(new TypedValue((int)LispDataType.ListBegin));
                        foreach (string name in PointGroupsNames)
                        {
                            outBuff.Add(new TypedValue((int)LispDataType.Text, name));
                        }
                        outBuff.Add(new TypedValue((int)LispDataType.ListEnd));
                        acTrans.Commit();
                    }
                    return outBuff;
                }
                catch
                {
                    return null;
                }
            }

        }

        /// <summary>
        /// Takes one group name and returns the hex handle of the group with that exact,
        /// case-sensitive name. It creates the group only when none exists, so repeated calls with
        /// the same name return the same handle instead of making duplicates.
        /// </summary>
        [LispFunction("smCreatePointGroup")]
        public string smCreatePointGroup(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            string pnh = null;

            if (resBuf == null)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return null;
            }
            System.Array dataArray = resBuf.AsArray();
            int DataArrayLength = dataArray.Length;
            if (1 < DataArrayLength) { ed.WriteMessage('\n' + "; error: too many arguments " + ""); return null; }
            TypedValue[] tVArray = resBuf.AsArray();
            if (tVArray[0].TypeCode != (int)LispDataType.Text)
            {
                string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);
                ed.WriteMessage('\n' + "; error: bad argument type: stringp " + iStr + " ");
                return null;
            }

            Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
            Database tmpdb = tmpdoc.Database;

            string vpn = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);
            try
            {
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    ObjectId pointGroupManagerId = (tmpdb).GetCivilPointGroupManager(true);
                    PointGroupManager pMgr =
                    (PointGroupManager)acTrans.GetObject(pointGroupManagerId,
                    OpenMode.ForWrite);
                    // Every id in the manager is opened and tested, since only PointGroup objects
                    // carry a Name to compare.
                    ObjectIdCollection objIds = pMgr.Ids;
                    foreach (ObjectId objId in objIds)
                    {
                        DBObject objectInDb = acTrans.GetObject(objId, OpenMode.ForRead);
                        if (objectInDb is PointGroup)
                        {
                            PointGroup PG = (PointGroup)acTrans.GetObject(objId,
                            OpenMode.ForRead);
                            string PointGroupName = PG.Name;
                            // The loop does not break, so if several groups share the name, the
                            // handle of the last one in Ids is kept.
                            if (PointGroupName == vpn)
                            {
                                pnh = PG.Handle.ToString();
                            }
                        }
                    }
                    if (pnh == null)
                    {
                        // The manager was opened for write above so that Create can add the group.
                        // The new group's handle is read before the commit.
                        ObjectId accId = pMgr.Create(vpn);
                        PointGroup PG = (PointGroup)acTrans.GetObject(accId, OpenMode.ForRead);
                        pnh = PG.Handle.ToString();
                    }
                    acTrans.Commit();
                }
                return pnh;
            }
            catch
            {
                // On an exception this returns whatever handle had been found so far, which may be
                // null or the handle of an existing group.
                return pnh;
            }
        }

        /// <summary>
        /// Takes a group name and a string, and stores the string as that group's IncludeNumbers,
        /// creating the group when none has the name. Returns true once the value is set and
        /// committed. Returns false on bad arguments or on any exception, which is not printed.
        /// </summary>
        [LispFunction("smAddPointGroupIncludedPointNumbers")]
        public bool smAddPointGroupIncludedPointNumbers(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            bool outBool = false;
            if (resBuf == null)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return outBool;
            }
            System.Array dataArray = resBuf.AsArray();
            int DataArrayLength = dataArray.Length;
            if (DataArrayLength < 2)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return outBool;
            }
            if (2 < DataArrayLength)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return outBool;
            }
            TypedValue[] tVArray = resBuf.AsArray();
            if (tVArray[0].TypeCode != (int)LispDataType.Text)
            {
                string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);
                ed.WriteMessage('\n' + "; error: bad argument type: stringp " + iStr + " ");
                return outBool;
            }
            if (tVArray[1].TypeCode != (int)LispDataType.Text)
            {
                string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(1))).Value);
                ed.WriteMessage('\n' + "; error: bad argument type: stringp " + iStr + " ");
                return outBool;
            }
            string vpn = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);
            string vpn_n = System.Convert.ToString(((TypedValue)(dataArray.GetValue(1))).Value);

            Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
            Database tmpdb = tmpdoc.Database;

            try
            {
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    ObjectId pointGroupManagerId = (tmpdb).GetCivilPointGroupManager(true);
                    PointGroupManager pMgr =
                    (PointGroupManager)acTrans.GetObject(pointGroupManagerId,
                    OpenMode.ForWrite);
                    ObjectIdCollection objIds = pMgr.Ids;
                    foreach (ObjectId objId in objIds)
                    {
                        // Every group is opened for write before its name is known, including
                        // groups that will not match.
                        DBObject objectInDb = acTrans.GetObject(objId, OpenMode.ForWrite);
                        if (objectInDb is PointGroup)
                        {
                            PointGroup PG = (PointGroup)acTrans.GetObject(objId,
                            OpenMode.ForWrite);
                            string PointGroupName = PG.Name;
                            // Every group with the exact name gets the new IncludeNumbers value,
                            // and setting outBool skips the creation branch below.
                            if (PointGroupName == vpn)
                            {
                                Handle pnh = PG.Handle;
                                // The text replaces any earlier IncludeNumbers value. It is passed
                                // through unchanged; this function does not parse it.
                                PG.IncludeNumbers = vpn_n;
                                outBool = true;
                            }
                        }
                    }
                    // Reached only when no group matched, so this function never creates a second
                    // group under a name that already exists.
                    if (!outBool)
                    {
                        ObjectId accId = pMgr.Create(vpn);
                        PointGroup PG = (PointGroup)acTrans.GetObject(accId, OpenMode.ForWrite);
                        PG.IncludeNumbers = vpn_n;
                        outBool = true;
                    }
                    acTrans.Commit();
                }
                return outBool;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Takes no arguments and returns one entry per point group. Each entry is a two-item list
        /// of the group name and either nil or a list of its point numbers as reals, e.g. (("_All
        /// points" (1.0 2.0)) ("Empty" nil)). Exceptions are printed and give nil.
        /// </summary>
        [LispFunction("smGetPointGroupAndNumbers")]
        public ResultBuffer smGetPointGroupAndNumbers(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            if (resBuf != null)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return null;
            }
            else
            {
                ResultBuffer outBuff = new ResultBuffer();
                Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
                Database tmpdb = tmpdoc.Database;
                try
                {
                    using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        ObjectId pointGroupManagerId = (tmpdb).GetCivilPointGroupManager(true);
                        PointGroupManager pMgr =
                           (PointGroupManager)acTrans.GetObject(pointGroupManagerId,
                           OpenMode.ForRead);
                        ObjectIdCollection objIds = pMgr.Ids;
                        outBuff.Add(new TypedValue((int)LispDataType.ListBegin));
                        foreach (ObjectId objId in objIds)
                        {
                            DBObject acDBEnt = acTrans.GetObject(objId, OpenMode.ForRead);
                            if (acDBEnt is PointGroup)
                            {
                                PointGroup PG = (PointGroup)acTrans.GetObject(objId,
                                OpenMode.ForRead);
                                string PointGroupName = PG.Name;
                                outBuff.Add(new TypedValue((int)LispDataType.ListBegin));
                                outBuff.Add(new TypedValue((int)LispDataType.Text, PointGroupName));
                                uint PGNC = PG.PointCount;
                                // An empty group gets an explicit Nil item, so every entry keeps
                                // its two elements, name then numbers.
                                if (PGNC == 0)
                                {
                                    outBuff.Add(new TypedValue((int)LispDataType.Nil));
                                }
                                else
                                {
                                    ObjectIdCollection objIds_2 = PG.Points;
                                    outBuff.Add(new TypedValue((int)LispDataType.ListBegin));
                                    foreach (ObjectId objId_2 in objIds_2)
                                    {
                                        // acDBEnt is reused for each member. Only members that are
                                        // civil points add a number, so the inner list can be
                                        // shorter than PointCount.
                                        acDBEnt = acTrans.GetObject(objId_2, OpenMode.ForRead);
                                        if (acDBEnt is Bricscad.Civil.Point)
                                        {
                                            Bricscad.Civil.Point acPoint = (Bricscad.Civil.Point)acTrans.GetObject(objId_2, OpenMode.ForRead);
                                            double pnn = acPoint.PointNumber;
                                            outBuff.Add(new TypedValue((int)LispDataType.Double, pnn));
                                        }
                                    }
                                    outBuff.Add(new TypedValue((int)LispDataType.ListEnd));
                                }
                                outBuff.Add(new TypedValue((int)LispDataType.ListEnd));
                            }
                        }
                        outBuff.Add(new TypedValue((int)LispDataType.ListEnd));
                        acTrans.Commit();
                    }                    
                    return outBuff;
                }
                catch (System.Exception e)
                {
                    ed.WriteMessage("\nException Message is  : " + e.Message.ToString());
                    return null;
                }
            }
        }

        /// <summary>
        /// Takes no arguments and returns, as reals, the numbers of the points listed in the "_All
        /// points" group. Returns nil when that group is empty, or on an exception, whose message
        /// is printed.
        /// </summary>
        [LispFunction("smGetPointNumbers")]
        public ResultBuffer smGetPointNumbers(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            if (resBuf != null)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return null;
            }
            else
            {
                ResultBuffer outBuff = new ResultBuffer();
                Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
                Database tmpdb = tmpdoc.Database;
                try
                {
                    using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        ObjectId pointGroupManagerId = (tmpdb).GetCivilPointGroupManager(true);
                        PointGroupManager pMgr =
                           (PointGroupManager)acTrans.GetObject(pointGroupManagerId,
                           OpenMode.ForRead);
                        ObjectId acAllPoints = (pMgr).Find("_All points");
                        DBObject acEnt = acTrans.GetObject(acAllPoints, OpenMode.ForRead);
                        if (acEnt is PointGroup)
                        {
                            PointGroup acOPointGroup = (PointGroup)acTrans.GetObject(acAllPoints, OpenMode.ForRead);
                            // When the group is empty, nil is returned from inside the using
                            // block. The transaction is then disposed without a commit, which
                            // loses nothing because it only read.
                            if (0 < acOPointGroup.PointCount)
                            {
                                outBuff.Add(new TypedValue((int)LispDataType.ListBegin));
                                ObjectIdCollection objIds = acOPointGroup.Points;
                                foreach (ObjectId acObjId in objIds)
                                {
                                    acEnt = acTrans.GetObject(acObjId, OpenMode.ForRead);
                                    if (acEnt is Bricscad.Civil.Point)
                                    {
                                        Bricscad.Civil.Point acPoint = (Bricscad.Civil.Point)acTrans.GetObject(acObjId, OpenMode.ForRead);
                                        double pnn = acPoint.PointNumber;
                                        outBuff.Add(new TypedValue((int)LispDataType.Double, pnn));
                                    }
                                }
                                outBuff.Add(new TypedValue((int)LispDataType.ListEnd));
                            }
                            else
                            {
                                return null;
                            }
                        }
                        acTrans.Commit();
                    }
                    // If the found object is not a PointGroup, outBuff holds no items at all, not
                    // even list markers.
                    return outBuff;
                }
                catch (System.Exception e)
                {
                    ed.WriteMessage("\nException Message is  : " + e.Message.ToString());
                    return null;
                }
            }
        }

        /// <summary>
        /// Takes no arguments and returns the PointCount of the "_All points" group as a real.
        /// Returns 0 when that group is empty or the found object is not a PointGroup, and nil when
        /// an argument is given or an exception occurs.
        /// </summary>
        [LispFunction("smGetPointCount")]
        public double? smGetPointCount(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
            Database tmpdb = tmpdoc.Database;
            double outValue=0;
            if (resBuf != null)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return null;
            }
            else
            {


                try
                {
                    using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        ObjectId pointGroupManagerId = (tmpdb).GetCivilPointGroupManager(true);
                        PointGroupManager pMgr =
                           (PointGroupManager)acTrans.GetObject(pointGroupManagerId,
                           OpenMode.ForRead);
                        ObjectId acAllPoints = (pMgr).Find("_All points");
                        DBObject acEnt = acTrans.GetObject(acAllPoints, OpenMode.ForRead);
                        if (acEnt is PointGroup)
                        {
                            PointGroup acOPointGroup = (PointGroup)acTrans.GetObject(acAllPoints, OpenMode.ForRead);                            
                            // The guard only skips the assignment when the count is 0, which
                            // leaves outValue at its initial 0 anyway.
                            if (0 < acOPointGroup.PointCount)
                            {
                                outValue = acOPointGroup.PointCount;
                            }                          
                        }
                        acTrans.Commit();                        
                    }        
                    return outValue;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Takes no arguments and returns the manager's NextPointNumber as a real. Any argument or
        /// exception returns 1, the starting value of pnb, so a failure cannot be told apart from a
        /// real next number of 1.
        /// </summary>
        [LispFunction("smGetNextPointNumber")]
        public double smGetNextPointNumber(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
            Database tmpdb = tmpdoc.Database;
            uint pnb = 1;
            double outValue = pnb;
            if (resBuf != null)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return pnb;
            }
            else
            {

                try
                {
                    using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        ObjectId pointGroupManagerId = (tmpdb).GetCivilPointGroupManager(true);
                        PointGroupManager pMgr =
                           (PointGroupManager)acTrans.GetObject(pointGroupManagerId,
                           OpenMode.ForRead);

                        // Only reads NextPointNumber; smSetNextPointNumber is the function that
                        // writes it.
                        pnb = pMgr.NextPointNumber;
                        outValue = pnb;
                        acTrans.Commit();
                    }
                    return outValue;
                }
                catch
                {
                    return outValue;
                }
            }
        }

        /// <summary>
        /// Takes one number (integer or real), stores it as the manager's NextPointNumber, and
        /// returns the stored value as a real. Returns nil on bad arguments or on any exception.
        /// </summary>
        [LispFunction("smSetNextPointNumber")]
        public double? smSetNextPointNumber(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
            Database tmpdb = tmpdoc.Database;
            uint pnb = 1;
            // outValue starts at 1, but every failure path returns nil, so a number is returned
            // only after a successful write.
            double outValue = pnb;
            if (resBuf == null)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return null;
            }
            System.Array dataArray = resBuf.AsArray();
            if (dataArray.Length < 1)
            {
                ed.WriteMessage('\n' + "; error: too few arguments " + "");
                return null;
            }
            if (1 < dataArray.Length)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return null;
            }
            TypedValue[] tVArray = resBuf.AsArray();
            if ((tVArray[0].TypeCode != (int)LispDataType.Int16) &&
               (tVArray[0].TypeCode != (int)LispDataType.Int32) &&
               (tVArray[0].TypeCode != (int)LispDataType.Double))
            {
                string iStr = System.Convert.ToString(((TypedValue)(dataArray.GetValue(0))).Value);
                ed.WriteMessage('\n' + "; error: bad argument type: numberp: " + iStr + " ");
                return null;
            }
            try
            {
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    ObjectId pointGroupManagerId = (tmpdb).GetCivilPointGroupManager(true);
                    PointGroupManager pMgr =
                       (PointGroupManager)acTrans.GetObject(pointGroupManagerId,
                       OpenMode.ForWrite);
                    // Reals are rounded half to even by Convert.ToUInt32, so 12.5 stores 12 and
                    // 13.5 stores 14, and the rounded value is what is returned. A negative number
                    // throws OverflowException inside the try and gives nil.
                    pnb = System.Convert.ToUInt32(((TypedValue)(dataArray.GetValue(0))).Value);
                    pMgr.NextPointNumber = pnb;
                    outValue = pnb;                    
                    acTrans.Commit();
                }
                return outValue;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Takes no arguments and returns the names from the symbol style manager as a list; these
        /// are the names smAddCivilPoint accepts as its sixth argument. Returns nil on any
        /// exception.
        /// </summary>
        [LispFunction("smGetCivilSymbolStyleList")]
        public ResultBuffer smGetCivilSymbolStyleList(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            if (resBuf != null)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return null;
            }
            else
            {
                ResultBuffer outBuff = new ResultBuffer();

                Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
                Database tmpdb = tmpdoc.Database;
                try
                {
                    using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        ObjectId SymbolStyleManagerId = (tmpdb).GetCivilSymbolStylesManager(true);
                        StyleManager SSMgr =
                           (StyleManager)acTrans.GetObject(SymbolStyleManagerId,
                           OpenMode.ForRead);
                        System.Collections.Generic.IEnumerable<string> SymbolStyleNames = SSMgr.Names;
                        outBuff.Add(new TypedValue((int)LispDataType.ListBegin));
                        foreach (string name in SymbolStyleNames)
                        {
                            outBuff.Add(new TypedValue((int)LispDataType.Text, name));
                        }
                        outBuff.Add(new TypedValue((int)LispDataType.ListEnd));
                        acTrans.Commit();
                    }
                    return outBuff;
                }
                catch
                {
                    return null;
                }
            }

        }

        /// <summary>
        /// Same shape as smGetCivilSymbolStyleList, but reads the point label style manager, whose
        /// names fit smAddCivilPoint's seventh argument.
        /// </summary>
        [LispFunction("smGetCivilPointLabelStyleList")]
        public ResultBuffer smGetCivilPointLabelStyleList(ResultBuffer resBuf)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            if (resBuf != null)
            {
                ed.WriteMessage('\n' + "; error: too many arguments " + "");
                return null;
            }
            else
            {
                ResultBuffer outBuff = new ResultBuffer();

                Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
                Database tmpdb = tmpdoc.Database;
                try
                {
                    using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        ObjectId PointLabelStyleManagerId = (tmpdb).GetCivilPointLabelStylesManager(true);
                        StyleManager SSMgr =
                           (StyleManager)acTrans.GetObject(PointLabelStyleManagerId,
                           OpenMode.ForRead);
                        System.Collections.Generic.IEnumerable<string> PointLabelStyleNames = SSMgr.Names;
                        outBuff.Add(new TypedValue((int)LispDataType.ListBegin));
                        foreach (string name in PointLabelStyleNames)
                        {
                            outBuff.Add(new TypedValue((int)LispDataType.Text, name));
                        }
                        outBuff.Add(new TypedValue((int)LispDataType.ListEnd));
                        acTrans.Commit();
                    }
                    return outBuff;
                }
                catch
                {
                    return null;
                }
            }

        }

        /// <summary>
        /// Not a LISP function. Resolves a symbol style name to its ObjectId for smAddCivilPoint,
        /// returning ObjectId.Null when the name is unknown or anything throws, so the caller's
        /// single null test covers both cases.
        /// </summary>
        public ObjectId smGetCivilSymbolStyleId(string name)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;            
            ObjectId outId = new ObjectId();
            Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
            Database tmpdb = tmpdoc.Database;
            try
            {
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    ObjectId SymbolStyleManagerId = (tmpdb).GetCivilSymbolStylesManager(true);
                    StyleManager SSMgr =
                       (StyleManager)acTrans.GetObject(SymbolStyleManagerId,
                       OpenMode.ForRead);
                    // Has is checked before Find, so an unknown name simply leaves outId at its
                    // default value.
                    if (SSMgr.Has(name))
                    {
                        outId= SSMgr.Find(name);
                    }
                    acTrans.Commit();
                }
                return outId;
            }
            catch
            {
                return outId;                
            }
        }

        /// <summary>
        /// Label style counterpart of smGetCivilSymbolStyleId, with the same ObjectId.Null result
        /// for a missing name or an exception.
        /// </summary>
        public ObjectId smGetCivilPointLabelStyleId(string name)
        {
            Document doc = BricscadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            ObjectId outId = new ObjectId();
            Document tmpdoc = BricscadApp.DocumentManager.MdiActiveDocument;
            Database tmpdb = tmpdoc.Database;
            try
            {
                // When called from smAddCivilPoint, this transaction starts while the caller's is
                // still open and so is nested within it. It only reads, so its commit changes
                // nothing in the drawing.
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    ObjectId PointLabelStyleManagerId = (tmpdb).GetCivilPointLabelStylesManager(true);
                    StyleManager SSMgr =
                       (StyleManager)acTrans.GetObject(PointLabelStyleManagerId,
                       OpenMode.ForRead);
                    if (SSMgr.Has(name))
                    {
                        outId = SSMgr.Find(name);
                    }
                    acTrans.Commit();
                }
                return outId;
            }
            catch
            {
                return outId;
            }
        }

    }
}
