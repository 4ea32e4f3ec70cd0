/*
 * Builds image URLs for a page. Severity icons and the banner come from resources embedded in the
 * assembly through ClientScript.GetWebResourceUrl. The logo and help icon come from the site
 * layouts folder through AESites. GetSuffixSize turns image sizes into the file-name suffixes
 * 16x16, 32x32 and 64x64, and both sized lookups share it.
 */
using System;
using System.Web.UI;
using ALTEVEL.SharePoint.Core.AESolution;

namespace ALTEVEL.SharePoint.Core.AEStyle
{
    /// <summary>Collects pictures and icons</summary>
    /// <remarks>2012</remarks>
    public class AEPictures
    {
        /// <summary>Severity images</summary>
        public enum Severities
        {
            Info,
            Warning,
            Error,
            Success,
            Restriction,
            Important,
            Question
        }

        /// <summary>Internal images</summary>
        public enum Internals
        {
            Logo
        }

        /// <summary>Size of image</summary>
        public enum ImageSize
        {
            /// <summary>
            /// Each value maps to a file-name suffix in GetSuffixSize; a new size needs a branch
            /// there, or its suffix comes out empty.
            /// </summary>
            Small16Pixel,
            Middle32Pixel,
            Large64Pixel
        }

        /// <summary>Returns path of an internal image</summary>
        /// <param name="page">The page</param>
        /// <param name="internals">Which image</param>
        /// <param name="size">Size of the image</param>
        /// <returns>Uri to image</returns>
        public static string TorvatecInternal(Page page, Internals internals, ImageSize size)
        {
            AESites siteInfos = new AESites("Torvatec.WebPart.AEME.F");
            // Only Logo is handled; any other value, possible only through a cast, returns an
            // empty string.
            if (internals == Internals.Logo)
            {
                // Middle32Pixel, for example, resolves the layouts image "AELogo32x32.gif".
                return siteInfos.GetImageFromSiteLayout(string.Format("AELogo{0}.gif", GetSuffixSize(size)));
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the URL of the embedded banner image, which has no size variants.
        /// </summary>
        public static string TorvatecBanner(Page page)
        {
            // The resource name must match an embedded resource of the assembly that holds
            // AEPictures.
            return page.ClientScript.GetWebResourceUrl(typeof(AEPictures), "Torvatec.SharePoint.Core.Images.AEBanner.png");
        }

        public static string HelpIcon
        {
            get
            {
                AESites siteInfos = new AESites("Torvatec.WebPart.AEME.F");
                // A new AESites is built on each read, and the help icon has one fixed 16x16 file
                // name with no size choice.
                return siteInfos.GetImageFromSiteLayout("Help16x16.png");
            }
        }

        /// <summary>Returns the image as url to severity</summary>
        /// <param name="page">The page</param>
        /// <param name="severity">Severity</param>
        /// <param name="size">Size of the image</param>
        /// <remarks>2014</remarks>
        /// <returns>Image url</returns>
        public static string Severity(Page page, Severities severity, ImageSize size)
        {
            // Resource names must match the embedded images, e.g. Info at Small16Pixel gives
            // "Torvatec.SharePoint.Core.Images.SeverityInfo16x16.png".
            switch (severity)
            {
                // Each case swaps only the severity word in the resource name; every case uses the
                // same size suffix.
                case Severities.Info:
                    return page.ClientScript.GetWebResourceUrl(typeof(AEPictures), string.Format("Torvatec.SharePoint.Core.Images.SeverityInfo{0}.png", GetSuffixSize(size)));
                case Severities.Warning:
                    return page.ClientScript.GetWebResourceUrl(typeof(AEPictures), string.Format("Torvatec.SharePoint.Core.Images.SeverityWarning{0}.png", GetSuffixSize(size)));
                case Severities.Error:
                    return page.ClientScript.GetWebResourceUrl(typeof(AEPictures), string.Format("Torvatec.SharePoint.Core.Images.SeverityError{0}.png", GetSuffixSize(size)));
                case Severities.Success:
                    return page.ClientScript.GetWebResourceUrl(typeof(AEPictures), string.Format("Torvatec.SharePoint.Core.Images.SeveritySuccess{0}.png", GetSuffixSize(size)));
                case Severities.Restriction:
                    return page.ClientScript.GetWebResourceUrl(typeof(AEPictures), string.Format("Torvatec.SharePoint.Core.Images.SeverityRestriction{0}.png", GetSuffixSize(size)));
                case Severities.Important:
                    return page.ClientScript.GetWebResourceUrl(typeof(AEPictures), string.Format("Torvatec.SharePoint.Core.Images.SeverityImportant{0}.png", GetSuffixSize(size)));
                case Severities.Question:
                    return page.ClientScript.GetWebResourceUrl(typeof(AEPictures), string.Format("Torvatec.SharePoint.Core.Images.SeverityQuestion{0}.png", GetSuffixSize(size)));
                default:
                    // Reached only for values outside the enum, which get the Question image, the
                    // same as the case above.
                    return page.ClientScript.GetWebResourceUrl(typeof(AEPictures), string.Format("Torvatec.SharePoint.Core.Images.SeverityQuestion{0}.png", GetSuffixSize(size)));
            }
        }

        /// <summary>Returns the suffix of size</summary>
        /// <param name="size">Size</param>
        /// <returns>Suffix; 16x16, 32x32, 64x64</returns>
        private static string GetSuffixSize(ImageSize size)
        {
            // An ImageSize outside the three defined values leaves the suffix empty; for the logo,
            // for example, this produces "AELogo.gif".
            string returned = string.Empty;

            if (size == ImageSize.Small16Pixel)
            {
                returned = "16x16";
            }
            else if (size == ImageSize.Middle32Pixel)
            {
                returned = "32x32";
            }
            else if (size == ImageSize.Large64Pixel)
            {
                returned = "64x64";
            }

            return returned;
        }
    }
}
