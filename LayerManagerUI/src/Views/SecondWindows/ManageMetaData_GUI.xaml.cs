/*
 * Edits an ordered list of metadata items and a value for each item, keyed by item Id, working
 * directly on the two collections the caller passes in. The stack panel is rebuilt from scratch by
 * InitStackPanel after every add, delete, reorder or rename. Each generated control has its list
 * index encoded in its Name through NameParserExt, and the event handlers decode that index to
 * find their item again, so a name is only valid until the next rebuild. Renaming depends on the
 * double-click handler setting Focusable and saving the old text before LostFocus compares them.
 */
namespace LayerManagerUI.Views.SecondWindows;

using LayerManager.Base;
using LayerManager.Data;
using LayerManagerUI.Helpers;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

/// <summary>
/// Interaction logic for ManageMetaData_GUI.xaml
/// </summary>
public partial class ManageMetaData
{
    /// <summary>
    /// Name of the item before editing.
    /// </summary>
    string textIntermediate;

    /// <summary>
    /// The constructor replaces this with the caller's list, so every addition, removal and reorder
    /// here changes the caller's collection directly.
    /// </summary>
    public MetaDataItemList MetaDataItems = new MetaDataItemList();
    /// <summary>
    /// Keyed by MetaDataItem.Id; it needs an entry for each item in MetaDataItems, because
    /// InitStackPanel indexes it directly and throws KeyNotFoundException for a missing Id.
    /// </summary>
    public Dictionary<Guid, string> MetaDataValues = new Dictionary<Guid, string>();

    public ManageMetaData(MetaDataItemList metaDataItems, Dictionary<Guid, string> metaDataValues)
    {
        MetaDataItems = metaDataItems;
        MetaDataValues = metaDataValues;

        // InitializeComponent has to run before InitStackPanel, because MetaDataStackPanel is
        // created from the XAML.
        InitializeComponent();
        InitStackPanel();
    }

    private void InitStackPanel()
    {
        // Clearing first makes this a full rebuild, so every row is named again with its current
        // index.
        MetaDataStackPanel.Children.Clear();

        // Insert PlaceHolder Rectangle is displayed when dragging an item between two items.

        if ((MetaDataItems != null) && (MetaDataItems.Count > 0))
        {
            // PlaceHolder
            var placeHolder = CreateMetaDataPlaceholder(0, NameParserExt.TypeEnum.Model);
            // Layout for n items is placeholder 0, item 0, placeholder 1, item 1, through
            // placeholder n, then the add button; with two items that is P0, I0, P1, I1, P2, +.
            MetaDataStackPanel.Children.Add(placeHolder);

            foreach (var metaDataItem in MetaDataItems)
            {
                // This position is encoded into every control name of the row, and the handlers
                // decode it later to look the item up.
                var itemIndex = MetaDataItems.IndexOf(metaDataItem);
                var value = MetaDataValues[metaDataItem.Id];

                var itemPanel = CreateMetaDataPanel(metaDataItem, itemIndex, value, NameParserExt.TypeEnum.Model);
                MetaDataStackPanel.Children.Add(itemPanel);

                // PlaceHolder
                var placeHolder2 = CreateMetaDataPlaceholder(itemIndex + 1, NameParserExt.TypeEnum.Model);
                MetaDataStackPanel.Children.Add(placeHolder2);
            }
        }

        var buttonAdd = CreateAddButton(NameParserExt.TypeEnum.Model);
        MetaDataStackPanel.Children.Add(buttonAdd);
    }

    /// <summary>
    /// Create a <see cref="DockPanel"/> for editing an item of <see cref="MetaDataItems"/>.
    /// Set styles and content manually.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="itemIndex"></param>
    /// <param name="value"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    private DockPanel CreateMetaDataPanel(MetaDataItem item, int itemIndex, string value, NameParserExt.TypeEnum type)
    {
        DockPanel itemPanel = new DockPanel();
        itemPanel.Height = 20;
        itemPanel.MouseEnter += ItemPanel_MouseEnter;
        itemPanel.MouseLeave += ItemPanel_MouseLeave;

        Rectangle rectangleDragDrop = new Rectangle();
        rectangleDragDrop.Name = NameParserExt.WriteName("RectDragDrop", itemIndex, type);
        rectangleDragDrop.Style = (Style)Resources["RectangleDragDrop_ListBoxItem_Vertical"];
        // Dragging can only start from this handle rectangle.
        rectangleDragDrop.PreviewMouseMove += TabItem_PreviewMouseMove;
        // The handle itself does not accept drops; it only starts them.
        rectangleDragDrop.AllowDrop = false;
        DockPanel.SetDock(rectangleDragDrop, Dock.Left);

        TextBox itemName = new TextBox();
        itemName.Name = NameParserExt.WriteName("ItemName", itemIndex, type);
        itemName.Text = item.Name;
        itemName.Style = (Style)Resources["RenameMetaDataTextBox"];
        // Typed characters in the name box are filtered through OnPreviewTextInput_TableName.
        itemName.PreviewTextInput += OnPreviewTextInput_TableName;
        itemName.Margin = new Thickness(2, 0, 0, 0);
        DockPanel.SetDock(itemName, Dock.Left);

        TextBox valueText = new TextBox();
        valueText.Name = NameParserExt.WriteName("TextBoxValue", itemIndex, type);
        valueText.Text = value;
        valueText.Style = (Style)Resources["MetaDataValueTextBox"];
        valueText.Margin = new Thickness(10, 0, 4, 0);
        valueText.Padding = new Thickness(0, 2, 0, 0);

        // Delete button at the end.
        Button btnDelete = new Button();
        btnDelete.Name = NameParserExt.WriteName("BtnDelete", itemIndex, type);
        btnDelete.Click += BtnDeleteItem_Click;
        btnDelete.Style = (Style)Resources["ItemButton"];
        DockPanel.SetDock(btnDelete, Dock.Right);

        // Order matters in the DockPanel: the value box is added last, so with the default
        // LastChildFill it takes the width left between the name box and the delete button.
        itemPanel.Children.Add(rectangleDragDrop);
        itemPanel.Children.Add(itemName);
        itemPanel.Children.Add(btnDelete);
        itemPanel.Children.Add(valueText);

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

    private DockPanel CreateMetaDataPlaceholder(int index, NameParserExt.TypeEnum type)
    {
        DockPanel dockPanel = new DockPanel();
        dockPanel.Name = NameParserExt.WriteName("PlaceHolderItem", index, type);
        dockPanel.Style = (Style)Resources["PlaceHolderItem"];
        // Collapsed height; the drag handlers widen it to 24 to show an insertion gap and set it
        // back to 4 on leave.
        dockPanel.Height = 4;
        dockPanel.Background = System.Windows.Media.Brushes.Transparent;
        return dockPanel;
    }

    private Button CreateAddButton(NameParserExt.TypeEnum type)
    {
        TextBlock text = new TextBlock();
        text.Text = "+";
        text.HorizontalAlignment = HorizontalAlignment.Left;
        text.Margin = new Thickness(4, 0, 0, 0);

        Button addButton = new Button();
        // Index 0 is fixed because the panel holds only one add button.
        addButton.Name = NameParserExt.WriteName("BtnAdd", 0, type);
        addButton.Style = (Style)Resources["AddItemButton_Small"];
        addButton.Content = text;
        addButton.Height = 20;
        addButton.Click += ButtonAddItem_Click;
        DockPanel.SetDock(addButton, Dock.Right);

        return addButton;
    }


    #region Add/Remove

    /// <summary>
    /// Add a new meta data item.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ButtonAddItem_Click(object sender, RoutedEventArgs e)
    {
        Button btn = sender as Button;
        if (btn == null) { return; }

        MetaDataItem newMetaDataItem = new MetaDataItem();
        newMetaDataItem.Name = "New";

        MetaDataItems.Add(newMetaDataItem);
        // Keeps the one-value-per-item rule; Dictionary.Add throws if this Id is already a key.
        MetaDataValues.Add(newMetaDataItem.Id, String.Empty);

        InitStackPanel();
    }

    /// <summary>
    /// Remove a meta data item by event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnDeleteItem_Click(object sender, RoutedEventArgs e)
    {
        Button btn = sender as Button;
        if (btn == null) { return; }

        // get item index
        int itemIndex = NameParserExt.GetIndex(btn.Name);

        // The index decoded from the button name is current because the panel is rebuilt after
        // each change.
        var metaDataItem = MetaDataItems[itemIndex];

        MetaDataItems.Remove(metaDataItem);
        // Removing the value as well keeps the dictionary in step with the list.
        MetaDataValues.Remove(metaDataItem.Id);

        InitStackPanel();
    }
    #endregion


    #region DragDrop
    private void TabItem_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        var source = e.Source as Rectangle;
        if (source != null)
        {
            if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
            {
                // store name of the drag-source
                DataObject dragData = new DataObject();
                // Only the source control's name is carried; the drop handler decodes the item
                // index from it.
                dragData.SetData("NameSource", source.Name);

                // DoDragDrop runs a modal loop and returns once the drop completes or is
                // cancelled.
                DragDrop.DoDragDrop(source, dragData, DragDropEffects.All);
            }
        }
    }

    private void PlaceHolderRectangle_DragEnter(object sender, DragEventArgs e)
    {
        DockPanel panel = e.Source as DockPanel;
        string nameSource;
        if (panel != null && (nameSource = e.Data.GetData("NameSource") as string) != null)
        {
            string nameDestination = panel.Name;

            int indexSource = NameParserExt.GetIndex(nameSource);
            int indexDestination = NameParserExt.GetIndex(nameDestination);

            int height = 24;

            // Placeholder indexSource sits just above the dragged item and indexSource + 1 just
            // below it, so dropping on either leaves the order unchanged and no gap is shown; for
            // source 2, placeholders 2 and 3 stay at 4.
            if ((indexSource == indexDestination) || (indexSource == indexDestination - 1))
            {
                height = 4;
            }

            panel.Height = height;
        }
    }

    private void PlaceHolderRectangle_DragLeave(object sender, DragEventArgs e)
    {
        DockPanel panel = sender as DockPanel;
        if (panel != null)
        {
            // Resets to the collapsed height whether or not a drop follows.
            panel.Height = 4;
        }
    }

    /// <summary>
    /// Moves the dragged item to the position of the placeholder it was dropped on.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PlaceHolderRectangle_DropItem(object sender, DragEventArgs e)
    {
        DockPanel panel = e.Source as DockPanel;
        string nameSource;
        if (panel != null && (nameSource = e.Data.GetData("NameSource") as string) != null)
        {
            string nameDestination = panel.Name;

            int indexSource = NameParserExt.GetIndex(nameSource);
            int indexDestination = NameParserExt.GetIndex(nameDestination);

            var metaDataItem = MetaDataItems[indexSource];
            MetaDataItems.RemoveAt(indexSource);

            // Removing the source first shifts later positions down by one. With items A, B, C, D,
            // dragging A (0) to placeholder 3 removes A to give B, C, D, then inserts at 2, giving
            // B, C, A, D; dragging D (3) to placeholder 0 inserts at 0, giving D, A, B, C.
            int actualIndex = (indexDestination <= indexSource) ? indexDestination : indexDestination - 1;

            // Dropping on the last placeholder n with a source before it gives n - 1, which equals
            // the count after removal, so the item is appended.
            if (actualIndex < MetaDataItems.Count)
                MetaDataItems.Insert(actualIndex, metaDataItem);
            else
                MetaDataItems.Add(metaDataItem);

            // MetaDataValues needs no change because it is keyed by Id, not by position.
            InitStackPanel();
        }
    }
    #endregion


    #region Editing and Events
    /// <summary>
    /// Allows editing the text by doubleclick.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var sendText = sender as TextBox;

        // Focusable is switched on so Focus can succeed; on success the pre-edit text is kept for
        // the LostFocus comparison, otherwise the box goes back to not focusable.
        sendText.Focusable = true;
        if (sendText.Focus())
            textIntermediate = sendText.Text;
        else
            sendText.Focusable = false;
    }

    /// <summary>
    /// Give the focus to the next element by pressing Enter.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            var sendText = sender as TextBox;
            sendText.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));

            // by only moving the focus, the textbox keeps focused, therefor clear the focus
            Keyboard.ClearFocus();
        }
    }

    /// <summary>
    /// Loose the Focus -> Rename the item if necessary.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MetaDataTextBox_LostFocus(object sender, RoutedEventArgs e)
    {
        var sendText = sender as TextBox;

        // Focusable being true marks an edit started by double-click; focus losses at any other
        // time are ignored.
        if (sendText.Focusable)
        {
            if (textIntermediate != sendText.Text)
            {
                // rename
                var newName = sendText.Text;

                // get tab index
                var itemIndex = NameParserExt.GetIndex(sendText.Name);
                // The item is found by the index decoded from the text box name.
                var lmItem = MetaDataItems[itemIndex];
                lmItem.Name = newName;

                InitStackPanel();
            }

            // This runs on the old text box, because a rename has already replaced every row
            // through the rebuild.
            sendText.Focusable = false;
        }
    }

    /// <summary>
    /// Got Focus -> briefly prevent losing the keyboard focus.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
        // Opens a 5 ms window during which TextBox_PreviewLostKeyboardFocus cancels any loss of
        // keyboard focus.
        SetAllowLostFocus();
    }

    private async void SetAllowLostFocus()
    {
        // temporarily deactivate the function of focus change
        allowLostFocus = false;

        // The await resumes on the UI thread, so the flag is always written there.
        await Task.Delay(TimeSpan.FromMilliseconds(5));

        // reactivate the function of focus
        allowLostFocus = true;
    }

    /// <summary>
    /// Shared between SetAllowLostFocus and TextBox_PreviewLostKeyboardFocus; while it is false,
    /// focus cannot leave the text box.
    /// </summary>
    private bool allowLostFocus = true;
    private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Marking the preview event handled stops the focus change, so the text box keeps focus.
        if (!allowLostFocus)
            e.Handled = true;
    }


    /// <summary>
    /// Closes the window with a positive result.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult is only valid for a window opened with ShowDialog; the caller then
        // reads the edited collections.
        DialogResult = true;
        this.Close();
    }

    private void MetaDataValue_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        var textBox = sender as TextBox;
        if (textBox != null)
        {
            // The value is saved on every focus loss, and Enter also triggers this because it
            // clears focus.
            var itemIndex = NameParserExt.GetIndex(textBox.Name);
            var lmItem = MetaDataItems[itemIndex];
            // The indexer adds the key if it is missing and otherwise overwrites the stored value.
            MetaDataValues[lmItem.Id] = textBox.Text;
        }
    }

    /// <summary>
    /// Give the focus to the next element by pressing Enter.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ValueTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            var sendText = sender as TextBox;
            sendText.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));

            // by only moving the focus, the textbox keeps focused, therefor clear the focus
            Keyboard.ClearFocus();
        }
    }

    private void TextSpace_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Handling the key here blocks the space before the text box can insert it.
        if (e.Key == Key.Space)
            e.Handled = true;
    }

    /// <summary>
    /// Verifies the key stroke using the RegEx.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnPreviewTextInput_TableName(object sender, TextCompositionEventArgs e)
    {
        if (sender is TextBox textBox)
        {
            var regex = WPFHelper.GetLimitedStringRegex();
            if (regex != null)
            {
                // Input is rejected when the regex matches, so the regex describes forbidden text;
                // if GetLimitedStringRegex returns null, all input is accepted.
                e.Handled = regex.IsMatch(e.Text);
            }
        }
    }
    #endregion
}
