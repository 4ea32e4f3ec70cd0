/*
 * Builds an HTML list of navigation buttons and returns it as a string: a back button that calls
 * history.back() and a close button that closes the surrounding modal dialog frame. Nothing is
 * rendered unless Common.IsCallFromMetroNav is true. The back button is left out when
 * Common.IsInitCallOnSubNavPage is true.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.UI;


namespace Torvatec.WebPart.Aeme.F.Class
{
    /// <summary>The nav controls class</summary>
    /// <remarks>2014</remarks> 
    internal class NavControls
    {
        #region Methods and Functions

        internal static string BuildUpControls(Page currentPage)
        {
            //Exit if is not a valid request
            if (!Common.IsCallFromMetroNav(currentPage))
            {
                return string.Empty;
            }

            //Build up nav control        
            string htmlFormatBackButton = @"<a href='#' onclick='history.back()'><img alt='' src='../Images/Torvatec.WebPart.AEME.F/NavControlBack.png'/></a>";
            string htmlFormatCloseButton = @"<a href='#' onclick='window.frameElement.commonModalDialogClose(0, 0);'><img alt='' src='../Images/Torvatec.WebPart.AEME.F/NavControlClose.png' /></a>";
            

            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append("<ul>");

            //Append vertical controls
            if (!Common.IsInitCallOnSubNavPage(currentPage))
            {
                // Appended before the close button, so when both appear the list reads back, then
                // close.
                AddControlsVertical(stringBuilder, htmlFormatBackButton);
            }

            AddControlsVertical(stringBuilder, htmlFormatCloseButton);

            stringBuilder.Append("</ul>");

            return Convert.ToString(stringBuilder);
        }

        private static void AddControlsVertical(StringBuilder stringBuilder, string htmlFormat)
        {
            // Each button is wrapped in an li with the same id and class.
            stringBuilder.Append("<li id='ctrlReturn' class='AEME_Control_menu'>");
            stringBuilder.Append(htmlFormat);
            stringBuilder.Append("</li>");
        }


        #endregion

    }
}
