/*
 * Exposes three AutoLISP functions that check their ResultBuffer arguments and then change Civil
 * 3D surfaces with help from C3DSurface. They create a TIN volume surface, add a polyline as a
 * data-clip boundary, and add polylines as contour data to a TIN surface. Entities are passed as
 * hexadecimal handle strings and resolved with Database.GetObjectId. Bad arguments print a message
 * and return null or false; exceptions at run time are caught, so failures reach LISP as null or
 * false rather than as errors.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Surface = Autodesk.Civil.DatabaseServices.Surface;

namespace VellaVo.C3DTools
{
    public class C3DSurfaceLISP
    {
        //Lisp function. create new TIN Volume dirt surface from two surfaces.
        [LispFunction("SMGetSurfTinVolume")]
        public static object GetTinVolumeSurf(ResultBuffer resbuf)
        {

            ResultBuffer rb = new ResultBuffer();
            object oRet = null;

            // Expects exactly seven strings in this order: base surface, comparison surface, base
            // layer, layer, name, description, style. Returns the new surface's handle as a
            // string, or null. A call with no arguments arrives as a null buffer.
            if (resbuf == null)
            {
                ACADTools.EditorUtils.Write("\n; error too few arguments: baseSurfure, comparisonSurfure, baseLayer, layer, name, description, style ");
                return (null);
            }

            //Make sure that there is the correct number of arguments.
            Array args = resbuf.AsArray();
            // Any count other than seven, too many as well as too few, gets the same message.
            if (args.Length != 7)
            {
                ACADTools.EditorUtils.Write("\n; error too few arguments: baseSurfure, comparisonSurfure, baseLayer, layer, name, description, style ");
                return oRet;
            }

            //Make sure that all the arguments are strings.
            TypedValue[] typedValue = resbuf.AsArray();
            // Indexes 0 to 6 exist after the count check; each must be a LISP string, so a number
            // or nil argument is rejected.
            for (int i = 0; i < 7; i++)
            {
                if (typedValue[i].TypeCode != (short)LispDataType.Text)
                {
                    ACADTools.EditorUtils.Write("\nInvalid argument. All arguments at strings. ");
                    return oRet;
                }
            }
            try
            {
                string baseSurf = System.Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                string comparisonSurf = System.Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                string baseLayer = System.Convert.ToString(((TypedValue)args.GetValue(2)).Value);
                string layer = System.Convert.ToString(((TypedValue)args.GetValue(3)).Value);
                string name = System.Convert.ToString(((TypedValue)args.GetValue(4)).Value);
                string description = System.Convert.ToString(((TypedValue)args.GetValue(5)).Value);
                string style = System.Convert.ToString(((TypedValue)args.GetValue(6)).Value);
                // An unknown style falls back to "Standard" when it is present, otherwise to the
                // first name in the sorted style list.
                if (!C3DSurface.ExistsSty(style))
                {
                    string oldStyle = style;
                    List<string> surfStyls = C3DSurface.GetSurfStyLst();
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

                Document doc;
                Database db;
                CivilDocument civildoc;
                ObjectId surfaceId;
                doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                db = doc.Database;
                civildoc = CivilApplication.ActiveDocument;
                surfaceId = ObjectId.Null;

                //Start transaction.
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        ObjectId baseSurfId = C3DSurface.GetSurfaceId(baseSurf);
                        ObjectId comparisonSurfId = C3DSurface.GetSurfaceId(comparisonSurf);

                        // A null style id becomes a CreateSurfaceException, which the outer catch
                        // reports as an error message with a null result.
                        ObjectId idStyle = SurfaceStyleManager.GetStyleId(style);
                        if (idStyle == ObjectId.Null)
                        {
                            throw new CreateSurfaceException("Unable to create Surface object.");
                        }
                        surfaceId = TinVolumeSurface.Create(name, baseSurfId, comparisonSurfId, idStyle);
                        TinVolumeSurface surface = (TinVolumeSurface)trans.GetObject(surfaceId, OpenMode.ForWrite);
                        surface.Layer = layer;
                        surface.Description = description;
                        // Handle.ToString gives the hexadecimal handle text, the same form the
                        // other two functions accept as input.
                        string sHandle = surface.Handle.ToString();

                        oRet = sHandle;
                    }
                    catch
                    {
                        // Rethrowing skips Commit, so disposing the transaction aborts it and the
                        // layer and description changes made through it are undone.
                        throw;
                    }

                    //End transaction.
                    trans.Commit();
                }
            }
            catch (System.Exception ex)
            {
                // All failures in creation end here: the message is printed and null is returned
                // to LISP.
                ACADTools.EditorUtils.Write("\nError: " + ex.Message + " ");
                oRet = null;
            }
            finally
            {
            }
            return oRet;
        }

        //Lisp function. add boundary to  surface.
        [LispFunction("SMAddSurfBoundary")]
        public static bool AddSurfBoundary(ResultBuffer resbuf)
        {

            ResultBuffer rb = new ResultBuffer();
            bool bSuccess = false;

            // Expects exactly two strings, the surface name and the boundary entity's hexadecimal
            // handle; returns true only when the whole transaction commits.
            if (resbuf == null)
            {
                ACADTools.EditorUtils.Write("\n; error too few arguments: baseSurfure, surfaceName, boundary handle ");
                return (false);
            }

            //Make sure that there is the correct number of arguments.
            Array args = resbuf.AsArray();
            if (args.Length < 2)
            {
                ACADTools.EditorUtils.Write("\n; error too few arguments: baseSurfure, surfaceName, boundary handle ");
                return bSuccess;
            }
            else if (args.Length > 2) 
            {
                ACADTools.EditorUtils.Write("\n; error too many arguments: baseSurfure, surfaceName, boundary handle ");
                return bSuccess;
            }
            //Make sure that all the arguments are strings.
            TypedValue[] typedValue = resbuf.AsArray();
            for (int i = 0; i < 2; i++)
            {
                if (typedValue[i].TypeCode != (short)LispDataType.Text)
                {
                    ACADTools.EditorUtils.Write("\nInvalid argument. All arguments at strings. ");
                    return bSuccess;
                }
            }
            try
            {
                string surfName = System.Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                string handle = System.Convert.ToString(((TypedValue)args.GetValue(1)).Value);

                // For a missing surface, the message is printed and the exception jumps to the
                // catch, so false is returned.
                if (!C3DSurface.Exists(surfName))
                {
                    ACADTools.EditorUtils.Write("\nError: Surface not found. ");
                    throw new InvalidOperationException();
                }

                Autodesk.AutoCAD.ApplicationServices.Document doc;
                Database db;
                doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                db = doc.Database;
                CivilDocument civildoc = CivilApplicationManager.ActiveCivilDocument;

                //Start transaction.
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // The handle text is read as hexadecimal, so "2A3" gives 2·256 + 10·16 + 3 =
                    // 675. Text that is not hex throws FormatException, which is caught below and
                    // turned into false.
                    long lHandle = Convert.ToInt64(handle, 16);
                    Handle polyHandle = new Handle(lHandle);
                    // createIfNotFound is false, so a handle with no object in this drawing does
                    // not get a new id.
                    ObjectId idPoly = db.GetObjectId(false, polyHandle, 0);

                    //Get ids of all Surface objects from CivilDocument.
                    ObjectIdCollection surfaceIds = civildoc.GetSurfaceIds();

                    foreach (ObjectId surfaceId in surfaceIds)
                    {
                        // Every surface is opened for write, and each one with the exact name gets
                        // the boundary, so surfaces with duplicate names all receive it.
                        var surface = surfaceId.GetObject(OpenMode.ForWrite) as Surface;
                        if (surface.Name == surfName)
                        {
                            ObjectIdCollection idPolyLst = new ObjectIdCollection();
                            idPolyLst.Add(idPoly);

                            //Add boundary
                            SurfaceDefinitionBoundaries surfaceBoundaries = surface.BoundariesDefinition;
                            // Adds the polyline as a DataClip boundary with a mid-ordinate
                            // distance of 1 and the non-destructive breakline option on.
                            surfaceBoundaries.AddBoundaries(idPolyLst, 1, SurfaceBoundaryType.DataClip, true);
                        }
                    }
                    acTrans.Commit();
                }
                bSuccess = true;
            }
            catch (System.Exception ex)
            {
                // The exception message is kept only in this local; the caller sees just false.
                string stest = ex.Message;
                bSuccess = false;
            }
            finally
            {
            }
            return bSuccess;
        }

        //Lisp function. add contour polylines to a TIN surface.
        [LispFunction("SMAddSurfContours")]
        public static bool AddSurfContours(ResultBuffer resbuf)
        {
            // Expects a surface name followed by a LISP list of hexadecimal handle strings, such
            // as ("EG" ("1A" "1B")), which arrives flattened as Text, ListBegin, Text, Text,
            // ListEnd.
            if (resbuf == null)
            {
                ACADTools.EditorUtils.Write("\n; error too few arguments: surfaceName, handle list (polylines) ");
                return (false);
            }

            bool bSuccess = false;

            //Make sure that there is the correct number of arguments.
            Array args = resbuf.AsArray();
            TypedValue[] typedValue = resbuf.AsArray();
            int len = args.Length;
            int indSS = 0;
            string sHandle = "";
            // A name, a ListBegin, one handle and a ListEnd make four entries, so fewer entries
            // cannot hold even one handle.
            if (args.Length < 4)
            {
                ACADTools.EditorUtils.Write("\n; error too few arguments: surfaceName, handle list (polylines) ");
                return bSuccess;
            }
            // Check for correct type
            if (typedValue[0].TypeCode != (short)LispDataType.Text)
            {
                ACADTools.EditorUtils.Write("\nInvalid argument. surfaceName not a string. ");
                return bSuccess;
            }
            else if (typedValue[1].TypeCode != (short)LispDataType.ListBegin) // start of handle list
            {
                ACADTools.EditorUtils.Write("\nInvalid 2nd argument. not a handle list. ");
                return bSuccess;
            }
            // Scans from the first handle to the first ListEnd; any element that is not a string,
            // such as a nested list, is rejected.
            for (int i = 2; i < len; i++)
            {
                if (typedValue[i].TypeCode == (short)LispDataType.ListEnd) // end of handle list
                {
                    indSS = i;
                    break;
                }
                if (typedValue[i].TypeCode != (short)LispDataType.Text)
                {
                    ACADTools.EditorUtils.Write("\nInvalid handle. ");
                    return bSuccess;
                }
            }
            // The ListEnd must be the last entry. Five entries with the ListEnd at index 4 pass.
            // Entries after it, or no ListEnd at all (indSS stays 0), are reported as too many
            // arguments.
            if (indSS != len - 1)
            {
                ACADTools.EditorUtils.Write("\n; error too many arguments: surfaceName, contour handles list ");
                return bSuccess;
            }

            try
            {
                string surfName = System.Convert.ToString(((TypedValue)args.GetValue(0)).Value);

                if (!C3DSurface.Exists(surfName))
                {
                    ACADTools.EditorUtils.Write("\nError: Surface not found. ");
                    throw new InvalidOperationException();
                }

                Autodesk.AutoCAD.ApplicationServices.Document doc;
                Database db;
                doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                db = doc.Database;
                CivilDocument civildoc = CivilApplicationManager.ActiveCivilDocument;
                TypedValue ss = (TypedValue)args.GetValue(1);

                //Start transaction.
                using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    ObjectIdCollection idPolyLst = new ObjectIdCollection();
                    // The handles sit at indexes 2 through indSS - 1, between the list markers.
                    for (int i = 2; i < indSS; i++)
                    {
                        sHandle = System.Convert.ToString(((TypedValue)args.GetValue(i)).Value);
                        long lHandle = Convert.ToInt64(sHandle, 16);
                        Handle polyHandle = new Handle(lHandle);
                        ObjectId idPoly = db.GetObjectId(false, polyHandle, 0);
                        idPolyLst.Add(idPoly);
                    }

                    ObjectId surfaceId = C3DSurface.GetSurfaceId(surfName);
                    // This is a direct cast, so a surface that is not a TIN throws
                    // InvalidCastException, and the function returns false.
                    TinSurface surface = (TinSurface)surfaceId.GetObject(OpenMode.ForWrite);
                    // Overwrites any existing description on the surface with fixed text.
                    surface.Description = "Contours of HEC-RAS data by LorreZo for Ploodplain";
                    //Add contours
                    SurfaceDefinitionContours surfaceContours = surface.ContoursDefinition;
                    // Adds the contours with mid-ordinate distance 1, maximum distance 100000,
                    // weeding distance 10 and weeding angle 4.
                    surfaceContours.AddContours(idPolyLst, 1, 100000, 10, 4);
                    acTrans.Commit();
                }
                bSuccess = true;
            }
            catch (System.Exception ex)
            {
                string stest = ex.Message;
                bSuccess = false;
            }
            finally
            {
            }
            return bSuccess;
        }
    }
}
