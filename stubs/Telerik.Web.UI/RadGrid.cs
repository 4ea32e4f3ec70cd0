// Stands in for Telerik: a small working replacement for RadGrid and its table view, written from the
// project's calls. Items are rebuilt from view state while it loads (raising ItemCreated before
// postback data) and bound, after NeedDataSource, on first display, Rebind and after each command.
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
  /// <summary>
  /// The grid renders as one HTML table: an optional command row, a header row, an insert form
  /// while inserting, then one row per data item, with the edit form right after the edited row.
  /// The edit index, the insert mode, the row count and the data keys are kept in view state.
  /// </summary>
  public enum GridEditMode { EditForms }

  // The default (0) shows no command item.
  public enum GridCommandItemDisplay { Top = 1 }

  public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);
  public delegate void GridCommandEventHandler(object sender, GridCommandEventArgs e);
  public delegate void GridNeedDataSourceEventHandler(object sender, GridNeedDataSourceEventArgs e);

  public class GridItemEventArgs : EventArgs
  {
    internal GridItemEventArgs(GridItem item) { Item = item; }

    public GridItem Item { get; }
  }

  public class GridNeedDataSourceEventArgs : EventArgs
  {
    internal GridNeedDataSourceEventArgs() { }
  }

  public class GridCommandEventArgs : CommandEventArgs
  {
    internal GridCommandEventArgs(GridItem item, string commandName) : base(commandName, null) { Item = item; }

    public GridItem Item { get; }
    public bool Canceled { get; set; }
  }

  public class GridCommandItemSettings
  {
    internal GridCommandItemSettings() { }

    public string AddNewRecordImageUrl { get; set; }
    public string RefreshImageUrl { get; set; }
  }

  public class GridEditFormSettings
  {
    internal GridEditFormSettings() { }

    public GridEditCommandColumn EditColumn { get; } = new GridEditCommandColumn();
  }

  public class DataKey : Hashtable
  {
    internal DataKey() { }
  }

  // The key values recorded while binding, kept in the grid's view state.
  public class GridDataKeyArray
  {
    readonly GridTableView view;

    internal GridDataKeyArray(GridTableView view) { this.view = view; }

    public DataKey this[int index]
    {
      get
      {
        object[] values = (object[])view.Owner.Keys[index];
        DataKey key = new DataKey();
        for (int i = 0; i < values.Length; i++)
          key[view.DataKeyNames[i]] = values[i];
        return key;
      }
    }
  }

  public class GridTableView
  {
    internal GridTableView(RadGrid owner)
    {
      Owner = owner;
      DataKeyValues = new GridDataKeyArray(this);
    }

    internal RadGrid Owner { get; }
    public string[] DataKeyNames { get; set; }
    public GridEditMode EditMode { get; set; }
    public GridCommandItemDisplay CommandItemDisplay { get; set; }
    public GridCommandItemSettings CommandItemSettings { get; } = new GridCommandItemSettings();
    public GridColumnCollection Columns { get; } = new GridColumnCollection();
    public GridEditFormSettings EditFormSettings { get; } = new GridEditFormSettings();
    public GridDataKeyArray DataKeyValues { get; }
  }

  public class RadGrid : CompositeDataBoundControl
  {
    bool bindPending;

    public RadGrid() { MasterTableView = new GridTableView(this); }

    /// <summary>
    /// AutoGenerateColumns, AllowSorting, GroupingEnabled, ShowStatusBar and EnableEmbeddedSkins
    /// are only stored in this stub. It makes no columns from the data and renders no sort links,
    /// grouping, status bar or skin, whereas RadGrid does when these are set.
    /// </summary>
    public bool AutoGenerateColumns { get; set; }
    public bool AllowSorting { get; set; }
    public bool GroupingEnabled { get; set; }
    public bool AllowAutomaticInserts { get; set; }
    public bool AllowAutomaticDeletes { get; set; }
    public bool AllowAutomaticUpdates { get; set; }
    public bool ShowStatusBar { get; set; }
    public bool EnableEmbeddedSkins { get; set; }
    public GridTableView MasterTableView { get; }

    public event GridItemEventHandler ItemCreated;
    public event GridItemEventHandler ItemDataBound;
    public event GridCommandEventHandler InsertCommand;
    public event GridCommandEventHandler UpdateCommand;
    public event GridCommandEventHandler DeleteCommand;
    public event GridNeedDataSourceEventHandler NeedDataSource;

    int EditIndex
    {
      get { return (int?)ViewState["EditIndex"] ?? -1; }
      set { ViewState["EditIndex"] = value; }
    }

    bool Inserting
    {
      get { return (bool?)ViewState["Inserting"] ?? false; }
      set { ViewState["Inserting"] = value; }
    }

    internal object[] Keys { get { return (object[])ViewState["Keys"]; } }

    protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

    // Binds in PreRender, after the page's own handlers (e.g. a tool pane's SyncChanges after Apply) ran.
    public void Rebind()
    {
      bindPending = true;
    }

    // Asks for data and builds the items from it. DataTable rows are bound through its DefaultView;
    // a string data source means no rows.
    void Bind()
    {
      bindPending = false;
      NeedDataSource?.Invoke(this, new GridNeedDataSourceEventArgs());
      object source = DataSource;
      IEnumerable data = source is string ? null : source is IListSource ? ((IListSource)source).GetList() : source as IEnumerable;
      ChildControlsCreated = true;
      ClearChildViewState();
      Controls.Clear();
      ViewState["Rows"] = CreateChildControls(data ?? new object[0], true);
      OnDataBound(EventArgs.Empty);
    }

    public override void DataBind()
    {
      Bind();
    }

    // Rebuilds the items from view state now, so ItemCreated comes before postback data and events.
    protected override void LoadViewState(object savedState)
    {
      base.LoadViewState(savedState);
      ChildControlsCreated = false;
      EnsureChildControls();
    }

    protected override void CreateChildControls()
    {
      Controls.Clear();
      if (ViewState["Rows"] != null)
        CreateChildControls(new object[(int)ViewState["Rows"]], false);
    }

    protected override void OnPreRender(EventArgs e)
    {
      if (bindPending || ViewState["Rows"] == null)
        Bind();
      base.OnPreRender(e);
    }

    protected override int CreateChildControls(IEnumerable dataSource, bool dataBinding)
    {
      GridTableView view = MasterTableView;
      int span = view.Columns.Count(c => c.Visible), editIndex = EditIndex, count = 0;
      ArrayList keys = new ArrayList();
      Table table = new Table { CellSpacing = 0, CellPadding = 3, GridLines = GridLines.Both, Width = Unit.Percentage(100) };
      Controls.Add(table);

      if (view.CommandItemDisplay == GridCommandItemDisplay.Top)
      {
        GridItem command = new GridItem(view, -1) { ID = "cmd" };
        TableCell cell = new TableCell { ColumnSpan = span };
        command.Cells.Add(cell);
        cell.Controls.Add(CreateButton(command, "InitInsertButton", "InitInsert", "Add new record", null, false));
        cell.Controls.Add(CreateButton(command, "RebindGridButton", "RebindGrid", "Refresh", null, false));
        AddItem(table, command, null, dataBinding);
      }

      GridItem header = new GridItem(view, -1) { ID = "hdr" };
      foreach (GridColumn column in view.Columns)
      {
        TableHeaderCell cell = new TableHeaderCell { Text = column.HeaderText ?? "&nbsp;", Visible = column.Visible };
        cell.MergeStyle(column.HeaderStyle);
        header.Cells.Add(cell);
      }
      AddItem(table, header, null, dataBinding);

      if (Inserting)
        AddItem(table, CreateForm(-1, span), dataBinding ? NewInsertItem() : null, dataBinding);

      foreach (object row in dataSource)
      {
        GridDataItem item = new GridDataItem(view, count) { ID = "r" + count };
        foreach (GridColumn column in view.Columns)
        {
          TableCell cell = new TableCell { Visible = column.Visible };
          cell.MergeStyle(column.ItemStyle);
          item.Cells.Add(cell);
          item.ColumnCells[column.Key] = cell;
          GridEditCommandColumn edit = column as GridEditCommandColumn;
          GridButtonColumn button = column as GridButtonColumn;
          if (edit != null)
            cell.Controls.Add(CreateButton(item, "EditButton", "Edit", "Edit", edit.ButtonType == GridButtonColumnType.ImageButton ? edit.EditImageUrl : null, false));
          else if (button != null)
            cell.Controls.Add(CreateButton(item, column.Key + "Button", button.CommandName, button.CommandName, null, false,
              string.IsNullOrEmpty(button.ConfirmText) ? null : "if (!confirm('" + HttpUtility.JavaScriptStringEncode(button.ConfirmText) + "')) return false;"));
        }
        AddItem(table, item, row, dataBinding);
        if (dataBinding)
          keys.Add(Array.ConvertAll(view.DataKeyNames ?? new string[0], name => DataBinder.Eval(row, name)));
        if (count == editIndex)
          AddItem(table, CreateForm(count, span), row, dataBinding);
        count++;
      }

      if (dataBinding)
      {
        ViewState["Keys"] = keys.ToArray();
        if (editIndex >= count)
          EditIndex = -1;
      }
      return count;
    }

    // ItemCreated before the item joins the tree; values, then ItemDataBound, once it tracks view state.
    void AddItem(Table table, GridItem item, object dataItem, bool dataBinding)
    {
      ItemCreated?.Invoke(this, new GridItemEventArgs(item));
      table.Rows.Add(item);
      if (!dataBinding)
        return;
      item.DataItem = dataItem;
      GridEditableItem editable = item as GridEditableItem;
      if (editable != null)
        foreach (GridEditableColumn column in MasterTableView.Columns.OfType<GridEditableColumn>())
          if (column.DataField != null)
            editable.Fill(column, DataBinder.Eval(dataItem, column.DataField));
      ItemDataBound?.Invoke(this, new GridItemEventArgs(item));
    }

    GridEditFormItem CreateForm(int itemIndex, int span)
    {
      GridEditFormItem form = new GridEditFormItem(MasterTableView, itemIndex) { ID = itemIndex < 0 ? "insert" : "edit" };
      TableCell outer = new TableCell { ColumnSpan = span };
      Table table = new Table();
      form.Cells.Add(outer);
      outer.Controls.Add(table);
      foreach (GridEditableColumn column in MasterTableView.Columns.OfType<GridEditableColumn>())
      {
        TableRow row = new TableRow();
        TableCell cell = new TableCell();
        row.Cells.Add(new TableCell { Text = column.HeaderText + ":" });
        row.Cells.Add(cell);
        table.Rows.Add(row);
        form.ColumnCells[column.Key] = cell;
        form.EditManager.Editors[column.Key] = column.CreateEditor(cell, column.Key + "Editor");
      }
      GridEditCommandColumn settings = MasterTableView.EditFormSettings.EditColumn;
      bool images = settings.ButtonType == GridButtonColumnType.ImageButton;
      TableRow last = new TableRow();
      TableCell buttons = new TableCell { ColumnSpan = 2 };
      last.Cells.Add(buttons);
      table.Rows.Add(last);
      buttons.Controls.Add(itemIndex < 0
        ? CreateButton(form, "PerformInsertButton", "PerformInsert", "Insert", images ? settings.InsertImageUrl : null, true)
        : CreateButton(form, "UpdateButton", "Update", "Update", null, true));
      buttons.Controls.Add(CreateButton(form, "CancelButton", "Cancel", "Cancel", images ? settings.CancelImageUrl : null, false));
      return form;
    }

    // The insert form's data item: one row of the columns' fields holding their DefaultInsertValue.
    DataRowView NewInsertItem()
    {
      DataTable table = new DataTable();
      foreach (GridEditableColumn column in MasterTableView.Columns.OfType<GridEditableColumn>())
        if (column.DataField != null && !table.Columns.Contains(column.DataField))
          table.Columns.Add(column.DataField);
      DataRow row = table.NewRow();
      foreach (GridEditableColumn column in MasterTableView.Columns.OfType<GridEditableColumn>())
        if (column.DataField != null && column.DefaultInsertValue != null)
          row[column.DataField] = column.DefaultInsertValue;
      table.Rows.Add(row);
      return table.DefaultView[0];
    }

    WebControl CreateButton(GridItem item, string id, string commandName, string text, string imageUrl, bool validates, string onClientClick = null)
    {
      IButtonControl button = string.IsNullOrEmpty(imageUrl)
        ? (IButtonControl)new Button { Text = text, OnClientClick = onClientClick }
        : new ImageButton { ImageUrl = imageUrl, AlternateText = text, ToolTip = text, OnClientClick = onClientClick };
      button.CommandName = commandName;
      button.CausesValidation = validates;
      button.Command += (sender, e) => OnItemCommand(item, e.CommandName);
      WebControl control = (WebControl)button;
      control.ID = id;
      return control;
    }

    // Mode changes and finished commands rebind in PreRender; a canceled command keeps the form as posted.
    void OnItemCommand(GridItem item, string commandName)
    {
      switch (commandName)
      {
        case "Edit":
          Inserting = false;
          EditIndex = item.ItemIndex;
          break;
        case "InitInsert":
          Inserting = true;
          EditIndex = -1;
          break;
        case "Cancel":
          Inserting = false;
          EditIndex = -1;
          break;
        case "PerformInsert":
        case "Update":
        case "Delete":
          if (commandName != "Delete" && !Page.IsValid)
            return;
          GridCommandEventArgs e = new GridCommandEventArgs(item, commandName);
          (commandName == "Delete" ? DeleteCommand : commandName == "Update" ? UpdateCommand : InsertCommand)?.Invoke(this, e);
          if (e.Canceled)
            return;
          if (commandName == "PerformInsert")
            Inserting = false;
          else if (commandName == "Update")
            EditIndex = -1;
          break;
      }
      bindPending = true;
    }
  }
}
