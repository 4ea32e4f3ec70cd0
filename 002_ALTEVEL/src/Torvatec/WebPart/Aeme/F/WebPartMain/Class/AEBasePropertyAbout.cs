/*
 * Builds a read-only "About" pane for the web part's editor panel. It shows a logo image in a
 * one-cell table, followed by a panel of text lines: the software title, version and revision, the
 * product code, and a link to the product welcome page. All text comes from resource keys read in
 * the current UI culture. The values come from assembly metadata. The two editor overrides only
 * make sure the controls exist, because nothing here is editable.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls.WebParts;
using ALTEVEL.SharePoint.Core.AEUtilities;
using Torvatec.WebPart.Aeme.F.Class.Base;

namespace Torvatec.WebPart.Aeme.F.WebPartMain.Class
{
    class AEBasePropertyAbout : System.Web.UI.WebControls.WebParts.EditorPart
    {

        protected System.Web.UI.WebControls.Image aELogo;

       
        protected override void CreateChildControls()
        {
            // Reads the company name, title, versions, identifier and welcome URL from the
            // executing assembly; every label below is built from these values.
            ALTEVEL.SharePoint.Core.AEUtilities.SolutionInfo solutionInfo = new ALTEVEL.SharePoint.Core.AEUtilities.SolutionInfo(System.Reflection.Assembly.GetExecutingAssembly(), "Torvatec.WebPart.Aeme.F");

            //Set Header caption
            Title = AEBaseCommon.GetSPResource("WebPartPropertyAboutTitle");

            System.Web.UI.WebControls.Table tableAbout = new System.Web.UI.WebControls.Table();
            System.Web.UI.WebControls.TableRow tableRow = new System.Web.UI.WebControls.TableRow();
            System.Web.UI.WebControls.TableCell tableCell = new System.Web.UI.WebControls.TableCell();

            tableRow.Cells.Add(tableCell);
            tableAbout.Rows.Add(tableRow);
            Controls.Add(tableAbout);

            //Logo
            aELogo = new System.Web.UI.WebControls.Image() { ID = "AE_Logo" };
            // On product version 16 this resolves to
            // "/_Layouts/15/images/Torvatec.WebPart.AEME.F/AE_Banner.png". On versions other than
            // 14 and 16 the helper returns an empty string.
            aELogo.ImageUrl = AEBaseCommon.GetRelativeLayoutImageRoot("AE_Banner.png");
            // The resource value is used as a format string, with the company name filling {0}.
            aELogo.ToolTip = string.Format(AEBaseCommon.GetSPResource("WebPartPropertyAboutLogoTag"), solutionInfo.CompanyName);
            aELogo.Width = 250;
            aELogo.ImageAlign = System.Web.UI.WebControls.ImageAlign.Left;
            tableCell.Controls.Add(aELogo);

            System.Web.UI.WebControls.Panel theAEPanel = new System.Web.UI.WebControls.Panel();
            Controls.Add(theAEPanel);

            //Software Information
            theAEPanel.Controls.Add(new System.Web.UI.LiteralControl(string.Format("{0}", "</br>")));
            theAEPanel.Controls.Add(new System.Web.UI.LiteralControl(string.Format("{0}{1}", "</br>&nbsp;", string.Format(AEBaseCommon.GetSPResource("WebPartPropertyAboutSoftware"), solutionInfo.Title))));
            // Combines the formatted product version with "Rev. n", where n is the file version
            // revision.
            theAEPanel.Controls.Add(new System.Web.UI.LiteralControl(string.Format("{0}{1}{2}", "</br>&nbsp;", string.Format(AEBaseCommon.GetSPResource("WebPartPropertyAboutVersion"), solutionInfo.ProductVersion), string.Format("&nbsp;Rev. {0}", solutionInfo.FileVersionRevision))));
            theAEPanel.Controls.Add(new System.Web.UI.LiteralControl(string.Format("{0}{1}", "</br>&nbsp;", string.Format(AEBaseCommon.GetSPResource("WebPartPropertyAboutCode"), solutionInfo.IdentifierFull))));

            theAEPanel.Controls.Add(new System.Web.UI.LiteralControl(string.Format("{0}", "</br>")));
            theAEPanel.Controls.Add(new System.Web.UI.WebControls.HyperLink { Text = "&nbsp;" + AEBaseCommon.GetSPResource("WebPartPropertyAboutLinkTitle"), NavigateUrl = solutionInfo.ProductWelcomepUrl, ForeColor = System.Drawing.Color.FromArgb(0, 0, 255), Target = "_blank" });
            theAEPanel.Controls.Add(new System.Web.UI.LiteralControl(string.Format("{0}", "<p></p>")));
            

            base.CreateChildControls();

            // Flags the children as built, so later EnsureChildControls calls do not run this
            // method again.
            ChildControlsCreated = true;
        }

        /// <summary>
        /// Reports success without saving anything, because this part edits no properties.
        /// </summary>
        public override bool ApplyChanges()
        {
            EnsureChildControls();
            return true;
        }

        /// <summary>
        /// Copies no values from the web part; it only builds the controls.
        /// </summary>
        public override void SyncChanges()
        {
            EnsureChildControls();
        }
    }
}
