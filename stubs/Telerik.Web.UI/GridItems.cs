// Stands in for Telerik: a small working replacement for the RadGrid items and column editors,
// written from the project's calls.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
  /// <summary>
  /// Imitates RadGrid items as TableRows: display rows, the edit and insert forms, and editor
  /// wrappers that expose their controls. Cells and editors are found by the column's UniqueName,
  /// or else its DataField. An unknown name makes the indexer throw KeyNotFoundException, while
  /// GetColumnEditor returns null.
  /// </summary>
  public class GridItem : TableRow, INamingContainer
  {
    internal GridItem(GridTableView owner, int itemIndex)
    {
      OwnerTableView = owner;
      ItemIndex = itemIndex;
    }

    public int ItemIndex { get; }
    public object DataItem { get; internal set; }
    public GridTableView OwnerTableView { get; }
    public virtual bool IsInEditMode { get { return false; } }
  }

  public class GridEditableItem : GridItem
  {
    internal readonly Dictionary<string, TableCell> ColumnCells = new Dictionary<string, TableCell>();

    internal GridEditableItem(GridTableView owner, int itemIndex) : base(owner, itemIndex) { }

    public GridEditManager EditManager { get; } = new GridEditManager();

    public TableCell this[string columnUniqueName]
    {
      get { return ColumnCells[columnUniqueName]; }
    }

    internal virtual void Fill(GridEditableColumn column, object value) { }
  }

  // A display row; its cells show the field values.
  public class GridDataItem : GridEditableItem
  {
    internal GridDataItem(GridTableView owner, int itemIndex) : base(owner, itemIndex) { }

    internal override void Fill(GridEditableColumn column, object value)
    {
      this[column.Key].Text = column.DisplayText(value);
    }
  }

  // The edit or insert form: one TableRow per editable column, the editor first in its TableCell.
  public class GridEditFormItem : GridEditableItem
  {
    internal GridEditFormItem(GridTableView owner, int itemIndex) : base(owner, itemIndex) { }

    public override bool IsInEditMode { get { return true; } }

    internal override void Fill(GridEditableColumn column, object value)
    {
      IGridColumnEditor editor = EditManager.GetColumnEditor(column.Key);
      if (editor is GridTextColumnEditor)
        ((GridTextColumnEditor)editor).Text = Convert.ToString(value);
      else if (editor is GridCheckBoxColumnEditor)
        ((GridCheckBoxColumnEditor)editor).Box.Checked = GridCheckBoxColumn.ToBool(value);
    }
  }

  public class GridEditManager
  {
    internal readonly Dictionary<string, IGridColumnEditor> Editors = new Dictionary<string, IGridColumnEditor>();

    internal GridEditManager() { }

    public IGridColumnEditor GetColumnEditor(string columnUniqueName)
    {
      IGridColumnEditor editor;
      Editors.TryGetValue(columnUniqueName, out editor);
      return editor;
    }
  }

  public interface IGridColumnEditor { }

  public abstract class GridTextColumnEditor : IGridColumnEditor
  {
    public abstract string Text { get; set; }
  }

  public class GridTextBoxColumnEditor : GridTextColumnEditor
  {
    internal GridTextBoxColumnEditor(TextBox box) { TextBoxControl = box; }

    public TextBox TextBoxControl { get; }

    public override string Text
    {
      get { return TextBoxControl.Text; }
      set { TextBoxControl.Text = value; }
    }
  }

  public class GridCheckBoxColumnEditor : IGridColumnEditor
  {
    internal readonly CheckBox Box;

    internal GridCheckBoxColumnEditor(CheckBox box) { Box = box; }

    public bool Value { get { return Box.Checked; } }
  }

  public class GridDropDownListColumnEditor : IGridColumnEditor
  {
    internal GridDropDownListColumnEditor(DropDownList list) { DropDownListControl = list; }

    public DropDownList DropDownListControl { get; }

    public string SelectedValue { get { return DropDownListControl.SelectedValue; } }
  }
}
