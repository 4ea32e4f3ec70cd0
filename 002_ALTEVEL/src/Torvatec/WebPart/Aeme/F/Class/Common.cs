/*
 * Reads query-string values, whose names are constants on WebPartMain, from the page request to
 * tell how the page was reached. One check decides whether this is the first call of a
 * sub-navigation page. The other decides whether the call came from the metro navigation.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Torvatec.WebPart.Aeme.F.Class
{
    /// <summary>
    /// Common functions
    /// </summary>
    internal class Common
    {
        /// <summary>
        /// Identifies if is the initial web initial call
        /// </summary>
        /// <param name="currentPage">Curren page</param>
        /// <returns>true or false</returns>
        internal static bool IsInitCallOnSubNavPage(System.Web.UI.Page currentPage)
        {
            string initialCallQueryString = currentPage.Request.QueryString[WebPartMain.WebPartMain.RequestUrlInitialCallSubNav];

            // A missing or empty value counts as an initial call.
            if (string.IsNullOrEmpty(initialCallQueryString))
            {
                return true;
            }

            // Only "false" in any letter case returns false. Values such as "0" or "no" still
            // count as an initial call.
            if (initialCallQueryString.ToLower() == "false")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check metro navigation
        /// </summary>
        /// <returns></returns>
        internal static bool IsCallFromMetroNav(System.Web.UI.Page currentPage)
        {
            string webPartSourceIdQueryString = currentPage.Request.QueryString[WebPartMain.WebPartMain.RequestUrlWebPartSourceId];
            string webPartConfigQueryString = currentPage.Request.QueryString[WebPartMain.WebPartMain.RequestUrlConfig];

            // Both the source id and the config value must be non-empty; either one missing means
            // the call did not come from the metro navigation.
            if (string.IsNullOrEmpty(webPartSourceIdQueryString) || string.IsNullOrEmpty(webPartConfigQueryString))
            {
                return false;
            }

            return true;
        }
    }
}
