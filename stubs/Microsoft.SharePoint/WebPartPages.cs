// Stands in for SharePoint (Microsoft.SharePoint.WebPartPages): the web part base with the two members
// Mono's WebPart lacks, and the tiles view rendered as plain HTML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    public abstract class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        protected WebPartManager WebPartManager =>
            Page == null ? null : System.Web.UI.WebControls.WebParts.WebPartManager.GetCurrentWebPartManager(Page);

        public virtual EditorPartCollection CreateEditorParts() => new EditorPartCollection();

        // Mono's WebPart throws NotImplementedException here, and its Part keeps children where the control tree never looks.
        public override ContentDirection Direction { get => ContentDirection.NotSet; set { } }
        public override ControlCollection Controls => ((Control)this).Controls;
    }

    public enum TileLaunchBehavior { OpenInSamePage, OpenInNewWindow, OpenInSamePageWrappedInDialog }

    public sealed class TileData
    {
        readonly Dictionary<string, string> customFields = new Dictionary<string, string>();
        public int ID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string BackgroundImageLocation { get; set; }
        public TileLaunchBehavior LaunchBehavior { get; set; }
        public string LinkLocation { get; set; }
        public int TileOrder { get; set; }
        public void AddCustomField(string fieldName, string fieldValue) { customFields[fieldName] = fieldValue; }
    }

    public abstract class TilesViewWebPart : WebPart
    {
        protected TilesViewWebPart() { }

        protected abstract TileData[] GetTiles();
        protected abstract string ViewTitle { get; }

        // "10" suppresses the "no tiles" text.
        public string BaseViewID { get; set; }

        // ViewTitle, then one link per tile in TileOrder (image, title, description), then the child controls.
        protected override void RenderContents(HtmlTextWriter writer)
        {
            TileData[] tiles = (GetTiles() ?? new TileData[0]).OrderBy(t => t.TileOrder).ToArray();
            writer.Write("<div class=\"ms-tileview\"><h2 class=\"ms-tileview-title\">" + HttpUtility.HtmlEncode(ViewTitle) + "</h2>");
            if (tiles.Length == 0 && BaseViewID != "10") writer.Write("<p>There are no tiles to show.</p>");
            foreach (TileData tile in tiles)
            {
                // OpenInSamePageWrappedInDialog gets target _self just as OpenInSamePage does, and
                // only the data-launch attribute tells them apart; SharePoint's tiles view opens
                // such links in a modal dialog.
                string target = tile.LaunchBehavior == TileLaunchBehavior.OpenInNewWindow ? "_blank" : "_self";
                writer.Write("<a class=\"ms-tileview-tile\" href=\"" + HttpUtility.HtmlAttributeEncode(tile.LinkLocation) + "\" target=\"" + target
                    + "\" data-launch=\"" + tile.LaunchBehavior + "\"><div class=\"ms-tileview-tile-content\"><img src=\""
                    + HttpUtility.HtmlAttributeEncode(tile.BackgroundImageLocation) + "\" alt=\"\" /><div class=\"ms-tileview-tile-title\">"
                    + HttpUtility.HtmlEncode(tile.Title) + "</div><div class=\"ms-tileview-tile-description\">"
                    + HttpUtility.HtmlEncode(tile.Description) + "</div></div></a>");
            }
            writer.Write("</div>");
            base.RenderContents(writer);
        }
    }

    public class SPWebCategoryNameAttribute : Attribute
    {
        public SPWebCategoryNameAttribute() { }
        public SPWebCategoryNameAttribute(string categoryName) { CategoryNameValue = categoryName; }
        protected string CategoryNameValue { get; set; }
        public virtual string CategoryName => CategoryNameValue;
    }
}
