using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LayerManagerUI.Views.AddSetWindows
{
  /// <summary>
  /// Edits the values of a multi-value cell: adds, changes and removes them. Values are picked from
  /// the options where the caller gives them (a drop-down table's rows, or true/false) and typed
  /// otherwise. An element table's values are object ids, linked by picking in the viewport: here
  /// they can only be removed. OK leaves the values in newValueList.
  /// </summary>
  public partial class SetItems : Window
  {
    public List<string> newValueList { get; private set; }

    private readonly ObservableCollection<object> options;
    private readonly bool isElementTable;

    public SetItems(List<string> values, Type dataType, ObservableCollection<object> options, bool isDropdownTable, bool isElementTable)
    {
      this.options = options;
      this.isElementTable = isElementTable;

      InitializeComponent();

      BtnAdd.IsEnabled = !isElementTable;
      if (values != null)
        foreach (string value in values) AddValueRow(value);
    }

    private void AddValueRow(string value)
    {
      DockPanel row = new DockPanel { Margin = new Thickness(0, 0, 0, 3) };

      Button removeButton = new Button { Content = "x", Width = 20, Margin = new Thickness(3, 0, 0, 0) };
      removeButton.Click += (s, e) => ValuesStackPanel.Children.Remove(row);
      DockPanel.SetDock(removeButton, Dock.Right);
      row.Children.Add(removeButton);

      if (options != null)
      {
        // The row gets its own list, so a stored value that is no longer an option still shows
        // and the caller's shared options stay as they are.
        List<object> items = options.ToList();
        object selected = items.FirstOrDefault(o => o?.ToString() == value);
        if (selected == null && !string.IsNullOrEmpty(value)) items.Add(selected = value);
        row.Children.Add(new ComboBox { ItemsSource = items, SelectedItem = selected ?? items.FirstOrDefault() });
      }
      else
      {
        row.Children.Add(new TextBox { Text = value ?? string.Empty, IsReadOnly = isElementTable, VerticalContentAlignment = VerticalAlignment.Center });
      }

      ValuesStackPanel.Children.Add(row);
    }

    private void BtnAdd_Click(object sender, RoutedEventArgs e)
    {
      AddValueRow(null);
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
      List<string> values = new List<string>();

      foreach (DockPanel row in ValuesStackPanel.Children.OfType<DockPanel>())
      {
        Control editor = row.Children.OfType<Control>().Last();
        if (editor is ComboBox comboBox)
        {
          if (comboBox.SelectedItem != null) values.Add(comboBox.SelectedItem.ToString());
          continue;
        }

        TextBox textBox = (TextBox)editor;
        string text = textBox.Text.Trim();
        if (text.Length == 0) continue;
        values.Add(text);
      }

      newValueList = values;
      DialogResult = true;
      Close();
    }
  }
}
