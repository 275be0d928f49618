/*
 * Static helpers for the WPF views: they walk the visual tree to find rows, cells, ancestors and
 * named children, and map data types, table types and value columns to validation rules,
 * input-filter regexes, colors and header images. GetCell builds on GetRow and GetVisualChild, and
 * both fetch containers that virtualization may not have generated yet by scrolling them into
 * view. GetImageByValueColumn and GetDataColumnByColumnHeader share a contract: the Name given to
 * each comparison icon is matched later by substring to find its column. The hover handlers work
 * as a pair, with enter showing the highlight and icon and leave clearing them, and both find
 * their targets through FindChild with substring names.
 */
using LayerManager.Data;
using LayerManagerUI.Views;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace LayerManagerUI.Helpers
{
    public static class WPFHelper
    {
        /// <summary>
        /// Gets the row container through GetRow, then the first DataGridCellsPresenter in that
        /// row's visual tree, then asks that presenter for the cell container at the column index.
        /// Returns null when the row or presenter is missing, or when the cell is still not
        /// generated after one scroll-and-retry.
        /// </summary>
        public static DataGridCell GetCell(DataGrid dataGrid, int row, int column)
        {
            DataGridRow rowContainer = GetRow(dataGrid, row);
            if (rowContainer == null) return null;

            DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
            if (presenter == null) return null;

            DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
            if (cell == null)
            {
                // The bounds check guards the Columns indexer used by ScrollIntoView. An
                // out-of-range column skips the retry and the method returns null.
                if (column >= 0 && column < dataGrid.Columns.Count)
                {
                    // Scrolling to this row and column makes the grid generate the cell container,
                    // so the second ContainerFromIndex call can find it.
                    dataGrid.ScrollIntoView(rowContainer.Item, dataGrid.Columns[column]);
                    cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }
            }
            return cell;
        }

        /// <summary>
        /// A virtualized row that is off screen has no container. The method then forces a layout
        /// pass and scrolls the item into view so the generator creates one, and asks again. The
        /// index must address an existing item for the retry to work.
        /// </summary>
        public static DataGridRow GetRow(DataGrid dataGrid, int index)
        {
            DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                dataGrid.UpdateLayout();
                dataGrid.ScrollIntoView(dataGrid.Items[index]);
                row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested, then its whole subtree, before the
        /// next sibling. The parent itself is never tested, and the result is null when no
        /// descendant is a T.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < numVisuals; i++)
            {
                var childVisual = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = childVisual as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(childVisual);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Starts at the parent of current, so current itself is never returned even when it is a
        /// T. Returns the nearest T above it, or null when the walk reaches the root.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            current = VisualTreeHelper.GetParent(current);

            while (current != null)
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Starts at current itself and walks up. It returns lookupItem only when it is current or
        /// one of its visual ancestors, compared by reference, and null otherwise.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current, T lookupItem) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T && current == lookupItem)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Starts at current itself. With a non-empty name it returns the nearest T whose
        /// FrameworkElement.Name equals parentName exactly. With a null or empty name it returns
        /// the nearest T, which can be current.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current, string parentName) where T : DependencyObject
        {
            while (current != null)
            {
                if (!string.IsNullOrEmpty(parentName))
                {
                    var frameworkElement = current as FrameworkElement;
                    if (current is T && frameworkElement != null && frameworkElement.Name == parentName)
                    {
                        return (T)current;
                    }
                }
                else if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Uses exact name matching.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName)
           where T : DependencyObject
        {
            return FindChild<T>(parent, childName, true);
        }

        /// <summary>
        /// Depth-first, pre-order search that excludes the parent. A child that is not a T, or a T
        /// whose name does not match, is searched further down before moving to its next sibling.
        /// With an empty name the first T found wins. With exactMatch false, the name only needs to
        /// contain childName, case-sensitively, so a search for "BtnDelete" also matches
        /// "BtnDeleteItem".
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName, bool exactMatch)
           where T : DependencyObject
        {
            // Confirm parent is valid. 
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (!(child is T childType))
                {
                    foundChild = FindChild<T>(child, childName, exactMatch);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;

                    // True means exact equality; false means str2 is a substring of str1.
                    Func<string, string, bool, bool> namesMatch = (str1, str2, b) => { return b ? str1 == str2 : str1.Contains(str2); };

                    // If the child's name is set for search
                    if (frameworkElement != null && namesMatch(frameworkElement.Name, childName, exactMatch))
                    {
                        foundChild = (T)child;
                        break;
                    }
                    else
                    {
                        foundChild = FindChild<T>(child, childName, exactMatch);
                        if (foundChild != null) break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Returns the first T in depth-first, pre-order order below parent, or null when none
        /// exists or parent is null.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {

            // Confirm parent is valid. 
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child

                if (!(child is T childType))
                {

                    foundChild = FindChild<T>(child);
                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Lazily yields every T below depObj in pre-order, each one before its own descendants.
        /// Descendants of a matching element are searched too, and depObj itself is never yielded.
        /// The tree is walked only as the result is enumerated.
        /// </summary>
        public static IEnumerable<T> FindChilds<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var ithChild = VisualTreeHelper.GetChild(depObj, i);
                if (ithChild == null) continue;
                if (ithChild is T t) yield return t;
                foreach (T childOfChild in FindChilds<T>(ithChild)) yield return childOfChild;
            }
        }

        /// <summary>
        /// double, int, bool and Guid each get their own rule. Any other type, including string and
        /// a null type, falls back to StringValidationRule.
        /// </summary>
        public static ValidationRule GetValidationRuleFromType(Type dataType)
        {
            if (dataType == typeof(double))
                return new DoubleValidationRule();
            else if (dataType == typeof(int))
                return new IntegerValidationRule();
            else if (dataType == typeof(bool))
                    return new BoolValidationRule();
            else if (dataType == typeof(Guid))
                return new GuidValidationRule();
            return new StringValidationRule();
        }

        /// <summary>
        /// Recursive form that starts at the control's parent. It stops and returns null as soon as
        /// a parent is null or not a UIElement, even if a T lies further up.
        /// </summary>
        public static T FindAncestor<T>(UIElement control) where T : UIElement
        {
            if (VisualTreeHelper.GetParent(control) is UIElement parent)
            {
                if (parent is T) return parent as T;
                else return FindAncestor<T>(parent);
            }
            else
                return null;
        }

        /// <summary>
        /// Types are tested in this order and the first match decides. DropdownTable, BoolTable and
        /// TextTable share orange, and any other table or a null table gets Transparent.
        /// </summary>
        public static Color GetColorByTable(LamaTable tableDB)
        {
            if (tableDB is RhinoElementTable)
                return Colors.Blue;
            if (tableDB is DropdownTable)
                return Colors.Orange;
            if (tableDB is BoolTable)
                return Colors.Orange;
            if (tableDB is NumberTable)
                return Colors.Green;
            if (tableDB is TextTable)
                return Colors.Orange;
            else
                return Colors.Transparent;
        }

        /// <summary>
        /// Each pattern matches runs of characters outside what the type accepts. For double, "1.5"
        /// has no match while "-1" matches "-". For int only digits pass. For string only
        /// semicolons match. Any other type returns null, so callers must handle null.
        /// </summary>
        public static Regex GetRegexFromType(Type dataType)
        {
            if (dataType == typeof(double))
                return new Regex(@"[^0-9.]+");
            else if (dataType == typeof(int))
                return new Regex(@"[^0-9]+");
            else if (dataType == typeof(string))
                return new Regex(@"[;]+");
            else
                return null;
        }

        /// <summary>
        /// Matches any run of characters other than ASCII letters, digits, ".", "_" and "-". For
        /// example, "a b" matches the space.
        /// </summary>
        public static Regex GetLimitedStringRegex()
        {
            return new Regex(@"[^a-zA-Z0-9._-]+");
        }

        /// <summary>
        /// Min columns get a greater-than icon and Max columns a smaller-than icon, each in an
        /// or-equal form when IsEqual is set. Any other ColType returns null. The Name of each
        /// image is what GetDataColumnByColumnHeader later matches on.
        /// </summary>
        public static Image GetImageByValueColumn(ValueColumn valueColumn)
        {
            if (valueColumn.ColType == ValueColumn.ColumnType.Min)
            {
                if (valueColumn.IsEqual)
                    return new Image
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/LayerManagerUI;component/Images/GreaterEqualThan.png", UriKind.RelativeOrAbsolute)),
                        Name = "GreaterEqualThan",
                        Height = 15,
                        Width = 15,
                        Stretch = Stretch.UniformToFill,
                        HorizontalAlignment = HorizontalAlignment.Center
                    };
                else
                    return new Image
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/LayerManagerUI;component/Images/GreaterThan.png", UriKind.RelativeOrAbsolute)),
                        Name = "GreaterThan",
                        Height = 15,
                        Width = 15,
                        Stretch = Stretch.UniformToFill,
                        HorizontalAlignment = HorizontalAlignment.Center
                    };
            }
            else if (valueColumn.ColType == ValueColumn.ColumnType.Max)
            {
                if (valueColumn.IsEqual)
                    return new Image
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/LayerManagerUI;component/Images/SmallerEqualThan.png", UriKind.RelativeOrAbsolute)),
                        Name = "SmallerEqualThan",
                        Height = 15,
                        Width = 15,
                        Stretch = Stretch.UniformToFill,
                        HorizontalAlignment = HorizontalAlignment.Center
                    };
                else
                    return new Image
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/LayerManagerUI;component/Images/SmallerThan.png", UriKind.RelativeOrAbsolute)),
                        Name = "SmallerThan",
                        Height = 15,
                        Width = 15,
                        Stretch = Stretch.UniformToFill,
                        HorizontalAlignment = HorizontalAlignment.Center
                    };
            }
            return null;
        }

        /// <summary>
        /// The header must be non-null, because GetType is called on it. The type checks compare
        /// exact types, so subclasses of string or Image are not matched. The result is null when
        /// no rule applies.
        /// </summary>
        internal static DataColumn GetDataColumnByColumnHeader(LamaTable lmTable, DataGridColumn gridCol)
        {
            // The header text is compared with each ColumnName by case-sensitive equality, and the
            // first match is returned.
            if (gridCol.Header.GetType() == typeof(string))
                return lmTable.Columns.Cast<DataColumn>().Where(c => c.ColumnName == gridCol.Header.ToString()).FirstOrDefault();
            if (gridCol.Header.GetType()==typeof(Image))
            {
                Image headerImage = gridCol.Header as Image;

                string imgName = headerImage.Name;
                // "Greater" names, from Min icons, map to the min column and "Smaller" names to
                // the max column. A table that is a NumberTable but whose image matches neither
                // still falls through to the ILayerTable check below.
                if (lmTable is NumberTable numberTable)
                {
                    if (imgName.Contains("Greater"))
                        return numberTable.GetMinColumn();
                    else if (imgName.Contains("Smaller"))
                        return numberTable.GetMaxColumn();
                }

                if (lmTable is ILayerTable layerTable)
                {
                    if (imgName.Contains("Bulb"))
                        return layerTable.GetIsVisibleColumn();
                }
            }
            return null;
        }

        /// <summary>
        /// The sender is the hovered panel. Its drag rectangle gets a light gray stroke, and a new
        /// red cross image is put into the delete button, but only when both elements are found by
        /// substring name. ItemPanelMouseLeave undoes both.
        /// </summary>
        internal static void ItemPanelMouseEnter_BtnDelete(object sender)
        {
            DependencyObject itemPanel = sender as DependencyObject;
            if (itemPanel != null)
            {
                var hoverRect = WPFHelper.FindChild<Rectangle>(itemPanel, "RectDragDrop", false);

                if (hoverRect != null)
                    hoverRect.Stroke = Brushes.LightGray;

                var btnDelete = WPFHelper.FindChild<Button>(itemPanel, "BtnDelete", false);

                if (hoverRect != null && btnDelete != null)
                {
                    Image imgRed = new Image
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/LayerManagerUI;component/Images/DeleteCross_Red.png", UriKind.RelativeOrAbsolute)),
                        Stretch = Stretch.UniformToFill,
                        HorizontalAlignment = HorizontalAlignment.Center,
                    };
                    btnDelete.Content = imgRed;
                }
            }
        }

        /// <summary>
        /// Same as the delete variant but shows a minus icon with a side margin. It looks up the
        /// same "BtnDelete" button.
        /// </summary>
        internal static void ItemPanelMouseEnter_BtnRemove(object sender)
        {
            DependencyObject itemPanel = sender as DependencyObject;
            if (itemPanel != null)
            {
                var hoverRect = WPFHelper.FindChild<Rectangle>(itemPanel, "RectDragDrop", false);

                if (hoverRect != null)
                    hoverRect.Stroke = Brushes.LightGray;

                var btnDelete = WPFHelper.FindChild<Button>(itemPanel, "BtnDelete", false);

                if (hoverRect != null && btnDelete != null)
                {
                    Image imgRed = new Image
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/LayerManagerUI;component/Images/RemoveMinus_Red.png", UriKind.RelativeOrAbsolute)),
                        Margin = new Thickness(2, 0, 2, 0),
                        HorizontalAlignment = HorizontalAlignment.Center,
                    };
                    btnDelete.Content = imgRed;
                }
            }
        }

        /// <summary>
        /// Clears the rectangle stroke and empties the button content. Unlike the enter handlers,
        /// the button is cleared even when no rectangle was found.
        /// </summary>
        internal static void ItemPanelMouseLeave(object sender)
        {
            DependencyObject itemPanel = sender as DependencyObject;
            if (itemPanel != null)
            {
                var hoverRect = WPFHelper.FindChild<Rectangle>(itemPanel, "RectDragDrop", false);

                if (hoverRect != null)
                    hoverRect.Stroke = Brushes.Transparent;

                var btnDelete = WPFHelper.FindChild<Button>(itemPanel, "BtnDelete", false);

                if (btnDelete != null)
                {
                    btnDelete.Content = null;
                }
            }
        }
    }
}
