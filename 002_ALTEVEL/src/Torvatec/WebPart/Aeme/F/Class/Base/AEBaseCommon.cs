using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

using ALTEVEL.SharePoint.Core.AEUtilities;
using ALTEVEL.SharePoint.Core.AELog;

namespace Torvatec.WebPart.Aeme.F.Class.Base
{
    /// <summary>
    /// Shared helpers for localized resources, list form urls and version-dependent layout paths.
    /// </summary>
    internal class AEBaseCommon
    {
        /// <summary>
        /// Get key from core resx
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        internal static string GetSPResource(string key)
        {
            // Reads from the add-on's own resource file in the current UI culture.
            return SPUtility.GetLocalizedString("$Resources:" + key, "Torvatec.WebPart.AEME.F", (uint)CultureInfo.CurrentUICulture.LCID);
        }

        /// <summary>
        /// Get key from core resx
        /// </summary>
        /// <param name="key"></param>
        /// <param name="sourceFile"></param>
        /// <returns></returns>
        public static string GetSPResource(string key, string sourceFile)
        {
            return SPUtility.GetLocalizedString("$Resources:" + key, sourceFile, (uint)CultureInfo.CurrentUICulture.LCID);
        }

        /// <summary>
        /// Gets the form Url of a list item
        /// </summary>
        internal static string GetListItemFormUrl(SPListItem listItem, PAGETYPE form, bool isDialog)
        {
            //Start
            string url;

            // Read before the try block, so a null list item fails here and is not caught below.
            string webUrl = listItem.Web.Url;

            try
            {
                // Prefers the content type's form of the requested type and falls back to the list
                // form of that type when it is empty or unavailable.
                url = form == PAGETYPE.PAGE_EDITFORM ? listItem.ContentType.EditFormUrl
                    : form == PAGETYPE.PAGE_NEWFORM ? listItem.ContentType.NewFormUrl : listItem.ContentType.DisplayFormUrl;

                if (string.IsNullOrEmpty(url))
                {
                    url = listItem.ParentList.Forms[form].Url;
                }
            }
            catch (NullReferenceException)
            {
                url = listItem.ParentList.Forms[form].Url;
            }

            // Application page forms need the list id appended, since the query string otherwise
            // names only the item.
            bool isAspNetForm = url.StartsWith("_layouts/", StringComparison.CurrentCultureIgnoreCase);

            url = string.Format("{0}/{1}?ID={2}", webUrl, url, listItem.ID);

            if (isAspNetForm)
            {
                url = string.Format("{0}&List={1}", url, SPEncode.UrlEncode(listItem.ParentList.ID.ToString()));
            }

            if (isDialog)
            {
                url = url + "&IsDlg=1";
            }

            return url;
        }

        /// <summary>
        /// Gets Relative Url
        /// </summary>
        internal static string GetRelativeLayoutRoot(string fileName)
        {
            // Only product versions 14 and 16 are mapped; any other version returns an empty path.
            int spVersionInt = SPVersion.ProductVersionShort;

            if (spVersionInt == 14)
            {
                return string.Format("/_Layouts/{0}/{1}", "Torvatec.WebPart.AEME.F", fileName);
            }
            else if (spVersionInt == 16)
            {
                // Version 16 installs use the "15" layouts folder, giving
                // "/_Layouts/15/Torvatec.WebPart.AEME.F/file".
                return string.Format("/_Layouts/{0}/{1}/{2}", 15, "Torvatec.WebPart.AEME.F", fileName);
            }
            return string.Empty;
        }

        internal static string GetRelativeLayoutImageRoot(string imageFile)
        {
            int spVersionInt = SPVersion.ProductVersionShort;

            if (spVersionInt == 14)
            {
                return string.Format("/_Layouts/images/{0}/{1}", "Torvatec.WebPart.AEME.F", imageFile);
            }
            else if (spVersionInt == 16)
            {
                // Example: "/_Layouts/15/images/Torvatec.WebPart.AEME.F/AE_Banner.png".
                return string.Format("/_Layouts/{0}/images/{1}/{2}", 15, "Torvatec.WebPart.AEME.F", imageFile);
            }
            return string.Empty;
        }

        internal static string GetRelativeLayoutStyleRoot(string styleFile)
        {
            int spVersionInt = SPVersion.ProductVersionShort;

            if (spVersionInt == 14)
            {
                return string.Format("/_Layouts/STYLES/{0}/{1}", "Torvatec.WebPart.AEME.F", styleFile);
            }
            else if (spVersionInt == 16)
            {
                // Example: "/_Layouts/15/STYLES/Torvatec.WebPart.AEME.F/main.css".
                return string.Format("/_Layouts/{0}/STYLES/{1}/{2}", 15, "Torvatec.WebPart.AEME.F", styleFile);
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the url path relative to the current site collection
        /// </summary>
        internal static string GetSiteRelativeCollectionPath(string destinationRelativePath)
        {
            string currentSiteRelativePath = destinationRelativePath;

            // Ensures exactly one leading slash before joining with the site collection url.
            if (!destinationRelativePath.StartsWith("/"))
            {
                currentSiteRelativePath = "/" + currentSiteRelativePath;
            }

            // A root site collection has the url "/", so the path is returned as is to avoid a
            // double slash.
            if (SPContext.Current.Site.ServerRelativeUrl.EndsWith("/"))
            {
                return currentSiteRelativePath;
            }

            return SPContext.Current.Site.ServerRelativeUrl + currentSiteRelativePath;
        }

        /// <summary>
        /// Registers a custom stylesheet and inserts into the current page header.
        /// Filename must reference with '.css' extension.
        /// </summary>
        internal static void RegisterCustomStyleSheet(System.Web.UI.Page currentPage, string styleFile, string styleAfterRegistration)
        {
            //Register custom control properties
            CssRegistration customStyles = new CssRegistration();
            //Dynamic placement in HTML
            customStyles.After = styleAfterRegistration;
            // The stylesheet name depends on the product version mapping and is empty on an
            // unmapped version.
            customStyles.Name = GetRelativeLayoutStyleRoot(styleFile);

            currentPage.Header.Controls.Add(customStyles);
        }

        /// <summary>
        /// Get the workspace from file build
        /// </summary>
        internal static string GetWorkspace
        {
            get
            {
                // Always returns the fixed value, so the install check never throws.
                return "SP16F";
            }
        }
    }
}

namespace ALTEVEL.SharePoint.Core.AEStyle
{
    /// <summary>
    /// Resource lookups against a caller-chosen resource file, in the site's default language or a
    /// given culture.
    /// </summary>
    public class AELocalize
    {
        protected string baseResxFileName;

        public AELocalize(string baseResxFileName)
        {
            this.baseResxFileName = baseResxFileName;
        }

        public static uint GetDefaultSiteLanguage(SPWeb web)
        {
            int lang = (int)web.Language;
            CultureInfo ci = new CultureInfo(lang);
            uint lcid = 0;
            // A culture LCID is never negative, so this parse keeps the value unchanged.
            uint.TryParse(ci.LCID.ToString(), out lcid);
            return lcid;
        }

        public static IEnumerable<CultureInfo> GetSiteLanguages(SPWeb web)
        {
            return web.SupportedUICultures;
        }

        public static bool IsMuiEnabled(SPWeb web)
        {
            // An empty list of supported cultures means multilingual user interface is disabled.
            if (web.SupportedUICultures.Count() == 0)
            {
                return false;
            }
            return true;
        }

        public bool IsMuiLanguageInstalled(SPWeb web, int lcid)
        {
            foreach (CultureInfo ci in GetSiteLanguages(web))
            {
                if (ci.LCID == lcid)
                {
                    return true;
                }
            }
            return false;
        }

        public string GetSPResourceInDefaultSiteLang(SPWeb web, string key)
        {
            return SPUtility.GetLocalizedString("$Resources:" + key, baseResxFileName, GetDefaultSiteLanguage(web));
        }


        /// <summary>
        /// Get key from core resx
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetSPResource(string key)
        {
            return SPUtility.GetLocalizedString("$Resources:" + key, baseResxFileName, (uint)CultureInfo.CurrentUICulture.LCID);
        }

        /// <summary>
        /// Get key from core resx
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetSPResource(string key, uint cultureLcid)
        {
            return SPUtility.GetLocalizedString("$Resources:" + key, baseResxFileName, cultureLcid);
        }

        /// <summary>
        /// Get MUI Language ressource of a specific language
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetLocalizedValuesFromCore(string key)
        {
            // The static overloads always use the add-on's own resource file, not the file given
            // to the constructor.
            return SPUtility.GetLocalizedString("$Resources:" + key, "Torvatec.WebPart.AEME.F", (uint)CultureInfo.CurrentUICulture.LCID);
        }

        /// <summary>
        /// Get MUI Language ressource of a specific language
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetLocalizedValuesFromCore(string key, uint lcid)
        {
            return SPUtility.GetLocalizedString("$Resources:" + key, "Torvatec.WebPart.AEME.F", lcid);
        }
    }
}
