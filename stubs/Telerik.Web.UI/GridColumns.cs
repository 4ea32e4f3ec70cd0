// Stands in for Telerik: a small working replacement for the RadGrid column types, written from the
// project's calls.
using System;
using System.Collections.ObjectModel;
using System.Web;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
  /// <summary>
  /// Imitates the RadGrid column types with only the members the project uses. Each editable column
  /// makes a plain ASP.NET TextBox, CheckBox or DropDownList as its editor. Display text is
  /// HTML-encoded, and an empty value shows as a non-breaking space.
  /// </summary>
  public enum GridButtonColumnType { PushButton, ImageButton }
  public enum GridForceExtractValues { Always }
  public enum GridDropDownColumnControlType { DropDownList }
  public enum GridConfirmDialogType { RadWindow }

  public class GridColumnCollection : Collection<GridColumn>
  {
    internal GridColumnCollection() { }
  }

  public abstract class GridColumn
  {
    public string HeaderText { get; set; }
    public string FooterText { get; set; }
    public string SortExpression { get; set; }
    public string UniqueName { get; set; }
    public bool Visible { get; set; } = true;
    public TableItemStyle HeaderStyle { get; } = new TableItemStyle();
    public TableItemStyle ItemStyle { get; } = new TableItemStyle();

    // Name for item[...] and GetColumnEditor(...).
    internal string Key
    {
      get { return UniqueName ?? (this as GridEditableColumn)?.DataField ?? string.Empty; }
    }
  }

  // A column bound to a data field that gets an editor in edit and insert forms.
  public abstract class GridEditableColumn : GridColumn
  {
    public string DataField { get; set; }
    public string ColumnEditorID { get; set; }
    public GridForceExtractValues ForceExtractValue { get; set; }
    public string DefaultInsertValue { get; set; }

    internal abstract IGridColumnEditor CreateEditor(TableCell cell, string id);

    internal virtual string DisplayText(object value)
    {
      string text = Convert.ToString(value);
      return text.Length == 0 ? "&nbsp;" : HttpUtility.HtmlEncode(text);
    }
  }

  public class GridBoundColumn : GridEditableColumn
  {
    internal override IGridColumnEditor CreateEditor(TableCell cell, string id)
    {
      TextBox box = new TextBox { ID = id };
      cell.Controls.Add(box);
      return new GridTextBoxColumnEditor(box);
    }
  }

  public class GridCheckBoxColumn : GridEditableColumn
  {
    internal override IGridColumnEditor CreateEditor(TableCell cell, string id)
    {
      CheckBox box = new CheckBox { ID = id };
      cell.Controls.Add(box);
      return new GridCheckBoxColumnEditor(box);
    }

    internal override string DisplayText(object value)
    {
      return "<input type=\"checkbox\" disabled=\"disabled\"" + (ToBool(value) ? " checked=\"checked\"" : "") + " />";
    }

    internal static bool ToBool(object value)
    {
      bool result;
      return value is bool ? (bool)value : bool.TryParse(Convert.ToString(value), out result) && result;
    }
  }

  // Its list is left empty: the page fills it in ItemDataBound.
  public class GridDropDownColumn : GridEditableColumn
  {
    public GridDropDownColumnControlType DropDownControlType { get; set; }

    internal override IGridColumnEditor CreateEditor(TableCell cell, string id)
    {
      DropDownList list = new DropDownList { ID = id };
      cell.Controls.Add(list);
      return new GridDropDownListColumnEditor(list);
    }
  }

  public class GridEditCommandColumn : GridColumn
  {
    public GridButtonColumnType ButtonType { get; set; }
    public string EditImageUrl { get; set; }
    public string CancelImageUrl { get; set; }
    public string InsertImageUrl { get; set; }
  }

  // Its button is a push button whose client click asks ConfirmText with confirm().
  public class GridButtonColumn : GridColumn
  {
    public string ConfirmText { get; set; }
    public GridConfirmDialogType ConfirmDialogType { get; set; }
    public string ConfirmTitle { get; set; }
    public GridButtonColumnType ButtonType { get; set; }
    public string CommandName { get; set; }
  }
}
