/*
 * Shows Rhino object data from the active LamaData in a WPF panel: an attribute area for the
 * current selection and a layer area for one chosen table. The constructor subscribes to Rhino
 * selection events and to LamaDoc events. Update events run InitPanel, which gates the buttons on
 * the license check and builds both areas, while selection events schedule a debounced rebuild of
 * the attribute area. The attribute area is a per-category form when the panel is taller than
 * wide, and otherwise a view list with filter toggles above a DataGrid of the collection table or
 * a chosen view. Edits from either layout go into the tables and are pushed back with
 * WriteRhinoObjects, while edits in the layer grid are written to the layers directly. Several
 * flags stop handlers from reacting to changes the code makes itself, and previousElement records
 * the selection's element type, which most attribute handlers resolve to their table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using LayerManager.Base;
using LayerManager.Data;
using LayerManager.Doc;
using LayerManager.Helpers;
using LayerManager.Learning;
using LayerManager.Parser;
using LayerManagerUI.Helpers;
using LayerManagerUI.Models;
using LayerManagerUI.ModelViews;
using LayerManagerUI.Views.AddSetWindows;
using Rhino;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;

namespace LayerManagerUI.Views
{
    /// <summary>
    /// Interaktionslogik für LamaPanel.xaml
    /// </summary>
    public partial class LamaPanel : UserControl
    {
        #region Private Fields

        /// <summary>
        /// Width in pixels of the value column in the vertical layout, recomputed on every resize
        /// as half of (ActualWidth - 35), with 35 as the floor for narrow panels. For ActualWidth
        /// 335 it becomes 150; for ActualWidth 30 it becomes 35. The value is copied into grid
        /// column widths and combo box MaxWidth when controls are built, so existing controls keep
        /// the old width until the panel is rebuilt.
        /// </summary>
        private double GridColumnWidth { get; set; } = 100;

        /// <summary>
        /// Summary of the element types on the current Rhino selection, built in
        /// SetElementComboBox. Its Value names the RhinoElementTable that the attribute handlers
        /// resolve through GetActiveRhinoElementTable. Its IsNull and IsVaries flags decide how
        /// ComboBox_Element_SelectionChanged moves rows when the user picks an element. While it is
        /// null, GetActiveRhinoElementTable returns null.
        /// </summary>
        private ComboBoxElement previousElement;

        /// <summary>
        /// Element name of the collection-grid cell that last received focus, captured in
        /// DataGridCell_GotFocus. ComboBox_RhCollTable_SelectionChanged compares against it and
        /// resets it to an empty string after a write.
        /// </summary>
        private string previousElementName;

        /// <summary>
        /// Index of the collection-grid row last hovered, whose extension cells may have been
        /// disabled by SetDisabledCells. -1 means no row is pending, and EnablePreviousRowCells
        /// then does nothing.
        /// </summary>
        private int previousRowIndex = -1;

        /// <summary>
        /// Cached orientation from the last read of IsVerticalWindow; WindowOrientationChanged
        /// compares it with a fresh reading to detect a flip between the two layouts.
        /// </summary>
        private bool _isVerticalWindow = false;

        /// <summary>
        /// Cleared while BtnSetAttribute_Click runs an object pick and restores the selection, so
        /// the selection events raised meanwhile do not rebuild the attribute panel.
        /// OnSelectObjects and RhinoDoc_DeselectAllObjects return early while it is false.
        /// </summary>
        private bool onSelection = true;

        /// <summary>
        /// True while code assigns IsChecked on the three filter buttons. ToggleButton_Changed
        /// returns early then, so only user clicks change the filter state.
        /// </summary>
        private bool isInternalSelection_ToggleButton = false;

        /// <summary>
        /// Summarises the values of one column across all selected objects. More than one distinct
        /// value marks the column as "varies". With ["A","A"], Value is "A". With ["A","B"],
        /// IsVaries is true, IsNull is false and Value is "". A null or empty list gives IsNull with
        /// IsVaries false.
        /// </summary>
        private class ComboBoxElement
        {
            private bool _isVaries;

            private bool _isNull;

            private string _value;

            public bool IsVaries
            {
                get { return _isVaries; }
            }

            public bool IsNull
            {
                get { return _isNull; }
            }

            public string Value
            {
                get { return _value; }
                // Assigning a non-null value clears IsVaries. After that, the element is treated
                // as having a single concrete value. A null value is stored as "" and sets IsNull
                // unless the values vary.
                set
                {
                    _value = value ?? "";
                    if (value != null) _isVaries = false;

                    _isNull = value == null && !_isVaries;
                }
            }

            /// <summary>
            /// IsVaries is computed before Value is assigned because the Value setter reads
            /// _isVaries. For a varying list, the null passed to Value therefore leaves IsNull
            /// false, while for an empty list the same null sets IsNull true.
            /// </summary>
            public ComboBoxElement(List<string> values)
            {
                _isVaries = IsDistinct(values);
                Value = !_isVaries && values != null && values.Count() > 0 ? values[0] : null;
            }

            /// <summary>
            /// Returns true only when the list holds at least two different strings; null, empty
            /// and all-equal lists return false. An empty string counts as a value of its own, so
            /// ["Wall", ""] varies. SetElementComboBox relies on this by appending "" for objects
            /// without an element.
            /// </summary>
            private bool IsDistinct(List<string> strings)
            {
                if (strings == null || strings.Count() < 1 || strings.Distinct().Count() == 1) return false;
                else return true;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Model view over the active LamaData, used by the vertical layout, the layer panel and
        /// most handlers. LmData may be null, and almost every handler checks it and its LamaTables
        /// before use.
        /// </summary>
        public LayerManagerUI.ModelViews.LamaDataModelView lmDataModelView { get; set; } = new LamaDataModelView();

        /// <summary>
        /// Model view behind the horizontal layout. It holds the collection table shown in the
        /// grid, the list of view tables, the three filter flags and the index of the selected
        /// view, all of which survive rebuilds of the controls.
        /// </summary>
        public LayerManagerUI.ModelViews.RhinoCollTableModelView rhinoCollTableModelView { get; set; } = new RhinoCollTableModelView();

        /// <summary>
        /// Reading this property also refreshes _isVerticalWindow, so WindowOrientationChanged must
        /// save the old value before calling it. A square panel counts as horizontal because the
        /// comparison is strict.
        /// </summary>
        private bool IsVerticalWindow
        {
            get
            {
                _isVerticalWindow = ActualHeight > ActualWidth;
                return _isVerticalWindow;
            }
        }

        /// <summary>
        /// Hooks Rhino selection events and LamaDoc events before calling LamaDoc.Instance.Update,
        /// so any update event raised by that call already reaches this panel. SelectObjects and
        /// DeselectObjects share one handler because both only need the attribute panel rebuilt
        /// from the current selection.
        /// </summary>
        public LamaPanel()
        {
            InitializeComponent();

            RhinoDoc.SelectObjects += OnSelectObjects;
            RhinoDoc.DeselectObjects += OnSelectObjects;
            RhinoDoc.DeselectAllObjects += RhinoDoc_DeselectAllObjects;

            LamaDoc.Instance.OnUpdateEvent += ActiveLamaData_OnUpdateEvent;
            LamaDoc.Instance.OnChangedActiveLamaDataEvent += Instance_OnChangedActiveLamaDataEvent;

            LamaDoc.Instance.Update();
        }

        #endregion

        #region Init

        /// <summary>
        /// Builds or clears both halves of the panel. With no active LamaData the controls are
        /// cleared but their enabled state is left as it was, because TryEnablePanel runs only when
        /// data exists. When the license check fails or the model view holds no data, both halves
        /// are cleared and the buttons disabled.
        /// </summary>
        private void InitPanel()
        {
            if (LamaDoc.Instance.ActiveLamaData == null)
            {
                ClearAttributesPanel();
                ClearLayerPanel();
            }
            else if (TryEnablePanel())
            {
                InitAttributesPanel();
                InitLayerPanel();
            }
            else
            {
                ClearAttributesPanel();
                ClearLayerPanel();
            }
        }

        /// <summary>
        /// Enables the layer buttons and combo box only when the license check passes and
        /// lmDataModelView already holds data. LmData is refreshed by
        /// Instance_OnChangedActiveLamaDataEvent, not here, so an active LamaData that has not yet
        /// reached the model view still leaves the panel disabled.
        /// </summary>
        private bool TryEnablePanel()
        {
            bool enablePanel = LamaHelpers.CheckLamaLicense() && lmDataModelView.LmData != null;
            SetPanelEnabled(enablePanel);
            return enablePanel;
        }

        private void SetPanelEnabled(bool enablePanel)
        {
            btnShowLayers.IsEnabled = enablePanel;
            ComboBoxLayer.IsEnabled = enablePanel;

            btn_OpenViewManager.IsEnabled = enablePanel;
            btn_OpenTableManager.IsEnabled = enablePanel;
        }

        /// <summary>
        /// Reads the current Rhino selection into the active LamaData and rebuilds the attribute
        /// area in the layout that matches the panel's shape. Many handlers call this after
        /// changing data, so the displayed values come from a fresh read rather than from the
        /// existing controls.
        /// </summary>
        private void InitAttributesPanel()
        {
            // Load new Lama Data
            LamaDoc.Instance.ActiveLamaData?.ReadSelectedRhinoObjects();

            if (IsVerticalWindow) InitVerticalPanel();
            else InitHorizontalPanel();
        }

        /// <summary>
        /// The selected layer-table name is saved before the items are replaced, because resetting
        /// ItemsSource drops the selection. RaiseComboBoxLayers_SelectionChanged then reselects
        /// that name, or the first entry when it no longer exists.
        /// </summary>
        private void InitLayerPanel()
        {
            var lastLayerSelection = ComboBoxLayer.SelectedItem?.ToString() ?? string.Empty;

            SetLayerComboBoxItemsSource();
            RaiseComboBoxLayers_SelectionChanged(lastLayerSelection);
        }

        private void ClearAttributesPanel()
        {
            DataDockPanel.Children.Clear();
        }

        private void ClearLayerPanel()
        {
            ComboBoxLayer.ItemsSource = null;
            ComboBoxLayer.SelectedIndex = -1;
            LayerDataGrid.ItemsSource = null;
        }

        /// <summary>
        /// Runs on every LamaDoc update while LamaDoc is running and rebuilds the whole panel.
        /// </summary>
        private void ActiveLamaData_OnUpdateEvent()
        {
            if (!LamaDoc.Instance.IsRunning) return;

            InitPanel();
        }

        /// <summary>
        /// Refreshes both model views from the new active LamaData. Controls are not rebuilt here,
        /// so the panel keeps its current controls until InitPanel or InitAttributesPanel runs
        /// again.
        /// </summary>
        private void Instance_OnChangedActiveLamaDataEvent()
        {
            if (!LamaDoc.Instance.IsRunning) return;

            lmDataModelView.Update(LamaDoc.Instance.ActiveLamaData);
            rhinoCollTableModelView.Update(LamaDoc.Instance.ActiveLamaData, true);
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Handles selection and deselection of individual objects. It does nothing when LamaDoc is
        /// stopped, when there are no tables, or while onSelection is cleared during a pick;
        /// otherwise it schedules a delayed rebuild.
        /// </summary>
        private void OnSelectObjects(object sender, RhinoObjectSelectionEventArgs args)
        {
            if (!LamaDoc.Instance.IsRunning) return;

            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;
            if (!onSelection) return;

            InitAttributesPanelDelayed();
        }

        /// <summary>
        /// Coalesces bursts of selection events into one rebuild. The first call clears
        /// allowSetPanel, waits 5 ms and rebuilds; calls arriving during the wait see the flag
        /// cleared and return. Twenty events raised for twenty objects therefore cause one rebuild,
        /// made from the selection as it stands after the wait.
        /// </summary>
        private async void InitAttributesPanelDelayed()
        {
            if (allowSetPanel)
            {
                allowSetPanel = false;
                await Task.Delay(TimeSpan.FromMilliseconds(5));
                InitAttributesPanel();
                allowSetPanel = true;
            }
        }

        /// <summary>
        /// Deselect-all empties the rows of every RhinoElementTable before scheduling the rebuild,
        /// so the rebuilt panel shows no element data. It also returns while a delayed rebuild is
        /// already pending, leaving the tables to be read by that rebuild.
        /// </summary>
        private void RhinoDoc_DeselectAllObjects(object sender, RhinoDeselectAllObjectsEventArgs e)
        {
            if (!LamaDoc.Instance.IsRunning) return;

            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;
            if (!onSelection || !allowSetPanel) return;

            ClearRhinoElementTables();
            InitAttributesPanelDelayed();
        }

        /// <summary>
        /// Clears the rows of every RhinoElementTable in memory only; nothing is written back to
        /// Rhino objects here.
        /// </summary>
        private void ClearRhinoElementTables()
        {
            if (lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null && lmDataModelView.LmData.LamaTables.Count > 0)
            {
                List<RhinoElementTable> rhinoTables = lmDataModelView.LmData.LamaTables.RhinoElementTables();
                rhinoTables?.ForEach(r => r.Clear());
            }
        }

        /// <summary>
        /// Recomputes the value-column width and rebuilds the attribute area when the layout flips
        /// between horizontal and vertical. It also rebuilds on any resize in the vertical layout,
        /// because those controls have fixed pixel widths taken from GridColumnWidth. Resizing a
        /// horizontal panel without a flip leaves its DataGrid in place. Example: 400x300 to
        /// 300x400 flips to vertical and rebuilds; widening a vertical panel from 300x400 to
        /// 320x400 rebuilds with GridColumnWidth 142.5.
        /// </summary>
        private void LayerManagerUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!LamaDoc.Instance.IsRunning) return;

            GridColumnWidth = ActualWidth > 35 ? (ActualWidth - 35) / 2 : 35;
            
            if (WindowOrientationChanged())
            {
                InitAttributesPanel();
            }
            else if (IsVerticalWindow)
            {
                InitAttributesPanel();
            }
        }

        /// <summary>
        /// The cached value must be read before IsVerticalWindow, because the getter overwrites the
        /// cache. Each call therefore also updates the cache, so a second call at the same size
        /// returns false.
        /// </summary>
        private bool WindowOrientationChanged()
        {
            bool lastIsVertical = _isVerticalWindow;
            return lastIsVertical != IsVerticalWindow;
        }

        #endregion

        #region Horizontal Panel Methods

        /// <summary>
        /// Builds the horizontal layout. It refreshes the collection model view, adds the toolbar
        /// of filters and views at the top, fills the view list, then restores the view that was
        /// selected before the rebuild. The restore must come after the list is filled, because
        /// RaiseSelectionChangedEvent clamps the stored index against the list's item count and
        /// adds the DataGrid that fills the rest of the panel.
        /// </summary>
        private void InitHorizontalPanel()
        {
            DataDockPanel.Children.Clear();

            rhinoCollTableModelView.Update(LamaDoc.Instance.ActiveLamaData, true);

            DockPanel viewControlDockPanel = CreateViewControlDockPanel();
            if (viewControlDockPanel == null) return;

            DockPanel.SetDock(viewControlDockPanel, Dock.Top);
            DataDockPanel.Children.Add(viewControlDockPanel);

            InitViewListBox();
            // Move selection b.c. changed active views and/or event hendling!
            RaiseSelectionChangedEvent(rhinoCollTableModelView.SelectedIndex);
        }

        /// <summary>
        /// Builds the toolbar row: a clear button that returns to the full collection grid, a
        /// separator, three filter toggles and a list box of views. Each toggle shows the number of
        /// view tables it covers and starts checked according to the model view's Display flags.
        /// The list box is added last and undocked, so it takes the remaining width.
        /// </summary>
        private DockPanel CreateViewControlDockPanel()
        {
            DockPanel dockPanel = new DockPanel();
            dockPanel.Height = 25;
            dockPanel.Margin = new Thickness(0, 2, 0, 2);
            dockPanel.VerticalAlignment = VerticalAlignment.Top;

            Button clearButton = new Button();
            clearButton.Style = Resources["CommonButton"] as Style;
            clearButton.Height = 20;
            clearButton.Width = 20;
            clearButton.Content = Resources["ArrowBackImage"] as Image;
            clearButton.Margin = new Thickness(3, 0, 0, 0);
            clearButton.Click += BtnClearViews_Click;
            DockPanel.SetDock(clearButton, Dock.Left);
            dockPanel.Children.Add(clearButton);

            Border separator = new Border();
            separator.Width = 0.5;
            separator.Height = 20;
            separator.BorderBrush = Brushes.LightGray;
            separator.BorderThickness = new Thickness(2);
            separator.Margin = new Thickness(3, 0, 0, 0);
            dockPanel.Children.Add(separator);

            // While this flag is set, assigning IsChecked to the filter buttons does not run
            // ToggleButton_Changed.
            isInternalSelection_ToggleButton = true;

            ToggleButton standardFilterButton = new ToggleButton();
            standardFilterButton.Name = "StandardViewFilter";
            standardFilterButton.Style = Resources["CubicFilterToggleButton"] as Style;
            standardFilterButton.BorderBrush = Resources["StandardViewTableBrush"] as Brush;
            standardFilterButton.Margin = new Thickness(3, 0, 0, 0);
            // Counts standard view tables. The next two buttons split validation views by
            // IsFulfilled, so a validation view whose IsFulfilled is null is counted by none of
            // the three.
            standardFilterButton.Content = rhinoCollTableModelView.LmViewTables.Where(c => c is StandardViewTable)?.ToList()?.Count() ?? 0;
            standardFilterButton.IsChecked = rhinoCollTableModelView.DisplayStandardView;
            DockPanel.SetDock(standardFilterButton, Dock.Left);
            dockPanel.Children.Add(standardFilterButton);

            ToggleButton fullfilledFilterButton = new ToggleButton();
            fullfilledFilterButton.Name = "ValidationViewFilter";
            fullfilledFilterButton.Style = Resources["CubicFilterToggleButton"] as Style;
            fullfilledFilterButton.BorderBrush = Resources["IsFullfilledViewTableBrush"] as Brush;
            fullfilledFilterButton.Margin = new Thickness(3, 0, 0, 0);
            fullfilledFilterButton.Content = rhinoCollTableModelView.LmViewTables.Where(c => c is ValidationViewTable s && s.IsFulfilled == true)?.ToList()?.Count() ?? 0;
            fullfilledFilterButton.IsChecked = rhinoCollTableModelView.DisplayFullfilledView;
            DockPanel.SetDock(fullfilledFilterButton, Dock.Left);
            dockPanel.Children.Add(fullfilledFilterButton);

            ToggleButton notfullfilledFilterButton = new ToggleButton();
            notfullfilledFilterButton.Name = "IsNotFulfilledFilter";
            notfullfilledFilterButton.Style = Resources["CubicFilterToggleButton"] as Style;
            notfullfilledFilterButton.BorderBrush = Resources["IsNotFullfilledViewTableBrush"] as Brush;
            notfullfilledFilterButton.Margin = new Thickness(3, 0, 0, 0);
            notfullfilledFilterButton.Content = rhinoCollTableModelView.LmViewTables.Where(c => c is ValidationViewTable s && s.IsFulfilled == false)?.ToList()?.Count() ?? 0;
            notfullfilledFilterButton.IsChecked = rhinoCollTableModelView.DisplayIsNotFullfilledView;
            DockPanel.SetDock(notfullfilledFilterButton, Dock.Left);
            dockPanel.Children.Add(notfullfilledFilterButton);

            // Cleared before the method returns, so later user clicks on the toggles reach
            // ToggleButton_Changed.
            isInternalSelection_ToggleButton = false;

            ListBox ListBoxViews = new ListBox();
            ListBoxViews.Margin = new Thickness(3, 0, 0, 0);
            ListBoxViews.Style = Resources["StandardListBox_Horizontal"] as Style;
            // Selection changes in this list rebuild the grid only while IsListBoxInterAction is
            // set; see RaiseSelectionChangedEvent.
            ListBoxViews.SelectionChanged += ListBoxOptions_SelectionChanged;
            ListBoxViews.BorderThickness = new Thickness(0);
            dockPanel.Children.Add(ListBoxViews);

            return dockPanel;
        }

        /// <summary>
        /// Refills the view list from the model view's view tables, skipping those hidden by the
        /// current filters. Each item's Tag holds the view name. UpdateRhinoCollDataGrid uses it to
        /// apply the view, and ToggleButton_Changed uses it to find the same view after
        /// refiltering, since list positions shift when the filters change.
        /// </summary>
        private void InitViewListBox()
        {
            ListBox ListBoxViews = WPFHelper.FindChild<ListBox>(DataDockPanel);
            if (ListBoxViews == null) return;

            ListBoxViews.Items.Clear();

            // Update Information about active LamaViews 
            // To prevent program from broken state if changes to LamaViews occur!
            rhinoCollTableModelView.SetActiveViewTables();

            foreach (ViewTable v in rhinoCollTableModelView.LmViewTables)
            {
                if (IsHidedByFilter(v)) continue;

                // The index is the position in the full LmViewTables list, not in the filtered
                // list box. With views [S0, V1, S2] and the standard filter off, the list shows
                // only V1, at position 0, while its control names carry 1.
                var indexView = rhinoCollTableModelView.LmViewTables.IndexOf(v);

                var headerTyp = NameParserExt.TypeEnum.Null;

                ListBoxItem viewItem = new ListBoxItem();
                // Marks clicks on the item, or on its text, as user interaction before the list
                // raises SelectionChanged.
                viewItem.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(ListBoxItem_MouseLeftButtonDown));
                viewItem.Tag = v.Name;

                DockPanel itemPanel = new DockPanel();
                itemPanel.Name = NameParserExt.WriteName("DockPanelHeader", indexView, NameParserExt.TypeEnum.Element);
                itemPanel.AllowDrop = true;

                CheckBox checkBox = new CheckBox();
                checkBox.Name = NameParserExt.WriteName("CheckBoxTableItemColor", indexView, NameParserExt.TypeEnum.Element);
                checkBox.Style = Resources["ToggleButton_ListBoxItem"] as Style;
                checkBox.AllowDrop = false;

                // The check box is drawn as a thin coloured bar whose brush shows the view's kind,
                // as chosen by GetColorBrushByView.
                Brush backgroundColorBrush = GetColorBrushByView(v);
                checkBox.BorderBrush = backgroundColorBrush;
                checkBox.Background = backgroundColorBrush;

                checkBox.IsChecked = v.IsActive;
                checkBox.IsChecked = true;
                checkBox.Width = 4;
                checkBox.Margin = new Thickness(-2, 0, 0, 0);
                DockPanel.SetDock(checkBox, Dock.Left);
                itemPanel.Children.Add(checkBox);

                TextBlock textBoxValue = new TextBlock();
                textBoxValue.Name = NameParserExt.WriteName("TextBoxValue", indexView, headerTyp);
                textBoxValue.Margin = new Thickness(3, 0, 0, 0);
                textBoxValue.Text = v.Name;
                textBoxValue.Width = 60;
                textBoxValue.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(ListBoxItem_MouseLeftButtonDown));
                itemPanel.Children.Add(textBoxValue);

                viewItem.Content = itemPanel;

                ListBoxViews.Items.Add(viewItem);
            }

        }

        /// <summary>
        /// Decides visibility from the check state of the three filter toggles, so it can only run
        /// after CreateViewControlDockPanel has created them. Standard views follow the standard
        /// toggle. Validation views follow the fulfilled or not-fulfilled toggle according to
        /// IsFulfilled, and those with IsFulfilled null are always hidden. Any other view type is
        /// never hidden. Example: a validation view with IsFulfilled false is shown only while
        /// IsNotFulfilledFilter is checked.
        /// </summary>
        private bool IsHidedByFilter(ViewTable lmView)
        {
            ToggleButton standardFilterButton = WPFHelper.FindChild<ToggleButton>(DataDockPanel, "StandardViewFilter");
            ToggleButton fullfilledFilterButton = WPFHelper.FindChild<ToggleButton>(DataDockPanel, "ValidationViewFilter");
            ToggleButton notfullfilledFilterButton = WPFHelper.FindChild<ToggleButton>(DataDockPanel, "IsNotFulfilledFilter");

            bool isHide = false;

            if (lmView is StandardViewTable)
            {
                isHide = standardFilterButton.IsChecked != true;
            }

            if (lmView is ValidationViewTable validationView)
            {
                if (validationView.IsFulfilled == null) isHide = true;

                if (validationView.IsFulfilled == true) isHide = fullfilledFilterButton.IsChecked != true;
                if (validationView.IsFulfilled == false) isHide = notfullfilledFilterButton.IsChecked != true;
            }

            return isHide;
        }

        /// <summary>
        /// Uses the same classification as the filters. Standard views and validation views with
        /// IsFulfilled null get the standard brush, fulfilled and not-fulfilled views get their own
        /// brushes, and any other type is drawn black.
        /// </summary>
        private Brush GetColorBrushByView(ViewTable lmView)
        {
            if (lmView is StandardViewTable) return Resources["StandardViewTableBrush"] as SolidColorBrush;

            if (lmView is ValidationViewTable validationView)
            {
                if (validationView.IsFulfilled == null) return Resources["StandardViewTableBrush"] as SolidColorBrush;
                if (validationView.IsFulfilled == true) return Resources["IsFullfilledViewTableBrush"] as SolidColorBrush;
                if (validationView.IsFulfilled == false) return Resources["IsNotFullfilledViewTableBrush"] as SolidColorBrush;
            }

            return Brushes.Black;
        }


        /// <summary>
        /// Gate for ListBoxOptions_SelectionChanged. RaiseSelectionChangedEvent clears it while
        /// setting SelectedIndex and then calls UpdateRhinoCollDataGrid itself, so one programmatic
        /// change does not build the grid twice.
        /// </summary>
        bool IsListBoxInterAction = true;

        private void ListBoxItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is ListBoxItem || e.Source is TextBlock) IsListBoxInterAction = true;
        }

        /// <summary>
        /// Rebuilds the grid for a selection made in the view list, unless the change came from
        /// RaiseSelectionChangedEvent.
        /// </summary>
        private void ListBoxOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ListBoxViews = sender as ListBox;
            if (ListBoxViews != null)
            {
                if (!IsListBoxInterAction) return;

                UpdateRhinoCollDataGrid();
            }
        }


        /// <summary>
        /// Replaces the single DataGrid in the attribute area. With no view selected it builds the
        /// full collection grid; otherwise it applies the view named in the item's Tag and shows
        /// that view's rows. The list's selected index is stored in the model view so the next
        /// InitHorizontalPanel reselects it. The view list box must already exist.
        /// </summary>
        private void UpdateRhinoCollDataGrid()
        {
            ListBox ListBoxViews = WPFHelper.FindChild<ListBox>(DataDockPanel);

            // -1 comes from the clear button, from a stored index that no longer fits the list, or
            // from a previously selected view that the filters now hide.
            if (ListBoxViews.SelectedIndex == -1)
            {
                var lastDataGrid = WPFHelper.FindChild<DataGrid>(DataDockPanel);
                if (lastDataGrid != null) DataDockPanel.Children.Remove(lastDataGrid);

                DataGrid RhinoCollDataGrid = CreateRhinoCollDataGrid();
                DataDockPanel.Children.Add(RhinoCollDataGrid);
            }
            else
            {
                ListBoxItem itemView = ListBoxViews.SelectedItem as ListBoxItem;

                if (itemView != null)
                {
                    var lastDataGrid = WPFHelper.FindChild<DataGrid>(DataDockPanel);
                    if (lastDataGrid != null) DataDockPanel.Children.Remove(lastDataGrid);

                    // When the view name is blank or ApplyView finds no view, the method returns
                    // with the old grid already removed and without storing the selected index.
                    string viewName = itemView.Tag as string;
                    if (string.IsNullOrWhiteSpace(viewName)) return;

                    var viewSelected = rhinoCollTableModelView.ApplyView(viewName);
                    if (viewSelected == null) return;

                    DataGrid TableViewDataGrid = CreateTableViewDataGrid(viewSelected);
                    DataDockPanel.Children.Add(TableViewDataGrid);
                }
            }

            // This is a position in the filtered list, so it only points at the same view while
            // the filters and the view list are unchanged.
            rhinoCollTableModelView.SelectedIndex = ListBoxViews.SelectedIndex;
        }

        /// <summary>
        /// Shows a view table's default view with single-row selection. Columns come from the
        /// DataGrid's automatic generation, since AutoGenerateColumns is left at its default unless
        /// the named style changes it.
        /// </summary>
        private DataGrid CreateTableViewDataGrid(ViewTable viewTable)
        {
            DataGrid tableViewDataGrid = new DataGrid();
            tableViewDataGrid.ItemsSource = viewTable.DefaultView;
            tableViewDataGrid.Style = Resources["TableViewDataGrid"] as Style;
            tableViewDataGrid.SelectionMode = DataGridSelectionMode.Single;

            tableViewDataGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

            return tableViewDataGrid;
        }

        /// <summary>
        /// Deselects the view, so the full collection grid is shown again.
        /// </summary>
        private void BtnClearViews_Click(object sender, RoutedEventArgs e)
        {
            RaiseSelectionChangedEvent(-1);
        }

        /// <summary>
        /// Handles a click on any filter toggle. Without LeftCtrl, a click makes the clicked filter
        /// the only one checked, and clicking the filter that is already the only one checked turns
        /// all three on again. With LeftCtrl held, the toggles combine freely. Example: all three
        /// on, click ValidationViewFilter, and it becomes the only one on; click it again and all
        /// three are on. The new states go into the model view, the list is rebuilt and the
        /// previous view is reselected by name.
        /// </summary>
        private void ToggleButton_Changed(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleBtn = sender as ToggleButton;
            if (toggleBtn != null)
            {
                if (isInternalSelection_ToggleButton) return;


                ListBox ListBoxViews = WPFHelper.FindChild<ListBox>(DataDockPanel);
                ToggleButton standardFilterButton = WPFHelper.FindChild<ToggleButton>(DataDockPanel, "StandardViewFilter");
                ToggleButton fullfilledFilterButton = WPFHelper.FindChild<ToggleButton>(DataDockPanel, "ValidationViewFilter");
                ToggleButton notfullfilledFilterButton = WPFHelper.FindChild<ToggleButton>(DataDockPanel, "IsNotFulfilledFilter");


                // Avoid that no filter is selected -> uncheck this filter
                if (!(Keyboard.IsKeyDown(Key.LeftCtrl)))
                {
                    // Set while the code below assigns IsChecked, so those assignments do not
                    // re-enter this handler.
                    isInternalSelection_ToggleButton = true;
                    // When this handler runs, the clicked toggle has already switched state, and
                    // ToggleButton_CheckedTwiceSingle takes that into account.
                    if (ToggleButton_CheckedTwiceSingle(toggleBtn, true))
                    {
                        standardFilterButton.IsChecked = true;
                        fullfilledFilterButton.IsChecked = true;
                        notfullfilledFilterButton.IsChecked = true;
                    }
                    else
                    {
                        standardFilterButton.IsChecked = toggleBtn.Name == standardFilterButton.Name;
                        fullfilledFilterButton.IsChecked = toggleBtn.Name == fullfilledFilterButton.Name;
                        notfullfilledFilterButton.IsChecked = toggleBtn.Name == notfullfilledFilterButton.Name;
                    }
                    isInternalSelection_ToggleButton = false;

                }

                // The model view keeps the filter state, so the toggles start with it after the
                // next rebuild.
                rhinoCollTableModelView.DisplayStandardView = standardFilterButton.IsChecked == true;
                rhinoCollTableModelView.DisplayFullfilledView = fullfilledFilterButton.IsChecked == true;
                rhinoCollTableModelView.DisplayIsNotFullfilledView = notfullfilledFilterButton.IsChecked == true;

                if (ListBoxViews == null) return;

                // Captured before InitViewListBox clears the items, because the selected item is
                // lost at that point.
                ListBoxItem item = ListBoxViews.SelectedItem as ListBoxItem;

                InitViewListBox();

                // find listboxitem with same name (because index may be different)
                int selectionIndex = -1;
                if (item != null)
                {
                    // Views are matched by the name in Tag. If the previously selected view is now
                    // hidden, FirstOrDefault gives null, IndexOf returns -1 and the full
                    // collection grid is shown.
                    var items = ListBoxViews.Items.Cast<ListBoxItem>().Where(i => Equals(i.Tag, item.Tag));
                    var firstItem = items.FirstOrDefault();
                    selectionIndex = ListBoxViews.Items.IndexOf(firstItem);
                }

                RaiseSelectionChangedEvent(selectionIndex);
            }
        }

        /// <summary>
        /// Selects a view by list position and always rebuilds the grid. Indexes outside -1 to
        /// Items.Count-1 become -1: with three items, 5 becomes -1 and 2 stays 2. SelectedIndex is
        /// assigned with IsListBoxInterAction cleared and the grid is then rebuilt explicitly,
        /// because assigning an unchanged index raises no SelectionChanged even though the list was
        /// just refilled. The view list box must already exist.
        /// </summary>
        private void RaiseSelectionChangedEvent(int listBoxIndex)
        {
            ListBox ListBoxViews = WPFHelper.FindChild<ListBox>(DataDockPanel);

            Func<int, bool> isInRange = (x) => -1 <= x && x < ListBoxViews.Items.Count;
            int newListBoxIndex = isInRange(listBoxIndex) ? listBoxIndex : -1;

            IsListBoxInterAction = false;
            ListBoxViews.SelectedIndex = newListBoxIndex;
            IsListBoxInterAction = true;

            UpdateRhinoCollDataGrid();
        }

        /// <summary>
        /// Returns true when the clicked toggle was the only filter checked before the click. With
        /// switchIsChecked true, the only value passed, a button that is now unchecked was clicked
        /// while checked; the result is true only if the other two are unchecked as well. Example:
        /// only StandardViewFilter on and then clicked, so it is now unchecked and the other two
        /// are off, giving true. A name that matches none of the toggles gives false.
        /// </summary>
        private bool ToggleButton_CheckedTwiceSingle(ToggleButton toggleBtn, bool switchIsChecked)
        {
            bool checkedTwice = (!switchIsChecked && toggleBtn.IsChecked == true) || (switchIsChecked && toggleBtn.IsChecked == false);

            if (!checkedTwice) return false;

            ToggleButton standardFilterButton = WPFHelper.FindChild<ToggleButton>(DataDockPanel, "StandardViewFilter");
            ToggleButton fullfilledFilterButton = WPFHelper.FindChild<ToggleButton>(DataDockPanel, "ValidationViewFilter");
            ToggleButton notfullfilledFilterButton = WPFHelper.FindChild<ToggleButton>(DataDockPanel, "IsNotFulfilledFilter");

            if (toggleBtn.Name == standardFilterButton.Name) return fullfilledFilterButton.IsChecked == false && notfullfilledFilterButton.IsChecked == false;
            if (toggleBtn.Name == fullfilledFilterButton.Name) return standardFilterButton.IsChecked == false && notfullfilledFilterButton.IsChecked == false;
            if (toggleBtn.Name == notfullfilledFilterButton.Name) return fullfilledFilterButton.IsChecked == false && standardFilterButton.IsChecked == false;

            return false;
        }

        #endregion

        #region Vertical Panel Methods

        /// <summary>
        /// Builds the vertical layout from the top down: the element row, a separator line, and a
        /// scroll viewer whose stack panel later receives one expander per category. A DockPanel
        /// lets its last child take the remaining space, so the scroll viewer must be added last.
        /// SetElementComboBox then fills the element combo box and, for a single element type,
        /// triggers the selection that builds the expanders.
        /// </summary>
        private void InitVerticalPanel()
        {
            DataDockPanel.Children.Clear();

            lmDataModelView.Update(LamaDoc.Instance.ActiveLamaData);

            Grid elementGrid = CreateElementGrid();
            DataDockPanel.Children.Add(elementGrid);

            Rectangle line = new Rectangle();
            line.Style = Resources["HorizontalLine"] as Style;
            line.Margin = new Thickness(5, 3, 5, 3);
            DockPanel.SetDock(line, Dock.Top);
            DataDockPanel.Children.Add(line);

            ScrollViewer dataScrollViewer = new ScrollViewer();
            // The names DataScrollViewer and ElementComboBox are how GetDataStackPanel and
            // GetElementComboBox find these controls again.
            dataScrollViewer.Name = "DataScrollViewer";
            dataScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            dataScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            dataScrollViewer.Style = Resources["StandardScrollViewer"] as Style;

            DockPanel.SetDock(dataScrollViewer, Dock.Bottom);
            StackPanel dataStackPanel = new StackPanel();
            dataStackPanel.Name = "DataStackPanel";
            dataStackPanel.VerticalAlignment = VerticalAlignment.Top;
            dataScrollViewer.Content = dataStackPanel;
            DataDockPanel.Children.Add(dataScrollViewer);

            SetElementComboBox();
        }

        /// <summary>
        /// Fills the element combo box from the current selection and records the selection's
        /// element summary in previousElement. The items are the names of all RhinoElementTables.
        /// The summary is built from the names of the tables that have rows, plus one empty string
        /// when any selected object has no element name. With nothing selected or no element
        /// tables, the method returns early, the combo box stays disabled and previousElement keeps
        /// its earlier value.
        /// </summary>
        private void SetElementComboBox()
        {
            ComboBox comboBox = GetElementComboBox();
            if (comboBox == null) return;

            var objrefs = LayerManager.Helpers.RhinoHelpers.GetSelectedObjRefs();
            if (objrefs == null || objrefs.Length == 0) return;

            List<RhinoElementTable> rhinoElementTables = lmDataModelView.LmData?.LamaTables.RhinoElementTables();
            if (rhinoElementTables == null || rhinoElementTables.Count == 0) return;

            List<string> elementNames = rhinoElementTables.Select(t => t.Name).ToList();

            comboBox.ItemsSource = elementNames;
            comboBox.IsEnabled = true;

            // Tables that currently hold rows are taken as the element types present in the
            // selection.
            List<string> elementTypes = lmDataModelView.LmData.LamaTables.RhinoElementTables()?.Where(r => r.Rows.Count > 0).Select(r => r.Name).ToList();

            // The empty string is added at most once, and only when some element type is already
            // present, so that a mix of assigned and unassigned objects counts as varies. Example:
            // a Wall object plus an unassigned object give ["Wall", ""], which varies. Two
            // unassigned objects give an empty list, which makes previousElement IsNull. Two Wall
            // objects give ["Wall"].
            if (elementTypes != null && elementTypes.Count > 0 && objrefs != null && objrefs.Length > 0)
            {
                foreach (ObjRef objref in objrefs)
                {
                    string elementName = LayerManager.Helpers.RhinoHelpers.GetElementName(objref.Object());

                    if (string.IsNullOrWhiteSpace(elementName))
                    {
                        elementTypes.Add(string.Empty);
                        break;
                    }
                }
            }

            previousElement = new ComboBoxElement(elementTypes);

            // While internalSelection is set, ComboBox_Element_SelectionChanged ignores the Text
            // and SelectedItem assignments below, which only display the summary.
            internalSelection = true;
            comboBox.Text = previousElement.IsVaries ? "varies" : "";

            // A single type is selected only when it is one of the items; otherwise the text stays
            // empty.
            if (!previousElement.IsVaries)
                if (elementNames != null && elementNames.Contains(previousElement.Value))
                    comboBox.SelectedItem = previousElement.Value;
            internalSelection = false;

            // Update Panel (if only one element is selected)
            if (comboBox.Text != "")
            {
                // A varying selection shows "varies", which IndexOf does not find among the
                // element table names unless a table has that name. In practice only a single
                // element type continues past this point.
                int newSelectionIndex = elementNames.IndexOf(comboBox.Text);
                if (newSelectionIndex == -1) return;

                // Forces the selection handler to run although the item is already selected, so
                // that the category expanders are built.
                RaiseComboBox_SelectionChanged(comboBox, newSelectionIndex);
            }
        }

        private ComboBox GetElementComboBox()
        {
            return WPFHelper.FindChild<ComboBox>(DataDockPanel, "ElementComboBox");
        }

        /// <summary>
        /// Returns the stack panel inside the vertical layout's scroll viewer, or null if the
        /// viewer's content is not a StackPanel.
        /// </summary>
        private StackPanel GetDataStackPanel()
        {
            ScrollViewer dataScrollViewer = WPFHelper.FindChild<ScrollViewer>(DataDockPanel, "DataScrollViewer");

            return dataScrollViewer.Content is StackPanel dataStackPanel ? dataStackPanel : null;
        }

        /// <summary>
        /// Suppresses ComboBox_Element_SelectionChanged while code sets the element combo box.
        /// </summary>
        private bool internalSelection = false;

        /// <summary>
        /// Assigns the chosen element type to the selected objects and rebuilds the category
        /// expanders. If no selected object had an element, each one gets a row in the chosen
        /// table. If the selection varied or the type changed, rows from every other element table
        /// are copied into the chosen one, their relations removed and their rows cleared. If it
        /// varied, selected objects still missing from the chosen table are then added. Example:
        /// Wall plus an unassigned object, pick Slab: the Wall row moves to Slab and the unassigned
        /// object is added.
        /// </summary>
        private void ComboBox_Element_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (internalSelection) return;

            var objrefs = LayerManager.Helpers.RhinoHelpers.GetSelectedObjRefs();

            // The expanders are cleared before any check, so a selection that ends in an early
            // return leaves the category area empty.
            GetDataStackPanel()?.Children.Clear();

            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;

            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                if (comboBox.SelectedIndex == -1) return;
                string selectedValue = (string)comboBox.SelectedItem;

                LamaTable lmTable = lmDataModelView.LmData.LamaTables.GetTable(selectedValue);
                if (lmTable == null) return;

                RhinoElementTable rhinoElementTable = lmTable as RhinoElementTable;
                if (rhinoElementTable != null)
                {
                    // IsNull means the selection summary held no element type at all, so every
                    // selected object is new to the chosen table.
                    if (previousElement.IsNull)
                    {
                        if (objrefs != null && objrefs.Length > 0)
                        {
                            foreach (ObjRef objref in objrefs)
                                rhinoElementTable.AddRow(objref.Object());
                        }
                    }

                    bool changedElementType = !previousElement.IsNull && previousElement.Value != selectedValue;

                    // Every row of the other element tables is moved, whichever objects those rows
                    // belong to.
                    if (previousElement.IsVaries || changedElementType)
                    {
                        var rhinoTables = lmDataModelView.LmData.LamaTables.RhinoElementTables();

                        foreach (RhinoElementTable rhinoTable in rhinoTables)
                        {
                            if (rhinoTable.Id == rhinoElementTable.Id) continue;

                            if (rhinoTable.Rows != null && rhinoTable.Rows.Count > 0)
                            {
                                foreach (DataRow dataRow in rhinoTable.Rows)
                                {
                                    var newRow = rhinoElementTable.NewRhinoElementRow();
                                    if (newRow != null) newRow.CopyValues(dataRow);
                                    rhinoElementTable.Rows.Add(newRow);
                                }

                                // Relations pointing at the emptied table are removed before its
                                // rows are cleared.
                                LamaHelpers.RemoveRelations(lmDataModelView.LmData, rhinoTable);

                                rhinoTable.Rows.Clear();
                            }
                        }

                    }

                    // objrefs was read at the start of the handler, so the objects added here are
                    // those selected when the user picked the element.
                    if (previousElement.IsVaries)
                    {
                        List<Guid> objectIds = rhinoElementTable.GetRhinoObjects()?.Select(r => r.Id).ToList();
                        foreach (ObjRef objref in objrefs)
                        {
                            if (objectIds.Contains(objref.ObjectId)) continue;

                            rhinoElementTable.AddRow(objref.Object());
                        }
                    }

                    // Assigning the chosen name clears IsVaries and IsNull, so a later pick in the
                    // same panel takes the changed-type path.
                    previousElement.Value = selectedValue;

                    // Pushes the moved and added rows to the Rhino objects before the expanders
                    // read the table.
                    lmDataModelView.LmData.WriteRhinoObjects();

                    // One expander per category, each built from the chosen table's columns in
                    // that category.
                    if (lmDataModelView.LmData.LamaCategories != null && lmDataModelView.LmData.LamaCategories.Count > 0)
                    {
                        foreach (LamaCategory category in lmDataModelView.LmData.LamaCategories)
                        {
                            Expander expander = CreateLamaCategoryExpander(lmTable, category);
                            GetDataStackPanel()?.Children.Add(expander);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the index to -1 with internalSelection set, then assigns the target with the flag
        /// cleared. The second assignment is always a real change, so SelectionChanged fires even
        /// when the index was already selected.
        /// </summary>
        private void RaiseComboBox_SelectionChanged(ComboBox comboBox, int index)
        {
            internalSelection = true;
            comboBox.SelectedIndex = -1;
            internalSelection = false;
            comboBox.SelectedIndex = index;
        }

        /// <summary>
        /// Builds the full collection grid with columns created per column type instead of
        /// generated. Element-name, dropdown-class and bool columns show text and edit through a
        /// ComboBox; other columns are text columns that update their row on each change.
        /// Multiple-value columns, class columns pointing to a RhinoTable and the object-id column
        /// are read-only, and colour columns use the colour picker cell style. Without a collection
        /// table, an empty styled grid is returned.
        /// </summary>
        private DataGrid CreateRhinoCollDataGrid()
        {
            if (rhinoCollTableModelView == null) return null;

            DataGrid rhinoCollDataGrid = new DataGrid();
            rhinoCollDataGrid.Style = Resources["ElementDataGrid"] as Style;

            if (rhinoCollTableModelView.RhinoCollTable != null)
            {
                rhinoCollDataGrid.SelectionMode = DataGridSelectionMode.Single;
                rhinoCollDataGrid.AutoGenerateColumns = false;
                rhinoCollDataGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

                rhinoCollDataGrid.CommitEdit();

                if (rhinoCollTableModelView.RhinoCollTable == null) return null;
                foreach (DataColumn col in rhinoCollTableModelView.RhinoCollTable.Columns)
                {
                    // Column names double as binding paths into the DataRowView of each row.
                    string columnHeader = col.ColumnName;
                    DataGridColumn dataGridColumn = null;

                    if (col is ElementNameColumn)
                    {
                        dataGridColumn = new DataGridTemplateColumn() { Header = columnHeader };

                        DataTemplate template = new DataTemplate();
                        FrameworkElementFactory textBlock = new FrameworkElementFactory(typeof(TextBlock));
                        textBlock.SetBinding(TextBlock.TextProperty, new Binding(columnHeader) { Mode = BindingMode.OneWay });

                        template.VisualTree = textBlock;
                        (dataGridColumn as DataGridTemplateColumn).CellTemplate = template;

                        DataTemplate templateEditing = new DataTemplate();
                        FrameworkElementFactory comboBox = new FrameworkElementFactory(typeof(ComboBox));
                        // The editor's choices come from the model view's shared element-name
                        // list. Because of the PropertyChanged trigger, a choice writes straight
                        // into the row.
                        comboBox.SetBinding(ComboBox.ItemsSourceProperty, new Binding("ElementNames") { Source = rhinoCollTableModelView.DropDownBindingList, Mode = BindingMode.OneWay });
                        comboBox.SetBinding(Selector.SelectedValueProperty, new Binding(columnHeader) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

                        templateEditing.VisualTree = comboBox;
                        (dataGridColumn as DataGridTemplateColumn).CellEditingTemplate = templateEditing;
                    }
                    else if (col is ClassColumn classColumn && lmDataModelView.LmData.LamaTables.GetTable(classColumn.TableId) is DropdownTable)
                    {
                        dataGridColumn = new DataGridTemplateColumn() { Header = columnHeader };

                        DataTemplate template = new DataTemplate();
                        FrameworkElementFactory textBlock = new FrameworkElementFactory(typeof(TextBlock));
                        textBlock.SetBinding(TextBlock.TextProperty, new Binding(columnHeader) { Mode = BindingMode.OneWay });

                        template.VisualTree = textBlock;
                        (dataGridColumn as DataGridTemplateColumn).CellTemplate = template;

                        DataTemplate templateEditing = new DataTemplate();
                        FrameworkElementFactory comboBox = new FrameworkElementFactory(typeof(ComboBox));
                        // Each dropdown class column binds to the option list of its own target
                        // table, looked up by TableId.
                        comboBox.SetBinding(ComboBox.ItemsSourceProperty, new Binding("dynamicList") { Source = rhinoCollTableModelView.DropDownBindingList.GetBinding(classColumn.TableId), Mode = BindingMode.OneWay });
                        comboBox.SetBinding(Selector.SelectedValueProperty, new Binding(columnHeader) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

                        templateEditing.VisualTree = comboBox;
                        (dataGridColumn as DataGridTemplateColumn).CellEditingTemplate = templateEditing;
                    }
                    else if (col is LeafColumn leafColumn && leafColumn.LamaDataType == typeof(bool))
                    {
                        dataGridColumn = new DataGridTemplateColumn() { Header = columnHeader };

                        DataTemplate template = new DataTemplate();
                        FrameworkElementFactory textBlock = new FrameworkElementFactory(typeof(TextBlock));
                        textBlock.SetBinding(TextBlock.TextProperty, new Binding(columnHeader) { Mode = BindingMode.OneWay });

                        template.VisualTree = textBlock;
                        (dataGridColumn as DataGridTemplateColumn).CellTemplate = template;

                        DataTemplate templateEditing = new DataTemplate();
                        FrameworkElementFactory comboBox = new FrameworkElementFactory(typeof(ComboBox));
                        comboBox.SetBinding(ComboBox.ItemsSourceProperty, new Binding("BoolOptions") { Source = rhinoCollTableModelView.DropDownBindingList, Mode = BindingMode.OneWay });
                        comboBox.SetBinding(Selector.SelectedValueProperty, new Binding(columnHeader) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

                        templateEditing.VisualTree = comboBox;
                        (dataGridColumn as DataGridTemplateColumn).CellEditingTemplate = templateEditing;
                    }
                    else
                    {
                        Binding columnBinding = new Binding(columnHeader);
                        columnBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                        dataGridColumn = new DataGridTextColumn() { Header = columnHeader, Binding = columnBinding };
                    }


                    // Multiple values are stored as one concatenated string, so such cells are
                    // read-only in the grid.
                    if (col is ExtensionColumn extCol && extCol.IsMultiple)
                    {
                        dataGridColumn.CellStyle = Resources["MultipleColumnCell"] as Style;
                        dataGridColumn.IsReadOnly = true;
                    }

                    // Visibility and colour columns keep their narrow natural width.
                    if (!(col is VisibilityColumn) && !(col is ColorColumn)) dataGridColumn.MinWidth = 30;

                    // Relations to Rhino objects hold object ids and are not edited by typing.
                    if (col is ClassColumn classCol && lmDataModelView.LmData.LamaTables.GetTable(classCol.TableId) is RhinoTable) dataGridColumn.IsReadOnly = true;
                    if (col is ObjectIDColumn) dataGridColumn.IsReadOnly = true;

                    if (col is ColorColumn) dataGridColumn.CellStyle = FindResource("ColorPickerCell") as Style;

                    rhinoCollDataGrid.Columns.Add(dataGridColumn);
                }

                rhinoCollDataGrid.CommitEdit();

                rhinoCollDataGrid.ItemsSource = rhinoCollTableModelView.RhinoCollTable?.DefaultView;
            }
            return rhinoCollDataGrid;

        }

        /// <summary>
        /// Builds the element row: a label in a star column of at least 100 px, a 10 px button
        /// column and a value column of GridColumnWidth. The combo box starts empty and disabled;
        /// SetElementComboBox enables it once there is a selection with element tables.
        /// </summary>
        private Grid CreateElementGrid()
        {
            Grid elementGrid = new Grid();
            elementGrid.Margin = new Thickness(10, 5, 10, 0);
            elementGrid.Height = 30;
            DockPanel.SetDock(elementGrid, Dock.Top);
            elementGrid.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 100, Width = new GridLength(1, GridUnitType.Star) });
            elementGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10) });
            elementGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(GridColumnWidth) });

            TextBlock setElementLabel = new TextBlock();
            setElementLabel.Text = "Element";
            setElementLabel.VerticalAlignment = VerticalAlignment.Center;
            elementGrid.Children.Add(setElementLabel);

            Button setElementButton = new Button();
            setElementButton.Style = Resources["BtnSetElement"] as Style;
            setElementButton.Content = new System.Windows.Shapes.Path() { Stroke = Brushes.LightGray };
            Grid.SetColumn(setElementButton, 1);
            elementGrid.Children.Add(setElementButton);

            ComboBox elementComboBox = new ComboBox();
            elementComboBox.Name = "ElementComboBox";
            elementComboBox.Style = Resources["ComboBoxElement"] as Style;
            elementComboBox.Text = "";
            elementComboBox.ItemsSource = null;
            elementComboBox.IsEnabled = false;
            elementComboBox.MaxWidth = GridColumnWidth;
            Grid.SetColumn(elementComboBox, 2);
            elementGrid.Children.Add(elementComboBox);

            return elementGrid;
        }

        /// <summary>
        /// Builds one grid row per extension column of the chosen element table in this category,
        /// holding a label, a small button and an editor. Each editor shows a summary of that
        /// column across all rows of the table, built with ComboBoxElement. Control names encode
        /// the column's ordinal, so handlers such as UpdateDataFromControl and
        /// BtnSet_MouseRightClick can map them back to the column. Editors for varying values get
        /// names starting with IsVaries, which UpdateDataFromControl uses to ignore a blank edit.
        /// </summary>
        private Expander CreateLamaCategoryExpander(LamaTable lmTable, LamaCategory category)
        {
            Expander expander = new Expander();
            expander.Header = category.Name;
            expander.Style = Resources["ExpanderLamaCategory"] as Style;


            Grid expanderGrid = new Grid();
            expanderGrid.Margin = new Thickness(10, 5, 10, 0);
            expanderGrid.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 100, Width = new GridLength(1, GridUnitType.Star) });
            expanderGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10) });
            expanderGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(GridColumnWidth) });

            List<ExtensionColumn> columns = (lmTable as RhinoElementTable).GetExtensionColumnsByCategory(category);

            foreach (ExtensionColumn col in columns)
            {
                // ToString turns DBNull into an empty string, so unset cells and empty cells count
                // as the same value. Example: ["3", "3"] shows 3, while ["3", ""] shows varies.
                List<string> valuesList = lmTable.Rows.Cast<DataRow>().Select(r => r[col].ToString()).ToList();
                ComboBoxElement comboBoxElement = new ComboBoxElement(valuesList);
                var indexColumn = col.Ordinal;

                // Leaf columns hold plain values. Bool columns get a True/False combo box unless
                // they hold multiple values; other leaf columns get a text box.
                if (col is LeafColumn leafColumn)
                {
                    var newRow = new RowDefinition();
                    newRow.Height = new GridLength(25);
                    expanderGrid.RowDefinitions.Add(newRow);
                    var rowIndex = expanderGrid.RowDefinitions.Count - 1;

                    if (leafColumn.LamaDataType == typeof(bool))
                    {

                        TextBlock label = new TextBlock();
                        label.Text = col.ColumnName;
                        label.VerticalAlignment = VerticalAlignment.Center;
                        Grid.SetColumn(label, 0);
                        Grid.SetRow(label, rowIndex);
                        expanderGrid.Children.Add(label);

                        Button button = new Button();
                        button.Name = NameParserExt.WriteName("Btn", indexColumn, NameParserExt.TypeEnum.Table);
                        button.Style = Resources["BtnSetAttribute"] as Style;
                        button.Content = new System.Windows.Shapes.Path() { Stroke = Brushes.LightGray };
                        Grid.SetColumn(button, 1);
                        Grid.SetRow(button, rowIndex);
                        expanderGrid.Children.Add(button);

                        // Multiple bool values are edited as a list, so a text box replaces the
                        // combo box.
                        if (col.IsMultiple)
                        {
                            TextBoxThatDoesntResizeWithText textBox = new TextBoxThatDoesntResizeWithText();
                            textBox.Name = NameParserExt.WriteName(comboBoxElement.IsVaries ? "IsVariesTextBox" : "TextBox", indexColumn, NameParserExt.TypeEnum.Table);
                            if (comboBoxElement.IsVaries)
                            {
                                textBox.Template = Resources["AttributeTextBoxTemplate"] as ControlTemplate;
                                textBox.Style = Resources["MultipleVariesTextBox"] as Style;
                            }
                            else
                            {
                                textBox.Style = Resources["MultipleTextBox"] as Style;
                            }
                            textBox.Text = comboBoxElement.Value;

                            Grid.SetColumn(textBox, 2);
                            Grid.SetRow(textBox, rowIndex);
                            expanderGrid.Children.Add(textBox);
                        }
                        else
                        {
                            ComboBox comboBox = new ComboBox();
                            comboBox.Name = NameParserExt.WriteName(comboBoxElement.IsVaries ? "IsVariesComboBox" : "ComboBox", indexColumn, NameParserExt.TypeEnum.Table);
                            comboBox.Style = Resources["ComboBoxAttribute"] as Style;

                            var boolCategories = new List<string>() { "True", "False" };
                            comboBox.ItemsSource = boolCategories;

                            // The combo box shows the text varies without a selected item. A
                            // single value is selected only when it is exactly True or False.
                            comboBox.Text = comboBoxElement.IsVaries ? "varies" : "";
                            if (!comboBoxElement.IsVaries)
                                if (boolCategories != null && boolCategories.Contains(comboBoxElement.Value))
                                    comboBox.SelectedItem = comboBoxElement.Value;

                            Grid.SetColumn(comboBox, 2);
                            Grid.SetRow(comboBox, rowIndex);
                            expanderGrid.Children.Add(comboBox);
                        }
                    }
                    else
                    {
                        TextBlock label = new TextBlock();
                        label.Text = col.ColumnName;
                        label.VerticalAlignment = VerticalAlignment.Center;
                        Grid.SetColumn(label, 0);
                        Grid.SetRow(label, rowIndex);
                        expanderGrid.Children.Add(label);

                        Button button = new Button();
                        button.Name = NameParserExt.WriteName("Button", indexColumn, NameParserExt.TypeEnum.Table);
                        button.Style = Resources["BtnSetAttribute"] as Style;
                        button.Content = new System.Windows.Shapes.Path() { Stroke = Brushes.LightGray };
                        Grid.SetColumn(button, 1);
                        Grid.SetRow(button, rowIndex);
                        expanderGrid.Children.Add(button);

                        TextBoxThatDoesntResizeWithText textBox = new TextBoxThatDoesntResizeWithText();
                        textBox.Name = NameParserExt.WriteName(comboBoxElement.IsVaries ? "IsVariesTextBox" : "TextBox", indexColumn, NameParserExt.TypeEnum.Attribute);
                        textBox.Style = (col.IsMultiple && !comboBoxElement.IsVaries) ? Resources["MultipleTextBox"] as Style : Resources["ValueTextBox"] as Style;
                        if (comboBoxElement.IsVaries)
                        {
                            textBox.Template = col.IsMultiple ? Resources["VariesReadOnlyTextBoxTemplate"] as ControlTemplate : Resources["VariesTextBoxTemplate"] as ControlTemplate;
                            textBox.Style = col.IsMultiple ? Resources["MultipleVariesTextBox"] as Style : Resources["ValueTextBox"] as Style;
                        }
                        else
                        {
                            textBox.Style = col.IsMultiple ? Resources["MultipleTextBox"] as Style : Resources["ValueTextBox"] as Style;
                        }
                        textBox.Text = comboBoxElement.Value;
                        Grid.SetColumn(textBox, 2);
                        Grid.SetRow(textBox, rowIndex);
                        expanderGrid.Children.Add(textBox);
                    }
                }

                // Class columns refer to another table by TableId, and the editor depends on that
                // table's kind. When the table cannot be found, the column gets no row at all.
                if (col is ClassColumn classCol)
                {
                    LamaTable relatedTable = lmDataModelView.LmData.LamaTables.GetTable(classCol.TableId);
                    if (relatedTable == null) continue;

                    var newRow = new RowDefinition();
                    newRow.Height = new GridLength(25);
                    expanderGrid.RowDefinitions.Add(newRow);
                    var rowIndex = expanderGrid.RowDefinitions.Count - 1;

                    // The three kind checks below are independent. A related table of none of
                    // these kinds still adds its 25 px row, which stays empty. A relation to an
                    // element table shows object ids in a text box styled for Rhino ids.
                    if (relatedTable is RhinoElementTable)
                    {
                        TextBlock label = new TextBlock();
                        label.Text = relatedTable.Name;
                        label.VerticalAlignment = VerticalAlignment.Center;
                        Grid.SetColumn(label, 0);
                        Grid.SetRow(label, rowIndex);
                        expanderGrid.Children.Add(label);

                        Button button = new Button();
                        button.Name = NameParserExt.WriteName("Button", indexColumn, NameParserExt.TypeEnum.Table);
                        button.Style = Resources["BtnSetRelation"] as Style;
                        button.Content = new System.Windows.Shapes.Path() { Stroke = Brushes.LightGray };
                        Grid.SetColumn(button, 1);
                        Grid.SetRow(button, rowIndex);
                        expanderGrid.Children.Add(button);

                        TextBoxThatDoesntResizeWithText textBox = new TextBoxThatDoesntResizeWithText();
                        textBox.Name = NameParserExt.WriteName(comboBoxElement.IsVaries ? "IsVariesTextBox" : "TextBox", indexColumn, NameParserExt.TypeEnum.Table);
                        if (comboBoxElement.IsVaries)
                        {
                            textBox.Template = col.IsMultiple ? Resources["VariesReadOnlyTextBoxTemplate"] as ControlTemplate : Resources["VariesTextBoxTemplate"] as ControlTemplate;
                            textBox.Style = col.IsMultiple ? Resources["MultipleVariesTextBox"] as Style : Resources["RhinoVariesTextBox"] as Style;
                        }
                        else
                        {
                            textBox.Style = col.IsMultiple ? Resources["MultipleTextBox"] as Style : Resources["RhinoTextBox"] as Style;
                        }
                        textBox.Text = comboBoxElement.Value;
                        Grid.SetColumn(textBox, 2);
                        Grid.SetRow(textBox, rowIndex);
                        expanderGrid.Children.Add(textBox);
                    }

                    // Dropdown and bool tables offer their rows' layer names as choices; multiple
                    // values fall back to a text box.
                    if (relatedTable is DropdownTable || relatedTable is BoolTable)
                    {
                        TextBlock label = new TextBlock();
                        label.Text = relatedTable.Name;
                        label.VerticalAlignment = VerticalAlignment.Center;
                        Grid.SetColumn(label, 0);
                        Grid.SetRow(label, rowIndex);
                        expanderGrid.Children.Add(label);

                        Button button = new Button();
                        button.Name = NameParserExt.WriteName("ButtonBox", indexColumn, NameParserExt.TypeEnum.Table);
                        button.Style = Resources["BtnSetAttribute"] as Style;
                        button.Content = new System.Windows.Shapes.Path() { Stroke = Brushes.LightGray };
                        Grid.SetColumn(button, 1);
                        Grid.SetRow(button, rowIndex);
                        expanderGrid.Children.Add(button);


                        if (col.IsMultiple)
                        {
                            TextBoxThatDoesntResizeWithText textBox = new TextBoxThatDoesntResizeWithText();
                            textBox.Name = NameParserExt.WriteName(comboBoxElement.IsVaries ? "IsVariesTextBox" : "TextBox", indexColumn, NameParserExt.TypeEnum.Table);
                            if (comboBoxElement.IsVaries)
                            {
                                textBox.Template = Resources["VariesReadOnlyTextBoxTemplate"] as ControlTemplate;
                                textBox.Style = Resources["MultipleVariesTextBox"] as Style;
                            }
                            else
                            {
                                textBox.Style = Resources["MultipleTextBox"] as Style;
                            }
                            textBox.Text = comboBoxElement.Value;

                            Grid.SetColumn(textBox, 2);
                            Grid.SetRow(textBox, rowIndex);
                            expanderGrid.Children.Add(textBox);
                        }
                        else
                        {
                            ComboBox comboBox = new ComboBox();
                            comboBox.Name = NameParserExt.WriteName(comboBoxElement.IsVaries ? "IsVariesComboBox" : "ComboBox", indexColumn, NameParserExt.TypeEnum.Table);
                            comboBox.Style = Resources["ComboBoxAttribute"] as Style;
                            comboBox.MaxWidth = GridColumnWidth;

                            // The items are the values of the related table's layer-name column,
                            // one per row.
                            LayerNameColumn nameColumn = (relatedTable as ILayerTable).GetLayerNameColumn();
                            List<string> layerNames = relatedTable.Rows.Cast<DataRow>().Select(r => r[nameColumn].ToString()).ToList();
                            comboBox.ItemsSource = layerNames;

                            comboBox.Text = comboBoxElement.IsVaries ? "varies" : "";
                            if (!comboBoxElement.IsVaries)
                                if (layerNames != null && layerNames.Contains(comboBoxElement.Value))
                                    comboBox.SelectedItem = comboBoxElement.Value;

                            Grid.SetColumn(comboBox, 2);
                            Grid.SetRow(comboBox, rowIndex);
                            expanderGrid.Children.Add(comboBox);
                        }
                    }

                    // Number and text tables are edited in a text box whose style and template
                    // follow the same IsMultiple and IsVaries rules as leaf columns.
                    if (relatedTable is NumberTable || relatedTable is TextTable)
                    {
                        TextBlock label = new TextBlock();
                        label.Text = relatedTable.Name;
                        label.VerticalAlignment = VerticalAlignment.Center;
                        Grid.SetColumn(label, 0);
                        Grid.SetRow(label, rowIndex);
                        expanderGrid.Children.Add(label);

                        Button button = new Button();
                        button.Name = NameParserExt.WriteName("Button", indexColumn, NameParserExt.TypeEnum.Table);
                        button.Style = Resources["BtnSetAttribute"] as Style;
                        button.Content = new System.Windows.Shapes.Path() { Stroke = Brushes.LightGray };
                        Grid.SetColumn(button, 1);
                        Grid.SetRow(button, rowIndex);
                        expanderGrid.Children.Add(button);


                        TextBoxThatDoesntResizeWithText textBox = new TextBoxThatDoesntResizeWithText();
                        textBox.Name = NameParserExt.WriteName(comboBoxElement.IsVaries ? "IsVariesTextBox" : "TextBox", indexColumn, NameParserExt.TypeEnum.Table);
                        if (comboBoxElement.IsVaries)
                        {
                            textBox.Template = col.IsMultiple ? Resources["VariesReadOnlyTextBoxTemplate"] as ControlTemplate : Resources["VariesTextBoxTemplate"] as ControlTemplate;
                            textBox.Style = col.IsMultiple ? Resources["MultipleVariesTextBox"] as Style : Resources["ValueTextBox"] as Style;
                        }
                        else
                        {
                            textBox.Style = col.IsMultiple ? Resources["MultipleTextBox"] as Style : Resources["ValueTextBox"] as Style;
                        }
                        textBox.Text = comboBoxElement.Value;
                        Grid.SetColumn(textBox, 2);
                        Grid.SetRow(textBox, rowIndex);
                        expanderGrid.Children.Add(textBox);
                    }
                }
            }

            expander.Content = expanderGrid;
            return expander;
        }


        /// <summary>
        /// Builds an expander listing the object ids that the first row of the active element table
        /// stores for the relation to relatedTable. It adds one row per non-empty id, plus a
        /// trailing empty row for a new id. Button and text box names carry the id's position in
        /// the list, and the trailing row carries the list's count. Example: ids [g1, empty, g2]
        /// give rows named with 0 and 2, and a trailing row named with 3.
        /// </summary>
        private Expander CreateRelatedElementExpander(LamaTable relatedTable)
        {
            Expander expander = new Expander();

            expander.Header = relatedTable.Name;
            expander.Style = Resources["ExpanderRelation"] as Style;


            List<Guid> relationGuids = null;
            var elementTable = GetActiveRhinoElementTable();
            if (elementTable.Rows != null && elementTable.Rows.Count > 0)
            {
                DataColumn classColumn = (elementTable as IClassTable).GetClassColumnByTable(relatedTable.Id);
                // Only the first row is read, so with several selected objects the expander shows
                // the first object's relations.
                string idList = elementTable.Rows[0][classColumn].ToString();
                if (!string.IsNullOrEmpty(idList)) relationGuids = DataHelpers.ToList<Guid>(idList);
            }

            Grid expanderGrid = new Grid();
            expanderGrid.Margin = new Thickness(10, 5, 0, 0);
            ColumnDefinition newCol = new ColumnDefinition();
            newCol.Width = new GridLength(1, GridUnitType.Star);
            expanderGrid.ColumnDefinitions.Add(newCol);
            ColumnDefinition newCol1 = new ColumnDefinition();
            newCol1.Width = new GridLength(10);
            expanderGrid.ColumnDefinitions.Add(newCol1);
            ColumnDefinition newCol2 = new ColumnDefinition();
            newCol2.Width = new GridLength(1, GridUnitType.Star);
            expanderGrid.ColumnDefinitions.Add(newCol2);


            if (relationGuids != null && relationGuids.Count > 0)
            {
                for (int i = 0; i < relationGuids.Count; i++)
                {
                    if (relationGuids[i] == Guid.Empty) continue;

                    var newRow = new RowDefinition();
                    newRow.Height = new GridLength(25);
                    expanderGrid.RowDefinitions.Add(newRow);
                    var rowIndex = expanderGrid.RowDefinitions.Count - 1;

                    Button button = new Button();
                    button.Name = NameParserExt.WriteName("Button", i, NameParserExt.TypeEnum.Table);
                    button.Style = Resources["BtnSetRelation"] as Style;
                    button.Content = new System.Windows.Shapes.Path() { Stroke = Brushes.LightGray };
                    Grid.SetColumn(button, 1);
                    Grid.SetRow(button, rowIndex);
                    expanderGrid.Children.Add(button);

                    TextBoxThatDoesntResizeWithText textBox = new TextBoxThatDoesntResizeWithText();
                    textBox.Name = NameParserExt.WriteName("TextBox", i, NameParserExt.TypeEnum.Table);
                    textBox.Style = Resources["RhinoTextBox"] as Style;
                    textBox.Text = relationGuids[i].ToString();
                    Grid.SetColumn(textBox, 2);
                    Grid.SetRow(textBox, rowIndex);
                    expanderGrid.Children.Add(textBox);
                }
            }

            var newRow2 = new RowDefinition();
            newRow2.Height = new GridLength(25);
            expanderGrid.RowDefinitions.Add(newRow2);

            Button button2 = new Button();
            // This is the count of stored ids, not of visible rows, so the trailing index follows
            // the last stored position even when empty ids were skipped.
            var index = relationGuids == null ? 0 : relationGuids.Count;
            button2.Name = NameParserExt.WriteName("Button", index, NameParserExt.TypeEnum.Table);
            button2.Style = Resources["BtnSetRelation"] as Style;
            button2.Content = new System.Windows.Shapes.Path() { Stroke = Brushes.LightGray };
            Grid.SetColumn(button2, 1);
            Grid.SetRow(button2, expanderGrid.RowDefinitions.Count - 1);
            expanderGrid.Children.Add(button2);

            TextBoxThatDoesntResizeWithText textBox2 = new TextBoxThatDoesntResizeWithText();
            textBox2.Name = NameParserExt.WriteName("TextBox", index, NameParserExt.TypeEnum.Table);
            textBox2.Style = Resources["RhinoTextBox"] as Style;
            textBox2.Text = "";
            Grid.SetColumn(textBox2, 2);
            Grid.SetRow(textBox2, expanderGrid.RowDefinitions.Count - 1);
            expanderGrid.Children.Add(textBox2);

            expander.Content = expanderGrid;
            return expander;
        }

        /// <summary>
        /// Writes the whole collection table to the Rhino objects when a text cell loses keyboard
        /// focus. Combo box cells are written by ComboBox_RhCollTable_SelectionChanged instead.
        /// </summary>
        private void DataGridCell_RhCollTable_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;

            var dataGridCell = sender as DataGridCell;
            if (dataGridCell != null)
            {
                if (dataGridCell.Content is TextBox) rhinoCollTableModelView.RhinoCollTable.WriteRhinoObjects();
            }
        }

        /// <summary>
        /// Double-clicking a cell in the object-id column zooms to that row's object. The grid's
        /// DisplayIndex and row index are used directly as the table's column and row indexes. They
        /// match only while columns are not reordered and the view is neither sorted nor filtered.
        /// </summary>
        private void DataGridCell_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null)
            {
                int columnIndex = cell.Column.DisplayIndex;
                DataColumn column = rhinoCollTableModelView.RhinoCollTable.Columns[columnIndex];
                if (column is ObjectIDColumn)
                {
                    DataGridRow row = WPFHelper.FindAncestor<DataGridRow>(cell);
                    int rowIndex = row.GetIndex();

                    DataRow dataRow = rhinoCollTableModelView.RhinoCollTable.Rows[rowIndex];
                    RhinoCollectionRow collRow = dataRow as RhinoCollectionRow;
                    if (collRow != null)
                    {
                        Guid id = collRow.GetRhinoObjectID();
                        RhinoObject rhObj = RhinoDoc.ActiveDoc.Objects.Find(id);
                        LayerManagerUI.Helpers.RhinoHelpers.ZoomToObject(rhObj);
                    }
                }
            }
        }

        /// <summary>
        /// Hover feedback for the collection grid. It re-enables the cells of the row hovered
        /// before, disables the extension cells this row's element type does not define, and
        /// highlights the row's object in Rhino. previousRowIndex remembers this row, so the next
        /// hover, or leaving the grid, can re-enable it.
        /// </summary>
        private void DataGridCell_MouseEnter(object sender, MouseEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null)
            {
                DataGridRow row = WPFHelper.FindAncestor<DataGridRow>(cell);
                DataGrid dataGrid = WPFHelper.FindAncestor<DataGrid>(row);

                EnablePreviousRowCells(dataGrid);

                previousRowIndex = row.GetIndex();
                SetDisabledCells(dataGrid, previousRowIndex);

                DataRow dataRow = rhinoCollTableModelView.RhinoCollTable.Rows[previousRowIndex];
                RhinoCollectionRow collRow = dataRow as RhinoCollectionRow;
                if (collRow != null)
                {
                    Guid id = collRow.GetRhinoObjectID();
                    RhinoObject rhObj = RhinoDoc.ActiveDoc.Objects.Find(id);
                    LayerManagerUI.Helpers.RhinoHelpers.HighlightObject(rhObj);
                }
            }
        }

        /// <summary>
        /// Leaving the grid re-enables the last hovered row and moves the highlight from the
        /// hovered object back to the current selection.
        /// </summary>
        private void DataGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                EnablePreviousRowCells(dataGrid);
                HighlightSelectedObjs();
            }
        }

        private void EnablePreviousRowCells(DataGrid dataGrid)
        {
            // Nothing happens until a row has been hovered.
            if (previousRowIndex > -1) SetEnabledCells(dataGrid, previousRowIndex);
        }

        private void HighlightSelectedObjs()
        {
            // Get selected objects to highlight them again
            ObjRef[] selectedObjRefs = LayerManager.Helpers.RhinoHelpers.GetSelectedObjRefs();
            LayerManagerUI.Helpers.RhinoHelpers.HighlightObject(selectedObjRefs);
        }

        /// <summary>
        /// Edits a multiple-value cell through the SetItems dialog. The column is found by header
        /// text and must be an extension column with IsMultiple. The stored string is split into
        /// items. The dialog gets the target dropdown table's options, the bool options, or none,
        /// plus flags for dropdown and Rhino-object targets. On OK the items are joined back into
        /// the cell and, for a RhinoTable, written to the Rhino objects. The grid row index is used
        /// as the table row index.
        /// </summary>
        private void DataGridCellMultiple_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null)
            {
                LamaTable lmTable = rhinoCollTableModelView.RhinoCollTable;
                IExtensionTable extensionTable = lmTable as IExtensionTable;
                if (extensionTable != null)
                {
                    string columnHeader = (string)cell.Column.Header;
                    if (string.IsNullOrEmpty(columnHeader)) return;

                    ExtensionColumn column = extensionTable.GetExtensionColumn(columnHeader);
                    if (column == null || !column.IsMultiple) return;

                    DataGridRow row = WPFHelper.FindAncestor<DataGridRow>(cell);
                    int rowIndex = row.GetIndex();

                    string text = lmTable.Rows[rowIndex][column].ToString();

                    var items = DataHelpers.ToList<string>(text);

                    ObservableCollection<object> options = null;

                    ClassColumn classColumn = column as ClassColumn;
                    if (classColumn != null && rhinoCollTableModelView.LmData.LamaTables.GetTable(classColumn.TableId) is DropdownTable)
                    {
                        TableBinding tableBinding = rhinoCollTableModelView.DropDownBindingList.GetBinding(classColumn.TableId);
                        options = tableBinding.dynamicList;
                    }

                    LeafColumn leafColumn = column as LeafColumn;
                    if (leafColumn != null && leafColumn.LamaDataType == typeof(bool))
                    {
                        options = rhinoCollTableModelView.DropDownBindingList.BoolOptions;
                    }

                    bool isRhinoObjectTable = false;
                    bool isDropdownTable = false;
                    var classCol = column as ClassColumn;
                    if (classCol != null)
                    {
                        var classTable = rhinoCollTableModelView.LmData.LamaTables.GetTable(classCol.TableId);
                        isRhinoObjectTable = classTable is RhinoElementTable;
                        isDropdownTable = classTable is DropdownTable;
                    }
                    SetItems setItemsDialog = new SetItems(items, column.LamaDataType, options, isDropdownTable, isRhinoObjectTable);

                    setItemsDialog.ShowDialog();
                    if (setItemsDialog.DialogResult == true)
                    {
                        // A null result list stores an empty string, which clears the cell.
                        string concatText = setItemsDialog.newValueList == null ? "" : DataHelpers.ConcatToString(setItemsDialog.newValueList);

                        lmTable.Rows[rowIndex][column] = concatText;

                        RhinoTable rhinoTable = extensionTable as RhinoTable;
                        if (rhinoTable != null) rhinoTable.WriteRhinoObjects();
                    }
                }
            }
        }

        /// <summary>
        /// For every row, disables the extension cells that the row's element type does not define,
        /// or all extension cells when the row's element name matches no table. Each cell handled
        /// in the second case is reported on the Rhino command line. A cell that GetCell cannot
        /// find is reported instead of disabled.
        /// </summary>
        private void SetDisabledCells(DataGrid dataGrid)
        {
            if (rhinoCollTableModelView.RhinoCollTable == null || rhinoCollTableModelView.RhinoCollTable.Rows.Count == 0) return;

            for (int i = 0; i < rhinoCollTableModelView.RhinoCollTable.Rows.Count; i++)
            {
                var row = rhinoCollTableModelView.RhinoCollTable.Rows[i] as RhinoCollectionRow;
                if (row != null)
                {
                    string elementName = row.GetElementName();
                    LamaTable table = lmDataModelView.LmData.LamaTables.GetTable(elementName);

                    if (table == null)
                    {
                        for (int j = 0; j < rhinoCollTableModelView.RhinoCollTable.Columns.Count; j++)
                        {
                            DataColumn col = rhinoCollTableModelView.RhinoCollTable.Columns[j];
                            if (col is ExtensionColumn)
                            {
                                var cell = WPFHelper.GetCell(dataGrid, i, j);
                                cell.IsEnabled = false;
                            }
                        }
                    }

                    var extTable = table as IExtensionTable;
                    if (extTable != null)
                    {
                        var extensionNames = extTable.GetExtensionColumns()?.Select(c => c.ColumnName).ToList();

                        for (int j = 0; j < rhinoCollTableModelView.RhinoCollTable.Columns.Count; j++)
                        {
                            DataColumn col = rhinoCollTableModelView.RhinoCollTable.Columns[j];
                            ExtensionColumn extCol = col as ExtensionColumn;
                            if (extCol != null)
                            {
                                if (!extensionNames.Contains(extCol.ColumnName))
                                {
                                    Rhino.RhinoApp.Write(elementName + ": " + i.ToString() + " " + extCol.ColumnName + ": " + j.ToString());
                                    var cell = WPFHelper.GetCell(dataGrid, i, j);

                                    if (cell != null)
                                    {
                                        cell.IsEnabled = false;
                                        Rhino.RhinoApp.WriteLine(" -> Disabled");
                                    }
                                    else
                                    {
                                        Rhino.RhinoApp.WriteLine(" -> Cell not found");
                                    }
                                }
                            }
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Single-row version used on hover. It applies the same disabling rules without reporting,
        /// and only when the index is valid for both the table rows and the grid items.
        /// </summary>
        private void SetDisabledCells(DataGrid dataGrid, int dataGridRowIndex)
        {
            if (rhinoCollTableModelView.RhinoCollTable == null || rhinoCollTableModelView.RhinoCollTable.Rows.Count == 0) return;
            if (dataGrid == null) return;
            if (dataGridRowIndex < 0) return;

            int i = dataGridRowIndex;
            if (rhinoCollTableModelView.RhinoCollTable.Rows.Count > i && dataGrid.Items.Count > i)
            {
                var row = rhinoCollTableModelView.RhinoCollTable.Rows[i] as RhinoCollectionRow;
                if (row != null)
                {
                    string elementName = row.GetElementName();
                    LamaTable table = lmDataModelView.LmData.LamaTables.GetTable(elementName);

                    if (table == null)
                    {
                        for (int j = 0; j < rhinoCollTableModelView.RhinoCollTable.Columns.Count; j++)
                        {
                            DataColumn col = rhinoCollTableModelView.RhinoCollTable.Columns[j];
                            if (col is ExtensionColumn)
                            {
                                var cell = WPFHelper.GetCell(dataGrid, i, j);
                                cell.IsEnabled = false;
                            }
                        }
                    }

                    var extTable = table as IExtensionTable;
                    if (extTable != null)
                    {
                        var extensionNames = extTable.GetExtensionColumns()?.Select(c => c.ColumnName).ToList();

                        for (int j = 0; j < rhinoCollTableModelView.RhinoCollTable.Columns.Count; j++)
                        {
                            DataColumn col = rhinoCollTableModelView.RhinoCollTable.Columns[j];
                            ExtensionColumn extCol = col as ExtensionColumn;
                            if (extCol != null)
                            {
                                if (!extensionNames.Contains(extCol.ColumnName))
                                {
                                    var cell = WPFHelper.GetCell(dataGrid, i, j);
                                    if (cell != null) cell.IsEnabled = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-enables every extension cell of one row, undoing SetDisabledCells for that row. It
        /// uses the same index checks and skips cells that cannot be found.
        /// </summary>
        private void SetEnabledCells(DataGrid dataGrid, int dataGridRowIndex)
        {
            if (rhinoCollTableModelView.RhinoCollTable == null || rhinoCollTableModelView.RhinoCollTable.Rows.Count == 0) return;
            if (dataGrid == null) return;
            if (dataGridRowIndex < 0) return;

            int i = dataGridRowIndex;
            if (rhinoCollTableModelView.RhinoCollTable.Rows.Count > i && dataGrid.Items.Count > i)
            {
                for (int j = 0; j < rhinoCollTableModelView.RhinoCollTable.Columns.Count; j++)
                {
                    DataColumn col = rhinoCollTableModelView.RhinoCollTable.Columns[j];
                    ExtensionColumn extCol = col as ExtensionColumn;
                    if (extCol != null)
                    {
                        var cell = WPFHelper.GetCell(dataGrid, i, j);
                        if (cell != null) cell.IsEnabled = true;
                    }
                }
            }
        }

        #region Click Methods

        /// <summary>
        /// Right-clicking the element button unassigns the element. Relations involving the active
        /// element table are removed, RemoveElement is called for each of its Rhino objects, and
        /// the panel is rebuilt from the selection. The rebuild runs even when there is no active
        /// element table.
        /// </summary>
        private void BtnSetElement_MouseRightClick(object sender, MouseButtonEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                LamaTable lmTable = GetActiveRhinoElementTable();
                if (lmTable == null) return;

                LamaHelpers.RemoveRelations(lmDataModelView.LmData, (RhinoTable)lmTable);

                List<RhinoObject> objects = ((RhinoTable)lmTable).GetRhinoObjects();
                if (objects != null) objects.ForEach(r => LayerManager.Helpers.RhinoHelpers.RemoveElement(r));
            }
            InitAttributesPanel();
        }

        /// <summary>
        /// Acts only for a class column that points to a RhinoElementTable, and only with LeftCtrl
        /// held. It prompts for one Rhino object, checks that the object's element id equals the
        /// column's TableId, then stores the picked object's id in that column of every row of the
        /// active element table. onSelection stays false during the pick so the selection changes
        /// do not rebuild the panel. Any other click only restores the selection.
        /// </summary>
        private void BtnSetAttribute_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                ObjRef[] selectedObjRefs = LayerManager.Helpers.RhinoHelpers.GetSelectedObjRefs();

                onSelection = false;

                LamaTable elementTable = GetActiveRhinoElementTable();
                if (elementTable == null)
                {
                    onSelection = true;
                    return;
                }

                // The button's name carries the column ordinal written by
                // CreateLamaCategoryExpander.
                int columnIndex = NameParserExt.GetIndex(button.Name);
                DataColumn column = elementTable.Columns[columnIndex];        // Column by button index

                ClassColumn classCol = column as ClassColumn;
                if (classCol != null)
                {
                    var selectedTable = lmDataModelView.LmData.LamaTables.GetTable(classCol.TableId);

                    bool isCtrlKeyDown = Keyboard.IsKeyDown(Key.LeftCtrl);
                    bool isRhinoTable = selectedTable is RhinoElementTable;
                    if (isCtrlKeyDown && isRhinoTable)
                    {
                        GetObject getObj = new GetObject();
                        getObj.SetCommandPrompt(string.Format("Select " + "Element" + ""));
                        // Preselection is disabled, so the prompt waits for a new pick instead of
                        // taking the objects already selected.
                        getObj.EnablePreSelect(false, true);
                        getObj.Get();

                        if (getObj.CommandResult() == Rhino.Commands.Result.Success)
                        {
                            ObjRef objRef = getObj.Object(0);
                            if (objRef == null) return;

                            // if object is not assignable to selected conditionSetting
                            if (LayerManager.Helpers.RhinoHelpers.GetElementId(objRef.Object()) != classCol.TableId)
                            {
                                // An object of another element type leaves the data unchanged.
                                RhinoApp.WriteLine("Selected object is not a " + selectedTable.Name + ".");

                                onSelection = true;
                                return;
                            }

                            // Change conditionSetting of selected object(-s) to selected set!
                            string objRefString = objRef.ObjectId.ToString();

                            // The same object id goes into every row of the active element table.
                            foreach (DataRow row in elementTable.Rows)
                            {
                                LamaRow lamaRow = row as LamaRow;
                                if (lamaRow != null) lamaRow.SetValue(column.ColumnName, objRefString, true);
                            }

                            // changes to table
                            lmDataModelView.LmData.WriteRhinoObjects();
                        }
                    }
                }

                onSelection = true;
                // Reselects the objects that were selected before the pick.
                RhinoDoc.ActiveDoc.Objects.Select(selectedObjRefs);
            }
        }

        /// <summary>
        /// Right-clicking an attribute button clears that column to an empty string in every row of
        /// the active element table, writes the change to the Rhino objects and rebuilds the panel.
        /// When the column is not an extension column, nothing is cleared but the panel is still
        /// rebuilt.
        /// </summary>
        private void BtnSet_MouseRightClick(object sender, MouseButtonEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                int buttonIndex = NameParserExt.GetIndex(button.Name);
                LamaTable elementTable = GetActiveRhinoElementTable();

                string value = "";

                ExtensionColumn extCol = elementTable.Columns[buttonIndex] as ExtensionColumn;
                if (extCol != null)
                {
                    foreach (DataRow row in elementTable.Rows) row[extCol] = value;

                    // changes to table
                    lmDataModelView.LmData.WriteRhinoObjects();
                }

                InitAttributesPanel();
            }
        }

        #endregion

        #region xaml Events

        /// <summary>
        /// Edits a multiple-value attribute of the vertical layout through the SetItems dialog.
        /// Options are chosen as in the grid version, but from lmDataModelView's bindings. On OK
        /// the joined list is put into the text box and written through UpdateDataFromControl, so
        /// it reaches only the rows of the currently selected objects.
        /// </summary>
        private void MultipleTextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TextBox multipleTextBox = sender as TextBox;
            if (multipleTextBox != null)
            {
                var items = DataHelpers.ToList<string>(multipleTextBox.Text);
                int index = NameParserExt.GetIndex(multipleTextBox.Name);
                if (index == -1) return;

                var rhinoTable = GetActiveRhinoElementTable();
                if (rhinoTable == null) return;

                DataColumn column = rhinoTable.Columns[index];

                ExtensionColumn extCol = column as ExtensionColumn;
                if (extCol != null)
                {
                    ObservableCollection<object> options = null;

                    ClassColumn classColumn = column as ClassColumn;
                    if (classColumn != null && lmDataModelView.LmData.LamaTables.GetTable(classColumn.TableId) is DropdownTable)
                    {
                        TableBinding tableBinding = lmDataModelView.DropDownBindingList.GetBinding(classColumn.TableId);
                        if (tableBinding != null) options = tableBinding.dynamicList;
                    }

                    LeafColumn leafColumn = column as LeafColumn;
                    if (leafColumn != null && leafColumn.LamaDataType == typeof(bool))
                    {
                        options = lmDataModelView.DropDownBindingList.BoolOptions;
                    }

                    bool isRhinoObjectTable = false;
                    bool isDropdownTable = false;
                    var classCol = column as ClassColumn;
                    if (classCol != null)
                    {
                        var classTable = lmDataModelView.LmData.LamaTables.GetTable(classCol.TableId);
                        isRhinoObjectTable = classTable is RhinoElementTable;
                        isDropdownTable = classTable is DropdownTable;
                    }
                    SetItems setItemsDialog = new SetItems(items, extCol.LamaDataType, options, isDropdownTable, isRhinoObjectTable);

                    setItemsDialog.ShowDialog();
                    if (setItemsDialog.DialogResult == true)
                    {
                        multipleTextBox.Text = setItemsDialog.newValueList == null ? "" : DataHelpers.ConcatToString(setItemsDialog.newValueList);
                        UpdateDataFromControl(multipleTextBox);
                    }
                }
            }
        }

        /// <summary>
        /// Hovering a text box of object ids highlights those objects in Rhino. Empty GUIDs are
        /// skipped, and nothing happens if no id is found in the text.
        /// </summary>
        private void RhinoTextBox_MouseEnter(object sender, MouseEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                List<Guid> ids = DataHelpers.ToList<Guid>(textBox.Text);
                if (ids == null || ids.Count == 0) return;

                List<ObjRef> objs = new List<ObjRef>();
                foreach (Guid id in ids)
                {
                    if (id == Guid.Empty) continue;

                    ObjRef objRef = new ObjRef(RhinoDoc.ActiveDoc, id);
                    if (objRef != null) objs.Add(objRef);
                }

                if (objs.Count > 0) LayerManagerUI.Helpers.RhinoHelpers.HighlightObject(objs.ToArray());
            }
        }

        /// <summary>
        /// Moves the highlight back to the current selection; with nothing selected, the highlight
        /// is left as it is.
        /// </summary>
        private void RhinoTextBox_MouseLeave(object sender, MouseEventArgs e)
        {
            ObjRef[] selectedObjRefs = LayerManager.Helpers.RhinoHelpers.GetSelectedObjRefs();
            if (selectedObjRefs == null || selectedObjRefs.Length == 0) return;

            LayerManagerUI.Helpers.RhinoHelpers.HighlightObject(selectedObjRefs);
        }

        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox valueTextbox = sender as TextBox;
            if (valueTextbox != null)
            {
                int index = NameParserExt.GetIndex(valueTextbox.Name);

                var rhinoTable = GetActiveRhinoElementTable();
                if (rhinoTable == null) return;
            }
        }

        /// <summary>
        /// Return moves focus to the next control and then clears keyboard focus, so pressing
        /// Return ends the edit the same way as clicking elsewhere.
        /// </summary>
        private void ValueTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box != null)
            {
                if (e.Key == Key.Return)
                {
                    box.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    Keyboard.ClearFocus();
                }
            }
        }

        /// <summary>
        /// Blocks the space key in the boxes this handler is attached to.
        /// </summary>
        private void TextSpace_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space) e.Handled = true;
        }

        /// <summary>
        /// Filters typing in single-value attribute text boxes by the column's data type. Typed
        /// text that matches the type's regex is rejected. Input is also rejected when the box text
        /// with the typed text appended fails the type's validation rule under the invariant
        /// culture. The candidate is always built by appending at the end, whatever the caret
        /// position. Multiple-value columns are not filtered.
        /// </summary>
        private void ValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box != null)
            {
                string valueText = box.Text + e.Text;

                int index = NameParserExt.GetIndex(box.Name);
                if (index == -1) return;

                var rhinoTable = GetActiveRhinoElementTable();
                if (rhinoTable == null) return;

                DataColumn column = rhinoTable.Columns[index];

                ExtensionColumn extCol = column as ExtensionColumn;
                if (extCol != null)
                {
                    if (!extCol.IsMultiple)
                    {
                        Regex regex = WPFHelper.GetRegexFromType(extCol.LamaDataType);
                        if (regex != null) e.Handled = regex.IsMatch(e.Text);

                        var validationRule = WPFHelper.GetValidationRuleFromType(extCol.LamaDataType);
                        var result = validationRule.Validate(valueText, System.Globalization.CultureInfo.InvariantCulture);
                        if (!result.IsValid) e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same typing filter to cells of the collection grid. The column is found by
        /// matching the cell's header text against the collection table's column names.
        /// </summary>
        private void DataGridCell_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell != null)
            {
                var valueTextbox = WPFHelper.FindChild<TextBox>(cell);
                if (valueTextbox == null) return;

                string valueText = valueTextbox.Text + e.Text;

                DataColumn column = rhinoCollTableModelView.RhinoCollTable.Columns.Cast<DataColumn>().Where(c => c.ColumnName == cell.Column.Header.ToString()).FirstOrDefault();

                ExtensionColumn extCol = column as ExtensionColumn;
                if (extCol != null)
                {
                    if (!extCol.IsMultiple)
                    {
                        Regex regex = WPFHelper.GetRegexFromType(extCol.LamaDataType);
                        if (regex != null) e.Handled = regex.IsMatch(e.Text);

                        var validationRule = WPFHelper.GetValidationRuleFromType(extCol.LamaDataType);
                        var result = validationRule.Validate(valueText, System.Globalization.CultureInfo.InvariantCulture);
                        if (!result.IsValid) e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Cleared while InitAttributesPanelDelayed waits, so further selection events during the
        /// wait are dropped. RhinoDoc_DeselectAllObjects also returns while it is cleared.
        /// </summary>
        private bool allowSetPanel = true;

        /// <summary>
        /// Focusing an attribute control selects, in the layer combo box, the layer table whose
        /// name equals the control's column name, or the first table when none matches.
        /// </summary>
        private void Control_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;

            var control = sender as Control;
            if (control != null)
            {
                int index = NameParserExt.GetIndex(control.Name);
                LamaTable table = GetActiveRhinoElementTable();
                DataColumn column = table.Columns[index];
                RaiseComboBoxLayers_SelectionChanged(column.ColumnName);
            }
        }

        /// <summary>
        /// Same as Control_GotFocus but on mouse down, so the layer table also follows a click on a
        /// combo box.
        /// </summary>
        private void ComboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var control = sender as Control;
            if (control != null)
            {
                int index = NameParserExt.GetIndex(control.Name);
                LamaTable table = GetActiveRhinoElementTable();
                DataColumn column = table.Columns[index];
                RaiseComboBoxLayers_SelectionChanged(column.ColumnName);
            }
        }

        /// <summary>
        /// Selection changes in attribute combo boxes are committed immediately.
        /// </summary>
        private void ComboBox_Attribute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;

            Control control = sender as Control;
            if (control != null) UpdateDataFromControl(control);
        }

        /// <summary>
        /// Text box attributes are committed when the box loses keyboard focus.
        /// </summary>
        private void TextBox_Attribute_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;

            Control control = sender as Control;
            if (control != null) UpdateDataFromControl(control);
        }

        /// <summary>
        /// Writes a control's value into the column named by the control, in the row of each
        /// selected object in the active element table, then pushes the data to the Rhino objects.
        /// A blank value from a control marked IsVaries is ignored, so leaving a varies box empty
        /// keeps each object's own value. Example: typing 12 into an IsVariesTextBox for column 7
        /// sets column 7 to 12 for all selected objects, while leaving it blank changes nothing.
        /// Selected objects without a row in the table are skipped.
        /// </summary>
        private void UpdateDataFromControl(Control control)
        {
            string controlName = NameParserExt.GetName(control.Name);
            if (string.IsNullOrEmpty(controlName)) return;

            bool IsVaries = controlName.Contains("IsVaries");


            string value = "";

            var textBox = control as TextBox;
            if (textBox != null) value = textBox.Text;

            var comboBox = control as ComboBox;
            if (comboBox != null) value = (string)comboBox.SelectedItem;

            if (string.IsNullOrWhiteSpace(value) && IsVaries) return;

            int index = NameParserExt.GetIndex(control.Name);
            if (index == -1) return;

            var rhinoTable = GetActiveRhinoElementTable();
            if (rhinoTable == null) return;

            var objRefs = LayerManager.Helpers.RhinoHelpers.GetSelectedObjRefs();
            foreach (var objRef in objRefs)
            {
                DataRow rhinoRow = rhinoTable.GetRowByObjectID(objRef.ObjectId);
                if (rhinoRow == null) continue;

                rhinoRow[index] = value.ToString();
            }

            // changes to table
            lmDataModelView.LmData.WriteRhinoObjects();
        }

        /// <summary>
        /// Commits a combo box change made in the collection grid. The table is written only when
        /// the chosen item differs from previousElementName. A change in the element-name column
        /// also rebuilds the attribute panel, because the row's element type has changed.
        /// </summary>
        private void ComboBox_RhCollTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;

            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                // previousElementName is set on cell focus. Only a real change of the element
                // name writes and rebuilds the panel.
                if (previousElementName != comboBox.SelectedItem.ToString())
                {
                    RhinoCollectionTable rhinoCollTable = rhinoCollTableModelView.RhinoCollTable;
                    rhinoCollTable.WriteRhinoObjects();

                    DataGridCell cell = WPFHelper.FindAncestor<DataGridCell>(comboBox);
                    if (cell == null) return;

                    int columnIndex = cell.Column.DisplayIndex;
                    if (rhinoCollTable.Columns[columnIndex] is ElementNameColumn) InitAttributesPanel();

                    // Reset so that a further change made without refocusing the cell is written
                    // too.
                    previousElementName = "";
                }
            }
        }

        #region InComplete

        /// <summary>
        /// Focusing a grid cell in an extension column selects the layer table of the same name in
        /// the layer combo box. Focusing a cell in the element-name column records the current name
        /// for ComboBox_RhCollTable_SelectionChanged.
        /// </summary>
        private void DataGridCell_GotFocus(object sender, RoutedEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell != null)
            {
                int columnIndex = cell.Column.DisplayIndex;
                DataColumn column = rhinoCollTableModelView.RhinoCollTable.Columns[columnIndex];
                if (column is ExtensionColumn)
                {
                    string columnName = column.ColumnName;
                    if (ComboBoxLayer.Items.Contains(columnName)) ComboBoxLayer.SelectedItem = columnName;
                }

                if (column is ElementNameColumn)
                {
                    var row = DataGridRow.GetRowContainingElement(cell);
                    if (row == null) return;

                    var rowIndex = row.GetIndex();
                    var currentElement = rhinoCollTableModelView.RhinoCollTable.Rows[rowIndex][column];
                    previousElementName = DataHelpers.ConvertToString(currentElement);
                }
            }
        }

        private void ComboBox_RhCollTable_GotFocus(object sender, RoutedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
            }
        }

        #endregion


        #endregion

        #endregion

        #region LayerPanel

        /// <summary>
        /// Clicking the panel background clears keyboard focus, which ends any pending text edit.
        /// </summary>
        private void LayerManagerPanel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Keyboard.ClearFocus();
        }

        #region UI methods

        /// <summary>
        /// Resolves previousElement.Value by table name. Returns null when no selection summary
        /// exists yet or when the name matches no RhinoElementTable. A varying or element-less
        /// selection has an empty Value.
        /// </summary>
        private RhinoElementTable GetActiveRhinoElementTable()
        {
            if (previousElement == null) return null;

            return lmDataModelView.LmData.LamaTables.GetTable(previousElement.Value) as RhinoElementTable;
        }

        #endregion

        #region Relatable

        /// <summary>
        /// Enables the responsive-modelling check box once tables exist; nothing here disables it
        /// again.
        /// </summary>
        private void SetCheckBoxResponsiveModelling()
        {
            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;

            checkBox_ResponsiveModelling.IsEnabled = true;
        }

        private void checkBox_ResponsiveModelling_Changed(object sender, RoutedEventArgs e)
        {
            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;
        }

        #endregion

        #region Layer Updating

        /// <summary>
        /// Rebuilds the layer grid whenever the layer combo box selects a table. The intermediate
        /// -1 selection set by RaiseComboBoxLayers_SelectionChanged finds no table and does
        /// nothing.
        /// </summary>
        private void ComboBox_DataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            LamaTable lmTable = GetActiveLayerTable();
            if (lmTable == null) return;

            UpdateLayerDataGrid(lmTable);
        }

        private void RaiseComboBox_Layers_SelectionChanged(int index)
        {
            ComboBoxLayer.SelectedIndex = -1;
            if (index == -1 && ComboBoxLayer.Items.Count > 0) index = 0;
            ComboBoxLayer.SelectedIndex = index;
        }

        /// <summary>
        /// Selects a layer table by name and forces the grid to rebuild. Passing through -1 first
        /// makes the final assignment a real change even when the same item was selected, so
        /// ComboBox_DataGrid_SelectionChanged runs. Example: with items [Elements, Walls], "Walls"
        /// selects index 1 and "Doors" falls back to index 0. With no items nothing is selected and
        /// the grid stays empty.
        /// </summary>
        private void RaiseComboBoxLayers_SelectionChanged(string itemName)
        {
            LayerDataGrid.ItemsSource = null;

            ComboBoxLayer.SelectedIndex = -1;

            if (ComboBoxLayer.Items.Contains(itemName)) ComboBoxLayer.SelectedItem = itemName;
            if (ComboBoxLayer.SelectedIndex == -1 && ComboBoxLayer.Items.Count > 0) ComboBoxLayer.SelectedIndex = 0;
        }

        /// <summary>
        /// Lists the element table first, followed by the names of the active layer tables;
        /// inactive layer tables are left out. Example: element table Elements, active layer table
        /// A and inactive B give [Elements, A]. Without tables, the combo box stays empty and
        /// disabled.
        /// </summary>
        private void SetLayerComboBoxItemsSource()
        {
            ComboBoxLayer.ItemsSource = null;
            ComboBoxLayer.IsEnabled = false;

            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;

            List<string> layerTableNames = lmDataModelView.LmData.LamaTables.LayerTables().Where(l => l.IsActive).Select(i => i.Name).ToList();
            if (lmDataModelView.LmData.LamaTables != null) layerTableNames.Insert(0, lmDataModelView.LmData.LamaTables.Elementtable.Name);

            if (layerTableNames != null && layerTableNames.Count > 0)
            {
                ComboBoxLayer.ItemsSource = layerTableNames;
                ComboBoxLayer.IsEnabled = true;
            }
        }

        /// <summary>
        /// Maps the combo box selection back to a table. The element table's name resolves to
        /// Elementtable directly, and every other name goes through GetTable.
        /// </summary>
        private LamaTable GetActiveLayerTable()
        {
            if (ComboBoxLayer.Items == null || ComboBoxLayer.Items.Count == 0) return null;
            if (ComboBoxLayer.SelectedItem == null) return null;
            if (ComboBoxLayer.SelectedItem.ToString() == lmDataModelView.LmData.LamaTables.Elementtable.Name) return lmDataModelView.LmData.LamaTables.Elementtable;
            return lmDataModelView.LmData.LamaTables.GetTable(ComboBoxLayer.SelectedItem.ToString());
        }

        /// <summary>
        /// Rebuilds the layer grid's columns for the chosen table. Layer tables skip the object-id
        /// column, and inactive tables lose their visibility and colour columns. Visibility shows
        /// as a check box under a bulb image, value columns get an image header and commit on lost
        /// focus, and other columns are text. Everything except visibility and colour is read-only,
        /// and colour cells use the colour picker style.
        /// </summary>
        private void UpdateLayerDataGrid(LamaTable lmTable)
        {
            LayerDataGrid.ItemsSource = null;
            LayerDataGrid.Columns.Clear();

            if (lmTable != null)
            {
                foreach (DataColumn col in lmTable.Columns)
                {
                    string columnHeader = col.ColumnName;

                    // Prevent object id column for rhino collection
                    if (lmTable is LayerTable && col is ObjectIDColumn) continue;

                    if (!lmTable.IsActive && ((col is VisibilityColumn) || (col is ColorColumn))) continue;

                    DataGridColumn dataGridColumn = null;

                    if (col is VisibilityColumn)
                    {
                        Image img = new Image();
                        // Pack URI of the bulb image built into the LayerManagerUI assembly.
                        img.Source = new BitmapImage(new System.Uri("pack://application:,,,/LayerManagerUI;component/Images/LayerBulb.png", UriKind.RelativeOrAbsolute));
                        img.Stretch = Stretch.None;
                        img.HorizontalAlignment = HorizontalAlignment.Center;

                        dataGridColumn = new DataGridTemplateColumn() { Header = img };

                        (dataGridColumn as DataGridTemplateColumn).CellTemplate = Resources["VisibilityCheckBoxDataTemplate"] as DataTemplate;
                    }
                    else if (col is ValueColumn valueCol)
                    {
                        Binding rhinoCollValueBinding = new Binding(columnHeader) { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
                        Image img = WPFHelper.GetImageByValueColumn(valueCol);
                        dataGridColumn = new DataGridTextColumn() { Header = img, Binding = rhinoCollValueBinding };
                    }
                    else
                    {
                        Binding columnBinding = new Binding(columnHeader);
                        columnBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                        dataGridColumn = new DataGridTextColumn() { Header = columnHeader, Binding = columnBinding };
                    }

                    if (!(col is VisibilityColumn) && !(col is ColorColumn)) dataGridColumn.MinWidth = 30;
                    if (!(col is VisibilityColumn) && !(col is ColorColumn)) dataGridColumn.IsReadOnly = true;

                    if (col is ColorColumn) dataGridColumn.CellStyle = Resources["ColorPickerCell"] as Style;

                    LayerDataGrid.Columns.Add(dataGridColumn);
                }

                LayerDataGrid.ItemsSource = lmTable.DefaultView;
                LayerDataGrid.DataContext = lmTable.DefaultView;
            }
        }

        /// <summary>
        /// Writes one layer's visibility when its check box changes. The grid row index is used as
        /// the table row index, so rows are matched by position.
        /// </summary>
        private void VisibilityCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;

            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                DataGridRow row = DataGridRow.GetRowContainingElement(checkBox);
                if (row == null) return;

                int rowIndex = row.GetIndex();
                if (rowIndex == -1) return;

                var table = GetActiveLayerTable();
                if (table == null) return;

                LayerRow layerRow = table.Rows[rowIndex] as LayerRow;
                if (layerRow != null)
                {
                    // The bound IsVisible value has already been updated because of the binding's
                    // PropertyChanged trigger. Here it is written to the layer and the views are
                    // redrawn.
                    layerRow.WriteLayer(false);
                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
            }
        }

        /// <summary>
        /// Opens Rhino's colour dialog on the layer's current colour and stores the new colour on
        /// OK. The layer is written and the views redrawn in either case.
        /// </summary>
        private void SetColor_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;

            var cell = sender as DataGridCell;
            if (cell != null)
            {
                DataGridRow row = DataGridRow.GetRowContainingElement(cell);
                if (row == null) return;

                int rowIndex = row.GetIndex();
                if (rowIndex == -1) return;

                var table = GetActiveLayerTable();
                if (table == null) return;

                LayerRow layerRow = table.Rows[rowIndex] as LayerRow;
                if (layerRow != null)
                {
                    System.Drawing.Color col = layerRow.GetLayerColor();
                    if (Rhino.UI.Dialogs.ShowColorDialog(ref col)) layerRow.SetLayerColor(col);

                    layerRow.WriteLayer(false);
                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
            }
        }

        /// <summary>
        /// Shows the layers of the selected layer table, with LeftCtrl passed as showDefault. With
        /// nothing selected in Rhino, the whole document is read into the tables first and the
        /// element tables are emptied afterwards, so the panel's element data again matches the
        /// empty selection.
        /// </summary>
        private void BtnShowLayers_Click(object sender, RoutedEventArgs e)
        {
            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;
            if (ComboBoxLayer.SelectedItem == null) return;

            var selectedObjRefs = LayerManager.Helpers.RhinoHelpers.GetSelectedObjRefs();
            bool isRhinoCollection = selectedObjRefs == null || selectedObjRefs.Length == 0;
            if (isRhinoCollection) lmDataModelView.LmData.ReadRhinoObjects();

            LamaTable lmTable = GetActiveLayerTable();
            if (lmTable == null) return;

            ILayerTable layerTable = lmTable as ILayerTable;
            if (layerTable != null)
            {
                bool showDefault = Keyboard.IsKeyDown(Key.LeftCtrl);

                lmDataModelView.LmData.ShowLayer(layerTable, showDefault);

                Rhino.RhinoApp.WriteLine("Layers shown (" + lmTable.Name + " | default: " + showDefault + ")");
            }

            if (isRhinoCollection) ClearRhinoElementTables();

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Same as BtnShowLayers_Click, but for the single layer row selected in the grid. With no
        /// row selected in the grid, the method returns at that point.
        /// </summary>
        private void BtnShowLayers_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(lmDataModelView.LmData != null && lmDataModelView.LmData.LamaTables != null) || lmDataModelView.LmData.LamaTables.Count == 0) return;
            if (ComboBoxLayer.SelectedItem == null) return;

            var selectedObjRefs = LayerManager.Helpers.RhinoHelpers.GetSelectedObjRefs();
            bool isRhinoCollection = selectedObjRefs == null || selectedObjRefs.Length == 0;
            if (isRhinoCollection) lmDataModelView.LmData.ReadRhinoObjects();

            LamaTable lmTable = GetActiveLayerTable();
            if (lmTable == null) return;

            ILayerTable layerTable = lmTable as ILayerTable;
            if (layerTable != null)
            {
                var row = LayerDataGrid.SelectedItem;
                if (row == null) return;

                var index = LayerDataGrid.Items.IndexOf(row);
                // The grid position is used as the table row index.
                if (lmTable.Rows.Count > index
                    && lmTable.Rows[index] is LayerRow lmLayerRow)
                {
                    var showDefault = Keyboard.IsKeyDown(Key.LeftCtrl);

                    lmDataModelView.LmData.ShowLayer(lmLayerRow, showDefault);

                    Rhino.RhinoApp.WriteLine("Selected layer shown (" + lmTable.Name + " | " + lmLayerRow.GetLayerName() + " | default: " + showDefault + ")");
                }
            }

            if (isRhinoCollection) ClearRhinoElementTables();

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Opens the view manager on the live LamaData after taking a copy with Copy(true). On OK
        /// the attribute panel is rebuilt. On cancel the copy becomes the active LamaData, so
        /// changes made through the dialog are dropped. The model's CSV settings are found through
        /// the parsed base by the data's ModelId; without a base or model, the dialog is not
        /// opened.
        /// </summary>
        private void BtnOpenViewManager_Click(object sender, RoutedEventArgs e)
        {
            if (lmDataModelView.LmData == null) return;

            var tempLamaData = lmDataModelView.LmData.Copy(true);

            LamaMainParser parser = new LamaMainParser();
            LamaBase lamaBase = parser.ReadLamaBase();
            if (lamaBase == null) return;

            LamaModel activeLamaModel = lamaBase.GetModel(lmDataModelView.LmData.ModelId);
            if (activeLamaModel == null) return;

            CsvSettings tempCsvSetting = activeLamaModel.Settings.CsvSettings.Copy();

            Rhino.RhinoApp.WriteLine("Open ViewManager...");

            var viewManager = new ViewManager(lmDataModelView.LmData, activeLamaModel.Settings.CsvSettings);
            viewManager.ShowDialog();

            if (viewManager.DialogResult == true)
            {
                Rhino.RhinoApp.WriteLine("LamaViews updated.");
                InitAttributesPanel();
            }
            else
            {
                Rhino.RhinoApp.WriteLine("ViewManager canceled.");
                LamaDoc.Instance.ActiveLamaData = tempLamaData;
            }
        }

        /// <summary>
        /// Uses the same copy-and-restore pattern for the table manager, with the model's Excel
        /// settings. On OK the data is written to the Rhino objects and layers and the dropdown
        /// bindings are refreshed. The attribute panel and layer combo box are then rebuilt,
        /// reselecting the layer table chosen before the dialog opened.
        /// </summary>
        private void BtnOpenTableManager_Click(object sender, RoutedEventArgs e)
        {
            if (lmDataModelView.LmData == null) return;

            string lastLayerSelection = ComboBoxLayer.SelectedItem?.ToString() ?? string.Empty;

            var tempLamaData = lmDataModelView.LmData.Copy(true);

            LamaMainParser parser = new LamaMainParser();
            LamaBase lamaBase = parser.ReadLamaBase();
            if (lamaBase == null) return;

            LamaModel activeLamaModel = lamaBase.GetModel(lmDataModelView.LmData.ModelId);
            if (activeLamaModel == null) return;

            ExcelSettings tempExcelSetting = activeLamaModel.Settings.ExcelSettings.Copy();

            Rhino.RhinoApp.WriteLine("Open TableManager...");

            var tableManager = new TableManager(lmDataModelView.LmData, activeLamaModel.Settings.ExcelSettings);
            tableManager.ShowDialog();

            if (tableManager.DialogResult == true)
            {
                lmDataModelView.LmData.WriteRhinoObjects();
                lmDataModelView.LmData.WriteLayers(true);
                lmDataModelView.UpdateDropDownBindings();

                InitAttributesPanel();
                SetLayerComboBoxItemsSource();
                RaiseComboBoxLayers_SelectionChanged(lastLayerSelection);

                Rhino.RhinoApp.WriteLine("LamaTables updated.");
            }
            else
            {
                Rhino.RhinoApp.WriteLine("TableManager canceled.");

                LamaDoc.Instance.ActiveLamaData = tempLamaData;
            }
        }

        #endregion

        #endregion
    }
}
