/*
 * Builds an editor for the filter conditions of one column. Init rebuilds it from FilterItems
 * after every add, delete or drag reorder. Each row has a drag handle, an operand combo (a blank
 * spacer on the first row), a function combo, a delete button and a value box, all bound directly
 * to that row's ColumnViewFilter. Thin placeholder panels between the rows act as drop targets.
 * Control names carry list indices, written by NameParser.WriteName and read back by GetIndex, so
 * the handlers find items by name and must rebuild whenever positions shift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using LayerManager.Base;
using LayerManager.Data;
using LayerManagerUI.Helpers;
using Orientation = System.Windows.Controls.Orientation;
using LayerManager.Data.Views;
using Button = System.Windows.Controls.Button;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Key = System.Windows.Input.Key;
using ListBox = System.Windows.Controls.ListBox;
using Rectangle = System.Windows.Shapes.Rectangle;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace LayerManagerUI.Views.SecondWindows
{
  public partial class SetFilter
  {
    /// <summary>
    /// Passed to every new ColumnViewFilter that the add button creates.
    /// </summary>
    private readonly string ColumnName;
    /// <summary>
    /// Add, delete and drop change this list, and the row bindings edit its items in place.
    /// </summary>
    public ColumnViewFilterList FilterItems;
    /// <summary>
    /// Display strings for the operand combo; they must equal the strings OperandConverter produces
    /// and accepts, or a selection falls back to AND.
    /// </summary>
    private readonly string[] operands = { nameof(FilterOperand.AND), nameof(FilterOperand.OR) };
    /// <summary>
    /// Items for int and double columns; every entry matches a case in FunctionNumberConverter,
    /// which maps the symbols to FilterFunction values.
    /// </summary>
    private readonly string[] numberFunctions = { "=", "!=", ">", ">=", "<", "<=", nameof(FilterFunction.Contains), nameof(FilterFunction.ContainsNot) };
    /// <summary>
    /// Items for every other column type, matching the strings of FunctionStringConverter.
    /// </summary>
    private readonly string[] stringFunctions = { nameof(FilterFunction.Equal), nameof(FilterFunction.NotEqual), nameof(FilterFunction.Contains), nameof(FilterFunction.ContainsNot) };
    /// <summary>
    /// Only compared with int and double, to choose between the two function sets and converters.
    /// </summary>
    private Type dataType;

    public SetFilter(ColumnViewFilterList filters, string columnName, Type columnDataType)
    {
      dataType = columnDataType;
      FilterItems = filters;
      ColumnName = columnName;
      // The fields are assigned before Init runs, because Init reads FilterItems and
      // CreateItemPanel reads dataType.
      InitializeComponent();
      Init();
    }

    public void Init()
    {
      // Clearing first makes every call a full rebuild, so control names always match the current
      // list positions.
      ItemsStackPanel.Children.Clear();

      // With a null or empty list, only the add button is shown.
      if (FilterItems != null && FilterItems.Count > 0)
      {
        // Placeholders are numbered 0 to Count, one above each row and one below the last. For
        // three items the order is P0, R0, P1, R1, P2, R2, P3, then the add button.
        DockPanel firstPlaceholder = CreateItemPlaceholder(0);
        ItemsStackPanel.Children.Add(firstPlaceholder);

        foreach (ColumnViewFilter item in FilterItems)
        {
          // This position decides whether the row is built as the first one.
          int index = FilterItems.IndexOf(item);

          // Item
          DockPanel itemPanel = CreateItemPanel(item, index == 0);
          ItemsStackPanel.Children.Add(itemPanel);

          // PlaceHolder
          DockPanel placeHolder = CreateItemPlaceholder(index + 1);
          ItemsStackPanel.Children.Add(placeHolder);
        }
      }

      // Button ADD
      Button addButton = CreateAddButton();
      ItemsStackPanel.Children.Add(addButton);
    }

    public DockPanel CreateItemPanel(ColumnViewFilter item, bool firstElement)
    {
      // Stack panel as container
      DockPanel mainPanel = new DockPanel();
      mainPanel.MouseEnter += ItemPanel_MouseEnter;
      mainPanel.MouseLeave += ItemPanel_MouseLeave;

      // The drag handle and the delete button embed this index in their names for the drag and
      // delete handlers.
      int sourceIndex = FilterItems.IndexOf(item);

      // Rectangle Caret
      Rectangle rect = new Rectangle();
      rect.Name = NameParser.WriteName("RectDragDrop", sourceIndex);
      rect.Style = Resources["RectangleDragDrop_ListBoxItem_Vertical"] as Style;
      rect.PreviewMouseMove += TabItem_PreviewMouseMove;
      rect.Margin = new Thickness(0, 0, 4, 0);
      // The handle only starts drags; drops land on the placeholders.
      rect.AllowDrop = false;
      DockPanel.SetDock(rect, Dock.Left);
      mainPanel.Children.Add(rect);

      // Combo (Operand) / EmptySpace      
      if (firstElement)
      {
        // The first row gets no operand because no condition comes before it; the 60-wide spacer
        // keeps its function combo aligned with the rows below.
        DockPanel emptySpace = new DockPanel();
        emptySpace.Width = 60;
        mainPanel.Children.Add(emptySpace);
      }
      else
      {
        ComboBox operandComboBox = new ComboBox();
        operandComboBox.ItemsSource = operands;
        operandComboBox.Style = Resources["StandardComboBox"] as Style;
        operandComboBox.Width = 60;
        // OperandConverter shows the enum as AND or OR and turns the chosen string back into the
        // enum on the item.
        Binding bindingOperand = new Binding("OperandValue");
        bindingOperand.Source = item;
        bindingOperand.Converter = new OperandConverter();
        operandComboBox.SetBinding(Selector.SelectedValueProperty, bindingOperand);
        mainPanel.Children.Add(operandComboBox);
      }

      // Combo (Function)      
      ComboBox functionComboBox = new ComboBox();
      // int and double columns get comparison symbols; every other type gets the equality and
      // containment words.
      functionComboBox.ItemsSource = this.dataType == typeof(int) || this.dataType == typeof(double) ? numberFunctions : stringFunctions;
      functionComboBox.Style = Resources["StandardComboBox"] as Style;
      functionComboBox.Width = 100;
      functionComboBox.Margin = new Thickness(5, 0, 0, 0);
      var bindingFunction = new Binding("FunctionValue");
      bindingFunction.Source = item;
      // The converter is chosen by the same test as the item list, so every string it produces is
      // one of the combo's items.
      bindingFunction.Converter = this.dataType == typeof(int) || this.dataType == typeof(double) ? new FunctionNumberConverter() as IValueConverter : new FunctionStringConverter() as IValueConverter;
      functionComboBox.SetBinding(Selector.SelectedValueProperty, bindingFunction);
      mainPanel.Children.Add(functionComboBox);

      // Button DELETE
      Button deleteButton = new Button();
      deleteButton.Name = NameParser.WriteName("BtnDelete", sourceIndex);
      deleteButton.Click += BtnDeleteItem_Click;
      deleteButton.Style = Resources["ItemButton"] as Style;
      // The button is docked right and added before the value box, so the box, as the DockPanel's
      // last child, fills the remaining width.
      DockPanel.SetDock(deleteButton, Dock.Right);
      mainPanel.Children.Add(deleteButton);

      // TextBox (Value)
      TextBox valueTextBox = new TextBox();
      valueTextBox.Margin = new Thickness(5, 0, 4, 0);
      valueTextBox.Padding = new Thickness(0, 2, 0, 0);
      var bindingValue = new Binding("Value");
      bindingValue.Source = item;
      // Item.Value is written on every keystroke rather than when the box loses focus.
      bindingValue.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
      valueTextBox.SetBinding(TextBox.TextProperty, bindingValue);
      mainPanel.Children.Add(valueTextBox);

      return mainPanel;
    }

    private void ItemPanel_MouseLeave(object sender, MouseEventArgs e)
    {
      WPFHelper.ItemPanelMouseLeave(sender);
    }

    private void ItemPanel_MouseEnter(object sender, MouseEventArgs e)
    {
      WPFHelper.ItemPanelMouseEnter_BtnDelete(sender);
    }

    public Button CreateAddButton()
    {
      TextBlock addText = new TextBlock();
      addText.Text = "+";
      addText.Margin = new Thickness(4, 0, 0, 0);
      addText.HorizontalAlignment = HorizontalAlignment.Left;

      Button addButton = new Button();
      // The index is fixed at 0; the click handler never reads the name.
      addButton.Name = NameParser.WriteName("BtnAdd", 0);
      addButton.Style = Resources["AddItemButton_Small"] as Style;
      addButton.Content = addText;
      addButton.Height = 20;
      addButton.Click += ButtonAddItem_Click;
      DockPanel.SetDock(addButton, Dock.Right);

      return addButton;
    }

    private DockPanel CreateItemPlaceholder(int index)
    {
      DockPanel placeholder = new DockPanel();
      placeholder.Name = NameParser.WriteName("PlaceHolderItem", index);
      placeholder.Style = Resources["PlaceHolderItem"] as Style;
      // 4 is the collapsed height; DragEnter widens it and DragLeave restores it.
      placeholder.Height = 4;
      // A transparent background, unlike a null one, keeps the empty panel hit-testable, so drag
      // events reach it.
      placeholder.Background = Brushes.Transparent;

      return placeholder;
    }

    private void ButtonAddItem_Click(object sender, RoutedEventArgs e)
    {
      Button button = sender as Button;
      if (button != null)
      {
        // New conditions go at the end, and Init rebuilds so the new row and one extra placeholder
        // appear.
        ColumnViewFilter columnViewFilter = new ColumnViewFilter(ColumnName);
        FilterItems.Add(columnViewFilter);
        Init();
      }
    }

    private void BtnDeleteItem_Click(object sender, RoutedEventArgs e)
    {
      Button button = sender as Button;
      if (button != null)
      {
        // The index is read from the button's name. After the removal, Init renumbers the
        // remaining rows.
        int index = button.Name.GetIndex();
        FilterItems.RemoveAt(index);
        Init();
      }
    }

    #region Drag & Drop

    // TabItem
    private void TabItem_PreviewMouseMove(object sender, MouseEventArgs e)
    {
      // Only a rectangle drag handle starts a drag.
      Rectangle dragHandle = e.Source as Rectangle;

      if (dragHandle != null)
      {
        if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
        {
          DataObject dragData = new DataObject();
          dragData.SetData("NameSource", dragHandle.Name);
          // The source is identified only by its name, from which the drop handler reads the
          // index; DoDragDrop blocks until the drop ends or is cancelled.
          DragDrop.DoDragDrop(dragHandle, dragData, DragDropEffects.All);
        }
      }
    }

    private void PlaceHolderRectangle_DragEnter(object sender, DragEventArgs e)
    {
      DockPanel dockPanel = e.Source as DockPanel;
      string sourceName = e.Data.GetData("NameSource") as string;
      if (dockPanel != null && sourceName != null)
      {
        // destination
        string destinationName = dockPanel.Name;
        int sourceIndex = sourceName.GetIndex();
        int destinationIndex = destinationName.GetIndex();

        // Rectangle visibility adjustment
        int height = 24;
        // A drop on the placeholder directly above or below the dragged row leaves the order
        // unchanged, so that gap stays at 4. For example, dragging row 2 keeps placeholders 2 and
        // 3 thin and opens the others to 24.
        if (sourceIndex == destinationIndex || sourceIndex == destinationIndex - 1)
          height = 4;
        dockPanel.Height = height;
      }
    }

    private void PlaceHolderRectangle_DragLeave(object sender, DragEventArgs e)
    {
      DockPanel dockPanel = sender as DockPanel;
      // Restores the collapsed height whether or not DragEnter widened the panel.
      if (dockPanel != null)
        dockPanel.Height = 4;
    }

    // Place holder
    private void PlaceHolderRectangle_DropItem(object sender, DragEventArgs e)
    {
      DockPanel dockPanel = e.Source as DockPanel;
      string sourceName = e.Data.GetData("NameSource") as string;
      if (dockPanel != null && sourceName != null)
      {
        // destination
        string destinationName = dockPanel.Name;

        // Retrieve indices
        int sourceIndex = sourceName.GetIndex();
        int destinationIndex = destinationName.GetIndex();

        ColumnViewFilter fromItem = FilterItems[sourceIndex];
        // The item is removed first, so every position after the source moves down by one.
        FilterItems.RemoveAt(sourceIndex);

        // Trace with A,B,C,D: dragging A (0) to placeholder 3 leaves B,C,D, the shift is 2, and
        // the result is B,C,A,D. Dragging D (3) to placeholder 0 gives shift 0 and D,A,B,C. A drop
        // on either neighbouring placeholder returns the item to its own place.
        int shiftIndex = destinationIndex <= sourceIndex ? destinationIndex : destinationIndex - 1;

        // The last placeholder gives a shift equal to Count, so the item is appended.
        if (shiftIndex < FilterItems.Count)
          FilterItems.Insert(shiftIndex, fromItem);
        else
          FilterItems.Add(fromItem);

        // Rebuild
        Init();
      }
    }
    #endregion

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
      // ShowDialog returns true; the rows have already written their edits into FilterItems.
      DialogResult = true;
      Close();
    }
  }

  /// <summary>
  /// Converts between FilterOperand and the strings in the operands array. Any other input maps to
  /// AND in both directions, so the combo and the item always receive a value.
  /// </summary>
  public class OperandConverter : IValueConverter
  {
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      switch (value as string)
      {
        case "AND":
          return FilterOperand.AND;
        case "OR":
          return FilterOperand.OR;
      }

      return FilterOperand.AND;
    }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is FilterOperand filterType)
      {
        if (filterType == FilterOperand.AND)
          return "AND";
        if (filterType == FilterOperand.OR)
          return "OR";
      }

      return "AND";
    }

  }

  /// <summary>
  /// Used for non-numeric columns. Enum values outside the four listed, such as GreaterThan, are
  /// shown as Equal, and unknown strings convert back to Equal.
  /// </summary>
  public class FunctionStringConverter : IValueConverter
  {
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      switch (value as string)
      {
        case "Equal":
          return FilterFunction.Equal;
        case "NotEqual":
          return FilterFunction.NotEqual;
        case "Contains":
          return FilterFunction.Contains;
        case "ContainsNot":
          return FilterFunction.ContainsNot;
      }

      return FilterFunction.Equal;
    }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is FilterFunction filterType)
      {
        if (filterType == FilterFunction.Equal)
          return "Equal";
        if (filterType == FilterFunction.NotEqual)
          return "NotEqual";
        if (filterType == FilterFunction.Contains)
          return "Contains";
        if (filterType == FilterFunction.ContainsNot)
          return "ContainsNot";
      }

      return "Equal";
    }
  }

  /// <summary>
  /// Maps the symbols in numberFunctions to FilterFunction values, while Contains and ContainsNot
  /// keep their names. Unknown input becomes Equal in one direction and "=" in the other.
  /// </summary>
  public class FunctionNumberConverter : IValueConverter
  {
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      switch (value as string)
      {
        case "=":
          return FilterFunction.Equal;
        case "!=":
          return FilterFunction.NotEqual;
        case ">":
          return FilterFunction.GreaterThan;
        case ">=":
          return FilterFunction.GreaterEqualThan;
        case "<":
          return FilterFunction.SmallerThan;
        case "<=":
          return FilterFunction.SmallerEqualThan;
        case "Contains":
          return FilterFunction.Contains;
        case "ContainsNot":
          return FilterFunction.ContainsNot;
      }

      return FilterFunction.Equal;
    }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is FilterFunction filterType)
      {
        if (filterType == FilterFunction.Equal)
          return "=";
        if (filterType == FilterFunction.NotEqual)
          return "!=";
        if (filterType == FilterFunction.GreaterThan)
          return ">";
        if (filterType == FilterFunction.GreaterEqualThan)
          return ">=";
        if (filterType == FilterFunction.SmallerThan)
          return "<";
        if (filterType == FilterFunction.SmallerEqualThan)
          return "<=";
        if (filterType == FilterFunction.Contains)
          return "Contains";
        if (filterType == FilterFunction.ContainsNot)
          return "ContainsNot";
      }

      return "=";
    }

  }
}
