using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using LayerManager.Data;

namespace LayerManagerUI.Views.SecondWindows
{
  /// <summary>
  /// Maps a view's ViewTableType to the ValidationRuleCheckBox: ValidationViewTable is checked,
  /// StandardViewTable unchecked.
  /// </summary>
  public class ViewTableTypeConverter : IValueConverter
  {
    /// <summary>
    /// A non-bool value falls back to StandardViewTable, so a null never reaches the bound property.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      switch (value)
      {
        case bool isChecked:
          return isChecked ? ViewTableEnum.ValidationViewTable : ViewTableEnum.StandardViewTable;
        default:
          return ViewTableEnum.StandardViewTable;
      }
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is ViewTableEnum viewTableEnum)
      {
        if (viewTableEnum == ViewTableEnum.ValidationViewTable)
          return true;

        if (viewTableEnum == ViewTableEnum.StandardViewTable)
          return false;
      }

      return false;
    }
  }
}
