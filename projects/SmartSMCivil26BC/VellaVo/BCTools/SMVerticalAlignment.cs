/*
 * Exposes LISP-callable functions that read or change vertical alignment view objects in the
 * active drawing, each picked by a hexadecimal handle string passed from LISP. Every function
 * follows the same path: check the argument count and types, print a LISP-style error and return
 * nil or false on a mismatch, parse the handle into an ObjectId, open it in a transaction, act
 * only when the object is an AlignmentViewVertical, commit, then pack the result into a
 * ResultBuffer, string or bool. Any exception inside the try block is printed to the command line
 * and turned into nil or false. The functions share no state, so LISP code may call them in any
 * order.
 */
using System;

using Bricscad.Runtime;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Bricscad.Windows;

using Teigha.Geometry;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Teigha.GraphicsInterface;

using BrxDb = Teigha.DatabaseServices;
using BrxRx = Teigha.Runtime;

namespace VellaVo.BCTools
{
    /// <summary>
    /// Holds the LISP entry points only; each method reads everything it needs from its own
    /// arguments and the active document.
    /// </summary>
    public class SMVerticalAlignment
    {
        
        /// <summary>
        /// Takes one argument, the view's handle string, and returns the LISP list (name
        /// description), or nil when the object is not a vertical alignment view or its name is
        /// empty.
        /// </summary>
        [LispFunctionAttribute(
         "smGetVAAlignmentViewName")]
        public ResultBuffer smGetVAAlignmentViewName(ResultBuffer resBuf)  //give handle -> get view name and description
        {
            // All messages go to the active document's command line; the "; error:" text follows
            // LISP's own error format.
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            
            // A LISP call with no arguments arrives as a null buffer, so this is the zero-argument
            // case.
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            // Used for the count and for reading values; param below holds the same TypedValues
            // with typed access to TypeCode.
            System.Array array = (System.Array)resBuf.AsArray();

            // Exactly one argument is accepted; both fewer and more return nil after the message.
            if (array.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else if (array.Length > 1)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;

            }

            TypedValue[] param = resBuf.AsArray();
            //param[0] == handle
            if (param[0].TypeCode != (int)LispDataType.Text)
            {
                // The offending value is echoed as text so the LISP user sees what was passed
                // instead of a string.
                string value = Convert.ToString(((TypedValue)array.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + value + " ");
                return null;
            }

            //get handle string
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // The handle is expected as hex text, the form LISP gets from an entity's handle, for
            // example "2A3".
            string handleStr = Convert.ToString(((TypedValue)array.GetValue(0)).Value);
            try
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Base-16 parse: "2A3" gives 675; text that is not valid hex throws, and the
                    // catch below prints it and returns nil.
                    long nHandle = Convert.ToInt64(handleStr, 16);
                    string viewName="";
                    string description="";
                    Handle handle = new Handle(nHandle);
                    // createIfNotFound is false, so a handle that names no object throws rather
                    // than yielding a new id, ending in the catch.
                    ObjectId objId = db.GetObjectId(false, handle, 0);
                    DBObject ent = trans.GetObject(objId, OpenMode.ForRead);
                    // Any other object type leaves viewName empty, which makes the function return
                    // nil further down.
                    if (ent is Bricscad.Civil.AlignmentViewVertical)
                    {
                        Bricscad.Civil.AlignmentViewVertical ava = (Bricscad.Civil.AlignmentViewVertical)trans.GetObject(objId, OpenMode.ForRead);
                        viewName = ava.Name;
                        description = ava.Description;
                    }
                    // Committed even though nothing was written, so the read-only transaction ends
                    // normally before it is disposed.
                    trans.Commit();

                    // An unnamed view and a non-view object both give nil, so the caller cannot
                    // tell the two apart from the result.
                    if (viewName == "" || viewName == null)
                        return null;

                    // The ListBegin and ListEnd markers make LISP receive one list of two strings
                    // rather than two separate values.
                    ResultBuffer newRBa = new ResultBuffer();
                    newRBa.Add(new TypedValue((int)LispDataType.ListBegin));
                    newRBa.Add(new TypedValue((int)LispDataType.Text, viewName));
                    newRBa.Add(new TypedValue((int)LispDataType.Text, description));
                    newRBa.Add(new TypedValue((int)LispDataType.ListEnd));


                    return newRBa;
                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return null;
            }

        }



        /// <summary>
        /// Takes two strings, the view's handle and its new name, renames the view and returns the
        /// new name, or nil when the object is not a vertical alignment view or an error occurs.
        /// </summary>
        [LispFunctionAttribute(
         "smSetVAAlignmentViewName")]
        public ResultBuffer smSetVAAlignmentViewName(ResultBuffer resBuf)
       
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            string newDescription = null;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            System.Array array = (System.Array)resBuf.AsArray();

            // Exactly two arguments are accepted, and both must be strings as checked below.
            if (array.Length < 2)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else if (array.Length > 2)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;

            }

            TypedValue[] param = resBuf.AsArray();
            //param[0] == Handle
            if (param[0].TypeCode != (int)LispDataType.Text)
            {
                string value = Convert.ToString(((TypedValue)array.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + value + " ");
                return null;

            }
            //param[1] == name
            if (param[1].TypeCode != (int)LispDataType.Text)
            {
                string value = Convert.ToString(((TypedValue)array.GetValue(1)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + value + " ");
                return null;

            }


            //get handle string
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            string handleStr = Convert.ToString(((TypedValue)array.GetValue(0)).Value);
            // The new name is taken as given, without any check for empty text.
            string newName = Convert.ToString(((TypedValue)array.GetValue(1)).Value);

            try
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long nHandle = Convert.ToInt64(handleStr, 16);
                    Handle handle = new Handle(nHandle);
                    ObjectId objId = db.GetObjectId(false, handle, 0);
                    DBObject ent = trans.GetObject(objId, OpenMode.ForRead);
                    if (ent is Bricscad.Civil.AlignmentViewVertical)
                    {
                        // Reopened for write so the Name assignment is allowed; the change is kept
                        // only because Commit runs afterwards.
                        Bricscad.Civil.AlignmentViewVertical ava = (Bricscad.Civil.AlignmentViewVertical)trans.GetObject(objId, OpenMode.ForWrite);
                        ava.Name = newName;
                        if (newDescription != null)
                        {
                            ava.Description = newDescription;
                        }
                    }
                    // Commit also runs when the object was not a view, in which case nothing was
                    // changed.
                    trans.Commit();

                    ResultBuffer newRBa = new ResultBuffer();
                    newRBa.Add(new TypedValue((int)LispDataType.Text, newName));
                    // The type test is repeated here so that a non-view object yields nil even
                    // though the transaction completed.
                    return ent is Bricscad.Civil.AlignmentViewVertical ? newRBa : null;
                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return null;
            }

        }


        /// <summary>
        /// Takes the handle string of a vertical alignment view and returns, as a hex string, the
        /// handle of the horizontal alignment it is based on.
        /// </summary>
        [LispFunctionAttribute(
         "smGetVAAlignmentViewHandle")]
        public string smGetVAAlignmentViewHandle(ResultBuffer resBuf)  //give view handle -> get horizontal alignment handle
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            System.Array array = (System.Array)resBuf.AsArray();

            if (array.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else if (array.Length > 1)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;

            }

            TypedValue[] param = resBuf.AsArray();
            //param[0] == handle
            if (param[0].TypeCode != (int)LispDataType.Text)
            {
                string value = Convert.ToString(((TypedValue)array.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + value + " ");
                return null;
            }

            //get handle string
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            string handleStr = Convert.ToString(((TypedValue)array.GetValue(0)).Value);
            try
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long nHandle = Convert.ToInt64(handleStr, 16);
                    Handle handle = new Handle(nHandle);
                    // Keeps its default value when the object is not a view, and that value's
                    // string form is still returned instead of nil.
                    Handle retHandle = new Handle();
                    ObjectId vobjId = db.GetObjectId(false, handle, 0);
                    DBObject ent = trans.GetObject(vobjId, OpenMode.ForRead);
                    if (ent is Bricscad.Civil.AlignmentViewVertical)
                    {
                        Bricscad.Civil.AlignmentViewVertical ava = (Bricscad.Civil.AlignmentViewVertical)trans.GetObject(vobjId, OpenMode.ForRead);
                        // The view stores an ObjectId of its base alignment; an id that cannot be
                        // opened, or an object that is not an AlignmentHorizontal, throws at the
                        // next line and the catch returns nil.
                        ObjectId hobjId = ava.BaseHorizontalAlignment;
                        
                        Bricscad.Civil.AlignmentHorizontal alg = (Bricscad.Civil.AlignmentHorizontal)trans.GetObject(hobjId, OpenMode.ForRead);
                        retHandle = alg.Handle;
                    }
                    trans.Commit();

                    // The handle text comes back in the same hex form this class parses as input,
                    // so it can be fed straight to the other functions.
                    return retHandle.ToString();
                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return null;
            }

        }


        /// <summary>
        /// Takes one view handle and returns a twelve-element list describing the view's station
        /// range, elevation range, scales, drawing extents, name, description and base alignment
        /// handle, or nil when the object is not a vertical alignment view.
        /// </summary>
        [LispFunctionAttribute(
        "smGetVAAlignmentViewData")]
        public ResultBuffer smGetVAAlignmentViewData(ResultBuffer resBuf)  //give handle -> get alignment view data
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            System.Array array = (System.Array)resBuf.AsArray();

            if (array.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else if (array.Length > 1)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;

            }

            TypedValue[] param = resBuf.AsArray();
            //param[0] == handle
            if (param[0].TypeCode != (int)LispDataType.Text)
            {
                string value = Convert.ToString(((TypedValue)array.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + value + " ");
                return null;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handleStr = Convert.ToString(((TypedValue)array.GetValue(0)).Value);

            try
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    
                    long nHandle = Convert.ToInt64(handleStr, 16);
                    Handle handle = new Handle(nHandle);
                    ObjectId vobjId = db.GetObjectId(false, handle, 0);
                    DBObject ent = trans.GetObject(vobjId, OpenMode.ForRead);
                    string viewName = "";
                    string viewDescription = "";
                    double spos = 0.0;
                    double fpos = 0.0;
                    double baseMins = 0.0;
                    double baseMaxs = 0.0;
                    double hScale = 0.0;
                    double vScale = 0.0;
                    double height  = 0.0;
                    Point3d minPoints = new Point3d();
                    Point3d maxPoints = new Point3d();
                    int gPos = 0;

                    // Doubles as the "view found" flag: it stays Null unless the type test below
                    // succeeds.
                    ObjectId viewObjId = ObjectId.Null;
                    string hHandle = "";
                    if (ent is Bricscad.Civil.AlignmentViewVertical)
                    {
                        Bricscad.Civil.AlignmentViewVertical ava = (Bricscad.Civil.AlignmentViewVertical)trans.GetObject(vobjId, OpenMode.ForRead);
                        ObjectId hobjId = ava.BaseHorizontalAlignment;

                        // The base alignment is opened only to supply a fallback end station when
                        // the view has no length of its own.
                        Bricscad.Civil.AlignmentHorizontal alg = (Bricscad.Civil.AlignmentHorizontal)trans.GetObject(hobjId, OpenMode.ForRead);
                        viewName = ava.Name;
                        viewDescription = ava.Description;
                        vScale = ava.VerticalScale;
                        hScale = ava.HorizontalScale;

                        // The start station is always reported as 0.
                        spos = 0.0;
                        // A zero view length means the view spans the whole alignment: with
                        // ava.Length 0 and alg.Length 850, fpos becomes 850.
                        if(0.0 == ava.Length)
                            fpos = alg.Length;
                        else
                            fpos = ava.Length;

                        baseMins = ava.BaseElevation;
                        height = ava.Height;
                        // The top elevation is derived from the drawn height divided by the
                        // vertical scale: base 100, height 50 and vScale 10 give 105; a vScale of
                        // 0 makes this an infinite value, or NaN when height is also 0.
                        baseMaxs = baseMins + height / vScale;
                        // Read from the stored ObjectId, so the base alignment's handle is
                        // available without another lookup.
                        hHandle = ava.BaseHorizontalAlignment.Handle.ToString();

                        // Bounds is nullable; when it has no value, .Value throws and the catch
                        // returns nil.
                        Extents3d? exts =  ava.Bounds;
                        Extents3d extents = exts.Value;
                        minPoints = extents.MinPoint;
                        maxPoints = extents.MaxPoint;
                        // Always 0 here; it is packed as an integer in slot six of the result.
                        gPos = 0;

                        viewObjId = vobjId;
                    }
                    trans.Commit();

                    // Reached after the commit when the object was not a view, so LISP gets nil
                    // instead of a list of defaults.
                    if (viewObjId == ObjectId.Null)
                        return null;

                    // Positions matter to LISP callers: start, end, top, base, vScale, gPos,
                    // hScale, min point, max point, name, description, base handle; note that the
                    // top elevation comes before the base.
                    ResultBuffer newRBa = new ResultBuffer();
                    newRBa.Add(new TypedValue((int)LispDataType.ListBegin));
                    newRBa.Add(new TypedValue((int)LispDataType.Double, spos));
                    newRBa.Add(new TypedValue((int)LispDataType.Double, fpos));
                    newRBa.Add(new TypedValue((int)LispDataType.Double, baseMaxs));
                    newRBa.Add(new TypedValue((int)LispDataType.Double, baseMins));
                    newRBa.Add(new TypedValue((int)LispDataType.Double, vScale));
                    newRBa.Add(new TypedValue((int)LispDataType.Int32, gPos));
                    newRBa.Add(new TypedValue((int)LispDataType.Double, hScale));
                    newRBa.Add(new TypedValue((int)LispDataType.Point3d, minPoints));
                    newRBa.Add(new TypedValue((int)LispDataType.Point3d, maxPoints));
                    newRBa.Add(new TypedValue((int)LispDataType.Text, viewName));
                    newRBa.Add(new TypedValue((int)LispDataType.Text, viewDescription));
                    newRBa.Add(new TypedValue((int)LispDataType.Text, hHandle));

                    newRBa.Add(new TypedValue((int)LispDataType.ListEnd));

                    return newRBa;
                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return null;
            }
        }

        

        /// <summary>
        /// Takes a view handle plus an optional base elevation and an optional height; an omitted
        /// or nil value leaves that property as it was, so (smSetVAAlignmentViewBase "2A3" nil 40)
        /// changes only the height, and the function returns true when the object is a vertical
        /// alignment view.
        /// </summary>
        [LispFunctionAttribute(
        "smSetVAAlignmentViewBase")]
        public bool smSetVAAlignmentViewBase(ResultBuffer resBuf)  //give handle -> change base elevation and height
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;


            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }

            System.Array array = (System.Array)resBuf.AsArray();

            // Between one and three arguments are accepted; a bare handle is allowed and then
            // changes nothing.
            if (array.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }
            else if (array.Length > 3)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return false;

            }

            TypedValue[] param = resBuf.AsArray();

            //param[0] == handle
            if (param[0].TypeCode != (int)LispDataType.Text)
            {
                string value = Convert.ToString(((TypedValue)array.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + value + " ");
                return false;

            }

            //param[1] == Base Elevation
            if (array.Length > 1 && param[1].TypeCode != (int)LispDataType.Int32 && param[1].TypeCode != (int)LispDataType.Int16)
            {
                // A number may arrive as a 16-bit or 32-bit integer or as a real, and nil is
                // allowed as "keep current"; any other type is rejected.
                if (param[1].TypeCode != (int)LispDataType.Double)
                {
                    if (param[1].TypeCode != (int)LispDataType.Nil)
                    {
                        string value = Convert.ToString(((TypedValue)array.GetValue(1)).Value);
                        ed.WriteMessage("\n; error: bad argument type: numberp " + value + " ");
                        return false;
                    }
                }
            }
            //param[2]== Height
            if (array.Length > 2)
            {
                // The same number-or-nil rule applies to the height, checked only when a third
                // argument is present.
                if (param[2].TypeCode != (int)LispDataType.Int32 && param[2].TypeCode != (int)LispDataType.Int16)
                {
                    if (param[2].TypeCode != (int)LispDataType.Double)
                    {
                        if (param[2].TypeCode != (int)LispDataType.Nil)
                        {
                            string value = Convert.ToString(((TypedValue)array.GetValue(2)).Value);
                            ed.WriteMessage("\n; error: bad argument type: numberp " + value + " ");
                            return false;
                        }
                    }
                }
            }
            
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            string handleStr = Convert.ToString(((TypedValue)array.GetValue(0)).Value);
            double? newBase = null;
            double? newHeight = null;

            if (array.Length > 1 && param[1].TypeCode != (int)LispDataType.Nil)
            { newBase = Convert.ToDouble(((TypedValue)array.GetValue(1)).Value); }

            if (array.Length > 2)
            {
                if (param[2].TypeCode != (int)LispDataType.Nil)
                { newHeight = Convert.ToDouble(((TypedValue)array.GetValue(2)).Value); }
            }

            try
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {

                    long nHandle = Convert.ToInt64(handleStr, 16);
                    Handle handle = new Handle(nHandle);
                    ObjectId vobjId = db.GetObjectId(false, handle, 0);
                    DBObject ent = trans.GetObject(vobjId, OpenMode.ForRead);

                    bool getResult = false;

                    if (ent is Bricscad.Civil.AlignmentViewVertical)
                    {
                        // Opened for write only after the type test, so non-view objects are never
                        // opened for writing.
                        Bricscad.Civil.AlignmentViewVertical ava = (Bricscad.Civil.AlignmentViewVertical)trans.GetObject(vobjId, OpenMode.ForWrite);
                        // Each property is set only when its value was supplied, so passing nil
                        // keeps the existing base elevation or height.
                        if(newBase != null)
                            ava.BaseElevation = (double)newBase;

                        if (newHeight != null)
                            ava.Height = (double)newHeight;

                        // True whenever the object is a view, even when both values were nil and
                        // nothing was changed.
                        getResult = true;
                    }
                   
                    // The new base elevation and height are kept only once this commit runs; an
                    // exception before it ends the using block without committing.
                    trans.Commit();

                    return getResult;
                }
            }
            catch (System.Exception ex)
            {
                // False covers both errors and a non-view object, so the caller cannot tell the
                // two apart from the result alone.
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                return false;
            }
            
        }
    }
}
