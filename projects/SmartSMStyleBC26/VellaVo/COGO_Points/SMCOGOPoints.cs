/*
 * Exposes three LISP functions to BricsCAD that read point markers stored as inserts of the block
 * named POINT. Each function runs the same whole-drawing selection, filtering on entity type
 * INSERT and block name POINT, inside a transaction on the working database. It then opens the
 * block references and their attributes for read only. One function returns the point numbers held
 * in each insert's POINT attribute, one returns how many such inserts exist, and one finds a
 * single insert by number and returns its position, elevation, description and rotation as a list.
 * Argument errors are written to the editor in LISP error style, and failures give nil or zero.
 */
using System;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Bricscad.PlottingServices;
using Bricscad.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using RXObject = Teigha.Runtime.RXObject;
using Teigha.Runtime;

using System.Collections.Generic;

namespace VellaVo.COGO_Points
{
    /// <summary>
    /// Holds no state; each function fetches the active editor and working database afresh on every
    /// call.
    /// </summary>
    class SMCOGOPoints
    {
        /// <summary>
        /// Takes no arguments, and any non-null buffer is rejected. Returns a LISP list of
        /// integers, one for each POINT insert whose POINT attribute parses as an integer, in
        /// selection order. Returns nil when there are no inserts, the selection fails or anything
        /// throws.
        /// </summary>
        [LispFunction("smGetSMPointNumbers")]
        public ResultBuffer smGetSMPointNumbers(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;
            ResultBuffer rbPoints = new ResultBuffer();
            int intPointNum = 0;

            if(resBuf != null)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            // select the points block
            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    PromptSelectionResult acSSPrompt;
                    // SelectAll searches the whole drawing without prompting the user. The filter
                    // keeps only inserts of the POINT block, so each id below refers to a block
                    // reference.
                    acSSPrompt = ed.SelectAll(new SelectionFilter(new TypedValue[]
                    {
                    new TypedValue((int)DxfCode.Start, "INSERT"),  // entity type
                    new TypedValue((int)DxfCode.BlockName, "POINT")   // block name
                    }));

                    // If the prompt status is OK, objects were selected
                    if (acSSPrompt.Status == PromptStatus.OK)
                    {
                        // Step through the objects in the selection set
                        var objIds = acSSPrompt.Value.GetObjectIds();

                        // An empty selection and a failed selection both produce nil rather than
                        // an empty list.
                        if (0 < objIds.Count())
                        {

                            // return "List of "
                            rbPoints.Add(new TypedValue((int)LispDataType.ListBegin));
                            foreach (ObjectId objId in objIds)
                            {
                                // Open the selected object for read
                                BlockReference acBlockRef;
                                acBlockRef = tr.GetObject(objId,
                                    OpenMode.ForRead) as BlockReference;

                                // Only the first attribute whose tag matches POINT, ignoring case,
                                // is used. The break after it skips any later ones, whether or not
                                // the text parsed.
                                foreach (ObjectId objAttId in acBlockRef.AttributeCollection)
                                {
                                    AttributeReference acAttRef = tr.GetObject
                                        (objAttId, OpenMode.ForRead) as AttributeReference;
                                    if (acAttRef.Tag.Equals("POINT", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        try
                                        {

                                            // Text such as "12" yields 12. Text like "12A" or
                                            // blank throws FormatException, and that insert is
                                            // left out of the list. A number beyond the int range
                                            // throws OverflowException, which is not caught here;
                                            // it reaches the outer catch, so the whole call
                                            // returns nil.
                                            intPointNum = int.Parse(acAttRef.TextString);
                                            rbPoints.Add(new TypedValue((int)LispDataType.Int32, intPointNum));

                                        }
                                        catch (FormatException e)
                                        {
                                            // The message goes to standard output rather than the
                                            // editor's command line.
                                            Console.WriteLine(e.Message);
                                        }
                                        break;
                                    }
                                }
                            }
                            // continue "List of "
                            rbPoints.Add(new TypedValue((int)LispDataType.ListEnd));
                        }
                        else
                        {
                            rbPoints = null;
                        }   // if 0 < objIds.Count())
                    }
                    else
                    {
                        rbPoints = null;
                    }   // if (acSSPrompt.Status == PromptStatus.OK)
                    // Commit the transaction
                    tr.Commit();

                    // Nothing was opened for write; the commit only ends the transaction before
                    // the result is handed back to LISP.
                    return rbPoints;
                }   // using (Transaction tr = db.TransactionManager.StartTransaction())
            } // try
            catch
            {
                // Any exception from the selection or the object reads makes the function return
                // nil.
                return (null);
            } // catch
        } // public ResultBuffer smGetSMPointNumbers(ResultBuffer resBuf)
        /// <summary>
        /// Takes no arguments and returns the number of POINT inserts in the drawing. Every insert
        /// is counted, whether or not its attributes hold a valid number. Returns 0 for extra
        /// arguments, no matches or any exception.
        /// </summary>
        [LispFunction("smGetSMPointCount")]
        public int smGetSMPointCount(ResultBuffer resBuf)
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;
            int intPointsCount = 0;

            if (resBuf != null)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return intPointsCount;
            }

            // select the points block
            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    PromptSelectionResult acSSPrompt;
                    acSSPrompt = ed.SelectAll(new SelectionFilter(new TypedValue[]
                    {
                    new TypedValue((int)DxfCode.Start, "INSERT"),  // entity type
                    new TypedValue((int)DxfCode.BlockName, "POINT")   // block name
                    }));

                    // If the prompt status is OK, objects were selected
                    if (acSSPrompt.Status == PromptStatus.OK)
                    {
                        // Step through the objects in the selection set
                        var objIds = acSSPrompt.Value.GetObjectIds();

                        if (0 < objIds.Count())
                        {
                            // This is the length of the id array, so a drawing with three POINT
                            // inserts returns 3.
                            intPointsCount = objIds.Count();
                        }
                    }
                    // Commit the transaction
                    tr.Commit();

                    return intPointsCount;
                }   // using (Transaction tr = db.TransactionManager.StartTransaction())
            } // try
            catch
            {
                return (0);
            } // catch

        } // public int smGetSMPointCount(ResultBuffer resBuf)
        /// <summary>
        /// Expects exactly one number, the point to find. For the first POINT insert whose POINT
        /// attribute equals that number, it returns (number x y z desc desc "" rotation "" ""). It
        /// returns nil when no insert matches or on any error.
        /// </summary>
        [LispFunction("smGetSMCivilPoint")]
        public ResultBuffer smGetSMCivilPoint(ResultBuffer resBuf)
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;
            ResultBuffer rbPoint = null;


            // A call with no arguments arrives as null. The length check below covers an empty
            // buffer.
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            } // ! if (resBuf == null)

            Array argsArray = resBuf.AsArray();
            if(argsArray.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return (null);
            } // ! if (resBuf.Count < 1)
            if (1 < argsArray.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return (null);
            } // ! if (1 < resBuf.Count)

            // get the arguments
            TypedValue[] typePointNum = resBuf.AsArray();
            // Accepts short, long and real LISP numbers. Anything else, such as a string, is
            // reported with its value in LISP's bad-argument style.
            if(typePointNum[0].TypeCode != (int)LispDataType.Int32 &&
                typePointNum[0].TypeCode != (int)LispDataType.Double &&
                typePointNum[0].TypeCode != (int)LispDataType.Int16)
            {
                string strTypeCode = Convert.ToString(((TypedValue)argsArray.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: numberp " + strTypeCode + " ");
                return (null);
            }
            // Convert.ToInt32 rounds a real to the nearest integer, with ties going to the even
            // number: 12.4 gives 12, 12.5 gives 12 and 13.5 gives 14. A real outside the int range
            // throws here, before the try, so this method's catch does not handle it.
            int intPointNumArg = 
                Convert.ToInt32(((TypedValue)argsArray.GetValue(0)).Value);


            // select the total station points block
            int intPointNum = 0;
            double pointX = 0.0f;
            double pointY = 0.0f;
            double pointZ = 0.0f;
            string pointDesc = "";
            double pointRotation = 0.0f;
            // Set only when an insert's POINT attribute matches the argument. It stops the outer
            // loop and decides whether a list is built.
            bool blntPointFound = false;
            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    PromptSelectionResult acSSPrompt;
                    acSSPrompt = ed.SelectAll(new SelectionFilter(new TypedValue[]
                    {
                    new TypedValue((int)DxfCode.Start, "INSERT"),  // entity type
                    new TypedValue((int)DxfCode.BlockName, "POINT")   // block name
                    }));

                    // If the prompt status is OK, objects were selected
                    if (acSSPrompt.Status == PromptStatus.OK)
                    {
                        // Step through the objects in the selection set
                        var objIds = acSSPrompt.Value.GetObjectIds();

                        if (0 < objIds.Count())
                        {
                            foreach (ObjectId objId in objIds)
                            {
                                // Open the selected object for read
                                BlockReference acBlockRef;
                                acBlockRef = tr.GetObject(objId,
                                    OpenMode.ForRead) as BlockReference;

                                // These values are reset for each insert, so a match never carries
                                // an elevation or description over from an earlier insert. X and Y
                                // come from the insertion point, while Z comes from the ELEV
                                // attribute and stays 0 without one. Rotation is the block's angle
                                // in radians.
                                pointRotation = acBlockRef.Rotation;
                                pointX = acBlockRef.Position.X;
                                pointY = acBlockRef.Position.Y;
                                pointZ = 0.0;
                                pointDesc = "";
                                // This loop does not stop at the match, so ELEV and DESC are read
                                // whether they come before or after the POINT attribute.
                                foreach (ObjectId objAttId in acBlockRef.AttributeCollection)
                                {
                                    // Open the attribute for read
                                    AttributeReference acAttRef;
                                    acAttRef = tr.GetObject(objAttId,
                                        OpenMode.ForRead) as AttributeReference;
                                    string attTag = acAttRef.Tag;
                                    // Tags are compared exactly here, so unlike
                                    // smGetSMPointNumbers a lowercase point tag is not recognised.
                                    if (attTag == "POINT")
                                    {
                                        try
                                        {

                                            // Non-integer point text leaves this insert unmatched
                                            // without any message. The empty catch also absorbs
                                            // overflow.
                                            intPointNum = int.Parse(acAttRef.TextString);
                                            if(intPointNumArg == intPointNum)
                                            {
                                                blntPointFound = true;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else if (attTag == "ELEV")
                                    {
                                        try
                                        {

                                            pointZ = Convert.ToDouble(acAttRef.TextString);

                                        }
                                        catch
                                        {
                                            pointZ = 0.00f;
                                        }
                                    }
                                    else if (attTag == "DESC")
                                    {
                                        pointDesc = acAttRef.TextString;
                                    } // if ele else if
                                }   // foreach (ObjectId objAttId in objAttIds)
                                // Breaking keeps the matched insert's values. With duplicate point
                                // numbers, the first insert in selection order wins.
                                if (blntPointFound)
                                {
                                    break;
                                }
                                else
                                {
                                    rbPoint = null;
                                }
                            } // foreach (ObjectId objId in objIds)
                            // If no insert matched, rbPoint stays null and nil is returned.
                            if (blntPointFound)
                            {
                                // return "List of "
                                rbPoint = new ResultBuffer();

                                rbPoint.Add(new TypedValue((int)LispDataType.ListBegin));
                                // This is the requested number, which equals the parsed attribute
                                // value because they matched.
                                rbPoint.Add(new TypedValue((int)LispDataType.Int32, intPointNumArg));
                                rbPoint.Add(new TypedValue((int)LispDataType.Double, pointX));
                                rbPoint.Add(new TypedValue((int)LispDataType.Double, pointY));
                                rbPoint.Add(new TypedValue((int)LispDataType.Double, pointZ));
                                // The description fills both the description and raw description
                                // slots. The other text slots are empty strings.
                                rbPoint.Add(new TypedValue((int)LispDataType.Text, pointDesc));
                                // rawDesc
                                rbPoint.Add(new TypedValue((int)LispDataType.Text, pointDesc));
                                rbPoint.Add(new TypedValue((int)LispDataType.Text, ""));
                                // rot
                                rbPoint.Add(new TypedValue((int)LispDataType.Double, pointRotation));
                                // style name
                                rbPoint.Add(new TypedValue((int)LispDataType.Text, ""));
                                // error string
                                rbPoint.Add(new TypedValue((int)LispDataType.Text, ""));
                                // continue "List of "
                                rbPoint.Add(new TypedValue((int)LispDataType.ListEnd));
                            }

                        } 
                        else 
                        {
                            rbPoint = null;
                        }  // if (0 < objIds.Count())
                    }
                    else
                    {
                        rbPoint = null;
                    }   // if (acSSPrompt.Status == PromptStatus.OK)
                    // Commit the transaction
                    tr.Commit();

                    // Committing only ends the transaction; nothing was opened for write.
                    return rbPoint;
                }   // using (Transaction tr = db.TransactionManager.StartTransaction())
            } // try
            catch
            {
                // Any exception from selection or object access yields nil.
                return (null);
            } // catch
        } // public ResultBuffer smGetSMCivilPoint(ResultBuffer resBuf)

    } // internal class SMCOGOPoints
} // namespace VellaVo.COGO_Points
