/*
 * Reads, lists, finds, deletes and creates profiles that belong to Civil 3D alignments, and
 * rebuilds a layout profile from a list of station and elevation pairs. Lookups follow the same
 * pattern as the alignment methods: they confirm the alignment and profile names through freshly
 * built name lists, then open objects in a new transaction and skip any that fail to open. The
 * two-argument overloads ignore sites and match alignments by name only. Creation goes through
 * GetProfileId with its creation parameters, which either returns an existing layout profile or
 * makes a new one; SMPrfAddPVI then replaces that profile's PVIs. The methods exchange
 * Civil3DData.StaElv values rather than the nested StaElv class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using VellaVo.ACADTools;

namespace VellaVo.C3DTools
{
    /// <summary>
    /// Vertical alignment tools.
    /// </summary>
    public partial class C3DAlignment
    {
        /// <summary>
        /// A data structure to store station and elevation to create alignment profiles.
        /// </summary>
        public class StaElv
        {
            /// <summary>
            /// Profile's alignment station.
            /// </summary>
            public double station;
            /// <summary>
            /// Profile's elevation at alignment station.
            /// </summary>
            public double elevation;
            /// <summary>
            /// Profile's vertical curve length.
            /// </summary>
            public double vc;

            /// <summary>
            /// Default constructor.
            /// </summary>
            public StaElv()
            {
                station = 0.0;
                elevation = 0.0;
                vc = 0.0;
            }
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get profile data.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="profileName">Profile name.</param>
        /// <returns>A list of station and elevation values.</returns>
        public static List<Civil3DData.StaElv> getProfData(string algnName, string profileName)
        {
            // Returns the PVIs of the named profile as station and elevation pairs, in PVI
            // collection order. The lookup ignores sites, and an empty list comes back when the
            // alignment or profile is missing.
            List<Civil3DData.StaElv> rtnVal = new List<Civil3DData.StaElv>();
            if (ExistAlignment(algnName))
            {
                if (ExistProfile(profileName, algnName))
                {
                    ObjectId profId = GetProfileId(profileName, algnName);

                    using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        Profile prof = (Profile)trans.GetObject(profId, OpenMode.ForRead);
                        ProfilePVICollection pvilst = prof.PVIs;
                        foreach (ProfilePVI pvipnt in pvilst)
                        {
                            try
                            {
                                // A PVI whose values cannot be read is skipped, and its exception
                                // message is kept only in a local.
                                rtnVal.Add(new Civil3DData.StaElv(pvipnt.Station, pvipnt.Elevation));
                            }
                            catch (Exception ex2)
                            {
                                String value = ex2.Message;
                            }
                        }
                        trans.Commit();
                    }
                }
            }
            return rtnVal;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get profile data.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="profileName">Profile name.</param>
        /// <param name="prompt">Error prompt.</param>
        /// <returns>A list of station and elevation values.</returns>
        public static List<Civil3DData.StaElv> getProfData(string algnName, string profileName,
            string prompt)
        {
            List<Civil3DData.StaElv> rtnVal = new List<Civil3DData.StaElv>();
            if (ExistAlignment(algnName))
            {
                if (ExistProfile(profileName, algnName))
                {
                    ObjectId profId = GetProfileId(profileName, algnName);

                    using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        // j counts every PVI, including ones that fail, and drives the progress
                        // call below.
                        int j = 0;
                        int per = 0;
                        Profile prof = (Profile)trans.GetObject(profId, OpenMode.ForRead);
                        ProfilePVICollection pvilst = prof.PVIs;
                        foreach (ProfilePVI pvipnt in pvilst)
                        {
                            try
                            {
                                rtnVal.Add(new Civil3DData.StaElv(pvipnt.Station, pvipnt.Elevation));
                                int rem;
                                // For every tenth PVI (j = 0, 10, 20, ...), SMTools.LoadCycleError
                                // is called with the prompt when the prompt is not empty; 25 PVIs
                                // give three calls. The returned message is not used.
                                Math.DivRem(j, 10, out rem);
                                if (rem == 0 && prompt != "")
                                {
                                    string message = SMTools.LoadCycleError(prompt);
                                }
                            }
                            catch (Exception ex2)
                            {
                                String value = ex2.Message;
                            }
                            j++;
                        }
                        trans.Commit();
                    }
                }
            }
            return rtnVal;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get Civil 3D profiles list.
        /// </summary>
        /// <returns>Returns a list of profile names.</returns>
        public static List<string> GetSiteProfLst()
        {
            // The list holds site names, not profile names: "*Siteless*" appears once if any
            // siteless alignment has a profile, followed by each named site that owns an alignment
            // with profiles.
            List<string> rtnVal = new List<string>();

            CivilDocument civDoc = CivilApplication.ActiveDocument;
            ObjectIdCollection algnIdsSiteless = civDoc.GetSitelessAlignmentIds();
            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();

            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // The break stops at the first siteless alignment with profiles, because the
                // sentinel is added only once.
                foreach (ObjectId objId in algnIdsSiteless)
                {
                    try
                    {
                        Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                        ObjectIdCollection profLst = algn.GetProfileIds();
                        if (0 < profLst.Count)
                        {
                            rtnVal.Add("*Siteless*");
                            break;
                        }
                    }
                    catch
                    { }
                }
                foreach (ObjectId objId in algnIds)
                {
                    try
                    {
                        Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                        ObjectIdCollection profLst = algn.GetProfileIds();
                        if (0 < profLst.Count)
                        {
                            // Empty SiteName values are skipped here, and the Contains test keeps
                            // each site once even when several of its alignments have profiles.
                            string sitestr = algn.SiteName;
                            if (sitestr != "" && !rtnVal.Contains(sitestr))
                            {
                                rtnVal.Add(algn.SiteName);
                            }
                        }
                    }
                    catch
                    { }
                }
                trans.Commit();
            }

            // The sentinel is sorted together with the site names, so its position follows the
            // default string comparer rather than always being first.
            rtnVal.Sort();

            return rtnVal;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get Civil 3D profiles list.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <returns>Returns a list of profile names.</returns>
        public static List<string> GetProfLst(string algnName, string siteName)
        {
            List<string> rtnVal = new List<string>();

            CivilDocument civDoc = CivilApplication.ActiveDocument;
            ObjectIdCollection algnIdsSiteless = civDoc.GetSitelessAlignmentIds();
            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();

            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // For "*Siteless*", profiles of siteless alignments with this name are collected.
                // The named-site branch below checks only that the site exists and then matches
                // alignments by name alone, so same-named alignments in other sites also
                // contribute their profiles.
                if (siteName.Equals("*Siteless*"))
                {
                    foreach (ObjectId objId in algnIdsSiteless)
                    {
                        try
                        {
                            Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                            if (algn.Name == algnName)
                            {
                                ObjectIdCollection profLst = algn.GetProfileIds();
                                // A profile that fails to open is skipped without ending the loop,
                                // and duplicate profile names are kept.
                                foreach (ObjectId profId in profLst)
                                {
                                    try
                                    {
                                        Profile prof = (Profile)trans.GetObject(profId, OpenMode.ForRead);
                                        rtnVal.Add(prof.Name);
                                    }
                                    catch
                                    { }
                                }
                            }
                        }
                        catch
                        { }
                    }
                }
                else
                    if (C3DSite.Exists(siteName))
                    {
                        foreach (ObjectId objId in algnIds)
                        {
                            try
                            {
                                Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                                if (algn.Name == algnName)
                                {
                                    ObjectIdCollection profLst = algn.GetProfileIds();
                                    foreach (ObjectId profId in profLst)
                                    {
                                        try
                                        {
                                            Profile prof = (Profile)trans.GetObject(profId, OpenMode.ForRead);
                                            rtnVal.Add(prof.Name);
                                        }
                                        catch
                                        { }
                                    }
                                }
                            }
                            catch
                            { }
                        }
                    }
                trans.Commit();
            }

            // Sorted with the default string comparer, as the alignment lists are.
            rtnVal.Sort();
            return rtnVal;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get Civil 3D profiles list.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <returns>Returns a list of profile names.</returns>
        public static List<string> GetProfLst(string algnName)
        {
            List<string> rtnVal = new List<string>();

            CivilDocument civDoc = CivilApplication.ActiveDocument;
            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();

            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // Site-independent: the profiles of every alignment with this name are merged into
                // one list.
                foreach (ObjectId objId in algnIds)
                {
                    try
                    {
                        Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                        if (algn.Name == algnName)
                        {
                            ObjectIdCollection profLst = algn.GetProfileIds();
                            foreach (ObjectId profId in profLst)
                            {
                                try
                                {
                                    Profile prof = (Profile)trans.GetObject(profId, OpenMode.ForRead);
                                    rtnVal.Add(prof.Name);
                                }
                                catch
                                { }
                            }
                        }
                    }
                    catch
                    { }
                }
                trans.Commit();
            }
            rtnVal.Sort();
            return rtnVal;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to determine if there is a profile in 
        /// the civil 3D file.
        /// </summary>
        /// <param name="profName">Profile name.</param>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <returns> returns true if exists, otherwise false.</returns>
        public static bool ExistProfile(string profName, string algnName, string siteName)
        {
            // Returns false for a missing alignment without building the profile list. Otherwise
            // it looks for an exact, case-sensitive name match among the profiles GetProfLst
            // returns for the same scope.
            if (ExistAlignment(algnName, siteName))
            {
                List<string> profLst = GetProfLst(algnName, siteName);

                if (profLst.Contains(profName))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to determine if there is a profile in the civil 3D file.
        /// </summary>
        /// <param name="profName">Profile name.</param>
        /// <param name="algnName">Alignment name.</param>
        /// <returns> returns true if exists, otherwise false.</returns>
        public static bool ExistProfile(string profName, string algnName)
        {
            // Site-independent version: any alignment with this name can supply the profile.
            if (ExistAlignment(algnName))
            {
                List<string> profLst = GetProfLst(algnName);

                if (profLst.Contains(profName))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get profile <c>ObjectId</c>.
        /// </summary>
        /// <param name="profName">Profile name.</param>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <returns>Returns <c>ObjectId</c> if profile exists, otherwise <c>ObjectId.Null</c>.</returns>
        public static ObjectId GetProfileId(string profName, string algnName, string siteName)
        {
            ObjectId profId = ObjectId.Null;

            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            ObjectIdCollection algnIdsSiteless = civDoc.GetSitelessAlignmentIds();
            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();

            // When the profile is not in the list, ObjectId.Null is returned without opening a
            // transaction.
            if (ExistProfile(profName, algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    if (siteName.Equals("*Siteless*"))
                    {
                        foreach (ObjectId objId in algnIdsSiteless)
                        {
                            try
                            {
                                Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                                if (algn.Name == algnName)
                                {
                                    ObjectIdCollection profLst = algn.GetProfileIds();
                                    // There is no break, so if several profiles match, the last
                                    // one visited wins.
                                    foreach (ObjectId prfId in profLst)
                                    {
                                        try
                                        {
                                            Profile prof = (Profile)trans.GetObject(prfId, OpenMode.ForRead);
                                            if (prof.Name == profName)
                                            {
                                                profId = prof.ObjectId;
                                            }
                                        }
                                        catch
                                        { }
                                    }
                                }
                            }
                            catch
                            { }
                        }
                    }
                    else
                        if (C3DSite.Exists(siteName))
                        {
                            // As in GetProfLst, once the site exists this branch matches
                            // alignments by name only.
                            foreach (ObjectId objId in algnIds)
                            {
                                try
                                {
                                    Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                                    if (algn.Name == algnName)
                                    {
                                        ObjectIdCollection profLst = algn.GetProfileIds();
                                        foreach (ObjectId prfId in profLst)
                                        {
                                            try
                                            {
                                                Profile prof = (Profile)trans.GetObject(prfId, OpenMode.ForRead);
                                                if (prof.Name == profName)
                                                {
                                                    profId = prof.ObjectId;
                                                }
                                            }
                                            catch
                                            { }
                                        }
                                    }
                                }
                                catch
                                { }
                            }
                        }
                    trans.Commit();
                }
            }
            else
            {
                return profId;
            }

            return profId;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get profile <c>ObjectId</c>.
        /// </summary>
        /// <param name="profName">Profile name.</param>
        /// <param name="algnName">Alignment name.</param>
        /// <returns>Returns <c>ObjectId</c> if profile exists, otherwise <c>ObjectId.Null</c>.</returns>
        public static ObjectId GetProfileId(string profName, string algnName)
        {
            ObjectId profId = ObjectId.Null;

            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            ObjectIdCollection algnIdsSiteless = civDoc.GetSitelessAlignmentIds();
            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();

            if (ExistProfile(profName, algnName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Site-independent scan; the last matching profile across all same-named
                    // alignments is returned.
                    foreach (ObjectId objId in algnIds)
                    {
                        try
                        {
                            Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                            if (algn.Name == algnName)
                            {
                                ObjectIdCollection profLst = algn.GetProfileIds();
                                foreach (ObjectId prfId in profLst)
                                {
                                    try
                                    {
                                        Profile prof = (Profile)trans.GetObject(prfId, OpenMode.ForRead);
                                        if (prof.Name == profName)
                                        {
                                            profId = prof.ObjectId;
                                        }
                                    }
                                    catch
                                    { }
                                }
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
                return profId;
            }

            return profId;
        }

        /// <summary>
        /// <c>SM-Tools</c> delete profile.
        /// </summary>
        /// <param name="profName">Profile name.</param>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <returns>Returns <c>true</c> if profile is deleted, otherwise returns <c>false</c>.</returns>
        public static bool SMProfDelete(string profName, string algnName, string siteName)
        {
            bool brtnVal = false;
            if (ExistProfile(profName, algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // GetProfileId starts its own transaction while this one is open, and the
                    // AutoCAD transaction manager runs it as a nested transaction.
                    ObjectId profId = GetProfileId(profName, algnName, siteName);
                    try
                    {
                        // Opening for write or erasing can throw, and the catch then leaves
                        // brtnVal false. The erase takes effect when the transaction commits.
                        Profile prof = (Profile)trans.GetObject(profId, OpenMode.ForWrite);
                        prof.Erase();
                        brtnVal = true;
                    }
                    catch
                    { }
                    trans.Commit();
                }
            }
            else
            {
                return brtnVal;
            }
            return brtnVal;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get profile <c>ObjectId</c>.
        /// </summary>
        /// <param name="profName">Profile name.</param>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <param name="removeExist">If <c>true</c> removes existing profile and creates new one. 
        /// See: <see cref="GetProfileId(string, string, string, bool, string, string, string)"/></param>
        /// <param name="layerName">Profile layer name.</param>
        /// <param name="profStyle">Profile style name.</param>
        /// <param name="labelSet">Profile label set name.</param>
        /// <returns>Returns <c>ObjectId</c> of a profile.</returns>
        public static ObjectId GetProfileId(string profName, string algnName, string siteName, bool removeExist, string layerName, string profStyle, string labelSet)
        {
            ObjectId profId = ObjectId.Null;

            CivilDocument civDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();

            // If the profile exists, its id is returned, or with removeExist it is erased and an
            // empty layout profile of the same name is created. If the profile is missing but the
            // alignment exists, a layout profile is created. If the alignment is missing,
            // ObjectId.Null is returned.
            if (ExistProfile(profName, algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId objId in algnIds)
                    {
                        try
                        {
                            // Every alignment in the document is opened for write and matched by
                            // name only; siteName is used only in the existence checks.
                            Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForWrite);
                            if (algn.Name == algnName)
                            {
                                ObjectIdCollection profLst = algn.GetProfileIds();
                                foreach (ObjectId prfId in profLst)
                                {
                                    try
                                    {
                                        Profile prof = (Profile)trans.GetObject(prfId, OpenMode.ForWrite);

                                        if (prof.Name == profName)
                                        {
                                            if (!removeExist)
                                            {
                                                profId = prof.ObjectId;
                                            }
                                            else
                                            {
                                                // Erase and CreateByLayout run in the same
                                                // transaction, so the new profile gets a new
                                                // ObjectId and none of the old PVIs.
                                                prof.Erase();

                                                profId = Profile.CreateByLayout(profName,
                                                    civDoc, algnName, layerName, profStyle,
                                                    labelSet);
                                            }
                                        }
                                    }
                                    catch
                                    { }
                                }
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
                if (ExistAlignment(algnName, siteName))
                {
                    using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        foreach (ObjectId objId in algnIds)
                        {
                            try
                            {
                                Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForWrite);
                                if (algn.Name == algnName)
                                {
                                    try
                                    {
                                        // CreateByLayout takes the alignment by name. A failure
                                        // leaves profId at ObjectId.Null, and only the unused
                                        // exception message local records it.
                                        profId = Profile.CreateByLayout(profName,
                                                civDoc, algnName, layerName, profStyle,
                                                labelSet);
                                    }
                                    catch (Exception ex2)
                                    {
                                        String value = ex2.Message;
                                    }
                                }
                            }
                            catch
                            { }
                        }
                        trans.Commit();
                    }
                }
            }

            return profId;
        }

        /// <summary>
        /// <c>SM-Tools</c> create and add profile from surface.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <param name="prfName">Profile name.</param>
        /// <param name="prfStyle">Profile style name.</param>
        /// <param name="layer">Profile layer name.</param>
        /// <param name="labelSet">Profile label set.</param>
        /// <param name="surfName">Surface name.</param>
        /// <param name="offset">Offset from the alignment.</param>
        /// <returns>Returns <c>ObjectId</c> of a profile.</returns>
        public static ObjectId SMPrfAddFromSurface(string algnName, string siteName, string prfName, 
            string prfStyle, string layer, string labelSet, string surfName, double offset)
        {
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            ObjectId profId = ObjectId.Null;
            if (ExistAlignment(algnName, siteName))
            {
                ObjectId algnId;
                bool exists = false;
                EditorUtils.Write("\nCreating profile: " + prfName);
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // An existing profile is reused only when its Offset equals the requested
                    // offset exactly; otherwise it is erased and recreated below. Example: an
                    // existing offset of 0.0 with a requested 5.0 leads to erase and rebuild.
                    if (ExistProfile(prfName, algnName, siteName))
                    {
                        try
                        {
                            algnId = C3DAlignment.GetAlignmentId(algnName, siteName);
                            ObjectId prfId = GetProfileId(prfName, algnName, siteName);
                            Alignment alg = (Alignment)trans.GetObject(algnId, OpenMode.ForWrite);
                            Profile prf = (Profile)trans.GetObject(prfId, OpenMode.ForWrite);
                            ProfileType ptype1 = prf.ProfileType;
                            if (prf.Offset != offset)
                            {
                                prf.Erase();
                                exists = false;
                            }
                            else
                            {
                                // On the reuse path only the layer is updated; style, label set
                                // and surface stay as they are.
                                prf.Layer = layer;
                                profId = prf.ObjectId;
                                exists = true;
                            }
                        }
                        catch
                        { }
                    }
                    // If the branch above throws, exists stays false and creation still runs here.
                    if (!exists)
                    {
                        try
                        {
                            EditorUtils.Write("\nCreating profile: " + prfName);
                            algnId = C3DAlignment.GetAlignmentId(algnName, siteName);
                            // Start and End station of the Alignment needed to define Profile length
                            Alignment alg = (Alignment)trans.GetObject(algnId, OpenMode.ForWrite);
                            // The new profile spans the alignment's full station range, from
                            // StartingStation to EndingStation.
                            double stasta = alg.StartingStation;
                            double stasto = alg.EndingStation;

                            // Create the Profile
                            profId = Profile.CreateFromSurface(prfName, civDoc, algnName, surfName, layer,
                                                            prfStyle, labelSet, offset, stasta, stasto);

                            Profile prf = (Profile)trans.GetObject(profId, OpenMode.ForWrite);
                            ProfileType ptype2 = prf.ProfileType;
                        }
                        catch
                        {
                            // Failures only print a warning. profId is ObjectId.Null if
                            // CreateFromSurface threw, but it keeps the new id if creation
                            // succeeded and the later open failed.
                            EditorUtils.Write("\nWarning! Could not create profile: " + prfName);
                        }
                    }
                    // Commit the changes
                    trans.Commit();
                }
            }
            return profId;
        }

        /// <summary>
        /// <c>SM-Tools</c> create and add profile from points list.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <param name="prfName">Profile name.</param>
        /// <param name="prfStyle">Profile style name.</param>
        /// <param name="layer">Profile layer.</param>
        /// <param name="labelSet">Profile label set.</param>
        /// <param name="staElvLst">Profile station and elevation value list. 
        /// See: <see cref="Civil3DData.StaElv"/></param>
        public static void SMPrfAddPVI(string algnName, string siteName, string prfName,
            string prfStyle, string layer, string labelSet,
            List<Civil3DData.StaElv> staElvLst)
        {
            // The document lock is held for the whole update, because profile objects are opened
            // for write.
            CivilDocument civDoc = CivilApplicationManager.ActiveCivilDocument;
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.ApplicationServices.DocumentLock docLock = doc.LockDocument();
            using (docLock)
            {
                // An empty list does nothing; the profile is not even looked up or created.
                if (0 < staElvLst.Count)
                {
                    ObjectId profId;
                    ObjectId algnId;
                    double stasta;
                    double stasto;

                    double staZero = 0.0;
                    double elvZero = 0.0;
                    bool staEqValue = false;

                    double staLast = 0.0;
                    double elvLast = 0.0;
                    bool staLtValue = false;

                    bool lstprf = false;
                    bool frtprf = false;

                    // Create the Profile
                    try
                    {
                        EditorUtils.Write("\nCreating profile: " + prfName);
                        algnId = C3DAlignment.GetAlignmentId(algnName, siteName);
                        // Passing false returns an existing layout profile untouched, or creates
                        // one with the given layer, style and label set if it does not exist.
                        profId = GetProfileId(prfName, algnName, siteName, false
                                , layer, prfStyle, labelSet);
                        using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                        {
                            try
                            {
                                try
                                {
                                    Alignment alg = (Alignment)trans.GetObject(algnId, OpenMode.ForWrite);
                                    stasta = alg.StartingStation;
                                    stasto = alg.EndingStation;
                                    Profile prf = (Profile)trans.GetObject(profId, OpenMode.ForWrite);
                                    ProfilePVI pvik;
                                    int cnt = prf.PVIs.Count;
                                    // Existing PVIs are cut down to the first and last by removing
                                    // index 1 until two remain. Example: PVIs at 0, 50, 100, 150
                                    // and 200 leave 0 and 200. These two act as placeholders until
                                    // an input replaces them or they are removed below. A profile
                                    // with exactly one PVI makes PVIs[1] throw, and the catch
                                    // further down reports that as a warning.
                                    if (cnt != 0)
                                    {
                                        while (2 < prf.PVIs.Count)
                                        {
                                            pvik = prf.PVIs[1];
                                            prf.PVIs.Remove(pvik);
                                        }
                                        pvik = prf.PVIs[0];
                                        staZero = pvik.Station;
                                        elvZero = pvik.Elevation;
                                        pvik = prf.PVIs[1];
                                        staLast = pvik.Station;
                                        elvLast = pvik.Elevation;
                                        lstprf = true;
                                    }
                                    int cnt1;
                                    int cnt2 = 0;
                                    double sxt = 0.0;
                                    foreach (Civil3DData.StaElv staelv in staElvLst)
                                    {
                                        cnt1 = cnt2++;
                                        try
                                        {
                                            // If AddPVI throws, the catch tries to treat the input
                                            // as one of the two kept placeholders and updates that
                                            // PVI's elevation.
                                            prf.PVIs.AddPVI(staelv.station, staelv.elevation);
                                            sxt = staelv.station;
                                        }
                                        catch
                                        {
                                            double sta = staelv.station;
                                            // per is a tolerance of 0.0001 times the last
                                            // placeholder station. With staLast = 1000 it is 0.1,
                                            // so an input at 999.95 that fails to add updates the
                                            // last PVI. The first placeholder needs an exact
                                            // station match.
                                            double per = staLast * 0.0001;
                                            if (lstprf)
                                            {
                                                if (staelv.station == staZero)
                                                {
                                                    pvik = prf.PVIs[0];
                                                    pvik.Elevation = staelv.elevation;
                                                    staEqValue = true;
                                                }
                                                else
                                                if (Math.Abs((staLast - sta)) <= per)
                                                {
                                                    pvik = prf.PVIs[prf.PVIs.Count - 1];
                                                    pvik.Elevation = staelv.elevation;
                                                    staLtValue = true;
                                                }
                                            }
                                        }
                                    }
                                    cnt = prf.PVIs.Count;
                                    // A placeholder that no input replaced is removed by its
                                    // station and elevation, and any failure here is ignored.
                                    if (lstprf)
                                    {
                                        if (!staEqValue)
                                        {
                                            try
                                            {
                                                prf.PVIs.RemoveAt(staZero, elvZero);
                                            }
                                            catch
                                            { }
                                        }
                                        if (!staLtValue)
                                        {

                                            try
                                            {
                                                prf.PVIs.RemoveAt(staLast, elvLast);
                                            }
                                            catch
                                            { }
                                        }
                                    }
                                    // A kept first PVI that lies before the alignment's start
                                    // station is removed as well; the next test does the same for
                                    // a last PVI past the end station.
                                    if (lstprf && staZero < stasta)
                                    {
                                        try
                                        {
                                            prf.PVIs.RemoveAt(staZero, elvZero);
                                        }
                                        catch
                                        { }
                                    }
                                    if (stasto < staLast)
                                    {
                                        try
                                        {
                                            prf.PVIs.RemoveAt(staLast, elvLast);
                                        }
                                        catch
                                        { }
                                    }
                                }
                                catch (Exception exx)
                                {
                                    // A failure after the profile was opened only prints a
                                    // warning. The finally block still commits, so PVIs already
                                    // added or removed stay in the drawing.
                                    EditorUtils.Write("\nWarning! Could not create profile: " + prfName + " : " + exx.Message);
                                }
                            }
                            finally
                            {
                                // Commit the changes
                                trans.Commit();
                            }
                        }
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception fes)
                    {
                        // AutoCAD runtime exceptions are caught before the general Exception
                        // handler; both print the same warning with the exception message.
                        EditorUtils.Write("\nWarning! Could not create profile: " + prfName + " : " + fes.Message);
                    }
                    catch (Exception ex)
                    {
                        EditorUtils.Write("\nWarning! Could not create profile: " + prfName + " : " + ex.Message);
                    }
                }
            }
        }
    }
}
