/*
 * Application page that shows the main navigation web part full-page, with an optional title. The
 * title comes from the data source configuration, stored as XML in the root web's properties, and
 * is read only when the redirect parameter is absent. An empty redirect parameter sends the user
 * to an error page. The web part is then added with a fresh id and no chrome, followed by the
 * markup that NavControls builds.
 */
using System;
using System.Web;
using System.Web.UI;
using System.IO;
using Microsoft.SharePoint;
using System.Data;
using System.Reflection;
using System.Web.UI.WebControls;
using Torvatec.WebPart.Aeme.F.WebPartMain;
using Torvatec.WebPart.Aeme.F.Class;
using Microsoft.SharePoint.Utilities;

namespace Torvatec.WebPart.Aeme.F.Layouts.Torvatec.WebPart.AEME.F
{
    using ALTEVEL.SharePoint.Core.AELog;
    using Microsoft.SharePoint.WebControls;
    using System;
    using WebPartMain = global::Torvatec.WebPart.Aeme.F.WebPartMain.WebPartMain;
    using Class = global::Torvatec.WebPart.Aeme.F.WebPartMain.Class;
    using Base = global::Torvatec.WebPart.Aeme.F.Class.Base;

    public class SubNavigation : LayoutsPageBase
    {
        #region Controls

        protected System.Web.UI.WebControls.PlaceHolder PlaceHolderNavigation;

        protected System.Web.UI.WebControls.Literal LiteralErrorMessage;

        protected System.Web.UI.WebControls.PlaceHolder PlaceHolderControls;

        protected System.Web.UI.WebControls.Literal litPageTitle;

        protected System.Web.UI.WebControls.Literal litPageTitleArea;

        #endregion

        #region Variables Torvatec Deployment Toolbox

        private AETrace aeTrace = new AETrace(Assembly.GetAssembly(typeof(SubNavigation)), "Torvatec.WebPart.Aeme.F");

        #endregion

        #region Methods

        protected void Page_Load(object sender, EventArgs e)
        {
            string redirectUrl = Page.Request.QueryString[WebPartMain.RequestUrlRedirect];
            string dataSourceId = Page.Request.QueryString[WebPartMain.RequestUrlWebPartSourceId];
            string configindex = Page.Request.QueryString[WebPartMain.RequestUrlConfig];
            string color = Page.Request.QueryString["color"];
            if (!String.IsNullOrEmpty(color))
            {
                // A hex colour is passed with ¬ in place of #, because a literal # would end the
                // URL's query part. For example, "¬336699" becomes "#336699".
                color = color.Replace("¬", "#");
            }
            if (redirectUrl == string.Empty)
            {
                SPUtility.TransferToErrorPage(Base.AEBaseCommon.GetSPResource("WebPartMainMessageErrorNoDestinationUrl"));
            }

            // Null means the redirect parameter is absent. A non-empty value skips the title
            // lookup and goes straight to building the web part.
            if (redirectUrl == null)
            {
                try
                {
                    // Reads the configuration selected by dataSourceId as an XML stream. A null
                    // stream is raised as a localized error, which the catch turns into an error
                    // page.
                    using (Stream dataStreamDataSource = Class.AEProperties.GetAsXmlStream(SPContext.Current.Site.RootWeb, Class.AEProperties.PropertyKey.DataSourceConfig, dataSourceId))
                    {
                        if (dataStreamDataSource == null)
                        {
                            throw new Exception(Base.AEBaseCommon.GetSPResource("WebPartMainMessageErrorGlobalDataConfig"));
                        }

                        using (DataSet dsDataSource = new DataSet())
                        {
                            dsDataSource.ReadXml(dataStreamDataSource);

                            string siteTitle = string.Empty;
                            if (dsDataSource.Tables.Count > 0)
                            {
                                // configindex picks a row of the first table, e.g. "2" reads the
                                // third row's Title. A missing configindex converts to 0, and an
                                // index past the last row throws into the catch.
                                siteTitle = System.Convert.ToString(dsDataSource.Tables[0].Rows[System.Convert.ToInt16(configindex)]["Title"]);
                            }

                            if (!String.IsNullOrEmpty(siteTitle))
                            {
                                this.litPageTitle.Visible = true;
                                // The title is HTML-encoded because it is written into the page
                                // through Literals.
                                this.litPageTitle.Text = SPHttpUtility.HtmlEncode(siteTitle);
                                this.litPageTitleArea.Visible = true;
                                this.litPageTitleArea.Text = SPHttpUtility.HtmlEncode(siteTitle);
                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                    SPUtility.TransferToErrorPage(ex.Message);
                }
            }


            // A new Guid on each request gives the web part a unique control id.
            string idWebPartInstance = Guid.NewGuid().ToString();

            WebPartMain myWebPart;
            // Chrome and the close, edit, hide, connect, minimize and zone-change options are all
            // off, so the part renders as fixed content. The decoded colour becomes its background
            // colour.
            myWebPart = new WebPartMain { ID = idWebPartInstance, ChromeType = System.Web.UI.WebControls.WebParts.PartChromeType.None, AllowClose = false, AllowEdit = false, AllowHide = false, AllowConnect = false, AllowMinimize = false, AllowZoneChange = false, PropertyBackgroundColor = color };

            this.PlaceHolderNavigation.Controls.Add(myWebPart);

            this.PlaceHolderControls.Controls.Add(new LiteralControl(NavControls.BuildUpControls(Page)));
        }

        #endregion
    }
}
