/*
 * Holds the per-row state edited by the column-view dialog, and converts number functions to the
 * combo-box labels and back.
 */
using LayerManager.Data.Views;
using LayerManager.Data;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;

namespace LayerManagerUI.Views.SecondWindows
{
    /// <summary>
    /// Interaction logic for SetColumnViewItems.xaml
    /// </summary>
    public partial class SetColumnViewItems : Window
    {
    }

    /// <summary>
    /// One dialog row: a column name with its reduce, visibility, number-function and two filter
    /// settings. It is edited in place and turned into a new LamaColumnView when OK is pressed.
    /// </summary>
    public class ColumnViewItem
    {
        public NumberFunctions NumberFunction { get; set; }
        public string ColumnName { get; set; }
        public bool IsActive { get; set; } = false;

        public bool ReducedBy { get; set; } = false;
        public bool IsVisible { get; set; } = true;

        public ColumnViewFilterList Filters1 { get; set; }

        public ColumnViewFilterList Filters2 { get; set; }

        /// <summary>
        /// Filter lists are taken through Copy(true). ReducedBy and IsVisible keep their defaults,
        /// false and true, so a caller that needs the view's values must set them afterwards.
        /// </summary>
        public ColumnViewItem(LamaColumnView colView)
        {
            IsActive = true;
            ColumnName = colView.RelatedLamaColumnName;
            NumberFunction = colView.NumberFunction;
            Filters1 = colView.Filters1.Copy(true);
            Filters2 = colView.Filters2.Copy(true);
        }



        #region voids
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propChanged = PropertyChanged;
            if (propChanged != null)
            {
                propChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }



    public class NumberFunctionConverter : IValueConverter
    {
        #region IValueConverter Members
        /// <summary>
        /// Maps the labels from the dialog's functionValues back to NumberFunctions. The empty
        /// label, any other text and a non-string value all give None.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string strValue = value as string;
            switch (strValue)
            {
                case "Sum":
                    return NumberFunctions.Sum;
                case "Average":
                    return NumberFunctions.Average;
                case "Min.":
                    return NumberFunctions.Min;
                case "Max.":
                    return NumberFunctions.Max;
                case "":
                    return NumberFunctions.None;
                default:
                    return NumberFunctions.None;
            }
        }
        /// <summary>
        /// The inverse of ConvertBack. A value that is not a NumberFunctions, or a member not
        /// listed here, shows as the empty label.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is NumberFunctions functionValue)
            {
                if (functionValue == NumberFunctions.Sum)
                    return "Sum";
                if (functionValue == NumberFunctions.Average)
                    return "Average";
                if (functionValue == NumberFunctions.Min)
                    return "Min.";
                if (functionValue == NumberFunctions.Max)
                    return "Max.";
                if (functionValue == NumberFunctions.None)
                    return "";
            }

            return "";
        }
        #endregion


    }
}
