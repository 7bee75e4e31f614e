/*
 * Looks up Civil 3D alignments in the active document by name and site, and reads their stations,
 * station equations, elements and coordinates. Each public method opens its own transaction on the
 * working database, walks the document's alignment ids, opens each one as an Alignment for read,
 * and silently skips any id that fails to open or cast. Name-based queries first confirm the name
 * with ExistAlignment, which rebuilds a sorted name list, and then scan the ids again to reach the
 * object. The site name "*Siteless*" selects alignments without a site. Station equation values
 * come from SMGetStationEquation, which briefly changes the document's alignment station display
 * settings and then restores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;
using VellaVo.ACADTools;

namespace VellaVo.C3DTools
{
    /// <summary>
    /// Alignment related tools.
    /// </summary>
    public partial class C3DAlignment
    {
        /// <summary>
        /// Starts empty. AlgnLstName has a parameter with the same name, so that method reads and
        /// changes its own argument and never this field.
        /// </summary>
        protected string siteName = "";

        /// <summary>
        /// Static, so every instance and every static caller shares one current alignment name.
        /// AlgnLstName sets it to a name from the chosen site's list or to an empty string. Method
        /// parameters named algnName hide this field inside those methods.
        /// </summary>
        protected static string algnName = "";

        /// <summary>
        /// <c>SM-Tools</c> alignment constructor.
        /// </summary>
        public C3DAlignment()
        {
            // The site name comes from SMTools.GetDwg under the key SiteName, with "*Siteless*" as
            // the second argument. AlgnLstName then checks it against the sites that exist.
            AlgnLstName(SMTools.GetDwg("SiteName", "*Siteless*"));
        }

        /// <summary>
        /// <c>SM-Tools</c> initialize alignment list by <paramref name="siteName"/>.
        /// </summary>
        /// <param name="siteName">available sites in design file.</param>
        public static void AlgnLstName(string siteName)
        {
            // Site validation: a name that C3DSite.Exists does not know falls back to
            // "*Siteless*". A name that exists but is missing from GetSiteLst falls back to that
            // list's first entry, so this branch relies on the list holding at least one name.
            List<string> sitelst = C3DSite.GetSiteLst();

            if (!C3DSite.Exists(siteName))
                siteName = "*Siteless*";
            else
                if (!sitelst.Contains(siteName))
                    siteName = sitelst[0];

            // The current alignment is stored per site under a composed key; for example, site
            // "North" is read under "CurrentAlignmentForNorth", with an empty string as the second
            // argument.
            algnName = SMTools.GetDwg("CurrentAlignmentFor" + siteName, "");

            // The stored name is kept only if the site still has an alignment by that name.
            // Otherwise the first name of the sorted list is used, and an empty list clears the
            // current name. Example: stored "A9" with list ["A1","A2"] gives "A1".
            List<string> alglst = SMGetAlgnLst(siteName);

            if (alglst.Count < 1)
                algnName = "";
            else
                if (!alglst.Contains(algnName))
                    algnName = alglst[0];
        }

        /// <summary>
        /// <c>SM-Tools</c> Get alignment list.
        /// </summary>
        /// <returns>A list of alignments.</returns>
        public static List<string> SMGetAlgnLst()
        {
            // Collects names from the whole alignment id collection with no site filter, so two
            // alignments with the same name in different sites add that name twice.
            List<string> rtnVal = new List<string>();

             CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            
            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();

            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId objId in algnIds)
                {
                    // An id that cannot be opened, or is not an Alignment, throws here and is
                    // skipped, so the list can be shorter than algnIds.
                    try
                    {
                        Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                        rtnVal.Add(algn.Name);
                    }
                    catch
                    { }
                }
                trans.Commit();
            }
            // Sorted with the default string comparer. AlgnLstName relies on element 0 being the
            // first name in that order.
            rtnVal.Sort();
            return rtnVal;
        }

        /// <summary>
        /// <c>SM-Tools</c> Get alignment list by <paramref name="siteName"/>.
        /// </summary>
        /// <param name="siteName">Site name.</param>
        /// <returns>A list of alignments.</returns>
        public static List<string> SMGetAlgnLst(string siteName)
        {
            List<string> rtnVal = new List<string>();

            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            // Two sources are used: the siteless ids serve the "*Siteless*" sentinel, and the full
            // alignment id collection, filtered by SiteName, serves a named site.
            ObjectIdCollection algnIdsSiteless = civDoc.GetSitelessAlignmentIds();
            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();

            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // The sentinel test is an exact, case-sensitive match; any other value is treated
                // as a real site name.
                if (siteName.Equals("*Siteless*"))
                {
                    foreach (ObjectId objId in algnIdsSiteless)
                    {
                        try
                        {
                            Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                            rtnVal.Add(algn.Name);
                        }
                        catch
                        { }
                    }
                }
                else
                    if (C3DSite.Exists(siteName))
                    {
                        // Reached only for a site that C3DSite.Exists confirms, so an unknown site
                        // name leaves the list empty. SiteName must match exactly, so alignments
                        // of other sites are left out even if they share a name.
                        foreach (ObjectId objId in algnIds)
                        {
                            try
                            {
                                Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                                if (algn.SiteName == siteName)
                                {
                                    rtnVal.Add(algn.Name);
                                }
                            }
                            catch
                            { }
                        }
                    }
                trans.Commit();
            }

            rtnVal.Sort();
            return rtnVal;
        }

        /// <summary>
        /// <c>SM-Tools</c> Get alignment site name.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <returns>Returns alignment site name.</returns>
        public static string SMGetAlgnSite(string algnName)
        {
            List<string> rtnVal = new List<string>();

            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            // The scan never breaks, so when several alignments share the name, the last one in
            // the collection decides the result. If nothing matches, an empty string is returned.
            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();

            string rtnStr = "";
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId objId in algnIds)
                {
                    try
                    {
                        Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                        if (algn.Name == algnName)
                        {
                            string algnSite = algn.SiteName;
                            // An empty SiteName is mapped to the "*Siteless*" sentinel, so the
                            // result can be passed straight back to the site-filtered methods.
                            if (algnSite == "")
                            {
                                rtnStr = "*Siteless*";
                            }
                            else
                            {
                                rtnStr = algnSite;
                            }
                        }
                    }
                    catch
                    { }
                }
                trans.Commit();
            }

            return rtnStr;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to determine if there is an alignment in the civil 3D file.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <returns>returns true if exists, otherwise false.</returns>
        public static bool ExistAlignment(string algnName, string siteName)
        {
            // Tests membership in a freshly built list, so every call opens each alignment in
            // scope, and callers that then fetch the id scan a second time. The name comparison is
            // exact and case-sensitive.
            List<string> alglst = SMGetAlgnLst(siteName);
            if (alglst.Contains(algnName))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to determine if there is an alignment in the civil 3D file.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <returns>returns true if exists, otherwise false.</returns>
        public static bool ExistAlignment(string algnName)
        {
            // Site-independent check: returns true if any alignment in the document has this name.
            List<string> alglst = SMGetAlgnLst();
            if (alglst.Contains(algnName))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get alignment <c>ObjectId</c>.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <returns>Returns <c>ObjectId</c> if alignment exists, otherwise <c>ObjectId.Null</c>.</returns>
        public static ObjectId GetAlignmentId(string algnName, string siteName)
        {
            ObjectId algnId = ObjectId.Null;

            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();
            ObjectIdCollection algnIdsSiteless = civDoc.GetSitelessAlignmentIds();

            // The existence check runs first, so a name that is not in the site's list returns
            // ObjectId.Null without opening a transaction.
            if (ExistAlignment(algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    if (siteName.Equals("*Siteless*"))
                    {
                        // Siteless branch: the first siteless alignment with the name is returned.
                        foreach (ObjectId objId in algnIdsSiteless)
                        {
                            try
                            {
                                Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                                if (algn.Name == algnName)
                                {
                                    // Committing before the early return ends the transaction
                                    // normally; leaving the using block without Commit would abort
                                    // it instead.
                                    trans.Commit();
                                    return objId;
                                }
                            }
                            catch
                            { }
                        }
                    }
                    else
                        if (C3DSite.Exists(siteName))
                        {
                            // The named-site branch requires both the name and the SiteName to
                            // match, so a same-named alignment in another site is skipped.
                            foreach (ObjectId objId in algnIds)
                            {
                                try
                                {
                                    Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                                    if (algn.Name == algnName && algn.SiteName == siteName)
                                    {
                                        trans.Commit();
                                        return objId;
                                    }
                                }
                                catch
                                { }
                            }
                        }
                    // Reached only when the scan finds nothing, for example when the matching
                    // alignment failed to open; algnId is then still ObjectId.Null.
                    trans.Commit();
                }
            }
            else
            {
                return algnId;
            }

            return algnId;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get alignment <c>ObjectId</c>.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <returns>Returns <c>ObjectId</c> if alignment exists, otherwise <c>ObjectId.Null</c>.</returns>
        public static ObjectId GetAlignmentId(string algnName)
        {
            ObjectId algnId = ObjectId.Null;

            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();
            ObjectIdCollection algnIdsSiteless = civDoc.GetSitelessAlignmentIds();

            if (ExistAlignment(algnName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Ignores sites: the first alignment in the collection with this name is
                    // returned, even if alignments in other sites share the name.
                    foreach (ObjectId objId in algnIds)
                    {
                        try
                        {
                            Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                            if (algn.Name == algnName)
                            {
                                algnId = objId;
                                break;
                            }
                        }
                        catch
                        { }
                    }
                    trans.Commit();
                }
            }
            else
            {
                return algnId;
            }

            return algnId;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get alignment start station.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <param name="stationEqu">Are there station equations.</param>
        /// <returns>Returns alignment start station if it exists, otherwise -10,000,000.</returns>
        public static double GetAlignmentStartStation(string algnName, string siteName, bool stationEqu)
        {
            ObjectId algnId = ObjectId.Null;

            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();
            
            // The value -1E+7 (-10,000,000) marks a missing alignment or a failed lookup. It is
            // returned unchanged when ExistAlignment fails or when no scanned alignment matches.
            double staval = -1E+7;
            
            if (ExistAlignment(algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // The scan matches by name only; siteName takes part only in the existence
                    // check above, so with duplicate names the first alignment in the collection
                    // is read.
                    foreach (ObjectId objId in algnIds)
                    {
                        try
                        {
                            Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                            if (algn.Name == algnName)
                            {
                                staval = algn.StartingStation;
                                // With stationEqu set, the raw StartingStation is converted to the
                                // station shown under the alignment's station equations.
                                // SMGetStationEquation gives back the raw value whenever its
                                // conversion fails.
                                if (stationEqu)
                                {
                                    staval = SMGetStationEquation(objId, staval);
                                }
                                trans.Commit();
                                return staval;
                            }
                        }
                        catch
                        { }
                    }
                    trans.Commit();
                }
            }

            return staval;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get alignment end station.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <param name="stationEqu">Are there station equations.</param>
        /// <returns>Returns alignment end station if it exists, otherwise -10,000,000.</returns>
        public static double GetAlignmentEndStation(string algnName, string siteName, bool stationEqu)
        {
            ObjectId algnId = ObjectId.Null;

            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();
            
            // Uses the same sentinel and the same name-only scan as GetAlignmentStartStation, but
            // reads EndingStation.
            double staval = -1E+7;

            if (ExistAlignment(algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId objId in algnIds)
                    {
                        try
                        {
                            Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                            if (algn.Name == algnName)
                            {
                                staval = algn.EndingStation;
                                if (stationEqu)
                                {
                                    staval = SMGetStationEquation(objId, staval);
                                }
                                trans.Commit();
                                return staval;
                            }
                        }
                        catch
                        { }
                    }
                    trans.Commit();
                }
            }

            return staval;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get alignment station and offset values, 
        /// anywhere along the alignment.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <param name="point">The <c>Point3d</c> to be considered.</param>
        /// <param name="prompt">Error prompt.</param>
        /// <param name="rtnVal">Returns <c>double</c> array elements: 0=station; 
        /// 1=offset; 2=angle; 3=station w/stationequ.</param>
        /// <returns>Returns true if exists, otherwise false.</returns>
        public static bool SMGetAlgnSOD(string algnName, string siteName,
            Point3d point, string prompt, out double[] rtnVal)
        {
            double station = 0;
            double offset = 0;
            double bearing = 0;
            double stationEquation = 0;
            // All four outputs start at 0 and stay at 0 whenever the method returns false, so
            // callers should test the return value before reading them.
            rtnVal = new double[4];
            rtnVal[0] = station;
            rtnVal[1] = offset;
            rtnVal[2] = bearing;
            rtnVal[3] = stationEquation;

            bool brtnVal = true;

            CivilDocument civDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();

            if (ExistAlignment(algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // A second lookup by name and site. If it yields ObjectId.Null, GetObject
                        // throws and the catch below handles it.
                        ObjectId algnId = GetAlignmentId(algnName, siteName);

                        Alignment algn = (Alignment)trans.GetObject(algnId, OpenMode.ForRead);

                        // StationOffset uses only the X and Y of the point; Z plays no part. An
                        // exception here skips all remaining steps, and the method returns false.
                        algn.StationOffset(point.X, point.Y, ref station, ref offset);

                        //Check alignment for station equations.

                        stationEquation = SMGetStationEquation(algnId, station);

                        Point3d origin = new Point3d(0.0, 0.0, 0.0);
                        // The closest point is found with extend set to false, so it stays on the
                        // alignment geometry. Its curve parameter then gives the tangent direction
                        // at that spot.
                        Point3d closePnt = algn.GetClosestPointTo(point, false);
                        try
                        {
                            // The first derivative is the tangent vector at the closest point.
                            // AngleOnPlane measures it in the world XY plane (normal +Z), and
                            // SMMath.LATR converts that angle into the value stored in rtnVal[2].
                            double param = algn.GetParameterAtPoint(closePnt);
                            Vector3d dirVec = algn.GetFirstDerivative(param);
                            Plane bearPlane = new Plane(origin, new Vector3d(0.0, 0.0, 1.0));
                            bearing = SMMath.LATR(dirVec.AngleOnPlane(bearPlane));
                        }
                        catch
                        {
                            // Fallback when the derivative path throws: the angle from the closest
                            // point toward the given point, converted by SMMath.LATR. This is the
                            // direction toward the point, not the direction along the alignment.
                            bearing = SMMath.SmAngle(closePnt, point);
                            bearing = SMMath.LATR(bearing);
                        }

                        rtnVal[0] = station;
                        rtnVal[1] = offset;
                        rtnVal[2] = bearing;
                        rtnVal[3] = stationEquation;
                    }
                    catch (Exception ex2)
                    {
                        // On failure inside the transaction, the optional prompt is written to the
                        // command line and the method returns false with zeroed outputs; the
                        // exception text itself is not shown.
                        String value = ex2.Message;
                        if (prompt != "")
                        {
                            EditorUtils.Write("\n" + prompt + ". ");
                        }
                        brtnVal = false;
                    }
                    trans.Commit();
                }
            }
            else
            {
                // The message tells apart a missing alignment in an existing site and a site that
                // C3DSite.Exists does not know.
                if (C3DSite.Exists(siteName))
                {
                    EditorUtils.Write("\nWarning: Alignment: " + algnName + " not found in Site: " + siteName);
                }
                else
                {
                    EditorUtils.Write("\nSite: " + siteName + " not found in drawing. ");
                }
                brtnVal = false;
            }
            return brtnVal;
        }

        /// <summary>
        /// <c>SM-Tools</c> compute station equation based on station.
        /// </summary>
        /// <param name="objId">Alignment object id.</param>
        /// <param name="station">Alignment station.</param>
        /// <returns>Returns station with station equation.</returns>
        public static double SMGetStationEquation(ObjectId objId, double station)
        {
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            // The ambient alignment station settings are document-wide. Their format, precision
            // and lock flags are saved here so they can be restored after the conversion.
            SettingsAmbient.SettingsStation station_ = civDoc.Settings.GetSettings<SettingsAlignment>().Station;
            PropertyEnum<StationFormatType> format = station_.Format;
            PropertyInt precision = station_.Precision;
            StationFormatType formatval = station_.Format.Value;
            bool formatLocked = station_.Format.Locked;
            int precisionval = station_.Precision.Value;
            bool precisionLocked = station_.Precision.Locked;

            station_.Format.Locked = false;
            station_.Format.Value = StationFormatType.Decimal;
            station_.Precision.Locked = false;
            station_.Precision.Value = 8;

            // Defaults to the raw station, which is what the caller gets back if opening the
            // alignment, building the string or parsing it throws.
            double rtnVal = station;

            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                try
                {
                    Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                    String stastr = algn.GetStationStringWithEquations(station);

                    rtnVal = Convert.ToDouble(stastr, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                { }
                trans.Commit();
            }

            // Values are restored before the lock flags, so a locked setting gets its original
            // value back before it is locked again.
            station_.Format.Value = formatval;
            station_.Format.Locked = formatLocked;
            station_.Precision.Value = precisionval;
            station_.Precision.Locked = precisionLocked;

            return rtnVal;
        }

        /// <summary>
        /// <c>SM-Tools</c> compute station equation based on station.
        /// </summary>
        /// <param name="algn">Alignment.</param>
        /// <param name="station">Alignment station.</param>
        /// <returns>Returns station with station equation.</returns>
        public static double SMGetStationEquation(Alignment algn, double station)
        {
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            SettingsAmbient.SettingsStation station_ = civDoc.Settings.GetSettings<SettingsAlignment>().Station;
            PropertyEnum<StationFormatType> format = station_.Format;
            PropertyInt precision = station_.Precision;
            StationFormatType formatval = station_.Format.Value;
            bool formatLocked = station_.Format.Locked;
            int precisionval = station_.Precision.Value;
            bool precisionLocked = station_.Precision.Locked;

            station_.Format.Locked = false;
            station_.Format.Value = StationFormatType.Decimal;
            station_.Precision.Locked = false;
            station_.Precision.Value = 8;

            double rtnVal = station;
            // Same conversion as the ObjectId overload, for an alignment the caller already has
            // open. There is no catch here: a lookup or parse exception propagates to the caller
            // before the restore lines run.
            String stastr = algn.GetStationStringWithEquations(station);
            rtnVal = Convert.ToDouble(stastr, System.Globalization.CultureInfo.InvariantCulture);

            station_.Format.Value = formatval;
            station_.Format.Locked = formatLocked;
            station_.Precision.Value = precisionval;
            station_.Precision.Locked = precisionLocked;

            return rtnVal;
        }

        /// <summary>
        /// A data structure to store alignment elements from Civil 3D alignment.
        /// </summary>
        public class SMAlgnStaData
        {
            /// <summary>
            /// Alignment station.
            /// </summary>
            public double station;
            /// <summary>
            /// Alignment station with station equations.
            /// </summary>
            public double stationEquation;
            /// <summary>
            /// Alignment arc is that element's raduis.
            /// </summary>
            public double radius;
            /// <summary>
            /// Alignment alignment's type. 
            /// <list type="table">
            /// <listheader><term>Value.</term><description>Definition</description></listheader>
            /// <item><term>1</term><description>Tangent</description></item>
            /// <item><term>2</term><description>Arc Right or clockwise</description></item>
            /// <item><term>-2</term><description>Arc Left or counter clockwise</description></item>
            /// <item><term>3</term><description>Spiral</description></item>
            /// </list>
            /// </summary>
            /// <returns>a element from a Civil 3D alignment. </returns>
            //Tangent=1
            //Arc Right(clockwise)=2
            //Arc Left(counter clockwise)=-2
            //Spiral=3
            public int type;
            /// <summary>
            /// Alignment element's entity ID.
            /// </summary>
            /// <returns>a element from a Civil 3D alignment. </returns>
            public long id;

            /// <summary>
            /// Alignment data default constructor.
            /// </summary>
            public SMAlgnStaData()
            {
                station = 0;
                stationEquation = 0;
                radius = 0;
                // Type 1 (tangent) is the default. SMGetAlgnSta also uses it, with id 0, for the
                // record it appends at the alignment's ending station.
                type = 1;
                id = 0;
            }
        }

        /// <summary>
        /// A data structure returned by Autodesk.Civil.DatabaseServices.Alignment.StationEquations
        /// </summary>
        public class SMAlgnStaEquData
        {
            /// <summary>
            /// Station of Back point. This value is in the coordinate system of the origin alignment.
            /// </summary>
            public double stationBack;
            /// <summary>
            /// Station of Ahead point. This value is in the coordinate system of the alignment whose object
            /// identifier is a property of this object.
            /// </summary>
            public double stationAhead;
            /// <summary>
            /// Station of Back point. This value is in the coordinate system of the alignment whose object
            /// identifier is a property of this object.
            /// </summary>
            public double stationBackRaw;
            /// <summary>
            /// Type of the station equation.
            /// <list type="table">
            /// <listheader><term>Value.</term><description>Definition</description></listheader>
            /// <item><term>Increasing</term><description>Forward (ahead) station equation.</description></item>
            /// <item><term>Decreasing</term><description>Rear (back) station equation.</description></item>
            /// </list>
            /// </summary>
            public StationEquationType stationingDirection;

            /// <summary>
            /// Alignment station data default constructor.
            /// </summary>
            public SMAlgnStaEquData()
            {
                stationBack = 0;
                stationAhead = 0;
                stationBackRaw = 0;
                // Stays Increasing until it is filled from a StationEquation.
                stationingDirection = StationEquationType.Increasing;
            }
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get alignment elements.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <param name="algnStaLst">A list of alignment <c>SMAlgnStaData</c> data.</param>
        /// <param name="algnStaEquLst">A list of alignment <c>SMAlgnStaEquData</c> data.</param>
        /// <param name="startEndSta">A list of alignment starting and ending stations.</param>
        /// <returns>Returns true if exists, otherwise false.</returns>
        public static bool SMGetAlgnSta(string algnName, string siteName,
            out List<SMAlgnStaData> algnStaLst, 
            out List<SMAlgnStaEquData> algnStaEquLst, 
            out List<double> startEndSta)
        {
            CivilDocument civDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();
            // The out lists are created before any check, so callers always receive lists that are
            // not null, and they are empty when the alignment is not found.
            algnStaLst = new List<SMAlgnStaData>();
            algnStaEquLst = new List<SMAlgnStaEquData>();
            startEndSta = new List<double>();

            bool rtnVal = false;

            if (ExistAlignment(algnName, siteName))
            {
                ObjectId algnId = GetAlignmentId(algnName, siteName);
                ObjectId algnIdSiteless = ObjectId.Null;

                bool good = true;

                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Alignment algn = (Alignment)trans.GetObject(algnId, OpenMode.ForRead);
                        AlignmentEntityCollection algnEnts = algn.Entities;
                        StationEquationCollection equations = algn.StationEquations;
                        double staval = 0;
                        double stSta = 0;
                        // On success, startEndSta holds exactly two values: the start station,
                        // then the end station. Each is converted through the station equations
                        // and passed through SMMath.Fix with 8.
                        staval = algn.StartingStation;
                        stSta = SMGetStationEquation(algnId, staval);
                        startEndSta.Add(SMMath.Fix(stSta, 8));
                        staval = algn.EndingStation;
                        stSta = SMGetStationEquation(algnId, staval);
                        startEndSta.Add(SMMath.Fix(stSta, 8));
                        // Adds one record per Line, Arc or Spiral entity, holding its raw start
                        // station, that station converted through equations, the radius (arcs
                        // only), the type code and the entity id. Entity types other than these
                        // three add no record.
                        foreach (AlignmentEntity algnEnt in algnEnts)
                        {
                            SMAlgnStaData aStaData = new SMAlgnStaData();
                            if (algnEnt.EntityType == AlignmentEntityType.Line)
                            {
                                AlignmentLine algnLn = (AlignmentLine)algnEnt;
                                aStaData.station = algnLn.StartStation;
                                staval = algnLn.EndStation;
                                stSta = SMGetStationEquation(algnId, aStaData.station);
                                aStaData.stationEquation = stSta;
                                aStaData.radius = 0.0;
                                aStaData.type = 1;
                                aStaData.id = algnLn.EntityId;
                                algnStaLst.Add(aStaData);
                            }
                            else
                            if (algnEnt.EntityType == AlignmentEntityType.Arc)
                            {
                                AlignmentArc algnArc = (AlignmentArc)algnEnt;
                                aStaData.station = algnArc.StartStation;
                                staval = algnArc.EndStation;
                                stSta = SMGetStationEquation(algnId, aStaData.station);
                                aStaData.stationEquation = stSta;
                                aStaData.radius = algnArc.Radius;
                                // Clockwise arcs are stored as 2 and counterclockwise arcs as -2,
                                // so the sign of type carries the turn direction.
                                if (algnArc.Clockwise)
                                {
                                    aStaData.type = 2;
                                }
                                else
                                {
                                    aStaData.type = -2;
                                }
                                aStaData.id = algnArc.EntityId;
                                algnStaLst.Add(aStaData);
                            }
                            else
                            if (algnEnt.EntityType == AlignmentEntityType.Spiral)
                            {
                                AlignmentSpiral algnSpi = (AlignmentSpiral)algnEnt;
                                aStaData.station = algnSpi.StartStation;
                                staval = algnSpi.EndStation;
                                stSta = SMGetStationEquation(algnId, aStaData.station);
                                aStaData.stationEquation = stSta;
                                aStaData.radius = 0.0;
                                aStaData.type = 3;
                                aStaData.id = algnSpi.EntityId;
                                algnStaLst.Add(aStaData);
                            }
                        }
                        // Sorted by raw start station so the records run along the alignment
                        // whatever order the entity collection uses; the stationEquation values
                        // play no part in the ordering.
                        algnStaLst.Sort(delegate(SMAlgnStaData x,  SMAlgnStaData y)
                        {
                            return x.station.CompareTo(y.station);
                        });
                        // A closing record at EndingStation (type 1, id 0) is appended after
                        // sorting, so each element ends where the next record starts. Example: a
                        // line from 0 to 100 and an arc from 100 to 250 give records at 0, 100 and
                        // 250.
                        SMAlgnStaData bSta = new SMAlgnStaData();
                        staval = algn.EndingStation;
                        bSta.station = staval;
                        stSta = SMGetStationEquation(algnId, staval);
                        bSta.stationEquation = stSta;
                        bSta.radius = 0.0;
                        bSta.type = 1;
                        bSta.id = 0;
                        algnStaLst.Add(bSta);

                        // Station Equation data.
                        foreach (StationEquation tmpequ in equations)
                        {
                            // Each station equation is copied field by field, in the order of the
                            // alignment's StationEquations collection.
                            SMAlgnStaEquData tmpStaEqu = new SMAlgnStaEquData();

                            tmpStaEqu.stationBack = tmpequ.StationBack;
                            tmpStaEqu.stationAhead = tmpequ.StationAhead;
                            tmpStaEqu.stationBackRaw = tmpequ.RawStationBack;
                            tmpStaEqu.stationingDirection = tmpequ.EquationType;

                            algnStaEquLst.Add(tmpStaEqu);
                        }

                        rtnVal = true;
                    }
                    catch
                    {
                        // Any exception returns false, but entries added before it stay in the out
                        // lists, so partial data can come with a false result.
                        rtnVal = false;
                    }

                    trans.Commit();
                }
            }
            else
            {
                rtnVal = false;
            }
            return rtnVal;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get alignment station and offset values, 
        /// anywhere along the alignment.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <param name="station">Alignment station.</param>
        /// <param name="offset">Alignment offset.</param>
        /// <param name="easting">Returns alignment easting.</param>
        /// <param name="northing">Returns alignment northing.</param>
        /// <returns>returns true if exists, otherwise false.</returns>
        public static bool SMGetAlgnPnt(string algnName, string siteName, double station, double offset,
            out double easting, out double northing)
        {
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            
            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();
            // The value -9999.0 in both coordinates is the failure sentinel; if PointLocation
            // leaves both unchanged, the method reports false.
            easting = -9999.0;
            northing = -9999.0;
            bool rtnVal = false;

            if (ExistAlignment(algnName, siteName))
            {
                ObjectId algnId = GetAlignmentId(algnName, siteName);
                ObjectId algnIdSiteless = ObjectId.Null;
                bool good = true;

                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Alignment algn = (Alignment)trans.GetObject(algnId, OpenMode.ForRead);
                        // PointLocation turns the station and signed offset into easting and
                        // northing. An exception from it lands in the catch, and the method
                        // returns false.
                        algn.PointLocation(station, offset, ref easting, ref northing);
                        if (easting == -9999.0 && northing == -9999.0)
                        {
                            rtnVal = false;
                        }
                        else
                        {
                            rtnVal = true;
                        }
                    }
                    catch
                    {
                        rtnVal = false;
                    }

                    trans.Commit();
                }
            }
            else
            {
                rtnVal = false;
            }
            return rtnVal;
        }
    }
}
