/*
 * Application page that sends the browser to the URL in the AERedirect query parameter. Inside a
 * SharePoint dialog it can navigate the parent window; otherwise it does a normal server redirect.
 * Problems are collected in an AEDialogMessage and rendered into the page's placeholder instead of
 * failing the request.
 */
using ALTEVEL.SharePoint.Core.AELog;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ALTEVEL.SharePoint.Core.Layouts.AE.SharePoint.Core
{
    using Microsoft.SharePoint.WebControls;

    /// <summary>
    /// Advanced Redirect Handler for Dialog Frames
    /// </summary>
    public class RedirectHandler : LayoutsPageBase
    {
        /// <summary>
        /// Target of to redirect
        /// </summary>
        public enum Target
        {
            /// <summary>
            /// Redirect this page
            /// </summary>
            Current,

            /// <summary>
            /// Redirect the main page (SP Ressources still within dialog frame)
            /// </summary>
            Main
        }

        /// <summary>
        /// Placeholder for the handler output
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder PlaceHolderRedirectMain;

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            AEDialogMessage aeDialogMessage = new AEDialogMessage();
            
            try
            {
                // AETarget is URL-encoded before the comparison. A plain value such as "Main" is
                // unchanged by encoding and still matches Target.Main.
                string target = HttpUtility.UrlEncode(this.Page.Request.QueryString["AETarget"]);

                string url = this.Page.Request.QueryString["AERedirect"];
                if (!string.IsNullOrEmpty(url))
                {
                    HttpContext currHttpContext = HttpContext.Current;

                    // The parent window is only navigated when AETarget is Main, the page is shown
                    // as a popup and IsNavigableUrl accepts the URL. In every other case control
                    // falls through to the server redirect.
                    if (!string.IsNullOrEmpty(target) && target == Target.Main.ToString() && SPContext.Current.IsPopUI && AEUtilities.AECommonOps.IsNavigableUrl(url))
                    {
                        // The URL is JavaScript-string-encoded so that quotes in it cannot end the
                        // script string. The response is then flushed and ended, so nothing after
                        // the script is sent.
                        currHttpContext.Response.Write(@"<script type='text/javascript'>window.frameElement.navigateParent('" + HttpUtility.JavaScriptStringEncode(url) + @"')</script>");
                        currHttpContext.Response.Flush();
                        currHttpContext.Response.End();
                    }

                    SPUtility.Redirect(url, SPRedirectFlags.Default, currHttpContext);
                }
                else
                {
                    aeDialogMessage.AddMessage(AEDialogMessage.Severities.Warning, "AETarget Url Parameter not defined");
                }
            }
            catch (Exception ex)
            {
                aeDialogMessage.AddMessage(AEDialogMessage.Severities.Error, "Redirect Handler", ex);                
            }

            // Runs after the normal path, the warning path and the error path alike, putting the
            // collected messages into the page.
            this.PlaceHolderRedirectMain.Controls.Add(new LiteralControl(aeDialogMessage.GetOutputDataHtml(this.Page)));
        }
    }
}
