/*
 * Cleans up after the feature. It clears this solution's property-bag entries for a web. It also
 * finds a web part file in the site collection's Web Part Gallery by case-insensitive name, and
 * either deletes it or rewrites its image paths to the layouts folder under "15".
 */
using System;
using System.Text;
using System.IO;
using ALTEVEL.SharePoint.Core.AELog;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Web;
using System.Data;
using System.Linq;

namespace Torvatec.WebPart.Aeme.F.Class.Base
{
    internal class AEBaseFeatureCleanUp
    {
        /// <summary>
        /// Delegates to AEPropertyBag.RemoveAll, which deletes only the keys that carry this
        /// solution's prefix for the given web.
        /// </summary>
        internal static void RemoveApplicationProperty(SPWeb web)
        {
            AEPropertyBag.RemoveAll(web);
        }

        /// <summary>
        /// Remove the webpart from the Web Part Gallery
        /// </summary>
        /// <param name="currentSite">Site Context</param>
        /// <param name="wpName">Webpart name</param>
        internal static void RemoveWebPartFromGallery(SPSite currentSite, string wpName)
        {
            AEUslLog uslLog = new AEUslLog("Torvatec.WebPart.AEME.F");
            SPListItem lookUpListItem = null;
            // The name is logged before the null check, so it appears even when no site is passed.
            uslLog.WriteInfo("WebPart Name", wpName);

            //Start checking the Gallery directory and delete the target WP
            if (currentSite is null)
                return;

            SPList galleryList = currentSite.GetCatalog(SPListTemplateType.WebPartCatalog);
            if (galleryList.ItemCount > 0)
            {
                // Names are compared in lower case, and only the first match is used.
                foreach (SPListItem item in galleryList.Items)
                {
                    if (item.Name.ToLower() == wpName.ToLower())
                    {
                        lookUpListItem = item;
                        break;
                    }
                }

                if (lookUpListItem != null)
                {
                    // The item is deleted by its ID through the gallery's item collection.
                    galleryList.Items.DeleteItemById(lookUpListItem.ID);
                    uslLog.WriteInfo("Deleting Web Part", "WebPart successfully deleted from the gallery");
                }
                else
                {
                    uslLog.WriteWarning("Deleting Web Part", "Could not find the web part in the gallery");
                }
            }

        }

        internal static void SetWebPartFromGallery(SPSite currentSite, string wpName)
        {
            // The rewrite runs only when ProductVersionShort reports 16.
            if (ALTEVEL.SharePoint.Core.AEUtilities.SPVersion.ProductVersionShort != 16)
                return;

            AEUslLog uslLog = new AEUslLog("Torvatec.WebPart.AEME.F");
            SPListItem lookUpListItem = null;

            //Start checking the Gallery directory and update the image paths of the target WP
            if (currentSite is null)
                return;

            SPList galleryList = currentSite.GetCatalog(SPListTemplateType.WebPartCatalog);
            if (galleryList.ItemCount > 0)
            {
                foreach (SPListItem item in galleryList.Items)
                {
                    // Same case-insensitive, first-match lookup as RemoveWebPartFromGallery; when
                    // nothing matches, the method ends without logging.
                    if (item.Name.ToLower() == wpName.ToLower())
                    {
                        lookUpListItem = item;
                        break;
                    }
                }
                if (lookUpListItem != null)
                {
                    // The file is read as UTF-8 text, every case-sensitive "/_Layouts/Images/" is
                    // replaced, and the result is saved back over the same file.
                    string xml = Encoding.UTF8.GetString(lookUpListItem.File.OpenBinary());
                    xml = xml.Replace("/_Layouts/Images/", "/_Layouts/15/Images/");
                    lookUpListItem.File.SaveBinary(Encoding.UTF8.GetBytes(xml));
                    uslLog.WriteInfo("Successfully changed web part _Layout Image Path", "To: /_Layouts/15/Images/");
                }
            }
        }
    }
}
