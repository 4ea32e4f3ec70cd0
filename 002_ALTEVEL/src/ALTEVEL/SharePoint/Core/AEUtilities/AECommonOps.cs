using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web;
using System.Collections.Generic;
using System.Globalization;

namespace ALTEVEL.SharePoint.Core.AEUtilities
{
    /// <summary>Common AE-Solutions class</summary>
    /// <remarks>2010</remarks>
    public class AECommonOps
    {
        /// <summary>Validates if page is called over the dialog-box</summary>
        /// <param name="currentPage">Current page</param>
        /// <returns>If the return value is true, then page is called over the dialog-box</returns>
        public static bool IsDialog(Page currentPage)
        { 
            // The key is compared case-insensitively but the value must be exactly "1"; any other
            // value means the page is not a dialog.
            foreach (string key in currentPage.Page.Request.QueryString.AllKeys)
            {
                if (key.ToLower() == "isdlg" && currentPage.Request.QueryString[key] == "1")
                    return true;
            }

            return false;
        }

        /// <summary>Removes a query string parameter from the current url.</summary>
        /// <param name="spContext">The current SP-Context.</param>
        /// <param name="httpContext">The current HttpContext.</param>
        /// <param name="key">The key of the parameter to remove.</param>
        /// <returns>The url without the parameter.</returns>
        public static string UrlRemoveQueryStringByKey(SPContext spContext, HttpContext httpContext, string key)
        {
            var siteUrl = spContext.Site.Url;
            // The request path is server-relative (it already holds the site's path), so it
            // resolves against the site URL's host as it is.
            var requestString = httpContext.Request.Url.PathAndQuery;

            var url = new Uri(new Uri(siteUrl), requestString);

            var queryParams = HttpUtility.ParseQueryString(url.Query);
            queryParams.Remove(key);

            // Keeps scheme, host and path only; the remaining query is appended again below, and
            // no "?" is added when nothing is left.
            var returnUrl = url.GetLeftPart(UriPartial.Path);

            return queryParams.Count > 0 ? string.Format("{0}?{1}", returnUrl, queryParams) : returnUrl;
        }

        /// <summary>Add request parameters to the specified url</summary>
        /// <param name="page">This page.</param>
        /// <param name="addParameters">The parameters witch should be add</param>
        /// <returns>Url with request parameters</returns>
        public static string UrlAddRequestParameter(Page page, Dictionary<string, string> addParameters)
        {
            // A null or empty dictionary returns the request URL unchanged.
            if (addParameters == null)
            {
                return page.Request.Url.OriginalString;
            }

            if (addParameters.Count == 0)
            {
                return page.Request.Url.OriginalString;
            }

            var uriBuilder = new UriBuilder(page.Request.Url.OriginalString);

            var queryParams = HttpUtility.ParseQueryString(uriBuilder.Query);

            // Existing keys are overwritten rather than duplicated.
            foreach (var param in addParameters)
                queryParams[param.Key] = param.Value;

            uriBuilder.Query = queryParams.ToString();

            return uriBuilder.ToString();
        }

        /// <summary>Create new url with new request parameters (key/value).</summary>
        /// <param name="baseUrl">The base url, to witch the parameters be added.</param>
        /// <param name="requestParameters">The key/value collection, with new request parameters.</param>
        /// <returns>New URL with additional request parameters</returns>
        public static string UrlAddRequestParameter(string baseUrl, Dictionary<string, string> requestParameters)
        {
            if (string.IsNullOrEmpty(baseUrl))
            {
                return string.Empty;
            }

            var isFirstRequestParameter = true;
            // Any "?" means the address has a query already, even one without "=".
            var regexRequestParameter = @".*?[?]";
            var regexMatch = Regex.Match(baseUrl, regexRequestParameter);
            if (regexMatch.Length > 0)
            {
                //Address has already an request-parameter
                isFirstRequestParameter = false;
            }
            else
            {
                //Address hasn't any request-parameter; add '?'
                isFirstRequestParameter = true;
            }

            //Loop thru all parameters
            foreach (KeyValuePair<string, string> param in requestParameters)
            {
                if (isFirstRequestParameter)
                {
                    baseUrl = baseUrl + string.Format("?{0}={1}", param.Key, HttpUtility.UrlEncode(param.Value));
                    isFirstRequestParameter = false;
                }
                else
                {
                    baseUrl = baseUrl + string.Format("&{0}={1}", param.Key, HttpUtility.UrlEncode(param.Value));
                    isFirstRequestParameter = false;
                }
            }

            return baseUrl;
        }

        /// <summary>Returns path and query parameter as string</summary>
        /// <param name="page">The page</param>
        /// <returns>The relative url</returns>
        public static string UrlServerRelativeQuery(Page page)
        { 
            return page.Request.Url.PathAndQuery; 
        }

        /// <summary>Adds the redirect source the landing page.</summary>
        /// <param name="page">The page.</param>
        /// <param name="landingUrl">The landing URL.</param>
        /// <returns>Landing url with an additional source request (to back redirect)</returns>
        public static string UrlAddRedirectSourceToLandingPage(Page page, string landingUrl)
        {
            Dictionary<string, string> returnParameter = new Dictionary<string, string>();
            // The value is URL-encoded once, inside UrlAddRequestParameter.
            returnParameter.Add("source", AECommonOps.UrlServerRelativeQuery(page));
            return AECommonOps.UrlAddRequestParameter(landingUrl, returnParameter);
        }

        /// <summary>Removes any html-tags (between '&lt;' and '&gt;') from the given string.</summary>
        /// <param name="htmlSource">The html source.</param>
        /// <returns>Source without any html tags</returns>
        public static string RemoveHtmlTags(string htmlSource)
        {
            // The output can never be longer than the input, so an array of the input length is
            // enough. Example: "a<b>c" gives "ac".
            char[] array = new char[htmlSource.Length];
            int arrayIndex = 0;
            bool inside = false;
            for (int i = 0; i < htmlSource.Length; i++)
            {
                char let = htmlSource[i];
                if (let == '<')
                {
                    inside = true;
                    continue;
                }
                // A ">" outside a tag is dropped as well, and an unclosed "<" drops the rest of
                // the string.
                if (let == '>')
                {
                    inside = false;
                    continue;
                }
                if (!inside)
                {
                    array[arrayIndex] = let;
                    arrayIndex++;
                }
            }
            return new string(array, 0, arrayIndex);
        }

        /// <summary>Returns the modal dialog link</summary>
        /// <param name="url">Url</param>
        /// <param name="titleWindow">Window title</param>
        /// <param name="refreshParentAfterClose">Refresh parent after close</param>
        /// <returns>Link</returns>
        public static string ModalDialogLink(string url, string titleWindow, bool refreshParentAfterClose)
        {
            if (refreshParentAfterClose)
            {
                // Title and URL are escaped for the script's single-quoted strings.
                return "javascript:RaldaDex_ModalDialogWithRefresh('" + HttpUtility.JavaScriptStringEncode(titleWindow) + "', '" + HttpUtility.JavaScriptStringEncode(url) + "')";
            }
            else
            {
                return "javascript:RaldaDex_ModalDialog('" + HttpUtility.JavaScriptStringEncode(titleWindow) + "', '" + HttpUtility.JavaScriptStringEncode(url) + "')";
            }
        }

        /// <summary>The forms of link the editors accept: http, https, root-relative or UNC.</summary>
        public const string LinkExpression = "^http://.*|^https://.*|^/.*|^\\\\.*";

        /// <summary>Checks that a redirect target is a link of the forms the editors accept (LinkExpression),
        /// so no script or other scheme is navigated to.</summary>
        /// <param name="url">Target url</param>
        /// <returns>True, if the target may be navigated to</returns>
        public static bool IsNavigableUrl(string url)
        {
            return url != null && Regex.IsMatch(url, LinkExpression);
        }

        /// <summary>Returns the full redirect url</summary>
        /// <param name="redirectTargetUrl">Target url</param>
        /// <param name="target">Target</param>
        /// <returns>Hidden url</returns>
        public static string RedirectUrl(string redirectTargetUrl, ALTEVEL.SharePoint.Core.Layouts.AE.SharePoint.Core.RedirectHandler.Target target)
        {
            var redirectHandlerUrl = ALTEVEL.SharePoint.Core.AESolution.AESites.GetFileFromCoreSiteLayout("RedirectHandler.aspx");

            // The target URL is URL-encoded, so its own query stays in the AERedirect value.
            var fullTargetString = string.Format(CultureInfo.InvariantCulture, "{0}?AERedirect={1}&AETarget={2}",
                redirectHandlerUrl, HttpUtility.UrlEncode(redirectTargetUrl), target
            );
            return fullTargetString;
        }
    }
}
