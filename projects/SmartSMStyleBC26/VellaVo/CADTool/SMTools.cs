/*
 * Lisp-callable tools that keep per-drawing settings as Xrecords in one named dictionary and apply
 * them. SMStyle maps a style keyword to built-in text style defaults and lets stored settings
 * override them. It repairs out-of-range values and writes them back, scales the height by the
 * unit type and scale settings, and then creates or updates the text style (plus a "-PS" copy in
 * paper space) and makes it current. SetEnv and GetEnv do similar reads and writes against a
 * configuration section. smProgressMeter and smProgressMeterOpen share one static modeless
 * progress dialog across Lisp calls.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Bricscad.Windows;

using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsSystem;
using Teigha.Runtime;

using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace VellaVo.CADTool
{
    public class SMTools
    {

        /// <summary>
        /// This one dialog is shared by every smProgressMeter and smProgressMeterOpen call; null
        /// means no dialog is held. Because it is static, it persists between Lisp calls even
        /// though both of those methods are instance methods.
        /// </summary>
        public static frmProgressMeter prgDialog;

        /// <summary>
        /// This is the configuration section path that SetEnv and GetEnv pass to
        /// SMDefaults.RegistryGlobal.
        /// </summary>
        public static string ProfileKeyName
        {
            get
            {
                return "FixedProfile\\LorreZo";
            }
        }

        /// <summary>
        /// Key, inside the drawing's named objects dictionary, of the dictionary where every SetDwg
        /// overload writes and every GetDwg overload reads.
        /// </summary>
        public static string dictionaryKeyName
        {
            get
            {
                return "LorreZo_Setup";
            }
        }

        /// <summary>
        /// Converts degrees to radians; for example, 30 becomes pi/6, about 0.5236. Stored oblique
        /// angles are in degrees, while ObliquingAngle on a text style record takes radians.
        /// </summary>
        private static double DTR(double angle)
        {
            return Math.PI * (angle / 180.0);
        }

        /// <summary>
        /// Returns the stored value for key if it passes the valid rule; otherwise it writes val
        /// and returns it. If valid is a single space, any non-empty stored value passes. If valid
        /// is another non-empty string, a stored value passes when it is a substring of valid
        /// (valid "FeetMeters" accepts a stored "Feet"). If valid is null or empty, val is always
        /// written.
        /// </summary>
        public static string SetEnv(string key, string val, string valid)
        {

            string wStr;

            Bricscad.ApplicationServices.IConfigurationSection rKey = SMDefaults.RegistryGlobal(SMTools.ProfileKeyName);

            // Null arguments become empty strings so that the comparisons below and the written
            // default never see null.
            if (val == null)
                val = "";

            if (valid == null)
                valid = "";

            // val also serves as the default handed to ReadProperty. The result may not be a
            // string, so it is turned into one with ToString.
            object getStr = rKey.ReadProperty(key, val);

            if (getStr is string)
            {
                wStr = (String)getStr;
            }

            else
            {
                wStr = getStr.ToString();
            }

            // Any non-empty stored value passes when valid is exactly one space.
            if (" " == valid && "" != wStr)
            {
                return wStr;
            }
            else if ("" != valid && "" != wStr && valid.Contains(wStr))
            {
                return wStr;
            }
            else
            {
                // This branch is reached when nothing acceptable is stored, including an empty
                // stored value. Persisting the default means the next read finds it.
                rKey.WriteProperty(key, val);

                return val;
            }
        }

        /// <summary>
        /// Returns the stored value as a string, or an empty string when the section lacks the key.
        /// Unlike SetEnv, it never writes.
        /// </summary>
        public static string GetEnv(string key)
        {
            Bricscad.ApplicationServices.IConfigurationSection rKey = SMDefaults.RegistryGlobal(SMTools.ProfileKeyName);

            bool chk = rKey.Contains(key);

            if (chk == false) //하위키가 없으면
            {

                return "";
            }
            else
            {
                object getStr = rKey.ReadProperty(key, "");

                if (getStr is string)

                    return getStr as string;
                else
                {
                    return getStr.ToString();
                }

            }

        }



        // Text Style Class 

        class SMTextStyle
        {

            /// <summary>
            /// Every constructor sets Description, GetDwgName and Annotative, but SetDwg stores
            /// only Name, Font, Height, WidthFactor and ObliqueAngle. These three fields therefore
            /// never round-trip through the drawing.
            /// </summary>
            public string Description;

            public string GetDwgName;

            public string Name;

            public string Font;

            /// <summary>
            /// This is the unscaled height. SMStyle later multiplies it by the horizontal scale
            /// and/or 0.0254, depending on the unit and annotative settings.
            /// </summary>
            public double Height;

            public double WidthFactor;

            /// <summary>
            /// Stored in degrees; SMStyle converts it with DTR when applying it to a style record.
            /// </summary>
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

            /// <summary>
            /// These defaults equal the StyleSmall and default cases in SMStyle: L100, MONOPLEX,
            /// height 0.1, width factor 1, no obliquing.
            /// </summary>
            public SMTextStyle()
            {

                Description = "Text Style";

                GetDwgName = "StyleTemp";

                Name = "L100";

                Font = "MONOPLEX";

                Height = 0.1;

                WidthFactor = 1.0;

                ObliqueAngle = 0.0;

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

        //Function

        //Set 

        private static void SetDwg(string key, SMTextStyle val)
        {

            // Stores the five persisted style values under key in one committed transaction,
            // creating the settings dictionary and the Xrecord if either is missing.
            Database WorkingDatabase = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = WorkingDatabase.TransactionManager.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(WorkingDatabase.NamedObjectsDictionaryId, OpenMode.ForRead);

                DBDictionary smDict;

                try
                {

                    // GetAt throws when the entry is absent, and the catch treats any exception as
                    // absence.
                    smDict = (DBDictionary)tr.GetObject(nod.GetAt(dictionaryKeyName), OpenMode.ForWrite);

                }

                catch
                {
                    // The named objects dictionary was opened for read, so it has to be upgraded
                    // before SetAt can add the new dictionary.
                    nod.UpgradeOpen();

                    smDict = new DBDictionary();

                    nod.SetAt(dictionaryKeyName, smDict);

                    // Registers the new dictionary with the transaction so it becomes part of the
                    // database on commit.
                    tr.AddNewlyCreatedDBObject(smDict, true);
                }

                Xrecord xRec;

                // An existing Xrecord has its data replaced in place. When GetAt throws for a
                // missing key, the catch builds a new Xrecord holding the same five values.
                try
                {

                    xRec = (Xrecord)tr.GetObject(smDict.GetAt(key), OpenMode.ForWrite);

                    ResultBuffer tVal = new ResultBuffer();



                    // The order Name, Font, Height, WidthFactor, ObliqueAngle is the order GetDwg
                    // reads back at indexes 0 to 4, so both methods must change together.
                    tVal.Add(new TypedValue((int)DxfCode.Text, val.Name));

                    tVal.Add(new TypedValue((int)DxfCode.Text, val.Font));

                    tVal.Add(new TypedValue((int)DxfCode.Real, val.Height));

                    tVal.Add(new TypedValue((int)DxfCode.Real, val.WidthFactor));

                    tVal.Add(new TypedValue((int)DxfCode.Real, val.ObliqueAngle));

                    xRec.Data = tVal;

                }

                catch

                {

                    xRec = new Xrecord();

                    ResultBuffer tVal = new ResultBuffer();



                    tVal.Add(new TypedValue((int)DxfCode.Text, val.Name));

                    tVal.Add(new TypedValue((int)DxfCode.Text, val.Font));

                    tVal.Add(new TypedValue((int)DxfCode.Real, val.Height));

                    tVal.Add(new TypedValue((int)DxfCode.Real, val.WidthFactor));

                    tVal.Add(new TypedValue((int)DxfCode.Real, val.ObliqueAngle));

                    xRec.Data = tVal;

                    // The new record is added to the dictionary before the transaction registers
                    // it.
                    smDict.SetAt(key, xRec);

                    tr.AddNewlyCreatedDBObject(xRec, true);

                }

                tr.Commit();

            }

        }



        //Get Value from Drawing
        //value required
        private static SMTextStyle GetDwg(string key, SMTextStyle val)
        {
            // Reads the style stored under key. If the dictionary, the key or any of the five
            // typed values is missing or has the wrong type, the caller's val is returned instead.
            SMTextStyle tTxt = new SMTextStyle();

            // rTxt starts from the parameterless defaults. On success the five stored fields
            // overwrite those defaults, and Annotative and the descriptive fields keep them.
            SMTextStyle rTxt = new SMTextStyle();

            Database WorkingDatabase = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = WorkingDatabase.TransactionManager.StartTransaction())
            {

                DBDictionary nod = (DBDictionary)tr.GetObject(WorkingDatabase.NamedObjectsDictionaryId, OpenMode.ForRead);

                try
                {
                    DBDictionary smDict = (DBDictionary)tr.GetObject(nod.GetAt(dictionaryKeyName), OpenMode.ForRead);

                    Xrecord xRec = (Xrecord)tr.GetObject(smDict.GetAt(key), OpenMode.ForRead);

                    // A record with fewer than five values, or a value of an unexpected type,
                    // throws here or in a cast below. The whole fallback val is then used, never a
                    // mix of stored and default fields.
                    TypedValue[] tVal = xRec.Data.AsArray();

                    rTxt.Name = (String)tVal[0].Value;

                    rTxt.Font = (String)tVal[1].Value;

                    rTxt.Height = (Double)tVal[2].Value;

                    rTxt.WidthFactor = (Double)tVal[3].Value;

                    rTxt.ObliqueAngle = (Double)tVal[4].Value;
                }

                catch

                {
                    // The caller's own object is returned, not a copy. Changes the caller makes to
                    // the result, as SMStyle does with cTxt, also change the object it passed in.
                    rTxt = val;

                }

                finally
                {
                    // The transaction only read objects; it is committed in finally whether or not
                    // the lookup failed.
                    tr.Commit();

                }
            }//using

            return rTxt;

        }

        //Get Value from Drawing
        //value required
        private static string GetDwg(string key, string val)
        {

            // Returns the first value of the Xrecord under key as a string, or val when the entry
            // is missing. A first value that is not a string also gives val, because the cast
            // throws.
            string rTxt = val;

            Database WorkingDatabase = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = WorkingDatabase.TransactionManager.StartTransaction())
            {

                DBDictionary nod = (DBDictionary)tr.GetObject(WorkingDatabase.NamedObjectsDictionaryId, OpenMode.ForRead);

                try
                {
                    DBDictionary smDict = (DBDictionary)tr.GetObject(nod.GetAt(dictionaryKeyName), OpenMode.ForRead);

                    Xrecord xRec = (Xrecord)tr.GetObject(smDict.GetAt(key), OpenMode.ForRead);

                    TypedValue[] tVal = xRec.Data.AsArray();

                    rTxt = (String)tVal[0].Value;

                }

                catch //존재하지 않을 경우.

                {

                }

                // The empty catch leaves rTxt at val, so commit is always reached.
                tr.Commit();

            }//using

            return rTxt;

        }

        //Get Value from Drawing
        //int required    
        private static int GetDwg(string key, int val)
        {

            // Same lookup as the string overload, but it expects a boxed Int32, the form
            // SetDwg(string, int) writes. A value boxed as any other type gives val, because
            // unboxing needs the exact type.
            int rTxt = val;

            Database WorkingDatabase = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = WorkingDatabase.TransactionManager.StartTransaction())
            {

                DBDictionary nod = (DBDictionary)tr.GetObject(WorkingDatabase.NamedObjectsDictionaryId, OpenMode.ForRead);

                try
                {
                    DBDictionary smDict = (DBDictionary)tr.GetObject(nod.GetAt(dictionaryKeyName), OpenMode.ForRead);

                    Xrecord xRec = (Xrecord)tr.GetObject(smDict.GetAt(key), OpenMode.ForRead);

                    TypedValue[] tVal = xRec.Data.AsArray();

                    rTxt = (Int32)tVal[0].Value;

                }

                catch

                { }

                tr.Commit();

            }//using

            return rTxt;

        }

        //Get Value from Drawing
        //double required
        private static double GetDwg(string key, double val)
        {

            // Reads a boxed double; any other type or a missing entry gives val. SMStyle uses this
            // for HorizScale with a default of 40.0.
            double rTxt = val;

            Database WorkingDatabase = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = WorkingDatabase.TransactionManager.StartTransaction())
            {

                DBDictionary nod = (DBDictionary)tr.GetObject(WorkingDatabase.NamedObjectsDictionaryId, OpenMode.ForRead);

                try
                {
                    DBDictionary smDict = (DBDictionary)tr.GetObject(nod.GetAt(dictionaryKeyName), OpenMode.ForRead);

                    Xrecord xRec = (Xrecord)tr.GetObject(smDict.GetAt(key), OpenMode.ForRead);

                    TypedValue[] tVal = xRec.Data.AsArray();

                    rTxt = (Double)tVal[0].Value;

                }

                catch

                { }

                tr.Commit();

            }//using

            return rTxt;

        }

        //SetDwg //int required
        private static void SetDwg(string key, int val)
        {

            // Follows the same create-or-update flow as the style overload, but stores a single
            // Int32, which is what GetDwg(string, int) reads back.
            Database WorkingDatabase = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = WorkingDatabase.TransactionManager.StartTransaction())
            {

                DBDictionary nod = (DBDictionary)tr.GetObject(WorkingDatabase.NamedObjectsDictionaryId, OpenMode.ForRead);

                DBDictionary smDict;

                try
                {

                    smDict = (DBDictionary)tr.GetObject(nod.GetAt(dictionaryKeyName), OpenMode.ForWrite);

                }

                catch
                {

                    nod.UpgradeOpen();

                    smDict = new DBDictionary();

                    nod.SetAt(dictionaryKeyName, smDict);

                    tr.AddNewlyCreatedDBObject(smDict, true);

                }

                Xrecord xRec;

                try
                {

                    xRec = (Xrecord)tr.GetObject(smDict.GetAt(key), OpenMode.ForWrite);

                    xRec.Data = new ResultBuffer(new TypedValue((int)DxfCode.Int32, val));

                }

                catch

                {

                    xRec = new Xrecord();

                    xRec.Data = new ResultBuffer(new TypedValue((int)DxfCode.Int32, val));

                    smDict.SetAt(key, xRec);

                    tr.AddNewlyCreatedDBObject(xRec, true);

                }

                tr.Commit();

            }

        }

        // Check if the style is annotative
        private static bool styleAn(string styleName)
        {
            // Reports whether a text style with this name already exists and is marked annotative.
            // It is false when the style is absent or any exception occurs.
            bool checkAn = false;
            ObjectId StyleId;
            StyleId = new ObjectId();
            Database WorkingDatabase = HostApplicationServices.WorkingDatabase;

            using (Transaction tm2 = WorkingDatabase.TransactionManager.StartTransaction())
            {

                try
                {
                    TextStyleTable textStyleTable = (TextStyleTable)tm2.GetObject(WorkingDatabase.TextStyleTableId, OpenMode.ForRead);

                    if (textStyleTable.Has(styleName))
                    {
                        StyleId = textStyleTable[styleName];

                        TextStyleTableRecord textStyleRecord1 = (TextStyleTableRecord)tm2.GetObject(StyleId, OpenMode.ForWrite);

                        AnnotativeStates Ann = textStyleRecord1.Annotative;

                        // Only AnnotativeStates.True counts; False and NotApplicable both leave
                        // the result false.
                        if (Ann == AnnotativeStates.True) checkAn = true;
                    }

                    else

                    { checkAn = false; }

                }

                catch { }

                // The catch is empty, so commit runs after both success and failure.
                tm2.Commit();

            };

            return checkAn;

        }







        //External Command Called by Lisp
        //(SMStyle style_type)
        //return "Style Name"

        [LispFunction("SMStyle")]
        public static object SMStyle(ResultBuffer resbuf)
        {
            // Lisp entry point called as (SMStyle "StyleSmall") that returns the style name as a
            // string. Steps: check for exactly one string argument; take the built-in defaults for
            // the keyword; let stored settings override them; repair and persist invalid height,
            // width or angle; compute model and paper heights; create or update the style records
            // and make one current.
            Editor acDocEd = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

            ResultBuffer rslt = new ResultBuffer();

            object oRet = null;

            // Returning null gives nil to the Lisp caller, as every error return here does.
            if (resbuf == null)
            {
                acDocEd.WriteMessage("\n; error too few arguments: style name ");
                return null;
            }

            Array arrResBuf = resbuf.AsArray();

            // Exactly one argument is accepted; more than one prints an error and returns nil.
            if (1 < arrResBuf.Length)

            {
                acDocEd.WriteMessage("\n; error too many arguments: style name ");
                return oRet;
            }

            TypedValue[] resargs = resbuf.AsArray();



            // Numbers, symbols and lists are rejected, and only text arguments continue.
            if (resargs[0].TypeCode != (int)LispDataType.Text)
            {
                acDocEd.WriteMessage("\nInvalid argument. argument is not a string. ");
                return oRet;
            }

            string sType = Convert.ToString(((TypedValue)arrResBuf.GetValue(0)).Value);

            ObjectId trId;

            Database WorkingDatabase = HostApplicationServices.WorkingDatabase;

            /////////////////

            string paperStyleName = "";

            // Multiplier for the height of non-annotative styles; 40 when the drawing stores none
            // or stores a non-double.
            double horizScale = GetDwg("HorizScale", 40.0);

            SMTextStyle cTxtStyle = new SMTextStyle();

            // Built-in defaults per keyword; an unknown keyword gets the L100 small style. Several
            // keywords share a style name (StyleSmall, ProfileSmall and the default all use L100),
            // so applying one keyword rewrites the style record the others use.
            switch (sType)
            {
                case "StyleSmall":
                    cTxtStyle.Name = "L100";
                    cTxtStyle.Font = "MONOPLEX";
                    cTxtStyle.Height = 0.1;
                    break;

                case "StyleMedium":
                    cTxtStyle.Name = "L150";
                    cTxtStyle.Font = "MONOPLEX";
                    cTxtStyle.Height = 0.15;
                    break;

                case "StyleLarge":
                    cTxtStyle.Name = "L200";
                    cTxtStyle.Font = "MONOPLEX";
                    cTxtStyle.Height = 0.2;
                    break;

                case "ProfileSmall":
                    cTxtStyle.Name = "L100";
                    cTxtStyle.Font = "MONOPLEX";
                    cTxtStyle.Height = 0.1;
                    break;

                case "ProfileMedium":
                    cTxtStyle.Name = "L150";
                    cTxtStyle.Font = "MONOPLEX";
                    cTxtStyle.Height = 0.15;
                    break;

                case "ProfileLarge":
                    cTxtStyle.Name = "L200";
                    cTxtStyle.Font = "MONOPLEX";
                    cTxtStyle.Height = 0.2;
                    break;

                case "StyleFilled":
                    cTxtStyle.Name = "F400";
                    cTxtStyle.Font = "FIL1";
                    cTxtStyle.Height = 0.4;
                    break;

                case "StyleShadow":
                    cTxtStyle.Name = "SD200";
                    cTxtStyle.Font = "SHADOW";
                    cTxtStyle.Height = 0.2;
                    break;

                case "StyleDashed":
                    cTxtStyle.Name = "D200";
                    cTxtStyle.Font = "DASHED";
                    cTxtStyle.Height = 0.2;
                    break;

                case "StyleDimension":
                    cTxtStyle.Name = "D100";
                    cTxtStyle.Font = "MONOPLEX";
                    cTxtStyle.Height = 0.1;
                    break;

                case "StreatMain":
                    cTxtStyle.Name = "L200";
                    cTxtStyle.Font = "MONOPLEX";
                    cTxtStyle.Height = 0.2;
                    break;

                case "StreetSide":
                    cTxtStyle.Name = "L150";
                    cTxtStyle.Font = "MONOPLEX";
                    cTxtStyle.Height = 0.15;
                    break;

                case "LotRegular":
                    cTxtStyle.Name = "L200";
                    cTxtStyle.Font = "MONOPLEX";
                    cTxtStyle.Height = 0.2;
                    break;

                // SD200 is also the name for StyleShadow, which uses the SHADOW font. Whichever
                // keyword is applied last sets the font of that record.
                case "LotShadow":
                    cTxtStyle.Name = "SD200";
                    cTxtStyle.Font = "MONOPLEX";
                    cTxtStyle.Height = 0.2;
                    break;

                default:
                    cTxtStyle.Name = "L100";
                    cTxtStyle.Font = "MONOPLEX";
                    cTxtStyle.Height = 0.1;
                    break;



            }

            // Stored settings saved under the keyword replace the defaults. When nothing valid is
            // stored, cTxt is the cTxtStyle object itself.
            SMTextStyle cTxt = GetDwg(sType, cTxtStyle);

            bool loc_An = false;

            // Normalizes the flag: a stored 1 stays 1, and anything else (including a missing
            // entry) is written as 0. After this call the key always exists in the drawing.
            if (1 == GetDwg("AnnotativeStyles", 0))

            {
                SetDwg("AnnotativeStyles", 1);

                loc_An = true;
            }

            else

            {
                SetDwg("AnnotativeStyles", 0);

                loc_An = false;
            }

            string txtName = cTxt.Name;

            string txtFont = cTxt.Font;

            double txtHeight = cTxt.Height;

            double txtWidth = cTxt.WidthFactor;

            double txtObliqueAngle = cTxt.ObliqueAngle;



            // A stored non-positive height is replaced by the keyword's built-in height (the same
            // values as the first switch) and written back. This repairs the drawing setting for
            // later calls.
            if (txtHeight <= 0)

            {

                switch (sType)
                {
                    case "StyleSmall":
                        txtHeight = 0.1;
                        break;

                    case "StyleMedium":
                        txtHeight = 0.15;
                        break;

                    case "StyleLarge":
                        txtHeight = 0.2;
                        break;

                    case "ProfileSmall":
                        txtHeight = 0.1;
                        break;

                    case "ProfileMedium":
                        txtHeight = 0.15;
                        break;

                    case "ProfileLarge":
                        txtHeight = 0.2;
                        break;

                    case "StyleFilled":
                        txtHeight = 0.4;
                        break;

                    case "StyleShadow":
                        txtHeight = 0.2;
                        break;

                    case "StyleDashed":
                        txtHeight = 0.2;
                        break;

                    case "StyleDimension":
                        txtHeight = 0.1;
                        break;

                    case "StreatMain":
                        txtHeight = 0.2;
                        break;

                    case "StreetSide":
                        txtHeight = 0.15;
                        break;

                    case "LotRegular":
                        txtHeight = 0.2;
                        break;

                    case "LotShadow":
                        txtHeight = 0.2;
                        break;

                    default:
                        txtHeight = 0.1;
                        break;


                }

                cTxt.Height = txtHeight;

                // Saves the whole cTxt. Any later repair in this call saves again, so its write
                // includes this corrected height.
                SetDwg(sType, cTxt);

            }

            // Width factors outside 0.4 to 5.0 fall back to 1.0 and are persisted; for example, a
            // stored 6.0 becomes 1.0.
            if (txtWidth < 0.4 || 5.0 < txtWidth)
            {
                txtWidth = 1.0;

                cTxt.WidthFactor = txtWidth;

                SetDwg(sType, cTxt);
            }

            // Oblique angles beyond plus or minus 85 degrees fall back to 0 and are persisted; for
            // example, 90 becomes 0.
            if (txtObliqueAngle < -85.0 || 85.0 < txtObliqueAngle)
            {

                txtObliqueAngle = 0.0;

                cTxt.ObliqueAngle = txtObliqueAngle;

                SetDwg(sType, cTxt);

            }



            // TILEMODE 0 with CVPORT 1 means paper space is active on a layout, not inside a
            // viewport.
            short getTILEMODE = (short)Bricscad.ApplicationServices.Application.GetSystemVariable("TILEMODE");

            short getCVPORT = (short)Bricscad.ApplicationServices.Application.GetSystemVariable("CVPORT");

            // This checks the annotative state the style already has in the drawing, before this
            // call changes it. So loc_An does not affect whether a -PS style is made.
            bool sType_An = styleAn(txtName);

            if (getTILEMODE == 0 && getCVPORT == 1 && sType_An == false)

            {
                // The paper space copy is named after the main style; for example, L100 gives
                // L100-PS.
                paperStyleName = txtName + "-PS";
            }

            double paperTxtHeight = txtHeight;

            // Feet is the default. With Feet and a non-annotative style, height 0.1 at scale 40
            // gives a model height of 4.0 and a paper height of 0.1. With any other unit type,
            // both heights are multiplied by 0.0254: paper 0.1 becomes 0.00254, and model 0.1 at
            // scale 40 becomes 0.1016. An annotative model height is not multiplied by the scale.
            string unitType = GetDwg("UnitType", "Feet");

            if (unitType == "Feet")
            {

                paperTxtHeight = txtHeight;

                if (!loc_An) txtHeight *= horizScale;

            }

            else

            {
                paperTxtHeight = txtHeight * 0.0254;

                if (!loc_An) txtHeight = txtHeight * horizScale * 0.0254;

                else txtHeight *= 0.0254;
            }

            // Getting Styled for dimension            
            SMTextStyle defaultStyle = new SMTextStyle();

            // Reads the stored StyleSmall settings. A dimension style whose stored name matches
            // the small style's name is given text height 0 rather than a fixed scaled height.
            SMTextStyle smallStyle = SMTools.GetDwg("StyleSmall", defaultStyle);

            string smallStyleName = smallStyle.Name;

            double dTxtHeight;

            if (sType == "StyleDimension" && smallStyleName == txtName)
            { dTxtHeight = 0; }
            else { dTxtHeight = txtHeight; }

            // All style table changes happen in this transaction. It is committed in finally, even
            // after a caught exception, so changes made before an error are kept and txtName is
            // still returned.
            using (Transaction tm = WorkingDatabase.TransactionManager.StartTransaction())
            {

                try
                {
                    TextStyleTable textStyleTable = (TextStyleTable)tm.GetObject(WorkingDatabase.TextStyleTableId, OpenMode.ForRead);

                    if (textStyleTable.Has(txtName))
                    {
                        // An existing style is modified in place. The font, height, annotative
                        // flag, oblique angle and width factor are all overwritten from the values
                        // computed above.
                        trId = textStyleTable[txtName];

                        TextStyleTableRecord textStyleRecord1 = (TextStyleTableRecord)tm.GetObject(trId, OpenMode.ForWrite);

                        textStyleTable.UpgradeOpen();

                        textStyleRecord1.FileName = txtFont;

                        // This is the scaled height, or 0 in the dimension case above.
                        textStyleRecord1.TextSize = dTxtHeight;

                        if (loc_An) textStyleRecord1.Annotative = AnnotativeStates.True; else textStyleRecord1.Annotative = AnnotativeStates.False;

                        textStyleRecord1.ObliquingAngle = SMTools.DTR(txtObliqueAngle);

                        textStyleRecord1.XScale = txtWidth;

                        // Makes this style the drawing's current text style.
                        WorkingDatabase.Textstyle = trId;
                    }
                    else

                    {

                        textStyleTable.UpgradeOpen();

                        // No style with this name exists, so a new record is built with the same
                        // properties and added to the table.
                        TextStyleTableRecord textStyleRecord1 = new TextStyleTableRecord();

                        textStyleRecord1.Name = txtName;

                        textStyleRecord1.FileName = txtFont;

                        textStyleRecord1.TextSize = dTxtHeight;

                        if (loc_An) textStyleRecord1.Annotative = AnnotativeStates.True; else textStyleRecord1.Annotative = AnnotativeStates.False;

                        textStyleRecord1.ObliquingAngle = DTR(txtObliqueAngle);

                        textStyleRecord1.XScale = txtWidth;

                        textStyleTable.Add(textStyleRecord1);

                        // Registers the new record with the transaction so it is committed along
                        // with the table change.
                        tm.TransactionManager.AddNewlyCreatedDBObject(textStyleRecord1, true);

                        trId = textStyleRecord1.ObjectId;

                        WorkingDatabase.Textstyle = trId;

                    }

                    // Set only in paper space for a style that is not already annotative. The copy
                    // receives the unscaled paper height and then becomes the current style in
                    // place of the main one.
                    if (paperStyleName != "")
                    {
                        if (textStyleTable.Has(paperStyleName))
                        {
                            trId = textStyleTable[paperStyleName];

                            TextStyleTableRecord textStyleRecord1 = (TextStyleTableRecord)tm.GetObject(trId, OpenMode.ForWrite);



                            textStyleTable.UpgradeOpen();

                            textStyleRecord1.FileName = txtFont;

                            textStyleRecord1.TextSize = paperTxtHeight;

                            if (loc_An) textStyleRecord1.Annotative = AnnotativeStates.True; else textStyleRecord1.Annotative = AnnotativeStates.False;

                            textStyleRecord1.ObliquingAngle = DTR(txtObliqueAngle);

                            textStyleRecord1.XScale = txtWidth;

                            WorkingDatabase.Textstyle = trId;

                        }

                        else

                        {

                            textStyleTable.UpgradeOpen();

                            TextStyleTableRecord textStyleRecord1 = new TextStyleTableRecord();

                            textStyleRecord1.Name = paperStyleName;

                            textStyleRecord1.FileName = txtFont;

                            textStyleRecord1.TextSize = paperTxtHeight;

                            if (loc_An) textStyleRecord1.Annotative = AnnotativeStates.True; else textStyleRecord1.Annotative = AnnotativeStates.False;

                            textStyleRecord1.ObliquingAngle = DTR(txtObliqueAngle);

                            textStyleRecord1.XScale = txtWidth;

                            textStyleTable.Add(textStyleRecord1);

                            tm.TransactionManager.AddNewlyCreatedDBObject(textStyleRecord1, true);

                            trId = textStyleRecord1.ObjectId;

                            WorkingDatabase.Textstyle = trId;

                        }
                    }

                }

                catch (System.Exception ex)
                {
                    // The message is captured but not shown or rethrown, so a failure here is
                    // silent to the Lisp caller.
                    string message = ex.Message;
                }

                finally
                {

                    tm.Commit();

                }

            }//using

            // The main style name is returned even when the -PS copy was made current or the
            // transaction hit an error.
            oRet = txtName;

            return oRet;

        } //SMStyle()



        /// <summary>
        /// True when any part of the form's bounds overlaps any monitor's working area. A form
        /// lying completely off every screen gives false.
        /// </summary>
        public static bool IsOnScreen(Form form)
        {
            Rectangle formRectangle = new Rectangle(form.Left, form.Top, form.Width, form.Height);
            return Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(formRectangle));
        }

        /// <summary>
        /// Shows, updates or closes the progress meter dialog
        /// </summary>
        /// <param name="resbuf"></param>
        [LispFunction("smProgressMeter")]
        public void smProgressMeter(ResultBuffer resbuf)
        {

            // Lisp arguments are read by position as title, message, maximum and value. Each one
            // keeps its placeholder (empty string or -1) unless it has the expected type, and -1
            // then means "not given".
            string sProgressTitle = "";
            string sProgressMessage = "";
            int iProgressValue = -1;
            int iProgressMaxValue = -1; ;

            // TypedValue from Lisp 
            ResultBuffer rslt = new ResultBuffer();
            Array arrResBuf = null;
            TypedValue[] resargs = null;

            // get arguments
            if (resbuf != null)
            {
                arrResBuf = resbuf.AsArray();
                resargs = resbuf.AsArray();
            }
            // first arg: title
            if (resargs != null && resargs[0].TypeCode == (int)LispDataType.Text)
            {
                sProgressTitle = Convert.ToString(((TypedValue)arrResBuf.GetValue(0)).Value);
            }
            // second arg of list
            if (resargs != null && resargs[1].TypeCode == (int)LispDataType.Text)
            {
                sProgressMessage = Convert.ToString(((TypedValue)arrResBuf.GetValue(1)).Value);
            }
            // thrid arg of list
            if (resargs != null && resargs[2].TypeCode == (int)LispDataType.Int16)
            {
                // Only 16-bit Lisp integers are accepted for the maximum and the value; a real or
                // a 32-bit integer leaves -1.
                iProgressMaxValue = Convert.ToInt16(((TypedValue)arrResBuf.GetValue(2)).Value);
            }
            // fourth arg of list
            if (resargs != null && resargs[3].TypeCode == (int)LispDataType.Int16)
            {
                iProgressValue = Convert.ToInt16(((TypedValue)arrResBuf.GetValue(3)).Value);
            }

            bool visible = false;

            try
            {
                if (prgDialog != null)
                {
                    visible = prgDialog.Visible;
                }
                // create dialog and show
                if ((prgDialog == null || !prgDialog.Loaded || !visible) && iProgressMaxValue != -1)
                {
                    // A new dialog is created only when a maximum was given and no loaded, visible
                    // dialog is held. A hidden or unloaded one is replaced rather than reused.
                    prgDialog = new frmProgressMeter(
                        sProgressTitle,
                        sProgressMessage,
                        iProgressMaxValue
                        );
                    Bricscad.ApplicationServices.Application.ShowModelessDialog(prgDialog);
                    // Loaded marks the dialog as active. smProgressMeterOpen reports this flag,
                    // and every close path clears it.
                    prgDialog.Loaded = true;
                }
                else
                {
                    //If it exist and it is closed again show it
                    if (prgDialog != null && prgDialog.Loaded)
                    {
                        // A held dialog that is minimized is restored. Otherwise it is set to
                        // Normal if it is on a screen, or moved if it is not.
                        if (prgDialog.WindowState == FormWindowState.Minimized)
                        {
                            prgDialog.WindowState = FormWindowState.Normal;
                        }
                        else
                        {
                            if (IsOnScreen(prgDialog))
                            {
                                prgDialog.WindowState = FormWindowState.Normal;
                            }
                            else
                            {
                                // The form lis located outside the visable area.
                                Window mainWindow = Bricscad.ApplicationServices.Application.MainWindow;

                                IntPtr hwnd = mainWindow.Handle;

                                Screen scr = Screen.FromHandle(hwnd);

                                Rectangle rect = scr.WorkingArea;

                                // Centers the dialog on the working area of the monitor holding
                                // the main window, clamped so the top-left corner stays inside.
                                // For example, a 400-wide dialog on a 1920-wide area at X 0 goes
                                // to X 760.
                                prgDialog.Location = new Point()
                                {
                                    X = Math.Max(rect.X, rect.X + (rect.Width - prgDialog.Width) / 2),
                                    Y = Math.Max(rect.Y, rect.Y + (rect.Height - prgDialog.Height) / 2)
                                };
                            }
                        }
                    }
                }
                // An empty title or message leaves the dialog's current text unchanged.
                if (sProgressTitle != "")
                {
                    prgDialog.ProgressTitle = sProgressTitle;
                }
                if (sProgressMessage != "")
                {
                    prgDialog.ProgressMessage = sProgressMessage;
                }
                // An omitted maximum keeps the dialog's own maximum for the comparison below. When
                // no dialog is held here, the access throws and the catch leaves prgDialog null.
                if (iProgressMaxValue == -1)
                { iProgressMaxValue = prgDialog.ProgressMaxValue; }
                else { prgDialog.ProgressMaxValue = iProgressMaxValue; }
                // A value of -1 (or an omitted value) closes the dialog. A value up to the maximum
                // moves the bar. A value above the maximum also closes it; for example, value 11
                // with maximum 10 closes.
                if (iProgressValue == -1) // close the form if -1 is the argument
                {
                    if (prgDialog != null)
                    {
                        prgDialog.Loaded = false;
                        prgDialog.Close();
                        prgDialog = null;
                    }
                }
                else if (iProgressValue <= iProgressMaxValue && prgDialog != null)
                {
                    prgDialog.ProgressValue = iProgressValue;
                }
                else
                {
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
                // Any failure closes whatever dialog is held and drops the reference, so the next
                // call that gives a maximum starts a fresh dialog.
                if (prgDialog != null)
                {
                    prgDialog.Loaded = false;
                    prgDialog.Close();
                }
                prgDialog = null;
            }
            finally { }
        }

        /// <summary>
        /// Returns whether the progress meter dialog is open
        /// </summary>
        /// <param name="resbuf"></param>
        [LispFunction("smProgressMeterOpen")]
        public bool smProgressMeterOpen(ResultBuffer resbuf)
        {

            // True only when a dialog is held and still flagged Loaded; the Lisp argument is
            // ignored.
            bool isOpen = false;

            if (prgDialog == null) { isOpen = false; }
            else if (!prgDialog.Loaded)
            { isOpen = false; }
            else { isOpen = true; }

            return isOpen;
        }


        // is source file same time with temporary file

        public static bool IsDateEq(string sFNm, string dFNm)
        {

            // True only when both files exist and their creation times are exactly equal.
            // Last-write times are not compared, and a missing file gives false.
            bool rVal = false;

            if (File.Exists(sFNm) && File.Exists(dFNm))
            {
                FileInfo sCname = new FileInfo(sFNm);

                DateTime sCTime = sCname.CreationTime;

                FileInfo dCname = new FileInfo(dFNm);

                DateTime dCTime = dCname.CreationTime;

                if (DateTime.Equals(sCTime, dCTime)) rVal = true; else rVal = false;
            }

            return rVal;
        }
    }
}
