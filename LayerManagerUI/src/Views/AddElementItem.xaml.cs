/*
 * Offers a fixed list of five table kinds as colored rows and, on confirm, creates an empty table
 * of the chosen kind in the public TableDB field with DialogResult set to true. The constructor
 * fills optionItems, builds the XAML controls, then turns each option into a row. The row order is
 * the index that Button_Click maps to a table class, so both lists must stay in step.
 */
using LayerManager.Data;
using LayerManagerUI.Helpers;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace LayerManagerUI.Views
{
    /// <summary>
    /// Interaction logic for AddElementItem.xaml
    /// </summary>
    public partial class AddElementItem : Window
    {
        /// <summary>
        /// Stays null until a selection is confirmed; the caller reads it after the dialog returns
        /// true.
        /// </summary>
        public LamaTable TableDB;
        private List<string> optionItems;

        public AddElementItem()
        {
            optionItems = new List<string>
            {
                "Element",
                "Dropdown",
                "Bool",
                "Text",
                "Number"
            };

            // Must run before InitList, which adds rows to listBoxOptions and reads styles and
            // brushes from Resources defined in the XAML.
            InitializeComponent();

            InitList();
        }

        private void InitList()
        {
            for (int i = 0; i < optionItems.Count; i++) AddListItem(i);
        }

        private void AddListItem(int index)
        {
            //ListBoxItem control as the root, for managing the item belongings 
            ListBoxItem item = new ListBoxItem();
            item.Name = NameParserExt.WriteName(optionItems[index], index, NameParserExt.TypeEnum.Table);


            DockPanel dockPanelHeader = new DockPanel();
            dockPanelHeader.Name = $"Table_DockPanelHeader_{index}";

            dockPanelHeader.AllowDrop = true;

            CheckBox colorMarker = new CheckBox();
            colorMarker.Name = NameParserExt.WriteName("CheckBoxTableItemColor",
                index, typeEnum: NameParserExt.TypeEnum.Element);
            colorMarker.Style = Resources["ToggleButton_ListBoxItem"] as Style;

            var tableBrush = GetColorBrushByTableType(optionItems[index]);

            colorMarker.BorderBrush = tableBrush;
            colorMarker.Background = tableBrush;
            colorMarker.IsChecked = false;
            // With IsChecked false and a width of 4, the marker shows only as a narrow colored
            // strip at the row's left edge.
            colorMarker.Width = 4;

            DockPanel.SetDock(colorMarker, Dock.Left);

            TextBlock nameTextBlock = new TextBlock();
            nameTextBlock.Name = $"Element_textBlockHeader_{index}";
            nameTextBlock.Text = optionItems[index];
            nameTextBlock.Margin = new Thickness(5, 0, 0, 0);
            DockPanel.SetDock(nameTextBlock, Dock.Left);

            dockPanelHeader.Children.Add(colorMarker);
            dockPanelHeader.Children.Add(nameTextBlock);

            item.Content = dockPanelHeader;

            listBoxOptions.Items.Add(item);
        }

        /// <summary>
        /// Maps an option label to its resource brush by exact, case-sensitive comparison; a label
        /// not listed, such as "number", falls through to Transparent.
        /// </summary>
        private System.Windows.Media.Brush GetColorBrushByTableType(string optionName)
        {
            if (optionName == "Number")
                return Resources["NumberTableBrush"] as SolidColorBrush;
            else if (optionName == "Bool")
                return Resources["BoolTableBrush"] as SolidColorBrush;
            else if (optionName == "Text")
                return Resources["TextTableBrush"] as SolidColorBrush;
            else if (optionName == "Dropdown")
                return Resources["DropdownTableBrush"] as SolidColorBrush;
            else if (optionName == "Element")
                return Resources["RhinoElementTableBrush"] as SolidColorBrush;
            return System.Windows.Media.Brushes.Transparent;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            int selection = listBoxOptions.SelectedIndex;

            // -1 means nothing is selected; the window stays open and TableDB keeps its previous
            // value.
            if (selection == -1) return;

            // The index follows the optionItems order: 0 Element, 1 Dropdown, 2 Bool, 3 Text, 4
            // Number. Each new table gets the fixed name "Table".
            if (selection == 0) TableDB = new RhinoElementTable("Table");
            if (selection == 1) TableDB = new DropdownTable("Table");

            if (selection == 2) TableDB = new BoolTable("Table");
            if (selection == 3) TableDB = new TextTable("Table");
            if (selection == 4) TableDB = new NumberTable("Table");

            DialogResult = true;
            Close();
        }
    }
}
