// Stands in for the web part pieces SharePoint/ASP.NET supply and Mono's System.Web lacks:
// the web part manager with its display modes.
namespace System.Web.UI.WebControls.WebParts
{
    public class WebPartDisplayMode
    {
        public WebPartDisplayMode(string name) { Name = name; }
        public string Name { get; }
    }

    public class WebPartDisplayModeEventArgs : EventArgs
    {
        public WebPartDisplayModeEventArgs(WebPartDisplayMode oldDisplayMode) { OldDisplayMode = oldDisplayMode; }
        public WebPartDisplayMode OldDisplayMode { get; set; }
    }

    public delegate void WebPartDisplayModeEventHandler(object sender, WebPartDisplayModeEventArgs e);

    // Registers itself in Page.Items on init, where GetCurrentWebPartManager finds it.
    public class WebPartManager : Control
    {
        public static readonly WebPartDisplayMode BrowseDisplayMode = new WebPartDisplayMode("Browse");
        public static readonly WebPartDisplayMode EditDisplayMode = new WebPartDisplayMode("Edit");

        WebPartDisplayMode displayMode = BrowseDisplayMode;

        public virtual WebPartDisplayMode DisplayMode => displayMode;

        public event WebPartDisplayModeEventHandler DisplayModeChanged;

        public static WebPartManager GetCurrentWebPartManager(Page page) => page.Items[typeof(WebPartManager)] as WebPartManager;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Items[typeof(WebPartManager)] = this;
        }

        /// <summary>
        /// Takes any mode without checking that it is supported or enabled, and raises no
        /// DisplayModeChanging, unlike ASP.NET, which throws for a mode the manager does not
        /// support.
        /// </summary>
        public virtual void SetDisplayMode(WebPartDisplayMode displayMode)
        {
            WebPartDisplayMode oldMode = DisplayMode;
            if (displayMode == oldMode) return;
            this.displayMode = displayMode;
            DisplayModeChanged?.Invoke(this, new WebPartDisplayModeEventArgs(oldMode));
        }
    }
}
