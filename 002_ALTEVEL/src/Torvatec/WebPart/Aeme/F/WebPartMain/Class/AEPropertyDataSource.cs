/*
 * Builds a web part editor in which a page editor keeps the navigation entries of a WebPartMain as
 * rows of a DataTable, edits them in a Telerik RadGrid and stores them as XML. OnInit builds the
 * controls and the table's columns. SyncChanges loads the stored XML into configDt, the grid binds
 * to configDt through GridNeedDataSource, and the insert, update and delete handlers change
 * configDt directly. The table travels between postbacks in view state, so grid edits are kept
 * until ApplyChanges writes the table, or pasted restore text, to the web part and, with elevated
 * privileges, to the root web's properties. Parent references are stored as row positions, so a
 * delete renumbers them.
 */
#region Using Directives

using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;

using Microsoft.SharePoint;
using Telerik.Web.UI;

using Torvatec.WebPart.Aeme.F.WebPartMain.Class;
using Torvatec.WebPart.Aeme.F.Class.Base;
using ALTEVEL.SharePoint.Core.AELog;

#endregion Using Directives


namespace Torvatec.WebPart.Aeme.F.WebPartMain.Class
{
  /// <summary>
  /// As an EditorPart, it is filled from WebPartToEdit in SyncChanges and writes back in
  /// ApplyChanges. Both methods act only when WebPartToEdit is a WebPartMain.
  /// </summary>
  internal class AEPropertyDataSource : EditorPart
  {
    #region Editor Property Controls
    /// <summary>
    /// Holds eleven data columns followed by an edit column and a delete column. It is bound to
    /// configDt and keyed by InternalName.
    /// </summary>
    protected Telerik.Web.UI.RadGrid grid;
    /// <summary>
    /// Working copy of the navigation configuration, with one row per entry and InternalName as
    /// primary key. It is replaced by the table from view state on postback and by the stored XML
    /// in SyncChanges. Each NavParent cell holds, as a string, the position of another row in this
    /// table.
    /// </summary>
    protected System.Data.DataTable configDt;

    /// <summary>
    /// Either the page's existing RadAjaxManager or one that OnInit creates when the page has none.
    /// It turns grid postbacks into partial updates.
    /// </summary>
    RadAjaxManager ajxManager;
    /// <summary>
    /// Result text of the last grid command in this request. It is not kept in view state, so it
    /// starts empty on every request.
    /// </summary>
    string gridMessage = string.Empty;

    protected AEUslLog uslLog;

    // Editor Property Global Controls
    protected AEPropertyCheckBox showBackButton;
    protected AEPropertyTextBox backButtonImage;
    protected AEPropertyCheckBox showCloseButton;
    protected AEPropertyTextBox closeButtonImage;
    protected AEPropertyDropDown navPosition;
    /// <summary>
    /// Filled and added to the controls only when WebPartToEdit is a WebPartMain.
    /// </summary>
    protected Literal globalConfigLink = new Literal();

    protected RadAjaxLoadingPanel ajaxLoadingPanel;

    /// <summary>
    /// Pasted configuration text. When it is not empty, ApplyChanges stores it instead of the
    /// grid's XML and then clears it.
    /// </summary>
    protected AEPropertyEditorTextBox restoreConfig;
    #endregion Editor Property Controls

    /// <summary>
    /// Edits PropertyGlobalConfigWebPartGuid of the edited web part. SyncChanges loads it and
    /// ApplyChanges writes it back.
    /// </summary>
    AEPropertyTextBox txtWebPartGuid;


    #region Interface Events
    /// <summary>
    /// Creates the child controls.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      // Because the controls are built in OnInit, the grid and its event handlers exist before
      // view state is loaded and before postback events are raised.
      base.CreateChildControls();

      Title = AEBaseCommon.GetSPResource("WebPartPropertyDataSource");

      WebPartMain webPart = WebPartToEdit as WebPartMain;
      // Logger used by SyncChanges and GridItemDataBound to record caught exceptions. configDt
      // gets its columns on the next call, before any view state replaces it.
      uslLog = new AEUslLog("Torvatec.WebPart.AEME.F");

      // Create Schema for Navigation Configuration
      CreateConfigSchema();

      #region Add Ajax Manager
      // A manager is created only when GetCurrent returns none. The new one is stored in
      // Page.Items under the RadAjaxManager type and added to this editor's own controls.
      ajxManager = RadAjaxManager.GetCurrent(Page);

      if (ajxManager == null)
      {
        ajxManager = new RadAjaxManager();
        ajxManager.ID = ID + "AjaxManager";
        ajxManager.EnableAJAX = true;
        // History points and page head updates are turned off for partial updates made through
        // this manager.
        ajxManager.EnableHistory = false;
        ajxManager.EnablePageHeadUpdate = false;
        Page.Items.Add(typeof(RadAjaxManager), ajxManager);
        Controls.Add(ajxManager);
      }
      #endregion Add Ajax Manager


      #region GuiId
      Label lblGuid = new Label();
      // The resource is a format string, and its {0} receives the edited web part's ID.
      lblGuid.Text = String.Format(AEBaseCommon.GetSPResource("WebPartPropertyWebPartGuiId"), webPart.ID);
      Controls.Add(lblGuid);
      #endregion GuiId


      #region GlobalConfig WebPartId
      txtWebPartGuid = new AEPropertyTextBox();
      txtWebPartGuid.AETitle = AEBaseCommon.GetSPResource("WebPartPropertyGlobalConfigWebPartIdTitle");
      txtWebPartGuid.AEDescription = AEBaseCommon.GetSPResource("WebPartPropertyGlobalConfigWebPartIdDescription");
      txtWebPartGuid.AEHelpUrl = "http://docs.example/org/Support/HelpDocu/Pages/AEME.F/GlobalConfigWebPartId.aspx";
      Controls.Add(txtWebPartGuid);
      #endregion GlobalConfig WebPartId


      #region Ajax Update Panel
      // A plain Panel that holds the heading and the grid. The AJAX setting further down targets
      // the grid itself, not this panel.
      Panel ajxUpdatePanel = new Panel();
      ajxUpdatePanel.ID = ID + "AjxUpdatePanel";
      Controls.Add(ajxUpdatePanel);

      ajxUpdatePanel.Controls.Add(new LiteralControl(String.Format("<h3>{0}</h3>", AEBaseCommon.GetSPResource("PropertyDataConfigTitle"))));
      #endregion Ajax Update PanelAjax Loaded Panel
                                                  
      #region DataSource Grid
      // Automatic inserts, updates and deletes are off, so the grid changes no data by itself. The
      // InsertCommand, UpdateCommand and DeleteCommand handlers wired below edit configDt instead.
      grid = new RadGrid
      {
        // Identification
        ID = ID + "DSgrid",

        // General grid configuration
        AutoGenerateColumns = false,
        AllowSorting = false,
        GroupingEnabled = false,

        // These property are the key elements to trigger declared commands
        AllowAutomaticInserts = false,
        AllowAutomaticDeletes = false,
        AllowAutomaticUpdates = false,
        
        ShowStatusBar = true
      };

      // Each item's DataKeyValues then carries its InternalName. The update and delete handlers
      // pass that value to Rows.Find on configDt.
      grid.MasterTableView.DataKeyNames = new string[] { "InternalName" }; 
      // Allows the Grid to have a gridview to add new editable rows
      grid.MasterTableView.EditMode = GridEditMode.EditForms;


      // Shows the command item above the grid, with the add-new and refresh buttons using these
      // layout images.
      grid.MasterTableView.CommandItemDisplay = GridCommandItemDisplay.Top;
      grid.MasterTableView.CommandItemSettings.AddNewRecordImageUrl = AEBaseCommon.GetRelativeLayoutImageRoot("grid_insert.gif");
      grid.MasterTableView.CommandItemSettings.RefreshImageUrl = AEBaseCommon.GetRelativeLayoutImageRoot("grid_refresh.gif");

      // The order of these calls is the column order of the grid and its edit form: data columns
      // first, then edit, then delete.
      GenerateColumns();
      GenerateEditColumn();
      GenerateDeleteColumn();

      // After binding, GridDataBound prints whatever message a command handler set during this
      // request.
      grid.DataBound += new EventHandler(GridDataBound);
      grid.MasterTableView.EditFormSettings.EditColumn.ButtonType = GridButtonColumnType.PushButton;
      grid.MasterTableView.EditFormSettings.EditColumn.CancelImageUrl = AEBaseCommon.GetRelativeLayoutImageRoot("grid_delete.gif");
      grid.MasterTableView.EditFormSettings.EditColumn.InsertImageUrl = AEBaseCommon.GetRelativeLayoutImageRoot("grid_insert.gif");


      // ItemCreated runs each time items are rebuilt, including on postback, so the edit form's
      // validators and dropdown handlers are attached again on every request. ItemDataBound fills
      // the dropdowns and display texts only when data is bound.
      grid.ItemCreated += new GridItemEventHandler(GridItemCreated);
      grid.ItemDataBound += new GridItemEventHandler(GridItemDataBound);
      grid.InsertCommand += new GridCommandEventHandler(GridInsertCommand);
      grid.UpdateCommand += new GridCommandEventHandler(GridUpdateCommand);
      grid.DeleteCommand += new GridCommandEventHandler(GridDeleteCommand);
      // NeedDataSource supplies configDt whenever the grid needs data, for example after the
      // Rebind in ApplyChanges.
      grid.NeedDataSource += new GridNeedDataSourceEventHandler(GridNeedDataSource);



      // With Transparency 0 the panel is fully opaque. InitialDelayTime delays its display by 100
      // milliseconds, so short requests can finish before it appears.
      ajaxLoadingPanel = new RadAjaxLoadingPanel()
      {
        ID = ID + "ConfigDSLoadingPanel",
        InitialDelayTime = 100,
        IsSticky = false,
        HorizontalAlign = HorizontalAlign.Center,
        BackgroundPosition = AjaxLoadingPanelBackgroundPosition.Center,
        Transparency = 0 //Transparency in percentage
      };

      Controls.Add(ajaxLoadingPanel);


      ajxUpdatePanel.Controls.Add(grid);


      // A request raised by the grid updates only the grid, and ajaxLoadingPanel is shown over it
      // while the request runs.
      ajxManager.AjaxSettings.AddAjaxSetting(grid, grid, ajaxLoadingPanel);
      #endregion DataSource Grid



      #region Global Settings
      // Multi-line input whose text, when present, overrides the grid's XML in ApplyChanges.
      restoreConfig = new AEPropertyEditorTextBox();
      restoreConfig.AETitle = AEBaseCommon.GetSPResource("WebPartMainPropertyControlRestoreConfigTitle");
      restoreConfig.AEDescription = AEBaseCommon.GetSPResource("WebPartMainPropertyControlRestoreConfigDescription");
      restoreConfig.AEHelpUrl = "http://docs.example/org/Support/HelpDocu/Pages/AEME.F/RestoreDataConfig.aspx";
      Controls.Add(restoreConfig);


      Literal header = new Literal();
      header.Text = AEBaseCommon.GetSPResource("WebPartMainPropertyControlGlobalSiteAccessTitle");

      Controls.Add(header);


      if (webPart != null)
      {
        // Builds a link to the site's SubNavigationUrlSysTailoring page that opens in a new
        // window. The query string puts the web part ID under the RequestUrlWebPartSourceId key
        // and adds isDlg=1. For example, an ID g_1 gives ?key=g_1&isDlg=1, where key is the value
        // of RequestUrlWebPartSourceId.
        globalConfigLink.Text = @"<a href=""" +
          String.Format("{0}{1}?{2}={3}&isDlg=1",
            SPContext.Current.Site.MakeFullUrl(SPContext.Current.Site.ServerRelativeUrl),
            WebPartMain.SubNavigationUrlSysTailoring,
            WebPartMain.RequestUrlWebPartSourceId,
            webPart.ID) +
          @""" target=""_blank"">" + AEBaseCommon.GetSPResource("WebPartMainPropertyControlGlobalConfTestLink") + "</a></br></br>";

        Controls.Add(globalConfigLink);
      }
      #endregion Global Settings

      // The panel is not visible, so the back button, close button and navigation position
      // controls inside it are built but not rendered.
      Panel groupingPanel = new Panel();
      groupingPanel.GroupingText = AEBaseCommon.GetSPResource("WebPartMainPropertyControlGroupTitle");
      groupingPanel.Visible = false;
      Controls.Add(groupingPanel);

      #region Back/Close Button
      // ShowBackButton
      showBackButton = new AEPropertyCheckBox();
      showBackButton.AETitle = AEBaseCommon.GetSPResource("WebPartMainPropertyControlShowBackTitle");
      showBackButton.AEDescription = AEBaseCommon.GetSPResource("WebPartMainPropertyControlShowBackDescription");
      groupingPanel.Controls.Add(showBackButton);


      //BackButtonImage
      backButtonImage = new AEPropertyTextBox();
      backButtonImage.ID = "CtrlbackButtonImage";
      backButtonImage.AETitle = AEBaseCommon.GetSPResource("WebPartMainPropertyControlImageBackTitle");
      backButtonImage.AEDescription = AEBaseCommon.GetSPResource("WebPartMainPropertyControlImageBackDescription");
      backButtonImage.AEValidatorRegex = "^http://.*|^https://.*|^/.*";
      backButtonImage.AEValidatorMessage = String.Format("</br><span style='color:red'>{0}</span>", AEBaseCommon.GetSPResource("WebPartMainPropertyDSDestinationUrlExpresValidation"));
      groupingPanel.Controls.Add(backButtonImage);

      // ShowCloseButton
      showCloseButton = new AEPropertyCheckBox();
      showCloseButton.AETitle = AEBaseCommon.GetSPResource("WebPartMainPropertyControlShowCloseTitle");
      showCloseButton.AEDescription = AEBaseCommon.GetSPResource("WebPartMainPropertyControlShowCloseDescription");
      groupingPanel.Controls.Add(showCloseButton);


      //CloseButtonImage
      closeButtonImage = new AEPropertyTextBox();
      closeButtonImage.ID = ID + "CtrlcloseButtonImage";
      closeButtonImage.AETitle = AEBaseCommon.GetSPResource("WebPartMainPropertyControlImageCloseTitle");
      closeButtonImage.AEDescription = AEBaseCommon.GetSPResource("WebPartMainPropertyControlImageCloseDescription");
      closeButtonImage.AEValidatorRegex = "^http://.*|^https://.*|^/.*";
      closeButtonImage.AEValidatorMessage = String.Format("</br><span style='color:red'>{0}</span>", AEBaseCommon.GetSPResource("WebPartMainPropertyDSDestinationUrlExpresValidation"));
      groupingPanel.Controls.Add(closeButtonImage);
      #endregion Back/Close Button


      #region NavigationPosition
      // NavigationsPosition
      navPosition = new AEPropertyDropDown();
      navPosition.ID = ID + "CtrlnavPosition";
      navPosition.AETitle = AEBaseCommon.GetSPResource("WebPartMainPropertyControlNavTypeTitle");

      // Top and Tile are the item values; the displayed texts come from resources.
      List<DropDownListItem> navListItems = new List<DropDownListItem>();
      navListItems.Add(new DropDownListItem(AEBaseCommon.GetSPResource("WebPartMainPropertyControlNavTypePosTop"), "Top"));
      navListItems.Add(new DropDownListItem(AEBaseCommon.GetSPResource("WebPartMainPropertyControlNavTypePosTile"), "Tile"));
      navPosition.AEListItems = navListItems;
      groupingPanel.Controls.Add(navPosition);
      #endregion NavigationPosition


      // Marks the controls as built, so the EnsureChildControls call in ApplyChanges does not run
      // CreateChildControls and add everything a second time.
      ChildControlsCreated = true;
    }
    #endregion Interface Events


    #region Events
    /// <summary>
    /// Reads the array written by SaveViewState: index 0 is the base state and index 1 is the
    /// configuration table. Replacing the configDt created in OnInit is what carries grid edits
    /// from one postback to the next until ApplyChanges.
    /// </summary>
    protected override void LoadViewState(object savedState)
    {
      if (savedState != null)
      {
        object[] myState = (object[])savedState;
        base.LoadViewState(myState[0]);
        configDt = (DataTable)myState[1];
      }
    }


    protected override void OnPreRender(EventArgs e)
    {
      // Sets a fixed 400-pixel width and a bottom margin on every render.
      grid.Width = new Unit(400, UnitType.Pixel);
      grid.Attributes.Add("style", "margin-bottom: 10px");

      grid.EnableEmbeddedSkins = true;
    }


    protected override object SaveViewState()
    {
      // Only indexes 0 and 1 are filled, and LoadViewState reads only those two. Storing the whole
      // DataTable makes view state grow with the number of entries.
      object[] myState = new object[3];
      myState[0] = base.SaveViewState();
      myState[1] = configDt;
      return myState;
    }
    #endregion Events


    #region Grid Definition
    /// <summary>
    /// Creates the columns of the navigation configuration table if they are missing.
    /// </summary>
    protected void CreateConfigSchema()
    {
      // Runs in OnInit on a null table and again in SyncChanges on a table read from XML. Columns
      // that already exist keep their type and position, and missing ones are appended.
      if (configDt == null)
      {
        // Named as the stored XML names its rows, since an unnamed table cannot be written as XML.
        configDt = new DataTable("Navigation");
      }

      // For a new table, these Add calls fix the column positions that the positional Rows.Add in
      // GridInsertCommand relies on: Title, Enabled, NavLevel, NavType, NavParent, Link,
      // Description, ImageUrl, Order, LaunchMode, InternalName.
      if (configDt.Columns["Title"] == null)
      {
        configDt.Columns.Add("Title", typeof(string));
      }
      if (configDt.Columns["Enabled"] == null)
      {
        configDt.Columns.Add("Enabled", typeof(bool));
      }
      if (configDt.Columns["NavLevel"] == null)
      {
        configDt.Columns.Add("NavLevel", typeof(string));
      }
      if (configDt.Columns["NavType"] == null)
      {
        configDt.Columns.Add("NavType", typeof(string));
      }
      if (configDt.Columns["NavParent"] == null)
      {
        configDt.Columns.Add("NavParent", typeof(string));
      }
      if (configDt.Columns["Link"] == null)
      {
        configDt.Columns.Add("Link", typeof(string));
      }
      if (configDt.Columns["Description"] == null)
      {
        configDt.Columns.Add("Description", typeof(string));
      }
      if (configDt.Columns["ImageUrl"] == null)
      {
        configDt.Columns.Add("ImageUrl", typeof(string));
      }
      // Order is an int column only when it is created here. A table read from XML written without
      // a schema already has it as an inferred string column, and this check leaves that column
      // unchanged. A column that is null in every stored row is absent from that XML and is
      // appended here with its declared type.
      if (configDt.Columns["Order"] == null)
      {
        configDt.Columns.Add("Order", typeof(int));
      }
      if (configDt.Columns["LaunchMode"] == null)
      {
        configDt.Columns.Add("LaunchMode", typeof(string));
      }
      if (configDt.Columns["InternalName"] == null)
      {
        configDt.Columns.Add("InternalName", typeof(string));
      }

      // Makes InternalName the primary key. Rows.Find in the update and delete handlers searches
      // it, and adding a duplicate raises ConstraintException, which the insert and update
      // handlers turn into a message. Setting the key on loaded rows that hold a duplicate or
      // missing InternalName throws, and SyncChanges logs that.
      configDt.PrimaryKey = new DataColumn[] { configDt.Columns["InternalName"] };
    }


    /// <summary>
    /// Adds the data columns to the grid.
    /// </summary>
    protected void GenerateColumns()
    {
      #region Internal Name
      // InternalName is the grid's data key. GridItemCreated gives its text editor a required
      // validator, and the command handlers read that editor.
      GridBoundColumn internalNameColumn = new GridBoundColumn
      {
        HeaderText = AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnInternalName"),
        SortExpression = "InternalName",
        DataField = "InternalName",
        UniqueName = "InternalName",
        ColumnEditorID = "columnTitleEditorID",
        ForceExtractValue = GridForceExtractValues.Always
      };
      internalNameColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      internalNameColumn.HeaderStyle.VerticalAlign = VerticalAlign.Top;
      grid.MasterTableView.Columns.Add(internalNameColumn);
      #endregion Internal Name


      #region Title
      GridBoundColumn titleColumn = new GridBoundColumn
      {
        HeaderText = AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnTitle"),
        SortExpression = "Title",
        DataField = "Title",
        UniqueName = "Title",
        ColumnEditorID = "columnTitleEditorID",
        ForceExtractValue = GridForceExtractValues.Always
      };
      titleColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      titleColumn.HeaderStyle.VerticalAlign = VerticalAlign.Top;
      grid.MasterTableView.Columns.Add(titleColumn);
      #endregion Title


      #region Enabled
      // true.ToString() gives "True", so the Enabled box of a new entry starts checked.
      GridCheckBoxColumn enabledColumn = new GridCheckBoxColumn
      {
        HeaderText = AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnEnabled"),
        DefaultInsertValue = true.ToString(),
        SortExpression = "Enabled",
        DataField = "Enabled",
        UniqueName = "Enabled",
        ColumnEditorID = "columnEnabledEditorID",
        ForceExtractValue = GridForceExtractValues.Always
      };
      enabledColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      enabledColumn.HeaderStyle.VerticalAlign = VerticalAlign.Top;
      grid.MasterTableView.Columns.Add(enabledColumn);
      #endregion Enabled


      #region Level
      // Dropdown columns get no list source here. GridItemDataBound inserts their items and
      // selects the stored value when an item is in edit mode.
      GridDropDownColumn navLevelColumn = new GridDropDownColumn
      {
        Visible = true,
        HeaderText = AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnNavLevel"),
        SortExpression = "NavLevel",
        DataField = "NavLevel",
        UniqueName = "NavLevel",
        ColumnEditorID = "columnNavLevelEditorID",
        ForceExtractValue = GridForceExtractValues.Always,
        DropDownControlType = GridDropDownColumnControlType.DropDownList
      };
      navLevelColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      navLevelColumn.HeaderStyle.VerticalAlign = VerticalAlign.Top;
      grid.MasterTableView.Columns.Add(navLevelColumn);
      #endregion Level


      #region Parent
      // The stored value is a row position in configDt. GridItemDataBound shows the InternalName
      // of that row in its place.
      GridDropDownColumn navParentColumn = new GridDropDownColumn
      {
        Visible = true,
        HeaderText = AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnNavParent"),
        SortExpression = "NavParent",
        DataField = "NavParent",
        UniqueName = "NavParent",
        ColumnEditorID = "columnNavParentEditorID",
        ForceExtractValue = GridForceExtractValues.Always,
        DropDownControlType = GridDropDownColumnControlType.DropDownList
      };
      navParentColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      navParentColumn.HeaderStyle.VerticalAlign = VerticalAlign.Top;
      grid.MasterTableView.Columns.Add(navParentColumn);
      #endregion Parent


      #region Type
      // Hidden from the grid's list. Its editor is still fetched from the edit form by
      // GridItemCreated, the type handler and the command handlers.
      GridDropDownColumn navTypeColumn = new GridDropDownColumn
      {
        Visible = false,
        HeaderText = AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnNavType"),
        SortExpression = "NavType",
        DataField = "NavType",
        UniqueName = "NavType",
        ColumnEditorID = "columnNavTypeEditorID",
        ForceExtractValue = GridForceExtractValues.Always,
        DropDownControlType = GridDropDownColumnControlType.DropDownList
      };
      navTypeColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      navTypeColumn.HeaderStyle.VerticalAlign = VerticalAlign.Top;
      grid.MasterTableView.Columns.Add(navTypeColumn);
      #endregion Type


      #region LaunchMode
      GridDropDownColumn launchModeColumn = new GridDropDownColumn
      {
        Visible = false,
        HeaderText = AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnLaunchMode"),
        FooterText = AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnLaunchModeDescription"),
        SortExpression = "LaunchMode",
        DataField = "LaunchMode",
        UniqueName = "LaunchMode",
        ColumnEditorID = "columnEnabledEditorID",
        ForceExtractValue = GridForceExtractValues.Always,
        DropDownControlType = GridDropDownColumnControlType.DropDownList
      };
      launchModeColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      launchModeColumn.HeaderStyle.VerticalAlign = VerticalAlign.Top;
      grid.MasterTableView.Columns.Add(launchModeColumn);
      #endregion LaunchMode


      #region Link
      GridBoundColumn linkColumn = new GridBoundColumn
      {
        Visible = false,
        HeaderText = AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnLink"),
        SortExpression = "Link",
        DataField = "Link",
        UniqueName = "Link",
        ColumnEditorID = "columnLinkEditorID",
        ForceExtractValue = GridForceExtractValues.Always
      };
      linkColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      linkColumn.HeaderStyle.VerticalAlign = VerticalAlign.Top;
      grid.MasterTableView.Columns.Add(linkColumn);
      #endregion Link


      #region Description
      GridBoundColumn descriptionColumn = new GridBoundColumn
      {
        Visible = false,
        HeaderText = AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnDescription"),
        SortExpression = "Description",
        DataField = "Description",
        UniqueName = "Description",
        ColumnEditorID = "columnDescriptionEditorID",
        ForceExtractValue = GridForceExtractValues.Always
      };
      descriptionColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      descriptionColumn.HeaderStyle.VerticalAlign = VerticalAlign.Top;
      grid.MasterTableView.Columns.Add(descriptionColumn);
      #endregion Description


      #region ImageUrl
      GridBoundColumn imageUrlColumn = new GridBoundColumn
      {
        Visible = false,
        HeaderText = AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnImageUrl"),
        SortExpression = "ImageUrl",
        DataField = "ImageUrl",
        UniqueName = "ImageUrl",
        ColumnEditorID = "columnImageUrlEditorID",
        ForceExtractValue = GridForceExtractValues.Always
      };
      imageUrlColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      imageUrlColumn.HeaderStyle.VerticalAlign = VerticalAlign.Top;
      grid.MasterTableView.Columns.Add(imageUrlColumn);
      #endregion ImageUrl


      #region Order
      // "1" prefills new entries. When the row is written, the edit form's text is converted to
      // the Order column's type.
      GridBoundColumn orderColumn = new GridBoundColumn
      {
        Visible = false,
        HeaderText = AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnOrder"),
        SortExpression = "Order",
        DataField = "Order",
        UniqueName = "Order",
        ColumnEditorID = "columnOrderEditorID",
        ForceExtractValue = GridForceExtractValues.Always,
        DefaultInsertValue = "1"
      };
      orderColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Left;
      orderColumn.HeaderStyle.VerticalAlign = VerticalAlign.Top;
      grid.MasterTableView.Columns.Add(orderColumn);
      #endregion Order
    }


    /// <summary>
    /// Adds the edit button column to the grid.
    /// </summary>
    protected void GenerateEditColumn()
    {
      // Clicking its image opens the row in the edit form set by GridEditMode.EditForms, whose
      // editors the update handler reads.
      GridEditCommandColumn editColumn = new GridEditCommandColumn();
      editColumn.ButtonType = GridButtonColumnType.ImageButton;
      editColumn.EditImageUrl = AEBaseCommon.GetRelativeLayoutImageRoot("grid_edit.gif");
      editColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
      grid.MasterTableView.Columns.Add(editColumn);
    }


    /// <summary>
    /// Adds the delete button column with confirmation to the grid.
    /// </summary>
    protected void GenerateDeleteColumn()
    {
      // CommandName Delete makes the grid raise DeleteCommand, handled by GridDeleteCommand, after
      // the user confirms in a RadWindow dialog.
      GridButtonColumn deleteColumn = new GridButtonColumn();
      deleteColumn.ConfirmText = AEBaseCommon.GetSPResource("WebPartMainPropertyGridDeleteConfirmText");
      deleteColumn.ConfirmDialogType = GridConfirmDialogType.RadWindow;
      deleteColumn.ConfirmTitle = AEBaseCommon.GetSPResource("WebPartMainPropertyGridDeleteCommandName");
      deleteColumn.ButtonType = GridButtonColumnType.ImageButton;
      deleteColumn.CommandName = "Delete";
      deleteColumn.UniqueName = "Delete";
      deleteColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
      grid.MasterTableView.Columns.Add(deleteColumn);
    }
    #endregion Grid Definition


    /// <summary>
    /// Writes the navigation configuration of the grid, or the configuration to restore,
    /// to the web part and to the site properties.
    /// </summary>
    /// <returns>Always true.</returns>
    public override bool ApplyChanges()
    {
      // Makes sure restoreConfig, txtWebPartGuid and grid exist. Because OnInit set
      // ChildControlsCreated, this does not build them again.
      EnsureChildControls();

      if (WebPartToEdit is WebPartMain)
      {
        WebPartMain webPart = (WebPartMain)WebPartToEdit;
        // The web part ID is passed to AEProperties as the suffix of this part's entry among the
        // root web's properties.
        string suffixId = webPart.ID;


        MemoryStream ms = new MemoryStream();
        try
        {
          // WriteXml with no mode writes only the rows, without a schema, so SyncChanges later
          // reads the data back with inferred string columns. The stream is rewound so that
          // ReadToEnd starts at the first byte.
          this.configDt.WriteXml(ms);
          ms.Position = 0;
          StreamReader str = new StreamReader(ms);
          string xmlFromGrid = str.ReadToEnd();


          // Restore text takes precedence over the grid. A non-empty restoreConfig replaces the
          // property, and the grid XML is not stored in this apply.
          if (!string.IsNullOrEmpty(restoreConfig.AEText))
          {
            webPart.PropertyDataSource = restoreConfig.AEText;
          }
          else
          {
            webPart.PropertyDataSource = xmlFromGrid;  
          }
          

          
          // Writing the root web's properties runs with elevated privileges, through a site opened
          // inside the elevated code, so that editors without rights on the root web can still
          // save. The site property for this web part's ID is removed first and then written again
          // with either the restore text or the grid XML.
          SPSecurity.RunWithElevatedPrivileges(delegate ()
          {
            using (SPSite elevatedSite = new SPSite(SPContext.Current.Site.Url))
            {
              AEProperties.Remove(elevatedSite.RootWeb, AEProperties.PropertyKey.DataSourceConfig, suffixId);

              if (!string.IsNullOrEmpty(restoreConfig.AEText))
              {
                AEProperties.Save(elevatedSite.RootWeb, AEProperties.PropertyKey.DataSourceConfig, suffixId, restoreConfig.AEText);
                // This return leaves only the anonymous delegate, not ApplyChanges. It skips
                // saving the grid XML, and execution continues after RunWithElevatedPrivileges.
                return;
              }

              AEProperties.Save(elevatedSite.RootWeb, AEProperties.PropertyKey.DataSourceConfig, suffixId, xmlFromGrid);
            }
          });
        }
        finally
        {
          if (ms != null)
            ms.Dispose();
        }

        // Written after the try block, so it is skipped when writing the XML or the site property
        // throws.
        webPart.PropertyGlobalConfigWebPartGuid = txtWebPartGuid.AEValue;

        // Cleared so the next apply stores the grid again unless new text is pasted.
        restoreConfig.AEText = string.Empty;

        // Clearing DataSource and calling Rebind makes the grid raise NeedDataSource and bind
        // configDt anew.
        grid.DataSource = null;
        grid.Rebind();
      }

      // Returns true even when WebPartToEdit is not a WebPartMain and nothing was written.
      return true;
    }

    /// <summary>
    /// This method is called when the editor part is opened to load the SharePoint grid with the latest saved parameter.
    /// </summary>
    public override void SyncChanges()
    {
      // Replaces configDt with the stored table, so grid edits not yet applied are lost whenever
      // this runs.
      if (WebPartToEdit is WebPartMain)
      {
        WebPartMain webPart = (WebPartMain)WebPartToEdit;


        #region Grid Config
        // Load navigation config data
        // The global web part ID is loaded first, so a missing or invalid data source leaves it in
        // place for the next apply.
        this.txtWebPartGuid.AEValue = webPart.PropertyGlobalConfigWebPartGuid;
        try
        {
          // If PropertyDataSource is null, GetBytes throws and the catch logs it.
          byte[] gridConfigObj = Encoding.UTF8.GetBytes(webPart.PropertyDataSource);

          using (MemoryStream ms = new MemoryStream(gridConfigObj))
          {
            using (DataSet ds = new DataSet())
            {
              // ReadXml infers tables from the XML, and the first one becomes configDt. An empty
              // or malformed string makes it throw, and configDt then keeps its previous table.
              ds.ReadXml(ms);
              if (ds.Tables.Count > 0)
              {
                this.configDt = ds.Tables[0];
                // Adds any columns missing from the inferred table and sets the InternalName key,
                // so the grid handlers can rely on every column existing.
                CreateConfigSchema();
              }
            }
          }
        }
        catch (Exception ex)
        {
          // Failures are only logged, and the editor keeps working with whatever table it already
          // had.
          uslLog.WriteException("SyncChanges Properties", ex);
        }
        #endregion Grid Config
      }
    }



    #region Grid Events
    #region GridNeedDataSource
    /// <summary>
    /// Supplies the working table whenever the grid rebinds. The command handlers therefore change
    /// only configDt and let the next bind show the result.
    /// </summary>
    protected void GridNeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
      if (configDt == null)
      {
        // With no table, an empty string, which has no items, is bound instead.
        grid.DataSource = string.Empty;
        return;
      }
      else
      {
        grid.DataSource = configDt;
      }
    }
    #endregion GridNeedDataSource



    #region GridItemCreated
    protected void GridItemCreated(object sender, GridItemEventArgs e)
    {
      // GridDataItem derives from GridEditableItem, so plain data rows are filtered out first and
      // only the edit form reaches the next branch.
      if (e.Item is GridDataItem)
      {
        return;
      }
      else if (e.Item is GridEditableItem && e.Item.IsInEditMode)
      {
        #region Adding ReqVal for Title / URL / Order
        // Validators, help icons and dropdown handlers are added each time the edit form is
        // created, including on postbacks, because controls added in code are not recreated by the
        // page.
        GridEditableItem editItem = e.Item as GridEditableItem;

        #region Internal Name
        GridTextBoxColumnEditor columnInternalName = (GridTextBoxColumnEditor)editItem.EditManager.GetColumnEditor("InternalName");
        // The editor's text box sits directly in its table cell, so Parent is that cell.
        // Validators and icons are appended after the box.
        TableCell cellInternalName = (TableCell)columnInternalName.TextBoxControl.Parent;

        // RequiredFieldValidator
        RequiredFieldValidator validatorInternalName = new RequiredFieldValidator();
        // These fixed IDs are unique within the edit form's naming container.
        validatorInternalName.ID = "CtrlValidationConfigInternalName";
        validatorInternalName.ControlToValidate = columnInternalName.TextBoxControl.ID;
        validatorInternalName.Display = ValidatorDisplay.Dynamic;
        validatorInternalName.ErrorMessage = String.Format("</br><span style='color:red'>{0}</span>", AEBaseCommon.GetSPResource("WebPartMainPropertyDSReqValGen"));

        cellInternalName.Controls.Add(validatorInternalName);
        #endregion Internal Name


        #region Title
        GridTextBoxColumnEditor columnTitle = (GridTextBoxColumnEditor)editItem.EditManager.GetColumnEditor("Title");
        TableCell cellTitle = (TableCell)columnTitle.TextBoxControl.Parent;

        // RequiredFieldValidator
        RequiredFieldValidator validatorTitle = new RequiredFieldValidator();
        validatorTitle.ID = "CtrlValidationConfigName";
        validatorTitle.ControlToValidate = columnTitle.TextBoxControl.ID;
        validatorTitle.Display = ValidatorDisplay.Dynamic;
        validatorTitle.ErrorMessage = String.Format("</br><span style='color:red'>{0}</span>", AEBaseCommon.GetSPResource("WebPartMainPropertyDSReqValGen"));

        cellTitle.Controls.Add(validatorTitle);
        #endregion Title


        #region URL
        GridTextBoxColumnEditor columnDestinationUrl = (GridTextBoxColumnEditor)editItem.EditManager.GetColumnEditor("Link");
        TableCell cellDestinationUrl = (TableCell)columnDestinationUrl.TextBoxControl.Parent;

        // Only internal URLs
        RegularExpressionValidator expressionValidatorDestinationUrl = new RegularExpressionValidator();
        expressionValidatorDestinationUrl.ID = "CtrlValidationDestinationUrl";
        expressionValidatorDestinationUrl.ControlToValidate = columnDestinationUrl.TextBoxControl.ID;
        expressionValidatorDestinationUrl.Display = ValidatorDisplay.Dynamic;
        // Accepts http or https addresses, root-relative paths and UNC paths, the same forms the
        // redirects navigate to.
        expressionValidatorDestinationUrl.ValidationExpression = ALTEVEL.SharePoint.Core.AEUtilities.AECommonOps.LinkExpression;
        expressionValidatorDestinationUrl.ErrorMessage = String.Format("</br><span style='color:red'>{0}</span>", AEBaseCommon.GetSPResource("WebPartMainPropertyDSDestinationUrlExpresValidation"));
        cellDestinationUrl.Controls.Add(expressionValidatorDestinationUrl);
        #endregion URL


        #region ImageUrl
        GridTextBoxColumnEditor columnImageUrl = (GridTextBoxColumnEditor)editItem.EditManager.GetColumnEditor("ImageUrl");
        TableCell cellImageUrl = (TableCell)columnImageUrl.TextBoxControl.Parent;

        // Only internal URLs
        RegularExpressionValidator expressionValidatorImageUrl = new RegularExpressionValidator();
        expressionValidatorImageUrl.ID = "CtrlValidationImageUrl";
        expressionValidatorImageUrl.ControlToValidate = columnImageUrl.TextBoxControl.ID;
        expressionValidatorImageUrl.Display = ValidatorDisplay.Dynamic;
        expressionValidatorImageUrl.ValidationExpression = "^http://.*|^https://.*|^/.*";
        expressionValidatorImageUrl.ErrorMessage = String.Format("</br><span style='color:red'>{0}</span>", AEBaseCommon.GetSPResource("WebPartMainPropertyDSDestinationUrlExpresValidation"));
        cellImageUrl.Controls.Add(expressionValidatorImageUrl);
        #endregion ImageUrl


        #region Order
        GridTextBoxColumnEditor columnOrder = (GridTextBoxColumnEditor)editItem.EditManager.GetColumnEditor("Order");
        TableCell cellOrder = (TableCell)columnOrder.TextBoxControl.Parent;

        // Regular Expression Validator
        RegularExpressionValidator expressionValidatorOrder = new RegularExpressionValidator();
        expressionValidatorOrder.ID = "CtrlValidationOrder";
        expressionValidatorOrder.ControlToValidate = columnOrder.TextBoxControl.ID;
        expressionValidatorOrder.Display = ValidatorDisplay.Dynamic;
        // ASP.NET requires the match to cover the whole input, so only digits pass: 12 is
        // accepted, while 12a and -1 are rejected. Empty input skips this check, which is why the
        // required validator follows.
        expressionValidatorOrder.ValidationExpression = "^\\d+";
        expressionValidatorOrder.ErrorMessage = String.Format("</br><span style='color:red'>{0}</span>", AEBaseCommon.GetSPResource("WebPartMainPropertyDSOrderExpresValidation"));
        cellOrder.Controls.Add(expressionValidatorOrder);

        // RequiredFieldValidator
        RequiredFieldValidator validatorOrder = new RequiredFieldValidator();
        validatorOrder.ControlToValidate = columnOrder.TextBoxControl.ID;
        validatorOrder.Display = ValidatorDisplay.Dynamic;
        validatorOrder.ErrorMessage = String.Format("</br><span style='color:red'>{0}</span>", AEBaseCommon.GetSPResource("WebPartMainPropertyDSReqValGen"));

        cellOrder.Controls.Add(validatorOrder);
        #endregion Order
        #endregion Adding ReqVal for Title / URL / Order

        #region Adding Help Icons

        cellInternalName.Controls.Add(AEBasePropertyControls.GetHelpIcon(AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnInternalName"), "http://docs.example/org/Support/HelpDocu/Pages/AEME.F/DataSourceConfigInternalName.aspx"));
        cellTitle.Controls.Add(AEBasePropertyControls.GetHelpIcon(AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnTitle"), "http://docs.example/org/Support/HelpDocu/Pages/AEME.F/DataSourceConfigTitle.aspx"));
        cellDestinationUrl.Controls.Add(AEBasePropertyControls.GetHelpIcon(AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnLink"), "http://docs.example/org/Support/HelpDocu/Pages/AEME.F/DataSourceConfigTargetUrl.aspx"));
        cellOrder.Controls.Add(AEBasePropertyControls.GetHelpIcon(AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnOrder"), "http://docs.example/org/Support/HelpDocu/Pages/AEME.F/DataSourceConfigOrder.aspx"));
        cellImageUrl.Controls.Add(AEBasePropertyControls.GetHelpIcon(AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnImageUrl"), "http://docs.example/org/Support/HelpDocu/Pages/AEME.F/DataSourceConfigImageUrl.aspx"));
        #endregion Adding Help Icons


        #region Nieveau & Type
        // In the edit form, the dropdown is the first control of the NavLevel cell. AutoPostBack
        // with this handler lets a level change post back and toggle the parent row.
        DropDownList navLevelControl = (DropDownList)editItem["NavLevel"].Controls[0];
        navLevelControl.AutoPostBack = true;
        navLevelControl.SelectedIndexChanged += new EventHandler(NavLevel_SelectedIndexChanged);
        TableCell cellNavLevel = (TableCell)navLevelControl.Parent;
        cellNavLevel.Controls.Add(AEBasePropertyControls.GetHelpIcon(AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnNavLevel"), "http://docs.example/org/Support/HelpDocu/Pages/AEME.F/DataSourceConfigNavLevel.aspx"));


        // A type change posts back to NavType_SelectedIndexChanged, which toggles the Link and
        // LaunchMode rows.
        DropDownList typeControl = (DropDownList)editItem["NavType"].Controls[0];
        typeControl.AutoPostBack = true;
        typeControl.SelectedIndexChanged += new EventHandler(NavType_SelectedIndexChanged);
        TableCell cellNavType = (TableCell)typeControl.Parent;
        cellNavType.Controls.Add(AEBasePropertyControls.GetHelpIcon(AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnNavType"), "http://docs.example/org/Support/HelpDocu/Pages/AEME.F/DataSourceConfigNavType.aspx"));

        GridTextBoxColumnEditor columnDescription = (GridTextBoxColumnEditor)editItem.EditManager.GetColumnEditor("Description");
        TableCell cellDescription = (TableCell)columnDescription.TextBoxControl.Parent;
        cellDescription.Controls.Add(AEBasePropertyControls.GetHelpIcon(AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnDescription"), "http://docs.example/org/Support/HelpDocu/Pages/AEME.F/DataSourceConfigDescription.aspx"));
        #endregion Nieveau & Type
      }
    }


    private void NavLevel_SelectedIndexChanged(object sender, EventArgs e)
    {
      // NamingContainer is the edit form item, and the other editors of the same form are looked
      // up from it.
      DropDownList navLevelControl = sender as DropDownList;
      GridEditFormItem editItem = navLevelControl.NamingContainer as GridEditFormItem;

      GridDropDownListColumnEditor columnParent = (GridDropDownListColumnEditor)editItem.EditManager.GetColumnEditor("NavParent");
      TableCell cellParent = (TableCell)columnParent.DropDownListControl.Parent;
      TableRow rowParent = (TableRow)cellParent.Parent;
      cellParent.Controls.Add(AEBasePropertyControls.GetHelpIcon(AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnNavParent"), "http://docs.example/org/Support/HelpDocu/Pages/AEME.F/DataSourceConfigNavParent.aspx"));

      // DropDownList.Text returns the selected value, which is compared with the enum name
      // MainNavigation. Main entries have no parent, so the parent row is hidden; any other level
      // shows it.
      if (navLevelControl.Text == HelperNavigationLevels.MainNavigation.ToString())
      {
        //Hide
        rowParent.Visible = false;
      }
      else
      {
        //Show
        rowParent.Visible = true;
      }
    }


    private void NavType_SelectedIndexChanged(object sender, EventArgs e)
    {
      DropDownList navTypeControl = sender as DropDownList;
      GridEditFormItem editItem = navTypeControl.NamingContainer as GridEditFormItem; 

      GridTextBoxColumnEditor columnLink = (GridTextBoxColumnEditor)editItem.EditManager.GetColumnEditor("Link");
      // The link is cleared on every type change, so switching type discards a typed URL. For
      // Navigation entries, the insert handler generates the link itself.
      columnLink.Text = string.Empty;
      TableCell cellLink = (TableCell)columnLink.TextBoxControl.Parent;
      TableRow rowLink = (TableRow)cellLink.Parent;

      GridDropDownListColumnEditor columnLaunchMode = (GridDropDownListColumnEditor)editItem.EditManager.GetColumnEditor("LaunchMode");
      TableCell cellLaunchMode = (TableCell)columnLaunchMode.DropDownListControl.Parent;
      TableRow rowLaunchMode = (TableRow)cellLaunchMode.Parent;
      cellLaunchMode.Controls.Add(AEBasePropertyControls.GetHelpIcon(AEBaseCommon.GetSPResource("WebPartMainPropertyDSColumnLaunchMode"), "http://docs.example/org/Support/HelpDocu/Pages/AEME.F/DataSourceConfigLaunchMode.aspx"));


      // Navigation entries lead to the sub navigation page, so the Link and LaunchMode rows are
      // hidden. DirectLink shows both rows.
      if (navTypeControl.Text == HelperNavigationTypes.Navigation.ToString())
      {
        //Hide
        rowLink.Visible = false;
        rowLaunchMode.Visible = false;
      }
      else
      {
        //Show
        rowLink.Visible = true;
        rowLaunchMode.Visible = true;
      }
    }
    #endregion GridItemCreated



    #region GridDataBound
    protected void GridDataBound(object sender, EventArgs e)
    {
      // gridMessage was set earlier in this request by a command handler. It is appended in red to
      // the grid's controls after binding.
      if (!string.IsNullOrEmpty(gridMessage))
      {
        grid.Controls.Add(new LiteralControl(String.Format("<span style='color:red'>{0}</span>", gridMessage)));
      }
    }
    #endregion GridDataBound



    #region GridItemDataBound
    /// <summary>
    /// Event when a row is DataBound
    /// </summary>
    protected void GridItemDataBound(object sender, GridItemEventArgs e)
    {
      // For data rows, the stored enum name is replaced with its localized label, and the parent
      // position with the parent's InternalName.
      if (e.Item is GridDataItem)
      {
        try
        {
          GridDataItem dataBoundItem = (GridDataItem)e.Item;
          DataRowView dataRow = (DataRowView)e.Item.DataItem;

          #region Level


          // Enum.Parse takes the stored name, for example SubNavigation, and NavigationLevels
          // turns it into the resource label. A value that is not a member name throws. The catch
          // logs it, the cell keeps its raw text, and the NavParent step is skipped.
          dataBoundItem["NavLevel"].Text = NavigationLevels((HelperNavigationLevels)Enum.Parse(typeof(HelperNavigationLevels), Convert.ToString(dataRow["NavLevel"])));

          if (!String.IsNullOrEmpty(Convert.ToString(dataRow["NavParent"])))
          {
            Int32 refParent;
            Int32.TryParse(Convert.ToString(dataRow["NavParent"]), out refParent);
            // NavParent holds a row position. For example, "2" shows the InternalName of
            // configDt.Rows[2]. A position past the last row throws, and the catch logs it.
            dataBoundItem["NavParent"].Text = Convert.ToString(configDt.Rows[refParent]["InternalName"]);
          }
          #endregion Level
        }
        catch (Exception ex)
        {
          uslLog.WriteException("GridItemDataBound() in web property", ex);
        }
      }



      #region Enum & Dropdown bei Edit-Status
      // The edit form gets its dropdown items here because the dropdown columns have no data
      // source. This runs when data is bound, after GridItemCreated has added validators and
      // handlers.
      if (e.Item is GridEditableItem && e.Item.IsInEditMode)
      {
        GridEditableItem editItem = e.Item as GridEditableItem;

        GridEditManager editMan = editItem.EditManager;


        #region Level
        GridDropDownListColumnEditor navLevelEditor = (GridDropDownListColumnEditor)editMan.GetColumnEditor("NavLevel");
        DropDownList navLevelControl = navLevelEditor.DropDownListControl;

        // binding names and values to dropdown
        navLevelControl.Items.Insert(0, new ListItem(NavigationLevels(HelperNavigationLevels.MainNavigation), HelperNavigationLevels.MainNavigation.ToString()));
        navLevelControl.Items.Insert(1, new ListItem(NavigationLevels(HelperNavigationLevels.SubNavigation), HelperNavigationLevels.SubNavigation.ToString()));

        // checking the link for selecting default value if it item is in edit 
        string navLevelValue = Convert.ToString(System.Web.UI.DataBinder.Eval(e.Item.DataItem, "NavLevel"));
        // Setting SelectedValue to a value that is not among the two inserted items makes the
        // DropDownList throw, so a stored level must be one of the enum names.
        navLevelControl.SelectedValue = navLevelValue;
        #endregion Level


        #region Type
        GridDropDownListColumnEditor navTypeEditor = (GridDropDownListColumnEditor)editMan.GetColumnEditor("NavType");
        DropDownList navTypeControl = navTypeEditor.DropDownListControl;

        // binding names and values to dropdown
        navTypeControl.Items.Insert(0, new ListItem(NavigationTypes(HelperNavigationTypes.Navigation), HelperNavigationTypes.Navigation.ToString()));
        navTypeControl.Items.Insert(1, new ListItem(NavigationTypes(HelperNavigationTypes.DirectLink), HelperNavigationTypes.DirectLink.ToString()));

        // checking the link for selecting default value if it item is in edit 
        string navTypeValue = Convert.ToString(System.Web.UI.DataBinder.Eval(e.Item.DataItem, "NavType"));
        navTypeControl.SelectedValue = navTypeValue;
        #endregion Type


        #region Parent
        GridDropDownListColumnEditor parentEditor = (GridDropDownListColumnEditor)editMan.GetColumnEditor("NavParent");
        DropDownList parentControl = parentEditor.DropDownListControl;

        Int32 insertIndex = 0;
        // GetParentLevels supplies the candidates. Each item's value is the parent's row position
        // as text and its label is the parent's InternalName, in the order the dictionary returns
        // them.
        foreach (KeyValuePair<Int32, string> listItem in GetParentLevels(configDt))
        {
          parentControl.Items.Insert(insertIndex, new ListItem(listItem.Value, listItem.Key.ToString()));
          insertIndex++;
        }
        string navParentValue = Convert.ToString(System.Web.UI.DataBinder.Eval(e.Item.DataItem, "NavParent"));
        // A main-level entry has no parent: its empty value is not among the choices.
        if (parentControl.Items.FindByValue(navParentValue) != null)
          parentControl.SelectedValue = navParentValue;
        #endregion Parent


        #region LaunchMode
        GridDropDownListColumnEditor launchModeEditor = (GridDropDownListColumnEditor)editMan.GetColumnEditor("LaunchMode");
        DropDownList launchModeControl = launchModeEditor.DropDownListControl;

        // binding names and values to dropdown
        launchModeControl.Items.Insert(0, new ListItem(NavigationLaunchModeLevels(HelperLaunchModeLevels.MainPage), HelperLaunchModeLevels.MainPage.ToString()));
        launchModeControl.Items.Insert(1, new ListItem(NavigationLaunchModeLevels(HelperLaunchModeLevels.NewPage), HelperLaunchModeLevels.NewPage.ToString()));
        launchModeControl.Items.Insert(2, new ListItem(NavigationLaunchModeLevels(HelperLaunchModeLevels.Dialog), HelperLaunchModeLevels.Dialog.ToString()));

        // checking the link for selecting default value if it item is in edit 
        string launchModeValue = Convert.ToString(System.Web.UI.DataBinder.Eval(e.Item.DataItem, "LaunchMode"));
        launchModeControl.SelectedValue = launchModeValue;
        #endregion LaunchMode


        #region Disable Dropdown
        GridTextBoxColumnEditor urlEditor = (GridTextBoxColumnEditor)editMan.GetColumnEditor("Link");
        TableCell cellParent = (TableCell)parentEditor.DropDownListControl.Parent;
        TableRow rowParent = (TableRow)cellParent.Parent;
        // Initial visibility follows the same rules as the two SelectedIndexChanged handlers, so
        // the form opens with the rows that match the stored level and type.
        if (navLevelControl.SelectedValue == HelperNavigationLevels.MainNavigation.ToString())
          rowParent.Visible = false;
        else
          rowParent.Visible = true;


        TableCell cellUrl = (TableCell)urlEditor.TextBoxControl.Parent;
        TableRow rowLink = (TableRow)cellUrl.Parent;
        if (navTypeControl.SelectedValue == HelperNavigationTypes.Navigation.ToString())
          rowLink.Visible = false;
        else
          rowLink.Visible = true;


        TableCell cellLaunchMode = (TableCell)launchModeEditor.DropDownListControl.Parent;
        TableRow rowLaunchMode = (TableRow)cellLaunchMode.Parent;
        if (navTypeControl.SelectedValue == HelperNavigationTypes.Navigation.ToString())
          rowLaunchMode.Visible = false;
        else
          rowLaunchMode.Visible = true;
        #endregion Disable Dropdown
      }
      #endregion Enum & Dropdown bei Edit-Status
    }
    #endregion GridItemDataBound



    #region GridInsertCommand
    /// <summary>
    /// Adds a new navigation item to the configuration table.
    /// </summary>
    protected void GridInsertCommand(object source, GridCommandEventArgs e)
    {
      // Declared outside the try so the ConstraintException handler can name the duplicate
      // InternalName.
      GridTextBoxColumnEditor internalName = null;

      try
      {
        GridEditableItem editItem = e.Item as GridEditableItem;
        GridEditManager editMan = editItem.EditManager;

        IGridColumnEditor iColumnInternalName = editMan.GetColumnEditor("InternalName");
        internalName = iColumnInternalName as GridTextBoxColumnEditor;

        IGridColumnEditor iColumnTitle = editMan.GetColumnEditor("Title");
        GridTextBoxColumnEditor title = iColumnTitle as GridTextBoxColumnEditor;

        IGridColumnEditor iColumnEnabled = editMan.GetColumnEditor("Enabled");
        GridCheckBoxColumnEditor enabled = iColumnEnabled as GridCheckBoxColumnEditor;


        IGridColumnEditor iColumnNavigationLevel = editMan.GetColumnEditor("NavLevel");
        GridDropDownListColumnEditor navigationLevel = iColumnNavigationLevel as GridDropDownListColumnEditor;


        IGridColumnEditor iColumnNavigationType = editMan.GetColumnEditor("NavType");
        GridDropDownListColumnEditor navigationType = iColumnNavigationType as GridDropDownListColumnEditor;


        IGridColumnEditor iColumnParent = editMan.GetColumnEditor("NavParent");
        GridDropDownListColumnEditor parent = iColumnParent as GridDropDownListColumnEditor;
        string parentValue = parent.SelectedValue;

        IGridColumnEditor iColumnLaunchMode = editMan.GetColumnEditor("LaunchMode");
        GridDropDownListColumnEditor launchMode = iColumnLaunchMode as GridDropDownListColumnEditor;


        IGridColumnEditor iColumnDestinationUrl = editMan.GetColumnEditor("Link");
        string destinationUrlValue = string.Empty;
        GridTextBoxColumnEditor destinationUrl = iColumnDestinationUrl as GridTextBoxColumnEditor;

        #region Change Url to SubNav
        // Navigation entries get a generated link to the sub navigation page that carries the
        // title. For example, the title Sales gives SubNavigation.aspx?AEMEConfig=Sales.
        // DirectLink entries keep the typed link.
        if (navigationType.SelectedValue == HelperNavigationTypes.Navigation.ToString())
        {
          destinationUrlValue = "/_Layouts/Torvatec.WebPart.AEME.F/SubNavigation.aspx?AEMEConfig=" + title.Text;
        }
        else
        {
          destinationUrlValue = destinationUrl.Text;
        }
        #endregion Change Url to SubNav

        IGridColumnEditor iColumnDescription = editMan.GetColumnEditor("Description");
        GridTextBoxColumnEditor description = iColumnDescription as GridTextBoxColumnEditor;

        IGridColumnEditor iColumnImageUrl = editMan.GetColumnEditor("ImageUrl");
        GridTextBoxColumnEditor imageUrl = iColumnImageUrl as GridTextBoxColumnEditor;

        IGridColumnEditor iColumnOrder = editMan.GetColumnEditor("Order");
        GridTextBoxColumnEditor order = iColumnOrder as GridTextBoxColumnEditor;



        #region Clear NavParent on level=MainNavigation
        // Main entries have no parent, so a parent chosen while the row was hidden is dropped.
        if (navigationLevel.SelectedValue == HelperNavigationLevels.MainNavigation.ToString())
        {
          parentValue = String.Empty;
        }
        #endregion Clear NavParent on level=MainNavigation



        // Values are positional and must follow configDt's column order from CreateConfigSchema.
        // The Order text is converted to the column's type. A duplicate InternalName raises
        // ConstraintException; text the column cannot take raises another exception, which the
        // general catch reports.
        configDt.Rows.Add(
            title.Text,
            enabled.Value,
            navigationLevel.SelectedValue,
            navigationType.SelectedValue,
            parentValue,
            destinationUrlValue,
            description.Text,
            imageUrl.Text,
            order.Text,
            launchMode.SelectedValue,
            internalName.Text);


        // Errors here do not cancel the command. The message is only stored for GridDataBound to
        // show.
        SetMessage(AEBaseCommon.GetSPResource("WebPartMainPropertyDSInsertSuccessMsg"));
      }
      catch (ConstraintException)
      {
        SetMessage(String.Format(AEBaseCommon.GetSPResource("WebPartMainPropertyDSUniqueTitleException"), internalName.Text));
      }
      catch (Exception ex)
      {
        SetMessage(String.Format(AEBaseCommon.GetSPResource("WebPartMainPropertyDataErrorInsert"), ex.Message));
      }
    }
    #endregion GridInsertCommand



    #region GridUpdateCommand
    /// <summary>
    /// Updates the edited navigation item in the configuration table.
    /// </summary>
    protected void GridUpdateCommand(object source, GridCommandEventArgs e)
    {
      if (e.Item is GridEditableItem && e.Item.IsInEditMode)
      {
        GridTextBoxColumnEditor internalName = null;
        // Rows are written by grid item index. That index equals the table position only while the
        // grid lists configDt in table order, and OnInit turns sorting off.
        Int32 currentItem = e.Item.ItemIndex;

        try
        {
          // get key of detected grid row
          string detectDataConfigName = Convert.ToString(e.Item.OwnerTableView.DataKeyValues[e.Item.ItemIndex]["InternalName"]);

          // The key is the InternalName from before the edit. If no row has it, nothing is written
          // and no message is set.
          if (configDt.Rows.Find(detectDataConfigName) != null)
          {
            GridEditableItem editItem = e.Item as GridEditableItem;
            GridEditManager editMan = editItem.EditManager;

            IGridColumnEditor iColumnInternalName = editMan.GetColumnEditor("InternalName");
            internalName = iColumnInternalName as GridTextBoxColumnEditor;

            IGridColumnEditor iColumnTitle = editMan.GetColumnEditor("Title");
            GridTextBoxColumnEditor title = iColumnTitle as GridTextBoxColumnEditor;

            IGridColumnEditor iColumnEnabled = editMan.GetColumnEditor("Enabled");
            GridCheckBoxColumnEditor enabled = iColumnEnabled as GridCheckBoxColumnEditor;

            IGridColumnEditor iColumnNavigationLevel = editMan.GetColumnEditor("NavLevel");
            GridDropDownListColumnEditor navigationLevel = iColumnNavigationLevel as GridDropDownListColumnEditor;

            IGridColumnEditor iColumnNavigationType = editMan.GetColumnEditor("NavType");
            GridDropDownListColumnEditor navigationType = iColumnNavigationType as GridDropDownListColumnEditor;

            IGridColumnEditor iColumnLaunchMode = editMan.GetColumnEditor("LaunchMode");
            GridDropDownListColumnEditor launchMode = iColumnLaunchMode as GridDropDownListColumnEditor;


            IGridColumnEditor iColumnParent = editMan.GetColumnEditor("NavParent");
            GridDropDownListColumnEditor parent = iColumnParent as GridDropDownListColumnEditor;
            string parentValue = parent.SelectedValue;

            IGridColumnEditor iColumnDestinationUrl = editMan.GetColumnEditor("Link");
            GridTextBoxColumnEditor destinationUrl = iColumnDestinationUrl as GridTextBoxColumnEditor;

            IGridColumnEditor iColumnDescription = editMan.GetColumnEditor("Description");
            GridTextBoxColumnEditor description = iColumnDescription as GridTextBoxColumnEditor;

            IGridColumnEditor iColumnImageUrl = editMan.GetColumnEditor("ImageUrl");
            GridTextBoxColumnEditor imageUrl = iColumnImageUrl as GridTextBoxColumnEditor;

            IGridColumnEditor iColumnOrder = editMan.GetColumnEditor("Order");
            GridTextBoxColumnEditor order = iColumnOrder as GridTextBoxColumnEditor;


            #region Clear NavParent on level=MainNavigation
            if (navigationLevel.SelectedValue == HelperNavigationLevels.MainNavigation.ToString())
            {
              parentValue = String.Empty;
            }
            #endregion Clear NavParent on level=MainNavigation


            // InternalName is assigned first, so a duplicate key raises ConstraintException here,
            // before the row's other fields change.
            configDt.Rows[currentItem]["InternalName"] = internalName.Text;
            configDt.Rows[currentItem]["Title"] = title.Text;
            configDt.Rows[currentItem]["Enabled"] = enabled.Value;
            configDt.Rows[currentItem]["NavLevel"] = navigationLevel.SelectedValue;
            configDt.Rows[currentItem]["NavType"] = navigationType.SelectedValue;
            configDt.Rows[currentItem]["LaunchMode"] = launchMode.SelectedValue;
            configDt.Rows[currentItem]["NavParent"] = parentValue;
            configDt.Rows[currentItem]["Link"] = destinationUrl.Text;
            configDt.Rows[currentItem]["Description"] = description.Text;
            configDt.Rows[currentItem]["ImageUrl"] = imageUrl.Text;
            // The text is converted to the Order column's type on assignment; the digit validators
            // in the edit form check it before this point.
            configDt.Rows[currentItem]["Order"] = order.Text;

            SetMessage(AEBaseCommon.GetSPResource("WebPartMainPropertyDSUpdateSuccessMsg"));
          }
        }
        catch (ConstraintException)
        {
          string message =
            String.Format(AEBaseCommon.GetSPResource("WebPartMainPropertyDSUniqueTitleException"), internalName.Text);
          grid.Controls.Add(new LiteralControl(String.Format("<span style='color:red'>{0}</span>", message)));
          // Canceling keeps the edit form open with the user's input. The message is added
          // straight to the grid's controls, not through gridMessage.
          e.Canceled = true;
        }
        catch (Exception ex)
        {
          string message =
            String.Format(AEBaseCommon.GetSPResource("WebPartMainPropertyDSUpdateErrorMsg"), ex.Message, "support@vendor.example");
          grid.Controls.Add(new LiteralControl(String.Format("<span style='color:red'>{0}</span>", message)));
          e.Canceled = true;
        }
      }
    }
    #endregion GridUpdateCommand



    #region GridDeleteCommand
    /// <summary>
    /// Deletes the selected navigation item from the configuration table.
    /// </summary>
    protected void GridDeleteCommand(object source, GridCommandEventArgs e)
    {
      try
      {
        // get key of detected grid row
        string detectDataConfigName = Convert.ToString(e.Item.OwnerTableView.DataKeyValues[e.Item.ItemIndex]["InternalName"]);

        if (configDt.Rows.Find(detectDataConfigName) != null)
        {
          // The position is taken before deletion because the NavParent renumbering below compares
          // against it.
          Int32 deletedPosition = configDt.Rows.IndexOf(configDt.Rows.Find(detectDataConfigName));
          configDt.Rows.Find(detectDataConfigName).Delete();
          // AcceptChanges removes the row immediately, so every later row moves up one position.
          configDt.AcceptChanges();

          // Stored NavParent numbers are positions: those behind the deleted row move up with their
          // row, and entries of the deleted row lose their parent.
          foreach (DataRow row in configDt.Rows)
          {
            Int32 parentPosition;
            // For example, deleting position 1 of four rows turns NavParent 3 into 2 and 2 into 1,
            // empties 1, and leaves 0. Empty or non-numeric values fail TryParse and are left
            // alone.
            if (Int32.TryParse(Convert.ToString(row["NavParent"]), out parentPosition) && parentPosition >= deletedPosition)
              row["NavParent"] = parentPosition == deletedPosition ? String.Empty : Convert.ToString(parentPosition - 1);
          }

          SetMessage(AEBaseCommon.GetSPResource("WebPartMainPropertyDSDeleteSuccessMsg"));
        }
      }
      catch (Exception ex)
      {
        string message =
          String.Format(AEBaseCommon.GetSPResource("WebPartMainPropertyDSDeleteErrorMsg"), ex.Message, "support@vendor.example");
        // Delete failures are reported through gridMessage and rendered by GridDataBound.
        SetMessage(message);
      }
    }
    #endregion GridDeleteCommand
    #endregion Grid Events




    #region Helper Methods
    /// <summary>
    /// Keeps only the last message of the request, which GridDataBound renders after binding.
    /// </summary>
    void SetMessage(string message)
    {
      gridMessage = message;
    }



    #region Helper Navigation Types
    /// <summary>
    /// Navigation Types used for ConfigObjects
    /// </summary>
    internal enum HelperNavigationTypes
    {
      /// <summary>
      /// The member names are stored in the NavType column and used as the filter in
      /// GetParentLevels, so renaming one stops stored configurations from matching.
      /// </summary>
      Navigation,
      DirectLink
    };

    /// <summary>
    /// Navigation Types helper for ConfigObjects
    /// </summary>
    internal string NavigationTypes(HelperNavigationTypes type)
    {
      // Maps a type to its localized dropdown label. A value outside the enum gives an empty
      // string.
      switch (type)
      {
        case HelperNavigationTypes.Navigation:
          return AEBaseCommon.GetSPResource("WebPartMainPropertyDSTypeNavigation");
        case HelperNavigationTypes.DirectLink:
          return AEBaseCommon.GetSPResource("WebPartMainPropertyDSTypeDirectLink");
        default:
          return String.Empty;
      }
    }
    #endregion Helper Navigation Types

    #region Helper Navigation Levels
    /// <summary>
    /// Levels used for AEME NavigationItems
    /// </summary>
    internal enum HelperNavigationLevels
    {
      /// <summary>
      /// The member names are stored in NavLevel and read back with Enum.Parse in
      /// GridItemDataBound, so stored values depend on them.
      /// </summary>
      MainNavigation,
      SubNavigation
    }

    /// <summary>
    /// Levels helper for AEME NavigationItems
    /// </summary>
    internal string NavigationLevels(HelperNavigationLevels level)
    {
      // Gives the localized label shown in the NavLevel cell and dropdown. A value outside the
      // enum gives an empty string.
      switch (level)
      {
        case HelperNavigationLevels.MainNavigation:
          return AEBaseCommon.GetSPResource("WebPartMainPropertyDSLevelMain");
        case HelperNavigationLevels.SubNavigation:
          return AEBaseCommon.GetSPResource("WebPartMainPropertyDSLevelSub");
        default:
          return String.Empty;
      }
    }
    #endregion Helper Navigation Levels


    #region Helper Navigation Target Types
    /// <summary>
    /// Target Types used for AEME NavigationItems
    /// </summary>
    internal enum HelperLaunchModeLevels
    {
      /// <summary>
      /// The member names are the values stored in the LaunchMode column.
      /// </summary>
      MainPage,
      NewPage,
      Dialog
    }

    /// <summary>
    /// Target Types helper for AEME NavigationItems
    /// </summary>
    internal string NavigationLaunchModeLevels(HelperLaunchModeLevels level)
    {
      // Gives the localized launch mode label. A value outside the enum gives an empty string.
      switch (level)
      {
        case HelperLaunchModeLevels.MainPage:
          return AEBaseCommon.GetSPResource("WebPartMainPropertyDSLevelLaunchMainPage");
        case HelperLaunchModeLevels.NewPage:
          return AEBaseCommon.GetSPResource("WebPartMainPropertyDSLevelLaunchNewPage");
        case HelperLaunchModeLevels.Dialog:
          return AEBaseCommon.GetSPResource("WebPartMainPropertyDSLevelLaunchDialog");
        default:
          return String.Empty;
      }
    }
    #endregion Helper Navigation Target Types


    /// <summary>
    /// Returns the current parent levels to cell in data within the grid as referneces.
    /// </summary>
    /// <returns>
    /// Dictionary with current references of grid items to add in grid data.
    /// </returns>
    internal Dictionary<Int32, string> GetParentLevels(DataTable currentDataTable)
    {
      // Keys are positions in the table, the same numbers stored in NavParent. Values are the
      // InternalName texts shown in the parent dropdown.
      Dictionary<Int32, string> currentParents = new Dictionary<Int32, string>();
      // Only Navigation rows can be parents, so DirectLink rows are left out. Select sorts by
      // InternalName while the keys stay table positions. For example, rows 0 home (DirectLink), 1
      // docs and 2 about (both Navigation) give 2 about, then 1 docs.
      string filter = string.Format("NavType = '{0}'", HelperNavigationTypes.Navigation.ToString());
      string sort = "InternalName ASC";
      Int32 parentReference;

      foreach (DataRow row in currentDataTable.Select(filter, sort))
      {
        parentReference = currentDataTable.Rows.IndexOf(row);
        // Each row has one position, so Add never meets a duplicate key here.
        currentParents.Add(parentReference, Convert.ToString(row["InternalName"]));
      }

      return currentParents;
    }
    #endregion Helper Methods
  }
}
