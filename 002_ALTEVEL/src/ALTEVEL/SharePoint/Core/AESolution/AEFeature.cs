/*
 * Deletes the first item in a site collection's web part gallery whose name matches the given name
 * without regard to case, and writes progress to the log adapter. A null site does nothing beyond
 * logging the requested name. An empty gallery is skipped without a warning.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using ALTEVEL.SharePoint.Core.AELog;

namespace ALTEVEL.SharePoint.Core.AESolution
{
    /// <summary>AE-Feature</summary>
    /// <remarks>2014</remarks>
    public class AEFeature
    {
        /// <summary>Remove web parts from web part gallerie</summary>
        /// <param name="currentSite">Current sharepoint site.</param>
        /// <param name="wpName">Name of the wp.</param>
        public static void RemoveWebPartFromGallery(SPSite currentSite, string wpName)
        {
            AEUslLog logAdapter = new AEUslLog("Torvatec.WebPart.AEME.F");
            SPListItem wPartItem = null;

            logAdapter.WriteInfo("WebPart Name", wpName);

            if (currentSite != null)
            {
                SPList wpGalleryList = currentSite.GetCatalog(SPListTemplateType.WebPartCatalog);

                if (wpGalleryList.ItemCount > 0)
                {
                    foreach (SPListItem wspItem in wpGalleryList.Items)
                    {
                        // Lowercasing both sides lets "Foo.webpart" match "foo.WEBPART". The loop
                        // stops at the first match, so later items with the same name stay.
                        if (wspItem.Name.ToLower() == wpName.ToLower())
                        {
                            wPartItem = wspItem;
                            break;
                        }
                    }

                    if (wPartItem != null)
                    {
                        // Deletes by ID after the loop rather than inside it, so the Items
                        // collection is not changed while it is being enumerated.
                        wpGalleryList.Items.DeleteItemById(wPartItem.ID);
                        logAdapter.WriteInfo("Deleting Web Part", "WebPart successfully deleted from the gallery");
                    }
                    else
                    {
                        logAdapter.WriteWarning("Deleting Web Part", "Could not find the web part in the gallery");
                    }
                }
            }
        }
    }
}
