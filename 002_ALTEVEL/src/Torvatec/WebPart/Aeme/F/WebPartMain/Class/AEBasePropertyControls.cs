/*
 * Builds the HTML for a help icon link whose href calls the client-side function
 * AEME_ModalPopUpHelp with a title and a URL.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ALTEVEL.SharePoint.Core.AELog;
using Torvatec.WebPart.Aeme.F.Class.Base;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;

namespace Torvatec.WebPart.Aeme.F.WebPartMain.Class
{
    internal class AEBasePropertyControls
    {
        internal static LiteralControl GetHelpIcon(string title, string url)
        {
            // The popup title is prefixed with the localized help library name from the "core"
            // resources, followed by a colon.
            title = AEBaseCommon.GetSPResource("HelpLibraryDisplayName", "core") + ": " + title;
            LiteralControl htmlControl = new LiteralControl();
            var img = AEBaseCommon.GetRelativeLayoutImageRoot("AE_HelpIconSmall.png");
            // The title and URL are placed as double-quoted JavaScript arguments inside a
            // single-quoted href.
            htmlControl.Text = "<a href='javascript:AEME_ModalPopUpHelp(\"" + title + "\", \"" + url + "\")'>" +
                    "<img src='" + img + "' align='absmiddle' border='0' style='margin-left:5px'></img></a>";
            return htmlControl;
        }
    }
}
