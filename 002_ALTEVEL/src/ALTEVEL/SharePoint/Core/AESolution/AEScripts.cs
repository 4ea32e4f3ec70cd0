namespace ALTEVEL.SharePoint.Core.AESolution
{
    /// <summary>
    /// Class to provide easy Javascript loading.
    /// </summary>
    public class AEScripts
    {
        #region declaration static
        public const string JQuery = "jquery-1.11.3.js";
        public const string JQueryVersion = "1.11.3";
        #endregion
        protected ALTEVEL.SharePoint.Core.AELog.AEUslLog uslLog;
        protected System.Web.UI.Page page;
        protected ALTEVEL.SharePoint.Core.AELog.AETrace aeTraceLog;

        /// <summary>
        /// Constructor. Only uslLog and page needed.
        /// Loads the AEScripts to the provided page.
        /// </summary>
        /// <param name="uslLog"></param>
        /// <param name="page"></param>
        public AEScripts(ALTEVEL.SharePoint.Core.AELog.AEUslLog uslLog, System.Web.UI.Page page)
        {
            this.uslLog = uslLog;
            this.page = page;
            // Core scripts are registered at construction, so merely creating an instance adds
            // them to the page.
            LoadCoreScript(page);
        }

        /// <summary>
        /// Constructor. Only uslLog and page needed.
        /// Loads the AEScripts to the provided page.
        /// </summary>
        /// <param name="uslLog"></param>
        /// <param name="page"></param>
        public AEScripts(ALTEVEL.SharePoint.Core.AELog.AEUslLog uslLog, ALTEVEL.SharePoint.Core.AELog.AETrace aeTraceLog, System.Web.UI.Page page)
        {
            this.uslLog = uslLog;
            this.page = page;
            this.aeTraceLog = aeTraceLog;
            LoadCoreScript(page);
        }

        /// <summary>
        /// New _spBodyOnLoadFunctionNames onload function to supress the SP submit wraper.
        /// </summary>
        public void EnsureSubmissionCall()
        {
            // Runs on body load and sets the SharePoint flag that skips its form submit wrapper.
            // The typeof check keeps the script from failing on pages where
            // _spBodyOnLoadFunctionNames is not defined.
            string script = "if (typeof (_spBodyOnLoadFunctionNames) != 'undefined' && _spBodyOnLoadFunctionNames != null) " +
                "{_spBodyOnLoadFunctionNames.push('supressSubmitWraper');} " +
                "function supressSubmitWraper() {_spSuppressFormOnSubmitWrapper = true; }";
            // Keyed on the page type, so registering it again on the same page adds no second
            // copy.
            page.ClientScript.RegisterStartupScript(page.GetType(), "RaldaDex_EnsureSubmissionCall", script, true);
            WriteLog("EnsureSubmissionCall", "_spBodyOnLoadFunctionNames");   
        }

        /// <summary>
        /// Simply loads the JQuery script
        /// </summary>
        public void LoadJQuery()
        {
            // Checks and registers under this class's type and the fixed key "RaldaDex_JQuery", so
            // repeated calls add the include only once.
            if (!(page.ClientScript.IsClientScriptBlockRegistered(this.GetType(), "RaldaDex_JQuery")))
            {
                // The file is resolved from the core site's layouts folder, not from the current
                // web.
                page.ClientScript.RegisterClientScriptInclude(this.GetType(), "RaldaDex_JQuery", AESites.GetFileFromCoreSiteLayout(JQuery));
                WriteLog("JQuery library loaded", AEScripts.JQuery);
            }
        }

        /// <summary>
        /// Generic script loade to easy add scripts to the page.
        /// 
        /// Precheck by key only. Should be unique
        /// </summary>
        /// <param name="siteRelUrlScript"></param>
        public void LoadCustomScriptByLink(string keyName, string siteRelUrlScript)
        {
            // The caller's key alone decides whether a second script is skipped. Two different
            // URLs under one key load only the first.
            if (!(page.ClientScript.IsClientScriptBlockRegistered(this.GetType(), keyName)))
            {
                page.ClientScript.RegisterClientScriptInclude(this.GetType(), keyName, siteRelUrlScript);
                WriteLog(string.Format("Load and register java script with key {0}", keyName), siteRelUrlScript);            
            }
        }

        /// <summary>
        /// Generic script loade to easy add scripts to the page.
        /// </summary>
        /// <param name="script"></param>
        public void LoadCustomScript(string keyName, string script)
        {
            if (!(page.ClientScript.IsClientScriptBlockRegistered(this.GetType(), keyName)))
            {
                // The last argument true makes ASP.NET wrap the text in script tags, so the caller
                // passes bare JavaScript.
                page.ClientScript.RegisterStartupScript(this.GetType(), keyName, script, true);
                WriteLog(string.Format("Load and register java script with key {0}", keyName), script);
            }
        }

        /// <summary>
        /// Every message is HTML-encoded before it is logged, since it may contain script text or
        /// URLs.
        /// </summary>
        private void WriteLog(string title, string message)
        {
            // encode all message before writing
            uslLog.WriteInfo(title, Microsoft.SharePoint.Utilities.SPHttpUtility.HtmlEncode(message));

            // The trace log is optional; only the three-argument constructor sets it.
            if (aeTraceLog != null)
            {
                // encode all message before writing
                aeTraceLog.Writelog(title, Microsoft.SharePoint.Utilities.SPHttpUtility.HtmlEncode(message), null, ALTEVEL.SharePoint.Core.AELog.AETrace.Level.Successful);
            }
        }

        /// <summary>
        /// This scipt must be set ONCE before the page is loded.
        /// It loads system scripts like Modal-Dialog functions.
        /// </summary>
        internal static void LoadCoreScript(System.Web.UI.Page page)
        {
            // Asks SharePoint's script-on-demand loader to load sp.ui.dialog.js, so the modal
            // dialog functions exist before the web part's scripts call them.
            if (!(page.ClientScript.IsClientScriptIncludeRegistered(page.GetType(), "RaldaDex_EnsureSPModalDialog")))
                page.ClientScript.RegisterStartupScript(page.GetType(), "RaldaDex_EnsureSPModalDialog", "SP.SOD.executeFunc('sp.ui.dialog.js', 'SP.UI.ModalDialog.showModalDialog',null);", true);    

            // Uses the page type as the key owner, so every AEScripts instance on the page shares
            // one registration of the core script.
            if (!(page.ClientScript.IsClientScriptIncludeRegistered(page.GetType(), "RaldaDex_DefaultScript")))
            {
                page.ClientScript.RegisterClientScriptInclude(page.GetType(), "RaldaDex_DefaultScript", AESites.GetFileFromCoreSiteLayout("RaldaDexJScript.js"));                
            }
        }
    }
}
