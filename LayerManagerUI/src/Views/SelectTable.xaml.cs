using LayerManager.Data;
using LayerManagerUI.Helpers;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace LayerManagerUI.Views
{
    /// <summary>
    /// Window for selecting tables
    /// </summary>
    public partial class SelectTable : Window
    {
        LamaTableList tables;

        /// <summary>
        /// List of tables that have been checked
        /// </summary>
        public List<LamaTable> CheckedTables = new List<LamaTable>();

        /// <summary>
        /// Indicates whether the window is loading
        /// </summary>
        private bool onLoad;

        /// <summary>
        /// Method that returns the brush color for a given table.
        /// </summary>
        /// <param name="table">The input table.</param>
        /// <returns>The required brush color.</returns>
        public Brush GetColorBrushByTable(LamaTable table)
        {
            // Brushes come from the window's resources; a missing or non-SolidColorBrush key
            // yields null, and types not listed here get a transparent brush.
            if (table is BoolTable) return Resources["BoolTableBrush"] as SolidColorBrush;
            else if (table is NumberTable) return Resources["NumberTableBrush"] as SolidColorBrush;
            else if (table is TextTable) return Resources["TextTableBrush"] as SolidColorBrush;
            else if (table is RhinoElementTable) return Resources["RhinoElementTableBrush"] as SolidColorBrush;
            else if (table is DropdownTable) return Resources["DropdownTableBrush"] as SolidColorBrush;
            else return Brushes.Transparent;
        }

        /// <summary>
        /// List of boolean values indicating whether the items in <see cref="tables"/> list have been checked
        /// </summary>
        private List<bool> isCheckedList = new List<bool>();

        /// <summary>
        /// Indicates whether a selection process is currently underway
        /// </summary>
        private bool isInternalSelection_ToggleButton = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_tables">Tables that are available</param>
        public SelectTable(LamaTableList _tables)
        {
            onLoad = true;
            this.tables = _tables;
            // One false entry per table, so isCheckedList stays index-aligned with tables;
            // AddListItem and Button_Click both index it by table position.
            foreach (var table in tables)
            {
                isCheckedList.Add(false);
            }
            // InitializeComponent applies the XAML IsChecked="True" to each filter button, which
            // fires ToggleButton_Changed; the flag makes those calls return early before the
            // exclusive-selection logic runs.
            isInternalSelection_ToggleButton = true;
            InitializeComponent();
            isInternalSelection_ToggleButton = false;
            onLoad = false;
            // InitList runs only after InitializeComponent, because IsHidedByFilter reads the
            // filter buttons and the search box, which are null before then.
            InitList();
        }

        /// <summary>
        /// Method for initializing the list of options
        /// </summary>
        private void InitList()
        {
            listBoxOptions.Items.Clear(); // Clear the list

            // Fill the list with the tables that are not hidden by the filter
            if (tables != null && tables.Count > 0)
            {
                foreach (LamaTable table in tables)
                {
                    if (IsHidedByFilter(table)) continue;
                    AddListItem(table);
                }
            }
        }

        private void AddListItem(LamaTable table)
        {
            // The table's position in tables is the index written into every control name;
            // checkBox_Changed parses it back to update isCheckedList, so these names must stay
            // parseable by NameParserExt.
            int index = tables.IndexOf(table);

            // Create and configure list box item named after its index
            ListBoxItem listBoxItem = new ListBoxItem();
            listBoxItem.Name = NameParserExt.WriteName("ListBoxItem", index, NameParserExt.TypeEnum.Table);

            // Create a dock panel for the list box item named <see cref="Table_DockPanelHeader_X"/> where X is the index
            DockPanel itemDockPanel = new DockPanel();
            itemDockPanel.Name = "Table_DockPanelHeader_" + index.ToString();
            itemDockPanel.AllowDrop = true;

            // Get the table at the current index
            LamaTable tableAtIndex = tables[index];

            // Create and configure a color indicator checkbox named <see cref="CheckBoxTableItemColor_X"/> where X is the index
            CheckBox colorIndicatorCheckbox = new CheckBox();
            colorIndicatorCheckbox.Name = NameParserExt.WriteName("CheckBoxTableItemColor", index, NameParserExt.TypeEnum.Element);
            colorIndicatorCheckbox.Style = Resources["ToggleButton_ListBoxItem"] as Style;
            colorIndicatorCheckbox.BorderBrush = GetColorBrushByTable(tableAtIndex);
            // This narrow disabled checkbox only shows the table's type colour and IsActive state;
            // it is not the tick the user changes.
            colorIndicatorCheckbox.IsChecked = table.IsActive;
            colorIndicatorCheckbox.Background = !table.IsActive ? Brushes.Transparent : GetColorBrushByTable(tableAtIndex);
            colorIndicatorCheckbox.IsEnabled = false;
            colorIndicatorCheckbox.Width = 4;
            DockPanel.SetDock(colorIndicatorCheckbox, Dock.Left);

            // Create and configure a text block for displaying the table name named <see cref="Element_textBlockHeader_X"/> where X is the index
            TextBlock tableNameTextBlock = new TextBlock();
            tableNameTextBlock.Name = "Element_textBlockHeader_" + index.ToString();
            tableNameTextBlock.Text = tables[index].Name;
            tableNameTextBlock.Margin = new Thickness(2, 0, 0, 0);
            DockPanel.SetDock(tableNameTextBlock, Dock.Left);

            // Add elements to corresponding panels
            itemDockPanel.Children.Add(colorIndicatorCheckbox);
            itemDockPanel.Children.Add(tableNameTextBlock);

            // Create and configure a checkbox that represents the checked state of a table
            CheckBox checkbox = new CheckBox();
            checkbox.Name = NameParserExt.WriteName("CheckBox", index, NameParserExt.TypeEnum.Element);
            // Restoring the state from isCheckedList keeps ticks across rebuilds caused by
            // filtering, since items hidden by a filter are discarded and recreated.
            checkbox.IsChecked = isCheckedList[index];
            // Handlers are attached after IsChecked is set, so restoring the state does not write
            // back into isCheckedList.
            checkbox.Checked += new RoutedEventHandler(checkBox_Changed);
            checkbox.Unchecked += new RoutedEventHandler(checkBox_Changed);
            checkbox.Content = itemDockPanel;
            listBoxItem.Content = checkbox; // Pack checkbox into the listbox item

            listBoxOptions.Items.Add(listBoxItem);
        }


        /// <summary>
        /// Method that handles the text changed event of the filter TextBox.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void textBoxFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The search box's TextChanged can fire while InitializeComponent is still running,
            // before the list box exists.
            if (listBoxOptions == null) return;
            ListBoxItem selectedListItem = listBoxOptions.SelectedItem as ListBoxItem;


            InitList();

            int newItemIndex = -1;
            if (selectedListItem != null)
            {
                // Item names encode the table index, so a match finds the same table; if it is now
                // filtered out, IndexOf(null) gives -1 and the selection is cleared.
                var newItem = listBoxOptions.Items.Cast<ListBoxItem>().Where(i => i.Name == selectedListItem.Name).FirstOrDefault();
                newItemIndex = listBoxOptions.Items.IndexOf(newItem);
            }
            Raise_SelectionChangedEvent(newItemIndex);
        }


        /// <summary>
        /// Method to validate a selection change.
        /// </summary>
        /// <param name="newItemIndex">Index of the new item in the list box</param>
        private void Raise_SelectionChangedEvent(int newItemIndex)
        {
            listBoxOptions.SelectedIndex = newItemIndex;
        }

        /// <summary>
        /// Event handler for when a ToggleButton is changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void ToggleButton_Changed(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleBtn = sender as ToggleButton;
            if (toggleBtn != null)
            {
                // Setting IsChecked on the other buttons below raises this handler again; the flag
                // stops those nested calls from re-running the exclusive logic.
                if (isInternalSelection_ToggleButton) return;
                // Without left Ctrl a click makes the clicked filter the only active one; with
                // left Ctrl the click just toggles that button and the list is rebuilt.
                if (!Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    isInternalSelection_ToggleButton = true;
                    // Called after the click has already flipped the button, so "true" asks
                    // whether it was just unchecked while all others were off, i.e. the sole
                    // active filter was clicked again; then every filter is switched back on.
                    if (ToggleButton_CheckedTwiceSingle(toggleBtn, true))
                    {
                        ElementTableFilter.IsChecked = true;
                        DropDownTableFilter.IsChecked = true;
                        BoolTableFilter.IsChecked = true;
                        TextTableFilter.IsChecked = true;
                        NumberTableFilter.IsChecked = true;
                    }
                    else
                    {
                        ElementTableFilter.IsChecked = toggleBtn.Name == ElementTableFilter.Name;
                        DropDownTableFilter.IsChecked = toggleBtn.Name == DropDownTableFilter.Name;
                        BoolTableFilter.IsChecked = toggleBtn.Name == BoolTableFilter.Name;
                        TextTableFilter.IsChecked = toggleBtn.Name == TextTableFilter.Name;
                        NumberTableFilter.IsChecked = toggleBtn.Name == NumberTableFilter.Name;
                    }
                    isInternalSelection_ToggleButton = false;
                }

                if (listBoxOptions == null) return;
                // The selection is remembered by item name because InitList recreates every
                // ListBoxItem, so the old object is never in the new list.
                ListBoxItem selectedListItem = listBoxOptions.SelectedItem as ListBoxItem;

                InitList();

                int newItemIndex = -1;
                if (selectedListItem != null)
                {
                    var newItem = listBoxOptions.Items.Cast<ListBoxItem>().Where(i => i.Name == selectedListItem.Name).FirstOrDefault();
                    newItemIndex = listBoxOptions.Items.IndexOf(newItem);
                }
                Raise_SelectionChangedEvent(newItemIndex);
            }
        }

        private bool ToggleButton_CheckedTwiceSingle(ToggleButton toggleBtn, bool switchIsChecked)
        {
            // Returns false unless the button's current state is the opposite of switchIsChecked,
            // then true only when all four other filters are off.
            if (switchIsChecked == true && toggleBtn.IsChecked != false
                || switchIsChecked == false && toggleBtn.IsChecked != true)
                return false;

            else if (toggleBtn.Name == ElementTableFilter.Name)
                return DropDownTableFilter.IsChecked == false
                    && BoolTableFilter.IsChecked == false
                    && TextTableFilter.IsChecked == false
                    && NumberTableFilter.IsChecked == false;

            else if (toggleBtn.Name == DropDownTableFilter.Name)
                return ElementTableFilter.IsChecked == false
                    && BoolTableFilter.IsChecked == false
                    && TextTableFilter.IsChecked == false
                    && NumberTableFilter.IsChecked == false;

            else if (toggleBtn.Name == BoolTableFilter.Name)
                return DropDownTableFilter.IsChecked == false
                    && ElementTableFilter.IsChecked == false
                    && TextTableFilter.IsChecked == false
                    && NumberTableFilter.IsChecked == false;

            else if (toggleBtn.Name == TextTableFilter.Name)
                return DropDownTableFilter.IsChecked == false
                    && BoolTableFilter.IsChecked == false
                    && ElementTableFilter.IsChecked == false
                    && NumberTableFilter.IsChecked == false;

            else if (toggleBtn.Name == NumberTableFilter.Name)
                return DropDownTableFilter.IsChecked == false
                    && BoolTableFilter.IsChecked == false
                    && TextTableFilter.IsChecked == false
                    && ElementTableFilter.IsChecked == false;

            else return false;
        }


        /// <summary>
        /// Method that handles checkbox changes.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void checkBox_Changed(object sender, RoutedEventArgs e)
        {
            // Check if sender is a checkbox
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                int index = NameParserExt.GetIndex(checkBox.Name);
                // -1 means the name carried no index; the event is ignored and isCheckedList is
                // left unchanged.
                if (index == -1) return;
                // A null (indeterminate) state is stored as unticked.
                isCheckedList[index] = checkBox.IsChecked.GetValueOrDefault();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // CheckedTables keeps table order, and ticked tables hidden by the current filters are
            // still returned.
            for (int i = 0; i < tables.Count; i++) if (isCheckedList[i]) CheckedTables.Add(tables[i]);

            DialogResult = true;
            Close();
        }


        /// <summary>
        /// This function determines whether an element is excluded by the filter. It returns true if it is and false if it is not.
        /// </summary>
        /// <param name="tableDB">The table to be checked</param>
        /// <returns>Bool if is hided by filter</returns>
        private bool IsHidedByFilter(LamaTable tableDB)
        {
            bool isHidden = false;

            // Checks run in sequence and the last matching type wins, so a table deriving from
            // more than one of these types follows the filter checked last.
            if (tableDB is RhinoElementTable) isHidden = ElementTableFilter.IsChecked != true;
            if (tableDB is DropdownTable) isHidden = DropDownTableFilter.IsChecked != true;
            if (tableDB is NumberTable) isHidden = NumberTableFilter.IsChecked != true;
            if (tableDB is TextTable) isHidden = TextTableFilter.IsChecked != true;
            if (tableDB is BoolTable) isHidden = BoolTableFilter.IsChecked != true;

            // The text filter only applies to tables not already hidden by type; it is a
            // case-insensitive substring match, and empty or whitespace text shows everything.
            // Example: "num" matches "Numbers".
            if (!isHidden)
                if (!string.IsNullOrWhiteSpace(textBoxFilter.Text))
                    isHidden = !tableDB.Name.ToLower().Contains(textBoxFilter.Text.ToLower());

            return isHidden;
        }
    }
}
