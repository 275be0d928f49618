/*
 * Builds and drives a window for editing a base of models, each holding projects, along with
 * metadata at base, model and project level and the license key. Two list boxes mirror
 * LmBase.Models and the selected model's Projects. Each list is rebuilt from scratch after every
 * change, with thin drop placeholders between the real rows, then a '+' row that adds an entry and
 * a hidden zero-height row used as the 'nothing selected' target. Row controls carry their list
 * index and kind in their names, which the rename, delete and drag-drop handlers parse back to
 * reach the data. Code-driven selections go through the Raise_* methods, which set the
 * isInterAction flags so the SelectionChanged handlers rebuild the dependent project list and
 * metadata panels. File commands create, load and save the .lama file through LamaMainParser bound
 * to LmDoc.
 */
using LayerManager.Base;
using LayerManager.Doc;
using LayerManager.Helpers;
using LayerManager.Parser;
using LayerManagerUI.Helpers;
using LayerManagerUI.License;
using LayerManagerUI.Views.AddSetWindows;
using LayerManagerUI.Views.SecondWindows;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using MiscHelpers = LayerManager.Helpers.MiscHelpers;


namespace LayerManagerUI.Views
{
    public partial class LamaManager : Window
    {
        #region Var
        /// <summary>
        /// Index of the hidden zero-height row that ends the project list, used as the selection
        /// target when no real project should appear selected; for 3 projects the list holds 9
        /// rows, so this is 8, and it is -1 when IsValid_ListBoxProject fails.
        /// </summary>
        private int IndexDefaultItem_Project
        {
            get { return IsValid_ListBoxProject() ? ListBoxProjects.Items.Count - 1 : -1; }
        }
        /// <summary>
        /// Index of the '+' row, the second-to-last row; for 3 projects this is 7.
        /// Raise_ProjectSelectionChangedEvent accepts only indices below it.
        /// </summary>
        private int IndexAddItem_Project
        {
            get { return IsValid_ListBoxProject() ? ListBoxProjects.Items.Count - 2 : -1; }
        }
        /// <summary>
        /// Returns false for a missing list or fewer than two rows, for a last row that is a
        /// TabItem with nonzero height, and for a second-to-last row that is a TabItem whose
        /// Content is null or the '+' sign; otherwise true, which lets the two index properties
        /// above return positions instead of -1.
        /// </summary>
        private bool IsValid_ListBoxProject()
        {
            if (ListBoxProjects == null || ListBoxProjects.Items == null || ListBoxProjects.Items.Count < 2)
                return false;
            var lastItem = ListBoxProjects.Items[ListBoxProjects.Items.Count - 1] as TabItem;
            if (lastItem != null)
                if (lastItem.Height != 0)
                    return false;
            var beforeLastItem = ListBoxProjects.Items[ListBoxProjects.Items.Count - 2] as TabItem;
            if (beforeLastItem != null)
                if (beforeLastItem.Content == null || beforeLastItem.Content.Equals(addSign))
                    return false;
            return true;
        }
        /// <summary>
        /// Same meaning as IndexDefaultItem_Project, for the model list: with n models the list
        /// holds 2n+3 rows, so the hidden row sits at 2n+2.
        /// </summary>
        private int IndexDefaultItem_Model
        {
            get { return IsValid_ListBoxModel() ? ListBoxModels.Items.Count - 1 : -1; }
        }
        /// <summary>
        /// Position of the model list's '+' row, 2n+1 for n models; valid model selections must lie
        /// below it.
        /// </summary>
        private int IndexAddItem_Model
        {
            get { return IsValid_ListBoxModel() ? ListBoxModels.Items.Count - 2 : -1; }
        }
        /// <summary>
        /// Model-list counterpart of IsValid_ListBoxProject, applying the same row checks to
        /// ListBoxModels.
        /// </summary>
        private bool IsValid_ListBoxModel()
        {
            if (ListBoxModels == null || ListBoxModels.Items == null || ListBoxModels.Items.Count < 2)
                return false;
            var lastItem = ListBoxModels.Items[ListBoxModels.Items.Count - 1] as TabItem;
            if (lastItem != null)
                if (lastItem.Height != 0)
                    return false;
            var beforeLastItem = ListBoxModels.Items[ListBoxModels.Items.Count - 2] as TabItem;
            if (beforeLastItem != null)
                if (beforeLastItem.Content == null || beforeLastItem.Content.Equals(addSign))
                    return false;
            return true;
        }
        /// <summary>
        /// Content of the row that adds a new entry; the SelectionChanged handlers compare against
        /// it to tell that row from real ones.
        /// </summary>
        private const string addSign = "+";
        /// <summary>
        /// Text a TextBox held when its rename began; it is restored when the edit ends blank, and
        /// it is compared against the new text to detect a real change.
        /// </summary>
        private string textIntermediate;
        /// <summary>
        /// Set when the user presses a mouse button on a project row, or when code selects a valid
        /// project row. ListBoxProjects_SelectionChanged only acts while it is true and clears it,
        /// so selection changes caused by clearing or rebuilding the list are ignored.
        /// </summary>
        private bool isInterAction_Project = false;
        /// <summary>
        /// Model-list counterpart of isInterAction_Project, gating ListBoxModels_SelectionChanged.
        /// </summary>
        private bool isInterAction_Model = false;
        private bool internalSelection = false;
        /// <summary>
        /// Cleared for about 5 ms after a rename TextBox gains focus; while it is false,
        /// TextBox_PreviewLostKeyboardFocus keeps the focus from leaving.
        /// </summary>
        private bool allowLostFocus = true;
        /// <summary>
        /// New and Load assign fresh objects to LmBase and LmLicense, so after those actions the
        /// references given to the constructor no longer hold the window's state; read these
        /// properties instead.
        /// </summary>
        internal LamaBase LmBase { get; set; }
        internal LamaDocSettings LmDoc { get; set; }
        internal LamaLicense LmLicense { get; set; }
        #endregion Var

        #region Init
        /// <summary>
        /// Guarantees at least one model with one project, builds the base panel and model list,
        /// then selects model 0 and project 0. InitializeComponent must run first because the
        /// builders fill named controls that only exist afterwards.
        /// </summary>
        internal LamaManager(LamaDocSettings lmDocSettings, LamaBase lmBase, LamaLicense lmLicense)
        {
            LmDoc = lmDocSettings;
            LmBase = lmBase;
            LmLicense = lmLicense;

            if (LmBase.Models == null || LmBase.Models.Count == 0)
            {
                LmBase.Models.AddDefault();
                LmBase.Models[LmBase.Models.Count - 1].Projects.AddDefault();
            }

            InitializeComponent();
            InitBaseStackPanel();
            InitListBoxModels();
            // Selecting model 0 rebuilds the project list for it, and only then can project 0 be
            // selected.
            Raise_SelectionChangedByListIndex(0, 0);
        }


        /// <summary>
        /// Takes raw list-box indices, placeholders included, so callers can pass back a
        /// SelectedIndex they saved before a rebuild. The model is selected first so that the
        /// project list exists when the project index is applied.
        /// </summary>
        private void Raise_SelectionChanged(int indexModel, int indexProject)
        {
            Raise_ModelSelectionChangedEvent(indexModel);
            Raise_ProjectSelectionChangedEvent(indexProject);
        }
        /// <summary>
        /// Takes positions in the data lists, and each is converted to a row index through 1 +
        /// 2*index.
        /// </summary>
        private void Raise_SelectionChangedByListIndex(int indexModel, int indexProject)
        {
            Raise_ModelSelectionChangedEventByListIndex(indexModel);
            Raise_ProjectSelectionChangedEventByListIndex(indexProject);
        }
        #region InitListBoxModel
        /// <summary>
        /// Rebuilds the model list as placeholder 0, model 0, placeholder 1, ... model n-1,
        /// placeholder n, then the '+' row and the hidden row. With 2 models that makes 7 rows:
        /// models at 1 and 3, '+' at 5, hidden at 6. The project list is emptied too, since it
        /// belonged to the old selection, and the flag is cleared so that selection changes from
        /// the rebuild are ignored.
        /// </summary>
        private void InitListBoxModels()
        {
            isInterAction_Model = false;

            if (ListBoxModels != null && ListBoxModels.Items != null && ListBoxModels.Items.Count > 0)
                ListBoxModels.Items.Clear();

            if (ListBoxProjects != null && ListBoxProjects.Items != null && ListBoxProjects.Items.Count > 0)
                ListBoxProjects.Items.Clear();

            if (LmBase.Models != null && LmBase.Models.Count > 0)
            {
                AddPlaceholderItemModel(0);
                for (int i = 0; i < LmBase.Models.Count; i++)
                {
                    AddModelItem(i);
                    AddPlaceholderItemModel(i + 1);
                }
            }

            ListBoxItem addModelItem = new ListBoxItem();
            addModelItem.Content = addSign;
            // The '+' row reacts to both mouse buttons like a normal row, so a press on it marks
            // user interaction and its selection adds a model.
            addModelItem.PreviewMouseLeftButtonDown += ModelHeader_MouseLeftButtonDown;
            addModelItem.PreviewMouseRightButtonDown += ModelHeader_MouseLeftButtonDown;
            ListBoxModels.Items.Add(addModelItem);
            ListBoxItem defaultModelItem = new ListBoxItem();
            // Height 0 keeps this row invisible; it exists only to be selected when no model
            // should appear selected.
            defaultModelItem.Height = 0;
            ListBoxModels.Items.Add(defaultModelItem);
        }

        /// <summary>
        /// Builds one model row: a drag handle, a rename TextBox and a delete button in a
        /// DockPanel. Every part is named through NameParserExt.WriteName with the model's list
        /// index and the Model kind, and the drag, rename and delete handlers parse that name back.
        /// A rebuild is therefore needed after any change to the model order.
        /// </summary>
        private void AddModelItem(int index)
        {
            ListBoxItem item = new ListBoxItem();
            item.Name = NameParserExt.WriteName("Model", index, NameParserExt.TypeEnum.Model);
            item.MouseEnter += ItemPanel_MouseEnter;
            item.MouseLeave += ItemPanel_MouseLeave;
            item.PreviewMouseLeftButtonDown += ModelHeader_MouseLeftButtonDown;
            // Right presses go to the same handler, so a right click marks interaction on the row
            // the same way a left click does.
            item.PreviewMouseRightButtonDown += ModelHeader_MouseLeftButtonDown;

            // DockPanel for 'Item'
            DockPanel dockPanel = new DockPanel();
            dockPanel.Name = NameParserExt.WriteName("DockPanelItem", index, NameParserExt.TypeEnum.Model);
            // Rectangle for DragDrop
            System.Windows.Shapes.Rectangle rectangleDragDrop = new System.Windows.Shapes.Rectangle();
            rectangleDragDrop.Name = NameParserExt.WriteName("RectDragDrop", index, NameParserExt.TypeEnum.Model);
            rectangleDragDrop.Style = Resources["RectangleDragDrop_ListBoxItem_Vertical"] as Style;
            // Moving the mouse over this rectangle with the left button down starts the drag in
            // TabItem_PreviewMouseMove; AllowDrop stays false so the handle itself is not a drop
            // target.
            rectangleDragDrop.PreviewMouseMove += TabItem_PreviewMouseMove;
            rectangleDragDrop.Margin = new Thickness(-2, 0, 0, 0);
            rectangleDragDrop.AllowDrop = false;
            DockPanel.SetDock(rectangleDragDrop, Dock.Left);
            dockPanel.Children.Add(rectangleDragDrop);
            // TextBox for Rename
            TextBox textBoxName = new TextBox();
            textBoxName.Name = NameParserExt.WriteName("TextBoxItem", index, NameParserExt.TypeEnum.Model);
            textBoxName.Text = LmBase.Models[index].Name;
            textBoxName.Style = Resources["RenameTextBox"] as Style;
            // The active model, matched by Id against LmDoc.ActiveModelId, is shown in bold.
            textBoxName.FontWeight = LmBase.Models[index].Id == LmDoc.ActiveModelId ? FontWeights.Bold : FontWeights.Regular;
            textBoxName.ContextMenu = Resources["ModelContextMenu"] as ContextMenu;
            textBoxName.PreviewTextInput += OnPreviewTextInput_TableName;
            DockPanel.SetDock(textBoxName, Dock.Left);
            // Button for Delete
            Button button = new Button();
            button.Name = NameParserExt.WriteName("BtnDelete", index, NameParserExt.TypeEnum.Model);
            button.Click += BtnDeleteModel_Click;
            button.Style = Resources["ItemButton"] as Style;
            DockPanel.SetDock(button, Dock.Right);

            dockPanel.Children.Add(textBoxName);
            dockPanel.Children.Add(button);
            item.Content = dockPanel;
            ListBoxModels.Items.Add(item);
        }

        private void ItemPanel_MouseLeave(object sender, MouseEventArgs e) => WPFHelper.ItemPanelMouseLeave(sender);

        private void ItemPanel_MouseEnter(object sender, MouseEventArgs e) => WPFHelper.ItemPanelMouseEnter_BtnDelete(sender);

        /// <summary>
        /// Acts only on selections marked by the user or by a Raise call. Picking '+' appends a
        /// default model with one default project, rebuilds the list and selects the new last
        /// model, which re-enters this handler with the flag set. Picking a real model rebuilds its
        /// metadata panel and project list, leaving no project selected and the project panel
        /// empty.
        /// </summary>
        private void ListBoxModels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isInterAction_Model)
            {
                // Cleared first so that list changes made below do not re-run this branch unless a
                // Raise call sets the flag again.
                isInterAction_Model = false;

                var item = ListBoxModels.SelectedItem as ListBoxItem;
                if (item != null)
                {
                    if (item.Content != null && item.Content.Equals(addSign))
                    {
                        LmBase.Models.AddDefault();
                        LmBase.Models[LmBase.Models.Count - 1].Projects.AddDefault();

                        InitListBoxModels();// update
                        Raise_ModelSelectionChangedEventByListIndex(LmBase.Models.Count - 1);
                    }
                    else
                    {
                        InitModelStackPanel();

                        InitListBoxProjects();// update
                        ProjectStackPanel.Children.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Resets the selection to -1 before applying the new index, because setting SelectedIndex
        /// to the value it already holds raises no SelectionChanged; the flag is false during the
        /// reset, so that intermediate change is ignored. An index from 0 to just below the '+' row
        /// fires the handler's work. Any other index selects the hidden row with the flag false, so
        /// no panels are rebuilt.
        /// </summary>
        private void Raise_ModelSelectionChangedEvent(int listBoxIndex)
        {
            internalSelection = true;
            isInterAction_Model = false;
            ListBoxModels.SelectedIndex = -1;

            Func<int, bool> checkValidity = x => -1 < x && x < IndexAddItem_Model;
            isInterAction_Model = checkValidity(listBoxIndex);
            ListBoxModels.SelectedIndex = checkValidity(listBoxIndex) ? listBoxIndex : IndexDefaultItem_Model;

            internalSelection = false;
        }
        private void Raise_ModelSelectionChangedEventByListIndex(int listIndex)
        {
            int listBoxIndex = ConvertToListBoxIndex(listIndex);
            Raise_ModelSelectionChangedEvent(listBoxIndex);
        }
        /// <summary>
        /// Maps a model's list position to its row. List index 2 gives 1 + 2*2 = 5, the row after
        /// placeholders 0 to 2 and models 0 and 1. Positions outside the model list give -1, which
        /// Raise_ModelSelectionChangedEvent turns into the hidden row.
        /// </summary>
        private int ConvertToListBoxIndex(int listIndex)
        {
            Func<int, bool> checkValidity = x => -1 < x && x < LmBase.Models.Count();
            return checkValidity(listIndex) ? 1 + (2 * listIndex) : -1;
        }

        /// <summary>
        /// Reads the model index back from the selected row's name; returns null when nothing is
        /// selected or the parsed index is outside LmBase.Models.
        /// </summary>
        private LamaModel GetSelectedModel()
        {
            var selectedItem = ListBoxModels.SelectedItem as ListBoxItem;
            if (selectedItem != null)
            {
                var index = Helpers.NameParserExt.GetIndex(selectedItem.Name);
                if (index >= 0 && LmBase.Models.Count > index)
                    return LmBase.Models[index];
            }
            return null;
        }
        #endregion InitListBoxModel

        #region InitListBoxProjects
        /// <summary>
        /// Builds the same placeholder, row, '+' and hidden-row layout for the projects of the
        /// selected model; with no selected model only the '+' and hidden rows are added. Must run
        /// after a model is selected, since both this method and AddProjectItem read
        /// GetSelectedModel.
        /// </summary>
        private void InitListBoxProjects()
        {
            isInterAction_Project = false;

            if (ListBoxProjects != null && ListBoxProjects.Items != null && ListBoxProjects.Items.Count > 0)
                ListBoxProjects.Items.Clear();

            var lmModel = GetSelectedModel();
            if (lmModel != null && lmModel.Projects != null && lmModel.Projects.Count > 0)
            {
                AddPlaceholderItemProject(0);
                for (int i = 0; i < lmModel.Projects.Count; i++)
                {
                    AddProjectItem(i);
                    AddPlaceholderItemProject(i + 1);
                }
            }

            ListBoxItem addProjectItem = new ListBoxItem();
            addProjectItem.Content = addSign;
            addProjectItem.PreviewMouseLeftButtonDown += ProjectHeader_MouseLeftButtonDown;
            addProjectItem.PreviewMouseRightButtonDown += ProjectHeader_MouseLeftButtonDown;
            ListBoxProjects.Items.Add(addProjectItem);
            ListBoxItem defaultItem = new ListBoxItem();
            defaultItem.Height = 0;
            ListBoxProjects.Items.Add(defaultItem);
        }

        private void AddProjectItem(int index)
        {
            var model = GetSelectedModel();

            ListBoxItem item = new ListBoxItem();
            item.Name = NameParserExt.WriteName("Project", index, NameParserExt.TypeEnum.Project);
            item.MouseEnter += ItemPanel_MouseEnter;
            item.MouseLeave += ItemPanel_MouseLeave;
            item.PreviewMouseLeftButtonDown += ProjectHeader_MouseLeftButtonDown;
            item.PreviewMouseRightButtonDown += ProjectHeader_MouseLeftButtonDown;

            // DockPanel for 'Item'
            DockPanel dockPanel = new DockPanel();
            dockPanel.Name = NameParserExt.WriteName("DockPanelItem", index, NameParserExt.TypeEnum.Project);
            // Rectangle for DragDrop
            System.Windows.Shapes.Rectangle rectangleDragDrop = new System.Windows.Shapes.Rectangle();
            rectangleDragDrop.Name = NameParserExt.WriteName("RectDragDrop", index, NameParserExt.TypeEnum.Project);
            rectangleDragDrop.Style = Resources["RectangleDragDrop_ListBoxItem_Vertical"] as Style;
            rectangleDragDrop.PreviewMouseMove += TabItem_PreviewMouseMove;
            rectangleDragDrop.Margin = new Thickness(-2, 0, 0, 0);
            rectangleDragDrop.AllowDrop = false;
            DockPanel.SetDock(rectangleDragDrop, Dock.Left);
            dockPanel.Children.Add(rectangleDragDrop);
            // TextBox for Rename
            TextBox textBoxName = new TextBox();
            textBoxName.Name = NameParserExt.WriteName("TextBoxItem", index, NameParserExt.TypeEnum.Project);
            textBoxName.Text = model.Projects[index].Name;
            textBoxName.Style = Resources["RenameTextBox"] as Style;
            // Bold only when both the selected model and this project match the active pair stored
            // in LmDoc.
            textBoxName.FontWeight = LmDoc.ActiveModelId == model.Id && model.Projects[index].Id == LmDoc.ActiveProjectId ? FontWeights.Bold : FontWeights.Regular;
            textBoxName.ContextMenu = Resources["ProjectContextMenu"] as ContextMenu;
            textBoxName.PreviewTextInput += OnPreviewTextInput_TableName;
            DockPanel.SetDock(textBoxName, Dock.Left);
            // Button for Delete
            Button button = new Button();
            button.Name = NameParserExt.WriteName("BtnDelete", index, NameParserExt.TypeEnum.Project);
            button.Click += BtnDeleteProject_Click;
            button.Style = Resources["ItemButton"] as Style;
            DockPanel.SetDock(button, Dock.Right);

            dockPanel.Children.Add(textBoxName);
            dockPanel.Children.Add(button);
            item.Content = dockPanel;
            ListBoxProjects.Items.Add(item);
        }

        /// <summary>
        /// Project counterpart of ListBoxModels_SelectionChanged: '+' appends a default project to
        /// the selected model and selects it, and a real project fills the project metadata panel.
        /// Without a selected model, the '+' row does nothing.
        /// </summary>
        private void ListBoxProjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isInterAction_Project)
            {
                isInterAction_Project = false;

                var item = ListBoxProjects.SelectedItem as ListBoxItem;
                if (item != null)
                {
                    if (item.Content != null && item.Content.Equals(addSign))
                    {
                        var model = GetSelectedModel();
                        if (model == null) return;

                        model.Projects.AddDefault();
                        var newListIndex = model.Projects.Count - 1;

                        InitListBoxProjects();// update
                        Raise_ProjectSelectionChangedEventByListIndex(newListIndex);
                    }
                    else
                    {
                        InitProjectStackPanel();
                    }
                }
            }
        }


        private void Raise_ProjectSelectionChangedEventByListIndex(int listIndex)
        {
            int listBoxIndex = ConvertToListBoxProjectIndex(listIndex);
            Raise_ProjectSelectionChangedEvent(listBoxIndex);
        }
        /// <summary>
        /// Same 1 + 2*index mapping as ConvertToListBoxIndex, bounded by the selected model's
        /// project count; it returns -1 when no model is selected.
        /// </summary>
        private int ConvertToListBoxProjectIndex(int listIndex)
        {
            var lmModel = GetSelectedModel();
            if (lmModel == null)
                return -1;
            Func<int, bool> checkValidity = x => -1 < x && x < lmModel.Projects.Count();
            return checkValidity(listIndex) ? 1 + (2 * listIndex) : -1;
        }

        /// <summary>
        /// Returns null unless a model and a project row are both selected and the project row's
        /// parsed index fits within the model's project list.
        /// </summary>
        private LamaProject GetSelectedProject()
        {
            var model = GetSelectedModel();
            if (model == null)
                return null;

            var selectedItem = ListBoxProjects.SelectedItem as ListBoxItem;
            if (selectedItem == null)
                return null;
            var index = NameParserExt.GetIndex(selectedItem.Name);
            if (index >= 0 && model.Projects.Count > index)
                return model.Projects[index];
            else return null;
        }

        /// <summary>
        /// Same reset-then-select sequence as Raise_ModelSelectionChangedEvent, applied to the
        /// project list. The range check uses the '+' row of the current project list, so the list
        /// must be rebuilt before this is called with a new index.
        /// </summary>
        private void Raise_ProjectSelectionChangedEvent(int listBoxIndex)
        {
            internalSelection = true;
            isInterAction_Project = false;
            ListBoxProjects.SelectedIndex = -1;

            Func<int, bool> checkValidity = x => -1 < x && x < IndexAddItem_Project;
            isInterAction_Project = checkValidity(listBoxIndex);
            ListBoxProjects.SelectedIndex = checkValidity(listBoxIndex) ? listBoxIndex : IndexDefaultItem_Project;

            internalSelection = false;
        }
        #endregion InitListBoxProjects

        #region PlaceHolder MetaData

        private void AddPlaceholderItemModel(int index)
        {
            var placeholderItem = CreateMetaDataPlaceholder(index, NameParserExt.TypeEnum.Model);
            ListBoxModels.Items.Add(placeholderItem);
        }
        private void AddPlaceholderItemProject(int index)
        {
            var placeholderItem = CreateMetaDataPlaceholder(index, NameParserExt.TypeEnum.Project);
            ListBoxProjects.Items.Add(placeholderItem);
        }
        /// <summary>
        /// Placeholder rows sit between entries as drop targets, named with their slot index and
        /// kind; slot t lies between entries t-1 and t. They stay 1.5 high until
        /// PlaceHolder_DragEnter widens them.
        /// </summary>
        private ListBoxItem CreateMetaDataPlaceholder(int index, NameParserExt.TypeEnum type)
        {
            ListBoxItem item = new ListBoxItem();
            item.Name = NameParserExt.WriteName("PlaceHolderItem", index, type);
            item.Style = Resources["PlaceHolderItem"] as Style;
            item.Height = 1.5;
            return item;
        }
        #endregion PlaceHolder MetaData

        #region InitMetaDataPanel
        /// <summary>
        /// Rebuilds the base panel: the license row first, then one key/value row per base metadata
        /// item. Each value is looked up by the item's Id in LmBase.MetaDataValues, and the
        /// position from IndexOf is used in the row's name.
        /// </summary>
        private void InitBaseStackPanel()
        {
            BaseStackPanel.Children.Clear();
            BaseMetaDataBtn.IsEnabled = true;

            DockPanel licencePanel = CreateLicensePanel();
            BaseStackPanel.Children.Add(licencePanel);

            foreach (MetaDataItem item in LmBase?.MetaDataItems)
            {
                var index = LmBase.MetaDataItems.IndexOf(item);
                var value = LmBase.MetaDataValues[item.Id];
                var panel = CreateMetaDataPanel(item, index, value, NameParserExt.TypeEnum.Base);
                BaseStackPanel.Children.Add(panel);
            }
        }

        /// <summary>
        /// Besides building the license row, this refreshes LamaNameTextBlock with the current file
        /// name and a tooltip holding the full path, or "No LamaFile loaded" when the path is
        /// blank. This is why InitBaseStackPanel is rerun after every path change.
        /// </summary>
        private DockPanel CreateLicensePanel()
        {
            string name;
            MiscHelpers.TryGetFileName(LmDoc.LamaFilePath, out name);
            LamaNameTextBlock.Text = name;
            var lamaPath = string.IsNullOrWhiteSpace(LmDoc.LamaFilePath) ? "No LamaFile loaded" : LmDoc.LamaFilePath;
            LamaNameTextBlock.ToolTip = new ToolTip() { Background = Brushes.White, Content = lamaPath };


            DockPanel dockPanel = new DockPanel();
            dockPanel.Margin = new Thickness(0, 0, 0, 4);
            // TextBlock for 'Key'
            TextBlock keyTextBlock = new TextBlock() { Text = "License key:" };
            keyTextBlock.Style = Resources["MetaDataKeyTextBlock"] as Style;
            DockPanel.SetDock(keyTextBlock, Dock.Left);
            // Button for 'License'
            Button button = new Button() { Content = "..." };
            button.Style = Resources["CommonButton"] as Style;
            button.HorizontalAlignment = HorizontalAlignment.Right;
            button.Click += BtnSetLicense_Click;
            DockPanel.SetDock(button, Dock.Left);
            // TextBlock for 'String'
            TextBlock stringTextBlock = new TextBlock();
            stringTextBlock.Text = LmLicense.LicenseKey;
            stringTextBlock.Margin = new Thickness(5, 0, 0, 0);
            DockPanel.SetDock(stringTextBlock, Dock.Right);

            dockPanel.Children.Add(keyTextBlock);
            dockPanel.Children.Add(button);
            dockPanel.Children.Add(stringTextBlock);
            return dockPanel;
        }

        /// <summary>
        /// The model panel stays cleared and its metadata button disabled when no model is
        /// selected. Item definitions come from LmBase.Models and are shared by all models, while
        /// the values are read from the selected model by item Id.
        /// </summary>
        private void InitModelStackPanel()
        {
            ModelStackPanel.Children.Clear();
            ModelMetaDataBtn.IsEnabled = false;

            var model = GetSelectedModel();
            if (model == null)
                return;
            ModelMetaDataBtn.IsEnabled = true;

            if (LmBase.Models?.MetaDataItems != null && LmBase.Models?.MetaDataItems.Count > 0)
                foreach (MetaDataItem item in LmBase.Models?.MetaDataItems)
                {
                    var index = LmBase.Models.MetaDataItems.IndexOf(item);
                    var value = model.MetaDataValues[item.Id];
                    var panel = CreateMetaDataPanel(item, index, value, NameParserExt.TypeEnum.Model);
                    ModelStackPanel.Children.Add(panel);
                }
        }

        /// <summary>
        /// Item definitions are held by the selected model's project collection, and values by the
        /// selected project. When no model is selected the method returns before touching the
        /// metadata button, so the button keeps its previous state.
        /// </summary>
        private void InitProjectStackPanel()
        {
            ProjectStackPanel.Children.Clear();
            var model = GetSelectedModel();
            if (model == null) return;
            ProjectMetaDataBtn.IsEnabled = false;
            var project = GetSelectedProject();
            if (project == null) return;
            ProjectMetaDataBtn.IsEnabled = true;

            if (model.Projects.MetaDataItems != null && model.Projects.MetaDataItems.Count > 0)
                foreach (MetaDataItem item in model.Projects.MetaDataItems)
                {
                    var index = model.Projects.MetaDataItems.IndexOf(item);
                    var value = project.MetaDataValues[item.Id];
                    var panel = CreateMetaDataPanel(item, index, value, NameParserExt.TypeEnum.Project);
                    ProjectStackPanel.Children.Add(panel);
                }
        }

        /// <summary>
        /// Builds one fixed-height row: the item name as key, named with its position and kind, and
        /// the value text beside it.
        /// </summary>
        private DockPanel CreateMetaDataPanel(MetaDataItem item, int itemIndex, string value, NameParserExt.TypeEnum type)
        {
            DockPanel dockPanel = new DockPanel();
            dockPanel.Height = 20;

            // TextBlock for 'Key'
            TextBlock keyTextBlock = new TextBlock();
            keyTextBlock.Name = NameParserExt.WriteName("ItemName", itemIndex, type);
            keyTextBlock.Text = item.Name;
            keyTextBlock.Style = Resources["MetaDataKeyTextBlock"] as Style;
            DockPanel.SetDock(keyTextBlock, Dock.Left);
            // TextBlock for 'Value'
            TextBlock valueTextBlock = new TextBlock();
            valueTextBlock.Text = value;
            valueTextBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
            DockPanel.SetDock(valueTextBlock, Dock.Left);

            dockPanel.Children.Add(keyTextBlock);
            dockPanel.Children.Add(valueTextBlock);
            return dockPanel;
        }


        #endregion InitMetaDataPanel
        #endregion Init

        #region Event Handling
        #region Selection
        /// <summary>
        /// Wired to both left and right button presses. Only presses whose source is the row itself
        /// or its TextBox mark interaction, so presses on the delete button or the drag handle do
        /// not trigger selection work.
        /// </summary>
        private void ModelHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is ListBoxItem || e.Source is TextBox)
                isInterAction_Model = true;
        }

        private void ProjectHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is ListBoxItem || e.Source is TextBox)
                isInterAction_Project = true;
        }
        #endregion Selection

        #region TextBox

        /// <summary>
        /// Starts a rename. The TextBox becomes focusable and, if focus is granted, its current
        /// text is kept in textIntermediate; if focus is refused, it is made unfocusable again and
        /// stays in display mode.
        /// </summary>
        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var textBox = sender as TextBox;
            textBox.Focusable = true;
            if (textBox.Focus())
                textIntermediate = textBox.Text;
            else
                textBox.Focusable = false;
        }

        /// <summary>
        /// Enter ends editing by pushing focus away, which raises LostFocus, where the rename is
        /// applied.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var textBox = sender as TextBox;
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Applies a rename only for a TextBox in edit mode, as marked by Focusable. A blank result
        /// restores the old text. A changed name is written through Rename or RenameProject, the
        /// affected list is rebuilt, the previous row index is reselected, and the box shows the
        /// name as stored afterwards. Focusable is cleared at the end to leave edit mode.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox.Focusable)
            {
                if (string.IsNullOrWhiteSpace(textBox.Text))
                {
                    textBox.Text = textIntermediate;
                }
                else if (textIntermediate != textBox.Text)
                {
                    string text = textBox.Text;
                    // The row index and kind come from the TextBox name written in AddModelItem or
                    // AddProjectItem.
                    var indexBox = NameParserExt.GetIndex(textBox.Name);
                    var typeBox = NameParserExt.GetType(textBox.Name);

                    if (typeBox == NameParserExt.TypeEnum.Model)
                    {
                        LamaModel changingModel = LmBase.Models[indexBox];
                        LmBase.Models.Rename(changingModel, text);

                        var before = ListBoxModels.SelectedIndex;
                        InitListBoxModels();
                        Raise_ModelSelectionChangedEvent(before);
                        textBox.Text = changingModel.Name;
                    }

                    if (typeBox == NameParserExt.TypeEnum.Project)
                    {
                        // Project indices count within the model whose row is currently selected.
                        var selectedItem = ListBoxModels.SelectedItem as ListBoxItem;
                        var modelIndex = Helpers.NameParserExt.GetIndex(selectedItem.Name);
                        LamaProject changingProject = LmBase.Models[modelIndex].Projects[indexBox];
                        LmBase.Models[modelIndex].Projects.RenameProject(changingProject, text);

                        var before = ListBoxProjects.SelectedIndex;
                        InitListBoxProjects();
                        Raise_ProjectSelectionChangedEvent(before);
                        textBox.Text = changingProject.Name;
                    }
                }
                textBox.Focusable = false;
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            SetAllowLostFocus();
        }
        /// <summary>
        /// The continuation after the await runs on the UI thread and sets the flag back, so the
        /// guard covers only focus changes arriving within about 5 ms of gaining focus.
        /// </summary>
        private async void SetAllowLostFocus()
        {
            allowLostFocus = false;
            await Task.Delay(TimeSpan.FromMilliseconds(5));
            allowLostFocus = true;
        }
        private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!allowLostFocus)
                e.Handled = true;
        }

        /// <summary>
        /// Blocks typed text that matches the regex from WPFHelper, so the pattern describes
        /// characters not allowed in names; when no regex is returned, all input passes.
        /// </summary>
        private void OnPreviewTextInput_TableName(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox)
            {
                System.Text.RegularExpressions.Regex regex = WPFHelper.GetLimitedStringRegex();
                if (regex != null)
                    e.Handled = regex.IsMatch(e.Text);
            }
        }

        /// <summary>
        /// Spaces are blocked here at key-down level.
        /// </summary>
        private void TextSpace_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }
        #endregion TextBox

        #region TabItem DragDrop
        /// <summary>
        /// Marking drag events handled keeps the TextBox from processing drags over it.
        /// </summary>
        private void TextBox_DragEventHandler(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// A drag starts only from a drag-handle rectangle whose name parses to "RectDragDrop", and
        /// only while the left button is held. The payload is the rectangle's full name under the
        /// key "NameSource", from which the drop handlers recover the index and kind. DoDragDrop
        /// does not return until the drag ends.
        /// </summary>
        private void TabItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Rectangle rectSource = e.Source as Rectangle;
            if (rectSource != null && NameParser.GetName(rectSource.Name) == "RectDragDrop")
            {
                if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
                {
                    DataObject data = new DataObject();
                    data.SetData("NameSource", rectSource.Name);
                    DragDrop.DoDragDrop(rectSource, data, DragDropEffects.All);
                }
            }
        }

        /// <summary>
        /// Widens a placeholder to 25 to show where the item would land, but only for the same kind
        /// of item. Placeholders directly above or below the dragged item stay at 1.5, because
        /// dropping there leaves the order unchanged: dragging item 2 keeps slots 2 and 3 thin and
        /// widens slot 0.
        /// </summary>
        private void PlaceHolder_DragEnter(object sender, DragEventArgs e)
        {
            var placeholder = e.Source as ListBoxItem;
            if (placeholder != null && e.Data.GetData("NameSource") is string nameSource)
            {
                var targetName = placeholder.Name;
                var sourceIndex = Helpers.NameParserExt.GetIndex(nameSource);

                var targetIndex = Helpers.NameParserExt.GetIndex(targetName);

                var sourceType = Helpers.NameParserExt.GetType(nameSource);
                var targetType = Helpers.NameParserExt.GetType(targetName);
                if (sourceType == targetType)
                {
                    var height = 25.0;
                    if (sourceIndex == targetIndex || sourceIndex == targetIndex - 1)
                        height = 1.5;
                    placeholder.Height = height;
                }

            }
        }

        /// <summary>
        /// Moves the dragged model or project to the slot it was dropped on; drops across kinds are
        /// ignored, and project moves act on the selected model. The item is removed first, so for
        /// a slot after the source the insert position drops by one. With models A, B, C, D,
        /// dragging A (0) onto slot 3 leaves B, C, D, then inserts at 2, giving B, C, A, D. A slot
        /// past the end appends.
        /// </summary>
        private void PlaceHolder_DropItem(object sender, DragEventArgs e)
        {
            var control = e.Source as Control;
            if (control != null && e.Data.GetData("NameSource") is string nameSource)
            {
                var targetName = control.Name;
                var sourceIndex = Helpers.NameParserExt.GetIndex(nameSource);

                var targetIndex = Helpers.NameParserExt.GetIndex(targetName);

                var sourceType = Helpers.NameParserExt.GetType(nameSource);
                var targetType = Helpers.NameParserExt.GetType(targetName);

                if (sourceType == NameParserExt.TypeEnum.Model && targetType == NameParserExt.TypeEnum.Model)
                {
                    var itemSource = LmBase.Models[sourceIndex];
                    LmBase.Models.RemoveAt(sourceIndex);

                    var insertIndex = targetIndex <= sourceIndex ? targetIndex : targetIndex - 1;

                    if (insertIndex < LmBase.Models.Count)
                        LmBase.Models.Insert(insertIndex, itemSource);
                    else
                        LmBase.Models.Add(itemSource);

                    InitListBoxModels();
                    Raise_ModelSelectionChangedEventByListIndex(insertIndex);
                }

                if (sourceType == NameParserExt.TypeEnum.Project && targetType == NameParserExt.TypeEnum.Project)
                {
                    var model = GetSelectedModel();
                    if (model == null) return;

                    var itemSource = model.Projects[sourceIndex];
                    model.Projects.RemoveAt(sourceIndex);

                    var insertIndex = targetIndex <= sourceIndex ? targetIndex : targetIndex - 1;

                    if (insertIndex < model.Projects.Count)
                        model.Projects.Insert(insertIndex, itemSource);
                    else
                        model.Projects.Add(itemSource);

                    InitListBoxProjects();
                    Raise_ProjectSelectionChangedEventByListIndex(insertIndex);
                }
            }
        }

        /// <summary>
        /// Resets the placeholder to its thin height when the drag leaves it.
        /// </summary>
        private void PlaceHolder_DragLeave(object sender, DragEventArgs e)
        {
            var placeholder = sender as ListBoxItem;
            if (placeholder != null)
                placeholder.Height = 1.5;
        }
        #endregion TabItem DragDrop

        #region MetaData
        /// <summary>
        /// Hands the dialog copies of the base metadata items and values, so cancelling leaves the
        /// data unchanged. On OK the item definitions are adapted in place and the value dictionary
        /// is replaced. Topmost is dropped while the modal dialog is open and restored afterwards.
        /// </summary>
        private void BtnManageBaseMetaData_Click(object sender, RoutedEventArgs e)
        {
            Topmost = false;
            ManageMetaData window = new ManageMetaData(LmBase.MetaDataItems.Copy(true), LmBase.MetaDataValues.CloneDictionaryCloningValues());
            window.ShowDialog();
            Topmost = true;

            if (window.DialogResult == true)
            {
                AdaptMetaDataItems(LmBase, window.MetaDataItems);
                LmBase.MetaDataValues = window.MetaDataValues;
                InitBaseStackPanel();
            }
        }

        /// <summary>
        /// Model item definitions belong to LmBase.Models and are shared by every model, so edits
        /// here change the keys for all models, while only the selected model's values are
        /// replaced.
        /// </summary>
        private void BtnManageModelMetaData_Click(object sender, RoutedEventArgs e)
        {
            var model = GetSelectedModel();
            if (model == null) return;
            Topmost = false;
            ManageMetaData window = new ManageMetaData(LmBase.Models.MetaDataItems.Copy(true), model.MetaDataValues.CloneDictionaryCloningValues());
            window.ShowDialog();
            Topmost = true;

            if (window.DialogResult == true)
            {
                AdaptMetaDataItems(LmBase.Models, window.MetaDataItems);
                model.MetaDataValues = window.MetaDataValues;
                InitModelStackPanel();
            }
        }

        /// <summary>
        /// Project item definitions belong to the selected model's project collection, so they
        /// apply to all of its projects; values are replaced only for the selected project.
        /// </summary>
        private void BtnManageProjectMetaData_Click(object sender, RoutedEventArgs e)
        {
            var model = GetSelectedModel();
            if (model == null) return;
            var project = GetSelectedProject();
            if (project == null) return;
            Topmost = false;
            ManageMetaData window = new ManageMetaData(model.Projects.MetaDataItems.Copy(true), project.MetaDataValues.CloneDictionaryCloningValues());
            window.ShowDialog();
            Topmost = true;

            if (window.DialogResult == true)
            {
                AdaptMetaDataItems(model.Projects, window.MetaDataItems);
                project.MetaDataValues = window.MetaDataValues;
                InitProjectStackPanel();
            }
        }


        /// <summary>
        /// Brings the existing item list in line with newItems while keeping existing item objects.
        /// The first pass deletes items whose Id is absent from newItems, walking backwards so that
        /// deletions do not shift positions not yet visited. The second pass adds missing items,
        /// copies each name, and asks DataHelpers.Move to place item i at position i, so the order
        /// follows newItems.
        /// </summary>
        private void AdaptMetaDataItems(IMetaData metaClass, MetaDataItemList newItems)
        {
            for (int i = metaClass.MetaDataItems.Count - 1; i >= 0; i--)
            {
                var itemToCheck = metaClass.MetaDataItems[i];
                var check =
                    from m in newItems
                    where m.Id == itemToCheck.Id
                    select m;

                if (check.FirstOrDefault() == default(MetaDataItem))
                    metaClass.DeleteMetaDataItem(itemToCheck.Id);
            }
            for (int i = 0; i < newItems.Count; i++)
            {
                var itemToCheck = newItems[i];
                var existingItem = metaClass.MetaDataItems.GetItem(itemToCheck.Id);
                if (existingItem == null)
                    metaClass.AddMetaDataItem(itemToCheck);
                var newItem = metaClass.MetaDataItems.GetItem(itemToCheck.Id);
                // Skips an item that could not be found even after adding it.
                if (newItem == null)
                    continue;
                newItem.Name = itemToCheck.Name;
                var currentIndex = metaClass.MetaDataItems.IndexOf(newItem);
                DataHelpers.Move(metaClass.MetaDataItems, currentIndex, i);
            }
        }

        /// <summary>
        /// When the current file path is not a valid .lama path, the user is asked to save: No
        /// keeps the window open, and Yes offers a save dialog. The window then closes with
        /// DialogResult true even if that dialog was cancelled. Only the path is set here; nothing
        /// is written.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!(MiscHelpers.IsValidLamaFilePath(LmDoc.LamaFilePath)))
            {
                MessageBoxResult result = MessageBox.Show("Save Lama file?", "File path",
                        MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.FileName = "Document";
                    saveFileDialog.DefaultExt = ".lama";
                    saveFileDialog.Filter = "LAMA file|*.lama";
                    if (saveFileDialog.ShowDialog() == true)
                        LmDoc.LamaFilePath = saveFileDialog.FileName;
                }
                else
                {
                    return;
                }
            }

            DialogResult = true;
            Close();
        }
        #endregion MetaData

        #region License
        /// <summary>
        /// On OK the new key is stored and the base panel rebuilt, since the panel's first row
        /// shows the key.
        /// </summary>
        private void BtnSetLicense_Click(object sender, RoutedEventArgs e)
        {
            Topmost = false;
            SetLicense window = new SetLicense(LmLicense.LicenseKey);
            window.ShowDialog();
            Topmost = true;

            if (window.DialogResult == true)
            {
                LmLicense.LicenseKey = window.LicenseKey;
                InitBaseStackPanel();
            }
        }
        #endregion License

        #region Path
        /// <summary>
        /// Opens the file-commands menu under the clicked button.
        /// </summary>
        private void BtnPath_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = this.FindResource("PathContextMenu") as ContextMenu;
            cm.PlacementTarget = sender as Button;
            cm.IsOpen = true;
        }

        /// <summary>
        /// Offers to save the current base, then starts over with no path, no active pair, and a
        /// new base holding one model with one project; the license is kept.
        /// </summary>
        private void BtnLamaNew_Click(object sender, RoutedEventArgs e)
        {
            SavePreviousFileDialog();
            LmDoc.LamaFilePath = string.Empty;
            LmDoc.ActiveModelId = Guid.Empty;
            LmDoc.ActiveProjectId = Guid.Empty;

            LmBase = new LamaBase();
            LmBase.Models.AddDefault();
            LmBase.Models[LmBase.Models.Count - 1].Projects.AddDefault();
            InitBaseStackPanel();
            InitListBoxModels();
        }

        /// <summary>
        /// Nothing changes if the open dialog is cancelled; the save prompt for the previous data
        /// comes only after a file is chosen. The active model and project are cleared before
        /// reading.
        /// </summary>
        private void BtnLamaLoad_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.FileName = "Document";
            openFileDialog.DefaultExt = ".lama";
            openFileDialog.Filter = "LAMA file|*.lama";
            if (openFileDialog.ShowDialog() == true)
            {
                SavePreviousFileDialog();

                LmDoc.LamaFilePath = openFileDialog.FileName;
                LmDoc.ActiveModelId = Guid.Empty;
                LmDoc.ActiveProjectId = Guid.Empty;

                // The licence and the base are read through the same parser bound to the new path.
                // An empty or unreadable file is given a default model with one project.
                var lamaMainParser = new LamaMainParser(LmDoc);
                LmLicense = LicenseMainParser.ReadLamaLicense(lamaMainParser);
                LmBase = lamaMainParser.ReadLama() ?? new LamaBase();
                if (LmBase != null && LmBase.Models.Count == 0)
                {
                    LmBase.Models.AddDefault();
                    LmBase.Models[LmBase.Models.Count - 1].Projects.AddDefault();
                }
                InitBaseStackPanel();
                InitListBoxModels();
                Raise_SelectionChangedByListIndex(0, 0);
            }
        }

        /// <summary>
        /// Prompts only when the current base has models. With a valid path, the license and base
        /// are written there; otherwise a save dialog picks the path first, and cancelling it skips
        /// the save. The path is stored in LmDoc before the writer is built from it.
        /// </summary>
        private void SavePreviousFileDialog()
        {
            if (LmBase.Models != null && LmBase.Models.Count > 0)
            {
                MessageBoxResult result = MessageBox.Show("Save previous Lama file?", "Save Lama file",
                        MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    if (MiscHelpers.IsValidLamaFilePath(LmDoc.LamaFilePath))
                    {
                        var writer = new LamaMainParser(LmDoc);
                        LicenseMainParser.WriteLamaLicense(writer, LmLicense);
                        writer.WriteLama(LmBase);
                    }
                    else
                    {
                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                        saveFileDialog.FileName = "Document";
                        saveFileDialog.DefaultExt = ".lama";
                        saveFileDialog.Filter = "LAMA file|*.lama";
                        if (saveFileDialog.ShowDialog() == true)
                        {
                            string filename = saveFileDialog.FileName;
                            LmDoc.LamaFilePath = filename;
                            var writer = new LamaMainParser(LmDoc);
                            LicenseMainParser.WriteLamaLicense(writer, LmLicense);
                            writer.WriteLama(LmBase);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Copies the current file to the chosen path when it exists, points LmDoc at the new path,
        /// and writes the license and base into it. The saved raw row indices are restored after
        /// the rebuild so that the same rows stay selected.
        /// </summary>
        private void BtnLamaSaveAs_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "Document";
            saveFileDialog.DefaultExt = ".lama";
            saveFileDialog.Filter = "LAMA file|*.lama";
            if (saveFileDialog.ShowDialog() == true)
            {
                var pathAfter = saveFileDialog.FileName;
                if (MiscHelpers.FilePathExists(LmDoc.LamaFilePath))
                    MiscHelpers.CopyXmlDocument(LmDoc.LamaFilePath, pathAfter);
                LmDoc.LamaFilePath = pathAfter;

                var writer = new LamaMainParser(LmDoc);
                LicenseMainParser.WriteLamaLicense(writer, LmLicense);
                writer.WriteLama(LmBase);

                var indexModel = ListBoxModels.SelectedIndex;
                var indexProject = ListBoxProjects.SelectedIndex;

                InitBaseStackPanel();
                InitListBoxModels();
                Raise_SelectionChanged(indexModel, indexProject);
            }
        }
        #endregion Path

        #region Model
        /// <summary>
        /// Appends a copy of the selected model and asks whether its projects should stay.
        /// Answering No replaces them with one default project, so the copy still has a project.
        /// The new last model is then selected.
        /// </summary>
        private void CopyModel_Click(object sender, RoutedEventArgs e)
        {
            LamaModel model = GetSelectedModel();
            var copiedModel = model.Copy(false);
            LmBase.Models.Add(copiedModel);
            var result = MessageBox.Show("Copy projects to new model?", "Copy projects",
                        MessageBoxButton.YesNo);
            if (result == MessageBoxResult.No)
            {
                copiedModel.Projects.Clear();
                copiedModel.Projects.AddDefault();
            }

            InitListBoxModels();
            Raise_ModelSelectionChangedEventByListIndex(LmBase.Models.Count - 1);
        }

        /// <summary>
        /// Deletes the selected model after confirmation and selects the model that is now last;
        /// when no models remain, the selection falls to IndexDefaultItem_Model.
        /// </summary>
        private void DeleteModel_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Model will be deleted permanently.\n\nContinue?", "Delete Model",
                        MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                LamaModel model = GetSelectedModel();
                LmBase.Models.Remove(model);
                InitListBoxModels();
                Raise_ModelSelectionChangedEventByListIndex(LmBase.Models.Count - 1);
            }
        }

        /// <summary>
        /// Deletes the model of the row holding the clicked button, found from that row's name
        /// rather than from the selection.
        /// </summary>
        private void BtnDeleteModel_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var item = Helpers.WPFHelper.FindAncestor<ListBoxItem>(button);
                if (item == null) return;

                var result = MessageBox.Show("Model will be deleted permanently.\n\nContinue?", "Delete Model",
                        MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    int indexItem = NameParserExt.GetIndex(item.Name);
                    LamaModel model = LmBase.Models[indexItem];
                    LmBase.Models.Remove(model);
                    InitListBoxModels();
                    // After a delete through the item button, the first model is selected.
                    Raise_ModelSelectionChangedEventByListIndex(0);
                }
            }
        }
        #endregion Model

        #region Project
        /// <summary>
        /// Toggles the active pair in LmDoc: connecting the already active model and project clears
        /// both to Guid.Empty, and any other pair replaces them. Both lists are rebuilt so the bold
        /// marking follows, and the previous row indices are reselected.
        /// </summary>
        private void ConnectProject_Click(object sender, RoutedEventArgs e)
        {
            var model = GetSelectedModel();
            if (model == null) return;
            var project = GetSelectedProject();
            if (project == null) return;

            if (LmDoc.ActiveModelId == model.Id && LmDoc.ActiveProjectId == project.Id)
            {
                LmDoc.ActiveModelId = Guid.Empty;
                LmDoc.ActiveProjectId = Guid.Empty;
            }
            else
            {
                LmDoc.ActiveModelId = model.Id;
                LmDoc.ActiveProjectId = project.Id;
            }

            int indexModel = ListBoxModels.SelectedIndex;
            int indexProject = ListBoxProjects.SelectedIndex;
            InitListBoxModels();
            Raise_SelectionChanged(indexModel, indexProject);
        }

        /// <summary>
        /// Appends a copy of the selected project to the selected model and selects it.
        /// </summary>
        private void CopyProject_Click(object sender, RoutedEventArgs e)
        {
            var model = GetSelectedModel();
            var selectedProject = GetSelectedProject();
            var copiedProject = selectedProject.Copy(false);
            model.Projects.Add(copiedProject);
            InitListBoxProjects();
            Raise_ProjectSelectionChangedEventByListIndex(model.Projects.Count - 1);
        }

        /// <summary>
        /// Refuses to delete a model's only project, keeping at least one per model. If the deleted
        /// project's Id was the active project Id, the model's first remaining project becomes
        /// active. The last project is selected afterwards.
        /// </summary>
        private void DeleteProject_Click(object sender, RoutedEventArgs e)
        {
            var model = GetSelectedModel();
            if (model.Projects.Count == 1)
            {
                MessageBox.Show("Cannot delete last project.");
                return;
            }
            var result = MessageBox.Show("Project will be deleted permanently.\n\nContinue?", "Delete Project",
                        MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                LamaProject project = GetSelectedProject();
                model.Projects.Remove(project);

                if (LmDoc.ActiveProjectId == project.Id)
                    LmDoc.ActiveProjectId = model.Projects[0].Id;

                InitListBoxProjects();
                Raise_ProjectSelectionChangedEventByListIndex(model.Projects.Count - 1);
            }
        }

        /// <summary>
        /// Same rules as DeleteProject_Click, but the project is found from the clicked button's
        /// row name, and the first project is selected afterwards.
        /// </summary>
        private void BtnDeleteProject_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var model = GetSelectedModel();
                if (model.Projects.Count == 1)
                {
                    MessageBox.Show("Cannot delete last project.");
                    return;
                }
                var item = Helpers.WPFHelper.FindAncestor<ListBoxItem>(button);
                if (item == null) return;

                var result = MessageBox.Show("Project will be deleted permanently.\n\nContinue?", "Delete Project",
                        MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    int indexItem = NameParserExt.GetIndex(item.Name);
                    LamaProject project = model.Projects[indexItem];
                    model.Projects.Remove(project);

                    if (LmDoc.ActiveProjectId == project.Id)
                        LmDoc.ActiveProjectId = model.Projects[0].Id;

                    InitListBoxProjects();
                    Raise_ProjectSelectionChangedEventByListIndex(0);
                }
            }
        }

        #endregion Project

        #region Functions
        /// <summary>
        /// Puts the current .lama file path on the clipboard.
        /// </summary>
        private void BtnCopyToClipBoard_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(LmDoc.LamaFilePath);
        }
        #endregion Functions
        #endregion EventHandling
    }
}
