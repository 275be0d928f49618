using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using LayerManager.Data;

namespace LayerManagerUI.Views.SecondWindows
{
  /// <summary>
  /// Maps a ViewTableEnum to a bool for a check-style binding: HideParent is true, everything else
  /// is false.
  /// </summary>
  public class ViewTableTypeConverter : IValueConverter
  {
    /// <summary>
    /// A non-bool value falls back to Normal, so a null never reaches the bound property.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      switch (value)
      {
        case bool selectable:
          return selectable ? ViewTableEnum.HideParent : ViewTableEnum.Normal;
        default:
          return ViewTableEnum.Normal;
      }
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is ViewTableEnum viewTableEnum)
      {
        if (viewTableEnum == ViewTableEnum.HideParent)
          return true;

        if (viewTableEnum == ViewTableEnum.Normal)
          return false;
      }

      return false;
    }
  }
}
