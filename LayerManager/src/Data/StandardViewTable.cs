/*
 * Builds a standard view table from a source table and a view. Init copies the view's columns and
 * every row, filters them with Filters1, and if the view reduces, reduces the rows and then
 * filters with Filters2. Hidden columns are removed last, so filtering and reduction can still use
 * them, and the ids of the source table and view are recorded at the end.
 */
using System;
using System.Collections.Generic;

namespace LayerManager.Data
{
    public class StandardViewTable : ViewTable
    {
        public StandardViewTable(string name)
        {
            _name = name;
            Id = Guid.NewGuid();
        }        
        internal override ViewTableEnum GetViewTableEnum()
        {
            return ViewTableEnum.StandardViewTable;
        }
        public override void Init(LamaTable lmTable, LamaView lmView)
        {
            Clear();
            foreach (var c in lmView.LamaColumnViews) 
            { 
                // Columns follow the order of the column views; a column view whose name the table
                // lacks adds no column.
                var lmColumn = lmTable.GetLamaColumn(c.RelatedLamaColumnName)?.CopyLamaColumn(true); 
                if (lmColumn == null) continue;
                Columns.Add(lmColumn);
            }
            foreach (var row in lmTable.Rows)
            {
                if (row is LamaRow lmRow)
                    ImportLamaRow(lmRow);
            }
            FilterTable1(lmView);
            if (lmView.Reduces())
            {
                ReduceTable(lmView);
                FilterTable2(lmView);
            }
            foreach (var lmColView in lmView.LamaColumnViews)
            {
                if (!lmColView.IsVisible)
                {
                    var lmColumn = GetLamaColumn(lmColView.RelatedLamaColumnName);
                    if (lmColumn == null) continue;
                    // Hidden columns are removed only after filtering and reducing, so their
                    // filters and reduction settings have already been applied.
                    Columns.Remove(lmColumn);       
                }
            }                        
            _sourceLamaTableId = lmTable.Id;
            _sourceLamaViewId = lmView.Id;
        }
    }
}
