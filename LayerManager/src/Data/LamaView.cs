/*
 * Models a named view over a table: its column views, and whether it builds a standard or a
 * validation view table. ImportColumns adds a column view for each table column that has none yet.
 * The filter-expression methods hand the work to the column view list. Reduces reports whether any
 * column view reduces. Copy clones the column views; a full copy keeps the ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LayerManager.Data
{
    public class LamaView
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
        public bool IsActive { get; set; } = true;
        public LamaColumnViewList LamaColumnViews { get; set; } = new LamaColumnViewList();
        public ViewTableEnum ViewTableType { get; set; } = ViewTableEnum.StandardViewTable;

        #region constructors
        public LamaView()
        {
            Name = "View";
            Id = Guid.NewGuid();
        }
        public LamaView(string name)
        {
            Name = name;
            Id = Guid.NewGuid();
        }
        public LamaView(string name, Guid id)
        {
            Name = name;
            Id = id;
        }
        #endregion
        public void ClearColumnViews()
        {
            LamaColumnViews.Clear();
        }

        public LamaView Copy(bool fullCopy)
        {
            // A full copy keeps this view's id; otherwise the copy gets a new one. The column
            // views are copied the same way.
            var newLmView = fullCopy ? new LamaView(Name, Id) :
                new LamaView(Name);
            newLmView.IsActive = IsActive;
            newLmView.ViewTableType = ViewTableType;
            foreach (var lmColView in LamaColumnViews)
                newLmView.LamaColumnViews.Add(lmColView.Copy(fullCopy));
            return newLmView;
        }
        public void ImportColumns(LamaTable lmTable)
        {
            // Matching is by column name and existing column views are kept, so a second call adds
            // only the columns that are new. Column views whose column has left the table are not
            // removed, and columns that are not LamaColumn are ignored.
            foreach (var column in lmTable.Columns)
            {
                if (column is LamaColumn lmColumn)
                {
                    var colView = LamaColumnViews.GetColumnView(lmColumn.LamaColumnName);
                    if (colView != null) continue;
                    var newView = new LamaColumnView(lmColumn.LamaColumnName);
                    LamaColumnViews.Add(newView);
                }
            }
        }

        internal void SetViewTableType(string typeName)
        {
            // Exact enum name only; other text leaves ViewTableType unchanged.
            if (typeName == ViewTableEnum.StandardViewTable.ToString()) ViewTableType = ViewTableEnum.StandardViewTable;
            if (typeName == ViewTableEnum.ValidationViewTable.ToString()) ViewTableType = ViewTableEnum.ValidationViewTable;
        }

        public string GetFilterExpression1() => LamaColumnViews.GetFilterExpression1();

        public string GetFilterExpression1(List<LamaColumn> lmColumns) => LamaColumnViews.GetFilterExpression1(lmColumns);

        public string GetFilterExpression2() => LamaColumnViews.GetFilterExpression2();

        public string GetFilterExpression2(List<LamaColumn> lmColumns) => LamaColumnViews.GetFilterExpression2(lmColumns);

        /// <summary>
        /// True when at least one column view has ReducedBy set; an empty list gives false.
        /// </summary>
        public bool Reduces() => LamaColumnViews.FirstOrDefault(c => c.ReducedBy) != null;
    }
}
