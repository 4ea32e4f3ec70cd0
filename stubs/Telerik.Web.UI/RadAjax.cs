// Stands in for Telerik: a small working replacement for RadAjaxManager, RadAjaxLoadingPanel,
// RadScriptManager and DropDownListItem, written from the project's calls. Requests are full postbacks.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
  public enum AjaxLoadingPanelBackgroundPosition { Center }

  public class RadAjaxManager : Control
  {
    public bool EnableAJAX { get; set; }
    public bool EnableHistory { get; set; }
    public bool EnablePageHeadUpdate { get; set; }
    public AjaxSettingsCollection AjaxSettings { get; } = new AjaxSettingsCollection();

    // The callers register a manager in Page.Items under its type; that entry is the page's manager.
    public static RadAjaxManager GetCurrent(Page page)
    {
      return page == null ? null : page.Items[typeof(RadAjaxManager)] as RadAjaxManager;
    }

    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);
      if (Page.Items[typeof(RadAjaxManager)] == null)
        Page.Items[typeof(RadAjaxManager)] = this;
    }
  }

  public class AjaxSettingsCollection
  {
    internal AjaxSettingsCollection() { }

    // Full postbacks refresh the whole page, so there is nothing to record.
    public void AddAjaxSetting(Control ajaxifiedControl, Control updatedControl, RadAjaxLoadingPanel loadingPanel) { }
  }

  // Shown only while an AJAX request runs; with full postbacks it stays hidden.
  public class RadAjaxLoadingPanel : Panel
  {
    public int InitialDelayTime { get; set; }
    public bool IsSticky { get; set; }
    public AjaxLoadingPanelBackgroundPosition BackgroundPosition { get; set; }
    public int Transparency { get; set; }

    protected override void AddAttributesToRender(HtmlTextWriter writer)
    {
      writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
      base.AddAttributesToRender(writer);
    }
  }

  public class RadScriptManager : ScriptManager { }

  public class DropDownListItem
  {
    public DropDownListItem(string text, string value)
    {
      Text = text;
      Value = value;
    }

    public string Text { get; }
    public string Value { get; }
  }
}
