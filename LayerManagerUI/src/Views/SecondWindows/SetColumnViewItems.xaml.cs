/*
 * Lets the user edit which columns a view shows and how. Each LamaColumnView of the view is copied
 * into a ColumnViewItem, and the items are drawn as a vertical list of row panels separated by
 * thin drop placeholders. Every edit (drag reorder, add, delete, reduce-by, number function,
 * filters, visibility) changes that item list and then rebuilds the whole list through InitItems.
 * Row controls carry their list index in their Name, written by NameParserExt.WriteName and read
 * back by GetIndex, which is how click and drop handlers find their item. The view's column list
 * is only replaced when OK is pressed, with the items in their current order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using LayerManager.Data;
using LayerManager.Data.Views;
using LayerManagerUI.Helpers;
using Rhino.UI;

namespace LayerManagerUI.Views.SecondWindows
{
    /// <summary>
    /// Interaction logic for SetColumnViewItems.xaml
    /// </summary>
    public partial class SetColumnViewItems : Window
    {
        private LamaView LmView { get; set; }
        private LamaTable LmTable { get; set; }
        /// <summary>
        /// Working list of rows in display order. A row's position here is the index written into
        /// its controls' names, so any insert or removal must be followed by InitItems to renumber
        /// them.
        /// </summary>
        private List<ColumnViewItem> ColViewItems = new List<ColumnViewItem>();
        /// <summary>
        /// Columns the user can pick from or filter on: the two fixed ID and name columns, plus the
        /// layer-name and extension columns of the sub-tables. This list also decides which rows
        /// get a number-function box and which rows can open a filter dialog.
        /// </summary>
        private List<LamaColumn> LmColumns { get; set; } = new List<LamaColumn>();
        public SetColumnViewItems(LamaTable lmTable, LamaView lmView)
        {

            LmView = lmView;
            LmTable = lmTable;
            LmColumns.Add(new ObjectIDColumn());
            LmColumns.Add(new ElementNameColumn());

            // A column is added only if no column of that name is in the list yet, so equally
            // named columns from several sub-tables appear once.
            foreach (LamaTable table in LmTable.LamaTables)
                foreach (DataColumn dc in table.Columns)
                    if (dc is LamaColumn lmCol)
                        if (dc is LayerNameColumn || dc is ExtensionColumn)
                            if (LmColumns.Where(c => c.ColumnName == lmCol.ColumnName).FirstOrDefault() == null)
                                LmColumns.Add(lmCol);

            foreach (LamaColumnView colView in lmView.LamaColumnViews)
            {
                var item = new ColumnViewItem(colView);
                // This overrides the true set by the ColumnViewItem constructor. A row is active
                // only while the table still has a column of that name, and this picks the active
                // or inactive text style.
                item.IsActive = lmTable.GetLamaColumn(colView.RelatedLamaColumnName) != null;
                // The ColumnViewItem constructor does not take over ReducedBy and IsVisible, so
                // they are copied here. Items added later through the add dialog keep the
                // defaults, false and true.
                item.ReducedBy = colView.ReducedBy;
                item.IsVisible = colView.IsVisible;
                item.NumberFunction = colView.NumberFunction;
                item.Filters1 = colView.Filters1;
                item.Filters2 = colView.Filters2;

                ColViewItems.Add(item);
            }

            // Must run before the binding and InitItems below, since they use
            // ValidationRuleCheckBox and ItemsStackPanel from the XAML.
            InitializeComponent();
            // Binds straight to the view, not to the working list. IsChecked binds two-way by
            // default, so toggling it changes ViewTableType at once, whether or not the dialog
            // later ends with OK.
            ValidationRuleCheckBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("ViewTableType")
            {
                Source = LmView,
                Converter = new ViewTableTypeConverter()
            });

            InitItems();
        }



        /// <summary>
        /// Rebuilds the list from scratch: placeholder 0, then for each item its row and the
        /// placeholder after it, then the add button. With three items the panel holds P0, R0, P1,
        /// R1, P2, R2, P3, add, so placeholder k sits directly above row k and the last placeholder
        /// is below the last row.
        /// </summary>
        public void InitItems()
        {
            ItemsStackPanel.Children.Clear();
            if (ColViewItems != null && ColViewItems.Count > 0)
            {
                //create start
                DockPanel firstPlaceholder = CreatePlaceholder(0, NameParserExt.TypeEnum.Model);
                ItemsStackPanel.Children.Add(firstPlaceholder);

                foreach (var viewColumn in ColViewItems)
                {
                    // IndexOf returns the position because ColumnViewItem has no Equals override,
                    // and each item is its own instance compared by reference.
                    int itemIndex = ColViewItems.IndexOf(viewColumn);
                    //create panel
                    DockPanel itemDockPanel = CreateDataPanel(viewColumn, itemIndex, NameParserExt.TypeEnum.Model);
                    ItemsStackPanel.Children.Add(itemDockPanel);

                    //create intermediate
                    DockPanel placeholder = CreatePlaceholder(itemIndex + 1, NameParserExt.TypeEnum.Model);
                    ItemsStackPanel.Children.Add(placeholder);
                }
            }

            // The add button is created even when the list is empty, so the first column can
            // always be added.
            Button addButton = CreateAddButton(NameParserExt.TypeEnum.Null); ;
            ItemsStackPanel.Children.Add(addButton);
        }


        //(PANEL | BUTTON)
        private DockPanel CreateDataPanel(ColumnViewItem item, int itemIndex, NameParserExt.TypeEnum type)
        {
            // Stays set while the row is built, so ReduceCheckBox_Checked returns without
            // rebuilding when applying the ReducedBy binding checks the box. It is cleared again
            // just before returning.
            internalAction = true;
            DockPanel itemPanel = new DockPanel();
            itemPanel.Height = 20;

            itemPanel.MouseEnter += ItemPanel_MouseEnter;
            itemPanel.MouseLeave += ItemPanel_MouseLeave;

            //ADD RECTANGLE
            var rectItem = new Rectangle();
            // The drag handle's name holds the row index. TabItem_PreviewMouseMove puts that name
            // into the drag data so the drop handlers know which row moves.
            rectItem.Name = NameParserExt.WriteName("RectDragDrop", itemIndex, type);
            rectItem.Style = Resources["RectangleDragDrop_ListBoxItem_Vertical"] as System.Windows.Style;
            rectItem.PreviewMouseMove += TabItem_PreviewMouseMove;
            rectItem.AllowDrop = false;
            DockPanel.SetDock(rectItem, Dock.Left);
            itemPanel.Children.Add(rectItem);

            //ADD BTNDELETE
            Button btnDelete = new Button();
            btnDelete.Name = NameParserExt.WriteName("BtnDelete", itemIndex, type);
            btnDelete.Click += BtnDeleteItem_Click;
            btnDelete.Style = Resources["ItemButton"] as Style;
            btnDelete.HorizontalAlignment = HorizontalAlignment.Right;
            DockPanel.SetDock(btnDelete, Dock.Right);
            itemPanel.Children.Add(btnDelete);

            //ADD FLAGS
            Grid colFlags = new Grid();
            colFlags.Margin = new Thickness(2, 0, 2, 0);
            // Five fixed columns, left to right: filter 1, reduce-by, number function, filter 2,
            // visibility.
            colFlags.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(25) });
            colFlags.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(25) });
            colFlags.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(65) });
            colFlags.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(25) });
            colFlags.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(25) });

            // Shows a black ring when the first filter list has entries and is empty otherwise.
            // The tooltip set below shows the filter expression, or "No filter" when the
            // expression is blank.
            Button filterBtn1 = new Button
            {
                Name = NameParserExt.WriteName("CheckBoxValue", itemIndex, type),
                Content = item.Filters1 != null && item.Filters1.Count > 0 ? new Border()
                {
                    Margin = new Thickness(3),
                    BorderThickness = new Thickness(3),
                    BorderBrush = Brushes.Black,
                    CornerRadius = new CornerRadius(10)
                } : (object)"",
                Style = Resources["FilterBtn1"] as Style
            };
            string filterExpression1 = item.Filters1.GetFilterExpression();
            filterBtn1.ToolTip = new ToolTip()
            {
                Content = string.IsNullOrWhiteSpace(filterExpression1) ? "No filter" : filterExpression1

            };
            Grid.SetColumn(filterBtn1, 0);
            colFlags.Children.Add(filterBtn1);

            CheckBox reduceByCheckBox = new CheckBox();
            reduceByCheckBox.Name = NameParserExt.WriteName("ReduceCheckBox", itemIndex, type);
            reduceByCheckBox.Style = Resources["ReducedByCheckBox"] as System.Windows.Style;
            // Toggling the box writes back into item.ReducedBy. Other rows' enabled states follow
            // only when all rows are rebuilt.
            reduceByCheckBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("ReducedBy") { Source = item });

            Grid.SetColumn(reduceByCheckBox, 1);
            colFlags.Children.Add(reduceByCheckBox);

            //NumberFunction (need to know if reduceBy exist for one//for multiplee?
            bool anyColumnReducedBy = ColViewItems.Where(c => c.ReducedBy).FirstOrDefault() != null;
            var col = LmColumns.Where(c => c.ColumnName == item.ColumnName).FirstOrDefault();
            // Rows whose column is not in LmColumns get no number-function box, and their filter
            // buttons return without opening a dialog.
            if (col != null)
            {
                ComboBox numberFunctionCmBox = new ComboBox();
                numberFunctionCmBox.Name = NameParserExt.WriteName("functionCb", itemIndex, type);
                numberFunctionCmBox.Style = Resources["StandardComboBox"] as Style;
                numberFunctionCmBox.Margin = new Thickness(2, 0, 2, 0);
                // Only int and double columns can take a function. For those, the box is enabled
                // only when some other column is reduced and this one is not. With A reduced and B
                // numeric, B's box is enabled and A's is not; with no column reduced, every box is
                // disabled.
                if (col.LamaDataType != typeof(int) && col.LamaDataType != typeof(double))
                    numberFunctionCmBox.IsEnabled = false;
                else
                    numberFunctionCmBox.IsEnabled = anyColumnReducedBy ? !item.ReducedBy : anyColumnReducedBy;

                // The labels come from functionValues, and NumberFunctionConverter maps them to
                // and from NumberFunctions, so both must use the same strings.
                numberFunctionCmBox.ItemsSource = functionValues;
                numberFunctionCmBox.SetBinding(Selector.SelectedItemProperty, new Binding("NumberFunction")
                {
                    Source = item,
                    Converter = new NumberFunctionConverter()
                });
                Grid.SetColumn(numberFunctionCmBox, 2);
                colFlags.Children.Add(numberFunctionCmBox);
            }

            // Both filter buttons share the same name pattern; only the index inside it is ever
            // read back.
            Button filterBtn2 = new Button
            {
                Name = NameParserExt.WriteName("CheckBoxValue", itemIndex, type),
                Content = item.Filters2 != null && item.Filters2.Count > 0 ? new Border()
                {
                    Margin = new Thickness(3),
                    BorderThickness = new Thickness(3),
                    BorderBrush = Brushes.Black,
                    CornerRadius = new CornerRadius(10)
                } : (object)"",
                Style = Resources["FilterBtn2"] as Style,
            };
            string filterExpression2 = item.Filters2.GetFilterExpression();
            filterBtn2.ToolTip = new ToolTip()
            {
                Content = string.IsNullOrWhiteSpace(filterExpression2) ? "No filter" : filterExpression2

            };
            // The second filter can be edited only while at least one column is reduced.
            filterBtn2.IsEnabled = anyColumnReducedBy;
            Grid.SetColumn(filterBtn2, 3);
            colFlags.Children.Add(filterBtn2);

            CheckBox isVisibleCheckBox = new CheckBox();
            isVisibleCheckBox.Name = NameParserExt.WriteName("ShowCheckBox", itemIndex, type);
            isVisibleCheckBox.Style = Resources["IsVisibleCheckBox"] as Style;
            isVisibleCheckBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsVisible") { Source = item });
            Grid.SetColumn(isVisibleCheckBox, 4);
            colFlags.Children.Add(isVisibleCheckBox);

            DockPanel.SetDock(colFlags, Dock.Right);
            itemPanel.Children.Add(colFlags);

            //ADD TEXTBOX
            var tBlock = new TextBlock();
            tBlock.Name = NameParserExt.WriteName("TextBoxValue", itemIndex, type);
            tBlock.Style = item.IsActive ? Resources["ActiveColumnTextBlock"] as System.Windows.Style :
                                Resources["InActiveColumnTextBlock"] as System.Windows.Style;
            tBlock.Margin = new Thickness(4, 0, 4, 0);
            tBlock.Foreground = Brushes.Black;
            tBlock.Text = item.ColumnName;
            DockPanel.SetDock(tBlock, Dock.Left);

            itemPanel.Children.Add(tBlock);
            internalAction = false;

            return itemPanel;
        }

        private void ItemPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            WPFHelper.ItemPanelMouseLeave(sender);
        }
        private void ItemPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            WPFHelper.ItemPanelMouseEnter_BtnDelete(sender);
        }




        //<<<PLACEHOLDER>>>

        private DockPanel CreatePlaceholder(int index, NameParserExt.TypeEnum type)
        {
            DockPanel placeholder = new DockPanel()
            {
                Name = NameParserExt.WriteName("PlaceHolderItem", index, type),
                Style = Resources["PlaceHolderDockPanelItem"] as Style,
                Height = 4,
                Background = Brushes.Transparent
            };

            return placeholder;
        }


        private Button CreateAddButton(NameParserExt.TypeEnum type)
        {
            var addContent = new TextBlock();
            addContent.Text = "+";
            addContent.Margin = new Thickness(4, 0, 0, 0);
            addContent.HorizontalAlignment = HorizontalAlignment.Left;

            var addButton = new Button();
            addButton.Name = NameParserExt.WriteName("BtnAdd", 0, type);
            addButton.Style = Resources["AddItemButton_Small"] as System.Windows.Style;
            addButton.Content = addContent;
            addButton.Height = 20;
            addButton.Click += ButtonAddItem_Click;

            return addButton;
        }




        #region Drag Drop Panel <<<PLACEHOLDER>>> only

        /// <summary>
        /// Opens the placeholder to 24 as a drop hint. The two placeholders directly above and
        /// below the dragged row stay at 4, because dropping there leaves the order unchanged:
        /// dragging row 2 leaves placeholders 2 and 3 thin.
        /// </summary>
        private void PlaceHolderDockPanel_DragEnter(object sender, DragEventArgs e)
        {
            var curPanel = e.Source as DockPanel;
            if (curPanel != null && e.Data.GetData("NameSource") is string nameSource)
            {
                var curPanelName = curPanel.Name;

                int sourceIndex = NameParserExt.GetIndex(nameSource);
                int destinationIndex = NameParserExt.GetIndex(curPanelName);

                int height = 24;
                if (sourceIndex == destinationIndex || sourceIndex == destinationIndex - 1)
                    height = 4;

                curPanel.Height = height;
            }
        }
        /// <summary>
        /// Back to the thin height that CreatePlaceholder gives.
        /// </summary>
        private void PlaceHolderDockPanel_DragLeave(object sender, DragEventArgs e)
        {
            var currDockPanel = sender as DockPanel;
            if (currDockPanel != null)
            {
                currDockPanel.Height = 4;
            }
        }

        private void PlaceHolderDockPanel_DropItem(object sender, DragEventArgs e)
        {

            var curPanel = e.Source as DockPanel;
            if (curPanel != null && e.Data.GetData("NameSource") is string nameSource)
            {
                var curPanelName = curPanel.Name;

                int sourceIndex = NameParserExt.GetIndex(nameSource);
                int destinationIndex = NameParserExt.GetIndex(curPanelName);


                //Swap
                var item = ColViewItems[sourceIndex];
                ColViewItems.RemoveAt(sourceIndex);
                // After removal, every placeholder below the source points one slot further down,
                // hence the minus one. With four items, dropping row 1 on placeholder 3 inserts at
                // 2, between the old rows 2 and 3. Dropping row 1 on placeholder 4 gives 3, which
                // equals the new count, so the item is appended. Dropping row 3 on placeholder 0
                // inserts at 0.
                int index = (destinationIndex <= sourceIndex) ? destinationIndex : destinationIndex - 1;
                if (index < ColViewItems.Count)
                    ColViewItems.Insert(index, item);
                else
                    ColViewItems.Add(item);

                // Rebuilding renumbers every name to match the new order.
                InitItems();
            }
        }

        //<<<INACTIVE Placeholders>>>
        private void PlaceHolder_DragLeave(object sender, DragEventArgs e)
        {
            ListBoxItem currDockPanel = sender as ListBoxItem;
            if (currDockPanel != null)
            {
                currDockPanel.Height = 1.5;
            }
        }
        #endregion



        //Drag and drop func
        private void TextBox_DragEventHandler(object sender, DragEventArgs e)
        {
            // Marks the drag event handled so it stops routing up the element tree.
            e.Handled = true;
        }

        private void TabItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only from a row's handle rectangle with the left button down. It
            // carries the handle's name under the key "NameSource", which the placeholder handlers
            // read.
            if (e.Source is Rectangle rectDr)
                if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
                {
                    var dataObj = new DataObject();
                    dataObj.SetData("NameSource", rectDr.Name);
                    // DoDragDrop returns only when the drag ends.
                    DragDrop.DoDragDrop(rectDr, dataObj, DragDropEffects.All);
                }
        }




        //<ACTIONS>
        private string[] functionValues = new string[] { "", "Sum", "Average", "Min.", "Max." };




        /// <summary>
        /// Topmost is dropped while the child dialog is open and set again when it closes.
        /// </summary>
        private void ButtonAddItem_Click(object sender, RoutedEventArgs e)
        {
            Topmost = false;

            // The selector receives the available columns and the current items. The column views
            // it returns are appended at the end as new rows, with ReducedBy false and IsVisible
            // true.
            SelectColumnViewItem window = new SelectColumnViewItem(LmColumns, ColViewItems);
            window.ShowDialog();
            Topmost = true;
            if (window.DialogResult == true)
            {
                foreach (LamaColumnView col in window.CheckedLamaColumnViews)
                {
                    ColumnViewItem item = new ColumnViewItem(col);
                    ColViewItems.Add(item);
                }
            }

            InitItems();

        }

        /// <summary>
        /// The button's name holds its row index. That index matches the list only because every
        /// change rebuilds all rows.
        /// </summary>
        private void BtnDeleteItem_Click(object sender, RoutedEventArgs e)
        {

            if (sender is Button clickedButton)
            {
                int index = NameParserExt.GetIndex(clickedButton.Name);
                ColViewItems.RemoveAt(index);

                InitItems();
            }
        }

        /// <summary>
        /// True only while CreateDataPanel is building a row.
        /// </summary>
        private bool internalAction = false;
        /// <summary>
        /// Replaces the view's columns with new LamaColumnView objects built from the items in list
        /// order; IsActive is not written back. An empty list leaves the view with no columns.
        /// DialogResult true tells the caller that OK was pressed.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            LmView.LamaColumnViews.Clear();
            if (ColViewItems != null && ColViewItems.Count > 0)
            {

                foreach (var item in ColViewItems)
                {
                    LamaColumnView col = new LamaColumnView(item.ColumnName);

                    col.ReducedBy = item.ReducedBy;
                    col.IsVisible = item.IsVisible;
                    col.NumberFunction = item.NumberFunction;
                    col.Filters1 = item.Filters1;
                    col.Filters2 = item.Filters2;

                    LmView.LamaColumnViews.Add(col);
                }
            }

            DialogResult = true;
            Close();
        }


        private void FilterBtn1_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                int index = NameParserExt.GetIndex(button.Name);
                var item = ColViewItems[index];
                var col = LmColumns.Where(c => c.ColumnName == item.ColumnName).FirstOrDefault();
                if (col == null)
                    return;
                Topmost = false;
                // The dialog gets a copy of the list. Only on OK is the item's list replaced, so
                // cancelling leaves the row's filters as they were.
                SetFilter window = new SetFilter(item.Filters1.Copy(true), item.ColumnName, col.LamaDataType);
                window.ShowDialog();
                Topmost = true;
                if (window.DialogResult == true)
                {
                    item.Filters1 = window.FilterItems;
                }
                // Rebuilt in both cases so the ring and tooltip show the current filter.
                InitItems();

            }
        }
        private void FilterBtn2_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                int index = NameParserExt.GetIndex(button.Name);
                var item = ColViewItems[index];
                var col = LmColumns.Where(c => c.ColumnName == item.ColumnName).FirstOrDefault();
                if (col == null)
                    return;
                Topmost = false;
                // Same flow as the first filter, applied to Filters2.
                SetFilter window = new SetFilter(item.Filters2.Copy(true), item.ColumnName, col.LamaDataType);
                window.ShowDialog();
                Topmost = true;
                if (window.DialogResult == true)
                {
                    item.Filters2 = window.FilterItems;
                }
                InitItems();

            }
        }


        /// <summary>
        /// Rebuilds so the number-function boxes and second filter buttons are enabled or disabled
        /// for the new reduce state. Skipped while a row is being built.
        /// </summary>
        private void ReduceCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (internalAction)
                return;
            InitItems();
        }


    }
}
