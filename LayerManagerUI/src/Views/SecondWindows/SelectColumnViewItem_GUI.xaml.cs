namespace LayerManagerUI.Views.SecondWindows;

using LayerManager.Data;
using LayerManagerUI.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

/// <summary>
/// Interaction logic for SelectColumnViewItem_GUI.xaml
/// </summary>
public partial class SelectColumnViewItem
{
    /// <summary>
    /// The <see cref="CheckItem"/>s which will be displayed in the <see cref="listBoxOptions"/>.
    /// </summary>
    readonly List<CheckItem> CheckItems = new List<CheckItem>();

    public List<LamaColumnView> CheckedLamaColumnViews = new List<LamaColumnView>();

    /// <summary>
    /// Create a new <see cref="SelectColumnViewItem"/> window.
    /// </summary>
    /// <param name="lmColumns"></param>
    /// <param name="colViewItems"></param>
    public SelectColumnViewItem(List<LamaColumn> lmColumns, List<ColumnViewItem> colViewItems)
    {
        foreach (var lmCol in lmColumns)
        {
            // Only columns without an existing ColumnViewItem of the same name are offered.
            if (lmCol is LamaColumn)
            {
                ColumnViewItem colViewItem = colViewItems.Where(c => c.ColumnName == lmCol.ColumnName).FirstOrDefault();
                if (colViewItem == null)
                {
                    CheckItem checkItem = new CheckItem(lmCol);
                    CheckItems.Add(checkItem);
                }
            }
        }

        InitializeComponent();

        InitList();
    }

    /// <summary>
    /// Initialize the <see cref="listBoxOptions"/> by the <see cref="CheckItems"/>, according to the text filter.
    /// </summary>
    private void InitList()
    {
        listBoxOptions.Items.Clear();

        if ((CheckItems != null) && (CheckItems.Count > 0))
        {
            foreach (var checkItem in CheckItems)
            {
                if (!IsHidedByFilter(checkItem))
                    AddListItem(checkItem);
            }
        }
    }

    /// <summary>
    /// Verify if the <see cref="CheckItem"/> is filtered.
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private bool IsHidedByFilter(CheckItem item)
    {
        bool result = false;

        // Always true here because result starts false.
        if (!result)
            if (!string.IsNullOrWhiteSpace(textBoxFilter.Text))
                result = !(item.Name.ToLower().Contains(textBoxFilter.Text.ToLower()));

        return result;
    }

    /// <summary>
    /// Adding a ListItem for the given <see cref="CheckItem"/>.
    /// Set name and bunds on the behind saved <see cref="CheckItem"/>.
    /// </summary>
    /// <param name="checkItem"></param>
    private void AddListItem(CheckItem checkItem)
    {
        // Get the index of the CheckItem and mark it in naming and tags of listboxitem
        var index = CheckItems.IndexOf(checkItem);

        ListBoxItem listBoxItem = new ListBoxItem();
        listBoxItem.Name = NameParserExt.WriteName("ListBoxItem", index, NameParserExt.TypeEnum.Table);

        DockPanel dockPanel = new DockPanel();
        TextBlock text = new TextBlock();
        text.Name = NameParserExt.WriteName("TextBox", index, NameParserExt.TypeEnum.Element);
        text.Text = checkItem.Name;
        text.Margin = new Thickness(2, 0, 0, 0);
        DockPanel.SetDock(text, Dock.Left);
        dockPanel.Children.Add(text);

        CheckBox checkBox = new CheckBox();
        checkBox.Name = NameParserExt.WriteName("CheckBox", index, NameParserExt.TypeEnum.Element);
        System.Windows.Data.Binding isCheckedBinding = new System.Windows.Data.Binding("IsChecked");
        isCheckedBinding.Mode = System.Windows.Data.BindingMode.TwoWay;
        checkBox.SetBinding(ToggleButton.IsCheckedProperty, isCheckedBinding);

        // The two-way binding writes the checkbox state into CheckItem, so checks persist while an
        // item is filtered out and its list item is rebuilt.
        checkBox.DataContext = checkItem;

        checkBox.Content = dockPanel;

        // Save model in ListBoxItem
        listBoxItem.Content = checkBox;

        listBoxOptions.Items.Add(listBoxItem);
    }

    /// <summary>
    /// Refereshes the list when changing the text filter.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBoxFilter_TextChanged(object sender, TextChangedEventArgs e)
    {
        // TextChanged can fire during InitializeComponent before listBoxOptions exists.
        if (listBoxOptions == null) return;

        ListBoxItem selectedItem = (listBoxOptions.SelectedItem as ListBoxItem);

        // refresh list
        InitList();

        // Raise_SelectionChangedEvent (find current selected item again)
        int newSelectedItemIndex = -1;
        if (selectedItem != null)
        {
            // Reselects by name; if the item is now filtered out, the index is -1, which clears
            // the selection.
            ListBoxItem newSelectedItem = listBoxOptions.Items.Cast<ListBoxItem>().Where(i => i.Name == selectedItem.Name).FirstOrDefault();
            newSelectedItemIndex = listBoxOptions.Items.IndexOf(newSelectedItem);
        }
        Raise_SelectionChangedEvent(newSelectedItemIndex);
    }

    /// <summary>
    /// Selects the item at the given index, which raises the selection changed event.
    /// </summary>
    private void Raise_SelectionChangedEvent(int newItemIndex)
    {
        listBoxOptions.SelectedIndex = newItemIndex;
    }


    /// <summary>
    /// The checked columns are only taken over by clicking on OK button.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // Hidden but checked items are still taken over, since this loops over CheckItems and not
        // the list box.
        if ((CheckItems != null) && (CheckItems.Count > 0))
        {
            foreach (var checkItem in CheckItems)
            {
                if (checkItem.IsChecked)
                {
                    var colView = new LamaColumnView(checkItem.Name);
                    if (colView == null) continue;

                    CheckedLamaColumnViews.Add(colView);
                }
            }
        }

        DialogResult = true;
        this.Close();
    }
}

/// <summary>
/// PropertyChanged is declared without implementing INotifyPropertyChanged and the setters never
/// raise it, so the binding only pushes the checkbox state into IsChecked.
/// </summary>
public class CheckItem
{
    public string Name { get; set; }
    public bool IsChecked { get; set; }

    public CheckItem(LamaColumn col)
    {
        Name = col.ColumnName;
        IsChecked = false;
    }
    public CheckItem(LamaColumnView col)
    {
        Name = col.RelatedLamaColumnName;
        IsChecked = false;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
