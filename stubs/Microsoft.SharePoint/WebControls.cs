// Stands in for SharePoint (Microsoft.SharePoint.WebControls): the layouts page base and the stylesheet registration.
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class LayoutsPageBase : Page
    {
        public LayoutsPageBase() { }
    }

    // Renders a stylesheet link for Name where it is placed.
    public sealed class CssRegistration : Control
    {
        public string After { get; set; }
        public string Name { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(Name))
                writer.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + HttpUtility.HtmlAttributeEncode(Name) + "\" />");
        }
    }
}
