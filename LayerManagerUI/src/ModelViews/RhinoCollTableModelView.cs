/*
 * Model view over a Rhino collection table built from LamaData. Update rebuilds the table, the
 * dropdown bindings and one ViewTable per active LamaView, in that order. Assigning RhinoCollTable
 * raises OnChangeRhinoCollTableEvent at once, so during Update the handlers still see the previous
 * LmData, bindings and view tables.
 */
using LayerManager.Data;
using System.Collections.Generic;

namespace LayerManagerUI.ModelViews
{
    public class RhinoCollTableModelView
    {
        // 1. RhinoCollTable
        private RhinoCollectionTable _rhinoCollTable;

        public RhinoCollectionTable RhinoCollTable
        {
            get { return _rhinoCollTable; }
            set
            {
                _rhinoCollTable = value;
                NotifyRhinoCollTableChanged();
            }
        }
        public List<ViewTable> LmViewTables = new List<ViewTable>();
        public LamaData LmData;

        /// <summary>
        /// These start at true and -1 and are only stored by this class.
        /// </summary>
        public bool? DisplayStandardView { get; set; } = true;
        public bool? DisplayFullfilledView { get; set; } = true;
        public bool? DisplayIsNotFullfilledView { get; set; } = true;
        public int SelectedIndex { get; set; } = -1;


        // Internal Properties
        internal BindingList DropDownBindingList = new BindingList();


        // 2. Constructor
        public RhinoCollTableModelView() { }

        // 2.1 Methods
        public void Update(LamaData lmData, bool includeAllObjects)
        {
            // A null lmData leaves RhinoCollTable null, which clears the bindings and the view
            // tables.
            RhinoCollTable = lmData?.LamaTables.RhinoCollectionTable(includeAllObjects);
            LmData = lmData;
            UpdateDropDownBindings();
            SetActiveViewTables();
        }

        public void UpdateDropDownBindings()
        {
            if (RhinoCollTable == null || RhinoCollTable.LamaTables == null)
            {
                DropDownBindingList.Clear();
            }
            else
                DropDownBindingList.UpdateBindings(RhinoCollTable.LamaTables);
        }

        /// <summary>
        /// Null when there is no data, no views or no view of that name; otherwise the collection
        /// table with that view applied.
        /// </summary>
        public ViewTable ApplyView(string viewName)
        {
            if (LmData == null || LmData.LamaViews == null)
                return null;

            var lmView = LmData.LamaViews.GetView(viewName);
            if (lmView == null)
                return null; // View not found

            return RhinoCollTable.ApplyLamaView(lmView);
        }

        public void DisableView() {

        }

        // 2.2 Internal Methods
        internal void SetActiveViewTables()
        {
            // Cleared before the checks so stale view tables never survive a failed update.
            LmViewTables.Clear();
            if (LmData != null && LmData.LamaTables != null && LmData.LamaViews != null && RhinoCollTable != null)
            {
                foreach (LamaView lmView in LmData.LamaViews)
                {
                    // Inactive views are skipped; each active one adds one ViewTable, in LamaViews
                    // order.
                    if (!lmView.IsActive)
                        continue;

                    ViewTable viewTable = RhinoCollTable.ApplyLamaView(lmView);
                    LmViewTables.Add(viewTable);
                }
            }
        }

        // 3. Event
        public event OnChangeRhinoCollTable OnChangeRhinoCollTableEvent;
        public delegate void OnChangeRhinoCollTable();

        // 3.1 Method
        private void NotifyRhinoCollTableChanged()
        {
            OnChangeRhinoCollTableEvent?.Invoke();
        }
    }
}
