/*
 * Lists, finds and creates sample line groups and sample lines of a named alignment. Each method
 * first checks the alignment with ExistAlignment for the given site, then opens a transaction and
 * walks the alignment ids, skipping objects that fail to open. For "*Siteless*", only siteless
 * alignments are scanned. For a named site that C3DSite.Exists accepts, alignments are matched by
 * name alone, and CreateSampleLine also scans every alignment by name without regard to site.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using VellaVo.ACADTools;

namespace VellaVo.C3DTools
{
    public partial class C3DAlignment
    {
        /// <summary>
        /// <c>SM-Tools</c> external call to get sample line groups.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <returns>A list of sample line group names.</returns>
        public static List<string> GetSampleLineGroups(string algnName, string siteName)
        {
            // Returns the sorted group names of every alignment with this name in scope, or an
            // empty list when the alignment check fails.
            List<string> rtnVal = new List<string>();

            CivilDocument civDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection algnIdsSiteless = civDoc.GetSitelessAlignmentIds();
            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();

            if (ExistAlignment(algnName, siteName))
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
                                    ObjectIdCollection slGrpLst = algn.GetSampleLineGroupIds();
                                    foreach (ObjectId sLGrpId in slGrpLst)
                                    {
                                        try
                                        {
                                            SampleLineGroup sLGrp = (SampleLineGroup)trans.GetObject(sLGrpId, OpenMode.ForRead);
                                            rtnVal.Add(sLGrp.Name);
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
                                        ObjectIdCollection slGrpLst = algn.GetSampleLineGroupIds();
                                        foreach (ObjectId sLGrpId in slGrpLst)
                                        {
                                            try
                                            {
                                                SampleLineGroup sLGrp = (SampleLineGroup)trans.GetObject(sLGrpId, OpenMode.ForRead);
                                                rtnVal.Add(sLGrp.Name);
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

            rtnVal.Sort();
            return rtnVal;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to get sample line group <c>ObjecctId</c>.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <param name="groupName">Sample line group name.</param>
        /// <returns>Returns sample line group <c>ObjecctId</c>, if it exists.</returns>
        public static ObjectId GetSampleLineGroupId(string algnName, string siteName, string groupName)
        {
            // Stays ObjectId.Null when the alignment or the group name is not found.
            ObjectId sLGrpId = ObjectId.Null;

            CivilDocument civDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection algnIdsSiteless = civDoc.GetSitelessAlignmentIds();
            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();

            if (ExistAlignment(algnName, siteName))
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
                                    ObjectIdCollection slGrpLst = algn.GetSampleLineGroupIds();
                                    // break leaves only the inner loop while the outer scan
                                    // continues, so a matching group under a later same-named
                                    // alignment replaces the id found earlier.
                                    foreach (ObjectId sLGrpId1 in slGrpLst)
                                    {
                                        try
                                        {
                                            SampleLineGroup sLGrp = (SampleLineGroup)trans.GetObject(sLGrpId1, OpenMode.ForRead);
                                            if (groupName == sLGrp.Name)
                                            {
                                                sLGrpId = sLGrp.ObjectId;
                                                break;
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
                            foreach (ObjectId objId in algnIds)
                            {
                                try
                                {
                                    Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                                    if (algn.Name == algnName)
                                    {
                                        ObjectIdCollection slGrpLst = algn.GetSampleLineGroupIds();
                                        foreach (ObjectId sLGrpId1 in slGrpLst)
                                        {
                                            try
                                            {
                                                SampleLineGroup sLGrp = (SampleLineGroup)trans.GetObject(sLGrpId1, OpenMode.ForRead);
                                                if (groupName == sLGrp.Name)
                                                {
                                                    sLGrpId = sLGrp.ObjectId;
                                                    break;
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
            return sLGrpId;
        }

        /// <summary>
        /// <c>SM-Tools</c> external call to create new sample line to an alignment in 
        /// the Civil 3D file.
        /// </summary>
        /// <param name="algnName">Alignment name.</param>
        /// <param name="siteName">Site name.</param>
        /// <param name="groupName">Alignment sample group name.</param>
        /// <param name="point2DLst">Sample line point list.</param>
        /// <param name="sectionName">Sample line name.</param>
        /// <returns>Returns <c>ObjectId.Null</c>.</returns>
        public static ObjectId CreateSampleLine(string algnName, string siteName, string groupName,
            Point2dCollection point2DLst, string sectionName)
        {
            CivilDocument civDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection algnIdsSiteless = civDoc.GetSitelessAlignmentIds();
            ObjectIdCollection algnIds = civDoc.GetAlignmentIds();

            if (ExistAlignment(algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Every alignment in the document with this name is visited regardless of
                    // site, and each of its groups named groupName receives a sample line.
                    foreach (ObjectId objId in algnIds)
                    {
                        try
                        {
                            Alignment algn = (Alignment)trans.GetObject(objId, OpenMode.ForRead);
                            if (algn.Name == algnName)
                            {
                                ObjectIdCollection slGrpLst = algn.GetSampleLineGroupIds();
                                foreach (ObjectId sLGrpId1 in slGrpLst)
                                {
                                    SampleLineGroup sLGrp;
                                    // There is no inner try, so a group that fails to open throws
                                    // to the outer catch and skips the remaining groups of that
                                    // alignment.
                                    sLGrp = (SampleLineGroup)trans.GetObject(sLGrpId1, OpenMode.ForRead);
                                    string name = sLGrp.Name;
                                    {
                                        if (name == groupName)
                                        {
                                            // The new sample line's id is discarded and the caller
                                            // always gets ObjectId.Null; the Commit below keeps
                                            // the created lines.
                                            ObjectId sampleLineId = SampleLine.Create(sectionName, sLGrpId1, point2DLst);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            String value = ex.Message;
                        }
                    }
                    trans.Commit();
                }
            }

            return ObjectId.Null;
        }
    }
}
