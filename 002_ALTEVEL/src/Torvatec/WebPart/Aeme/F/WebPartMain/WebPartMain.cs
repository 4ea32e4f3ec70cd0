/*
 * Renders a SharePoint tile view web part whose tiles come from a navigation configuration stored
 * as XML, either in its own personalized property or in the root web's property bag. The same
 * class serves two pages. On the host page it shows main-level tiles. On SubNavigation.aspx,
 * opened in a dialog, it shows the child tiles of a chosen entry plus optional Back and Close
 * tiles. Query-string parameters carry state between the two: the source part id, the chosen row
 * index, and redirect or command values that make OnInit write a short script and end the response
 * before the normal lifecycle runs. OnPreRender works out a license message that Render appends
 * below the tiles, together with queued dialog messages and, when tracing is on, the trace log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ALTEVEL.SharePoint.Core.AEUtilities;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Torvatec.WebPart.Aeme.F.Class.Base;
using Telerik.Web.UI;
using Torvatec.WebPart.Aeme.F.WebPartMain.Class;
using ALTEVEL.SharePoint.Core.AELog;
using Microsoft.SharePoint.WebControls;
using System.Reflection;
using Torvatec.Core.SharePoint.F.License;

namespace Torvatec.WebPart.Aeme.F.WebPartMain {
    /// <summary>
    /// The TilesViewWebPart base calls the GetTiles override to get the tiles it renders. The
    /// lifecycle overrides below return early on redirect calls, so those requests only run the
    /// script branches in OnInit.
    /// </summary>
    [ToolboxItemAttribute(false)]
    public class WebPartMain : TilesViewWebPart {
        #region Declarations

        // Base Parameters
        internal static string SubNavigationUrlSysTailoring = "/_Layouts/16/Torvatec.WebPart.AEME.F/SubNavigation.aspx";

        // Datasource target
        protected string subNavigationUrlSys;
        protected string sourceConfigId;

        // Define Control Objects
        protected AETrace aeTrace;
        /// <summary>
        /// Collects warnings and errors raised during the request. Render writes its HTML after the
        /// tiles, so anything added later than Render is never shown.
        /// </summary>
        protected AEDialogMessage messageOutput;
        /// <summary>
        /// The assembly of the runtime type, handed to AETrace in OnInit so trace output is tied to
        /// this assembly.
        /// </summary>
        protected Assembly targetAssembly;
        /// <summary>
        /// Returned unchanged by the ViewTitle override.
        /// </summary>
        readonly string tilesTitle = "Title";
        /// <summary>
        /// Either found on the page or created and inserted into the form in OnInit.
        /// </summary>
        private RadAjaxManager ajxManager;
        /// <summary>
        /// Filled in OnPreRender with HTML, either an expiry, invalid or evaluation notice,
        /// possibly followed by a footer link. Render writes it only on the main page. It stays
        /// empty for a valid key that is not an evaluation key.
        /// </summary>
        private string lic = ""; //License

        //Set default properties
        protected string propertyGlobalConfigWebPartGuid;
        protected string propertyDataSource;
        protected string propertyNavCtrlPosition;
        protected bool propertyCloseCtrlActive;
        protected string propertyCloseCtrlImgUrl;
        protected bool propertyBackCtrlActive;
        protected string propertyBackCtrlImgUrl;
        /// <summary>
        /// Empty means Render adds no tile color style. GetTiles also forwards this value to the
        /// sub page in the color query parameter.
        /// </summary>
        protected string propertyBackgroundColor = "";
        /// <summary>
        /// The personalized key is checked first in OnPreRender, ahead of the appSettings entries
        /// and the license file.
        /// </summary>
        protected string _LicenseKey = "";
        /// <summary>
        /// Start of the keyless evaluation period. If it is never set it stays DateTime.MinValue,
        /// so the keyless check in OnPreRender then always finds more than 30 days elapsed.
        /// </summary>
        protected DateTime _InstallDate;

        //Query String Parameters
        internal static string RequestUrlRedirect = "AEMERedirect";
        /// <summary>
        /// Carries the row index of the chosen entry in the full config table. The sub page selects
        /// the rows whose NavParent equals this value.
        /// </summary>
        internal static string RequestUrlConfig = "AEMEConfig";
        /// <summary>
        /// Carries the id under which the config is stored in the root web property bag. This is
        /// the shared config id or this part's own ID, as chosen by GetWebPartGuiId.
        /// </summary>
        internal static string RequestUrlWebPartSourceId = "AEMESourceWebPartId";
        /// <summary>
        /// Its value is compared with the names of HelperLaunchModeLevels members in OnInit to pick
        /// the script to write.
        /// </summary>
        protected static string RequestUrlWebPartLaunchMode = "AEMELaunchMode";
        /// <summary>
        /// Holds Back or Close. It only takes effect together with a non-empty redirect value.
        /// </summary>
        protected static string RequestUrlWebPartNavigateBack = "AEMECommand";
        /// <summary>
        /// This class always sends it as false on tile URLs that stay inside the dialog.
        /// </summary>
        internal static string RequestUrlInitialCallSubNav = "AEMEInitCall";

        #endregion

        #region override Methods

        /// <summary>
        /// Supplies two editor parts when the tool pane opens: the about part shown expanded and
        /// the data source part collapsed. Both IDs are built from this part's ID, so several
        /// instances on one page get distinct editor IDs.
        /// </summary>
        public override EditorPartCollection CreateEditorParts() {
            /*
             * CreateEditorParts is part of the ASP.NET Web Parts framework, 
             * and is called on the web part when an editor part is to be loaded. 
             * The EditorZone class calls this method when it is created.
             */

            // opens two collapsible background areas for specific configurations
            List<EditorPart> editors = new List<EditorPart>();

            AEBasePropertyAbout aeMeProperty = new AEBasePropertyAbout();
            aeMeProperty.ID = ID + "_editorPartAbout";
            aeMeProperty.ChromeState = PartChromeState.Normal;
            aeMeProperty.Wrap = false;
            editors.Add(aeMeProperty);


            AEPropertyDataSource aeConfigurationProperty = new AEPropertyDataSource();
            aeConfigurationProperty.ID = ID + "_editorPartDataSource";
            aeConfigurationProperty.ChromeState = PartChromeState.Minimized;
            editors.Add(aeConfigurationProperty);

            return new EditorPartCollection(editors);
        }


        #endregion

        #region Properties

        /// <summary>
        /// Hidden from the tool pane. When it is non-empty, the main page reads its tiles from the
        /// root web property bag under this id instead of from its own PropertyDataSource XML.
        /// </summary>
        [WebBrowsable(false), Personalizable(true)]
        public string PropertyGlobalConfigWebPartGuid {
            get { return propertyGlobalConfigWebPartGuid; }
            set { propertyGlobalConfigWebPartGuid = value; }
        }




        /// <summary>
        /// XML text of a DataSet; GetTiles uses only its first table. Rows are read by column name:
        /// Title, Description, ImageUrl, NavType, NavLevel, NavParent, Link, LaunchMode, Enabled
        /// and Order. A missing column raises ArgumentException during tile building.
        /// </summary>
        [WebBrowsable(false), Personalizable(true)]
        public string PropertyDataSource {
            get { return propertyDataSource; }
            set { propertyDataSource = value; }
        }


        /// <summary>
        /// This and the close and back control properties below are only read by
        /// TraceWebPartProperties in this class. The sub page takes its button settings from the
        /// web's property bag instead.
        /// </summary>
        [WebBrowsable(false), Personalizable(true)]
        public string PropertyNavCtrlPosition {
            get { return propertyNavCtrlPosition; }
            set { propertyNavCtrlPosition = value; }
        }



        [WebBrowsable(false), Personalizable(true)]
        public bool PropertyCloseCtrlActive {
            get { return propertyCloseCtrlActive; }
            set { propertyCloseCtrlActive = value; }
        }


        [WebBrowsable(false), Personalizable(true)]
        public string PropertyCloseCtrlImgUrl {
            get { return propertyCloseCtrlImgUrl; }
            set { propertyCloseCtrlImgUrl = value; }
        }


        [WebBrowsable(false), Personalizable(true)]
        public bool PropertyBackCtrlActive {
            get { return propertyBackCtrlActive; }
            set { propertyBackCtrlActive = value; }
        }


        [WebBrowsable(false), Personalizable(true)]
        public string PropertyBackCtrlImgUrl {
            get { return propertyBackCtrlImgUrl; }
            set { propertyBackCtrlImgUrl = value; }
        }



        /// <summary>
        /// Raw CSS color text. Render inserts it into a style rule, and GetTiles forwards it to the
        /// sub page with every '#' replaced.
        /// </summary>
        [WebDisplayName("Tile Color"), WebDescription("Enter the Color of the Tiles"), Personalizable(true), WebBrowsable(true)]
        public string PropertyBackgroundColor {
            get { return propertyBackgroundColor; }
            set { propertyBackgroundColor = value; }
        }

        [WebDisplayName("License Key"), WebDescription("Enter your Product License Key"), Personalizable(true), WebBrowsable(true)]
        public string LicenseKey {
            get { return _LicenseKey; }
            set { _LicenseKey = value; }
        }


        /// <summary>
        /// Not shown in the tool pane. It is read only by the keyless evaluation check in
        /// OnPreRender.
        /// </summary>
        [WebDisplayName("Install Date"), WebBrowsable(false), Personalizable(true)]
        public DateTime InstallDate {
            get { return _InstallDate; }
            set { _InstallDate = value; }
        }

        #endregion

        #region Events

        protected override void OnInit(EventArgs e) {
            // prepare variables data source sub navigation
            subNavigationUrlSys = AEBaseCommon.GetSiteRelativeCollectionPath(SubNavigationUrlSysTailoring);      

            // redirect request if needed
            if (!IsMainNav && IsUrlRedirectCall) {
                // This branch runs only on SubNavigation.aspx with a non-empty AEMERedirect. The
                // launch mode or command value picks which script is written. A request that
                // matches none of the branches falls through to the normal lifecycle, in which the
                // other overrides return early.
                if (Page.Request.QueryString[RequestUrlWebPartLaunchMode] ==
                    AEPropertyDataSource.HelperLaunchModeLevels.MainPage.ToString()) {
                    // .Net Redirect not possible because of SharePoint modal Dialog and Frames.
                    // * http://blogs.msdn.com/b/sharepoint/archive/2006/09/26/773417.aspx

                    HttpContext httpContext = HttpContext.Current;
                    // The decoded AEMERedirect value, for example the link that GetTiles
                    // url-encoded for a MainPage tile on the sub page.
                    string redirectUrlQueryString = Page.Request.QueryString[RequestUrlRedirect];
                    // Only a link of the forms the editor accepts is navigated to.
                    if (AECommonOps.IsNavigableUrl(redirectUrlQueryString))
                        httpContext.Response.Write("<script type='text/javascript'>window.frameElement.navigateParent('" + HttpUtility.JavaScriptStringEncode(redirectUrlQueryString) + "')</script>");
                    // Response.End stops the request here, so no page markup follows the script. A
                    // link that is not accepted still ends the request, with an empty body.
                    httpContext.Response.Flush();
                    httpContext.Response.End();

                }
                else if (Page.Request.QueryString[RequestUrlWebPartLaunchMode] ==
                    AEPropertyDataSource.HelperLaunchModeLevels.NewPage.ToString()) {
                    // .Net Redirect not possible because of SharePoint modal Dialog and Frames.
                    // * http://blogs.msdn.com/b/sharepoint/archive/2006/09/26/773417.aspx

                    HttpContext httpContext = HttpContext.Current;
                    // Same flow as the main-page branch, but the script opens the link in a new
                    // window instead of navigating the parent frame.
                    string redirectUrlQueryString = Page.Request.QueryString[RequestUrlRedirect];
                    if (AECommonOps.IsNavigableUrl(redirectUrlQueryString))
                        httpContext.Response.Write("<script type='text/javascript'>window.open('" + HttpUtility.JavaScriptStringEncode(redirectUrlQueryString) + "')</script>");
                    httpContext.Response.Flush();
                    httpContext.Response.End();
                }
                else if (Page.Request.QueryString[RequestUrlWebPartNavigateBack] == "Back") {
                    // navigate back in sub navigation
                    HttpContext httpContext = HttpContext.Current;
                    // Reached from the Back tile. Its URL also sets AEMERedirect to Back, which
                    // makes IsUrlRedirectCall true so this branch is tested at all.
                    httpContext.Response.Write("<script type='text/javascript'>javascript:history.back();</script>");
                    httpContext.Response.Flush();
                    httpContext.Response.End();
                }
                else if (Page.Request.QueryString[RequestUrlWebPartNavigateBack] == "Close") {
                    // close the sub navigation
                    HttpContext httpContext = HttpContext.Current;
                    // Reached from the Close tile in the same way: its URL sets both AEMECommand
                    // and AEMERedirect to Close.
                    httpContext.Response.Write("<script type='text/javascript'>window.frameElement.commitPopup();</script>");
                    httpContext.Response.Flush();
                    httpContext.Response.End();
                }
            }

            // Base initialization runs only after the redirect branches, because those branches
            // end the response before the page is built.
            base.OnInit(e);

            targetAssembly = System.Reflection.Assembly.GetAssembly(this.GetType());
            // Every later step and override writes through aeTrace and messageOutput. They have to
            // exist before the first logging call below, or those calls would hit null fields.
            aeTrace = new AETrace(targetAssembly, "Torvatec.WebPart.Aeme.F");
            messageOutput = new AEDialogMessage();


            aeTrace.Writelog("OnInit", string.Empty, null, AETrace.Level.PageLifeCycle);


            #region Register scripts and style sheets

            try {
                // Required by dialog pages, so makes no harm to include this generally
                string startupScript = "SP.SOD.executeFunc('sp.ui.dialog.js', 'SP.UI.ModalDialog.showModalDialog',null);";
                // Registrations are keyed by type and name, so several instances of this part on
                // one page add the script only once.
                Page.ClientScript.RegisterStartupScript(GetType(), "AEME_PublishPagePrep", startupScript, true);

                // import script
                Page.ClientScript.RegisterClientScriptInclude("AEME_Default", 
                    AEBaseCommon.GetRelativeLayoutRoot("AEJScript.js"));

            }
            catch (Exception ex) {
                aeTrace.Writelog("Exception", "Register Scripts", ex, AETrace.Level.Exception);
                messageOutput.AddMessage(AEDialogMessage.Severities.Error, "Client Script Register()", ex);
            }

            // import css
            try {
                // A failure here is only traced. Script registration above also queues an error
                // that the user sees.
                AEBaseCommon.RegisterCustomStyleSheet(this.Page, "AEDefault.css", "corev4.css");
                aeTrace.Writelog("Register CSS", "AEDefault.css", null, AETrace.Level.Successful);
            }
            catch (Exception ex) {
                aeTrace.Writelog("Register CSS", "AEDefault.css", ex, AETrace.Level.Exception);
            }
            #endregion

            // Trace Web Part Configuration
            TraceWebPartProperties();

            // check for existing RadScriptManager and add it on web page if not exists
            ScriptManager scriptManager = ScriptManager.GetCurrent(Page);
            if (scriptManager == null) {
                scriptManager = new RadScriptManager();
                // Inserted as the page's first control so that it comes before every control that
                // depends on it.
                Page.Controls.AddAt(0, scriptManager);
                aeTrace.Writelog("ScriptManager added", scriptManager.GetType(), null, AETrace.Level.Information);
            }
            else {
                aeTrace.Writelog("ScriptManager exists", scriptManager.GetType(), null, AETrace.Level.Information);
            }

            // check for existing RadAjaxManager and add it on web page if not exists
            ajxManager = RadAjaxManager.GetCurrent(Page);
            if (ajxManager == null) {
                ajxManager = new RadAjaxManager();
                ajxManager.ID = this.ID + "AjayManager";
                ajxManager.EnableAJAX = true;
                ajxManager.EnableHistory = true;
                ajxManager.EnablePageHeadUpdate = false;
                // Stored in Page.Items under its type. When GetCurrent already finds a manager,
                // this whole block is skipped.
                Page.Items.Add(typeof(RadAjaxManager), ajxManager);
            }

            if (Page.Form != null) {
                // This also runs for a manager that was found rather than created, so in both
                // cases the manager is placed as the first control of the form.
                Page.Form.Controls.AddAt(0, ajxManager);
            }

            // Required in OnInit phase for sub navigation to synchronize the settings after personnalization
            this.EnsureChildControls();

            // Do not work because of MS Behaviour at EditModeChanged.
            if (IsMainNav) {
                // Only the host page reloads on display mode changes. The sub page never
                // subscribes.
                this.WebPartManager.DisplayModeChanged += new WebPartDisplayModeEventHandler(WebPartManager_DisplayModeChanged);
            }
        }

        /// <summary>
        /// Redirect calls skip loading. On those requests OnInit normally ends the response before
        /// this point.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            if (IsUrlRedirectCall) {
                return;
            }
            base.OnLoad(e);
            aeTrace.Writelog("OnLoad (Start)", string.Empty, null, AETrace.Level.PageLifeCycle);

            // Unprotect Control
            Initialize.UnprotectTelerik();
        }


        /// <summary>
        /// Skipped on redirect calls. Otherwise it builds the base controls, then adds an empty
        /// TextBox and sets the base view id.
        /// </summary>
        protected override void CreateChildControls() {
            if (IsUrlRedirectCall) {
                return;
            }
            base.CreateChildControls();
            aeTrace.Writelog("CreateChildControls (Start)", string.Empty, null, AETrace.Level.PageLifeCycle);

            TextBox txtbox = new TextBox();
            Controls.Add(txtbox);


            // Supress no tiles available info
            base.BaseViewID = "10";

        }

        /// <summary>
        /// The key is taken from the LicenseKey property, then the AEME appSetting, then the AEWB
        /// appSetting, then a License.txt file; each source is tried only while the key is still
        /// empty. istype stays 0 unless a check passes, and 0 makes the evaluation footer get
        /// appended.
        /// </summary>
        protected override void OnPreRender(EventArgs e) {
            if (IsUrlRedirectCall) {
                return;
            }
            int istype = 0;
            //Key verification
            string aKey = _LicenseKey;
            if (string.IsNullOrEmpty(aKey))
            {
                aKey = ConfigurationManager.AppSettings["AEME"];
            }
            if (String.IsNullOrEmpty(aKey))
                aKey = ConfigurationManager.AppSettings["AEWB"];

            // The physical folder that _layouts maps to. Its parent folder is used below to find
            // the feature folder.
            string aHive = System.Web.HttpContext.Current.Server.MapPath(@"~\_layouts");

                // check for external license file
            if (String.IsNullOrEmpty(aKey)) {
                try {
                    //Check hive license file
                    int f = aHive.LastIndexOf("\\");
                    string aDir = aHive.Substring(0, f) + @"\Features\Torvatec.WebPart.AEME.F_Main\License.txt";
                    System.IO.StreamReader r = new System.IO.StreamReader(aDir);
                    aKey = r.ReadToEnd();
                    r.Close();
                }
                catch { }
            }

            if (String.IsNullOrEmpty(aKey))
            {
                // Keyless case. More than 30 whole days since InstallDate shows the expiry text;
                // otherwise istype 4 suppresses the footer and lic stays empty.
                TimeSpan t = DateTime.Now - _InstallDate;
                if (t.Days > 30)
                    lic = "30 day Evaluation period has expired!";
                else
                {
                    istype = 4;
                }
            }
            else
            {
                try
                {
                    // Preset to the failure text. Only a matching checksum that is still within
                    // its day limit clears or replaces it.
                    lic = "Invalid License Key";
                    // Expects at least six dash-separated parts: a prefix, a type, then four
                    // integers. Fewer parts or non-numeric fields throw, and the catch below
                    // reports a key error.
                    string[] aRegsecs = aKey.Split('-');
                    if ((aRegsecs[0] == "AEME" && aRegsecs[1] == "3") || (aRegsecs[0] == "AEWB"))
                    {
                        //aRegsecs structure:   AEME or EAWB-type-registration  sum-filler-evaulation file sum-evaluation time 
                        int aRegsum = Int32.Parse(aRegsecs[2]);
                        int aEvalsum = Int32.Parse(aRegsecs[3]);
                        int aFile = Int32.Parse(aRegsecs[4]);
                        // Derived from the third and fourth prefix characters minus 64 each. For
                        // AEME, 'M' (77) and 'E' (69) give 13 * 1000 + 5 = 13005.
                        int aEnditem = (((int)aRegsecs[0][2]) - 64) * 1000 + ((int)aRegsecs[0][3]) - 64;
                        // For AEME the checksum is the sum of the three numbers and the prefix
                        // value, modulo 999. AEWB keys replace it with the first two numbers
                        // modulo 99, ignoring the file field and the prefix value.
                        int aSum = (aRegsum + aEvalsum + aFile + aEnditem) % 999;
                        if (aRegsecs[0] == "AEWB")
                            aSum = (aRegsum + aEvalsum) % 99;
                        // The sixth part must equal the computed checksum. A mismatch keeps the
                        // invalid-key text and leaves istype at 0.
                        if (aSum == Int32.Parse(aRegsecs[5]))
                        {
                            DateTime baseDate = new DateTime(1951, 10, 17);
                            // aEvalsum is compared with the number of whole days elapsed since a
                            // fixed base date, so it acts as the last day count on which the key
                            // is valid.
                            TimeSpan ts1 = DateTime.Now - baseDate;
                            int aDays = ts1.Days;
                            if (aDays <= aEvalsum)
                            {
                                lic = "";
                                istype = 4;
                                // A third number of 11 shows the remaining days instead of an
                                // empty message. For example, aEvalsum 26010 with 26000 elapsed
                                // days shows 10 days left.
                                if (aFile == 11)
                                {
                                    lic = "Evaluation copy:" + (aEvalsum - aDays) + " days left";
                                }
                            }
                            else
                                lic = "Trial License has expired!";

                        }

                    }
                }
                catch { lic = "<br>License Key Error"; }
            }
            // Every path that did not set istype to 4 (expired, invalid or error) gets the footer
            // appended after its own message.
            if (istype == 0)
                lic += "<br><b><a href='http://www.exampleco.example/apps/page.asp?Q=5849'><font color=#cc0000>Evaluation Version</font></a></b> (&copy; 2017 <a href='http://www.exampleco.example'>ExampleCo</a>)";

            aeTrace.Writelog("OnPreRender", string.Empty, null, AETrace.Level.PageLifeCycle);
            base.OnPreRender(e);
        }


        /// <summary>
        /// Writes the base tile view first. Below it come the license text (main page only), the
        /// queued messages, and, with tracing enabled, the trace log and a test button. The license
        /// text is the HTML built in OnPreRender, written as is.
        /// </summary>
        protected override void Render(HtmlTextWriter writer) {
            base.Render(writer);
            aeTrace.Writelog("OnRender", string.Empty, null, AETrace.Level.PageLifeCycle);

            if (IsMainNav && lic != "")
                writer.Write("<br>" + this.lic);

            // Show tailoring message
            if (!string.IsNullOrWhiteSpace(messageOutput.GetOutputDataHtml(this.Page))) {
                writer.Write(messageOutput.GetOutputDataHtml(this.Page));
            }

            // Show Trace Messages
            if (aeTrace.IsEnabled) {
                writer.Write(aeTrace.GetLog);
            }

            // Knowledge Base Testing PopUp Window
            if (aeTrace.IsEnabled) {
                string aeDepartment = "ExampleCo";
                string aeDepartmentUrl = "http://www.exampleco.example";

                // Test button that calls the client function AEME_ModalPopUp with a fixed name and
                // link; it is rendered only while tracing is enabled.
                writer.Write("<div style='margin-top:10px'>" + "<input name='UserModalTest' type='button' value='Test: User Modal PopUp' onclick='AEME_ModalPopUp(\"" + aeDepartment + "\", \"" + aeDepartmentUrl + "\")' />" + "</div>");
            }


            // Tile background color
            if (!string.IsNullOrEmpty(propertyBackgroundColor)) {
                // The rule uses only the class selector, so the color applies to every
                // tile-content element on the page, not just this part's tiles.
                writer.Write("<style>.ms-tileview-tile-content {background-color:" + propertyBackgroundColor + "} </style>");
            }
        }

        #region new WebPartManager_DisplayModeChanged + PersonalizationScope


        /// <summary>
        /// Subscribed in OnInit on the host page only. Any display mode change reloads the current
        /// path, which drops the query string; Response.Redirect by default also ends the current
        /// response.
        /// </summary>
        void WebPartManager_DisplayModeChanged(object sender, WebPartDisplayModeEventArgs e) {
            aeTrace.Writelog("WebPartManager_DisplayModeChanged()", string.Empty, null, AETrace.Level.Method);
                Page.Response.Redirect(Page.Request.Url.AbsolutePath);
        }

  




        #endregion

        // Edit Button Expressions
        protected override void OnEditModeChanged(EventArgs e) {
            // In edit display mode, queues a script that clicks the appearance category anchor of
            // this part's editor. The anchor is found by an element id built from the tool pane
            // naming and this.ID. The script key is the first four characters of ID, so an ID
            // shorter than four throws, and the catch only traces it.
            try {
                var webPartManager = WebPartManager.GetCurrentWebPartManager(Page);
                if (webPartManager != null) {
                    if (webPartManager.DisplayMode == WebPartManager.EditDisplayMode) {
                        string editMode = "var anchr = document.getElementById('ctl00_MSOTlPn_EditorZone_Edit0" + this.ID + "_AppearanceCategory_IMAGEANCHOR'); if (anchr != null) { anchr.click(); }";
                        Page.ClientScript.RegisterStartupScript(GetType(), this.ID.Substring(0, 4), editMode, true);
                    }
                }
            }
            catch (Exception ex) {
                aeTrace.Writelog("Exception", "Web Part Property Edit Mode", ex, AETrace.Level.Exception);
            }
        }

        #region Trace Start

        /// <summary>
        /// Logs the personalized control settings, then the root web's property bag values stored
        /// for this ID. The early return keeps these property bag reads out of requests that run
        /// with tracing off.
        /// </summary>
        private void TraceWebPartProperties() {
            if (!aeTrace.IsEnabled) {
                return;
            }

            aeTrace.Writelog("WebPartProperties()", string.Empty, null, AETrace.Level.Method);


            aeTrace.Writelog("PropertyBackCtrlActive()", PropertyBackCtrlActive, null, AETrace.Level.Information);
            aeTrace.Writelog("PropertyBackCtrlImgUrl()", PropertyBackCtrlImgUrl, null, AETrace.Level.Information);

            aeTrace.Writelog("PropertyCloseCtrlActive()", PropertyCloseCtrlActive, null, AETrace.Level.Information);
            aeTrace.Writelog("PropertyCloseCtrlImgUrl()", PropertyCloseCtrlImgUrl, null, AETrace.Level.Information);

            aeTrace.Writelog("PropertyNavCtrlPosition()", PropertyNavCtrlPosition, null, AETrace.Level.Information);

            aeTrace.Writelog("WebPartProperties() --> Site Properties", string.Empty, null, AETrace.Level.Method);

            aeTrace.Writelog(AEProperties.GetPropertyBagFullKey(SPContext.Current.Site.RootWeb, AEProperties.PropertyKey.ShowBackButton, ID),
                AEProperties.Get(SPContext.Current.Site.RootWeb, AEProperties.PropertyKey.ShowBackButton, ID), null, AETrace.Level.Information);

            aeTrace.Writelog(AEProperties.GetPropertyBagFullKey(SPContext.Current.Site.RootWeb, AEProperties.PropertyKey.BackButtonImageUrl, ID),
                AEProperties.Get(SPContext.Current.Site.RootWeb, AEProperties.PropertyKey.BackButtonImageUrl, ID), null, AETrace.Level.Information);

            aeTrace.Writelog(AEProperties.GetPropertyBagFullKey(SPContext.Current.Site.RootWeb, AEProperties.PropertyKey.ShowCloseButton, ID),
                AEProperties.Get(SPContext.Current.Site.RootWeb, AEProperties.PropertyKey.ShowCloseButton, ID), null, AETrace.Level.Information);

            aeTrace.Writelog(AEProperties.GetPropertyBagFullKey(SPContext.Current.Site.RootWeb, AEProperties.PropertyKey.CloseButtonImageUrl, ID),
                AEProperties.Get(SPContext.Current.Site.RootWeb, AEProperties.PropertyKey.CloseButtonImageUrl, ID), null, AETrace.Level.Information);

            aeTrace.Writelog(AEProperties.GetPropertyBagFullKey(SPContext.Current.Site.RootWeb, AEProperties.PropertyKey.NavPosition, ID),
                AEProperties.Get(SPContext.Current.Site.RootWeb, AEProperties.PropertyKey.NavPosition, ID), null, AETrace.Level.Information);
        }

        #endregion


        #endregion

        #region Methods

        /// <summary>
        /// Builds the tile array the base view renders. On the host page it uses this part's own
        /// XML or a shared config; on the sub page it uses the root web's property bag under the
        /// source id from the query. A failure becomes a queued error message, and tiles added
        /// before it are still returned.
        /// </summary>
        protected override TileData[] GetTiles() {
            /*
             * http://msdn.microsoft.com/en-us/library/office/microsoft.sharepoint.webpartpages.tiledata.launchbehavior.aspx
             */
            aeTrace.Writelog("TileData()", string.Empty, null, AETrace.Level.Method);

            // A single helper collects all tiles. Each loop assigns the helper's fields for a row
            // and then calls AddTile.
            Class.Tile tileHelper = new Class.Tile();
            try {

                aeTrace.Writelog("Data config web part property", SPEncode.HtmlEncode(PropertyDataSource), null, AETrace.Level.Information);
                aeTrace.Writelog("Data config site property " + AEProperties.GetPropertyBagFullKey(SPContext.Current.Site.RootWeb, AEProperties.PropertyKey.DataSourceConfig, ID), SPEncode.HtmlEncode(AEProperties.Get(SPContext.Current.Site.RootWeb, AEProperties.PropertyKey.DataSourceConfig, ID)), null, AETrace.Level.Information);

                // Load DataTable from Provider Web Part
                DataTable aeSourceConfig = new DataTable();

                // A shared config id takes precedence over this part's own XML.
                // GetConfigSiteProperty throws ArgumentException when the stored XML has no table.
                if (IsConfigFromOtherWebPart) {
                    aeSourceConfig = GetConfigSiteProperty(GetWebPartGuiId);
                }
                else if (!string.IsNullOrEmpty(PropertyDataSource)) {

                    // The XML string is read through a UTF-8 stream into a DataSet and only its
                    // first table is used. No XML or no table leaves aeSourceConfig as an empty
                    // table.
                    byte[] myByteArray = System.Text.Encoding.UTF8.GetBytes(PropertyDataSource);

                    using (Stream stream = new MemoryStream(myByteArray)) {

                        using (DataSet ds = new DataSet()) {
                            ds.ReadXml(stream);
                            if (ds.Tables.Count > 0) {
                                aeSourceConfig = ds.Tables[0];
                            }
                        }
                    }
                }

                if (IsMainNav) {
                    // default web part windows


                    aeTrace.Writelog("Navigation Type", "Main origin window", null, AETrace.Level.Information);
                    // Write Tiles from Data Source

                    if (aeSourceConfig.Rows.Count == 0) {
                        // Returns early with no tiles, so the check after the try block does not
                        // add this warning a second time.
                        messageOutput.AddMessage(AEDialogMessage.Severities.Warning, Torvatec.WebPart.Aeme.F.Class.Base.AEBaseCommon.GetSPResource("WebPartMainMessageNoTilesAvailable"));
                        return tileHelper.GetTiles().ToArray();
                    }

                    // Selects enabled main-level rows sorted by Order. NavLevel is compared with
                    // the enum member name as text.
                    string searchFilter = string.Format("Enabled = true AND NavLevel = '{0}'", AEPropertyDataSource.HelperNavigationLevels.MainNavigation.ToString());
                    string sortFields = "Order ASC";

                    foreach (DataRow configRow in aeSourceConfig.Select(searchFilter, sortFields)) {
                        tileHelper.Title = Convert.ToString(configRow["Title"]);
                        tileHelper.Description = Convert.ToString(configRow["Description"]);
                        tileHelper.ImageUrl = AEBaseCommon.GetSiteRelativeCollectionPath(Convert.ToString(configRow["ImageUrl"]));

                        if (Convert.ToString(configRow["NavType"]) ==
                            AEPropertyDataSource.HelperNavigationTypes.Navigation.ToString()) {

                            // launch in SubNavigation

                            tileHelper.LaunchBehaviour = TileLaunchBehavior.OpenInSamePageWrappedInDialog;
                            // The row's index in the full table, not in the filtered selection,
                            // becomes AEMEConfig, and the sub page selects children whose
                            // NavParent equals it. For example, a row at index 3 opens the
                            // children with NavParent '3'. The color has '#' swapped for '¬'
                            // because a raw '#' would start the URL fragment.
                            tileHelper.DestinationUrl = string.Format("{0}?{1}={2}&{3}={4}&color={5}", this.subNavigationUrlSys,
                                RequestUrlConfig, aeSourceConfig.Rows.IndexOf(configRow),
                                RequestUrlWebPartSourceId, GetWebPartGuiId, propertyBackgroundColor.Replace("#","¬"));
                        }
                        else {
                            // link directly to target url
                            tileHelper.DestinationUrl = Convert.ToString(configRow["Link"]);

                            // The row's LaunchMode is compared with each HelperLaunchModeLevels
                            // name in turn to choose how the direct link opens.
                            if (Convert.ToString(configRow["LaunchMode"]) ==
                                AEPropertyDataSource.HelperLaunchModeLevels.MainPage.ToString()) {

                                // link at web part main page
                                tileHelper.LaunchBehaviour = TileLaunchBehavior.OpenInSamePage;
                            }

                            if (Convert.ToString(configRow["LaunchMode"]) ==
                                AEPropertyDataSource.HelperLaunchModeLevels.NewPage.ToString()) {
                                tileHelper.LaunchBehaviour = TileLaunchBehavior.OpenInNewWindow;
                            }

                            if (Convert.ToString(configRow["LaunchMode"]) ==
                                AEPropertyDataSource.HelperLaunchModeLevels.Dialog.ToString()) {
                                tileHelper.LaunchBehaviour = TileLaunchBehavior.OpenInSamePageWrappedInDialog;
                            }
                        }
                        // Convert.ToInt16 throws for Order values that are non-numeric or outside
                        // the short range. The general catch below turns that into an error
                        // message.
                        tileHelper.OrderId = Convert.ToInt16(configRow["Order"]);
                        tileHelper.AddTile();
                    }
                }
                else {

                    #region Render Control Tiles

                    aeTrace.Writelog("Navigation Type", "Sub window", null, AETrace.Level.Information);

                    /* SubNavigation Web Part streeing parameters
                    * 
                    * AEMESourceWebPartId value = { Source WebpPart ID }
                    * AEMEConfig { Source data } | { empty = define main navigation }
                    * AEMERedirect { Target Url source navigate to main page }
                    * AEMECommand { Back | Close }
                    * 
                    */

                    // add back button
                    if (Torvatec.WebPart.Aeme.F.WebPartMain.Class.AEProperties.Get(SPContext.Current.Web, Torvatec.WebPart.Aeme.F.WebPartMain.Class.AEProperties.PropertyKey.ShowBackButton,
                        this.Page.Request.QueryString[RequestUrlWebPartSourceId]) == "True") {
                        /*
                         * The back button is a simple hyperlink (javascript:history.back()) which grabs the previous window. With the pagination, it may not get the page in your browser history. 
                         * This is the reason we developed the close button, which is a close() command which closen the dialog.
                         * stackoverflow.com/questions/5974268/ie9-javascript-error-c00c023f
                         *  
                         */

                        tileHelper.Title = Torvatec.WebPart.Aeme.F.Class.Base.AEBaseCommon.GetSPResource("WebPartMainPropertyTileBackTitle");
                        tileHelper.Description = Torvatec.WebPart.Aeme.F.Class.Base.AEBaseCommon.GetSPResource("WebPartMainPropertyTileBackDescription");
                        tileHelper.ImageUrl = Torvatec.WebPart.Aeme.F.Class.Base.AEBaseCommon.GetRelativeLayoutImageRoot("ButtonBack.png");

                        // A configured image replaces the default back image only when it is
                        // non-empty.
                        string backButtonImageUrl = Torvatec.WebPart.Aeme.F.WebPartMain.Class.AEProperties.Get(SPContext.Current.Web, Torvatec.WebPart.Aeme.F.WebPartMain.Class.AEProperties.PropertyKey.BackButtonImageUrl,
                            this.Page.Request.QueryString[RequestUrlWebPartSourceId]);
                        if (!string.IsNullOrEmpty(backButtonImageUrl)) {
                            tileHelper.ImageUrl = backButtonImageUrl;
                        }

                        // The two control tiles get the fixed OrderId values 0 and 9999, while
                        // config rows use their own Order.
                        tileHelper.OrderId = 0;
                        // Setting AEMERedirect as well as AEMECommand makes the target request an
                        // IsUrlRedirectCall, so OnInit writes history.back() and ends that
                        // request.
                        tileHelper.DestinationUrl = string.Format("{0}?{1}=Back&{2}=Back", this.subNavigationUrlSys,
                            RequestUrlWebPartNavigateBack, RequestUrlRedirect);
                        tileHelper.AddTile();
                    }

                    // add close button
                    if (Torvatec.WebPart.Aeme.F.WebPartMain.Class.AEProperties.Get(SPContext.Current.Web, Torvatec.WebPart.Aeme.F.WebPartMain.Class.AEProperties.PropertyKey.ShowCloseButton,
                    this.Page.Request.QueryString[RequestUrlWebPartSourceId]) == "True") {
                        // Like the back tile, the close tile is shown only when the current web's
                        // property for the source id is exactly "True"; TraceWebPartProperties
                        // reads the root web instead. A configured image overrides the default
                        // one.
                        tileHelper.Title = Torvatec.WebPart.Aeme.F.Class.Base.AEBaseCommon.GetSPResource("WebPartMainPropertyTileCloseTitle");
                        tileHelper.Description = Torvatec.WebPart.Aeme.F.Class.Base.AEBaseCommon.GetSPResource("WebPartMainPropertyTileCloseDescription");
                        tileHelper.ImageUrl = Torvatec.WebPart.Aeme.F.Class.Base.AEBaseCommon.GetRelativeLayoutImageRoot("ButtonClose.png");    

                        string closeButtonImageUrl = Torvatec.WebPart.Aeme.F.WebPartMain.Class.AEProperties.Get(SPContext.Current.Web, Torvatec.WebPart.Aeme.F.WebPartMain.Class.AEProperties.PropertyKey.CloseButtonImageUrl,
                          this.Page.Request.QueryString[RequestUrlWebPartSourceId]);
                        if (!string.IsNullOrEmpty(closeButtonImageUrl)) {
                            tileHelper.ImageUrl = closeButtonImageUrl;
                        }

                        tileHelper.OrderId = 9999;
                        // Uses the same redirect trick as the back tile: OnInit answers this
                        // request with commitPopup.
                        tileHelper.DestinationUrl = string.Format("{0}?{1}=Close&{2}=Close", this.subNavigationUrlSys,
                            RequestUrlWebPartNavigateBack, RequestUrlRedirect);
                        tileHelper.AddTile();
                    }

                    // The sub page always reads its config from the root web property bag under
                    // the source id passed in the query, whichever way the host page got its own
                    // config.
                    DataTable aeConfigSiteProperty = GetConfigSiteProperty(this.Page.Request.QueryString[RequestUrlWebPartSourceId]);

                    // Empty or missing means the dialog shows main-level entries. Otherwise it is
                    // the parent row index sent by the host page.
                    string groupId = this.Page.Request.QueryString[RequestUrlConfig];

                    string searchFilter = string.Empty;
                    string sortFields = "Order ASC";

                    // get main navigation entries
                    if (string.IsNullOrEmpty(groupId)) {
                        searchFilter = string.Format(
                               "Enabled = true AND NavLevel = '{0}'",
                               AEPropertyDataSource.HelperNavigationLevels.MainNavigation.ToString());
                    }
                    else {
                        // sub navigation entries of the selected parent
                        searchFilter = string.Format(
                               "Enabled = true AND NavLevel = '{0}' AND NavParent = '{1}'",
                               AEPropertyDataSource.HelperNavigationLevels.SubNavigation.ToString(), groupId.Replace("'", "''"));
                    }


                    // Single quotes in groupId were doubled above because Select reads '' as a
                    // literal quote inside a string, e.g. a'b is matched as 'a''b'. Child entries
                    // again pass their index in this full table, so nesting can go deeper.
                    foreach (DataRow configRow in aeConfigSiteProperty.Select(searchFilter, sortFields)) {
                        tileHelper.Title = Convert.ToString(configRow["Title"]);
                        tileHelper.Description = Convert.ToString(configRow["Description"]);
                        tileHelper.ImageUrl = AEBaseCommon.GetSiteRelativeCollectionPath(Convert.ToString(configRow["ImageUrl"]));
                        tileHelper.OrderId = Convert.ToInt16(configRow["Order"]);

                        if (Convert.ToString(configRow["NavType"]) ==
                            AEPropertyDataSource.HelperNavigationTypes.Navigation.ToString()) {
                            // destination url
                            tileHelper.LaunchBehaviour = TileLaunchBehavior.OpenInSamePage;
                            // Stays inside the dialog: same page, with IsDlg=1 and
                            // AEMEInitCall=false, and the source id passed on unchanged.
                            tileHelper.DestinationUrl = string.Format("{0}?{1}={2}&{3}={4}&{5}=false&IsDlg=1", this.subNavigationUrlSys,
                                RequestUrlConfig, Convert.ToString(aeConfigSiteProperty.Rows.IndexOf(configRow)),
                                RequestUrlWebPartSourceId, this.Page.Request.QueryString[RequestUrlWebPartSourceId], RequestUrlInitialCallSubNav);

                        }
                        else {
                            // destination url
                            tileHelper.DestinationUrl = Convert.ToString(configRow["Link"]);

                            // MainPage links go back through SubNavigation.aspx with the
                            // url-encoded link in AEMERedirect, so OnInit can navigate the parent
                            // frame from inside the dialog.
                            if (Convert.ToString(configRow["LaunchMode"]) ==
                                AEPropertyDataSource.HelperLaunchModeLevels.MainPage.ToString()) {
                                // To redirect at main web part page the sub navigation is called as a launch url --> {0}?{1}={2}&{3}={4}
                                tileHelper.DestinationUrl = string.Format("{0}?{1}={2}&{3}={4}",
                                    this.subNavigationUrlSys,
                                    RequestUrlRedirect, HttpUtility.UrlEncode(Convert.ToString(configRow["Link"])),
                                    RequestUrlWebPartLaunchMode, AEPropertyDataSource.HelperLaunchModeLevels.MainPage.ToString());

                                tileHelper.LaunchBehaviour = TileLaunchBehavior.OpenInSamePage;
                            }

                            if (Convert.ToString(configRow["LaunchMode"]) ==
                                AEPropertyDataSource.HelperLaunchModeLevels.NewPage.ToString()) {
                                tileHelper.LaunchBehaviour = TileLaunchBehavior.OpenInNewWindow;
                            }

                            if (Convert.ToString(configRow["LaunchMode"]) ==
                                AEPropertyDataSource.HelperLaunchModeLevels.Dialog.ToString()) {
                                // add param IsDlg=1

                                int queryStart = Convert.ToString(configRow["Link"]).IndexOf('?');
                                // Appends the dialog parameters with '?' or '&' depending on
                                // whether the link already has a query. /x.aspx gives
                                // /x.aspx?IsDlg=1&…, and /x.aspx?a=1 gives /x.aspx?a=1&IsDlg=1&….
                                if (queryStart == -1) {
                                    tileHelper.DestinationUrl = string.Format("{0}?IsDlg=1&{1}=false&{2}={3}&{4}={5}", Convert.ToString(configRow["Link"]), RequestUrlInitialCallSubNav, RequestUrlWebPartSourceId, this.Page.Request.QueryString[RequestUrlWebPartSourceId], RequestUrlConfig, this.Page.Request.QueryString[RequestUrlConfig]);
                                }
                                else {
                                    tileHelper.DestinationUrl = string.Format("{0}&IsDlg=1&{1}=false&{2}={3}&{4}={5}", Convert.ToString(configRow["Link"]), RequestUrlInitialCallSubNav, RequestUrlWebPartSourceId, this.Page.Request.QueryString[RequestUrlWebPartSourceId], RequestUrlConfig, this.Page.Request.QueryString[RequestUrlConfig]);
                                }

                                tileHelper.LaunchBehaviour = TileLaunchBehavior.OpenInSamePage;
                            }
                        }

                        tileHelper.AddTile();
                    }

                    // close data source webpart connection
                    if (aeConfigSiteProperty != null) {
                        aeConfigSiteProperty.Dispose();
                    }


                    #endregion
                }
            }
            catch (ArgumentException ex) {
                // ArgumentException covers both a stored config with no table and a row that lacks
                // one of the read columns, since the DataRow indexer throws it for an unknown
                // column name.
                messageOutput.AddMessage(AEDialogMessage.Severities.Error, Torvatec.WebPart.Aeme.F.Class.Base.AEBaseCommon.GetSPResource("WebPartMainMessageErrorConfigDS"), ex);
            }
            catch (Exception ex) {
                 messageOutput.AddMessage(AEDialogMessage.Severities.Error, Torvatec.WebPart.Aeme.F.Class.Base.AEBaseCommon.GetSPResource("WebPartMainMessageErrorExceptions"), ex);
            }


            // Reached by the sub page and by a host page whose config has rows. Zero tiles,
            // including after a caught error, adds the no-tiles warning.
            if (tileHelper.GetTiles().ToArray().Length == 0) {
                messageOutput.AddMessage(AEDialogMessage.Severities.Warning, Torvatec.WebPart.Aeme.F.Class.Base.AEBaseCommon.GetSPResource("WebPartMainMessageNoTilesAvailable"));
            }

            return tileHelper.GetTiles().ToArray();
        }

        protected override string ViewTitle {
            get { return tilesTitle; }
        }

        #region Properties independent analysing			

        /// <summary>
        /// Check if the web part is shown on the main page (not the sub navigation page)
        /// </summary>
        private bool IsMainNav {
            // Compares only the file name of the request URL with SubNavigation.aspx, as an exact,
            // case-sensitive match. Every other page, including the host page, counts as main.
            get {
                string urlFileName = SPUtility.GetUrlFileName(HttpContext.Current.Request.Url.ToString());
                if (urlFileName == "SubNavigation.aspx") {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Check if the request carries a redirect target
        /// </summary>
        private bool IsUrlRedirectCall {
            // True for any non-empty AEMERedirect. The Back and Close tiles rely on this to reach
            // the command branches in OnInit.
            get {
                string redirectUrl = Page.Request.QueryString[RequestUrlRedirect];
                if (string.IsNullOrEmpty(redirectUrl)) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Check if config from other web part
        /// </summary>
        private bool IsConfigFromOtherWebPart {
            get {
                if (!string.IsNullOrEmpty(propertyGlobalConfigWebPartGuid)) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns Web Part Gui Id
        /// </summary>
        private string GetWebPartGuiId {
            // The shared id when one is set, otherwise this part's own ID. This is the id the sub
            // page is told to read from the property bag.
            get {
                if (IsConfigFromOtherWebPart) {
                    return propertyGlobalConfigWebPartGuid;
                }

                return ID;
            }
        }

        /// <summary>
        /// Read Site Properties and return as Data Table
        /// </summary>
        private DataTable GetConfigSiteProperty(string webPartGuiId) {
            // Reads the XML stored under the given id in the root web property bag and returns its
            // first table. If there is no table it throws ArgumentException, which GetTiles
            // reports as a config error.
            using (DataSet configDataSet = new DataSet()) {
                configDataSet.ReadXml(
                    AEProperties.GetAsXmlStream(SPContext.Current.Site.RootWeb,
                        AEProperties.PropertyKey.DataSourceConfig, webPartGuiId));

                if (configDataSet.Tables.Count == 0 || configDataSet.Tables[0] == null) {
                    throw new ArgumentException();
                }

                return configDataSet.Tables[0];
            }
        }

        #endregion

        #endregion

        #region Helper classes

        /// <summary>
        /// Replaces the category name, on its first read only, with the string found in the
        /// resource file for the current UI culture.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
        public class LocalizedWebCategoryAttribute : SPWebCategoryNameAttribute {
            private bool mIsLocalized = false;

            public LocalizedWebCategoryAttribute() {
            }

            public LocalizedWebCategoryAttribute(string categoryName)
                : this(categoryName, "core") {
            }

            public LocalizedWebCategoryAttribute(string categoryName, string resourceFile)
                : base(categoryName) {
                // The one-argument constructor passes "core" as the resource file; the
                // parameterless constructor leaves it null.
                this.ResourceFile = resourceFile;
            }

            public string ResourceFile { get; set; }

            public override string CategoryName {
                get {
                    if (!mIsLocalized) {
                        // The stored name is used as a resource key, e.g. MyCategory is looked up
                        // as $Resources:MyCategory. Later reads return the cached value, so the
                        // culture of the first reader decides it for this attribute instance.
                        this.CategoryNameValue =
                            SPUtility.GetLocalizedString("$Resources:" + base.CategoryName,
                                this.ResourceFile, (uint)CultureInfo.CurrentUICulture.LCID);
                        mIsLocalized = true;
                    }
                    return base.CategoryName;
                }
            }
        }

        /// <summary>
        /// Same lazy, read-once lookup as the category attribute, applied to the display name.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
        public class LocalizedWebDisplayNameAttribute : WebDisplayNameAttribute {
            private bool mIsLocalized = false;

            public LocalizedWebDisplayNameAttribute() {
            }

            public LocalizedWebDisplayNameAttribute(string displayName)
                : this(displayName, "core") {
            }

            public LocalizedWebDisplayNameAttribute(string displayName, string resourceFile)
                : base(displayName) {
                this.ResourceFile = resourceFile;
            }

            public string ResourceFile { get; set; }

            public override string DisplayName {
                get {
                    if (!mIsLocalized) {
                        // The localized text is cached in DisplayNameValue, and the flag stops any
                        // further lookups for this instance.
                        this.DisplayNameValue =
                            SPUtility.GetLocalizedString("$Resources:" + base.DisplayName, this.ResourceFile,
                                (uint)CultureInfo.CurrentUICulture.LCID);
                        mIsLocalized = true;
                    }
                    return base.DisplayName;
                }
            }
        }

        /// <summary>
        /// Same lazy, read-once lookup as the category attribute, applied to the description.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
        public class LocalizedWebDescriptionAttribute : WebDescriptionAttribute {
            private bool mIsLocalized = false;

            public LocalizedWebDescriptionAttribute() {
            }

            public LocalizedWebDescriptionAttribute(string description)
                : this(description, "core") {
            }

            public LocalizedWebDescriptionAttribute(string description, string resourceFile)
                : base(description) {
                this.ResourceFile = resourceFile;
            }

            public string ResourceFile { get; set; }

            public override string Description {
                get {
                    if (!mIsLocalized) {
                        // The localized text is cached in DescriptionValue, and the flag stops any
                        // further lookups for this instance.
                        this.DescriptionValue =
                            SPUtility.GetLocalizedString("$Resources:" + base.Description, this.ResourceFile,
                                (uint)CultureInfo.CurrentUICulture.LCID);
                        mIsLocalized = true;
                    }
                    return base.Description;
                }
            }
        }

        #endregion
    }
}
