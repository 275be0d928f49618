/*
 * Shows the tables of a LamaData model in a window: a list box on top holds one header per table,
 * and selecting one builds a button strip and a DataGrid for it, while clicking a linked column in
 * that grid opens the referenced table in a second, lower grid. Every generated control carries a
 * name written by NameParserExt that encodes the table's index in LamaTables and whether it
 * belongs to the upper (Element) or lower (Table) area, and handlers parse that name back to find
 * their table. Any change to the table list, its order, names or filters rebuilds the whole list
 * with InitElementTabItems and then reselects a list position through Raise_SelectionChangedEvent.
 * Rows are added, removed and moved through the table objects, and import and export go through
 * ExcelParser with the shared Settings.
 */
namespace LayerManagerUI.Views {
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Data;
  using System.Globalization;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using System.Windows.Shapes;

  using LayerManager.Base;
  using LayerManager.Data;
  using LayerManager.Helpers;
  using LayerManager.Parser;
  using LayerManager.Parser.Export;

  using LayerManagerUI.Helpers;
  using static LayerManagerUI.Helpers.Attributes;
  using LayerManagerUI.ModelViews;
  using LayerManagerUI.Views.AddSetWindows;
  using LayerManagerUI.Views.SecondWindows;

  using Microsoft.Win32;

  using Rhino.UI;
  using WPFHelper = LayerManagerUI.Helpers.WPFHelper;
  using TableBinding = LayerManagerUI.Models.TableBinding;

  /// <summary>
  /// Interaction logic for TableManager.xaml
  /// </summary>
  public partial class TableManager : Window {

    #region Properties

    /// <summary>
    /// Excel separators, header flag and decimal places; the import and export handlers copy the
    /// values chosen in SetExcelSettings into this object before building an ExcelParser from it.
    /// </summary>
    public ExcelSettings Settings { get; set; }
    /// <summary>
    /// Holds the edited LamaData and the drop-down binding lists that ComboBox columns and the
    /// multi-value dialog read their choices from.
    /// </summary>
    public LamaDataModelView LmDataModelView { get; set; } = new LamaDataModelView();
    /// <summary>
    /// List position of the zero-height item added last by InitElementTabItems; selecting it shows
    /// no table. For example, with two tables shown the list has seven items, so this is 6. Gives
    /// -1 when IsValid_ElementListBox fails.
    /// </summary>
    private int IndexDefaultItem_Element => this.IsValid_ElementListBox() ? this.elementListBox.Items.Count - 1 : -1;
    /// <summary>
    /// List position of the "+" item, one before the empty item (5 in the seven-item example).
    /// Raise_SelectionChangedEvent treats every position below it as a selectable entry.
    /// </summary>
    private int IndexAddItem_Element => this.IsValid_ElementListBox() ? this.elementListBox.Items.Count - 2 : -1;
    #endregion
    #region Fields
    private const string addSign = "+";

    /// <summary>
    /// Gate for ElementListBox_SelectionChanged: set by a mouse press on a header or by
    /// Raise_SelectionChangedEvent, and cleared by the handler, so selection changes made while
    /// rebuilding the list do not build grids.
    /// </summary>
    private bool isInterAction_Element = false;
    /// <summary>
    /// While true, ToggleButton_Changed returns at once; it is held during InitializeComponent and
    /// while the filter handler itself sets the five filter buttons, so those changes do not
    /// re-enter it.
    /// </summary>
    private bool isInternalSelection_ToggleButton = false;
    /// <summary>
    /// List position recorded on the last handled selection; the copy, clone, clear and delete menu
    /// handlers reselect from it after rebuilding.
    /// </summary>
    private int indexPreviousItem_Element = -1;

    /// <summary>
    /// Table name as it was when renaming began, restored when the edit ends blank and compared to
    /// detect a change.
    /// </summary>
    private string textIntermediate;
    /// <summary>
    /// Cleared for about 5 ms after a name box gains focus; TextBox_PreviewLostKeyboardFocus
    /// cancels any focus loss during that time.
    /// </summary>
    private bool allowLostFocus = true;

    public delegate Point GetPosition(IInputElement element);

    #endregion
    #region Constructor

    public TableManager(LamaData lmData, ExcelSettings settings) {
      this.LmDataModelView.LmData = lmData;
      this.Settings = settings;

      // Filter buttons defined in XAML may raise their checked events while the window is built;
      // this flag makes ToggleButton_Changed ignore them.
      this.isInternalSelection_ToggleButton = true;

      this.InitializeComponent();

      this.isInternalSelection_ToggleButton = false;

      // Rows 1 and 2 of ElementGrid hold the splitter and the grid of a linked table; they start
      // collapsed until a linked column is clicked.
      this.ElementGrid.RowDefinitions[1].Height = new GridLength(0);
      this.ElementGrid.RowDefinitions[2].Height = new GridLength(0);
      this.elementGridSplitter.IsEnabled = false;

      this.DataContext = new ViewModel();

      this.InitElementTabItems();
      // More than two items means a table tab can sit at position 1, after placeholder 0. If every
      // table is filtered out, position 1 is the "+" item, which is out of range, so the empty
      // item is selected instead. With no model the list is empty and the index passed is -1.
      this.Raise_SelectionChangedEvent(this.elementListBox.Items.Count > 2 ? 1 : this.IndexDefaultItem_Element);

    }

    /// <summary>
    /// Requires at least the two trailing items; with fewer, both index properties return -1, and
    /// Raise_SelectionChangedEvent then finds no position in range and clears the selection.
    /// </summary>
    private bool IsValid_ElementListBox() {
      if (this.elementListBox == null || this.elementListBox.Items == null || this.elementListBox.Items.Count < 2)
        return false;

      if (this.elementListBox.Items[this.elementListBox.Items.Count - 1] is TabItem emptyItem && emptyItem.Height != 0)
        return false;
      if (this.elementListBox.Items[this.elementListBox.Items.Count - 2] is TabItem addItem && (addItem.Content == null || addItem.Content.Equals(addSign)))
        return false;

      return true;

    }

    #endregion
    #region Methods

    #region Settings

    #endregion
    #region Init Element ListBox

    /// <summary>
    /// Rebuilds the list from LamaTables: placeholder 0, then for each table that passes the filter
    /// its tab and a placeholder named with the table's index plus one, then the "+" item and a
    /// zero-height empty item. With tables 0 and 1 both shown the positions are 0 placeholder, 1
    /// tab, 2 placeholder, 3 tab, 4 placeholder, 5 "+", 6 empty. Names carry LamaTables indices, so
    /// a hidden table leaves a gap in the numbering but not in the positions.
    /// </summary>
    private void InitElementTabItems() {

      // Cleared first so the selection changes caused by clearing the items are ignored by the
      // selection handler.
      this.isInterAction_Element = false;
      if (this.elementListBox != null && this.elementListBox.Items != null && this.elementListBox.Items.Count > 0)
        this.elementListBox.Items.Clear();

      // Without a model nothing is added, not even the "+" item, so no table can be created.
      if (this.LmDataModelView.LmData.ModelId == Guid.Empty)
        return;

      if (this.LmDataModelView.LmData != null && this.LmDataModelView.LmData.LamaTables != null && this.LmDataModelView.LmData.LamaTables.Count > 0) {

        this.AddPlaceHolderItem(0);

        foreach (LamaTable lmTable in this.LmDataModelView.LmData.LamaTables) {
          if (!this.IsHidedByFilter(lmTable)) {

            this.AddElementTabItem(lmTable);

            // IndexOf rather than a loop counter, so placeholder names follow LamaTables positions
            // even when filtered tables are skipped.
            int index = this.LmDataModelView.LmData.LamaTables.IndexOf(lmTable);

            this.AddPlaceHolderItem(index + 1);

          }
        }
      }

      // The "+" item has no name, and its content is the addSign string, which
      // ElementListBox_SelectionChanged checks to open the add-table menu instead of a grid.
      ListBoxItem addItem = new ListBoxItem {Content = addSign};
      addItem.PreviewMouseLeftButtonDown += this.ElementHeader_MouseLeftButtonDown;
      addItem.PreviewMouseRightButtonDown += this.ElementHeader_MouseLeftButtonDown;
      this.elementListBox.Items.Add(addItem);

      // Zero-height item that Raise_SelectionChangedEvent selects when no table should be shown.
      ListBoxItem emptyItem = new ListBoxItem() { Height = 0 };
      this.elementListBox.Items.Add(emptyItem);

      // Any linked-table grid belonged to the previous list, so the lower area is collapsed.
      this.HideTableDataGrid();
    }


    /// <summary>
    /// Builds the header of one table inside a DockPanel: a drag handle, an active toggle coloured
    /// by table type, a name box and a delete button. Every part is named with the table's index so
    /// its handler can find the table again. A table no longer in LamaTables gets no header.
    /// </summary>
    private void AddElementTabItem(LamaTable lmTable) {

      int index = this.LmDataModelView.LmData.LamaTables.IndexOf(lmTable);
      if (index < 0)
        return;

      ListBoxItem tabItem = new ListBoxItem {
        Name = NameParserExt.WriteName("TabItem", index, NameParserExt.TypeEnum.Element)
      };

      tabItem.MouseEnter += this.ItemPanel_MouseEnter;
      tabItem.MouseLeave += this.ItemPanel_MouseLeave;
      tabItem.PreviewMouseLeftButtonDown += this.ElementHeader_MouseLeftButtonDown;
      tabItem.PreviewMouseRightButtonDown += this.ElementHeader_MouseLeftButtonDown;

      DockPanel header = new DockPanel {
        Name = NameParserExt.WriteName("DockPanelHeader", index, NameParserExt.TypeEnum.Element),
        AllowDrop = true
      };

      Rectangle rectTabItem = new Rectangle {
        Name = NameParserExt.WriteName("RectDragDrop", index, NameParserExt.TypeEnum.Element),
        Style = (Style)this.Resources["RectangleDragDrop_ListBoxItem_Vertical"],
      };
      // Dragging starts only from this rectangle; its name, carrying the table index, becomes the
      // drag data read by PlaceHolder_DropItem.
      rectTabItem.PreviewMouseMove += TabItem_PreviewMouseMove;
      rectTabItem.Margin = new Thickness(-2, 0, 0, 0);
      rectTabItem.AllowDrop = false;
      DockPanel.SetDock(rectTabItem, Dock.Left);


      CheckBox cbxTableItemColor = new CheckBox() { 
        Name = NameParserExt.WriteName("CheckBoxTableItemColor", index, NameParserExt.TypeEnum.Element),
        Style = (Style)Resources["ToggleButton_ListBoxItem"],
        AllowDrop = false,
        BorderBrush = this.GetColorBrushByTable(lmTable)
      };
      // Handlers are attached before IsChecked is set, so an active table raises Checked now and
      // CheckBoxTableItemColor_Changed fills the background with the table brush; an inactive one
      // raises nothing and keeps the default background.
      cbxTableItemColor.Checked += this.CheckBoxTableItemColor_Changed;
      cbxTableItemColor.Unchecked += this.CheckBoxTableItemColor_Changed;
      cbxTableItemColor.IsChecked = lmTable.IsActive;
      cbxTableItemColor.Width = 4;
      cbxTableItemColor.Margin = new Thickness(2, 0, 0, 0);
      DockPanel.SetDock(cbxTableItemColor, Dock.Left);

      TextBox nameTextBox = new TextBox {
        Name = NameParserExt.WriteName("textBoxHeader", index, NameParserExt.TypeEnum.Element),
        Margin = new Thickness(2, 0, 0, 0),
        Text = lmTable.Name
      };
      nameTextBox.PreviewTextInput += this.OnPreviewTextInput_TableName;
      nameTextBox.MouseLeftButtonDown += this.ElementHeader_MouseLeftButtonDown;
      // Not focusable until TextBox_MouseDoubleClick enables it for renaming; every rebuild of the
      // list creates the boxes in this state again.
      nameTextBox.Focusable = false;
      nameTextBox.Cursor = Cursors.Arrow;
      nameTextBox.Style = (Style)this.Resources["RenameTextBox"];
      // Element tables get their own context menu resource; every other table type shares
      // TableContextMenu.
      nameTextBox.ContextMenu = lmTable is RhinoElementTable ?
          (ContextMenu)this.Resources["RhinoElementTableContextMenu"] :
          (ContextMenu)this.Resources["TableContextMenu"];
      DockPanel.SetDock(nameTextBox, Dock.Left);

      Button deleteButton = new Button {
        Name = NameParserExt.WriteName("BtnDelete", index, NameParserExt.TypeEnum.Element),
      };
      deleteButton.Click += this.btnDeleteElement_Click;
      deleteButton.Style = (Style)this.Resources["ItemButton"];
      DockPanel.SetDock(deleteButton, Dock.Right);

      // Order matters: a DockPanel fills its remaining space with the last child, so the name box
      // goes last and stretches between the left-docked parts and the delete button.
      header.Children.Add(rectTabItem);
      header.Children.Add(cbxTableItemColor);
      header.Children.Add(deleteButton);
      header.Children.Add(nameTextBox);

      tabItem.Content = header;

      // Inserting at Items.Count appends, keeping each tab after the placeholder added before it.
      this.elementListBox.Items.Insert(this.elementListBox.Items.Count, tabItem);
    }

    /// <summary>
    /// Adds a thin drop target between tabs. Its index marks a gap: placeholder n lies just before
    /// table n and just after table n-1. Its name carries the Table type, unlike the tab parts.
    /// </summary>
    private void AddPlaceHolderItem(int itemIndex) {
      ListBoxItem placeHolderItem = new ListBoxItem {
        Name = NameParserExt.WriteName("PlaceHolderItem", itemIndex, NameParserExt.TypeEnum.Table),
        Style = (Style)this.Resources["PlaceHolderListBoxItem"],
      };

      placeHolderItem.Drop += PlaceHolder_DropItem;
      // Marking drag-over events handled here stops them being processed further while something
      // is dragged across the placeholder.
      placeHolderItem.PreviewDragOver += TextBox_DragEventHandler;
      placeHolderItem.Height = 1.5;

      this.elementListBox.Items.Insert(this.elementListBox.Items.Count, placeHolderItem);
    }

    #endregion
    #region Table Manipulation

    /// <summary>
    /// Builds the vertical button strip beside a grid: add row, delete row, move up, move down and
    /// set columns, each named with the table index and the given area type so the click handlers
    /// find the matching grid. Returns null if the table is not in LamaTables.
    /// </summary>
    private StackPanel CreateStackPanel(LamaTable table, NameParserExt.TypeEnum elementTyp) {
      int index = this.LmDataModelView.LmData.LamaTables.IndexOf(table);
      if (index == -1)
        return null;

      StackPanel panel = new StackPanel {
        Style = (Style)this.Resources["ControlStackPanel"],
        Name = NameParserExt.WriteName("StackPanel", this.LmDataModelView.LmData.LamaTables.IndexOf(table), elementTyp)
      };

      Button btnAddRow = new Button {
        Name = NameParserExt.WriteName("btnAddRow", index, elementTyp)
      };
      btnAddRow.Click += this.BtnAddRow_Click;
      // Row-editing buttons stay disabled while the data has no project id; the set-column button
      // is not tied to it.
      btnAddRow.IsEnabled = this.LmDataModelView.LmData.ProjectId != Guid.Empty;
      Image plusimg = new Image();
      plusimg.Source = new BitmapImage(new Uri(@"pack://application:,,,/LayerManagerUI;component/Images/Plus.png"));
      plusimg.Stretch = Stretch.Fill;
      btnAddRow.Content = plusimg;

      panel.Children.Add(btnAddRow);


      Button btnDeleteRow = new Button {
        Name = NameParserExt.WriteName("btnDeleteRow", index, elementTyp)
      };
      btnDeleteRow.Click += this.BtnDeleteRow_Click;
      btnDeleteRow.IsEnabled = this.LmDataModelView.LmData.ProjectId != Guid.Empty;
      Image minusimg = new Image();
      minusimg.Source = new BitmapImage(new Uri(@"pack://application:,,,/LayerManagerUI;component/Images/Minus.png"));
      minusimg.Stretch = Stretch.Fill;
      btnDeleteRow.Content = minusimg;

      panel.Children.Add(btnDeleteRow);

      Button btnMoveUp = new Button {
        Name = NameParserExt.WriteName("btnMoveUp", index, elementTyp)
      };
      btnMoveUp.Click += this.BtnMoveUp_Click;
      btnMoveUp.IsEnabled = this.LmDataModelView.LmData.ProjectId != Guid.Empty;
      // A BitmapImage takes Rotation only between BeginInit and EndInit; the same left arrow is
      // turned 90 degrees for up and 270 for down.
      BitmapImage bitUp = new BitmapImage();
      bitUp.BeginInit();
      bitUp.UriSource = new Uri(@"pack://application:,,,/LayerManagerUI;component/Images/Left.png");
      bitUp.Rotation = Rotation.Rotate90;
      bitUp.EndInit();
      Image imgUp = new Image();
      imgUp.Source = bitUp;
      imgUp.Stretch = Stretch.Fill;
      btnMoveUp.Content = imgUp;

      panel.Children.Add(btnMoveUp);

      Button btnMoveDown = new Button {
        Name = NameParserExt.WriteName("btnMoveDown", index, elementTyp)
      };
      btnMoveDown.Click += this.btnMoveDown_Click;
      btnMoveDown.IsEnabled = this.LmDataModelView.LmData.ProjectId != Guid.Empty;
      BitmapImage bitDown = new BitmapImage();
      bitDown.BeginInit();
      bitDown.UriSource = new Uri(@"pack://application:,,,/LayerManagerUI;component/Images/Left.png");
      bitDown.Rotation = Rotation.Rotate270;
      bitDown.EndInit();
      Image imgDown = new Image();
      imgDown.Source = bitDown;
      imgDown.Stretch = Stretch.Fill;
      btnMoveDown.Content = imgDown;

      panel.Children.Add(btnMoveDown);

      Button btnSetColumn = new Button {
        Name = NameParserExt.WriteName("btnSetColumn", index, elementTyp)
      };
      btnSetColumn.Click += this.BtnSetColumn_Click;
      Image imgSetColumn = new Image();
      imgSetColumn.Source = new BitmapImage(new Uri(@"pack://application:,,,/LayerManagerUI;component/Images/Columns.png"));
      imgSetColumn.Stretch = Stretch.Fill;
      btnSetColumn.Content = imgSetColumn;

      panel.Children.Add(btnSetColumn);

      // Type rules override the project check: element tables cannot add or delete rows, bool
      // tables cannot add, delete or move rows, and columns can be set only on tables that are
      // both IClassTable and ILeafTable.
      LamaTable lmTable = this.LmDataModelView.LmData.LamaTables[index];
      if (lmTable is RhinoElementTable) {
        btnAddRow.IsEnabled = false;
        btnDeleteRow.IsEnabled = false;
      }
      if (lmTable is BoolTable) {
        btnAddRow.IsEnabled = false;
        btnDeleteRow.IsEnabled = false;
        btnMoveUp.IsEnabled = false;
        btnMoveDown.IsEnabled = false;
      }
      if (!(lmTable is IClassTable && lmTable is ILeafTable)) {
        btnSetColumn.IsEnabled = false;
      }

      return panel;
    }

    /// <summary>
    /// Builds a DataGrid with columns made by hand from lmTable.Columns, then binds the table's
    /// DefaultView. The grid name carries the table index and area type, which the text-input, key
    /// and cell handlers parse back. A null table gives a named grid with no columns and no items.
    /// </summary>
    private DataGrid CreateDataGrid(LamaTable lmTable, NameParserExt.TypeEnum elementTyp) {
      DataGrid dataGrid = new DataGrid {
        Name = NameParserExt.WriteName("DataGrid", this.LmDataModelView.LmData.LamaTables.IndexOf(lmTable), elementTyp),
        Style = elementTyp == NameParserExt.TypeEnum.Element ? (Style)this.Resources["ElementDataGrid"] : (Style)this.Resources["TableDataGrid"]
      };
      if (lmTable != null) {
        dataGrid.AutoGenerateColumns = false;
        dataGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        dataGrid.PreviewTextInput += DataGridCell_OnPreviewTextInput;
        // Cleared before the columns are built; the view is bound only once every column exists.
        dataGrid.ItemsSource = null;
        // Refreshes the drop-down binding lists so the ComboBox columns built below see the
        // current rows of dropdown tables.
        this.LmDataModelView.UpdateDropDownBindings();
        foreach (DataColumn dataColumn in lmTable.Columns) {
          string colName = dataColumn.ColumnName;

          // Layer tables never show their object id column.
          if (lmTable is LayerTable && dataColumn is ObjectIDColumn)
            continue;

          // Inactive tables drop visibility and colour columns; toggling IsActive reselects the
          // table, which rebuilds the grid without or with them.
          if (!lmTable.IsActive && (dataColumn is VisibilityColumn || dataColumn is ColorColumn))
            continue;

          DataGridColumn newColumn = null;

          // A class column whose target is a dropdown table shows plain text and edits through a
          // ComboBox fed by that table's binding list. The chosen value is written to the row on
          // every change, not on focus loss. Its header stays the column name, a string, which
          // ElementDataGridCell_PreviewMouseDown relies on.
          if (dataColumn is ClassColumn classcolumn && this.LmDataModelView.LmData.LamaTables.GetTable(classcolumn.TableId) is DropdownTable) {

            newColumn = new DataGridTemplateColumn {
              Header = colName
            };

            DataTemplate cellTemplate = new DataTemplate();
            FrameworkElementFactory textTemplate = new FrameworkElementFactory(typeof(TextBlock));
            textTemplate.SetBinding(TextBlock.TextProperty, new Binding(colName) { Mode = BindingMode.OneWay });
            cellTemplate.VisualTree = textTemplate;

            ((newColumn as DataGridTemplateColumn).CellTemplate) = cellTemplate;

            var cellEditingTemplate = new DataTemplate();
            FrameworkElementFactory cbTemplate = new FrameworkElementFactory(typeof(ComboBox));
            Binding cbBinding = new Binding("dynamicList") {
              Source = this.LmDataModelView.DropDownBindingList.GetBinding(classcolumn.TableId),
              Mode = BindingMode.OneWay
            };
            cbTemplate.SetBinding(ItemsControl.ItemsSourceProperty, cbBinding);
            cbTemplate.SetBinding(ComboBox.SelectedValueProperty,
            new Binding(colName) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            cellEditingTemplate.VisualTree = cbTemplate;

            ((newColumn as DataGridTemplateColumn).CellEditingTemplate) = cellEditingTemplate;
          } else {

            // Create Template Column fo Bool Column
            if (dataColumn is LeafColumn leafColumn && leafColumn.LamaDataType == typeof(bool)) {

              // Bool leaf columns use the same text-plus-ComboBox pattern, with the fixed
              // BoolOptions list as choices.
              newColumn = new DataGridTemplateColumn {
                Header = colName
              };

              DataTemplate cellTemplate = new DataTemplate();
              FrameworkElementFactory textTemplate = new FrameworkElementFactory(typeof(TextBlock));
              textTemplate.SetBinding(TextBlock.TextProperty, new Binding(colName) { Mode = BindingMode.OneWay });
              cellTemplate.VisualTree = textTemplate;

              ((newColumn as DataGridTemplateColumn).CellTemplate) = cellTemplate;

              var cellEditingTemplate = new DataTemplate();
              FrameworkElementFactory cbTemplate = new FrameworkElementFactory(typeof(ComboBox));
              Binding cbBinding = new Binding("BoolOptions") {
                Source = this.LmDataModelView.DropDownBindingList,
                Mode = BindingMode.OneWay
              };
              cbTemplate.SetBinding(ItemsControl.ItemsSourceProperty, cbBinding);
              cbTemplate.SetBinding(ComboBox.SelectedValueProperty,
              new Binding(colName) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
              cellEditingTemplate.VisualTree = cbTemplate;

              ((newColumn as DataGridTemplateColumn).CellEditingTemplate) = cellEditingTemplate;
            }

            // Create Column with Bulb Image as Header for VisibilityColumns
            else if (dataColumn is VisibilityColumn) {
              // Visibility columns show a bulb image as header; since that header is not a string,
              // clicking these cells never opens a linked table.
              var image = new Image {
                Source = new BitmapImage(new Uri(@"pack://application:,,,/LayerManagerUI;component/Images/LayerBulb.png")),
                Name = "Bulb",
                Stretch = Stretch.None,
                HorizontalAlignment = HorizontalAlignment.Center
              };
              Binding visibilityBinding = new Binding(colName);
              newColumn = new DataGridCheckBoxColumn {
                Header = image,
                Binding = visibilityBinding,
              };
            }

            // Create Column with Min Max Image as Header for ValueColumns
            else if (dataColumn is ValueColumn valueColumn) {
              // Value columns write back on focus loss and take their header image from the
              // column's IsEqual state; MinMaxColumnHeader_MouseDoubleClick toggles that state and
              // swaps the image.
              Binding columnBinding = new Binding(colName) {
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
              };
              Image image = WPFHelper.GetImageByValueColumn(valueColumn);

              newColumn = new DataGridTextColumn {
                Header = image,
                Binding = columnBinding,
              };
            }

            // Create Default Column
            else {
              // Any other column is a plain text column headed by its column name and committed
              // when the cell loses focus.
              Binding columnBinding = new Binding(colName) {
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
              };
              newColumn = new DataGridTextColumn {
                Header = colName,
                Binding = columnBinding,
              };
            }
          }

          // Visibility and colour columns keep their natural width; all others get at least 30
          // pixels.
          if (!(dataColumn is VisibilityColumn) && !(dataColumn is ColorColumn))
            newColumn.MinWidth = 30;

          // Read-only rules apply after the column kind is chosen: the layer name of a bool table,
          // multi-value extension columns, which are edited through SetItems instead, and class
          // columns pointing to a Rhino table cannot be typed into.
          if (lmTable is BoolTable && dataColumn is LayerNameColumn)
            newColumn.IsReadOnly = true;

          // Set ReadOnly for LayerTables if Extension Column is connected to more than one object 
          if (dataColumn is ExtensionColumn extensionColumn1 && extensionColumn1.IsMultiple)
            newColumn.IsReadOnly = true;

          // Set ReadOnly for ElementTable
          if (dataColumn is ClassColumn classcolumn1 && this.LmDataModelView.LmData.LamaTables.GetTable(classcolumn1.TableId) is RhinoTable)
            newColumn.IsReadOnly = true;

          // Set MultipleColumnCell for ExtensionColumn to open MultiselectDialoge window 
          if (dataColumn is ExtensionColumn extensionColumn && extensionColumn.IsMultiple)
            newColumn.CellStyle = (Style)this.Resources["MultipleColumnCell"];

          // Set ColorColumnCell for ColorColumn to open Rhino color picker
          if (dataColumn is ColorColumn)
            newColumn.CellStyle = (Style)this.Resources["ColorPickerCell"];

          // The min/max header style goes with the image header set above for value columns.
          if (dataColumn is ValueColumn)
            newColumn.HeaderStyle = (Style)this.Resources["MinMaxColumnHeader"];

          dataGrid.Columns.Add(newColumn);

        }

        // Items come from the table's DefaultView, so grid edits land in the DataTable rows that
        // the row handlers index by grid position.
        dataGrid.ItemsSource = lmTable.DefaultView;

      }
      return dataGrid;
    }

    /// <summary>
    /// Opens the lower area: a 4-pixel splitter row and a linked-table row of at least 100 pixels.
    /// </summary>
    private void ShowTableDataGrid() {
      this.ElementGrid.RowDefinitions[1].Height = new GridLength(4);
      this.ElementGrid.RowDefinitions[2].Height = new GridLength(100);
      this.ElementGrid.RowDefinitions[2].MinHeight = 100;

      this.elementGridSplitter.IsEnabled = true;
    }

    /// <summary>
    /// Collapses both rows and also drops the minimum height, since a MinHeight of 100 would
    /// otherwise keep the lower row open.
    /// </summary>
    private void HideTableDataGrid() {
      this.ElementGrid.RowDefinitions[1].Height = new GridLength(0);
      this.ElementGrid.RowDefinitions[2].Height = new GridLength(0);
      this.ElementGrid.RowDefinitions[2].MinHeight = 0;

      this.elementGridSplitter.IsEnabled = false;
    }

    /// <summary>
    /// Filters typed characters in a grid cell by the column's data type. The proposed text is the
    /// cell's current text with the new characters appended at the end. A character matching the
    /// type's regex is rejected, and the proposed text must also pass the type's validation rule; a
    /// rejection sets Handled so the character never reaches the cell. Multi-value extension
    /// columns are left alone.
    /// </summary>
    private void DataGridCell_OnPreviewTextInput(object sender, TextCompositionEventArgs e) {

      // check for type and input if not possible dont add input --------------------
      if (sender is DataGridCell dataGridCell) {
        TextBox tBox = WPFHelper.FindChild<TextBox>(dataGridCell);
        if (tBox == null)
          return;

        string proposedText = tBox.Text + e.Text;

        DataGrid dataGrid = WPFHelper.FindAncestor<DataGrid>(dataGridCell);
        if (dataGrid == null)
          return;

        int index = NameParserExt.GetIndex(dataGrid.Name);
        if (index == -1)
          return;

        LamaTable lmTable = this.LmDataModelView.LmData.LamaTables[index];
        DataColumn dtColumn = WPFHelper.GetDataColumnByColumnHeader(lmTable, dataGridCell.Column);

        if (dtColumn is LamaColumn lmColumn) {

          // dont edit multi columns
          if (dtColumn is ExtensionColumn extColumn && extColumn.IsMultiple)
            return;

          // A regex match marks forbidden input; a non-match sets Handled to false, but the
          // validation below can still reject.
          Regex regex = WPFHelper.GetRegexFromType(lmColumn.LamaDataType);
          if (regex != null)
            e.Handled = regex.IsMatch(e.Text);

          ValidationRule valRule = WPFHelper.GetValidationRuleFromType(lmColumn.LamaDataType);
          ValidationResult valResult = valRule.Validate(proposedText, CultureInfo.InvariantCulture);
          if (!valResult.IsValid)
            e.Handled = true;
        }

      }
    }

    #endregion
    #region Event Handler

    #region Element ListBox EventHandler

    /// <summary>
    /// Acts only when isInterAction_Element is set, and clears it at once so selection changes made
    /// while building do not run it again. The "+" item opens the add-table menu; any other item
    /// rebuilds the upper area as a button strip on the right and the table's grid filling the
    /// rest.
    /// </summary>
    private void ElementListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {

      if (this.isInterAction_Element) {
        this.isInterAction_Element = false;

        if (this.elementListBox.SelectedItem is ListBoxItem selectedItem) {
          if (selectedItem.Content != null && selectedItem.Content.Equals(addSign)) {
            ContextMenu addTableMenu = this.CreateContextMenu();
            addTableMenu.IsOpen = true;
          } else {

            this.elementDockPanel.Children.Clear();

            LamaTable lmTable = this.GetSelectedLamaTable();

            StackPanel elementPanel = this.CreateStackPanel(lmTable, NameParserExt.TypeEnum.Element);
            elementPanel.Name = NameParserExt.WriteName("StackPanel", this.LmDataModelView.LmData.LamaTables.IndexOf(lmTable), NameParserExt.TypeEnum.Element);
            DockPanel.SetDock(elementPanel, Dock.Right);
            this.elementDockPanel.Children.Add(elementPanel);


            // Added after the strip so that, as the DockPanel's last child, the grid takes the
            // remaining space.
            DataGrid elementDataGrid = this.CreateDataGrid(lmTable, NameParserExt.TypeEnum.Element);
            DockPanel.SetDock(elementDataGrid, Dock.Top);
            this.elementDockPanel.Children.Add(elementDataGrid);

            // A linked-table grid from the previous table no longer matches, so the lower area is
            // collapsed.
            this.HideTableDataGrid();

          }

          // Recorded for the "+" item as well as table tabs; the context-menu handlers reselect
          // from this value.
          this.indexPreviousItem_Element = this.elementListBox.SelectedIndex;

        }
      }
    }

    /// <summary>
    /// Builds the menu of five table types. A click adds a table to LamaTables, and closing the
    /// menu, with or without a choice, rebuilds the list.
    /// </summary>
    private ContextMenu CreateContextMenu() {
      ContextMenu contextMenu = new ContextMenu {
        Style = (Style)this.Resources["StandardContextMenu"]
      };
      contextMenu.Closed += this.AddViewContextMenu_Closed;

      MenuItem newElementItem = new MenuItem {
        Header = this.CreateTableTypeDockPanel("Element")
      };
      newElementItem.Click += this.AddElementTable_Click;

      MenuItem newDropDownItem = new MenuItem {
        Header = this.CreateTableTypeDockPanel("DropDown")
      };
      newDropDownItem.Click += this.AddDropDownTable_Click;

      MenuItem newBoolItem = new MenuItem {
        Header = this.CreateTableTypeDockPanel("Bool")
      };
      newBoolItem.Click += this.AddBoolTable_Click;

      MenuItem newTextItem = new MenuItem {
        Header = this.CreateTableTypeDockPanel("Text")
      };
      newTextItem.Click += this.AddTextTable_Click;

      MenuItem newNumberItem = new MenuItem {
        Header = this.CreateTableTypeDockPanel("Number")
      };
      newNumberItem.Click += this.AddNumberTable_Click;

      contextMenu.Items.Add(newElementItem);
      contextMenu.Items.Add(newDropDownItem);
      contextMenu.Items.Add(newBoolItem);
      contextMenu.Items.Add(newTextItem);
      contextMenu.Items.Add(newNumberItem);

      return contextMenu;
    }

    private DockPanel CreateTableTypeDockPanel(string name) {
      DockPanel dockPanel = new DockPanel {
        AllowDrop = true
      };

      CheckBox colorToggleButton = new CheckBox {
        Style = (Style)this.Resources["ToggleButton_ListBoxItem"],
        BorderBrush = this.GetColorBrushByTable(name),
        Background = this.GetColorBrushByTable(name),
        IsChecked = false,
        Width = 4,
      };
      DockPanel.SetDock(colorToggleButton, Dock.Left);

      TextBlock textBlock = new TextBlock {
        Text = name,
        Margin = new Thickness(5, 0, 0, 0),
      };
      DockPanel.SetDock(textBlock, Dock.Left);

      dockPanel.Children.Add(colorToggleButton);
      dockPanel.Children.Add(textBlock);

      return dockPanel;
    }

    private void AddViewContextMenu_Closed(object sender, RoutedEventArgs e) {
      this.InitElementTabItems();
      // Count - 4 is the last shown tab, just before its placeholder, the "+" item and the empty
      // item. With three tables shown the list has nine items and position 5 is table 2's tab,
      // which is the newly appended table if the filter shows it. With nothing shown the value
      // falls out of range and no table is selected.
      Raise_SelectionChangedEvent(this.elementListBox.Items.Count - 4);
    }

    /// <summary>
    /// Each add handler appends a new active table named "Table" of one type; the list is rebuilt
    /// when the menu closes.
    /// </summary>
    private void AddElementTable_Click(object sender, RoutedEventArgs e) {
      RhinoElementTable newTable = new RhinoElementTable("Table") {
        IsActive = true
      };

      this.LmDataModelView.LmData.LamaTables.Add(newTable);
    }

    private void AddDropDownTable_Click(object sender, RoutedEventArgs e) {
      DropdownTable newTable = new DropdownTable("Table") {
        IsActive = true
      };

      this.LmDataModelView.LmData.LamaTables.Add(newTable);
    }

    private void AddBoolTable_Click(object sender, RoutedEventArgs e) {
      BoolTable newTable = new BoolTable("Table") {
        IsActive = true
      };

      this.LmDataModelView.LmData.LamaTables.Add(newTable);
    }

    private void AddNumberTable_Click(object sender, RoutedEventArgs e) {
      NumberTable newTable = new NumberTable("Table") {
        IsActive = true
      };

      this.LmDataModelView.LmData.LamaTables.Add(newTable);
    }

    private void AddTextTable_Click(object sender, RoutedEventArgs e) {
      TextTable newTable = new TextTable("Table") {
        IsActive = true
      };

      this.LmDataModelView.LmData.LamaTables.Add(newTable);
    }

    /// <summary>
    /// Selects a list position as if the user had clicked it. Setting -1 first with the gate off
    /// clears the selection silently, so choosing the same position again still raises a change.
    /// Positions from 0 to one below the "+" item set the gate so the grid is built; others select
    /// the empty item with the gate off. For example, with seven items, 3 shows table 1, while 5 or
    /// -1 shows nothing.
    /// </summary>
    private void Raise_SelectionChangedEvent(int indexAfter){
      this.elementDockPanel.Children.Clear();

      this.isInterAction_Element = false;
      this.elementListBox.SelectedIndex = -1;

      Func<int, bool> isInIndexRange = (x) => -1 < x && x < this.IndexAddItem_Element;

      this.isInterAction_Element = isInIndexRange(indexAfter);
      this.elementListBox.SelectedIndex = isInIndexRange(indexAfter) ? indexAfter : this.IndexDefaultItem_Element;
    }

    /// <summary>
    /// Attached to both left and right presses on header parts, so only a press on a list item or
    /// name box lets the following selection change build a grid.
    /// </summary>
    private void ElementHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      if (e.Source is ListBoxItem || e.Source is TextBox)
        this.isInterAction_Element = true;
    }

    /// <summary>
    /// Stores the new active state in the table found by the checkbox's name, colours the strip
    /// with the table brush when active and white when not, and reselects the current position so
    /// the grid is rebuilt with or without visibility and colour columns.
    /// </summary>
    private void CheckBoxTableItemColor_Changed(object sender, RoutedEventArgs e) {
      if (sender is CheckBox checkBox) {
        int index = NameParserExt.GetIndex(checkBox.Name);
        LamaTable lmTable = this.LmDataModelView.LmData.LamaTables[index];
        if (lmTable == null)
          return;

        lmTable.IsActive = checkBox.IsChecked.GetValueOrDefault();
        checkBox.Background = checkBox.IsChecked.GetValueOrDefault() ? this.GetColorBrushByTable(lmTable) : Brushes.White;

        this.Raise_SelectionChangedEvent(this.elementListBox.SelectedIndex);

      }
    }

    #endregion
    #region Table Control EventHandler

    /// <summary>
    /// Finds the first DataGrid in the area given by the button's type rather than matching by
    /// name; each area holds one grid.
    /// </summary>
    private void BtnAddRow_Click(object sender, RoutedEventArgs e) {
      if (sender is Button btn) {

        NameParserExt.TypeEnum elementTyp = NameParserExt.GetType(btn.Name);

        DockPanel dockElement = elementTyp == NameParserExt.TypeEnum.Element ? this.elementDockPanel : this.tableDockPanel;
        DataGrid dataGrid = WPFHelper.FindChild<DataGrid>(dockElement);

        this.AddRow(dataGrid);
      }
    }

    /// <summary>
    /// Finds the grid by the name it would have for this button's table index and area, then
    /// removes its selected row; the two move handlers below work the same way.
    /// </summary>
    private void BtnDeleteRow_Click(object sender, RoutedEventArgs e) {
      if (sender is Button btn) {
        int index = NameParserExt.GetIndex(btn.Name);
        NameParserExt.TypeEnum elementTyp = NameParserExt.GetType(btn.Name);

        string dataGridName = NameParserExt.WriteName("DataGrid", index, elementTyp);
        DockPanel dockElement = elementTyp == NameParserExt.TypeEnum.Element ? this.elementDockPanel : this.tableDockPanel;
        DataGrid dataGrid = WPFHelper.FindChild<DataGrid>(dockElement, dataGridName);

        this.RemoveRow(dataGrid);
      }
    }

    private void btnMoveDown_Click(object sender, RoutedEventArgs e) {
      if (sender is Button btn) {
        int index = NameParserExt.GetIndex(btn.Name);
        NameParserExt.TypeEnum elementTyp = NameParserExt.GetType(btn.Name);

        string dataGridName = NameParserExt.WriteName("DataGrid", index, elementTyp);
        DockPanel dockElement = elementTyp == NameParserExt.TypeEnum.Element ? this.elementDockPanel : this.tableDockPanel;
        DataGrid dataGrid = WPFHelper.FindChild<DataGrid>(dockElement, dataGridName);

        this.MoveDownRow(dataGrid);
      }
    }

    private void BtnMoveUp_Click(object sender, RoutedEventArgs e) {
      if (sender is Button btn) {
        int index = NameParserExt.GetIndex(btn.Name);
        NameParserExt.TypeEnum elementTyp = NameParserExt.GetType(btn.Name);

        string dataGridName = NameParserExt.WriteName("DataGrid", index, elementTyp);
        DockPanel dockElement = elementTyp == NameParserExt.TypeEnum.Element ? this.elementDockPanel : this.tableDockPanel;
        DataGrid dataGrid = WPFHelper.FindChild<DataGrid>(dockElement, dataGridName);

        this.MoveUpRow(dataGrid);
      }
    }

    /// <summary>
    /// Opens ManageColumns for the button's table when it is an extension table. Topmost is dropped
    /// while the modal dialog is open and restored afterwards; on OK the current position is
    /// reselected so the grid shows the new columns.
    /// </summary>
    private void BtnSetColumn_Click(object sender, RoutedEventArgs e) {
      if (sender is Button btn) {
        int index = NameParserExt.GetIndex(btn.Name);
        LamaTable lmTable = this.LmDataModelView.LmData.LamaTables[index];

        if (lmTable is IExtensionTable ext) {
          this.Topmost = false;
          ManageColumns manageColumnsDialog = new ManageColumns(ext, this.LmDataModelView.LmData);
          manageColumnsDialog.ShowDialog();
          this.Topmost = true;

          if (manageColumnsDialog.DialogResult == true) {
            this.Raise_SelectionChangedEvent(this.elementListBox.SelectedIndex);
          }
        }
      }
    }

    /// <summary>
    /// Deletes the table whose header holds the clicked button, after confirmation, then rebuilds
    /// the list and reselects.
    /// </summary>
    private void btnDeleteElement_Click(object sender, RoutedEventArgs e) {
      if (sender is Button btn) {
        if (WPFHelper.FindAncestor<ListBoxItem>(btn) is ListBoxItem parent) {
          MessageBoxResult result = MessageBox.Show(
              "Table will be deleted permanently.\n\nContinue?",
              "Delete table", MessageBoxButton.YesNo);
          if (result == MessageBoxResult.Yes) {

            ListBoxItem selectedItem = this.elementListBox.SelectedItem as ListBoxItem;
            // List positions before the rebuild; the deleted tab and its placeholder take two.
            int selectedIndex = this.elementListBox.SelectedIndex;
            int deletedIndex = this.elementListBox.Items.IndexOf(parent);

            this.elementListBox.DataContext = null;

            // The table index comes from the tab's name, not its list position, because hidden
            // tables make the two differ.
            int index = NameParserExt.GetIndex(parent.Name);
            this.LmDataModelView.LmData.LamaTables.RemoveAt(index);

            this.InitElementTabItems();

            // If the deleted tab was selected or nothing was, position 0 is used; a selection
            // after it moves up two. For example, with tabs at 1, 3 and 5, deleting the tab at 3
            // while 5 is selected reselects 3.
            if (selectedItem == null || selectedItem.Equals(parent))
              selectedIndex = 0;
            else if (selectedIndex > deletedIndex)
              selectedIndex -= 2;

            this.Raise_SelectionChangedEvent(selectedIndex);
          }
        }
      }
    }

    #endregion
    #region Menüitem Control EventHandler
    /// <summary>
    /// Exports the tables checked in SelectTable to an .xlsx file chosen by the user. The Excel
    /// options are asked for each time and, on OK, copied into Settings before the parser is built
    /// from it. Cancelling a dialog or checking no table ends without writing.
    /// </summary>
    private void BtnExport_Click(object sender, RoutedEventArgs e) {
      if (this.LmDataModelView.LmData == null || this.LmDataModelView.LmData.LamaTables == null || this.LmDataModelView.LmData.LamaTables.Count == 0)
        return;

      // Topmost is turned off around each dialog so this window does not cover it.
      this.Topmost = false;
      SelectTable selectTableDialog = new SelectTable(this.LmDataModelView.LmData.LamaTables);
      selectTableDialog.ShowDialog();
      this.Topmost = true;

      if (selectTableDialog.CheckedTables == null || selectTableDialog.CheckedTables.Count == 0)
        return;

      if (selectTableDialog.DialogResult == true) {
        this.Topmost = false;
        SetExcelSettings setSettings = new SetExcelSettings(this.Settings);
        setSettings.ShowDialog();
        this.Topmost = true;

        if (setSettings.DialogResult == true) {
          this.Settings.MultipleSeperator = setSettings.LmExportSettings.MultipleSeperator;
          this.Settings.DecimalSeperator = setSettings.LmExportSettings.DecimalSeperator;
          this.Settings.Header = setSettings.LmExportSettings.Header;
          this.Settings.DecimalPlaces = setSettings.LmExportSettings.DecimalPlaces;
        }

        if (setSettings.DialogResult == true) {
          SaveFileDialog saveFileDialog = new SaveFileDialog {
            FileName = "Document",
            DefaultExt = ".xlsx",
            Filter = "Excel file|*.xlsx"
          };

          if (saveFileDialog.ShowDialog() == true) {

            string fileName = saveFileDialog.FileName;

            // The base and its model of ModelId are only checked: a missing base or model ends the
            // export without writing.
            LamaMainParser parser = new LamaMainParser();
            LamaBase lmBase = parser.ReadLamaBase();
            if (lmBase == null)
              return;

            LamaModel lmModel = lmBase.GetModel(this.LmDataModelView.LmData.ModelId);
            if (lmModel == null)
              return;
            ExcelParser exParser = new ExcelParser(this.Settings);

            exParser.WriteFile(selectTableDialog.CheckedTables, fileName);
          }
        }

      }
    }

    /// <summary>
    /// Reads an .xlsx file into the current LamaData after the Excel options are confirmed. Whether
    /// or not a file was read, the list is then rebuilt with nothing selected; only the early
    /// returns for an empty table list or a missing base or model skip that.
    /// </summary>
    private void BtnImport_Click(object sender, RoutedEventArgs e) {
      if (this.LmDataModelView.LmData == null || this.LmDataModelView.LmData.LamaTables == null || this.LmDataModelView.LmData.LamaTables.Count == 0)
        return;

      this.Topmost = false;
      SetExcelSettings setSettings = new SetExcelSettings(this.Settings);
      setSettings.ShowDialog();
      this.Topmost = true;

      if (setSettings.DialogResult == true) {
        this.Settings.MultipleSeperator = setSettings.LmExportSettings.MultipleSeperator;
        this.Settings.DecimalSeperator = setSettings.LmExportSettings.DecimalSeperator;
        this.Settings.Header = setSettings.LmExportSettings.Header;
        this.Settings.DecimalPlaces = setSettings.LmExportSettings.DecimalPlaces;
      }

      if (setSettings.DialogResult == true) {
        OpenFileDialog openFileDialog = new OpenFileDialog {
          FileName = "Document",
          DefaultExt = ".xlsx",
          Filter = "Excel file|*.xlsx"
        };

        if (openFileDialog.ShowDialog() == true) {

          string fileName = openFileDialog.FileName;

          LamaMainParser parser = new LamaMainParser();
          LamaBase lmBase = parser.ReadLamaBase();
          if (lmBase == null)
            return;

          LamaModel lmModel = lmBase.GetModel(this.LmDataModelView.LmData.ModelId);
          if (lmModel == null)
            return;

          ExcelParser exParser = new ExcelParser(this.Settings);

          exParser.ReadFile(this.LmDataModelView.LmData, fileName);
        }

      }

      this.InitElementTabItems();
      this.Raise_SelectionChangedEvent(-1);
    }

    [MustRefactor]
    private void Button_Ok_Click(object sender, RoutedEventArgs e) {

      this.DialogResult = true;
      this.Close();

    }

    #endregion
    #region filter elements
    /// <summary>
    /// Starts renaming: the name box becomes focusable and, if it takes focus, its current text is
    /// kept in textIntermediate; otherwise it goes back to not focusable.
    /// </summary>
    private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
      TextBox textBox = sender as TextBox;
      textBox.Focusable = true;
      if (textBox.Focus()) {
        this.textIntermediate = textBox.Text;
      } else {
        textBox.Focusable = false;
      }
    }

    /// <summary>
    /// Enter ends renaming by moving and then clearing keyboard focus, which raises the lost-focus
    /// handling that commits the name.
    /// </summary>
    private void TextBox_KeyDown(object sender, KeyEventArgs e) {
      if (e.Key == Key.Return) {
        TextBox textBox = sender as TextBox;

        textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        Keyboard.ClearFocus();
      }
    }

    /// <summary>
    /// Only boxes in renaming state, marked by Focusable, commit. A blank name is reverted to the
    /// saved text; a changed name is stored in the table found by the box's name and the list is
    /// rebuilt, which replaces the box with a fresh non-focusable one, then the same position is
    /// reselected.
    /// </summary>
    private void TextBox_LostFocus(object sender, RoutedEventArgs e) {
      TextBox textBox = sender as TextBox;

      if (textBox.Focusable) {
        if (string.IsNullOrWhiteSpace(textBox.Text)) {
          textBox.Text = this.textIntermediate;
        } else if (this.textIntermediate != textBox.Text) {
          string name = textBox.Text;
          int index = NameParserExt.GetIndex(textBox.Name);

          LamaTable table = this.LmDataModelView.LmData.LamaTables[index];
          table.Name = name;
          int indexAfter = this.elementListBox.SelectedIndex;
          this.InitElementTabItems();

          this.Raise_SelectionChangedEvent(indexAfter);
        }
      }
    }

    private void TextBox_GotFocus(object sender, RoutedEventArgs e) {
      SetAllowLostFocus();
    }

    /// <summary>
    /// async void, so the focus handler returns at once: allowLostFocus stays off for 5 ms, then
    /// the continuation on the UI thread turns it back on.
    /// </summary>
    private async void SetAllowLostFocus() {
      this.allowLostFocus = false;
      await Task.Delay(TimeSpan.FromMilliseconds(5));
      this.allowLostFocus = true;
    }
    /// <summary>
    /// While allowLostFocus is off, a request to move keyboard focus away is cancelled, so a name
    /// box keeps the focus it has just received.
    /// </summary>
    private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
      if (!this.allowLostFocus)
        e.Handled = true;
    }

    /// <summary>
    /// Rejects characters that match WPFHelper's limited-string regex from table names.
    /// </summary>
    private void OnPreviewTextInput_TableName(object sender, TextCompositionEventArgs e) {

      if (sender is TextBox) {
        Regex regex = WPFHelper.GetLimitedStringRegex();
        if (regex != null)
          e.Handled = regex.IsMatch(e.Text);
      }
    }

    /// <summary>
    /// Blocks the space key in boxes that use this handler.
    /// </summary>
    private void TextSpace_PreviewKeyDown(object sender, KeyEventArgs e) {
      if (e.Key == Key.Space)
        e.Handled = true;
    }
    #endregion
    #region key gestures
    /// <summary>
    /// Left Ctrl with +, -, Down or Up adds, removes or moves rows, for non-bool layer tables.
    /// </summary>
    private void dataGrid_KeyDown(object sender, KeyEventArgs e) {
      // Only the left Ctrl key counts; right Ctrl does nothing here.
      bool ctrlKey = Keyboard.IsKeyDown(Key.LeftCtrl);
      if (!ctrlKey)
        return;

      if (sender is DataGrid dataGrid) {
        int index = NameParserExt.GetIndex(dataGrid.Name);
        LamaTable lmTable = this.LmDataModelView.LmData.LamaTables[index];

        // Bool tables are excluded, in line with their disabled row buttons. Handled is set for
        // each shortcut used so the grid does not also treat the key as navigation.
        if (lmTable is ILayerTable && !(lmTable is BoolTable)) {
          if (e.Key == Key.OemPlus) {
            e.Handled = true;
            this.AddRow(dataGrid);
          }
          if (e.Key == Key.OemMinus) {
            e.Handled = true;
            this.RemoveRow(dataGrid);
          }
          if (e.Key == Key.Down) {
            e.Handled = true;
            this.MoveDownRow(dataGrid);
          }
          if (e.Key == Key.Up) {
            e.Handled = true;
            this.MoveUpRow(dataGrid);
          }
        }
      }
    }
    #endregion
    #region Helper

    /// <summary>
    /// Adds a new layer row at the end of the table, then moves it to just below the selected row
    /// and selects it. For example, with five rows and row 1 selected the new row goes from 5 to 2.
    /// With no selection the target is 0, the move is skipped and the row stays last. Tables that
    /// are not layer tables get no row.
    /// </summary>
    private void AddRow(DataGrid dataGrid) {

      int index = NameParserExt.GetIndex(dataGrid.Name);
      LamaTable lmTable = this.LmDataModelView.LmData.LamaTables[index];

      if (lmTable is ILayerTable layerTable) {
        LayerRow row = (LayerRow)layerTable.NewLayerRow();

        layerTable.AddLayerRow(row);

        int newRowIndex = dataGrid.Items.Count - 1;
        int targetIndex = dataGrid.SelectedIndex + 1;

        if (targetIndex > 0) {
          lmTable.MoveRow(newRowIndex, targetIndex);

          dataGrid.CurrentItem = dataGrid.Items[targetIndex];
          dataGrid.SelectedItem = dataGrid.Items[targetIndex];
        }
      }
    }

    /// <summary>
    /// Uses the grid's selected position as the index into the table's Rows, then selects a
    /// neighbour: the row now at the same position, the one before it if the last row was removed,
    /// or nothing if the first was. For example, removing row 3 of four selects row 2, and removing
    /// row 1 selects the former row 2.
    /// </summary>
    private void RemoveRow(DataGrid dataGrid) {
      if (dataGrid.Items != null && dataGrid.Items.Count > 0) {
        int tblIndex = NameParserExt.GetIndex(dataGrid.Name);
        int selectedIndex = dataGrid.SelectedIndex;

        if (selectedIndex > -1 && dataGrid.Items.Count > 0) {
          this.LmDataModelView.LmData.LamaTables[tblIndex].Rows.RemoveAt(selectedIndex);

          int newIndex = -1;
          if (selectedIndex > 0) {
            if (dataGrid.Items.Count > 0) {
              newIndex = selectedIndex == dataGrid.Items.Count
                  ? selectedIndex - 1
                  : selectedIndex;
            }
          }

          object nextItem = newIndex == -1 ? null : dataGrid.Items[newIndex];

          dataGrid.CurrentItem = nextItem;
          dataGrid.SelectedItem = nextItem;
        }
      }
    }

    /// <summary>
    /// Moves the selected row one down through the table's MoveRow and keeps it selected; does
    /// nothing on the last row or with no selection.
    /// </summary>
    private void MoveDownRow(DataGrid dataGrid) {
      if (dataGrid.Items != null && dataGrid.Items.Count > 1) {
        int selectedIndex = dataGrid.SelectedIndex;
        int targetIndex = selectedIndex + 1;

        if (selectedIndex > -1 && targetIndex < dataGrid.Items.Count) {
          int tblIndex = NameParserExt.GetIndex(dataGrid.Name);

          this.LmDataModelView.LmData.LamaTables[tblIndex].MoveRow(selectedIndex, targetIndex);

          dataGrid.CurrentItem = dataGrid.Items[targetIndex];
          dataGrid.SelectedItem = dataGrid.Items[targetIndex];
        }
      }
    }

    /// <summary>
    /// Mirror of MoveDownRow: needs a selection below the first row.
    /// </summary>
    private void MoveUpRow(DataGrid dataGrid) {
      if (dataGrid.Items != null && dataGrid.Items.Count > 1) {
        int selectedIndex = dataGrid.SelectedIndex;
        int targetIndex = selectedIndex - 1;

        if (selectedIndex > 0) {
          int tblIndex = NameParserExt.GetIndex(dataGrid.Name);

          this.LmDataModelView.LmData.LamaTables[tblIndex].MoveRow(selectedIndex, targetIndex);

          dataGrid.CurrentItem = dataGrid.Items[targetIndex];
          dataGrid.SelectedItem = dataGrid.Items[targetIndex];
        }
      }
    }

    /// <summary>
    /// Cell Event Handler for Color Picker
    /// </summary>
    private void SetColor_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
      // Opens Rhino's colour dialog with the clicked row's current colour and writes the chosen
      // colour back on OK. The parent grid is found by walking up the visual tree, and its name
      // gives the table index. The colour cell must hold a System.Drawing.Color for the cast to
      // work. The ItemsSource is reset afterwards so the grid shows the new value; cells of tables
      // that are not layer tables are ignored.
      DataGridCell cell = sender as DataGridCell;
      // find parent DataGrid
      DependencyObject parent = VisualTreeHelper.GetParent(cell);
      while (parent != null && parent.GetType() != typeof(DataGrid)) {
        parent = VisualTreeHelper.GetParent(parent);
      }
      DataGrid dataGrid = parent as DataGrid;

      int tableIndex = NameParser.GetIndex(dataGrid.Name);
      DataGridRow dataGridRow = DataGridRow.GetRowContainingElement(cell);
      int rowIndex = dataGridRow.GetIndex();
      LamaTable lamaTable = this.LmDataModelView.LmData.LamaTables[tableIndex];
      ILayerTable layerTable;
      if (lamaTable != null && (layerTable = lamaTable as ILayerTable) != null) {

        ColorColumn colorCol = layerTable.GetColorColumn();
        System.Drawing.Color currentColor = (System.Drawing.Color)lamaTable.Rows[rowIndex][colorCol];

        this.Topmost = false;
        if (Dialogs.ShowColorDialog(ref currentColor)) {
          lamaTable.Rows[rowIndex][colorCol] = currentColor;
        }
        this.Topmost = true;

        dataGrid.ItemsSource = null;
        dataGrid.ItemsSource = lamaTable.DefaultView;

        this.LayerManagerWin.Activate();
      }
    }

    /// <summary>
    /// Cell Event Handler to show the table related to an Extension Column below the element table
    /// </summary>

    private void ElementDataGridCell_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
      // Clicking a cell in the upper grid opens, in the lower area, the table its class column
      // refers to. Only string headers, that is named columns, are looked at; other cells, or
      // cells of tables without extensions, collapse the lower area. Nothing is rebuilt when the
      // shown linked table's name equals the clicked column's name.
      if (sender is DataGridCell dataGridCell) {

        DataGrid dataGrid = WPFHelper.FindAncestor<DataGrid>(dataGridCell);
        NameParserExt.TypeEnum elementTyp = NameParserExt.GetType(dataGrid.Name);
        // Cells of the lower grid never open a further level.
        if (elementTyp == NameParserExt.TypeEnum.Table)
          return;

        int index = NameParserExt.GetIndex(dataGrid.Name);
        LamaTable lmTable = this.LmDataModelView.LmData.LamaTables[index];

        if (lmTable is IExtensionTable extTable && dataGridCell.Column.Header.GetType() == typeof(string)) {

          string colName = dataGridCell.Column.Header.ToString();
          if (string.IsNullOrEmpty(colName))
            return;

          LamaTable relTable = this.GetRelatedLamaTable();
          if (relTable != null && relTable.Name == colName)
            return;

          this.tableDockPanel.Children.Clear();
          this.HideTableDataGrid();

          // The lower area is already cleared, so a name with no extension column, or an extension
          // column that is not a class column, leaves it collapsed.
          ExtensionColumn colExt = extTable.GetExtensionColumn(colName);
          if (colExt == null)
            return;

          if (colExt is ClassColumn classColumn) {
            LamaTable relatedTable = this.LmDataModelView.LmData.LamaTables.GetTable(classColumn.TableId);

            if (relatedTable != null) {
              StackPanel elementPanel = this.CreateStackPanel(relatedTable, NameParserExt.TypeEnum.Table);
              DockPanel.SetDock(elementPanel, Dock.Right);
              this.tableDockPanel.Children.Add(elementPanel);

              // The grid is added after the strip so it fills the rest of the lower DockPanel.
              DataGrid tableDataGrid = this.CreateDataGrid(relatedTable, NameParserExt.TypeEnum.Table);
              DockPanel.SetDock(tableDataGrid, Dock.Left);
              this.tableDockPanel.Children.Add(tableDataGrid);
              this.ShowTableDataGrid();

            }

          }
        } else {
          this.tableDockPanel.Children.Clear();
          this.HideTableDataGrid();
        }
      }
    }

    /// <summary>
    /// Returns the table shown in the lower area, found as the first grid under ElementGrid whose
    /// name carries the Table type, or null if there is none.
    /// </summary>
    private LamaTable GetRelatedLamaTable() {
      IEnumerable<DataGrid> childList = WPFHelper.FindChilds<DataGrid>(this.ElementGrid);
      foreach (DataGrid dataGrid in childList) {
        if (NameParserExt.GetType(dataGrid.Name) == NameParserExt.TypeEnum.Table) {
          int tableIndex = NameParserExt.GetIndex(dataGrid.Name);
          return this.LmDataModelView.LmData.LamaTables[tableIndex];
        }
      }
      return null;
    }

    /// <summary>
    /// Edits a multi-value extension cell on double click through SetItems. The cell text is split
    /// into a list with ToList, and the dialog's new list is joined again with ConcatToString and
    /// written into the row at the cell's row index. Cancelling leaves the cell unchanged.
    /// </summary>
    private void DataGridCellMultiple_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
      if (sender is DataGridCell dataGridCell) {

        DataGrid dataGrid = WPFHelper.FindAncestor<DataGrid>(dataGridCell);
        int index = NameParserExt.GetIndex(dataGrid.Name);
        LamaTable lmTable = this.LmDataModelView.LmData.LamaTables[index];

        if (lmTable is IExtensionTable extTable) {

          string colName = (string)dataGridCell.Column.Header;
          if (string.IsNullOrEmpty(colName))
            return;

          ExtensionColumn dtColumn = extTable.GetExtensionColumn(colName);
          if (dtColumn == null || !dtColumn.IsMultiple)
            return;

          DataGridRow row = WPFHelper.FindAncestor<DataGridRow>(dataGridCell);
          int rowIndex = row.GetIndex();

          string cellText = lmTable.Rows[rowIndex][dtColumn].ToString();
          List<string> cellValues = cellText.ToList<string>();
          ObservableCollection<object> options = null;

          // Choices come from the linked dropdown table, or the bool options for bool columns.
          // Otherwise options stays null and values are entered freely.
          if (dtColumn is ClassColumn dropdownColumn && this.LmDataModelView.LmData.LamaTables.GetTable(dropdownColumn.TableId) is DropdownTable) {
            TableBinding tableBinding = this.LmDataModelView.DropDownBindingList.GetBinding(dropdownColumn.TableId);
            options = tableBinding.dynamicList;
          }
          if (dtColumn is LeafColumn leafColumn && leafColumn.LamaDataType == typeof(bool)) {
            options = this.LmDataModelView.DropDownBindingList.BoolOptions;
          }

          // Tell SetItems whether the values refer to a Rhino element table or a dropdown table;
          // for any other column both stay false.
          bool isElementTable = false;
          bool isDropdownTable = false;

          if (dtColumn is ClassColumn clsColumn) {
            LamaTable clsLmTable = this.LmDataModelView.LmData.LamaTables.GetTable(clsColumn.TableId);
            isElementTable = clsLmTable is RhinoElementTable;
            isDropdownTable = clsLmTable is DropdownTable;
          }

          this.Topmost = false;
          SetItems setItems = new SetItems(cellValues, dtColumn.LamaDataType, options, isDropdownTable, isElementTable);
          setItems.ShowDialog();
          this.Topmost = true;

          if (setItems.DialogResult == true) {
            lmTable.Rows[rowIndex][dtColumn] = setItems.newValueList.ConcatToString();
          }
        }
      }
    }

    /// <summary>
    /// Toggles the column's IsEqual flag and redraws the header image from the new state.
    /// </summary>
    private void MinMaxColumnHeader_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
      if (sender is DataGridColumnHeader gridColHead) {
        DataGrid dataGrid = WPFHelper.FindAncestor<DataGrid>(gridColHead);
        int index = NameParserExt.GetIndex(dataGrid.Name);
        LamaTable lmTable = this.LmDataModelView.LmData.LamaTables[index];

        DataColumn dtColumn = WPFHelper.GetDataColumnByColumnHeader(lmTable, gridColHead.Column);
        if (dtColumn != null && dtColumn is ValueColumn valCol) {
          valCol.IsEqual = !valCol.IsEqual;
          gridColHead.Content = WPFHelper.GetImageByValueColumn(valCol);
        }
      }
    }

    private void TextBox_DragEventHandler(object sender, DragEventArgs e) {
      e.Handled = true;
    }

    /// <summary>
    /// Starts a drag from a header's drag rectangle while the left button is down; the data under
    /// "NameSource" is the rectangle name, from which the drop target reads the table index.
    /// DoDragDrop blocks until the drop ends.
    /// </summary>
    private void TabItem_PreviewMouseMove(object sender, MouseEventArgs e) {
      if (e.Source is Rectangle rectTabItem && NameParser.GetName(rectTabItem.Name) == "RectDragDrop") {
        if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed) {
          DataObject data = new DataObject();
          data.SetData("NameSource", rectTabItem.Name);
          DragDrop.DoDragDrop(rectTabItem, data, DragDropEffects.All);
        }
      }
    }

    /// <summary>
    /// Widens a placeholder to 25 pixels as a drop hint, except the two beside the dragged table,
    /// placeholders n and n+1 for table n, since dropping there would not move it.
    /// </summary>
    private void PlaceHolder_DragEnter(object sender, DragEventArgs e) {
      if (e.Source is ListBoxItem placeHolder && e.Data.GetData("NameSource") is string nameSource) {
        string nameTarget = placeHolder.Name;

        int tableIndex = NameParserExt.GetIndex(nameSource);
        int placeHolderIndex = NameParserExt.GetIndex(nameTarget);

        double newHeight = 25;

        if (tableIndex == placeHolderIndex || tableIndex == placeHolderIndex - 1)
          newHeight = 1.5;

        placeHolder.Height = newHeight;
      }
    }

    /// <summary>
    /// Moves the dragged table to the gap the placeholder marks. Taking the table out shifts later
    /// ones down, so a gap after it is one less. For example, table 0 dropped on placeholder 3 gets
    /// index 2, giving order 1, 2, 0, 3; table 3 dropped on placeholder 1 gets 1, giving 0, 3, 1,
    /// 2. The list is then rebuilt and the moved table selected.
    /// </summary>
    private void PlaceHolder_DropItem(object sender, DragEventArgs e) {
      if (e.Source is Control placeHolder && e.Data.GetData("NameSource") is string nameSource) {
        string nameTarget = placeHolder.Name;

        int tableIndex = NameParserExt.GetIndex(nameSource);
        int placeHolderIndex = NameParserExt.GetIndex(nameTarget);

        if (tableIndex == placeHolderIndex || tableIndex == placeHolderIndex - 1)
          return;

        LamaTable lamaTable = this.LmDataModelView.LmData.LamaTables[tableIndex];

        int newIndex = placeHolderIndex <= tableIndex ? placeHolderIndex : placeHolderIndex - 1;

        if (newIndex < LmDataModelView.LmData.LamaTables.Count) {
          this.LmDataModelView.LmData.LamaTables.Move(tableIndex, newIndex);
        } else {
          this.LmDataModelView.LmData.LamaTables.Add(lamaTable);
        }

        this.InitElementTabItems();

        // Turns a table index into its list position: placeholder, tab, placeholder, tab and so
        // on. Table n sits at 2m+1, m being the shown tables before it. For example, table 2 with
        // none hidden is at 5.
        newIndex = (this.LmDataModelView.LmData.LamaTables.Take(newIndex).Count(t => !this.IsHidedByFilter(t)) * 2) + 1;
        this.Raise_SelectionChangedEvent(newIndex);

      }
    }

    /// <summary>
    /// Shrinks the placeholder back to its resting 1.5-pixel height.
    /// </summary>
    private void PlaceHolder_DragLeave(object sender, DragEventArgs e) {
      if (sender is ListBoxItem placeHolder) {
        placeHolder.Height = 1.5;
      }
    }

    /// <summary>
    /// Commits pending edits in every grid under ElementGrid, upper and lower.
    /// </summary>
    private void CommitDataTables() {
      IEnumerable<DataGrid> childList = WPFHelper.FindChilds<DataGrid>(this.ElementGrid);
      foreach (DataGrid child in childList) {
        child.CommitEdit();
      }
    }

    /// <summary>
    /// Same, limited to grids whose name carries the given area type.
    /// </summary>
    private void CommitDataTables(NameParserExt.TypeEnum type) {
      IEnumerable<DataGrid> childList = WPFHelper.FindChilds<DataGrid>(this.ElementGrid);
      foreach (DataGrid child in childList) {
        if (NameParserExt.GetType(child.Name) == type)
          child.CommitEdit();
      }
    }

    /// <summary>
    /// Rebuilds the drop-down binding lists from all tables when a grid loses focus, so edits to a
    /// dropdown table show up in the ComboBox choices of other grids.
    /// </summary>
    private void DataGrid_LostFocus(object sender, RoutedEventArgs e) {
      if (sender is DataGrid dataGrid) {
        this.LmDataModelView.DropDownBindingList.UpdateBindings(this.LmDataModelView.LmData.LamaTables);
      }
    }

    private void LayerNameCell_LostFocus(object sender, RoutedEventArgs e) {
      if (sender is DataGridCell gridCell) {
        DataGrid dataGrid = WPFHelper.FindAncestor<DataGrid>(gridCell);
      }
    }

    private void DataGrid_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
      if (sender is DataGrid dataGrid) {

      }
    }

    /// <summary>
    /// When a cell in one area gets keyboard focus, edits still open in the other area's grids are
    /// committed: focus in an Element grid commits Table grids, and the reverse.
    /// </summary>
    private void LayerNameCell_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
      if (sender is DataGridCell gridCell) {
        DataGrid dataGrid = WPFHelper.FindAncestor<DataGrid>(gridCell);
        NameParserExt.TypeEnum type = NameParserExt.GetType(dataGrid.Name) == NameParserExt.TypeEnum.Element ?
            NameParserExt.TypeEnum.Table :
            NameParserExt.TypeEnum.Element;
        this.CommitDataTables(type);
      }
    }

    /// <summary>
    /// Commits any edit still open when the grid is unloaded, for instance when its dock panel is
    /// cleared for a new selection.
    /// </summary>
    private void DataGrid_Unloaded(object sender, RoutedEventArgs e) {
      if (sender is DataGrid dataGrid) {
        dataGrid.CommitEdit();

      }
    }

    #endregion

    #endregion

    #endregion
    #region Filter

    /// <summary>
    /// Handles the five type filter buttons. Without left Ctrl a click is exclusive: the clicked
    /// button alone stays checked, except that unchecking the only checked button checks all five
    /// again. With left Ctrl each button toggles on its own. The list is then rebuilt and the item
    /// with the previous selection's name is reselected, or nothing if it is now hidden.
    /// </summary>
    private void ToggleButton_Changed(object sender, RoutedEventArgs e) {
      if (sender is ToggleButton toggleButton) {
        if (this.isInternalSelection_ToggleButton)
          return;

        bool ctrlKey = Keyboard.IsKeyDown(Key.LeftCtrl);
        if (!ctrlKey) {
          // Set while the buttons are changed here, so the events those changes raise return at
          // once.
          this.isInternalSelection_ToggleButton = true;
          if (this.ToggleButton_CheckedTwiceSingle(toggleButton, true)) {
            this.ElementTableFilter.IsChecked = true;
            this.DropDownTableFilter.IsChecked = true;
            this.BoolTableFilter.IsChecked = true;
            this.TextTableFilter.IsChecked = true;
            this.NumberTableFilter.IsChecked = true;
          } else {
            this.ElementTableFilter.IsChecked = toggleButton.Name == this.ElementTableFilter.Name;
            this.DropDownTableFilter.IsChecked = toggleButton.Name == this.DropDownTableFilter.Name;
            this.BoolTableFilter.IsChecked = toggleButton.Name == this.BoolTableFilter.Name;
            this.TextTableFilter.IsChecked = toggleButton.Name == this.TextTableFilter.Name;
            this.NumberTableFilter.IsChecked = toggleButton.Name == this.NumberTableFilter.Name;
          }
          this.isInternalSelection_ToggleButton = false;
        }
        if (this.elementListBox == null)
          return;

        ListBoxItem item = this.elementListBox.SelectedItem as ListBoxItem;
        this.InitElementTabItems();
        int indexAfter = -1;
        if (item != null) {
          ListBoxItem newItem =
              this.elementListBox.Items
              .Cast<ListBoxItem>()
              .Where(i => i.Name == item.Name)
              .FirstOrDefault();
          indexAfter = this.elementListBox.Items.IndexOf(newItem);
        }
        this.Raise_SelectionChangedEvent(indexAfter);

      }
    }

    /// <summary>
    /// With switchIsChecked true, reports whether the button has just been unchecked while every
    /// other filter button is unchecked too, meaning the user clicked the only active filter. For
    /// example, with only Bool checked, clicking Bool leaves all five unchecked and returns true.
    /// With switchIsChecked false it asks whether the button is checked and all others are not. A
    /// null state or an unknown name gives false.
    /// </summary>
    private bool ToggleButton_CheckedTwiceSingle(ToggleButton toggleBtn, bool switchIsChecked) {
      bool checkedTwice;
      if (!switchIsChecked)
        checkedTwice = toggleBtn.IsChecked == true;
      else
        checkedTwice = (toggleBtn.IsChecked == null) ? false : !(toggleBtn.IsChecked == true);

      if (checkedTwice == false)
        return false;
      else if (toggleBtn.Name == this.ElementTableFilter.Name)
        return (this.DropDownTableFilter.IsChecked == false
            && this.BoolTableFilter.IsChecked == false
            && this.TextTableFilter.IsChecked == false
            && this.NumberTableFilter.IsChecked == false);
      else if (toggleBtn.Name == this.DropDownTableFilter.Name)
        return (this.ElementTableFilter.IsChecked == false
        && this.BoolTableFilter.IsChecked == false
        && this.TextTableFilter.IsChecked == false
        && this.NumberTableFilter.IsChecked == false);
      else if (toggleBtn.Name == this.BoolTableFilter.Name)
        return (this.DropDownTableFilter.IsChecked == false
            && this.ElementTableFilter.IsChecked == false
            && this.TextTableFilter.IsChecked == false
            && this.NumberTableFilter.IsChecked == false);
      else if (toggleBtn.Name == this.TextTableFilter.Name)
        return (this.DropDownTableFilter.IsChecked == false
            && this.BoolTableFilter.IsChecked == false
            && this.ElementTableFilter.IsChecked == false
            && this.NumberTableFilter.IsChecked == false);
      else if (toggleBtn.Name == this.NumberTableFilter.Name)
        return (this.DropDownTableFilter.IsChecked == false
            && this.BoolTableFilter.IsChecked == false
            && this.TextTableFilter.IsChecked == false
            && this.ElementTableFilter.IsChecked == false);
      else
        return false;
    }

    /// <summary>
    /// Refilters by name on every keystroke: rebuilds the list and reselects the previously
    /// selected item by its name if it is still shown. The null check covers calls made before the
    /// list box exists, such as during InitializeComponent.
    /// </summary>
    private void textBoxFilter_TextChanged(object sender, TextChangedEventArgs e) {
      if (this.elementListBox == null)
        return;

      ListBoxItem item = this.elementListBox.SelectedItem as ListBoxItem;
      this.InitElementTabItems();
      int indexAfter = -1;
      if (item != null) {
        ListBoxItem newItem =
            this.elementListBox.Items
            .Cast<ListBoxItem>()
            .Where(i => i.Name == item.Name)
            .FirstOrDefault();
        indexAfter = this.elementListBox.Items.IndexOf(newItem);
      }
      this.Raise_SelectionChangedEvent(indexAfter);

    }
    #endregion

    #region Brush

    private void ItemPanel_MouseLeave(object sender, MouseEventArgs e) => WPFHelper.ItemPanelMouseLeave(sender);
    private void ItemPanel_MouseEnter(object sender, MouseEventArgs e) => WPFHelper.ItemPanelMouseEnter_BtnDelete(sender);

    /// <summary>
    /// Maps a table type to its brush resource; a table of none of these types gets a transparent
    /// brush.
    /// </summary>
    public Brush GetColorBrushByTable(LamaTable table) {
      if (table is BoolTable)
        return this.Resources["BoolTableBrush"] as SolidColorBrush;
      else if (table is NumberTable)
        return this.Resources["NumberTableBrush"] as SolidColorBrush;
      else if (table is TextTable)
        return this.Resources["TextTableBrush"] as SolidColorBrush;
      else if (table is RhinoElementTable)
        return this.Resources["RhinoElementTableBrush"] as SolidColorBrush;
      else if (table is DropdownTable)
        return this.Resources["DropdownTableBrush"] as SolidColorBrush;
      else
        return Brushes.Transparent;
    }
    /// <summary>
    /// Same brushes keyed by the labels used in the add-table menu: "Bool", "Number", "Text",
    /// "Element" and "DropDown".
    /// </summary>
    public Brush GetColorBrushByTable(string name) {
      if (name == "Bool")
        return this.Resources["BoolTableBrush"] as SolidColorBrush;
      else if (name == "Number")
        return this.Resources["NumberTableBrush"] as SolidColorBrush;
      else if (name == "Text")
        return this.Resources["TextTableBrush"] as SolidColorBrush;
      else if (name == "Element")
        return this.Resources["RhinoElementTableBrush"] as SolidColorBrush;
      else if (name == "DropDown")
        return this.Resources["DropdownTableBrush"] as SolidColorBrush;
      else
        return Brushes.Transparent;
    }
    #endregion
    #region Helper


    /// <summary>
    /// A table is hidden when the filter button for its type is not checked or, if still shown,
    /// when the filter text is not blank and does not occur in its name, ignoring case. For
    /// example, filter text "wall" keeps "Wall_Types" and hides "Doors". A table of none of the
    /// five types is filtered only by name.
    /// </summary>
    private bool IsHidedByFilter(LamaTable tableDB) {
      bool ishidden = false;

      if (tableDB is RhinoElementTable)
        ishidden = this.ElementTableFilter.IsChecked != true;

      if (tableDB is DropdownTable)
        ishidden = this.DropDownTableFilter.IsChecked != true;

      if (tableDB is NumberTable)
        ishidden = this.NumberTableFilter.IsChecked != true;

      if (tableDB is TextTable)
        ishidden = this.TextTableFilter.IsChecked != true;

      if (tableDB is BoolTable)
        ishidden = this.BoolTableFilter.IsChecked != true;

      if (!ishidden)
        if (!string.IsNullOrWhiteSpace(this.textBoxFilter.Text))
          ishidden = !tableDB.Name.ToLower().Contains(this.textBoxFilter.Text.ToLower());

      return ishidden;
    }


    /// <summary>
    /// Resolves the selected list item to its table through the index in its name; returns null
    /// when nothing is selected, the name gives -1, or the index is past the end.
    /// </summary>
    private LamaTable GetSelectedLamaTable() {
      if (this.LmDataModelView.LmData.LamaTables == null || this.LmDataModelView.LmData.LamaTables.Count == 0)
        return null;

      ListBoxItem selectedItem = this.elementListBox.SelectedItem as ListBoxItem;
      if (selectedItem == null)
        return null;

      int selectedIndex = NameParserExt.GetIndex(selectedItem.Name);
      if (selectedIndex == -1 || selectedIndex > this.LmDataModelView.LmData.LamaTables.Count - 1)
        return null;

      return this.LmDataModelView.LmData.LamaTables[selectedIndex];
    }

    #endregion
    #region Context Menu EventHandler
    /// <summary>
    /// The copy and clone handlers append a duplicate of the selected table, made by Copy(false) or
    /// CloneLama, at the end of LamaTables, rebuild the list and reselect the original's position.
    /// </summary>
    private void CopyTable_Click(object sender, RoutedEventArgs e) {
      LamaTable lmTableOrigin = this.GetSelectedLamaTable();

      this.LmDataModelView.LmData.LamaTables.Add(lmTableOrigin.Copy(false));

      this.InitElementTabItems();
      this.Raise_SelectionChangedEvent(this.indexPreviousItem_Element);
    }

    private void CloneTable_Click(object sender, RoutedEventArgs e) {
      LamaTable lmTableOrigin = this.GetSelectedLamaTable();

      this.LmDataModelView.LmData.LamaTables.Add(lmTableOrigin.CloneLama());

      this.InitElementTabItems();
      this.Raise_SelectionChangedEvent(this.indexPreviousItem_Element);
    }

    /// <summary>
    /// Empties the selected table after confirmation, then rebuilds and reselects it.
    /// </summary>
    private void ClearTable_Click(object sender, RoutedEventArgs e) {
      MessageBoxResult result = MessageBox.Show(
         "Data will be removed from tables permanently.\n\nContinue?",
         "Clear Projects",
         MessageBoxButton.YesNo);
      if (result == MessageBoxResult.Yes) {
        LamaTable lmTable = this.GetSelectedLamaTable();

        lmTable.ClearLamaTable();

        this.InitElementTabItems();
        this.Raise_SelectionChangedEvent(this.indexPreviousItem_Element);
      }
    }

    /// <summary>
    /// Removes the selected table after confirmation. Reselecting two positions earlier lands on
    /// the tab before it; for example, deleting the tab at 5 selects 3, while deleting the first
    /// tab at 1 gives -1, so nothing is selected.
    /// </summary>
    private void DeleteTable_Click(object sender, RoutedEventArgs e) {
      MessageBoxResult result = MessageBox.Show(
          "Table will be deleted permanently.\n\nContinue?",
          "Delete Projects", MessageBoxButton.YesNo);

      if (result == MessageBoxResult.Yes) {

        LamaTable lmTable = this.GetSelectedLamaTable();


        this.LmDataModelView.LmData.LamaTables.Remove(lmTable);

        this.InitElementTabItems();

        this.Raise_SelectionChangedEvent(this.indexPreviousItem_Element - 2);

      }
    }
    #endregion
  }
}
