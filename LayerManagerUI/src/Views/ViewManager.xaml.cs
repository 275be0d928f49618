/*
 * Shows a window that lists the views stored in LamaData and displays the table of the selected
 * view. InitListBox rebuilds the list box from LmViewModel.Data.LamaViews, putting thin
 * placeholder items between views that act as drop targets for reordering. Each edit (add, copy,
 * clear, delete, drop, filter change) rebuilds the list and then reselects an item through
 * RaiseSelectionChangedEvent. Selecting a view item runs InitDataGrid, which has the view model
 * build the view table and shows it next to a column of control buttons. The IsListBoxInterAction
 * flag gates the selection handler so that list changes made in code do not rebuild the grid.
 */
using System.Windows;
using System.Linq;
using System.Collections.Generic;

using LayerManager.Data;
using LayerManager.Base;
using LayerManager.Helpers;

using LayerManagerUI.Helpers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Threading.Tasks;
using System;
using Data = System.Data;
using System.Windows.Media;
using LayerManagerUI.Views.SecondWindows;
using Microsoft.Win32;
using LayerManager;
using System.Windows.Documents;

namespace LayerManagerUI.Views
{
    /// <summary>
    /// Interaction logic for ViewManager.xaml
    /// </summary>
    public partial class ViewManager : Window
    {
        /// <summary>
        /// Content of the trailing list box item; ListBoxOptions_SelectionChanged compares against
        /// it to tell the add item from view items.
        /// </summary>
        private const string AddSign = "+";

        private ViewTableModelView LmViewModel { get; set; }

        /// <summary>
        /// Guard for ToggleButton_Changed: while true, filter toggle events are ignored, so the
        /// handler's own IsChecked writes and the initial XAML values do not trigger a rebuild.
        /// </summary>
        bool isInternalSelection_ToggleButton = false;

        /// <summary>
        /// Stays false for a few milliseconds after a rename text box gets focus; while false,
        /// TextBox_PreviewLostKeyboardFocus refuses to let focus leave, and TextBox_LostFocus skips
        /// committing.
        /// </summary>
        bool AllowLostFocus = false;

        /// <summary>
        /// When false, ListBoxOptions_SelectionChanged does nothing. InitListBox and
        /// RaiseSelectionChangedEvent clear it while they change the selection, and a preview mouse
        /// press on an item or its text box sets it again.
        /// </summary>
        bool IsListBoxInterAction = true;

        /// <summary>
        /// Text of the rename box when editing began; TextBox_LostFocus compares against it to
        /// decide whether a rename happened.
        /// </summary>
        string TextIntermediate = "";

        /// <summary>
        /// Builds the view model and list, then selects the first view. If data is null the
        /// constructor returns before any of this, including InitializeComponent.
        /// </summary>
        public ViewManager(LamaData data, CsvSettings csvSettings)
        {
            if (data == null) return;

            LmViewModel = new ViewTableModelView(data, csvSettings);
            LmViewModel.LmTable = data.LamaTables.RhinoCollectionTable();

            // Filter toggles raise their change events while XAML loads, and the list box may not
            // exist yet; the guard makes ToggleButton_Changed ignore them.
            isInternalSelection_ToggleButton = true;

            InitializeComponent();

            isInternalSelection_ToggleButton = false;

            InitListBox();

            // List index 0 becomes list box index 1, the item after the leading placeholder,
            // provided the first view is not filtered out.
            RaiseSelectionChangedEventByListIndex(0);
        }

        /// <summary>
        /// Runs only for selections the user makes, or for the valid index passed by
        /// RaiseSelectionChangedEvent. The "+" item appends a new standard view and selects it; any
        /// other item rebuilds the data grid.
        /// </summary>
        private void ListBoxOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsListBoxInterAction) return;
            var listBoxItem = ListBoxViews.SelectedItem as ListBoxItem;
            if (listBoxItem != null)
            {
                if (listBoxItem.Content != null && listBoxItem.Content.Equals(AddSign))
                {
                    var newView = new LamaView()
                    {
                        ViewTableType = ViewTableEnum.StandardViewTable
                    };
                    LmViewModel.Data.LamaViews.Add(newView);
                    InitListBox();
                    // The new view is last in LamaViews. If the standard filter hides it,
                    // ConvertToListBoxIndex returns -1 and nothing ends up selected.
                    RaiseSelectionChangedEventByListIndex(LmViewModel.Data.LamaViews.Count - 1);
                }
                else
                {
                    InitDataGrid();
                }
            }
        }

        /// <summary>
        /// Builds a menu offering a standard or validation view. The item handlers only append the
        /// view; AddViewContextMenu_Closed rebuilds the list and selects the new view once the menu
        /// closes.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            ContextMenu menu = new ContextMenu();
            menu.Style = this.Resources["StandardContextMenu"] as Style;
            menu.Closed += AddViewContextMenu_Closed;

            MenuItem standardViewItem = new MenuItem();
            standardViewItem.Header = "Standard";
            standardViewItem.Click += AddStandardView_Click;

            MenuItem validationViewItem = new MenuItem();
            validationViewItem.Header = "Validation";
            validationViewItem.Click += AddValidationView_Click;

            menu.Items.Add(standardViewItem);
            menu.Items.Add(validationViewItem);

            return menu;
        }

        /// <summary>
        /// Forces a fresh selection. Clearing to -1 with the flag off is ignored by the handler, so
        /// re-selecting the same index still fires SelectionChanged and rebuilds the grid. The flag
        /// is turned back on only when the index is inside the item range, so -1 leaves the grid
        /// empty and nothing selected.
        /// </summary>
        private void RaiseSelectionChangedEvent(int listBoxIndex)
        {
            DataGridDockPanel.Children.Clear();

            IsListBoxInterAction = false;
            ListBoxViews.SelectedIndex = -1;

            Func<int, bool> isValidIndex = (x) => -1 < x && x < ListBoxViews.Items.Count;

            IsListBoxInterAction = isValidIndex(listBoxIndex);

            ListBoxViews.SelectedIndex = listBoxIndex;
        }

        /// <summary>
        /// Takes a position in LamaViews rather than in the list box and translates it before
        /// selecting.
        /// </summary>
        private void RaiseSelectionChangedEventByListIndex(int listIndex)
        {
            var listBoxIndex = ConvertToListBoxIndex(listIndex);

            RaiseSelectionChangedEvent(listBoxIndex);
        }

        /// <summary>
        /// The list box holds a leading placeholder and one after each shown view, so a view sits
        /// at 1 + 2*(shown views before it). With three views and no filter: placeholders at 0, 2,
        /// 4 and 6, views at 1, 3 and 5, and the "+" item at 7. Invalid or hidden views map to -1.
        /// </summary>
        private int ConvertToListBoxIndex(int listIndex)
        {
            Func<int, bool> isValidIndex = (x) => -1 < x && x < LmViewModel.Data.LamaViews.Count() && !IsHidedByFilter(LmViewModel.Data.LamaViews[x]);

            // For example, list index 2 with view 0 hidden gives 1 + 2*1 = 3.
            return isValidIndex(listIndex) ? (1 + (2 * LmViewModel.Data.LamaViews.Take(listIndex).Count(v => !IsHidedByFilter(v)))) : -1;
        }

        /// <summary>
        /// Returns the view selected in the list box, found through the index held in the item
        /// name. Returns null when there are no views, no selection, or the name yields -1.
        /// </summary>
        private LamaView GetSelectedView()
        {
            if (LmViewModel.Data.LamaViews == null || LmViewModel.Data.LamaViews.Count == 0) return null;

            if (!(ListBoxViews.SelectedItem is ListBoxItem listBoxItem)) return null;

            var viewIndex = NameParserExt.GetIndex(listBoxItem.Name);

            if (viewIndex == -1) return null;

            return LmViewModel.Data.LamaViews[viewIndex];
        }

        /// <summary>
        /// Wired to both left and right preview button presses on view items, their text boxes and
        /// the add item. It turns the selection handler back on so the click that follows is
        /// treated as a user selection.
        /// </summary>
        private void ListBoxItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is ListBoxItem || e.Source is TextBox) IsListBoxInterAction = true;
        }

        /// <summary>
        /// Clears the grid area and stops early if there is no collection table, no selected view,
        /// or the view model produces no view table.
        /// </summary>
        private void InitDataGrid()
        {
            DataGridDockPanel.Children.Clear();

            if (LmViewModel.LmTable == null) return;

            var selectedView = GetSelectedView();

            if (selectedView == null) return;

            LmViewModel.UpdateViewTable(selectedView);

            if (LmViewModel.LmViewTable == null) return;

            // The control panel is added before the grid. A DockPanel lets its last child fill the
            // remaining space, so this order lets the grid take everything left of the buttons.
            var controlPanel = CreateControlPanel();
            DockPanel.SetDock(controlPanel, Dock.Right);
            DataGridDockPanel.Children.Add(controlPanel);

            var dataGrid = CreateDataGrid(LmViewModel.LmViewTable);
            DockPanel.SetDock(dataGrid, Dock.Left);
            DataGridDockPanel.Children.Add(dataGrid);
        }

        /// <summary>
        /// Rebuilds every item with the selection handler off, so clearing and refilling does not
        /// rebuild the grid. The result is a leading placeholder, each visible view followed by its
        /// placeholder, then the "+" item; with no views only "+" remains. The selection is lost,
        /// so callers reselect afterward.
        /// </summary>
        public void InitListBox()
        {
            IsListBoxInterAction = false;

            ListBoxViews.Items.Clear();

            if (LmViewModel.Data.LamaViews != null && LmViewModel.Data.LamaViews.Count > 0)
            {
                AddPlaceholderItem(0);

                foreach (var view in LmViewModel.Data.LamaViews)
                {
                    if (IsHidedByFilter(view))
                        continue;

                    AddListBoxItem(view);

                    // A placeholder carries the LamaViews index of the view after it. For example,
                    // view 2 is followed by placeholder 3, so dropping there inserts before view 3
                    // even when views in between are filtered out.
                    var index = LmViewModel.Data.LamaViews.IndexOf(view);
                    AddPlaceholderItem(index + 1);
                }
            }

            AddAddButton();

            IsListBoxInterAction = true;
        }

        /// <summary>
        /// Item names use the view's position in LamaViews, not in the list box, so names stay
        /// stable when the filter changes; ToggleButton_Changed relies on this to reselect by name.
        /// </summary>
        private void AddListBoxItem(LamaView item)
        {
            var index = LmViewModel.Data.LamaViews.IndexOf(item);

            var listBoxItem = CreateDataPanel(item, index, NameParserExt.TypeEnum.Model);

            ListBoxViews.Items.Add(listBoxItem);
        }

        private void AddAddButton()
        {
            var listBoxItem = CreateAddButton(NameParserExt.TypeEnum.Model);

            ListBoxViews.Items.Add(listBoxItem);
        }

        private void AddPlaceholderItem(int index)
        {
            var placeholderItem = CreateMetaDataPlaceholder(index, NameParserExt.TypeEnum.Model);

            ListBoxViews.Items.Add(placeholderItem);
        }

        /// <summary>
        /// Builds the button column beside the grid. Only the column button gets a Click handler;
        /// the add, remove, move-up and move-down buttons are created disabled. Both move buttons
        /// reuse Left.png rotated 90 or 270 degrees.
        /// </summary>
        private StackPanel CreateControlPanel()
        {
            int index = 0;
            var type = NameParserExt.TypeEnum.Table;

            var stackPanel = new StackPanel();
            stackPanel.Style = this.Resources["ControlStackPanel"] as Style;

            Button btnAddRow = new Button();
            btnAddRow.Name = NameParserExt.WriteName("btnAddRow", index, type);
            var imageAdd = new Image()
            {
                Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LayerManagerUI;component/Images/Plus.png", UriKind.RelativeOrAbsolute)),
                Stretch = System.Windows.Media.Stretch.Fill
            };
            btnAddRow.Content = imageAdd;
            stackPanel.Children.Add(btnAddRow);

            Button btnRemoveRow = new Button();
            btnRemoveRow.Name = NameParserExt.WriteName("btnDeleteRow", index, type);
            var imageRemove = new Image()
            {
                Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LayerManagerUI;component/Images/Minus.png", UriKind.RelativeOrAbsolute)),
                Stretch = System.Windows.Media.Stretch.Fill
            };
            btnRemoveRow.Content = imageRemove;
            stackPanel.Children.Add(btnRemoveRow);

            Button btnMoveUp = new Button();
            btnMoveUp.Name = NameParserExt.WriteName("btnMoveUp", index, type);
            // Rotation on a BitmapImage only takes effect when set between BeginInit and EndInit,
            // so this image is built in steps instead of with the URI constructor.
            var bitmapMoveUp = new System.Windows.Media.Imaging.BitmapImage();
            bitmapMoveUp.BeginInit();
            bitmapMoveUp.UriSource = new Uri("pack://application:,,,/LayerManagerUI;component/Images/Left.png", UriKind.RelativeOrAbsolute);
            bitmapMoveUp.Rotation = System.Windows.Media.Imaging.Rotation.Rotate90;
            bitmapMoveUp.EndInit();
            var imageMoveUp = new Image()
            {
                Source = bitmapMoveUp,
                Stretch = System.Windows.Media.Stretch.Fill
            };
            btnMoveUp.Content = imageMoveUp;
            stackPanel.Children.Add(btnMoveUp);

            Button btnMoveDown = new Button();
            btnMoveDown.Name = NameParserExt.WriteName("btnMoveDown", index, type);
            var bitmapMoveDown = new System.Windows.Media.Imaging.BitmapImage();
            bitmapMoveDown.BeginInit();
            bitmapMoveDown.UriSource = new Uri("pack://application:,,,/LayerManagerUI;component/Images/Left.png", UriKind.RelativeOrAbsolute);
            bitmapMoveDown.Rotation = System.Windows.Media.Imaging.Rotation.Rotate270; 
            bitmapMoveDown.EndInit();
            var imageMoveDown = new Image()
            {
                Source = bitmapMoveDown,
                Stretch = System.Windows.Media.Stretch.Fill
            };
            btnMoveDown.Content = imageMoveDown;
            stackPanel.Children.Add(btnMoveDown);

            Button btnSetColumns = new Button();
            btnSetColumns.Name = NameParserExt.WriteName("btnSetColumn", index, type);
            btnSetColumns.Click += BtnSetColumn_Click;
            var imageColumns = new Image()
            {
                Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LayerManagerUI;component/Images/Columns.png", UriKind.RelativeOrAbsolute)),
                Stretch = System.Windows.Media.Stretch.Fill
            };
            btnSetColumns.Content = imageColumns;
            stackPanel.Children.Add(btnSetColumns);

            btnAddRow.IsEnabled = false;
            btnRemoveRow.IsEnabled = false;
            btnMoveUp.IsEnabled = false;
            btnMoveDown.IsEnabled = false;

            return stackPanel;
        }

        /// <summary>
        /// Builds a read-only grid whose columns are generated from the view table's DefaultView,
        /// so the columns follow whatever the view model put in LmViewTable.
        /// </summary>
        private DataGrid CreateDataGrid(LamaTable viewTable)
        {
            DataGrid dataGrid = new DataGrid();
            dataGrid.ColumnWidth = DataGridLength.Auto;
            dataGrid.Margin = new Thickness(0, 0, 0, 0);
            dataGrid.CanUserAddRows = false;
            dataGrid.CanUserDeleteRows = false;
            dataGrid.CanUserResizeColumns = true;
            dataGrid.CanUserResizeRows = false;
            dataGrid.CanUserReorderColumns = false;
            dataGrid.IsReadOnly = true;
            dataGrid.AutoGenerateColumns = true;
            dataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
            dataGrid.Background = Brushes.White;
            dataGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

            dataGrid.Style = this.Resources["StandardDataGrid"] as Style;

            dataGrid.CommitEdit();

            // Assigning a DataTable as a source
            dataGrid.ItemsSource = viewTable.DefaultView;

            return dataGrid;
        }

        /// <summary>
        /// Builds one view row: a drag handle and an active check box on the left, a delete button
        /// on the right, and the name text box filling the rest. Each named part carries the view
        /// index, so handlers can find the view from the sender's name.
        /// </summary>
        private ListBoxItem CreateDataPanel(LamaView item, int index, NameParserExt.TypeEnum type)
        {
            var listBoxItem = new ListBoxItem();
            listBoxItem.Name = NameParserExt.WriteName("ListBoxItem", index, type);
            listBoxItem.MouseEnter += ItemPanel_MouseEnter;
            listBoxItem.MouseLeave += ItemPanel_MouseLeave;
            listBoxItem.PreviewMouseLeftButtonDown += ListBoxItem_MouseLeftButtonDown;
            listBoxItem.PreviewMouseRightButtonDown += ListBoxItem_MouseLeftButtonDown;

            var dockPanel = new DockPanel();
            dockPanel.Name = NameParserExt.WriteName("DockPanelHeader", index, NameParserExt.TypeEnum.Element);

            var dragArea = new Rectangle();
            dragArea.Name = NameParserExt.WriteName("RectDragDrop", index, type);
            dragArea.Style = this.Resources["RectangleDragDrop_ListBoxItem_Vertical"] as Style;
            dragArea.PreviewMouseMove += TabItem_PreviewMouseMove;
            dragArea.Margin = new Thickness(-2, 0, 0, 0);
            dragArea.AllowDrop = false;
            DockPanel.SetDock(dragArea, Dock.Left);
            dockPanel.Children.Add(dragArea);

            var activeCheckBox = new CheckBox();
            activeCheckBox.Name = NameParserExt.WriteName("CheckBoxTableItemColor", index, NameParserExt.TypeEnum.Element);
            activeCheckBox.Style = this.Resources["ToggleButton_ListBoxItem"] as Style;
            activeCheckBox.AllowDrop = false;
            // The border colour shows the view type; see GetColorBrushByView.
            activeCheckBox.BorderBrush = GetColorBrushByView(LmViewModel.LmTable, item);
            activeCheckBox.Checked += CheckBoxTableItemColor_Changed;
            activeCheckBox.Unchecked += CheckBoxTableItemColor_Changed;
            // The handlers are attached first, so an active view runs
            // CheckBoxTableItemColor_Changed right here, which paints its background. An inactive
            // view keeps the default, because IsChecked does not change.
            activeCheckBox.IsChecked = item.IsActive;
            activeCheckBox.Width = 4;
            activeCheckBox.Margin = new Thickness(2, 0, 0, 0);
            DockPanel.SetDock(activeCheckBox, Dock.Left);
            dockPanel.Children.Add(activeCheckBox);

            var btnDelete = new Button();
            btnDelete.Name = NameParserExt.WriteName("BtnDelete", index, type);
            btnDelete.Click += BtnDeleteItem_Click;
            btnDelete.Style = this.Resources["ItemButton"] as Style;
            DockPanel.SetDock(btnDelete, Dock.Right);
            dockPanel.Children.Add(btnDelete);

            var textBoxValue = new TextBox();
            textBoxValue.Name = NameParserExt.WriteName("TextBoxValue", index, type);
            textBoxValue.Margin = new Thickness(2, 0, 0, 0);
            textBoxValue.Text = item.Name;
            textBoxValue.PreviewTextInput += OnPreviewTextInput_TableName;

            textBoxValue.ContextMenu = this.Resources["LamaContextMenu"] as ContextMenu;
            textBoxValue.PreviewMouseLeftButtonDown += ListBoxItem_MouseLeftButtonDown;
            // With focus disabled, a single click selects the row instead of starting an edit;
            // TextBox_MouseDoubleClick turns focus on to rename.
            textBoxValue.Focusable = false;
            textBoxValue.Cursor = Cursors.Arrow;
            textBoxValue.Style = this.Resources["RenameTextBox"] as Style;

            dockPanel.Children.Add(textBoxValue);
            listBoxItem.Content = dockPanel;
            return listBoxItem;
        }

        /// <summary>
        /// Standard and validation views take their brush from window resources; any other type
        /// gets black.
        /// </summary>
        private Brush GetColorBrushByView(LamaTable lmTable, LamaView lmView)
        {
            if (lmView.ViewTableType == ViewTableEnum.StandardViewTable)
                return this.Resources["StandardViewTableBrush"] as SolidColorBrush;
            
            else if (lmView.ViewTableType == ViewTableEnum.ValidationViewTable)
                return this.Resources["ValidationViewTableBrush"] as SolidColorBrush;
            
            return Brushes.Black;
        }

        /// <summary>
        /// Saves the active state on the view, colours the check box by view type when checked and
        /// white when unchecked, then re-selects the current list box index so the grid is rebuilt.
        /// </summary>
        private void CheckBoxTableItemColor_Changed(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                var viewIndex = NameParserExt.GetIndex(checkBox.Name);
                var lmView = LmViewModel.Data.LamaViews[viewIndex];

                if (lmView == null) return;

                lmView.IsActive = checkBox.IsChecked.GetValueOrDefault();

                checkBox.Background = checkBox.IsChecked.GetValueOrDefault() ?
                    GetColorBrushByView(LmViewModel.LmTable, lmView) :
                    Brushes.White;

                RaiseSelectionChangedEvent(ListBoxViews.SelectedIndex);
            }
        }

        /// <summary>
        /// A placeholder starts 1.5 units high; PlaceHolder_DragEnter widens it to show a drop gap,
        /// and PlaceHolder_DragLeave shrinks it back.
        /// </summary>
        private ListBoxItem CreateMetaDataPlaceholder(int index, NameParserExt.TypeEnum type)
        {
            var listBoxItem = new ListBoxItem();
            listBoxItem.Name = NameParserExt.WriteName("PlaceHolderItem", index, NameParserExt.TypeEnum.Table);
            listBoxItem.Style = this.Resources["PlaceHolderItem"] as Style;
            listBoxItem.Height = 1.5;

            return listBoxItem;
        }

        private ListBoxItem CreateAddButton(NameParserExt.TypeEnum type)
        {
            var listBoxItem = new ListBoxItem();
            listBoxItem.Padding = new Thickness(4, 0, 0, 0);
            listBoxItem.PreviewMouseLeftButtonDown += ListBoxItem_MouseLeftButtonDown;
            listBoxItem.PreviewMouseRightButtonDown += ListBoxItem_MouseLeftButtonDown;
            listBoxItem.Content = AddSign;

            return listBoxItem;
        }

        private void ItemPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            WPFHelper.ItemPanelMouseLeave(sender);
        }

        private void ItemPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            WPFHelper.ItemPanelMouseEnter_BtnDelete(sender);
        }

        /// <summary>
        /// Without Ctrl, a filter click acts as a single choice: only the clicked filter stays on.
        /// Unchecking the only active filter turns both on. With Ctrl held, each toggle changes
        /// alone. The list is then rebuilt and the previous item reselected by name; if that item
        /// is now hidden, IndexOf returns -1 and the grid is cleared.
        /// </summary>
        private void ToggleButton_Changed(object sender, RoutedEventArgs e)
        {
            var toggleBtn = sender as ToggleButton;
            if (toggleBtn != null)
            {
                if (isInternalSelection_ToggleButton) return;

                if (!Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    // The guard stops the IsChecked writes below from re-entering this handler.
                    isInternalSelection_ToggleButton = true;

                    if (ToggleButton_CheckedTwiceSingle(toggleBtn, true))
                    {
                        StandardViewFilter.IsChecked = true;
                        ValidationViewFilter.IsChecked = true;
                    }
                    else
                    {
                        StandardViewFilter.IsChecked = toggleBtn.Name == StandardViewFilter.Name;
                        ValidationViewFilter.IsChecked = toggleBtn.Name == ValidationViewFilter.Name;
                    }
                    isInternalSelection_ToggleButton = false;
                }

                // Can be null while XAML is still loading, before the list box is created.
                if (ListBoxViews == null) return;

                var item = ListBoxViews.SelectedItem as ListBoxItem;

                InitListBox();

                int indexOfItem = -1;
                if (item != null)
                {
                    var listBoxItem = ListBoxViews.Items.Cast<ListBoxItem>().Where(i => i.Name == item.Name).FirstOrDefault();
                    indexOfItem = ListBoxViews.Items.IndexOf(listBoxItem);
                }
                RaiseSelectionChangedEvent(indexOfItem);
            }
        }

        /// <summary>
        /// With switchIsChecked true, returns true only when the clicked filter has just been
        /// unchecked and the other filter is also off. For example, if only Standard is on and the
        /// user clicks it, both are off and this returns true, so ToggleButton_Changed turns both
        /// back on.
        /// </summary>
        private bool ToggleButton_CheckedTwiceSingle(ToggleButton toggleBtn, bool switchIsChecked)
        {
            var checkedTwice = switchIsChecked ?
                    toggleBtn.IsChecked == false :
                    toggleBtn.IsChecked == true;

            if (!checkedTwice)
                return false;

            if (toggleBtn.Name == StandardViewFilter.Name)
                return ValidationViewFilter.IsChecked == false;

            if (toggleBtn.Name == ValidationViewFilter.Name)
                return StandardViewFilter.IsChecked == false;

            return false;
        }

        /// <summary>
        /// Rebuilds the list for the new filter text and keeps the same view selected if it is
        /// still visible; otherwise nothing is selected.
        /// </summary>
        private void TextBoxFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ListBoxViews == null) return;

            var item = ListBoxViews.SelectedItem as ListBoxItem;

            InitListBox();

            int indexOfItem = -1;
            if (item != null)
            {
                var listBoxItem = ListBoxViews.Items.Cast<ListBoxItem>().Where(i => i.Name == item.Name).FirstOrDefault();
                indexOfItem = ListBoxViews.Items.IndexOf(listBoxItem);
            }
            RaiseSelectionChangedEvent(indexOfItem);
        }

        /// <summary>
        /// A view is hidden when its type's toggle is off, or else when the filter text is not a
        /// case-insensitive substring of its name. Types other than standard and validation are
        /// filtered by text only.
        /// </summary>
        private bool IsHidedByFilter(LamaView lmView)
        {
            bool hide = false;

            if (lmView.ViewTableType == ViewTableEnum.StandardViewTable)            
                hide = !(StandardViewFilter.IsChecked == true);

            if (lmView.ViewTableType == ViewTableEnum.ValidationViewTable)
                hide = !(ValidationViewFilter.IsChecked == true);

            if(!hide)
                if(!String.IsNullOrWhiteSpace(TextBoxFilter.Text))
                    hide = !lmView.Name.ToLower().Contains(TextBoxFilter.Text.ToLower());

            return hide;
        }

        /// <summary>
        /// Starts a rename: makes the box focusable and records the old text. If focus fails, the
        /// box becomes unfocusable again.
        /// </summary>
        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            textBox.Focusable = true;
            if (textBox.Focus()) TextIntermediate = textBox.Text;
            else textBox.Focusable = false;
        }

        /// <summary>
        /// Enter ends editing by moving focus away, which triggers TextBox_LostFocus to commit the
        /// name.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox textBox = sender as TextBox;
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Commits a changed name on the view selected in the list box.
        /// DataHelpers.CheckSingleNaming checks it against the names of all other views and returns
        /// the name to use, which is written to both the view and the box. The box then becomes
        /// unfocusable, ending the edit.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;

            if (AllowLostFocus)
            {
                if (TextIntermediate != textBox.Text)
                {
                    var item = GetSelectedView();
                    if (item == null) return;

                    var nameList = LmViewModel.Data.LamaViews.Where(r => r.Id != item.Id).Select(r => r.Name).ToList();

                    DataHelpers.CheckSingleNaming(textBox.Text, nameList, out string newName);
                    item.Name = newName;
                    textBox.Text = newName;
                }
                textBox.Focusable = false;
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            SetAllowLostFocus();
        }

        /// <summary>
        /// Keeps focus from leaving during the first 5 ms after the box gains it, so the focus
        /// change that comes with the double click does not end the edit at once.
        /// </summary>
        private async void SetAllowLostFocus()
        {
            AllowLostFocus = false;
            await Task.Delay(TimeSpan.FromMilliseconds(5));
            AllowLostFocus = true;
        }

        private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!AllowLostFocus)
                e.Handled = true;
        }

        /// <summary>
        /// Input that matches the helper's regex is marked handled, so those characters never reach
        /// the box.
        /// </summary>
        private void OnPreviewTextInput_TableName(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox)
            {
                var regex = WPFHelper.GetLimitedStringRegex();
                if(regex != null)
                    e.Handled = regex.IsMatch(e.Text);
            }
        }

        /// <summary>
        /// Swallows the space key so a space cannot be typed into the box.
        /// </summary>
        private void TextSpace_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        /// <summary>
        /// Marks drag events as handled, so the text box does not act on data dragged over it.
        /// </summary>
        private void TextBox_DragEventHandler(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Starts a reorder drag from a row's drag handle while the left button is held. The data
        /// holds the handle's name, whose index is the view's LamaViews position; DoDragDrop
        /// returns when the drag ends.
        /// </summary>
        private void TabItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Rectangle rectSource = e.Source as Rectangle;
            if (rectSource != null && NameParser.GetName(rectSource.Name) == "RectDragDrop")
            {
                if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
                {
                    DataObject data = new DataObject();
                    data.SetData("NameSource", rectSource.Name);
                    DragDrop.DoDragDrop(rectSource, data, DragDropEffects.All);
                }
            }
        }

        /// <summary>
        /// Widens the placeholder to 25 units to show where the view would land. The placeholder
        /// directly above or below the source (target equal to the source index or one past it)
        /// stays thin, since dropping there leaves the order unchanged.
        /// </summary>
        private void PlaceHolder_DragEnter(object sender, DragEventArgs e)
        {
            var itemTarget = e.Source as ListBoxItem;

            if (itemTarget != null && e.Data.GetData("NameSource") is string sourceName)
            {
                var nameTarget = itemTarget.Name;

                var sourceIndex = NameParserExt.GetIndex(sourceName);
                var targetIndex = NameParserExt.GetIndex(nameTarget);

                var placeholderSize = 25d;
                if (sourceIndex == targetIndex || sourceIndex == targetIndex - 1)
                    placeholderSize = 1.5d;
                itemTarget.Height = placeholderSize;
            }
        }

        /// <summary>
        /// Moves the dragged view so it sits before the view the target placeholder belongs to.
        /// </summary>
        private void PlaceHolder_DropItem(object sender, DragEventArgs e)
        {
            var controlTarget = e.Source as Control;

            if (controlTarget != null && e.Data.GetData("NameSource") is string sourceName)
            {
                var nameTarget = controlTarget.Name;

                var sourceIndex = NameParserExt.GetIndex(sourceName);
                var targetIndex = NameParserExt.GetIndex(nameTarget);

                var lmViewSource = LmViewModel.Data.LamaViews[sourceIndex];
                LmViewModel.Data.LamaViews.RemoveAt(sourceIndex);

                // Removing the source first shifts later indices down by one. For example, with
                // views A, B, C, dragging A (0) to placeholder 2 removes A, leaving B, C, then
                // inserts at 1, giving B, A, C.
                var insertAtPosition = targetIndex <= sourceIndex ? targetIndex : targetIndex - 1;
                // A target past the end, such as placeholder 3 in a list of three views, becomes
                // an append.
                if (insertAtPosition < LmViewModel.Data.LamaViews.Count)
                    LmViewModel.Data.LamaViews.Insert(insertAtPosition, lmViewSource);
                else
                    LmViewModel.Data.LamaViews.Add(lmViewSource);

                InitListBox();
                // insertAtPosition is the moved view's final index, so it is reselected.
                RaiseSelectionChangedEventByListIndex(insertAtPosition);
            }
        }

        private void PlaceHolder_DragLeave(object sender, DragEventArgs e)
        {
            var target = sender as ListBoxItem;
            if (target != null)
                target.Height = 1.5;
        }

        private void MenuCopyView_Click(object sender, RoutedEventArgs e)
        {
            var activeView = GetSelectedView();

            // The copy is appended, so it is selected at the end of the list.
            LmViewModel.Data.LamaViews.Add(activeView.Copy(false));
            InitListBox();
            RaiseSelectionChangedEventByListIndex(LmViewModel.Data.LamaViews.Count - 1);
        }

        /// <summary>
        /// After confirmation, clears the selected view's column views and reselects it by its
        /// LamaViews position, so its now-empty table is shown again.
        /// </summary>
        private void MenuClearView_Click(object sender, RoutedEventArgs e)
        {
            var confirmed = MessageBox.Show("Data will be removed from tables permanently.\n\nContinue?", "Clear Projects", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
            if (confirmed)
            {
                var lmView = GetSelectedView();

                var lastSelectedIndex = LmViewModel.Data.LamaViews.IndexOf(lmView);

                lmView.ClearColumnViews();

                InitListBox();
                RaiseSelectionChangedEventByListIndex(lastSelectedIndex);
            }
        }

        /// <summary>
        /// After confirmation, removes the selected view and selects the view before it. Deleting
        /// the first view gives -1, which leaves nothing selected.
        /// </summary>
        private void MenuDeleteView_Click(object sender, RoutedEventArgs e)
        {
            var confirmed = MessageBox.Show("Table will be deleted permanently.\n\nContinue?", "Delete Projects", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
            if (confirmed)
            {
                var activeView = GetSelectedView();

                var lmViewIndex = LmViewModel.Data.LamaViews.IndexOf(activeView);
                LmViewModel.Data.LamaViews.RemoveAt(lmViewIndex);

                InitListBox();
                RaiseSelectionChangedEventByListIndex(lmViewIndex - 1);
            }
        }

        /// <summary>
        /// Deletes the view whose index is held in the button's name, which may differ from the
        /// selected view, then selects the view before it.
        /// </summary>
        private void BtnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            if (button != null)
            {
                var delete = MessageBox.Show("View will be deleted permanently.\n\nContinue?", "Delete View", MessageBoxButton.YesNo) == MessageBoxResult.Yes;

                if (delete)
                {
                    var index = NameParserExt.GetIndex(button.Name);

                    LmViewModel.Data.LamaViews.RemoveAt(index);
                    InitListBox();
                    RaiseSelectionChangedEventByListIndex(index - 1);
                }
            }
        }

        /// <summary>
        /// Edits a copy of the CSV settings, so Cancel leaves the current ones unchanged. On OK the
        /// five fields are copied back and a save dialog picks the target file. Topmost is lowered
        /// while the dialog is open and set true again afterward.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            var setSettings = true;
            Topmost = false;
            var settingsDialog = new SetCsvSettings(LmViewModel.LmCsvSettings.Copy());
            settingsDialog.ShowDialog();

            Topmost = true;
            if (settingsDialog.DialogResult == true)
            {
                LmViewModel.LmCsvSettings.MultipleSeperator = settingsDialog.LmExportSettings.MultipleSeperator;
                LmViewModel.LmCsvSettings.CsvSeperator = settingsDialog.LmExportSettings.CsvSeperator;
                LmViewModel.LmCsvSettings.DecimalSeperator = settingsDialog.LmExportSettings.DecimalSeperator;
                LmViewModel.LmCsvSettings.Header = settingsDialog.LmExportSettings.Header;
                LmViewModel.LmCsvSettings.DecimalPlaces = settingsDialog.LmExportSettings.DecimalPlaces;
            }
            else
            {
                setSettings = false;
            }

            if (setSettings)
            {
                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = "Document";
                saveFileDialog.DefaultExt = ".csv";
                saveFileDialog.Filter = "CSV file|*.csv";

                if (saveFileDialog.ShowDialog() == true)
                {
                    LmViewModel.ExportCSV(saveFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Setting DialogResult marks acceptance for the caller of ShowDialog.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Opens the column editor for the selected view. On OK, the list is rebuilt and the same
        /// list box index reselected, which rebuilds the grid with the new columns.
        /// </summary>
        private void BtnSetColumn_Click(object sender, RoutedEventArgs e)
        {
            var lmView = GetSelectedView();

            Topmost = false;
            var colViewItems = new SetColumnViewItems(LmViewModel.LmTable, lmView);
            colViewItems.ShowDialog();
            Topmost = true;
            if (colViewItems.DialogResult == true)
            {
                var index = ListBoxViews.SelectedIndex;
                InitListBox();
                RaiseSelectionChangedEvent(index);
            }
        }

        /// <summary>
        /// Only appends the view; the list is refreshed when the context menu closes.
        /// </summary>
        private void AddStandardView_Click(object sender, RoutedEventArgs e)
        {
            var newView = new LamaView()
            {
                ViewTableType = ViewTableEnum.StandardViewTable
            };

            LmViewModel.Data.LamaViews.Add(newView);
        }

        private void AddValidationView_Click(object sender, RoutedEventArgs e)
        {
            var newView = new LamaView()
            {
                ViewTableType = ViewTableEnum.ValidationViewTable
            };

            LmViewModel.Data.LamaViews.Add(newView);
        }

        /// <summary>
        /// Runs whether or not an item was chosen, and selects the last view, which is the new one
        /// if a menu item appended it.
        /// </summary>
        private void AddViewContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            InitListBox();
            RaiseSelectionChangedEventByListIndex(LmViewModel.Data.LamaViews.Count - 1);
        }
    }
}
