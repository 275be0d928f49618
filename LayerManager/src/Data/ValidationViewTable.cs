/*
 * Builds a validation table the same way a standard view table is built, then judges the result.
 * IsFulfilled is true when at least one filter applies to a column in the table and no row
 * survives, false when rows remain, and null when no filter applies. The final filtering step run
 * gets true as its second argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LayerManager.Data
{
    public class ValidationViewTable : ViewTable
    {
        public ValidationViewTable(string name)
        {
            _name = name;
            Id = Guid.NewGuid();
        }
        public bool? IsFulfilled { get; set; }

        internal override ViewTableEnum GetViewTableEnum()
        {
            return ViewTableEnum.ValidationViewTable;
        }
        public override void Init(LamaTable lmTable, LamaView lmView)
        {
            Clear();
            foreach (var c in lmView.LamaColumnViews)
            {
                var lmColumn = lmTable.GetLamaColumn(c.RelatedLamaColumnName)?.CopyLamaColumn(true);
                if (lmColumn == null) continue;
                Columns.Add(lmColumn);
            }
            foreach (var row in lmTable.Rows)
            {
                if (row is LamaRow lmRow)
                    ImportLamaRow(lmRow);
            }
            bool reduces = lmView.Reduces();
            // Without reduction this is the last filtering step, so it gets true; with reduction,
            // FilterTable2 gets true instead.
            FilterTable1(lmView, !reduces);
            if (reduces)
            {
                ReduceTable(lmView);
                FilterTable2(lmView, true);
            }
            bool hasFilters = false;
            foreach (var lmColView in lmView.LamaColumnViews)
            {
                // Only column views whose column is in this table count, and the list checked is
                // the one used last: Filters2 after reducing, otherwise Filters1.
                var lmColumn = GetLamaColumn(lmColView.RelatedLamaColumnName);
                if (lmColumn==null) continue;
                var filters = reduces ? lmColView.Filters2 : lmColView.Filters1;
                if (filters!=null && filters.Count>0)
                {
                    hasFilters = true;
                    break;
                }
            }

            foreach (var lmColView in lmView.LamaColumnViews)
            {
                if (!lmColView.IsVisible)
                {
                    var lmColumn = GetLamaColumn(lmColView.RelatedLamaColumnName);
                    if (lmColumn == null) continue;
                    Columns.Remove(lmColumn);
                }
            }
            // Example: one filter on a column that is in the table leaves 0 rows, giving true; it
            // leaves 3 rows, giving false; no filter on any such column gives null.
            IsFulfilled = hasFilters ? Rows.Count <= 0 : (bool?)null;       
            _sourceLamaTableId = lmTable.Id;
            _sourceLamaViewId = lmView.Id;            
        }
    }
}
