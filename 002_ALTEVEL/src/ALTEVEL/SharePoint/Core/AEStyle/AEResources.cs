using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using ALTEVEL.SharePoint.Core.AESolution;

namespace ALTEVEL.SharePoint.Core.AEStyle
{
    /// <summary>Registers the core resources of a solution on a page</summary>
    public class AEResources
    {
        protected string assemblyName;

        public AEResources(string assemblyName)
        {
            this.assemblyName = assemblyName;
        }

        /// <summary>
        /// Adds the core stylesheet (STYLES folder of the assembly under the layouts root) to the
        /// page header.
        /// </summary>
        public void RegisterCoreStyleSheet(Page page)
        {
            CssRegistration coreStyles = new CssRegistration();
            coreStyles.Name = new AESites(assemblyName).GetStyleFromSiteLayout("RaldaDexCore.css");

            page.Header.Controls.Add(coreStyles);
        }
    }
}
