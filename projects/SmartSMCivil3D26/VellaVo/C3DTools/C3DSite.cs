/*
 * Lists and resolves Civil 3D sites of the active document by name. GetSiteLst gathers site names
 * in one read transaction and adds a "*Siteless*" entry when the document has alignments outside
 * any site. Exists searches that list, and GetSiteId uses Exists to choose between finding the id
 * of the named site and creating a new site with that name.
 */
#region Namespaces
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

using System;
using System.Collections.Generic;
#endregion

namespace VellaVo.C3DTools
{
    /// <summary>
    /// Cvil Site
    /// </summary>
    public class C3DSite
    {
        public static bool Exists(string siteName)
        {
            List<string> siteNameLst = GetSiteLst();

            // Exact, case-sensitive match against the list, which also holds the "*Siteless*"
            // entry when siteless alignments exist.
            if (siteNameLst.Contains(siteName)) return true;
            
            return false;
        }

        public static List<string> GetSiteLst()
        {
            List<string> lst = new List<string>();
            CivilDocument civDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection ids = civDoc.GetSitelessAlignmentIds();
            ObjectIdCollection siteIds = civDoc.GetSiteIds();

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                if (0 < ids.Count)
                {
                    // Pseudo-entry for alignments that are in no site; no Site object stands
                    // behind it.
                    lst.Add("*Siteless*");
                }
                foreach (ObjectId id in siteIds)
                {
                    try
                    {
                        // A site id that cannot be opened as a Site is skipped by the empty catch.
                        Site site = (Site)tr.GetObject(id, OpenMode.ForRead);
                        lst.Add(site.Name);
                    }
                    catch { }
                }
                tr.Commit();
            }

            lst.Sort();
            return lst;
        }


        /// <summary>
        /// If a site exists, get its objectid otherwise create a new site
        /// </summary>
        /// <param name="siteName"></param>
        /// <returns></returns>
        public static ObjectId GetSiteId(string siteName)
        {
            ObjectId id = ObjectId.Null;
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            ObjectIdCollection siteIds = civDoc.GetSiteIds();

            // The name "*Siteless*" passes Exists when siteless alignments exist but matches no
            // Site in the loop, so id stays Null in that case.
            if (Exists(siteName))
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {                   
                    foreach (ObjectId sId in siteIds)
                    {
                        try
                        {                            
                            Site site = (Site)tr.GetObject(sId, OpenMode.ForRead);
                            if (site.Name  == siteName)
                            {
                                id = sId;
                                break;
                            }
                        }
                        catch { }
                    }
                    tr.Commit();
                }
            }
            else
            {
                ObjectId ret = ObjectId.Null;
                try
                {
                    // Creates the site in the active document; if creation throws or returns a
                    // null id, id stays Null and that is what the caller receives.
                    ret = Site.Create(civDoc, siteName);
                    if (!ret.IsNull)
                    {
                        id = ret;
                    }
                }
                catch { }

            }            

            return id;

        }

    }
}
