/*
 * Builds a data table whose fixed schema holds an object id, a visibility flag, a color, a layer
 * name and a minimum and a maximum value column, and lets callers attach, find and remove
 * extension, class and leaf columns. Every lookup scans Columns in insertion order and filters by
 * column subtype plus a category id, column id, table id or name, so when several columns match,
 * the one added earliest wins. The removers reuse those lookups and return quietly when nothing
 * matches. Both constructors build the same fixed columns in the same order and differ only in
 * whether the table id is new or supplied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Collections.Concurrent;

namespace LayerManager.Data
{
    public class NumberTable : LayerTable, IClassTable, IExtensionTable, ILeafTable
    {
        /// <summary>
        /// Each constructor adds six fixed columns before anything else, so 6 equals the count of
        /// those columns; adding or removing a fixed column means changing this value too.
        /// </summary>
        public int GetFirstExtColIndex() => 6;

        /// <summary>
        /// Creates a new table with a fresh random id; the same name goes both into the layer name
        /// column and into the stored table name.
        /// </summary>
        public NumberTable (string name) : base()
        {
            // The order of these additions sets each fixed column's position, from the object id
            // column first to the max value column last.
            ObjectIDColumn objIDcol = new ObjectIDColumn();
            Columns.Add(objIDcol);

            VisibilityColumn visibilityColumn = new VisibilityColumn();
            Columns.Add(visibilityColumn);

            ColorColumn colorCol = new ColorColumn();
            Columns.Add(colorCol);

            LayerNameColumn layerCol = new LayerNameColumn(name);
            Columns.Add(layerCol);

            // The min and max columns share one type and are told apart only by ColType, which is
            // the field GetMinColumn and GetMaxColumn filter on.
            ValueColumn minCol = new ValueColumn(ValueColumn.ColumnType.Min, true);
            Columns.Add(minCol);

            ValueColumn maxCol = new ValueColumn(ValueColumn.ColumnType.Max, false);
            Columns.Add(maxCol);

            Id = Guid.NewGuid();

            _name = name;
        }

        /// <summary>
        /// Used in serialization deserialization
        /// </summary>
        /// <param name="tableID"></param>
        /// <param name="name"></param>
        public NumberTable(Guid tableID, string name) : base()
        {
            // This is the same sequence as the other constructor; keeping the two in step keeps
            // column positions identical for new and loaded tables.
            ObjectIDColumn objIDcol = new ObjectIDColumn();
            Columns.Add(objIDcol);

            VisibilityColumn visibilityColumn = new VisibilityColumn();
            Columns.Add(visibilityColumn);

            ColorColumn colorCol = new ColorColumn();
            Columns.Add(colorCol);

            LayerNameColumn layerCol = new LayerNameColumn(name);
            Columns.Add(layerCol);

            ValueColumn minCol = new ValueColumn(ValueColumn.ColumnType.Min, true);
            Columns.Add(minCol);

            ValueColumn maxCol = new ValueColumn(ValueColumn.ColumnType.Max, false);
            Columns.Add(maxCol);

            // The supplied id is reused instead of generating one, so a stored table id survives
            // loading.
            Id = tableID;

            _name = name;
        }

        /// <summary>
        /// Returns null if no column has ColType Min, for example after that column was removed
        /// from Columns.
        /// </summary>
        public ValueColumn GetMinColumn() => Columns.Cast<DataColumn>()
            .Where(c => c is ValueColumn v && v.ColType == ValueColumn.ColumnType.Min)
            .Select(c => c as ValueColumn).FirstOrDefault();
        public ValueColumn GetMaxColumn() => Columns.Cast<DataColumn>()
            .Where(c => c is ValueColumn v
            && v.ColType == ValueColumn.ColumnType.Max)
            .Select(c => c as ValueColumn)
            .FirstOrDefault();


        #region ExtensionColumn
        public List<ExtensionColumn> GetExtensionColumns() => Columns.Cast<DataColumn>()
    .Where(c => c is ExtensionColumn)
    .Select(c => c as ExtensionColumn)
    .ToList();
        public List<ExtensionColumn> GetExtensionColumnsByCategory(LamaCategory category) => Columns.Cast<DataColumn>()
           .Where(c => c is ExtensionColumn e && e.CategoryID == category.Id)
           .Select(c => c as ExtensionColumn)
           .ToList();
        public List<ExtensionColumn> GetExtensionColumnsByCategory(Guid categoryId) => Columns.Cast<DataColumn>()
           .Where(c => c is ExtensionColumn e && e.CategoryID == categoryId)
           .Select(c => c as ExtensionColumn)
           .ToList();
        public ExtensionColumn GetExtensionColumn(string columnName) => Columns.Cast<DataColumn>()
            .Where(c => c is ExtensionColumn cl && cl.LamaColumnName == columnName)
            .Select(c => c as ExtensionColumn)
            .FirstOrDefault();
        public ExtensionColumn GetExtensionColumn(Guid columnID) => Columns.Cast<DataColumn>()
            .Where(c => c is ExtensionColumn cl && cl.Id == columnID)
            .Select(c => c as ExtensionColumn)
            .FirstOrDefault();
        /// <summary>
        /// Removes at most one column, the first extension column whose LamaColumnName equals the
        /// argument with an exact string comparison.
        /// </summary>
        public void RemoveExtensionColumnByName(string columnName)
        {
            ExtensionColumn col = GetExtensionColumn(columnName);
            if (col == null) return;

            Columns.Remove(col);
        }
        public void RemoveExtensionColumnsByCategory(Guid categoryID)
        {
            // The lookup returns a new list, so removing from Columns inside the loop does not
            // disturb the enumeration.
            var cols = GetExtensionColumnsByCategory(categoryID);
            if (cols == null || cols.Count == 0) return;

            foreach (var col in cols) Columns.Remove(col); 

        }
        public void RemoveExtensionColumnsByCategory(LamaCategory category)
        {
            // A null category throws here on the Id access before any column is removed.
            RemoveExtensionColumnsByCategory(category.Id);

        }
        #endregion

        #region ClassColumn
        /// <summary>
        /// DataColumnCollection.Add throws if the column already belongs to a table or its
        /// ColumnName is already used in this one.
        /// </summary>
        public void AddColumn(ClassColumn col) => Columns.Add(col);
        public void AddClassColumn(LamaTable relatedTable, Guid categoryID, bool isMultiple)
        {
            ClassColumn col = new ClassColumn(relatedTable, categoryID, isMultiple);
            Columns.Add(col);
        }
        public void AddClassColumn(LamaTable relatedTable, LamaCategory category, bool isMultiple)
        {
            ClassColumn col = new ClassColumn(relatedTable, category.Id, isMultiple);
            Columns.Add(col);
        }
        public List<ClassColumn> GetClassColumns() => Columns.Cast<DataColumn>()
           .Where(c => c is ClassColumn)
           .Select(c => c as ClassColumn)
           .ToList();
        public List<ClassColumn> GetClassColumnsByCategory(Guid categoryId) => Columns.Cast<DataColumn>()
          .Where(c => c is ClassColumn cl && cl.CategoryID == categoryId)
          .Select(c => c as ClassColumn)
          .ToList();
        public List<ClassColumn> GetClassColumnsByCategory(LamaCategory category) => GetClassColumnsByCategory(category.Id);
        /// <summary>
        /// The match is on TableId, so the column linking to a related table is found from that
        /// table's id; it returns null when none exists.
        /// </summary>
        public ClassColumn GetClassColumnByTable(Guid tableID) => Columns.Cast<DataColumn>()
            .Where(c => c is ClassColumn cl && cl.TableId == tableID)
            .Select(c => c as ClassColumn)
            .FirstOrDefault();
        public ClassColumn GetClassColumnByTable(LamaTable lmTable) => GetClassColumnByTable(lmTable.Id);
        /// <summary>
        /// Despite the parameter name, the argument is compared with the column's LamaColumnName.
        /// </summary>
        public ClassColumn GetClassColumnByTable(string tableName) => Columns.Cast<DataColumn>()
            .Where(c => c is ClassColumn cl && cl.LamaColumnName == tableName)
            .Select(c => c as ClassColumn)
            .FirstOrDefault();
        public void RemoveClassColumnByTableID(Guid tableID)
        {
            ClassColumn col = GetClassColumnByTable(tableID);
            if (col == null) return;

            Columns.Remove(col);
        }
        public void RemoveClassColumnByTableName(string tableName)
        {
            ClassColumn col = GetClassColumnByTable(tableName);
            if (col == null) return;

            Columns.Remove(col);
        }
        /// <summary>
        /// This acts on Rows, not Columns, and is the only member here that changes row data.
        /// </summary>
        public void RemoveClassRow(LamaRow row)
        {
            Rows.Remove(row);
        }

        #endregion

        #region LeafColumn

        public void AddColumn(LeafColumn col) => Columns.Add(col);
        /// <summary>
        /// The call goes through the AddColumn(LeafColumn) overload, so it ends in the same
        /// Columns.Add.
        /// </summary>
        public void AddLeafColumn(string name, Type dataType, Guid categoryID, bool isMultiple)
        {
            LeafColumn col = new LeafColumn(name, dataType, categoryID, isMultiple);
            AddColumn(col);
        }

        public List<LeafColumn> GetLeafColumns() => Columns.Cast<DataColumn>()
            .Where(c => c is LeafColumn)
            .Select(c => c as LeafColumn)
            .ToList();

        public List<LeafColumn> GetLeafColumnsByCategory(Guid categoryId) => Columns.Cast<DataColumn>()
            .Where(c => c is LeafColumn cl && cl.CategoryID == categoryId)
            .Select(c => c as LeafColumn)
            .ToList();
        public List<LeafColumn> GetLeafColumnsByCategory(LamaCategory category) => GetLeafColumnsByCategory(category.Id);

        public LeafColumn GetLeafColumn(string columnName) => Columns.Cast<DataColumn>()
            .Where(c => c is LeafColumn cl && cl.LamaColumnName == columnName)
            .Select(c => c as LeafColumn)
            .FirstOrDefault();
        public LeafColumn GetLeafColumn(Guid columnID) => Columns.Cast<DataColumn>()
            .Where(c => c is LeafColumn cl && cl.Id == columnID)
            .Select(c => c as LeafColumn)
            .FirstOrDefault();

        /// <summary>
        /// A name that matches no leaf column is ignored and no exception is raised.
        /// </summary>
        public void RemoveLeafColumnByName(string columnName)
        {
            LeafColumn col = GetLeafColumn(columnName);
            if (col == null) return;

            Columns.Remove(col);
        }

        #endregion

    }
}
