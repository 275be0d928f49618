/*
 * Lets the user pick one of the supplied tables from a list narrowed by five type toggle buttons
 * and a case-insensitive name filter, and returns the choice as tableGuid with DialogResult true.
 * Every filter change rebuilds the list through InitList, which asks IsHidedByFilter about each
 * table, then reselects the previous row by name if it is still shown. Row names carry each
 * table's index in the full tables list, which Button_Click reads back. The
 * isInternalSelection_ToggleButton flag makes the toggle handler ignore changes the code itself
 * makes.
 */
using LayerManager.Data;
using LayerManagerUI.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace LayerManagerUI.Views
{
    /// <summary>
    /// Interaction logic for AddTableItem.xaml
    /// </summary>
    public partial class AddTableItem : Window
    {
        /// <summary>
        /// Set only when a selection is confirmed; the caller reads it after the dialog returns
        /// true.
        /// </summary>
        public Guid tableGuid;
        List<LamaTable> tables;

        string filterString;
        bool onLoad;


        public AddTableItem(List<LamaTable> _tables)
        {
            tables = _tables;

            // Toggle changes raised while the XAML is loaded return at the flag check in
            // ToggleButton_Changed instead of running the filter rules.
            isInternalSelection_ToggleButton = true;
            InitializeComponent();
            isInternalSelection_ToggleButton = false;

            InitList();
        }

        private void InitList()
        {
            listBoxOptions.Items.Clear();

            if (tables != null && tables.Count > 0)
            {
                foreach (LamaTable table in tables)
                {
                    if (IsHidedByFilter(table))
                        continue;

                    AddListItem(table);
                }
            }
        }

        /// <summary>
        /// Type toggles are tested first, and IsChecked != true treats an indeterminate (null)
        /// toggle as off. The name filter runs only for tables that pass the type test. A table of
        /// none of the five types is never hidden by type.
        /// </summary>
        private bool IsHidedByFilter(LamaTable tableDB)
        {
            bool isHidden = false;

            if (tableDB is RhinoElementTable)
                isHidden = ElementTableFilter.IsChecked != true;

            if (tableDB is DropdownTable)
                isHidden = DropDownTableFilter.IsChecked != true;

            if (tableDB is NumberTable)
                isHidden = NumberTableFilter.IsChecked != true;

            if (tableDB is TextTable)
                isHidden = TextTableFilter.IsChecked != true;

            if (tableDB is BoolTable)
                isHidden = BoolTableFilter.IsChecked != true;



            // This is a case-insensitive substring match, so filter "wall" keeps "Walls_Ext".
            // Blank or whitespace-only text disables the name filter.
            if (!isHidden)
                if (!string.IsNullOrWhiteSpace(textBoxFilter.Text))
                    isHidden = !tableDB.Name.ToLower().Contains(textBoxFilter.Text.ToLower());

            return isHidden;
        }

        private void AddListItem(LamaTable table)
        {
            // This is the table's position in the full tables list, not among the filtered rows,
            // so a row keeps its name as the filters change and Button_Click can map it back. A
            // table present twice gets its first position.
            int index = tables.IndexOf(table);

            //ListBoxItem control as the root, for managing the item belongings 
            ListBoxItem item = new ListBoxItem();
            item.Name = NameParserExt.WriteName("ListBoxItem", index, NameParserExt.TypeEnum.Table);

            DockPanel dockPanelHeader = new DockPanel();
            dockPanelHeader.Name = $"Table_DockPanelHeader_{index}";

            dockPanelHeader.AllowDrop = true;

            LamaTable tableElement = tables[index];

            CheckBox colorMarker = new CheckBox();
            colorMarker.Name = NameParserExt.WriteName("CheckBoxTableItemColor",
                index, typeEnum: NameParserExt.TypeEnum.Element);
            colorMarker.Style = Resources["ToggleButton_ListBoxItem"] as Style;

            colorMarker.BorderBrush = GetColorBrushByTable(tableElement);
            colorMarker.IsChecked = tableElement.IsActive;

            // The border always shows the type color, but the fill appears only for active tables.
            // IsEnabled false makes the marker display-only.
            colorMarker.Background = tableElement.IsActive ? GetColorBrushByTable(tableElement) : Brushes.Transparent;

            colorMarker.IsEnabled = false;
            colorMarker.Width = 4;

            DockPanel.SetDock(colorMarker, Dock.Left);

            TextBlock nameTextBlock = new TextBlock();
            nameTextBlock.Name = $"Element_textBlockHeader_{index}";
            nameTextBlock.Text = tables[index].Name;
            nameTextBlock.Margin = new Thickness(2, 0, 0, 0);
            DockPanel.SetDock(nameTextBlock, Dock.Left);

            dockPanelHeader.Children.Add(colorMarker);
            dockPanelHeader.Children.Add(nameTextBlock);

            item.Content = dockPanelHeader;

            listBoxOptions.Items.Add(item);
        }

        /// <summary>
        /// Picks a brush by runtime type in the order Bool, Number, Text, RhinoElement, Dropdown,
        /// and the first match wins; any other type gets Transparent.
        /// </summary>
        public System.Windows.Media.Brush GetColorBrushByTable(LamaTable table)
        {
            if (table is BoolTable)
                return Resources["BoolTableBrush"] as SolidColorBrush;

            if (table is NumberTable)
                return Resources["NumberTableBrush"] as SolidColorBrush;

            if (table is TextTable)
                return Resources["TextTableBrush"] as SolidColorBrush;

            if (table is RhinoElementTable)
                return Resources["RhinoElementTableBrush"] as SolidColorBrush;

            if (table is DropdownTable)
                return Resources["DropdownTableBrush"] as SolidColorBrush;

            return System.Windows.Media.Brushes.Transparent;
        }



        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxOptions.SelectedItem != null)
            {
                // GetIndex recovers the tables index that AddListItem wrote into the row name; on
                // -1 the window stays open.
                int index = NameParserExt.GetIndex((listBoxOptions.SelectedItem as ListBoxItem).Name);

                if (index == -1) return;
                tableGuid = tables[index].Id;

                DialogResult = true;
                Close();
            }
        }



        private void textBoxFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Returns early while listBoxOptions is still null, before InitializeComponent has
            // connected it.
            if (listBoxOptions == null) return;

            ListBoxItem item = listBoxOptions.SelectedItem as ListBoxItem;

            filterString = textBoxFilter.Text;

            InitList();

            int index = -1;
            if (item != null)
            {
                // Rows are matched by Name, which stays the same across rebuilds. If the old row
                // is now filtered out, matchingItem is null, IndexOf gives -1 and the selection is
                // cleared.
                var matchingItem = listBoxOptions.Items.Cast<ListBoxItem>().Where(i => i.Name == item.Name).FirstOrDefault();
                index = listBoxOptions.Items.IndexOf(matchingItem);
            }
            Raise_SelectionChangedEvent(index);
        }

        private void Raise_SelectionChangedEvent(int newItemIndex)
        {
            listBoxOptions.SelectedIndex = newItemIndex;
        }


        private bool isInternalSelection_ToggleButton = false;
        /// <summary>
        /// Expects the sender's IsChecked to already hold its new state. A plain click leaves only
        /// the clicked type on, or turns all types back on if it was the sole one on. A Left
        /// Ctrl+click toggles just that type, except that unchecking the last one restores all.
        /// Example: with all five on, clicking Bool turns it off; it was not the sole one, so only
        /// Bool ends up on. Clicking Bool again turns it off with the others off, so all five are
        /// re-checked.
        /// </summary>
        private void ToggleButton_Changed(object sender, RoutedEventArgs e)
        {

            var button = sender as ToggleButton;

            if (button != null)
            {
                if (isInternalSelection_ToggleButton)
                    return;

                if (!Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    // While this flag is set, the nested ToggleButton_Changed calls raised by the
                    // assignments below return at the flag check instead of reapplying these
                    // rules.
                    isInternalSelection_ToggleButton = true;

                    if (ToggleButton_CheckedTwiceSingle(button, true))
                    {
                        ElementTableFilter.IsChecked = true;
                        DropDownTableFilter.IsChecked = true;
                        BoolTableFilter.IsChecked = true;
                        TextTableFilter.IsChecked = true;
                        NumberTableFilter.IsChecked = true;
                    }
                    else
                    {
                        // A plain click on an already checked filter among several also lands
                        // here, and this line checks the clicked button again.
                        ElementTableFilter.IsChecked = button.Name == ElementTableFilter.Name;
                        DropDownTableFilter.IsChecked = button.Name == DropDownTableFilter.Name;
                        BoolTableFilter.IsChecked = button.Name == BoolTableFilter.Name;
                        TextTableFilter.IsChecked = button.Name == TextTableFilter.Name;
                        NumberTableFilter.IsChecked = button.Name == NumberTableFilter.Name;
                    }

                    isInternalSelection_ToggleButton = false;
                }
                else if (ToggleButton_CheckedTwiceSingle(button, true))
                {
                    // Ctrl+click on the only checked filter re-enables all, as a plain click does.
                    isInternalSelection_ToggleButton = true;
                    ElementTableFilter.IsChecked = true;
                    DropDownTableFilter.IsChecked = true;
                    BoolTableFilter.IsChecked = true;
                    TextTableFilter.IsChecked = true;
                    NumberTableFilter.IsChecked = true;
                    isInternalSelection_ToggleButton = false;
                }


                // Once the filters settle, the list is rebuilt and the previous selection is kept
                // where it is still visible, as in textBoxFilter_TextChanged.
                if (listBoxOptions == null) return;

                ListBoxItem item = listBoxOptions.SelectedItem as ListBoxItem;

                InitList();

                int index = -1;
                if (item != null)
                {
                    var matchingItem = listBoxOptions.Items.Cast<ListBoxItem>().Where(i => i.Name == item.Name).FirstOrDefault();
                    index = listBoxOptions.Items.IndexOf(matchingItem);
                }
                Raise_SelectionChangedEvent(index);
            }
        }

        /// <summary>
        /// This method is used to keep system integrity when switching the status of filtering table types.
        /// At least one of them must always filter.
        /// This method checks the case of a single checked button with all others disabled.
        /// If the toggled button was the only checked one and has just been switched off,
        /// the caller restores all filters to checked.
        /// </summary>
        /// <param name="switchIsChecked">Indicates if program has chance to change state of button, or let's handle it outside ot this method</param>
        private bool ToggleButton_CheckedTwiceSingle(ToggleButton toggleBtn, bool switchIsChecked)
        {
            //Flags if all would be disabled
            bool isLastButtonInAction = (switchIsChecked == true ?
                !toggleBtn.IsChecked : toggleBtn.IsChecked) == true;

            // With switchIsChecked true, the button must now be unchecked; with false, it must
            // currently be checked. A null IsChecked on the button fails both tests, and a null on
            // any other filter fails its == false test, so either returns false.
            if (isLastButtonInAction == false)
                return false;

            //Conditions if it's a situation when checked button when only one filter is set to True
            if (toggleBtn.Name == ElementTableFilter.Name)
                return DropDownTableFilter.IsChecked == false &&
                    BoolTableFilter.IsChecked == false &&
                    TextTableFilter.IsChecked == false &&
                    NumberTableFilter.IsChecked == false;

            if (toggleBtn.Name == DropDownTableFilter.Name)
                return ElementTableFilter.IsChecked == false &&
                   BoolTableFilter.IsChecked == false &&
                   TextTableFilter.IsChecked == false &&
                   NumberTableFilter.IsChecked == false;

            if (toggleBtn.Name == BoolTableFilter.Name)
                return DropDownTableFilter.IsChecked == false &&
                   ElementTableFilter.IsChecked == false &&
                   TextTableFilter.IsChecked == false &&
                   NumberTableFilter.IsChecked == false;

            if (toggleBtn.Name == TextTableFilter.Name)
                return DropDownTableFilter.IsChecked == false &&
                   BoolTableFilter.IsChecked == false &&
                   ElementTableFilter.IsChecked == false &&
                   NumberTableFilter.IsChecked == false;

            if (toggleBtn.Name == NumberTableFilter.Name)
                return DropDownTableFilter.IsChecked == false &&
                   BoolTableFilter.IsChecked == false &&
                   TextTableFilter.IsChecked == false &&
                   ElementTableFilter.IsChecked == false;


            // A button whose name matches none of the five filters never counts as the last one.
            return false;
        }

    }
}
