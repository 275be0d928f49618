/*
 * Lets the user arrange the extension columns of one table into categories, add, rename, delete
 * and reorder columns and categories by drag and drop, and then apply the result. The constructor
 * builds categoryItems from Data.LamaCategories and the table's extension columns, and the window
 * draws that model as a row of category panels, each holding a ListBox of column cards. Every
 * generated control has its category and column positions encoded in its Name through
 * NameParserExt, and the handlers decode those names. Because of this, each edit changes
 * categoryItems and then rebuilds the affected panels so the names match the new positions. Drags
 * carry the handle's name under "NameSource", and thin placeholder gaps turn a drop into an
 * insertion position. Column and category changes reach the table and the shared category list in
 * BtnOk_Click, which deletes, updates and creates columns, reorders categories and closes with
 * DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using LayerManager.Data;
using LayerManager.Helpers;
using LayerManagerUI.Helpers;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ColumnItem = LayerManagerUI.Views.AddSetWindows.ColumnItem;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using MessageBox = System.Windows.MessageBox;
using Rectangle = System.Windows.Shapes.Rectangle;
using TextBox = System.Windows.Controls.TextBox;
using TreeView = System.Windows.Controls.TreeView;
using Window = System.Windows.Window;

namespace LayerManagerUI.Views.AddSetWindows
{
    public partial class ManageColumns : Window
    {
        /// <summary>
        /// The table being edited, cast from the constructor argument. Its Id keeps it out of the
        /// "+ Table" dialog and out of the leaf-name check, and BtnOk_Click adds columns to it and
        /// removes columns from it.
        /// </summary>
        private LamaTable LmTable;
        /// <summary>
        /// Shared data holding every table and the category list that all tables use. Tables are
        /// looked up either by Id or by their position in LamaTables.
        /// </summary>
        private LamaData Data;
        /// <summary>
        /// Working model of the dialog: one CategoryItem per category in display order, each with
        /// its ColumnItems in order. Control names encode positions in these lists, so any change
        /// to them must be followed by a rebuild of the panels that show them.
        /// </summary>
        private List<CategoryItem> categoryItems = new List<CategoryItem>();

        /// <summary>
        /// Content text of the list entry that adds a column referring to another table.
        /// ListBox_SelectionChanged recognises that entry by comparing its Content with this text.
        /// </summary>
        private const string addClassColumn = "+ Table";
        /// <summary>
        /// Content text of the list entry that adds a leaf column, matched by Content in
        /// ListBox_SelectionChanged.
        /// </summary>
        private const string addLeafColumn = "+ Leaf";
        /// <summary>
        /// Text that a header had when a double-click started editing it. The text is restored if
        /// the edit ends blank, and it is compared with the new text to decide whether a rename
        /// happened.
        /// </summary>
        private string textIntermediate;
        /// <summary>
        /// Set false for about 5 ms after a TextBox gains focus. While it is false,
        /// TextBox_PreviewLostKeyboardFocus swallows any loss of focus.
        /// </summary>
        bool allowLostFocus;

        /// <summary>
        /// Gate for ListBox_SelectionChanged. It stays false until a mouse press on an item or
        /// header, so selection changes caused by rebuilding lists, or by the reset inside
        /// Raise_SelectionChangedEvent, are ignored.
        /// </summary>
        bool isInterAction = false;
        #region Contructor

        public ManageColumns(IExtensionTable extTable, LamaData data)
        {
            LmTable = extTable as LamaTable;
            // Data must be assigned before the next call, because GetLamaCategoryItemsFromTable
            // reads Data.LamaCategories.
            Data = data;

            // The model needs only Data and the table, so it can be built before
            // InitializeComponent. The panels need the XAML resources and LamaCategoryStackPanel,
            // so InitLamaCategoryTabItems has to follow InitializeComponent.
            categoryItems = GetLamaCategoryItemsFromTable(extTable);

            InitializeComponent();
            InitLamaCategoryTabItems();
        }

        #endregion

        #region Init

        /// <summary>
        /// Rebuilds the whole category row from categoryItems. A gap goes before the first category
        /// and after each category, so two categories give PlaceHolder 0, category 0, PlaceHolder
        /// 1, category 1, PlaceHolder 2 and then the add button. A gap's index is the category
        /// position that a drop on it inserts at.
        /// </summary>
        public void InitLamaCategoryTabItems()
        {
            // The row is cleared first because after any reorder, rename or delete, every rebuilt
            // control carries different positions in its name.
            LamaCategoryStackPanel.Children.Clear();

            if (categoryItems != null && categoryItems.Count > 0)
            {
                AddPlaceHolderRectangleItem(LamaCategoryStackPanel, 0);

                foreach (CategoryItem catItem in categoryItems)
                {
                    AddCategoryItem(catItem);
                    int catIndex = categoryItems.IndexOf(catItem);

                    AddPlaceHolderRectangleItem(LamaCategoryStackPanel, catIndex + 1);
                }
            }
            // The add button is appended even when there are no categories and no gaps, so the
            // first category can always be created.
            CreateAddLamaCategoryButton();
        }

        private void CreateAddLamaCategoryButton()
        {
            Button button = new Button();

            // The button is named with index 0 and the Category type, in the same scheme as the
            // other controls in the row.
            button.Name = NameParserExt.WriteName("ButtonAddLamaCategory", 0, NameParserExt.TypeEnum.Category);
            button.Style = Resources["AddItemButton_Large"] as Style;
            button.VerticalAlignment = VerticalAlignment.Stretch;
            button.Width = 120;
            button.Margin = new Thickness(0, 0, 0, 0);

            // The Image is taken from the window resources and resized to 15 by 15 before it
            // becomes the button content.
            Image content = Resources["PlusImage"] as Image;
            content.Height = 15;
            content.Width = 15;
            button.Content = content;
            button.Click += ButtonAddLamaCategory_Click;

            LamaCategoryStackPanel.Children.Add(button);
        }

        /// <summary>
        /// Builds one category panel: a header with a drag handle, a rename box, a delete button
        /// and an underline, above a ListBox of its columns. The category's position in
        /// categoryItems is stamped into every control name, and a category that is not in the list
        /// is skipped.
        /// </summary>
        private void AddCategoryItem(CategoryItem category)
        {
            int catIndex = categoryItems.IndexOf(category);
            if (catIndex == -1) return;

            DockPanel categoryPanel = new DockPanel();
            categoryPanel.Name = NameParserExt.WriteName("DockPanelLamaCategory", catIndex, NameParserExt.TypeEnum.Category);
            categoryPanel.Width = 120;
            categoryPanel.VerticalAlignment = VerticalAlignment.Stretch;
            categoryPanel.Margin = new Thickness(0, 0, 0, 5);

            DockPanel headerDockPanel = new DockPanel();
            headerDockPanel.Name = NameParserExt.WriteName("HeaderDockPanelLamaCategory", catIndex, NameParserExt.TypeEnum.Category);
            // The hover handlers pass the header panel to WPFHelper, which decides how the delete
            // button reacts to the pointer.
            headerDockPanel.MouseEnter += ItemPanelBtnDelete_MouseEnter;
            headerDockPanel.MouseLeave += ItemPanel_MouseLeave;
            headerDockPanel.Margin = new Thickness(0, 3, 0, 3);
            DockPanel.SetDock(headerDockPanel, Dock.Top);

            Rectangle rectDragDrop = new Rectangle();
            rectDragDrop.Name = NameParserExt.WriteName("RectDragDrop", catIndex, NameParserExt.TypeEnum.Category);
            rectDragDrop.Style = Resources["RectangleDragDrop_ListBoxItem_Horizontal"] as Style;
            // Pressing on the handle and moving starts a drag whose payload is this handle's name
            // (category index, Category type). The category gap handlers and LamaCategory_DropItem
            // decode that name.
            rectDragDrop.PreviewMouseMove += TabItem_PreviewMouseMove;
            rectDragDrop.Width = 110;
            rectDragDrop.Margin = new Thickness(-2, -3, 0, 0);
            DockPanel.SetDock(rectDragDrop, Dock.Top);
            headerDockPanel.Children.Add(rectDragDrop);

            TextBox header = new TextBox();
            header.Name = NameParserExt.WriteName("HeaderTextBox", catIndex, NameParserExt.TypeEnum.Category);
            header.Style = Resources["RenameTextBox"] as Style;
            header.Text = category.Name;
            header.HorizontalAlignment = HorizontalAlignment.Left;
            header.VerticalAlignment = VerticalAlignment.Center;
            // Typed characters are filtered by OnPreviewTextInput_TableName, and a press on the
            // box opens the isInterAction gate.
            header.PreviewTextInput += OnPreviewTextInput_TableName;
            header.PreviewMouseLeftButtonDown += ItemHeader_MouseLeftButtonDown;
            header.PreviewMouseMove += TabItem_PreviewMouseMove;
            // AllowDrop makes the box a drop target. When e.Source is this box,
            // LamaCategory_DropItem reads its Category-typed name as the destination position.
            header.AllowDrop = true;

            DockPanel.SetDock(header, Dock.Left);

            Button buttonDelete = new Button();
            buttonDelete.Name = NameParserExt.WriteName("BtnDelete", catIndex, NameParserExt.TypeEnum.Category);
            buttonDelete.Style = Resources["ItemButton"] as Style;
            // The delete button's name carries catIndex, which ButtonRemoveLamaCategory_Click
            // reads back to find the category to remove.
            buttonDelete.Click += ButtonRemoveLamaCategory_Click;
            buttonDelete.HorizontalAlignment = HorizontalAlignment.Right;
            buttonDelete.VerticalAlignment = VerticalAlignment.Center;

            Border line = new Border();
            line.BorderBrush = Brushes.Black;
            line.Background =Brushes.Black;
            line.HorizontalAlignment = HorizontalAlignment.Stretch;
            line.CornerRadius = new CornerRadius(3);
            line.Height = 0.5;
            line.Margin = new Thickness(0, 1.5, 0, 0);
            DockPanel.SetDock(line, Dock.Bottom);
            // DockPanel lays children out in the order they are added. The line docks at the
            // bottom first, then the header box docks left, and the delete button, added last,
            // fills the remaining space aligned to the right.
            headerDockPanel.Children.Add(line);

            headerDockPanel.Children.Add(header);
            headerDockPanel.Children.Add(buttonDelete);

            ListBox listBox = new ListBox();
            listBox.Name = NameParserExt.WriteName("ListBoxLamaCategory", catIndex, NameParserExt.TypeEnum.Category);
            listBox.Style = Resources["KanbanListBox"] as Style;
            listBox.SelectionChanged += ListBox_SelectionChanged;
            listBox.VerticalAlignment = VerticalAlignment.Stretch;
            DockPanel.SetDock(listBox, Dock.Bottom);
            // The ListBox is named before InitColumnItems is called because that method reads the
            // category position back out of listBox.Name.
            InitColumnItems(listBox);

            categoryPanel.Children.Add(headerDockPanel);
            categoryPanel.Children.Add(listBox);

            LamaCategoryStackPanel.Children.Add(categoryPanel);
        }


        /// <summary>
        /// Creates a 10-wide transparent gap between categories that serves as a drop target. Its
        /// index in the name is the category position a drop there inserts at.
        /// </summary>
        private void AddPlaceHolderRectangleItem(StackPanel stackPanel, int placeHolderIndex)
        {
            DockPanel placeHolderDockPanel = new DockPanel();
            placeHolderDockPanel.Name = NameParserExt.WriteName("PlaceHolderItem", placeHolderIndex, NameParserExt.TypeEnum.Category);
            placeHolderDockPanel.Style = Resources["PlaceHolderDockPanelItem"] as Style;
            placeHolderDockPanel.Width = 10;
            placeHolderDockPanel.Background = Brushes.Transparent;

            stackPanel.Children.Add(placeHolderDockPanel);
        }

        /// <summary>
        /// Widens a category gap to 80 while a category drag hovers it, to preview where the
        /// category would land. The gap stays 10 wide when the drop would not move anything: for a
        /// source at index 2, gaps 2 (just before it) and 3 (just after it) stay narrow, while gap
        /// 0 widens.
        /// </summary>
        private void PlaceHolderDockPanel_DragEnter(object sender, DragEventArgs e)
        {
            DockPanel dockPanel = e.Source as DockPanel;
            string sourceName;
            if (dockPanel != null && (sourceName = e.Data.GetData("NameSource") as string) != null)
            {
                if (dockPanel.Name == addLeafColumn || dockPanel.Name == addClassColumn) return;

                string currentPlaceholderName = dockPanel.Name;

                int sourceIndex = NameParserExt.GetIndex(sourceName);
                int placeHolderIndex = NameParserExt.GetIndex(currentPlaceholderName);

                NameParserExt.TypeEnum typeSource = NameParserExt.GetType(sourceName);
                NameParserExt.TypeEnum typePlaceHolder = NameParserExt.GetType(currentPlaceholderName);

                // Column drags carry the Table type, so they leave category gaps unchanged.
                if (typeSource == NameParserExt.TypeEnum.Category && typePlaceHolder == NameParserExt.TypeEnum.Category)
                {
                    int width = 80;
                    if (sourceIndex == placeHolderIndex || (sourceIndex == placeHolderIndex - 1)) width = 10;
                    dockPanel.Width = width;
                }
            }
        }

        /// <summary>
        /// Restores the resting width whenever a drag leaves, whether or not DragEnter widened the
        /// gap.
        /// </summary>
        private void PlaceHolderDockPanel_DragLeave(object sender, DragEventArgs e)
        {
            DockPanel dockPanel = sender as DockPanel;
            if (dockPanel != null) dockPanel.Width = 10;
        }

        /// <summary>
        /// Moves the dragged category to the gap's position and rebuilds the row. The source is
        /// removed first, so a gap to its right sits one position lower afterwards. With A, B, C
        /// and A dropped on gap 3, removal leaves B, C, newIndex is 2 and A is appended, giving B,
        /// C, A. Dropping C on gap 0 inserts it at 0, giving C, A, B.
        /// </summary>
        private void PlaceHolderDockPanel_DropItem(object sender, DragEventArgs e)
        {
            DockPanel dockPanel = e.Source as DockPanel;
            string sourceName;
            if (dockPanel != null && (sourceName = e.Data.GetData("NameSource") as string) != null)
            {
                if (dockPanel.Name == addLeafColumn) return;
                if (dockPanel.Name == addClassColumn) return;

                string currentPlaceholderName = dockPanel.Name;

                int sourceIndex = NameParserExt.GetIndex(sourceName);
                int placeHolderIndex = NameParserExt.GetIndex(currentPlaceholderName);

                NameParserExt.TypeEnum typeSource = NameParserExt.GetType(sourceName);
                NameParserExt.TypeEnum typePlaceHolder = NameParserExt.GetType(currentPlaceholderName);

                if (typeSource == NameParserExt.TypeEnum.Category && typePlaceHolder == NameParserExt.TypeEnum.Category)
                {

                    CategoryItem categorySource = categoryItems[sourceIndex];
                    categoryItems.RemoveAt(sourceIndex);

                    int newIndex = placeHolderIndex <= sourceIndex ? placeHolderIndex : placeHolderIndex - 1;

                    if (newIndex < categoryItems.Count)
                    {
                        categoryItems.Insert(newIndex, categorySource);
                    }
                    else
                    {
                        categoryItems.Add(categorySource);
                    }

                    // A full rebuild renumbers every control name to match the new order.
                    InitLamaCategoryTabItems();
                }
            }
        }

        /// <summary>
        /// Rebuilds one category's list. The two add entries and a zero-height dummy are added
        /// first, and everything else is inserted three from the end. The final order is
        /// PlaceHolder 0, column 0, PlaceHolder 1, column 1, and so on, followed by "+ Table", "+
        /// Leaf" and the dummy.
        /// </summary>
        private void InitColumnItems(ListBox listBox)
        {
            listBox.Items.Clear();

            // The category position comes from the ListBox name, so the ListBox must already be
            // named.
            int index = NameParserExt.GetIndex(listBox.Name);
            CategoryItem categoryItem = categoryItems[index];

            ListBoxItem addClassItem = new ListBoxItem();
            addClassItem.Style = Resources["AddListBoxItem"] as Style;
            addClassItem.Content = addClassColumn;
            addClassItem.PreviewMouseLeftButtonDown += ItemHeader_MouseLeftButtonDown;
            listBox.Items.Add(addClassItem);

            ListBoxItem addLeafItem = new ListBoxItem();
            addLeafItem.Style = Resources["AddListBoxItem"] as Style;
            addLeafItem.Content = addLeafColumn;
            addLeafItem.PreviewMouseLeftButtonDown += ItemHeader_MouseLeftButtonDown;
            listBox.Items.Add(addLeafItem);

            // The dummy is always the last entry and is invisible at height 0. It has no Content,
            // so when Raise_SelectionChangedEvent selects it, ListBox_SelectionChanged does
            // nothing.
            ListBoxItem dummyItem = new ListBoxItem();
            dummyItem.Height = 0;
            listBox.Items.Add(dummyItem);

            // The leading gap exists even in an empty category, so a column can still be dropped
            // into that category.
            AddPlaceHolderItem(listBox, 0);

            if (categoryItem.ColumnItems != null && categoryItem.ColumnItems.Count > 0)
            {
                foreach (ColumnItem colItem in categoryItem.ColumnItems)
                {
                    AddListBoxItem(listBox, colItem);
                    // IndexOf gives the column's position, so the gap after column k gets index
                    // k+1, which is the insertion position for a drop right after that column.
                    int colIndex = categoryItem.ColumnItems.IndexOf(colItem);
                    AddPlaceHolderItem(listBox, colIndex + 1);
                }
            }
        }


        /// <summary>
        /// Wraps a column card in a 50-high ListBoxItem named with both its category position and
        /// its column position. PlaceHolder_DropItem and ButtonRemoveItem_Click read those
        /// positions back from the name.
        /// </summary>
        private void AddListBoxItem(ListBox listBox, ColumnItem colItem)
        {
            int catIndex = NameParser.GetIndex(listBox.Name);
            int colIndex = categoryItems[catIndex].ColumnItems.IndexOf(colItem);

            ListBoxItem listBoxItem = new ListBoxItem();
            listBoxItem.Name = NameParserExt.WriteName("ListBoxItem", catIndex, colIndex, NameParserExt.TypeEnum.Table);
            listBoxItem.MouseEnter += ItemPanelBtnRemove_MouseEnter;
            listBoxItem.MouseLeave += ItemPanel_MouseLeave;
            listBoxItem.PreviewMouseLeftButtonDown += ItemHeader_MouseLeftButtonDown;
            listBoxItem.Height = 50;
            listBoxItem.Content = CreateListBoxPanel(colItem);

            // With the three trailing entries present, Count - 3 is the slot just before "+
            // Table". For example, a list of placeholder, column, "+ Table", "+ Leaf" and dummy
            // has Count 5, so the new item goes in at 2.
            int indexBeforeAdd = listBox.Items.Count;
            listBox.Items.Insert(indexBeforeAdd - 3, listBoxItem);

        }

        private void ItemPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            WPFHelper.ItemPanelMouseLeave(sender);
        }

        private void ItemPanelBtnRemove_MouseEnter(object sender, MouseEventArgs e)
        {
            WPFHelper.ItemPanelMouseEnter_BtnRemove(sender);
        }

        private void ItemPanelBtnDelete_MouseEnter(object sender, MouseEventArgs e)
        {
            WPFHelper.ItemPanelMouseEnter_BtnDelete(sender);
        }

        /// <summary>
        /// Creates a 3-high gap between columns, named with the category position and the gap index
        /// under the Table type. Only column drags therefore make it react.
        /// </summary>
        private void AddPlaceHolderItem(ListBox listBox, int placeHolderIndex)
        {
            int catIndex = NameParser.GetIndex(listBox.Name);

            ListBoxItem placeHolderItem = new ListBoxItem();
            placeHolderItem.Name = NameParserExt.WriteName("PlaceHolderItem", catIndex, placeHolderIndex, NameParserExt.TypeEnum.Table);
            placeHolderItem.Style = Resources["PlaceHolderListBoxItem"] as Style;
            placeHolderItem.Height = 3;
            int indexBeforeAdd = listBox.Items.Count;
            listBox.Items.Insert(indexBeforeAdd - 3, placeHolderItem);
        }

        /// <summary>
        /// Builds the card for one column: a vertical drag handle on the left, a header row with a
        /// colour marker, a rename box and a delete button, and an edit row with a data type slider
        /// and a multiple checkbox. The category and column positions are found by looking colItem
        /// up in categoryItems, so the item must already be in its category's list.
        /// </summary>
        private DockPanel CreateListBoxPanel(ColumnItem colItem)
        {
            CategoryItem category = GetLamaCategoryItemOfColumnItem(colItem);
            int catIndex = categoryItems.IndexOf(category);
            int colIndex = category.ColumnItems.IndexOf(colItem);

            DockPanel listBoxPanel = new DockPanel();

            Rectangle rectDragDrop = new Rectangle();
            rectDragDrop.Name = NameParserExt.WriteName("RectDragDrop", catIndex, colIndex, NameParserExt.TypeEnum.Table);
            rectDragDrop.Style = Resources["RectangleDragDrop_ListBoxItem_Vertical"] as Style;
            // This handle has a Table-typed name holding both positions, so only column gaps
            // respond to drags started from it.
            rectDragDrop.PreviewMouseMove += TabItem_PreviewMouseMove;
            rectDragDrop.Height = 40;
            rectDragDrop.Margin = new Thickness(-2, 0, 0, 0);
            DockPanel.SetDock(rectDragDrop, Dock.Left);


            listBoxPanel.Children.Add(rectDragDrop);

            DockPanel headerPanel = new DockPanel();
            headerPanel.Margin = new Thickness(2, 0, 0, 0);
            DockPanel.SetDock(headerPanel, Dock.Top);
            
                
            // A class column gets a thin marker coloured by the referenced table's type. The
            // marker's name holds the table's position in Data.LamaTables, which
            // CheckBoxTableItemColor_Changed uses to find the table.
            if (colItem.ColType == ColumnItem.ColumnType.ClassColumn)
            {
                LamaTable lamaTable = Data.LamaTables.GetTable(colItem.TableID);
                if (lamaTable != null)
                {
                    int tableIndex = Data.LamaTables.IndexOf(lamaTable);

                    CheckBox colorCheckBox = new CheckBox();
                    colorCheckBox.Name = NameParserExt.WriteName("CheckBoxTableItemColor", tableIndex, NameParserExt.TypeEnum.Table);
                    colorCheckBox.Style = Resources["ToggleButton_ListBoxItem"] as Style;
                    colorCheckBox.BorderBrush = GetColorBrushByTable(lamaTable);
                    colorCheckBox.Checked += CheckBoxTableItemColor_Changed;
                    colorCheckBox.Unchecked += CheckBoxTableItemColor_Changed;
                    // IsChecked is set after the handlers are attached. If IsActive is true, the
                    // change from unchecked raises Checked and the handler paints the marker. If
                    // IsActive is false, no event fires and the style's default look stays. The
                    // marker is disabled, so the user cannot toggle it afterwards.
                    colorCheckBox.IsChecked = lamaTable.IsActive;
                    colorCheckBox.Width = 4;
                    colorCheckBox.IsEnabled = false;
                    DockPanel.SetDock(colorCheckBox, Dock.Left);
                    headerPanel.Children.Add(colorCheckBox);
                }
            }

            // A leaf column gets a transparent marker of the same width, added to the outer panel
            // rather than to the header row.
            if (colItem.ColType == ColumnItem.ColumnType.LeafColumn)
            {
                
                CheckBox colorCheckBox = new CheckBox();
                colorCheckBox.Name = NameParserExt.WriteName("CheckBoxTableItemColor", colIndex, NameParserExt.TypeEnum.Table);
                colorCheckBox.Style = Resources["ToggleButton_ListBoxItem"] as Style;
                colorCheckBox.BorderBrush = Brushes.Transparent;
                colorCheckBox.Background = Brushes.Transparent;
                colorCheckBox.Width = 4;
                colorCheckBox.IsEnabled = false;
                DockPanel.SetDock(colorCheckBox, Dock.Left);
                listBoxPanel.Children.Add(colorCheckBox);
            }
          
            TextBox textBoxHeader = new TextBox();
            textBoxHeader.Name = NameParserExt.WriteName("textBoxHeader", catIndex, colIndex, NameParserExt.TypeEnum.Table);
            textBoxHeader.Margin = new Thickness(2,0,0,0);
            // The name box cannot take focus until TextBox_MouseDoubleClick enables it, so a
            // single click does not start editing. The arrow cursor matches that behaviour.
            textBoxHeader.Focusable = false;
            textBoxHeader.Cursor = Cursors.Arrow;    
            textBoxHeader.Style = Resources["RenameTextBox"] as Style;
            textBoxHeader.PreviewTextInput += OnPreviewTextInput_TableName;
            textBoxHeader.MouseLeftButtonDown += ColumnItemHeader_MouseLeftButtonDown;
            textBoxHeader.Text = colItem.Name;
            DockPanel.SetDock(textBoxHeader, Dock.Left);

            Button buttonDelete = new Button();
            // The delete button's name holds only the column position. ButtonRemoveItem_Click
            // instead reads positions from the enclosing ListBoxItem and ListBox.
            buttonDelete.Name = NameParserExt.WriteName("BtnDelete", colIndex, NameParserExt.TypeEnum.Table);
            buttonDelete.Click += ButtonRemoveItem_Click;
            buttonDelete.Style = Resources["ItemButton"] as Style;
            DockPanel.SetDock(buttonDelete, Dock.Right);

            headerPanel.Children.Add(textBoxHeader);
            headerPanel.Children.Add(buttonDelete);

            listBoxPanel.Children.Add(headerPanel);

            DockPanel editPanel = new DockPanel();
            editPanel.Height = 20;
            editPanel.Margin = new Thickness(5, 5, 0, 0);
            DockPanel.SetDock(editPanel, Dock.Bottom);
            
            // The slider picks a data type in whole steps from 0 to 3, because snapping to ticks
            // keeps the value whole.
            Slider dataTypeSlider = new Slider();
            dataTypeSlider.Maximum = 3;
            dataTypeSlider.Width = 60;
            dataTypeSlider.Height = 15;
            dataTypeSlider.Style = Resources["DataTypeSlider"] as Style;
            dataTypeSlider.IsSnapToTickEnabled = true;
            dataTypeSlider.HorizontalAlignment = HorizontalAlignment.Left;
            dataTypeSlider.VerticalAlignment = VerticalAlignment.Center;
            DockPanel.SetDock(dataTypeSlider, Dock.Left);
     

            // The two-way binding, updated on every property change, writes each slider move
            // straight into the DataTypeValue property of colItem, which is set as the DataContext
            // below.
            Binding dataTypeBinding = new Binding("DataTypeValue");
            dataTypeBinding.Mode = BindingMode.TwoWay;
            dataTypeBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            dataTypeSlider.SetBinding(Slider.ValueProperty, dataTypeBinding);
            dataTypeSlider.DataContext = colItem;

            // A class column's type follows the referenced table and is locked. The checks run in
            // order and the last match wins, so a NumberTable gives 2, a BoolTable 1 and a
            // TextTable 0. Because the binding is two-way, the value that is set also reaches
            // colItem.DataTypeValue. A table that is not found matches none of the checks and
            // leaves the bound value.
            if (colItem.ColType == ColumnItem.ColumnType.ClassColumn)
            {
                LamaTable lamaTable = Data.LamaTables.GetTable(colItem.TableID);
                if (lamaTable is IExtensionTable) dataTypeSlider.Value = 0;
                if (lamaTable is TextTable) dataTypeSlider.Value = 0;
                if (lamaTable is NumberTable) dataTypeSlider.Value = 2;
                if (lamaTable is BoolTable) dataTypeSlider.Value = 1;
                dataTypeSlider.IsEnabled = false;
            }
            

            CheckBox multipleCheckBox = new CheckBox();
            multipleCheckBox.Style = Resources["MultipleCheckBox"] as Style;
            multipleCheckBox.HorizontalAlignment = HorizontalAlignment.Right;
            multipleCheckBox.VerticalAlignment = VerticalAlignment.Center;
            DockPanel.SetDock(multipleCheckBox, Dock.Right);
            
            // IsMultiple is bound two-way in the same way, so toggling the checkbox edits colItem
            // directly.
            Binding multipleBinding = new Binding("IsMultiple");
            multipleBinding.Mode = BindingMode.TwoWay;
            multipleBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            multipleCheckBox.SetBinding(ToggleButton.IsCheckedProperty, multipleBinding);
            multipleCheckBox.DataContext = colItem;

            editPanel.Children.Add(dataTypeSlider);
            editPanel.Children.Add(multipleCheckBox);

            listBoxPanel.Children.Add(editPanel);

            return listBoxPanel;
        }

        #endregion

        #region DragNDrop

        /// <summary>
        /// Grows a column gap to 50 while a column drag hovers it, to preview the drop position. In
        /// the source category, the gaps right before and after the dragged column stay at 3
        /// because a drop there moves nothing; for column 1 those are gaps 1 and 2. In any other
        /// category every gap grows.
        /// </summary>
        private void PlaceHolder_DragEnter(object sender, DragEventArgs e)
        {
            ListBoxItem listBoxItem = e.Source as ListBoxItem;
            string sourceName;
            if (listBoxItem != null && (sourceName = e.Data.GetData("NameSource") as string) != null)
            {
                if (listBoxItem.Name == addLeafColumn || listBoxItem.Name == addClassColumn) return;

                string currentPlaceholderName = listBoxItem.Name;

                int sourceCatIndex = NameParserExt.GetIndex(sourceName);
                int placeHolderCatIndex = NameParserExt.GetIndex(currentPlaceholderName);
                int colIndex = NameParserExt.GetIndex2(sourceName);
                int placeHolderColIndex = NameParserExt.GetIndex2(currentPlaceholderName);

                NameParserExt.TypeEnum typeSource = NameParserExt.GetType(sourceName);
                NameParserExt.TypeEnum typePlaceHolder = NameParserExt.GetType(currentPlaceholderName);

                if (typeSource == NameParserExt.TypeEnum.Table && typePlaceHolder == NameParserExt.TypeEnum.Table)
                {
                    int height = 50;
                    if (sourceCatIndex == placeHolderCatIndex)
                    {
                        if (colIndex == placeHolderColIndex || (colIndex == placeHolderColIndex - 1)) height = 3;
                    }

                    listBoxItem.Height = height;
                }
            }
        }

        /// <summary>
        /// Resets the gap to its resting height of 3 when the drag leaves.
        /// </summary>
        private void PlaceHolder_DragLeave(object sender, DragEventArgs e)
        {
            ListBoxItem listBoxItem = sender as ListBoxItem;
            if (listBoxItem != null) listBoxItem.Height = 3;
        }

        /// <summary>
        /// Moves the dragged column to the gap's position and rebuilds. Across categories the
        /// column leaves its list and is inserted at the gap index as is, because the target list
        /// has not shifted. Within one category, a gap past the source stands one lower after
        /// removal: moving column 0 of three to gap 3 gives newIndex 2 and calls DataHelpers.Move
        /// from 0 to 2.
        /// </summary>
        private void PlaceHolder_DropItem(object sender, DragEventArgs e)
        {
            ListBoxItem listBoxItem = e.Source as ListBoxItem;
            string sourceName;
            if (listBoxItem != null && (sourceName = e.Data.GetData("NameSource") as string) != null)
            {
                if (listBoxItem.Name == addLeafColumn || listBoxItem.Name == addClassColumn) return;

                string currentPlaceholderName = listBoxItem.Name;

                int sourceCatIndex = NameParserExt.GetIndex(sourceName);
                int placeHolderCatIndex = NameParserExt.GetIndex(currentPlaceholderName);
                int colIndex = NameParserExt.GetIndex2(sourceName);
                int placeHolderColIndex = NameParserExt.GetIndex2(currentPlaceholderName);

                NameParserExt.TypeEnum typeSource = NameParserExt.GetType(sourceName);
                NameParserExt.TypeEnum typePlaceHolder = NameParserExt.GetType(currentPlaceholderName);

                if (typeSource == NameParserExt.TypeEnum.Table && typePlaceHolder == NameParserExt.TypeEnum.Table)
                {

                    CategoryItem categorySource = categoryItems[sourceCatIndex];
                    ColumnItem colItemSource = categorySource.ColumnItems[colIndex];

                    CategoryItem categoryPlaceHolder = categoryItems[placeHolderCatIndex];

                    int newIndex = placeHolderColIndex <= colIndex ? placeHolderColIndex : placeHolderColIndex - 1;

                    if (sourceCatIndex != placeHolderCatIndex)
                    {
                        categorySource.ColumnItems.RemoveAt(colIndex);
                        // A gap index equal to the target's column count is the gap after the last
                        // column, so the column is appended.
                        if (placeHolderColIndex < categoryPlaceHolder.ColumnItems.Count) categoryPlaceHolder.ColumnItems.Insert(placeHolderColIndex, colItemSource);
                        else categoryPlaceHolder.ColumnItems.Add(colItemSource);
                    }
                    else if (newIndex < categoryPlaceHolder.ColumnItems.Count)
                        DataHelpers.Move(categoryPlaceHolder.ColumnItems, colIndex, newIndex);
                    else categoryPlaceHolder.ColumnItems.Add(colItemSource);

                    // A full rebuild is needed because the names in both the source and target
                    // lists may have to be renumbered.
                    InitLamaCategoryTabItems();
                }
            }
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Reacts to a user click on "+ Table" or "+ Leaf". "+ Table" acts only when the edited
        /// table is an IClassTable, and then asks for another table through GetTableFromDialog. "+
        /// Leaf" adds a string leaf that is not multiple. Both paths rebuild this list and move the
        /// selection to the trailing dummy, so the same add entry can be clicked again. Selecting a
        /// column card does nothing.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes that do not follow a user press are ignored.
            if (!isInterAction) return;
            ListBox listBox = sender as ListBox;
            if (listBox != null)
            {
                CategoryItem category = GetLamaCategoryItemByListBox(listBox);

                ListBoxItem item = listBox.SelectedItem as ListBoxItem;
                if (item != null && item.Content != null)
                {
                    if (item.Content.Equals(addClassColumn))
                    {
                        if (LmTable is IClassTable)
                        {
                            LamaTable table = GetTableFromDialog();
                            if (table != null)
                            {
                                ColumnItem newColItem = new ColumnItem(table);

                                AddColumnItem(newColItem, category);
                                InitColumnItems(listBox);
                                Raise_SelectionChangedEvent(listBox, listBox.Items.Count - 1);
                            }
                            else
                            {
                                // A cancelled dialog still moves the selection to the dummy, so "+
                                // Table" does not stay selected.
                                Raise_SelectionChangedEvent(listBox, listBox.Items.Count - 1);
                            }
                        }
                    }
                    else if (item.Content.Equals(addLeafColumn))
                    {
                        // AddColumnItem passes the name "Leaf" through RenameColumnItem, which
                        // checks it against the names already in use, before appending the column.
                        ColumnItem newColItem = new ColumnItem("Leaf", Guid.NewGuid(), ColumnItem.ColumnType.LeafColumn, typeof(string), false);
                        AddColumnItem(newColItem, category);
                        InitColumnItems(listBox);
                        Raise_SelectionChangedEvent(listBox, listBox.Items.Count - 1);
                    }
                    else
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Selects listBoxIndex so that SelectionChanged fires with the gate open. Clearing the
        /// selection first, while the gate is closed, guarantees a change even if that index was
        /// already selected, and the intermediate event is ignored. The gate is left open
        /// afterwards.
        /// </summary>
        private void Raise_SelectionChangedEvent(ListBox listBox, int listBoxIndex)
        {
            isInterAction = false;
            listBox.SelectedIndex = -1;
            isInterAction = true;
            listBox.SelectedIndex = listBoxIndex;
        }

        /// <summary>
        /// A new category is named by RenameLamaCategoryItem against the existing category names,
        /// appended to the model, and then the row is rebuilt.
        /// </summary>
        private void ButtonAddLamaCategory_Click(object sender, RoutedEventArgs e)
        {
            CategoryItem category = new CategoryItem();

            AddLamaCategoryItem(category);
            InitLamaCategoryTabItems();
        }

        /// <summary>
        /// Commits the dialog in this order: removed columns, then created or changed columns with
        /// their ordinals, then deleted categories, then category names and order. Nothing happens,
        /// and the window stays open, unless the edited table is an IExtensionTable.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            IExtensionTable extTable = LmTable as IExtensionTable;
            if (extTable != null)
            {
                List<ExtensionColumn> extColumns = extTable.GetExtensionColumns();
                // The columns are flattened in category order and then column order, and this
                // sequence becomes the final column order.
                List<ColumnItem> columnItems = GetColumnItems();

                //Delete
                foreach (ExtensionColumn extColumn in extColumns)
                {
                    // An extension column whose Id no ColumnItem carries any more was deleted in
                    // the dialog, so it is removed from the table.
                    ColumnItem matchingItem = columnItems.Where(c => c.ColumnID == extColumn.Id).FirstOrDefault();
                    if (matchingItem == null) LmTable.Columns.Remove(extColumn);
                }

                //Create/Change
                if (columnItems != null && columnItems.Count > 0)
                {
                    foreach (ColumnItem col in columnItems)
                    {
                        int offsetIndex = 0;
                        IExtensionTable parentExt = LmTable as IExtensionTable;
                        if (parentExt != null) offsetIndex = parentExt.GetFirstExtColIndex();
                        // The ordinal is the position in the flattened list plus the table's first
                        // extension column index. For example, with a first extension index of 4,
                        // the third item (position 2) goes to ordinal 6.
                        int newIndex = columnItems.IndexOf(col) + offsetIndex;

                        CategoryItem category = GetLamaCategoryItemOfColumnItem(col);

                        // An existing column is matched by Id and updated in place. Assigning
                        // CategoryID moves it into the category it was dragged to.
                        ExtensionColumn extColumn = extColumns.Where(c => c.Id == col.ColumnID).FirstOrDefault();
                        if (extColumn != null)
                        {
                            ClassColumn classExtColumn = extColumn as ClassColumn;
                            if (classExtColumn != null) classExtColumn.LamaColumnName = col.Name;
                            LeafColumn leafExtColumn = extColumn as LeafColumn;
                            if (leafExtColumn != null) leafExtColumn.LamaColumnName = col.Name;
                            extColumn.LamaDataType = col.DataType;
                            extColumn.IsMultiple = col.IsMultiple;
                            extColumn.CategoryID = category.CategoryID;
                            extColumn.SetOrdinal(newIndex);
                        }
                        else
                        {
                            // New columns take the ColumnItem's ColumnID as their Id, are added to
                            // the table's Columns and then get their ordinal. SetOrdinal comes
                            // after Add, once the column belongs to the table.
                            if (col.ColType == ColumnItem.ColumnType.ClassColumn)
                            {
                                LamaTable classTable = Data.LamaTables.GetTable(col.TableID);
                                ClassColumn colClassColumn = new ClassColumn(classTable, category.CategoryID, col.IsMultiple);
                                colClassColumn.Id = col.ColumnID;
                                LmTable.Columns.Add(colClassColumn);
                                colClassColumn.SetOrdinal(newIndex);
                            }

                            if (col.ColType == ColumnItem.ColumnType.LeafColumn)
                            {
                                LeafColumn colLeafColumn = new LeafColumn(col.Name, col.DataType, category.CategoryID, col.IsMultiple);
                                colLeafColumn.Id = col.ColumnID;
                                LmTable.Columns.Add(colLeafColumn);
                                colLeafColumn.SetOrdinal(newIndex);
                            }
                        }
                    }
                }

                //LamaCategory
                if (Data.LamaCategories != null && Data.LamaCategories.Count > 0)
                {
                    // Categories deleted in the dialog are removed from the shared list. Counting
                    // down keeps RemoveAt from shifting entries that have not been visited yet.
                    // The list is shared, so this affects every table, as the delete prompt
                    // states.
                    for (int i = Data.LamaCategories.Count - 1; i >= 0; i--)
                    {
                        CategoryItem matchingItem = categoryItems.Where(c => c.CategoryID == Data.LamaCategories[i].Id).FirstOrDefault();
                        if (matchingItem == null) Data.LamaCategories.RemoveAt(i);
                    }
                }

                // The shared list is then brought into the dialog's order: existing categories are
                // renamed and moved to their position, and new ones are inserted there. Working
                // front to back leaves earlier slots settled. For example, shared [X, Y] with
                // dialog [Y, X] moves Y from 1 to 0, and X is then already at 1.
                foreach (CategoryItem catItem in categoryItems)
                {
                    int newIndex = categoryItems.IndexOf(catItem);

                    LamaCategory lamaCategory = Data.LamaCategories.Where(c => c.Id == catItem.CategoryID).FirstOrDefault();
                    if (lamaCategory != null)
                    {
                        lamaCategory.Name = catItem.Name;
                        int oldIndex = Data.LamaCategories.IndexOf(lamaCategory);
                        if (newIndex != oldIndex) Data.LamaCategories.Move(oldIndex, newIndex);
                    }
                    else
                    {
                        LamaCategory item = new LamaCategory(catItem.Name, catItem.CategoryID);
                        Data.LamaCategories.Insert(newIndex, item);
                    }
                }

                // Setting DialogResult to true reports success to the caller of ShowDialog.
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Starts a drag from a drag handle while the left button is held down. The payload's
        /// "NameSource" entry is the handle's name, from which the drop handlers get the type and
        /// the positions. DoDragDrop returns only after the drag ends. Moves whose source is not a
        /// Rectangle are ignored.
        /// </summary>
        private void TabItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Rectangle rectangle = e.Source as Rectangle;
            if (rectangle != null)
            {
                if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
                {
                    DataObject dragData = new DataObject();
                    dragData.SetData("NameSource", rectangle.Name);

                    DragDrop.DoDragDrop(rectangle, dragData, DragDropEffects.All);
                }
            }
        }

        /// <summary>
        /// Dropping a category handle on a control with a Category-typed name moves that category
        /// to the destination's position and rebuilds the row. Unlike a drop on a gap, the
        /// destination index is used as is: with A, B, C, dropping A on C's header gives B, C, A,
        /// and dropping C on A's header gives C, A, B.
        /// </summary>
        private void LamaCategory_DropItem(object sender, DragEventArgs e)
        {
            if ((e.Source is ListBoxItem || e.Source is TextBox) && e.Data.GetData("NameSource") is string)
            {
                if ((e.Source as Control).Name == addLeafColumn) return;
                if ((e.Source as Control).Name == addClassColumn) return;
                string sourceName = e.Data.GetData("NameSource") as string;
                string destinationName = (e.Source as Control).Name;

                //move
                int sourceCatIndex = NameParserExt.GetIndex(sourceName);
                int destinationCatIndex = NameParserExt.GetIndex(destinationName);

                NameParserExt.TypeEnum typeSource = NameParserExt.GetType(sourceName);
                NameParserExt.TypeEnum typeDestination = NameParserExt.GetType(destinationName);
                if (typeSource == NameParserExt.TypeEnum.Category && typeDestination == NameParserExt.TypeEnum.Category)
                {
                    CategoryItem categorySource = categoryItems[sourceCatIndex];

                    categoryItems.RemoveAt(sourceCatIndex);
                    categoryItems.Insert(destinationCatIndex, categorySource);

                    InitLamaCategoryTabItems();
                }
            }
        }

        #region Common

        /// <summary>
        /// Marks the drag event handled so it stops routing to other handlers.
        /// </summary>
        private void TextBox_DragEventHandler(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }
        
        /// <summary>
        /// A press on an item or header opens the gate, so the next SelectionChanged is treated as
        /// a user action.
        /// </summary>
        private void ItemHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is ListBoxItem || e.Source is TextBox) isInterAction = true;
        }

        /// <summary>
        /// After the user confirms, removes the category at the position held in the button's name
        /// and rebuilds the row. Only categoryItems changes here; the shared list loses the
        /// category in BtnOk_Click.
        /// </summary>
        private void ButtonRemoveLamaCategory_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                MessageBoxResult messageBoxResult = MessageBox.Show("Category will be deleted for all tables.\n\nContinue?", "Delete category", System.Windows.MessageBoxButton.YesNo);
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    int index = NameParserExt.GetIndex(button.Name);
                    categoryItems.RemoveAt(index);
                    InitLamaCategoryTabItems();
                }
            }
        }

        /// <summary>
        /// Deletes the column in the clicked card, rebuilds only this category's list and restores
        /// a matching selection. If nothing was selected, or the deleted card was selected, index 0
        /// is chosen, which is the leading gap with no Content.
        /// </summary>
        private void ButtonRemoveItem_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                ListBoxItem listBoxItem = WPFHelper.FindAncestor<ListBoxItem>(button);
                if (listBoxItem != null)
                {
                    ListBox listBox = WPFHelper.FindAncestor<ListBox>(listBoxItem);

                    int indexCategory = NameParserExt.GetIndex(listBox.Name);

                    CategoryItem category = categoryItems[indexCategory];

                    ListBoxItem selectedItem = listBox.SelectedItem as ListBoxItem;
                    // List positions before the rebuild; the removed column and its placeholder
                    // take two.
                    int selectedIndex = listBox.SelectedIndex;
                    int removedIndex = listBox.Items.IndexOf(listBoxItem);

                    listBox.DataContext = null;

                    // The column position is the second index in the enclosing ListBoxItem's name,
                    // and the category position comes from the ListBox.
                    int indexColumn = NameParserExt.GetIndex2(listBoxItem.Name);
                    category.ColumnItems.RemoveAt(indexColumn);
                    InitColumnItems(listBox);

                    if (selectedItem == null || selectedItem.Equals(listBoxItem)) selectedIndex = 0;
                    else if (selectedIndex > removedIndex) selectedIndex -= 2;
                    Raise_SelectionChangedEvent(listBox, selectedIndex);
                }
            }
        }

        /// <summary>
        /// Return ends editing: focus moves on and keyboard focus is cleared, so the box loses
        /// focus and TextBox_LostFocus finishes the edit.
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
        /// Finishes an edit that a double-click started; Focusable is true only during such an
        /// edit. Blank text restores the previous name, changed text is renamed through the
        /// uniqueness check and its panel is rebuilt, and unchanged text does nothing. Focusable is
        /// then turned off again.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox.Focusable)
            {
                if (String.IsNullOrWhiteSpace(textBox.Text))
                {
                    textBox.Text = textIntermediate;
                }
                else if (textIntermediate != textBox.Text)
                {
                    string text = textBox.Text;

                    NameParserExt.TypeEnum type = NameParserExt.GetType(textBox.Name);
                  
                    // A category header takes its position from its own name. The whole row is
                    // rebuilt so it shows the name the check chose.
                    if (type == NameParserExt.TypeEnum.Category)
                    {
                        int index = NameParserExt.GetIndex(textBox.Name);
                        CategoryItem category = categoryItems[index];

                        RenameLamaCategoryItem(category, text);

                        InitLamaCategoryTabItems();
                    }
                    // A column header takes its column position from its own name and its category
                    // position from the enclosing ListBox, because the ListBox name is what
                    // indexes categoryItems.
                    if (type == NameParserExt.TypeEnum.Table)
                    {
                        int index = NameParserExt.GetIndex2(textBox.Name);
                        ListBox listBox = WPFHelper.FindAncestor<ListBox>(textBox);
                        if (listBox == null) return;
                        int catIndex = NameParserExt.GetIndex(listBox.Name);
                        ColumnItem colItem = categoryItems[catIndex].ColumnItems[index];

                        RenameColumnItem(colItem, text);

                        InitColumnItems(listBox);
                    }
                }

                textBox.Focusable = false;
            }
        }


        /// <summary>
        /// A double-click starts editing: the box becomes focusable and takes focus, and its
        /// current text is recorded. If the box refuses focus, it is made unfocusable again.
        /// </summary>
        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            textbox.Focusable = true;
            if (textbox.Focus()) textIntermediate = textbox.Text;
            else textbox.Focusable = false;
        }

        /// <summary>
        /// While allowLostFocus is false, the focus change is cancelled, so a box that has just
        /// gained focus keeps it.
        /// </summary>
        private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!allowLostFocus) e.Handled = true;
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            SetAllowLostFocus();
        }

        /// <summary>
        /// Closes the window of roughly 5 ms in which focus loss is blocked. The await resumes on
        /// the UI thread, so the flag is reopened there.
        /// </summary>
        private async void SetAllowLostFocus()
        {
            allowLostFocus = false;
            await System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(5));
            allowLostFocus = true;
        }

        private void ColumnItemHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is ListBoxItem || e.Source is TextBox) isInterAction = true;
        }

        /// <summary>
        /// Characters that match the regex from WPFHelper are rejected, because setting Handled
        /// stops them from reaching the text. When there is no regex, every character passes.
        /// </summary>
        private void OnPreviewTextInput_TableName(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox)
            {
                Regex regex = WPFHelper.GetLimitedStringRegex();
                if (regex != null) e.Handled = regex.IsMatch(e.Text);
            }
        }

        /// <summary>
        /// The Space key is swallowed at key level, so names cannot gain spaces from it.
        /// </summary>
        private void TextSpace_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space) e.Handled = true;
        }

        #endregion
        #endregion

        #region Helpers

        /// <summary>
        /// Returns null when the ListBox has no selected item.
        /// </summary>
        private ColumnItem GetSelectedColumnItemByListBox(ListBox listBox)
        {
            ListBoxItem listBoxItem = listBox.SelectedItem as ListBoxItem;
            if (listBoxItem != null)
            {
                CategoryItem category = GetLamaCategoryItemByListBox(listBox);
                int index = NameParserExt.GetIndex(listBoxItem.Name);
                return category.ColumnItems[index];
            }
            else return null;
        }

        private static ColumnItem GetColumnItemByName(CategoryItem catItem, string columnName)
        {
            return catItem.ColumnItems.Where(c => c.Equals(columnName)).FirstOrDefault();
        }

        /// <summary>
        /// Returns null when there are no categories; otherwise returns the category at the
        /// position encoded in the ListBox name.
        /// </summary>
        private CategoryItem GetLamaCategoryItemByListBox(ListBox listBox)
        {
            if (categoryItems == null || categoryItems.Count == 0) return null;

            int index = NameParserExt.GetIndex(listBox.Name);
            return categoryItems[index];
        }

        /// <summary>
        /// Flattens all columns in category order, skipping categories without columns. BtnOk_Click
        /// derives column ordinals from this order.
        /// </summary>
        private List<ColumnItem> GetColumnItems()
        {
            List<ColumnItem> columnItems = new List<ColumnItem>();

            foreach (CategoryItem category in categoryItems)
            {
                if (category.ColumnItems == null || category.ColumnItems.Count == 0)
                {
                    continue;
                }

                foreach (ColumnItem colItem in category.ColumnItems) columnItems.Add(colItem);
            }

            return columnItems;
        }

        /// <summary>
        /// The name is checked before the item is appended. RenameColumnItem skips entries by
        /// ColumnID, so it does not depend on whether the item is already in a list.
        /// </summary>
        private void AddColumnItem(ColumnItem colItem, CategoryItem categoryItem)
        {
            RenameColumnItem(colItem, colItem.Name);
            categoryItem.ColumnItems.Add(colItem);
        }

        /// <summary>
        /// A new category is not in the list yet, so its name is checked only against the existing
        /// categories before it is appended.
        /// </summary>
        private void AddLamaCategoryItem(CategoryItem categoryItem)
        {
            RenameLamaCategoryItem(categoryItem, categoryItem.Name);
            categoryItems.Add(categoryItem);
        }

        /// <summary>
        /// Searches by reference identity and returns the first category whose list contains col,
        /// or null if none does.
        /// </summary>
        private CategoryItem GetLamaCategoryItemOfColumnItem(ColumnItem col)
        {
            if (categoryItems == null || categoryItems.Count == 0) return null;
            foreach (CategoryItem category in categoryItems)
            {
                if (category.ColumnItems == null || category.ColumnItems.Count == 0)
                {
                    continue;
                }
                foreach (ColumnItem columnItem in category.ColumnItems) if (columnItem == col) return category;
            }

            return null;
        }

        /// <summary>
        /// Creates one CategoryItem per shared category, in shared order, each filled with this
        /// table's extension columns from that category. A category with no columns still appears
        /// as an empty panel.
        /// </summary>
        private List<CategoryItem> GetLamaCategoryItemsFromTable(IExtensionTable extTable)
        {
            List<CategoryItem> lamaCatItems = new List<CategoryItem>();

            List<LamaCategory> lamaCategoryList = Data.LamaCategories.ToList();

            if (lamaCategoryList == null) return lamaCatItems;
            foreach (LamaCategory lamaCategory in lamaCategoryList)
            {
                CategoryItem category = new CategoryItem(lamaCategory);

                List<ExtensionColumn> extColumns = extTable.GetExtensionColumnsByCategory(lamaCategory);
                if (extColumns != null)
                {
                    foreach (ExtensionColumn extCol in extColumns) category.ColumnItems.Add(new ColumnItem(extCol));
                }

                lamaCatItems.Add(category);
            }
            return lamaCatItems;
        }
      

        /// <summary>
        /// Sets the column's name to the result of DataHelpers.CheckSingleNaming on the requested
        /// name. The names checked against are: the fixed reserved words, every other column in the
        /// dialog, every table name except the one a class column refers to, and the leaf column
        /// names of every other leaf table.
        /// </summary>
        private void RenameColumnItem(ColumnItem colItem, string name)
        {
            List<string> illegalNames = new List<string>
            {
                "Element",
                "RhinoCollectionTable",
                "RhinoGeometryTable",

                "Multiple",
                "Default",
                "Lama",
                "Color",
                "IsVisible",
            };

            foreach (CategoryItem lamaCat in categoryItems)
            {
                if (lamaCat.ColumnItems == null || lamaCat.ColumnItems.Count == 0)
                {
                    continue;
                }
                foreach (ColumnItem otherColItem in lamaCat.ColumnItems)
                {
                    // The item being renamed is skipped so it can keep its own name.
                    if (otherColItem.ColumnID == colItem.ColumnID) continue;

                    illegalNames.Add(otherColItem.Name);
                }
            }

            //tables
            List<string> tableNames = new List<string>();
            foreach (LamaTable table in Data.LamaTables)
            {
                // Skipping the column's own table lets a class column carry its table's name.
                if (table.Id == colItem.TableID) continue;
                tableNames.Add(table.Name);
            }

            //leafs
            List<string> leafNames = new List<string>();
            foreach (LamaTable lamaTable in Data.LamaTables)
            {
                // The edited table's stored leaves are skipped; its current ones are reserved above.
                if (lamaTable.Id == LmTable.Id) continue;
                ILeafTable leafTable = lamaTable as ILeafTable;
                if (leafTable != null)
                {
                    List<LeafColumn> leafColumns = leafTable.GetLeafColumns();
                    if (leafColumns == null || leafColumns.Count == 0)
                    {
                        continue;
                    }
                    foreach (LeafColumn leafCol in leafColumns) leafNames.Add(leafCol.ColumnName);
                }
            }

            illegalNames.AddRange(tableNames);
            illegalNames.AddRange(leafNames);
            // Duplicate names are removed before the check.
            illegalNames = illegalNames.Distinct().ToList();

            string newName;
            DataHelpers.CheckSingleNaming(name, illegalNames, out newName);

            colItem.Name = newName;
        }

        /// <summary>
        /// Checks the requested name against every current category name, including categoryItem's
        /// own name when it is already in the list, and stores the result from CheckSingleNaming.
        /// With no categories, or a null item, the requested name is kept or nothing happens.
        /// </summary>
        private void RenameLamaCategoryItem(CategoryItem categoryItem, string name)
        {
            if (categoryItem == null) return;
            if (categoryItems != null && categoryItems.Count > 0)
            {
                List<string> illegalCatNames = categoryItems.Select(r => r.Name).ToList();
                DataHelpers.CheckSingleNaming(name, illegalCatNames, out string newName);
                name = newName;
            }

            categoryItem.Name = name;
        }

        /// <summary>
        /// The marker's name gives the table's position in Data.LamaTables. IsActive is written to
        /// the table at once, not in BtnOk_Click, and the background is painted with the table's
        /// brush when checked or white when unchecked.
        /// </summary>
        private void CheckBoxTableItemColor_Changed(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                int index = NameParserExt.GetIndex(checkBox.Name);
                LamaTable lamaTable = Data.LamaTables[index];
                lamaTable.IsActive = checkBox.IsChecked.GetValueOrDefault();
                checkBox.Background = checkBox.IsChecked.GetValueOrDefault() ? GetColorBrushByTable(lamaTable) : Brushes.White;
            }
        }

        /// <summary>
        /// The first matching type wins, so the order of the checks decides the colour for a table
        /// that is several of these types. Any other table gets Transparent.
        /// </summary>
        public System.Windows.Media.Brush GetColorBrushByTable(LamaTable table)
        {
            if (table is RhinoElementTable) return Resources["RhinoElementTableBrush"] as System.Windows.Media.SolidColorBrush;
            if (table is BoolTable) return Resources["BoolTableBrush"] as System.Windows.Media.SolidColorBrush;
            if (table is DropdownTable) return Resources["DropdownTableBrush"] as System.Windows.Media.SolidColorBrush;
            if (table is NumberTable) return Resources["NumberTableBrush"] as System.Windows.Media.SolidColorBrush;
            if (table is TextTable) return Resources["TextTableBrush"] as System.Windows.Media.SolidColorBrush;
            return System.Windows.Media.Brushes.Transparent;
        }

        /// <summary>
        /// Lets the user pick a table that is not already in use, excluding the edited table itself
        /// and every table referenced by a class column anywhere in the dialog. Topmost is lowered
        /// while the modal dialog is open so this window does not stay above it, then restored.
        /// Returns null on cancel.
        /// </summary>
        private LamaTable GetTableFromDialog()
        {
            List<System.Guid> usedTableIds = new List<System.Guid>() { LmTable.Id };
            if (categoryItems != null && categoryItems.Count > 0)
            {
                foreach (CategoryItem category in categoryItems)
                {
                    if (category.ColumnItems == null || category.ColumnItems.Count == 0)
                    {
                        continue;
                    }

                    foreach (ColumnItem colItem in category.ColumnItems)
                    {
                        if (colItem.ColType == ColumnItem.ColumnType.ClassColumn) usedTableIds.Add(colItem.TableID);
                    }

                }
            }

            List<LamaTable> availableTables = new List<LamaTable>();
            foreach (LamaTable table in Data.LamaTables) if (!usedTableIds.Contains(table.Id)) availableTables.Add(table);

            Topmost = false;
            AddTableItem dialog = new AddTableItem(availableTables);
            dialog.ShowDialog();
            Topmost = true;

            // DialogResult is a nullable bool, so only an explicit true counts as a choice, and
            // the table is then looked up by the chosen Id.
            if (dialog.DialogResult == true) return Data.LamaTables.GetTable(dialog.tableGuid);
            else return null;
        }

        #endregion
    }
}
