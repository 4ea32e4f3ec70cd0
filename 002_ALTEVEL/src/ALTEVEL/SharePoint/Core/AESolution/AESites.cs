/*
 * Builds site-relative URLs and app-relative paths to files under the SharePoint layouts, images,
 * styles and control templates folders. The static helpers pick a root from
 * AEUtilities.SPVersion.ProductVersionShort. For version 16 they add a "15" folder segment;
 * otherwise they use a plain root. The instance methods add the assemblyName given to the
 * constructor and a file name to those roots. EndingSlash makes sure the site URL ends in "/"
 * before "_Layouts/" is added.
 */
using System;
using System.Web;
using Microsoft.SharePoint;

namespace ALTEVEL.SharePoint.Core.AESolution {
    public class AESites {
        /// <summary>
        /// Folder name placed between each root and the file name; it is set only by the
        /// constructor.
        /// </summary>
        protected string assemblyName;

        public AESites(string assemblyName) {
            this.assemblyName = assemblyName;
        }

        /// <summary>
        /// Example: a site collection at "/sites/team" gives "/sites/team/", and a root site at "/"
        /// stays "/".
        /// </summary>
        public static string GetSiteRelativeUrl(SPWeb currentWeb) {
           
            return EndingSlash(currentWeb.Site.ServerRelativeUrl);
           
            
        }
       

        /// <summary>
        /// Reads SPContext.Current.Web, so it needs a current request context; the overload that
        /// takes an SPWeb does not. For a site at "/sites/team" on version 16 the result is
        /// "/sites/team/_Layouts/15/".
        /// </summary>
        public static string GetRelativeLayoutSystemRoot() {
            var version = AEUtilities.SPVersion.ProductVersionShort;
            if (version == 16) {
                // SP 2016
                return string.Format(GetSiteRelativeUrl(SPContext.Current.Web) + "_Layouts/{0}/", 15);
            } 
                // SP 2013
                return string.Format(GetSiteRelativeUrl(SPContext.Current.Web) + "_Layouts/");
          
        }

        public static string GetRelativeLayoutSystemRoot(SPWeb web)
        {
            var version = AEUtilities.SPVersion.ProductVersionShort;
            if (version == 16)
            {
                // SP 2016
                return string.Format(GetSiteRelativeUrl(web) + "_Layouts/{0}/", 15);
            }
            return string.Format(GetSiteRelativeUrl(web) + "_Layouts/");
        }

        /// <summary>
        /// Unlike the layout root, these roots start at the server root "/" and not at the site
        /// URL; any version other than 14 or 16 returns an empty string.
        /// </summary>
        public static string GetRelativeLayoutSystemImageRoot() {
            var version = AEUtilities.SPVersion.ProductVersionShort;
            if (version == 14) {
                // SP 2010
                return "/_Layouts/images/";
            }
                if (version == 16) {
                    // SP 2016
                    return string.Format("/_Layouts/{0}/images/", 15);
                }
                // SP 2013
                return string.Empty;
            
        }

        /// <summary>
        /// Example: assemblyName "Foo" and file "a.js" on version 16 at site "/" give
        /// "/_Layouts/15/Foo/a.js".
        /// </summary>
        public string GetFileFromSiteLayout(string fileName) {
            return string.Format(GetRelativeLayoutSystemRoot() + "{0}/{1}", assemblyName,
                fileName);
        }

        /// <summary>
        /// Uses a fixed folder name in place of assemblyName, so it needs no instance.
        /// </summary>
        internal static string GetFileFromCoreSiteLayout(string fileName) {
           return string.Format(GetRelativeLayoutSystemRoot() + "{0}/{1}", "Torvatec.WebPart.AEME.F",
                fileName);
        }

        public string GetFileFromSiteLayout(SPWeb web, string fileName)
        {
            return string.Format(GetRelativeLayoutSystemRoot(web) + "{0}/{1}", assemblyName,
                fileName);
        }

        /// <summary>
        /// Example: site "/sites/team", version 16 and assemblyName "Foo" give
        /// "/sites/team/_Layouts/15/images/Foo/x.png".
        /// </summary>
        public string GetImageFromSiteLayout(string imageFile) {
            return string.Format("{0}images/{1}/{2}", GetRelativeLayoutSystemRoot(), assemblyName,
                imageFile);
        }

        public string GetImageFromSiteLayout(SPWeb web, string imageFile)
        {
            return string.Format("{0}images/{1}/{2}", GetRelativeLayoutSystemRoot(web), assemblyName,
                imageFile);
        }

        /// <summary>
        /// Returns an empty string for versions other than 14 or 16.
        /// </summary>
        public string GetImageSiteLayoutRoot() {
            var version = AEUtilities.SPVersion.ProductVersionShort;
            if (version == 14) {
                // SP 2010
                return string.Format("/_Layouts/images/{0}/", assemblyName);
            }
                if (version == 16) {
                    // SP 2016
                    return string.Format("/_Layouts/{0}/images/{1}/", 15, assemblyName);
                }
                // SP 2013
                return string.Empty;
            
        }

        public string GetStyleFromSiteLayout(string fileName) {
            return string.Format("{0}STYLES/{1}/{2}", GetRelativeLayoutSystemRoot(), assemblyName,
                fileName);
        }

        /// <summary>
        /// Returns an app-relative "~/" path, so unlike the layout roots it does not depend on any
        /// web.
        /// </summary>
        public static string GetRelativeControlTemplateRoot() {
            var version = AEUtilities.SPVersion.ProductVersionShort;
            if (version == 16) {
                // SP 2016
                return string.Format("~/_controltemplates/{0}/", 15);
            } 
                // SP 2013
                return string.Format("~/_controltemplates/");
        }

        public string GetFileFromSiteControlTemplate(string fileName) {
            return string.Format(GetRelativeControlTemplateRoot() + "{0}/{1}", assemblyName,
                fileName);
        }

        /// <summary>
        /// Null or empty input comes back unchanged, and a slash is added only when missing, so
        /// calling this again does not double it.
        /// </summary>
        public static string EndingSlash(string inputUrl)
        {
            if (!string.IsNullOrEmpty(inputUrl) && !inputUrl.EndsWith("/"))
            {
                inputUrl += "/";
            }            
            return inputUrl;
        }
    }
}
