using System;
using System.Collections.Generic;
using System.Linq;


using static VellaVo.ACADTools.EditorUtils;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.DatabaseServices;
using ACAD_Geom = Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;

namespace VellaVo.C3DTools
{
    class C3DCorridors
    {
        /// <summary>
        /// Holds one result point. As filled below, X is station, Y is offset, Z is elevation, and
        /// code is the corridor code that selected it.
        /// </summary>
        public class PointWCode
        {
            public double X;
            public double Y;
            public double Z;
            public string code;

            //default constructor
            public PointWCode()
            {
                X = 0.00;
                Y = 0.00;
                Z = 0.00;
                code = "";

            }//End constructor

            //constructor
            public PointWCode(double ptX,double ptY,double ptZ,string ptCode)
            {
                X= ptX;
                Y= ptY;
                Z= ptZ;
                code= ptCode;

            }//End constructor


        }//End class PointWCode


        /// <summary>
        /// LISP: (smGetCorridorBaselineList corridorHandle). Returns the baseline names in
        /// collection order, or nil when there are none or on error.
        /// </summary>
        [LispFunction(
         "smGetCorridorBaselineList")]
        public ResultBuffer smGetCorridorBaselineList(ResultBuffer resBuf)
        {
            ResultBuffer res = new ResultBuffer();
            if (resBuf == null)
            {
                Write("\n; error: too few arguments ");
                return (null);
            }

            // the array of arguments 
            Array arr = resBuf.AsArray();

            // getting too many arguments 
            if (1 < arr.Length)
            {
                Write("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] pr = resBuf.AsArray();

            // getting wrong type of arguments 

            if (pr[0].TypeCode != (int)LispDataType.Text)
            {

                String pr0 = Convert.ToString(((TypedValue)arr.GetValue(0)).Value);

                Write("\n; error: bad argument type: stringp " + pr0 + " ");
                return null;
            }

            //It will help to open the active drawing file
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            //You will have to open a database in order to access its objects
            Database db = doc.Database;

            string corridorHandle = Convert.ToString(((TypedValue)arr.GetValue(0)).Value);

            try
            {
                //We will start a transaction so that if any error happens automatically all operations get rolled back
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // The handle string is parsed as hexadecimal, e.g. "2A3" gives 675. A non-hex
                    // string throws here and the catch below returns nil.
                    long ln = Convert.ToInt64(corridorHandle, 16);
                    Handle han = new Handle(ln);
                    ObjectId extObjId = db.GetObjectId(false, han, 0);

                    string noNamePrefix = "No Name ";
                    int cnt = 1;
                    List<string> baseLst = new List<string>();
                    //Start get list of corridor baselines 
                    Autodesk.Civil.DatabaseServices.Corridor civObj = (Autodesk.Civil.DatabaseServices.Corridor)tr.GetObject(extObjId, OpenMode.ForWrite);
                    // If the handle names something other than a corridor, the cast above throws
                    // and the call returns nil.
                    BaselineCollection baselines = civObj.Baselines;
                    foreach (Baseline baseline in baselines)
                    {
                        string baselineName = baseline.Name;
                        // Only unnamed baselines advance cnt, so with baselines "", "Main", "" the
                        // list is "No Name 1", "Main", "No Name 2". The data and SOE functions
                        // rebuild names the same way and must stay in step with this.
                        if (baselineName == "")
                        {
                            string cntStr = cnt.ToString();
                            baselineName = noNamePrefix + cntStr;
                            baseLst.Add(baselineName);
                            cnt = 1 + cnt;
                        }//End if
                        else
                        {
                            baseLst.Add(baselineName);
                        }//End else

                    }//End foreach
                    //End get list of corridor baselines 

                    //if corridor has baselines  
                    if (0 < baseLst.Count)
                    {
                        // A corridor without baselines gives nil, not an empty list.
                        res.Add(new TypedValue((int)LispDataType.ListBegin));
                        foreach (string baseName in baseLst)
                        {
                            res.Add(new TypedValue((int)LispDataType.Text, baseName));
                        }//End foreach
                        res.Add(new TypedValue((int)LispDataType.ListEnd));
                    }//End if
                    else
                    {
                        res = null;
                    }//End else

                    tr.Commit();
                }//End Using statement
            }//End Try Block statement
            catch (System.Exception error)
            {
                // Any failure is printed and turned into nil, so the LISP caller gets nil instead
                // of an exception.
                Write("\nException Message is  : " + error.Message);
                res = null;
            }
            return res;
        }// end function smGetCorridorBaselineList

        /// <summary>
        /// LISP: (smGetCorridorBaselineData corridorHandle baselineName). Returns (alignName site
        /// alignHandle profName profHandle stations mainCodes offsetCodes), or nil if no baseline
        /// matches or on error.
        /// </summary>
        [LispFunction(
         "smGetCorridorBaselineData")]
        public ResultBuffer smGetCorridorBaselineData(ResultBuffer resBuf)
        {
            ResultBuffer res = new ResultBuffer();
            if (resBuf == null)
            {
                Write("\n; error: too few arguments ");
                return (null);
            }

            // the array of arguments 
            Array arr = resBuf.AsArray();

            //argument 2 for ecsonally
            if (arr.Length < 2)
            {
                Write("\n; error: too few arguments ");
                return (null);
            }

            // getting too many arguments 
            if (2 < arr.Length)
            {
                Write("\n; error: too many arguments ");
                return (null);
            }

            TypedValue[] pr = resBuf.AsArray();

            // getting wrong type of argument 
            if (pr[0].TypeCode != (int)LispDataType.Text)
            {

                String pr0 = Convert.ToString(((TypedValue)arr.GetValue(0)).Value);

                Write("\n; error: bad argument type: stringp " + pr0 + " ");
                return null;
            }

            // getting wrong type of argument 
            if (pr[1].TypeCode != (int)LispDataType.Text)
            {

                String pr1 = Convert.ToString(((TypedValue)arr.GetValue(1)).Value);

                Write("\n; error: bad argument type: stringp " + pr1 + " ");
                return null;
            }

            //It will help to open the active drawing file
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            //You will have to open a database in order to access its objects
            Database db = doc.Database;

            string corridorHandle = Convert.ToString(((TypedValue)arr.GetValue(0)).Value);
            string desiredBaselineName = Convert.ToString(((TypedValue)arr.GetValue(1)).Value);

            //Wrap a try-catch block to catch the errors with exact line of execution
            try
            {
                //We will start a transaction so that if any error happens automatically all operations get rolled back
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long ln = Convert.ToInt64(corridorHandle, 16);
                    Handle han = new Handle(ln);
                    ObjectId extObjId = db.GetObjectId(false, han, 0);

                    double[] sortedStations = null;
                    string[] mntLnCds = null;
                    string[] offLnCds = null;
                    string algnHandle = "";
                    string profHandle = "";
                    string algnName = "";
                    string profName = "";
                    string siteName = "";
                    //Start get list of corridor baselines 
                    Autodesk.Civil.DatabaseServices.Corridor civObj = (Autodesk.Civil.DatabaseServices.Corridor)tr.GetObject(extObjId, OpenMode.ForWrite);
                    BaselineCollection baselines = civObj.Baselines;
                    int nameCnt = 1;
                    foreach (Baseline baseline in baselines)
                    {
                        string baselineName = baseline.Name;
                        // Unnamed baselines are numbered exactly as in smGetCorridorBaselineList:
                        // the counter advances only on unnamed ones, starting at 1. This keeps a
                        // "No Name n" returned there resolving to the same baseline here.
                        if (baselineName == "") baselineName = "No Name " + (nameCnt++).ToString();
                        // The loop never breaks, so if two baselines share a name, the last one's
                        // data overwrites the earlier ones.
                        if (desiredBaselineName == baselineName)
                        {
                            ObjectId algnObjId = baseline.AlignmentId;
                            Autodesk.Civil.DatabaseServices.Alignment algnObj = (Autodesk.Civil.DatabaseServices.Alignment)tr.GetObject(algnObjId, OpenMode.ForRead);
                            // Handle.ToString gives the hex form, the same form these functions
                            // accept as a corridor handle.
                            algnHandle = algnObj.Handle.ToString();
                            algnName = algnObj.Name;
                            siteName = algnObj.SiteName;
                            ObjectId profObjId = baseline.ProfileId;
                            Profile profObj = (Profile)tr.GetObject(profObjId, OpenMode.ForRead);
                            profHandle = profObj.Handle.ToString();
                            profName = profObj.Name;
                            sortedStations = baseline.SortedStations();
                            BaselineFeatureLines mntChrCol = baseline.MainBaselineFeatureLines;
                            mntLnCds = mntChrCol.CodeNames();
                            BaselineFeatureLinesCollection offCurCol = baseline.OffsetBaselineFeatureLinesCol;
                            offLnCds = offCurCol.CodeNames();
                        }//End if
                    }//End foreach
                    //End get list of corridor baselines 


                    //if baseline was found and used to create the point print single point
                    if (algnName != "")
                    {
                        // The alignment name doubles as the found flag; an alignment without a
                        // site is reported as "*Siteless*".
                        if (siteName == "")
                        {
                            siteName = "*Siteless*";
                        }//End if

                        res.Add(new TypedValue((int)LispDataType.ListBegin));

                        res.Add(new TypedValue((int)LispDataType.Text, algnName));
                        res.Add(new TypedValue((int)LispDataType.Text, siteName));
                        res.Add(new TypedValue((int)LispDataType.Text, algnHandle));
                        res.Add(new TypedValue((int)LispDataType.Text, profName));
                        res.Add(new TypedValue((int)LispDataType.Text, profHandle));

                        // The three arrays are set together with algnName, so they are filled
                        // here. Empty ones are emitted as nil, which keeps the result at eight
                        // elements in fixed positions.
                        if (0 != sortedStations.Length)
                        {
                            res.Add(new TypedValue((int)LispDataType.ListBegin));
                            foreach (double station in sortedStations)
                            {
                                res.Add(new TypedValue((int)LispDataType.Double, station));
                            }//End foreach
                            res.Add(new TypedValue((int)LispDataType.ListEnd));
                        }//End if
                        else
                        {
                            res.Add(new TypedValue((int)LispDataType.Nil));
                        }//End else

                        if (0 != mntLnCds.Length)
                        {
                            res.Add(new TypedValue((int)LispDataType.ListBegin));
                            foreach (string lnCd in mntLnCds)
                            {
                                res.Add(new TypedValue((int)LispDataType.Text, lnCd));
                            }//End foreach
                            res.Add(new TypedValue((int)LispDataType.ListEnd));
                        }//End if
                        else
                        {
                            res.Add(new TypedValue((int)LispDataType.Nil));
                        }//End else

                        if (0 != offLnCds.Length)
                        {
                            res.Add(new TypedValue((int)LispDataType.ListBegin));
                            foreach (string offLnCd in offLnCds)
                            {
                                res.Add(new TypedValue((int)LispDataType.Text, offLnCd));
                            }//End foreach
                            res.Add(new TypedValue((int)LispDataType.ListEnd));
                        }//End if
                        else
                        {
                            res.Add(new TypedValue((int)LispDataType.Nil));
                        }//End else
                        res.Add(new TypedValue((int)LispDataType.ListEnd));
                    }//End if
                    else
                    {
                        res = null;
                    }//End else


                    tr.Commit();
                }//End Using statement
            }//End Try Block statement
            catch (System.Exception error)
            {
                Write("\nException Message is  : " + error.Message);
                res = null;
            }
            return res;
        }// end function  smGetCorridorBaselineData

//Start function smSOEatSta
        private List<double> stationList = new List<double>();
        private List<ACAD_Geom.Point3d> corridorSOEList = new List<ACAD_Geom.Point3d>();

        //This function will map point to certain object so that I can get the desired data i.e : station, offset and elevation
        private List<double> ckOffSta(List<PointWCode> SOEList, double sta)
        {
            //Create a list to store station
            List<double> staList = new List<double>();

            //Add desired station as a first element
            staList.Add(sta);
                
            //Now loop through Station Offset Elevatio Code list
            foreach (PointWCode ptWCode in SOEList)
            {
                //Get X coordinate of the point i.e. station of the point
                double staX = ptWCode.X;
                
                //Chceck if the station was already in the station list
                if(!staList.Contains(staX))
                {
                    //If not then add it to statio list
                    staList.Add(staX);

                }//End if
                
            }//end foreach

            // The result starts with sta, followed by each distinct point station in first-seen
            // order. For example, sta 100 with points at 100, 99.87 and 100 gives [100, 99.87].
            // Matching uses exact double equality, which works here because the stations were
            // already rounded to 5 decimals.
            return staList;

        }//End function List<double> ckOffSta(List<PointWCode> SOEList, double sta)

        //This function returns offset corrected points off alignment or baseline 
        private ACAD_Geom.Point3d OffAlgn(Autodesk.Civil.DatabaseServices.Alignment algnObj, double elv, CalculatedPoint ptObj)
        {
            // Returns station, offset and elevation of a calculated point as a Point3d. Station
            // comes from the baseline the subassembly is hooked to. Offset and elevation depend on
            // that baseline's type, as below.
            AppliedSubassembly subAsmObj = ptObj.SubassemblyBelongedTo;

            BaseBaseline bseLn = subAsmObj.BaselineHookedTo;

            ObjectId algnObjId = bseLn.AlignmentId;

            CorridorBaselineType lnTyp = bseLn.BaselineType;
            
            //Get the Station Offset Elevation of the point
            ACAD_Geom.Point3d ptSOE = ptObj.StationOffsetElevationToBaseline;
            // For a profile-type baseline the offset is kept as given, and elv (the profile
            // elevation at the station) is added to the relative Z.
            if (lnTyp == CorridorBaselineType.Profile)
            {
                //because the profile has no offset let's get the offset from the offset profile
                double d1 = ptSOE.X;
                double d2 = ptSOE.Y;
                // For example, a relative Z of -0.5 with elv 102.3 gives 101.8.
                double d3 = ptSOE.Z + elv;
                //replace the ptSOE by a new point with the correct offset
                ptSOE = new ACAD_Geom.Point3d(d1, d2, d3);

            }//End if
            else
            {
                //Global coordinate point from station offset elevation 
                ACAD_Geom.Point3d gblPt = bseLn.StationOffsetElevationToXYZ(ptSOE);

                //Get the station and offset from the alignment 
                double staPass = 0.00;
                double offPass = 0.00;
                // Only the offset from algnObj is used. The station stays the one measured on the
                // hooked baseline, and the elevation is the world Z.
                algnObj.StationOffset(gblPt.X, gblPt.Y, ref staPass, ref offPass);

                //create point with Offset from alignment, station from baseline, and elevation from link point elevation
                double d1 = ptSOE.X;
                double d2 = offPass;
                double d3 = gblPt.Z;
                ptSOE = new ACAD_Geom.Point3d(d1, d2, d3);

            }//End else

            //Now truncate the point coordinaties in 5 decimal
            double x = Convert.ToDouble(ptSOE.X.ToString("F5"));
            // Each coordinate is rounded (not truncated) to 5 decimals by a string round trip,
            // e.g. 12.3456789 becomes 12.34568. Both conversions use the current culture, so they
            // agree. Rounding lets coincident points from different links compare equal in the
            // SOELst duplicate check.
            double y = Convert.ToDouble(ptSOE.Y.ToString("F5"));
            double z = Convert.ToDouble(ptSOE.Z.ToString("F5"));
            //Create SOE point related to point object just created
            ptSOE = new ACAD_Geom.Point3d(x, y, z);

            return ptSOE;
        }//End function  OffAlgn(Autodesk.Civil.DatabaseServices.Alignment algnObj,double elv,CalculatedPoint ptObj 


        //This function will retrieve station, offset and elevation of link object its code and return it as string
        private List<PointWCode> LnkSOE(List<String> lnkLst, CalculatedLinkCollection lnkCol, double elv, Autodesk.Civil.DatabaseServices.Alignment algnObj, ref List<ACAD_Geom.Point3d> SOELst)
        {
            //List of point with code
            List<PointWCode> SOECLst = new List<PointWCode>();

            //loop through calculated links 
            foreach (CalculatedLink lnk in lnkCol)
            {
                //Get coordinate points of link object
                CalculatedPointCollection ptCol = lnk.CalculatedPoints;

                //Get corridor code of link object
                CorridorCodeCollection ldCds = lnk.CorridorCodes;

                //get the point object
                CalculatedPoint pt1 = ptCol[0];
                // Each link is read as a pair: the first point goes with the first code and the
                // second point with the second code. A link with fewer than two points throws
                // here, which ends the whole call through the caller's catch.
                CalculatedPoint pt2 = ptCol[1];

                //Initialize code strings
                string cd1 = "";
                string cd2 = "";

                //get the valid code
                if (0 < ldCds.Count)
                {
                    cd1 = ldCds[0];
                }//End if
                // A missing code leaves "", which is only picked up if lnkLst itself contains "".
                if (1 < ldCds.Count)
                {
                    cd2 = ldCds[1];
                }//End if


                //If valid code 1 is in desire code list just add it 
                //To get link cordinates call ptOffAlgn and passed the point object 
                if (lnkLst.Contains(cd1))
                {
                    //Get global coordinate points off alignment
                    ACAD_Geom.Point3d gblPt = OffAlgn(algnObj, elv, pt1);

                    //only add unique point
                    if (!SOELst.Contains(gblPt))
                    {
                        //fill it in list
                        SOELst.Add(gblPt);

                        //fill it in list because same list is used for feature lines
                        //the code will be used to filter the point with certan code
                        SOECLst.Add(new PointWCode(gblPt.X, gblPt.Y, gblPt.Z, cd1));

                    }//end if

                }//end if

                //If valid code 2 is in desire code list just add it 
                //To get link cordinates call ptOffAlgn and passed the point object 
                if (lnkLst.Contains(cd2))
                {
                    //Get global coordinate points off alignment
                    ACAD_Geom.Point3d gblPt = OffAlgn(algnObj, elv, pt2);

                    //only add unique point
                    if (!SOELst.Contains(gblPt))
                    {
                        //fill in list
                        SOELst.Add(gblPt);

                        //fill it in list because same list is used for feature lines
                        //the code will be used to filter the point with certan code
                        SOECLst.Add(new PointWCode(gblPt.X, gblPt.Y, gblPt.Z, cd2));

                    }//end if

                }//End if 


            }//End loop Calculated Links

            // SOELst is appended in place and shared with FlSOE. A point already taken from one
            // link or feature line is skipped later, and the first code seen for it is the one
            // kept.
            return SOECLst;

        }//End Function LnkSOE

        //This function will retrieve station, offset and elevation of feature liner and return it as string
        private List<PointWCode> FlSOE(List<String> flCLst, FeatureLineCollectionMap FlColMap, double sta, List<PointWCode> SOECLst, List<ACAD_Geom.Point3d> SOELst, Autodesk.Civil.DatabaseServices.Alignment algnObj)
        {


            //loop though sampled featured line
            //Lest try to use collection collection map to sort my FL in a more generic way 
            foreach (FeatureLineCollection flCol in FlColMap)
            {
                //loop through all feature line in each collection
                foreach (CorridorFeatureLine fl in flCol)
                {
                    //get the code 
                    string cd1 = fl.CodeName;

                    // Only feature lines whose code was requested are scanned.
                    if (flCLst.Contains(cd1))
                    {
                        //Get the collection of point of each corridor feature line
                        FeatureLinePointCollection ptCol = fl.FeatureLinePoints;
                        //Initialize count for current feature line
                        int cnt = ptCol.Count;
                        //initialize counter
                        int cnt1 = 0;
                        //initialize global point 
                        ACAD_Geom.Point3d gblPt = new ACAD_Geom.Point3d();
                        //initialize test 
                        bool test = false;
                        // The scan relies on points ordered by ascending station. It stops at the
                        // first match within 0.00001, or at the first point past sta. Setting cnt1
                        // to cnt is the exit.
                        while (cnt1 < cnt)
                        {
                            //Get the featured line point as an object
                            FeatureLinePoint ptFl = ptCol[cnt1];

                            //get the station property of the point
                            double staFl = ptFl.Station;

                            //double subtraction will always give double use TOLERANCE value
                            if (Math.Abs(staFl - sta) < 0.00001)
                            {
                                //Get the coordinate point of feature line point 
                                gblPt = ptFl.XYZ;
                                //exit the while loop 
                                cnt1 = cnt;
                                // The match ends the loop on this same pass, so the add block
                                // below runs at most once per feature line.
                                test = true;
                            }//End if

                            else if (sta < staFl)
                            {
                                //exit the while loop 
                                cnt1 = cnt;

                            }//End if
                            else
                            {
                                //iterate toward the end of the loop
                                cnt1 = cnt1 + 1;

                            }//End else

                            if (test)
                            {
                                //truncate the coordiante of coordainte point 
                                //the pt3d here is from Autodesk.AutoCAD.Geometry
                                double x = 0.00;
                                double y = 0.00;
                                // x and y here become station and offset of the feature line point
                                // measured on algnObj, not world coordinates. The station can
                                // therefore differ slightly from sta.
                                algnObj.StationOffset(gblPt.X, gblPt.Y, ref x, ref y);
                                double gX = Convert.ToDouble(x.ToString("F5"));
                                double gY = Convert.ToDouble(y.ToString("F5"));
                                double gZ = Convert.ToDouble(gblPt.Z.ToString("F5"));
                                ACAD_Geom.Point3d pt = new ACAD_Geom.Point3d(gX, gY, gZ);
                                PointWCode fLPt = new PointWCode(gX, gY, gZ, cd1);
                                //Add it to the summary
                                if (!SOELst.Contains(pt))
                                {
                                    SOELst.Add(pt);
                                    SOECLst.Add(fLPt);
                                }//End if
                            }//End if
                        }//End while 
                    }//End if

                }//End foreach

            }//End foreach
            return SOECLst;
        }//End Function FlSOE

        /// <summary>
        /// LISP: (smSOEatSta handle baselineName station linkCodes featureLineCodes); each code
        /// list may be nil. Returns (station ((sta off elev code) ...)), or nil when nothing is
        /// found or on error.
        /// </summary>
        [LispFunction(
         "smSOEatSta")]
        public ResultBuffer smSOEatSta(ResultBuffer resBuf)
        {
            ResultBuffer res = new ResultBuffer();
            if (resBuf == null)
            {
                Write("\n; error: too few arguments ");
                return (null);
            }

            // the array of arguments 
            Array arr = resBuf.AsArray();

            //5 arguments handle str baseline str station double link code list and Feature line codelist
            if (arr.Length < 5)
            {
                // A non-nil code list takes several TypedValues, so this only checks the minimum
                // of five values. The exact count is checked once the lists are parsed.
                Write("\n; error: too few arguments ");
                return (null);
            }

            List<string> lnkLst = new List<string>();
            List<string> flCLst = new List<string>();

            TypedValue[] pr = resBuf.AsArray();

            // getting wrong type of argument 
            if (pr[0].TypeCode != (int)LispDataType.Text)
            {

                String pr0 = Convert.ToString(((TypedValue)arr.GetValue(0)).Value);

                Write("\n; error: bad argument type: stringp " + pr0 + " ");
                return null;
            }
            // getting wrong type of argument 
            if (pr[1].TypeCode != (int)LispDataType.Text)
            {

                String pr1 = Convert.ToString(((TypedValue)arr.GetValue(1)).Value);

                Write("\n; error: bad argument type: stringp " + pr1 + " ");
                return null;
            }
            // getting wrong type of argument 
            if (pr[2].TypeCode != (int)LispDataType.Double)
            {

                String pr2 = Convert.ToString(((TypedValue)arr.GetValue(2)).Value);

                Write("\n; error: bad argument type: numberp " + pr2 + " ");
                return null;
            }

            // cnt is a cursor into the flat TypedValue array, where each LISP list spans
            // ListBegin, its items and ListEnd, and nil is one Nil value. For example, ("2A3" "BL"
            // 100.0 ("A" "B") nil) flattens to 8 values: three scalars, then ListBegin, "A", "B",
            // ListEnd, then Nil. Parsing leaves cnt at 8.
            int cnt = 3;
            if (pr[cnt].TypeCode == (int)LispDataType.ListBegin)
            {
                cnt = cnt + 1;
                // Only flat lists of strings are accepted: a nested ListBegin, a number or a nil
                // item inside the list is reported as a bad argument.
                while (pr[cnt].TypeCode != (int)LispDataType.ListEnd)
                {
                    if (pr[cnt].TypeCode != (int)LispDataType.Text)
                    {
                        //error
                        String pr3 = Convert.ToString(((TypedValue)arr.GetValue(cnt)).Value);

                        Write("\n; error: bad argument type in link code list: stringp " + pr3 + " ");
                        return null;
                    }
                    else
                    {
                        string val = Convert.ToString(((TypedValue)arr.GetValue(cnt)).Value);
                        lnkLst.Add(val);
                        //increment count
                        cnt = cnt + 1;
                    
                    }//End else

                }//End while

                //preincrement count
                cnt = cnt + 1;
            }//End if
            else if (pr[cnt].TypeCode == (int)LispDataType.Nil)
            {
                //empty link code list
                cnt = cnt + 1;
            }//End else if
            else
            {//wrong type

                String pr3 = Convert.ToString(((TypedValue)arr.GetValue(cnt)).Value);

                Write("\n; error: bad argument type: listp " + pr3 + " ");
                return null;

            }//End else

            //BEGIN - including feature line
            if (arr.Length <= cnt)
            {
                // The feature line code list is required even when empty; callers pass nil for it.
                Write("\n; error: too few arguments ");
                return (null);
            }
            if (pr[cnt].TypeCode == (int)LispDataType.ListBegin)
            {
                cnt = cnt + 1;
                while (pr[cnt].TypeCode != (int)LispDataType.ListEnd)
                {
                    if (pr[cnt].TypeCode != (int)LispDataType.Text)
                    {
                        //error
                        String pr3 = Convert.ToString(((TypedValue)arr.GetValue(cnt)).Value);

                        Write("\n; error: bad argument type in feature line code list: stringp " + pr3 + " ");
                        return null;
                    }
                    else
                    {
                        string val = Convert.ToString(((TypedValue)arr.GetValue(cnt)).Value);
                        flCLst.Add(val);
                        //increment count
                        cnt = cnt + 1;

                    }//End else

                }//End while
                //preincrement count
                cnt = cnt + 1;
            }//End if
            else if (pr[cnt].TypeCode == (int)LispDataType.Nil)
            {
                //empty feature line code list
                cnt = cnt + 1;
            }//End else if
            else
            {//wrong type

                String pr3 = Convert.ToString(((TypedValue)arr.GetValue(cnt)).Value);

                Write("\n; error: bad argument type: listp " + pr3 + " ");
                return null;

            }//End else
            //END - including feature line

            // getting too many arguments 
            if (arr.Length != cnt)
            {
                // After both lists are consumed, cnt equals the number of values read, so any
                // trailing value makes the lengths differ.
                Write("\n; error: too many arguments ");
                return (null);
            }


            //It will help to open the active drawing file
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            //You will have to open a database in order to access its objects
            Database db = doc.Database;

            string corridorHandle = Convert.ToString(((TypedValue)arr.GetValue(0)).Value);
            string desiredBaselineName = Convert.ToString(((TypedValue)arr.GetValue(1)).Value);
            double station = Convert.ToDouble(((TypedValue)arr.GetValue(2)).Value);



            //List to store 3d point in global coordinate to make sure same 3d point every is listed once
            List<ACAD_Geom.Point3d> SOELst = new List<ACAD_Geom.Point3d>();
            //List to store Pont class object to add more parameters such as code.
            List<PointWCode> SOECLst = new List<PointWCode>();


            //Wrap a try-catch block to catch the errors with exact line of execution
            try
            {
                //We will start a transaction so that if any error happens automatically all operations get rolled back
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long ln = Convert.ToInt64(corridorHandle, 16);
                    Handle han = new Handle(ln);
                    ObjectId extObjId = db.GetObjectId(false, han, 0);

                    //Start get list of corridor baselines 
                    Autodesk.Civil.DatabaseServices.Corridor civObj = (Autodesk.Civil.DatabaseServices.Corridor)tr.GetObject(extObjId, OpenMode.ForWrite);
                    BaselineCollection baselines = civObj.Baselines;
                    int nameCnt = 1;
                    foreach (Baseline baseline in baselines)
                    {
                        string baselineName = baseline.Name;
                        // Same numbering of unnamed baselines as smGetCorridorBaselineList, so a
                        // name returned there finds the same baseline here.
                        if (baselineName == "") baselineName = "No Name " + (nameCnt++).ToString();
                        if (desiredBaselineName == baselineName)
                        {
                            ObjectId algnObjId = baseline.AlignmentId;
                            Autodesk.Civil.DatabaseServices.Alignment algnObj = (Autodesk.Civil.DatabaseServices.Alignment)tr.GetObject(algnObjId, OpenMode.ForRead);
                            string algnName = algnObj.Name;
                            ObjectId profObjId = baseline.ProfileId;
                            Profile profObj = (Profile)tr.GetObject(profObjId, OpenMode.ForRead);
                            BaselineRegionCollection bseRgns = baseline.BaselineRegions;

                            foreach (BaselineRegion bseRgn in bseRgns)
                            {
                                double strtSta = bseRgn.StartStation;
                                double endSta = bseRgn.EndStation;

                                //if desire station is within the limit of baseline region 
                                //then write the information
                                if ((strtSta <= station) && (station <= endSta))
                                {
                                    AppliedAssemblyCollection appSubCol = bseRgn.AppliedAssemblies;
                                    //At every station there can be two or more different section
                                    AppliedAssembly appSub = appSubCol.GetItemAt(station);
                                    CalculatedLinkCollection lnkCol = appSub.Links;
                                    //The subassembly has a link collection I could try to get only proper point out of : List StaOff Elev of Feature line codes
                                    double elvAt_Sta = profObj.ElevationAt(station);
                                    //Get SOE for link points
                                    if (0 < lnkLst.Count)
                                    {
                                        // Links are gathered before feature lines, so where both
                                        // give the same rounded point, the link's code is kept.
                                        SOECLst.AddRange(LnkSOE(lnkLst, lnkCol, elvAt_Sta, algnObj, ref SOELst));
                                    }//End if

                                    //BEGIN - including feature line
                                    if (0 < flCLst.Count)
                                    {

                                        //Get list of feature line in baseline
                                        BaselineFeatureLines mntChrCol = baseline.MainBaselineFeatureLines;
                                        //From the main feature line get the desire code based on user input 

                                        //I like this simeple and easy feature line reading algorithm
                                        FeatureLineCollectionMap FlColMap = mntChrCol.FeatureLineCollectionMap;
                                        // FlSOE appends into SOECLst and returns that same list,
                                        // so the reassignment keeps the one shared list.
                                        SOECLst = FlSOE(flCLst, FlColMap, station, SOECLst, SOELst, algnObj);

                                        BaselineFeatureLinesCollection offCurCol = baseline.OffsetBaselineFeatureLinesCol;
                                        if (0 < offCurCol.Count)
                                        {
                                            //At every station there can be more offset station than one corridor
                                            List<double> staList = ckOffSta(SOECLst, station);
                                            foreach (double sta in staList)
                                            {
                                                foreach (BaselineFeatureLines offcur in offCurCol)
                                                {
                                                    //get The FeatureLineCollectionMap 
                                                    FlColMap = offcur.FeatureLineCollectionMap;
                                                    SOECLst = FlSOE(flCLst, FlColMap, sta, SOECLst, SOELst, algnObj);
                                                }//End foreach
                                            }//End foreach  

                                        }//End if

                                    }//End if

                                }//End if

                            }//End foreach

                        }//End if

                    }//End foreach

                    if (0 < SOECLst.Count)
                    {
                        //Sort the summary table according to the offset
                        var SOECSLst = from p in SOECLst
                                       orderby p.Y
                                       select p;

                        //print the summary
                        res.Add(new TypedValue((int)LispDataType.ListBegin));
                        // Points are emitted in ascending offset. LINQ orderby is stable, so equal
                        // offsets keep collection order, with links before feature lines.
                        res.Add(new TypedValue((int)LispDataType.Double, station));

                        res.Add(new TypedValue((int)LispDataType.ListBegin));
                        foreach (PointWCode pt in SOECSLst)
                        {
                            res.Add(new TypedValue((int)LispDataType.ListBegin));
                            res.Add(new TypedValue((int)LispDataType.Double, pt.X));
                            res.Add(new TypedValue((int)LispDataType.Double, pt.Y));
                            res.Add(new TypedValue((int)LispDataType.Double, pt.Z));
                            res.Add(new TypedValue((int)LispDataType.Text, pt.code));
                            res.Add(new TypedValue((int)LispDataType.ListEnd));

                        }//End foreach

                        res.Add(new TypedValue((int)LispDataType.ListEnd));
                        res.Add(new TypedValue((int)LispDataType.ListEnd));
                    }//End if
                    else
                    {
                        // nil covers an unknown baseline name, a station outside every region, and
                        // codes that matched nothing.
                        res = null;
                    }//End else



                    tr.Commit();
                }//End Using statement
            }//End Try Block statement
            catch (System.Exception error)
            {
                Write("\nException Message is  : " + error.Message);
                res = null;
            }
            return res;
        }// end function smSOEatSta
//End function smSOEatSta


    }//End class
}//End namespace
