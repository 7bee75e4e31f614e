/*
 * Provides Lisp functions that report on the running session, plus one that stores a survey
 * working folder inside a drawing file on disk. The two assembly functions walk every assembly in
 * the current AppDomain. One returns dotted pairs of module name and version, and the other,
 * through the List<string> overload, returns plain uppercased module names. smIsCivil3d passes
 * through SMTools.IsCivil3D. smSetSurveyWorkingFolder opens the named drawing in a separate
 * Database, writes the folder into an Xrecord in the SMDefaults.DictionaryKeyName dictionary of
 * the named objects dictionary, and saves the file back to the same path.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VellaVo.ACADTools
{
    public class SMSetup
    {
        /// <summary>
        /// Lisp access to getting all AutoCAD assemblies  and versions currently loaded. 
        /// smGetAssemblies
        /// </summary>
        [LispFunction("smGetAssemblies")]
        public static ResultBuffer GetLoadedAssemblies(ResultBuffer resBuf)
        {
            // Lists assemblies from the whole AppDomain, and resBuf is ignored.
            System.Reflection.Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
            ResultBuffer returnLoadedAssemblies = new ResultBuffer();

            foreach (System.Reflection.Assembly assembly in assemblies)
            {
                string dllName = assembly.ManifestModule.Name;
                string version = assembly.FullName;
                if (version.Contains("Version="))
                {
                    version = version.Substring(version.IndexOf("Version=") + "Version=".Length);
                    version = version.Substring(0, version.IndexOf(','));
                }
                else
                {
                    version = "";
                }

                returnLoadedAssemblies.Add(new TypedValue((int)LispDataType.ListBegin));
                returnLoadedAssemblies.Add(new TypedValue((int)LispDataType.Text, dllName));
                returnLoadedAssemblies.Add(new TypedValue((int)LispDataType.Text, version));
                returnLoadedAssemblies.Add(new TypedValue((int)LispDataType.DottedPair));
            }
            return returnLoadedAssemblies;
        }

        /// <summary>
        /// Gets all AutoCAD assemblies currently loaded. 
        /// </summary>
        public static List<string> GetLoadedAssemblies()
        {
            System.Reflection.Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
            List<string> loadedAssemblies = new List<string>();
            foreach (System.Reflection.Assembly assembly in assemblies)
            {
                string dllName = assembly.ManifestModule.Name;
                // Names are uppercased, so a Lisp caller of smListAssemblies must compare against
                // uppercase text.
                loadedAssemblies.Add(dllName.ToUpper());
            }
            return loadedAssemblies;
        }

        /// <summary>
        /// Lisp access to find out if the users has Civil 3D installed. 
        /// smIsCivil3d
        /// </summary>
        [LispFunction("smIsCivil3d")]
        public static Boolean SmIsCivil3d(ResultBuffer resBuf)
        {
            // Arguments are ignored, and the result is whatever SMTools.IsCivil3D reports.
            Boolean civil3D = SMTools.IsCivil3D();
            return civil3D;
        }

        /// <summary>
        /// Lisp access to getting all AutoCAD assemblies currently loaded. 
        /// smListAssemblies
        /// </summary>
        [LispFunction("smListAssemblies")]
        public static ResultBuffer SmListAssemblies(ResultBuffer resBuf)
        {
            List<string> loaded_assemblies = GetLoadedAssemblies();
            return new ResultBuffer(loaded_assemblies.Select(n => new TypedValue((int)LispDataType.Text, n)).ToArray());
        }

        /// <summary>
        /// Lisp access to writing the SurveyWorkingFolder to the drawing. 
        /// smSetSurveyWorkingFolder
        /// </summary>
        [LispFunction("smSetSurveyWorkingFolder")]
        public static Boolean SmSetSurveyWorkingFolder(ResultBuffer resBuf)
        {
            var file_name = "";
            if (resBuf == null){
                EditorUtils.Write("\n error: too few arguments ");
                return false;
            }
            Array resBuf_array = resBuf.AsArray();
            int argLen = resBuf_array.Length;
            // Exactly two string arguments are required: the drawing path first, then the folder
            // text.
            if (argLen < 2)
            {
                EditorUtils.Write("\n error: too few arguments ");
                return false;
            }
            if (2 < argLen)
            {
                EditorUtils.Write("\n error: too many arguments ");
                return false;
            }
            TypedValue[] lispArgTypes = resBuf.AsArray();
            for (int i = 0; i < 2; i++)
            {
                if (lispArgTypes[i].TypeCode != (int)LispDataType.Text)
                {
                    var str_arg = Convert.ToString(((TypedValue)resBuf_array.GetValue(i)).Value);
                    EditorUtils.Write("\n; error: bad argument type: stringp " + str_arg + " ");
                    return false;
                }
            }
            // txn_int records how far the work got, so the single catch below can tell whether
            // reading, writing or saving failed. It is 0 until the transaction starts, 1 inside
            // it, and 2 once the transaction has been committed and disposed.
            int txn_int = 0;
            try
            {
                file_name = Convert.ToString(((TypedValue)resBuf_array.GetValue(0)).Value);
                var working_folder = Convert.ToString(((TypedValue)resBuf_array.GetValue(1)).Value);
                txn_int = 0;
                // Database(false, true) builds no default drawing and is not tied to a document,
                // so the file is edited without being opened in the editor. NoShare opens it for
                // exclusive read and write.
                using (Database database = new Database(false, true))
                {
                    database.ReadDwgFile(file_name, FileOpenMode.OpenForReadAndWriteNoShare, true, "");
                    using (Transaction tr = database.TransactionManager.StartTransaction())
                    {
                        txn_int = 1;
                        var drawing_id = "SurveyWorkingFolder";
                        DBDictionary NOD = (DBDictionary)tr.GetObject(database.NamedObjectsDictionaryId, OpenMode.ForRead);
                        DBDictionary dict;
                        try
                        {
                            // GetAt throws when the key is missing, and the catch then creates the
                            // dictionary, upgrading the named objects dictionary to write only at
                            // that point.
                            dict = (DBDictionary)tr.GetObject(NOD.GetAt(SMDefaults.DictionaryKeyName), OpenMode.ForWrite);
                        }
                        catch
                        {
                            NOD.UpgradeOpen();
                            dict = new DBDictionary();
                            NOD.SetAt(SMDefaults.DictionaryKeyName, dict);
                            tr.AddNewlyCreatedDBObject(dict, true);
                        }
                        Xrecord xrec;
                        try
                        {
                            // An existing Xrecord is overwritten with a single Text item holding
                            // the folder, and a missing one is created with the same data.
                            xrec = (Xrecord)tr.GetObject(dict.GetAt(drawing_id), OpenMode.ForWrite);
                            xrec.Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, working_folder));
                        }
                        catch
                        {
                            xrec = new Xrecord { Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, working_folder)) };
                            dict.SetAt(drawing_id, xrec);
                            tr.AddNewlyCreatedDBObject(xrec, true);
                        }
                        tr.Commit();
                    }
                    txn_int = 2;
                    // CloseInput(true) loads the whole drawing and releases the source file, so
                    // SaveAs can write back to the same path in the newest DWG format.
                    database.CloseInput(true);
                    database.SaveAs(file_name, DwgVersion.Newest);
                    }
            }
            catch
            {
                switch (txn_int)
                {
                    case 0:
                        EditorUtils.Write("\nError: Unable to read drawing file <" + file_name + ">. ");
                        break;
                    case 1:
                        EditorUtils.Write("\nError: Unable to write the Survey Working Folder to drawing <" + file_name + ">. ");
                        break;
                    case 2:
                        EditorUtils.Write("\nError: Unable to save drawing <" + file_name + ">. ");
                        break;
                    default:
                        EditorUtils.Write("\nError: Writing Survey Working Folder to drawing <" + file_name + ">. ");
                        break;
                }
                return false;
            }
            return true;
        }
    }
}
