using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using VellaVo.ACADTools;
using System;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace VellaVo.ACADTools
{
    public class SMTools
    {
        public static frmProgressMeter prgDialog = null;
        private static string processCycleText = "|";
        public static int SMCOSanpCk = -1;

        public static ObjectId addEntityToCurrentDatabase(Entity entity)
        {
            ObjectId objId = ObjectId.Null;

            Database adb = HostApplicationServices.WorkingDatabase;
            try
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // BlockTableRecord defines whether action is occurring in model space or paper space
                    BlockTable bt = trans.GetObject(adb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord curSpace;
                    curSpace = (BlockTableRecord)trans.GetObject(adb.CurrentSpaceId, OpenMode.ForWrite);

                    objId = curSpace.AppendEntity(entity);
                    trans.AddNewlyCreatedDBObject(entity, true);
                    trans.Commit();
                }
            }
            catch { }

            return objId;
        } // End function addEntityToCurrentDatabase

        public static string SetEnv(string key, string val, string valid)
        {
            string envOut = "";
            var regdb = SMDefaults.RegistryGlobal(SMDefaults.ProfleKeyName);

            if (null == val) 
                val = "";

            if (null == valid)
              valid = "";

            object test = regdb.ReadProperty(key, val);
            if (test is string) 
                envOut = (string)test;
            else
                envOut = test.ToString();

            if (" " == valid && "" != envOut)
                return envOut;

            if ("" != valid && "" != envOut && valid.Contains(envOut))
                return envOut;

             regdb.WriteProperty(key, val);
             return val;
        } // End function SetEnv

        public static string GetEnv(string key)
        {
            var regdb = SMDefaults.RegistryGlobal(SMDefaults.ProfleKeyName);
            bool inDB = regdb.Contains(key);
            if (false == inDB) return "";
            object test = regdb.ReadProperty(key, "");
            if (test is string) return (string)test;
            return test.ToString();
        } // End function GetEnv

        public static void SetDwg(string key, SMTextStyle val)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Open Named Objects dictioaryKeyName
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                DBDictionary dict;
                try
                {
                    dict = (DBDictionary)tr.GetObject(nod.GetAt(SMDefaults.dictioaryKeyName), OpenMode.ForWrite);
                }  
                catch
                {
                    // Open Named Objects dictioaryKeyName and crate it if it doesn't exist
                    nod.UpgradeOpen();
                    dict = new DBDictionary();
                    nod.SetAt(SMDefaults.dictioaryKeyName, dict);
                    tr.AddNewlyCreatedDBObject(dict, true);
                }

                Xrecord xRec;
                try
                {
                    xRec = (Xrecord)tr.GetObject(dict.GetAt(key), OpenMode.ForWrite);
                    ResultBuffer rb = new ResultBuffer();
                
                    rb.Add(new TypedValue((int)DxfCode.Text, val.Name));
                    rb.Add(new TypedValue((int)DxfCode.Text, val.Font));
                    rb.Add(new TypedValue((int)DxfCode.Real, val.Height));
                    rb.Add(new TypedValue((int)DxfCode.Real, val.WidthFactor));
                    rb.Add(new TypedValue((int)DxfCode.Real, val.ObliqueAngle));
                    xRec.Data = rb;    
                }
                catch
                {
                    xRec = new Xrecord();
                    ResultBuffer rb = new ResultBuffer();

                    rb.Add(new TypedValue((int)DxfCode.Text, val.Name));
                    rb.Add(new TypedValue((int)DxfCode.Text, val.Font));
                    rb.Add(new TypedValue((int)DxfCode.Real, val.Height));
                    rb.Add(new TypedValue((int)DxfCode.Real, val.WidthFactor));
                    rb.Add(new TypedValue((int)DxfCode.Real, val.ObliqueAngle));
                    xRec.Data = rb;
                    dict.SetAt(key, xRec);
                    tr.AddNewlyCreatedDBObject(xRec, true);
                }

                tr.Commit();
            }
        }

        public static SMTextStyle GetDwg(string key, SMTextStyle val)
        {
            SMTextStyle retVal;

            retVal = new SMTextStyle();
            SMTextStyle retDefault = new SMTextStyle();

            Database db = HostApplicationServices.WorkingDatabase;

            // Start a transaction
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Open Named Objects dictioaryKeyName
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                try
                {
                    DBDictionary layerCounts = (DBDictionary)tr.GetObject(nod.GetAt(SMDefaults.dictioaryKeyName), OpenMode.ForRead);
                    Xrecord xRec = (Xrecord)tr.GetObject(layerCounts.GetAt(key), OpenMode.ForRead);
                    TypedValue[] values = xRec.Data.AsArray();
                    retVal.Name = (string)values[0].Value;
                    retVal.Font = (string)values[1].Value;
                    retVal.Height = (double)values[2].Value;
                    retVal.WidthFactor = (double)values[3].Value;
                    retVal.ObliqueAngle = (double)values[4].Value;           
                }
                catch
                {
                    retVal = val;
                }
                finally
                {
                    tr.Commit();
                }    
            }

            return retVal;
        }

        public static string GetDwg(string key, string val)
        {
            string retVal = val;

            Database db = HostApplicationServices.WorkingDatabase;

            // Start a transaction
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Open Named Objects dictioaryKeyName
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                try
                {
                    DBDictionary layerCounts = (DBDictionary)tr.GetObject(nod.GetAt(SMDefaults.dictioaryKeyName), OpenMode.ForRead);
                    Xrecord xRec = (Xrecord)tr.GetObject(layerCounts.GetAt(key), OpenMode.ForRead);
                    TypedValue[] values = xRec.Data.AsArray();
                    retVal = (string)values[0].Value;             
                }
                catch
                {
                    
                }

                tr.Commit();
            }

            return retVal;
        }

        public static int GetDwg(string key, int val)
        {
            int retVal = val;

            Database db = HostApplicationServices.WorkingDatabase;

            // Start a transaction
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Open Named Objects dictioaryKeyName
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                try
                {
                    DBDictionary layerCounts = (DBDictionary)tr.GetObject(nod.GetAt(SMDefaults.dictioaryKeyName), OpenMode.ForRead);

                    Xrecord xRec = (Xrecord)tr.GetObject(layerCounts.GetAt(key), OpenMode.ForRead);

                    TypedValue[] values = xRec.Data.AsArray();

                    retVal = (int)values[0].Value;
                }
                catch
                {
                }

                tr.Commit();
            }

            return retVal;
        }

        public static double GetDwg(string key, double val)
        {
            double retVal = val;

            Database db = HostApplicationServices.WorkingDatabase;

            // Start a transaction
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Open Named Objects dictioaryKeyName
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                try
                {
                    DBDictionary layerCounts = (DBDictionary)tr.GetObject(nod.GetAt(SMDefaults.dictioaryKeyName), OpenMode.ForRead);
                    Xrecord xRec = (Xrecord)tr.GetObject(layerCounts.GetAt(key), OpenMode.ForRead);
                    TypedValue[] values = xRec.Data.AsArray();
                    retVal = (double)values[0].Value;             
                }
                catch
                {
                }

                tr.Commit();
            }

            return retVal;
        }  

        public static bool IsPaperSpace(Database db)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (db.TileMode == true) return false;
            else
            {
                if (db.PaperSpaceVportId == ed.CurrentViewportObjectId)
                    return true;
                else
                    return false;
            }
        }

        public class SMTextStyle
        {
            public string Description;
            public string GetDwgName;
            public string Name;
            public string Font;
            public double Height;
            public double WidthFactor;
            public double ObliqueAngle;
            public bool Annotative;
            
            public SMTextStyle(string cName, string cFont, double cHeight, double cWidthFactor, double cObliqueAngle)
            {
                Description = "Text Style";
                GetDwgName = "StyleTemp";
                Name = cName;
                Font = cFont;
                Height = cHeight;
                WidthFactor = cWidthFactor;
                ObliqueAngle = cObliqueAngle;
                Annotative = false;
            }

            public SMTextStyle()
            {
                Description = "Text Style";
                GetDwgName = "StyleTemp";
                Name = "L100";
                Font = "MONOPLEX";
                Height = 0.1;
                WidthFactor = 1;
                ObliqueAngle = 0;
                Annotative = false;
            }

            public SMTextStyle(string cName, string cFont, double cHeight, double cWidthFactor, double cObliqueAngle, bool cAnnotative)
            {
                Description = "Text Style";
                GetDwgName = "StyleTemp";
                Name = cName;
                Font = cFont;
                Height = cHeight;
                WidthFactor = cWidthFactor;
                ObliqueAngle = cObliqueAngle;
                Annotative = cAnnotative;
            }

            public SMTextStyle(string cName, string cFont, double cHeight, double cWidthFactor, double cObliqueAngle, string cDescription, string cGetDwgName)
            {
                Description = cDescription;
                GetDwgName = cGetDwgName;
                Name = cName;
                Font = cFont;
                Height = cHeight;
                WidthFactor = cWidthFactor;
                ObliqueAngle = cObliqueAngle;
                Annotative = false;
            }
        }

        public static void LoadCycle(string prompt)
        {
            if (processCycleText == @"\")
                processCycleText = @"|";
            else if (processCycleText == @"|")
                processCycleText = @"/";
            else if (processCycleText == @"/")
                processCycleText = @"-";
            else if (processCycleText == @"-")
                processCycleText = @"\";
            else
                processCycleText = @"\";

            EditorUtils.Write(prompt + processCycleText);
        }//END LoadCycle

        public static string LoadCycleError(string prompt)
        {
            if (processCycleText == @"\")
                processCycleText = @"|";
            else if (processCycleText == @"|")
                processCycleText = @"/";
            else if (processCycleText == @"/")
                processCycleText = @"-";
            else if (processCycleText == @"-")
                processCycleText = @"\";
            else
                processCycleText = @"\";

            return prompt + processCycleText;
        }//END LoadCycleError

        // SETDWG Programs
        public static void SetDwg(string key, string val)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // Open Named Objects dictioaryKeyName
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                DBDictionary dict;
                try
                {
                    dict = (DBDictionary)tr.GetObject(nod.GetAt(SMDefaults.dictioaryKeyName), OpenMode.ForWrite);
                }
                catch
                {
                    // Open Named Objects dictioaryKeyName and crate it if it doesn't exist
                    nod.UpgradeOpen();
                    dict = new DBDictionary();
                    nod.SetAt(SMDefaults.dictioaryKeyName, dict);
                    tr.AddNewlyCreatedDBObject(dict, true);
                }

                Xrecord xRec;
                try
                {
                    xRec = (Xrecord)tr.GetObject(dict.GetAt(key), OpenMode.ForWrite);
                    xRec.Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, val));
                }
                catch
                {
                    xRec = new Xrecord();
                    xRec.Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, val));
                    dict.SetAt(key, xRec);
                    tr.AddNewlyCreatedDBObject(xRec, true);
                }
                tr.Commit();
            }
        }

        public static void SetDwg(string key, int val)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // Open Named Objects dictioaryKeyName
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                DBDictionary dict;
                try
                {
                    dict = (DBDictionary)tr.GetObject(nod.GetAt(SMDefaults.dictioaryKeyName), OpenMode.ForWrite);
                }
                catch
                {
                    // Open Named Objects dictioaryKeyName  and crate it if it doesn't exist
                    nod.UpgradeOpen();
                    dict = new DBDictionary();
                    nod.SetAt(SMDefaults.dictioaryKeyName, dict);
                    tr.AddNewlyCreatedDBObject(dict, true);
                }

                Xrecord xRec;
                try
                {
                    xRec = (Xrecord)tr.GetObject(dict.GetAt(key), OpenMode.ForWrite);

                    xRec.Data = new ResultBuffer(new TypedValue((int)DxfCode.Int32, val));
                }
                catch
                {
                    xRec = new Xrecord();
                    xRec.Data = new ResultBuffer(new TypedValue((int)DxfCode.Int32, val));
                    dict.SetAt(key, xRec);
                    tr.AddNewlyCreatedDBObject(xRec, true);
                }

                tr.Commit();
            }
        }

        public static void SetDwg(string key, double val)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // Open Named Objects dictioaryKeyName
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                DBDictionary dict;
                try
                {
                    dict = (DBDictionary)tr.GetObject(nod.GetAt(SMDefaults.dictioaryKeyName), OpenMode.ForWrite);
                }  
                catch
                {
                    // Open Named Objects dictioaryKeyName and crate it if it doesn't exist
                    nod.UpgradeOpen();
                    dict = new DBDictionary();
                    nod.SetAt(SMDefaults.dictioaryKeyName, dict);
                    tr.AddNewlyCreatedDBObject(dict, true);
                }

                Xrecord xRec;
                try
                {
                    xRec = (Xrecord)tr.GetObject(dict.GetAt(key), OpenMode.ForWrite);

                    xRec.Data = new ResultBuffer(new TypedValue((int)DxfCode.Real, val));
                }
                catch
                {
                    xRec = new Xrecord();

                    xRec.Data = new ResultBuffer(new TypedValue((int)DxfCode.Real, val));
                    dict.SetAt(key, xRec);
                    tr.AddNewlyCreatedDBObject(xRec, true);
                }

                tr.Commit();
            }
        }

        public static bool styleAn(string styleName)
        {
            bool retAnnotative = false;
            ObjectId txtStyleObjId;

            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    TextStyleTable txtStyleTab = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);

                    if (txtStyleTab.Has(styleName) == true)
                    {
                        txtStyleObjId = txtStyleTab[styleName];

                        TextStyleTableRecord txtStyleTabRecord = (TextStyleTableRecord)tr.GetObject(txtStyleObjId, OpenMode.ForWrite);
                        AnnotativeStates anState = txtStyleTabRecord.Annotative;
                        if (anState == AnnotativeStates.False)
                            retAnnotative = true;            
                    }
                    else
                    {
                        retAnnotative = false;
                    }
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    tr.Commit();
                }
            }

            return retAnnotative;
        } // End function styleAn

        [LispFunction("SMStyle")]
        public static object SMStyle(ResultBuffer resbuf)
        {
            ResultBuffer ents = new ResultBuffer();
            object retVal = null;

            if (resbuf == null)
            {
                EditorUtils.Write("\n; error too few arguments: style name ");
                return null;
            }

            // see if there are too many arguments
            Array myArray = resbuf.AsArray();
            if (1 < myArray.Length)
            {
                EditorUtils.Write("\n; error too many arguments: style name ");
                return retVal;
            }

            // get input values
            TypedValue[] myArrayTV = resbuf.AsArray();
            if (!(myArrayTV[0].TypeCode == (int)LispDataType.Text))
            {
                EditorUtils.Write("\nInvalid argument. argument is not a string. ");
                return retVal;
            }

            string styleName = Convert.ToString(((TypedValue)myArray.GetValue(0)).Value);
            ObjectId txtStyleObjId;
            Database db = HostApplicationServices.WorkingDatabase;

            string styleName_PS = "";
            double horizScale = GetDwg("HorizScale", 40.0);

            SMTextStyle tTxtStyle = new SMTextStyle();

            switch (styleName)
            {
                case "StyleSmall":
                    tTxtStyle.Name = "L100";
                    tTxtStyle.Font = "MONOPLEX";
                    tTxtStyle.Height = 0.10;
                    break;
                case "StyleMedium":
                    tTxtStyle.Name = "L150";
                    tTxtStyle.Font = "MONOPLEX";
                    tTxtStyle.Height = 0.15;
                    break;
                case "StyleLarge":
                    tTxtStyle.Name = "L200";
                    tTxtStyle.Font = "MONOPLEX";
                    tTxtStyle.Height = 0.20;
                    break;
                case "ProfileSmall":
                    tTxtStyle.Name = "L100";
                    tTxtStyle.Font = "MONOPLEX";
                    tTxtStyle.Height = 0.10;
                    break;
                case "ProfileMedium":
                    tTxtStyle.Name = "L150";
                    tTxtStyle.Font = "MONOPLEX";
                    tTxtStyle.Height = 0.15;
                    break;
                case "ProfileLarge":
                    tTxtStyle.Name = "L200";
                    tTxtStyle.Font = "MONOPLEX";
                    tTxtStyle.Height = 0.20;
                    break;
                case "StyleFilled":
                    tTxtStyle.Name = "F400";
                    tTxtStyle.Font = "FIL1";
                    tTxtStyle.Height = 0.40;
                    break;
                case "StyleShadow":
                    tTxtStyle.Name = "SD200";
                    tTxtStyle.Font = "SHADOW";
                    tTxtStyle.Height = 0.20;
                    break;
                case "StyleDashed":
                    tTxtStyle.Name = "D200";
                    tTxtStyle.Font = "DASHED";
                    tTxtStyle.Height = 0.20;
                    break;
                case "StyleDimension":
                    tTxtStyle.Name = "D100";
                    tTxtStyle.Font = "MONOPLEX";
                    tTxtStyle.Height = 0.10;
                    break;
                case "StreatMain":
                    tTxtStyle.Name = "L200";
                    tTxtStyle.Font = "MONOPLEX";
                    tTxtStyle.Height = 0.20;
                    break;
                case "StreetSide":
                    tTxtStyle.Name = "L150";
                    tTxtStyle.Font = "MONOPLEX";
                    tTxtStyle.Height = 0.15;
                    break;
                case "LotRegular":
                    tTxtStyle.Name = "L200";
                    tTxtStyle.Font = "MONOPLEX";
                    tTxtStyle.Height = 0.20;
                    break;
                case "LotShadow":
                    tTxtStyle.Name = "SD200";
                    tTxtStyle.Font = "MONOPLEX";
                    tTxtStyle.Height = 0.20;
                    break;
                default:
                    tTxtStyle.Name = "L100";
                    tTxtStyle.Font = "MONOPLEX";
                    tTxtStyle.Height = 0.10;
                    break;
            }

            SMTextStyle tmpStyle = GetDwg(styleName, tTxtStyle);

            // Figure out if we are doing the annotative value 
            // 1 If annotative styles
            // 2 If annotative
            bool styleOn = false;
            if (1 == GetDwg("AnnotativeStyles", 0))
            {
                SetDwg("AnnotativeStyles", 1);
                styleOn = true;
            } 
            else
            {
                SetDwg("AnnotativeStyles", 0);
                styleOn = false;
            }


            // Now adjust the settings
            string newName = tmpStyle.Name;
            string newFont = tmpStyle.Font;
            double newHeight = tmpStyle.Height;
            double newWidthFactor = tmpStyle.WidthFactor;
            double newObliqueAngle = tmpStyle.ObliqueAngle;
            if (0 >= newHeight)
            {
                switch (styleName)
                {
                    case "StyleSmall":
                        newHeight = 0.10;
                        break;
                    case "StyleMedium":
                        newHeight = 0.15;
                        break;
                    case "StyleLarge":
                        newHeight = 0.20;
                        break;
                    case "ProfileSmall":
                        newHeight = 0.10;
                        break;
                    case "ProfileMedium":
                        newHeight = 0.15;
                        break;
                    case "ProfileLarge":
                        newHeight = 0.20;
                        break;
                    case "StyleFilled":
                        newHeight = 0.40;
                        break;
                    case "StyleShadow":
                        newHeight = 0.20;
                        break;
                    case "StyleDashed":
                        newHeight = 0.2;
                        break;
                    case "StyleDimension":
                        newHeight = 0.10;
                        break;
                    case "StreatMain":
                        newHeight = 0.20;
                        break;
                    case "StreetSide":
                        newHeight = 0.15;
                        break;
                    case "LotRegular":
                        newHeight = 0.20;
                        break;
                    case "LotShadow":
                        newHeight = 0.20;
                        break;
                    default:
                        newHeight = 0.10;
                        break;
                }

                tmpStyle.Height = newHeight;
                SetDwg(styleName, tmpStyle);
            }

            if ((0.4 > newWidthFactor) || (5 < newWidthFactor))
            {
                newWidthFactor = 1;
                tmpStyle.WidthFactor = newWidthFactor;
                SetDwg(styleName, tmpStyle);
            }

            if ((-85 > newObliqueAngle) || (85 < newObliqueAngle))
            {
                newObliqueAngle = 0;
                tmpStyle.ObliqueAngle = newObliqueAngle;
                SetDwg(styleName, tmpStyle);
            }

            int tileMode = (Int16)Application.GetSystemVariable("TILEMODE");
            int tileCvPort = (Int16)Application.GetSystemVariable("CVPORT");
            bool newStyleAn = styleAn(styleName);
            if (tileMode == 0 && 1 == tileCvPort && !newStyleAn)
            {
                styleName_PS = newName + "-PS";
            }

            double newHeight_PS = newHeight;
            string unitType = SMTools.GetDwg("UnitType", "Feet");
            if ("Feet" == unitType)
            {
                newHeight_PS = newHeight;    
                if (!styleOn)
                    newHeight *= horizScale;        
            }
            else // Meters
            {
                newHeight_PS = newHeight * 0.0254;
                if (!styleOn)
                    newHeight = newHeight * horizScale * 0.0254;
                else
                    newHeight *= 0.0254;
            }

            SMTextStyle tTextStyle = GetDwg("StyleSmall", new SMTextStyle());
            string tName = tTextStyle.Name;
            double tHeight = newHeight;
            if (styleName == "StyleDimension" && tName == newName)
            {
                tHeight = 0; 
            }

            else
            {
                tHeight = newHeight;
            }

            Transaction tr = db.TransactionManager.StartTransaction();
            using (tr)
            {
                try
                {
                    TextStyleTable txtStyleTab = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);

                    if (txtStyleTab.Has(newName) == true)
                    {
                        txtStyleObjId = txtStyleTab[newName];
                        TextStyleTableRecord txtStyleTabRecord = (TextStyleTableRecord)tr.GetObject(txtStyleObjId, OpenMode.ForWrite);
                        txtStyleTab.UpgradeOpen();
                        txtStyleTabRecord.FileName = newFont;
                        txtStyleTabRecord.TextSize = tHeight;
                        if (styleOn)
                            txtStyleTabRecord.Annotative = AnnotativeStates.False;
                        else
                            txtStyleTabRecord.Annotative = AnnotativeStates.True;
                        txtStyleTabRecord.ObliquingAngle = SMMath.DTR(newObliqueAngle);
                        txtStyleTabRecord.XScale = newWidthFactor;
                        db.Textstyle = txtStyleObjId;
                    }
                    else
                    {
                        txtStyleTab.UpgradeOpen();
                        TextStyleTableRecord txtStyleTabRecord = new TextStyleTableRecord();
                        txtStyleTabRecord.Name = newName;
                        txtStyleTabRecord.FileName = newFont;
                        txtStyleTabRecord.TextSize = tHeight;
                        if (styleOn)
                            txtStyleTabRecord.Annotative = AnnotativeStates.False;
                        else
                            txtStyleTabRecord.Annotative = AnnotativeStates.True;
                        txtStyleTabRecord.ObliquingAngle = SMMath.DTR(newObliqueAngle);
                        txtStyleTabRecord.XScale = newWidthFactor;
                        txtStyleTab.Add(txtStyleTabRecord);
                        tr.TransactionManager.AddNewlyCreatedDBObject(txtStyleTabRecord, true);
                        txtStyleObjId = txtStyleTabRecord.ObjectId;
                        db.Textstyle = txtStyleObjId;
                    }

                    if (styleName_PS != "")
                    {
                        if (txtStyleTab.Has(styleName_PS) == true)
                        {
                            txtStyleObjId = txtStyleTab[styleName_PS];
                            TextStyleTableRecord txtStyleTabRecord = (TextStyleTableRecord)tr.GetObject(txtStyleObjId, OpenMode.ForWrite);
                            txtStyleTab.UpgradeOpen();
                            txtStyleTabRecord.FileName = newFont;

                            txtStyleTabRecord.TextSize = newHeight_PS;

                            if (styleOn)
                                txtStyleTabRecord.Annotative = AnnotativeStates.False;
                            else
                                txtStyleTabRecord.Annotative = AnnotativeStates.True;
                            txtStyleTabRecord.ObliquingAngle = SMMath.DTR(newObliqueAngle);
                            txtStyleTabRecord.XScale = newWidthFactor;
                            db.Textstyle = txtStyleObjId;
                        }
                        else
                        {
                            txtStyleTab.UpgradeOpen();
                            TextStyleTableRecord txtStyleTabRecord = new TextStyleTableRecord();
                            txtStyleTabRecord.Name = styleName_PS;
                            txtStyleTabRecord.FileName = newFont;
                            txtStyleTabRecord.TextSize = newHeight_PS;
                            if (styleOn)
                                txtStyleTabRecord.Annotative = AnnotativeStates.False;
                            else
                                txtStyleTabRecord.Annotative = AnnotativeStates.True;

                            txtStyleTabRecord.ObliquingAngle = SMMath.DTR(newObliqueAngle);
                            txtStyleTabRecord.XScale = newWidthFactor;
                            txtStyleTab.Add(txtStyleTabRecord);
                            tr.TransactionManager.AddNewlyCreatedDBObject(txtStyleTabRecord, true);
                            txtStyleObjId = txtStyleTabRecord.ObjectId;
                            db.Textstyle = txtStyleObjId;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                   string tmpException = ex.Message;
                }
                finally
                {
                    tr.Commit();
                }
            }

            retVal = newName;
            return retVal;

        } // End function SMStyle

        // Check if the given form is visible on any screen.
        public static bool IsOnScreen(Form form)
        {
            // Get the form's rectangle.
            System.Drawing.Rectangle formRectangle = new System.Drawing.Rectangle(form.Left, form.Top, form.Width, form.Height);

            // Test whether any of the screens intersects this rectangle.
            // If any of them does then the form is visible on that screen.
            return Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(formRectangle));
        }

        [LispFunction("smProgressMeter")]
        public void smProgressMeter(ResultBuffer resbuf)
        {
            string progTitle = "";
            string progMessage = "";
            int progValue = -1;
            int progMax = -1;
            bool loaded = false;
            ResultBuffer ents = new ResultBuffer();
            Array myArray = null;
            TypedValue[] myArrayTV = null;
            if (resbuf != null)
            {
                myArray = resbuf.AsArray();
                myArrayTV = resbuf.AsArray();
            }

            if (myArrayTV != null && myArrayTV[0].TypeCode == (int)LispDataType.Text)
            {
                progTitle = Convert.ToString(((TypedValue)myArray.GetValue(0)).Value);
            }

            if (myArrayTV != null && myArrayTV[1].TypeCode == (int)LispDataType.Text)
            {
                progMessage = Convert.ToString(((TypedValue)myArray.GetValue(1)).Value);
            }

            if (myArrayTV != null && myArrayTV[2].TypeCode == (int)LispDataType.Int16)
            {
                progMax = Convert.ToInt16(((TypedValue)myArray.GetValue(2)).Value);
            }

            if (myArrayTV != null && myArrayTV[3].TypeCode == (int)LispDataType.Int16)
            {
                progValue = Convert.ToInt16(((TypedValue)myArray.GetValue(3)).Value);
            }

            try 
            {
                // Check to see if the progress dialog is loaded and should be loaded
                if (prgDialog != null)
                {
                    loaded = prgDialog.Visible;
                } 


                if (((prgDialog == null) || (!prgDialog.Loaded) || (!loaded)) && (progMax != -1))
                {
                    prgDialog = new frmProgressMeter(progTitle, progMessage, progMax);
                    Application.ShowModelessDialog(prgDialog);
                    prgDialog.Loaded = true;
                }
                else if ((prgDialog != null) || (prgDialog.Loaded))
                {
                    if (prgDialog.WindowState == FormWindowState.Minimized)
                    {
                        prgDialog.WindowState = FormWindowState.Normal;
                    }
                    else
                    {
                        if (SMTools.IsOnScreen(prgDialog))
                        {
                            prgDialog.WindowState = FormWindowState.Normal;
                        }
                        else
                        {
                            Autodesk.AutoCAD.Windows.Window window = Application.MainWindow;
                            IntPtr form = window.Handle;
                            Screen screen = Screen.FromHandle(form);
                            System.Drawing.Rectangle rect = screen.WorkingArea;
                            prgDialog.Location = new System.Drawing.Point
                            {
                                X = Math.Max(rect.X, rect.X + (rect.Width - prgDialog.Width) / 2),
                                Y = Math.Max(rect.Y, rect.Y + (rect.Height - prgDialog.Height) / 2)
                            };
                        }
                    }
                }

                if (progTitle != "")
                {
                    prgDialog.ProgressTitle = progTitle;
                }

                if (progMessage != "")
                {
                    prgDialog.ProgressMessage = progMessage;
                }

                if (progMax == -1)
                {
                    progMax = prgDialog.ProgressMaxValue;
                }
                else
                {
                    prgDialog.ProgressMaxValue = progMax;
                }


                if ((progValue == -1) && (prgDialog != null))
                {
                    prgDialog.Loaded = false;
                    prgDialog.Close();
                    prgDialog = null;
                }
                else if ((progValue <= progMax) && (prgDialog != null) )
                {
                    prgDialog.ProgressValue = progValue;
                }
                else 
                {
                    // Caught error with an open progress meter
                    if (prgDialog != null)
                    {
                        prgDialog.Loaded = false;
                        prgDialog.Close();
                        prgDialog = null;
                    }
                }
            }
            catch (System.Exception)
            {
                // Caught error with an open progress meter
                if (prgDialog != null)
                {
                    prgDialog.Loaded = false;
                    prgDialog.Close();
                }
                prgDialog = null;
            }

        } //END SMProgressMeter

    

        [LispFunction("smProgressMeterOpen")]
        public bool smProgressMeterOpen(ResultBuffer resbuf)
        {
            bool loaded = false;

            if (prgDialog == null)
            {
                loaded = false;
            }
            else if (!prgDialog.Loaded)
            {
                loaded = false;
            }
            else
            {
                loaded = true;
            }
            return loaded;
        }



        public static Boolean IsDateEq(string sFNm, string dFNm)
        {
            bool retEq = false;

            bool filE = System.IO.File.Exists(sFNm);
            bool filD = System.IO.File.Exists(dFNm);

            if (System.IO.File.Exists(sFNm) && System.IO.File.Exists(dFNm))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(sFNm);
                DateTime fiCreation = fi.CreationTime;
                System.IO.FileInfo SetupFile = new System.IO.FileInfo(dFNm);
                DateTime dFCreation = SetupFile.CreationTime;
                if (DateTime.Equals(fiCreation, dFCreation)) retEq = true; else retEq = false;
            }
            return retEq;
        } // End function IsDateEq
    } //End Class utilities
} // End Namespace utilities
