using LayerManager.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace LayerManager.Data
{
    /// <summary>
    /// Works like a normal layer, but holds relational information to other tables
    /// </summary>
    public class DropdownTable : LayerTable, IClassTable, IExtensionTable, ILeafTable, ILearningTable
    {
        /// <summary>
        /// Holding variables for calulating relations
        /// </summary>
        private string OldLayerName { get; set; }

        /// <summary>
        /// Calculates the column index at which Extension columns should be inserted
        /// </summary>
        public int GetFirstExtColIndex()
        {
            // Four base columns are added in the constructor (object ID, visibility, colour, layer
            // name), at indices 0 to 3, so extension columns start at index 4. If a base column is
            // added or removed in the constructors, this value has to change with it.
            return 4;
        }


        /// <summary>
        /// Instantiate without id, a new ID is generated
        /// </summary>
        /// <param name="name">The name appears as the dropdowns name in the UI</param>
        public DropdownTable(string name)
        {
            //set the required base columns
            ObjectIDColumn idColumn = new ObjectIDColumn();
            // The order of the base columns matters: GetFirstExtColIndex assumes these four
            // columns come first, in this order.
            Columns.Add(idColumn);

            VisibilityColumn visColumn = new VisibilityColumn();
            Columns.Add(visColumn);

            //add the Layer related columns
            ColorColumn colorColumn = new ColorColumn();
            Columns.Add(colorColumn);

            //add the Layer related columns
            LayerNameColumn layerNameColumn = new LayerNameColumn(name);
            Columns.Add(layerNameColumn);

            //adapt relations if layernames change on the source
            ColumnChanging += new DataColumnChangeEventHandler(OnColumnChanging_AdaptRelations);
            ColumnChanged += new DataColumnChangeEventHandler(OnColumnChanged_AdaptRelations);

            // adapt relations if layers are deleted
            RowDeleting += new DataRowChangeEventHandler(OnRowDeleting_AdaptRelations);

            // A fresh ID means the table cannot be referenced by a known ID. Use the other
            // constructor when another table has to find this one by a fixed ID.
            Id = Guid.NewGuid();
            _name = name;
        }

        /// <summary>
        /// Instantiate with a well defined table ID
        /// </summary>
        /// <param name="tableID">An ID for referencing</param>
        /// <param name="name">The name appears as the dropdowns name in the UI</param>
        public DropdownTable(Guid tableID, string name)
        {
            //set the required base columns
            ObjectIDColumn idColumn = new ObjectIDColumn();
            // The same four base columns are added in the same order as in the other constructor,
            // so both constructors give the same layout, with extension columns starting at index
            // 4.
            Columns.Add(idColumn);

            VisibilityColumn visColumn = new VisibilityColumn();
            Columns.Add(visColumn);

            //add the Layer related columns
            ColorColumn colorColumn = new ColorColumn();
            Columns.Add(colorColumn);

            //add the Layer related columns
            LayerNameColumn layerNameColumn = new LayerNameColumn(name);
            Columns.Add(layerNameColumn);

            //adapt relations if layernames change on the source
            ColumnChanging += new DataColumnChangeEventHandler(OnColumnChanging_AdaptRelations);
            ColumnChanged += new DataColumnChangeEventHandler(OnColumnChanged_AdaptRelations);

            // adapt relations if layers are deleted
            RowDeleting += new DataRowChangeEventHandler(OnRowDeleting_AdaptRelations);

            // The caller's ID is kept as given. Related tables find their class column through
            // this ID, so it must stay stable across sessions.
            Id = tableID;
            _name = name;
        }

        /// <summary>
        /// Event handler collecting old values prior to the change
        /// </summary>
        /// <param name="sender">automatic</param>
        /// <param name="e">automatic</param>
        protected void OnColumnChanging_AdaptRelations(object sender, DataColumnChangeEventArgs e)
        {
            // Only layer name edits record a value. Edits to other columns leave OldLayerName
            // holding the name from the last layer name edit.
            if (e.Column is LayerNameColumn lnCol)
                OldLayerName = DataHelpers.ConvertToString(e.Row[lnCol]);
        }

        /// <summary>
        /// Event handler actually doing stuff to related tables
        /// </summary>
        /// <param name="sender">automatic</param>
        /// <param name="e">automatic</param>
        protected void OnColumnChanged_AdaptRelations(object sender, DataColumnChangeEventArgs e)
        {
            // Without a table collection there are no relations to update. The rename itself still
            // goes ahead.
            if (LamaTables == null)
                return;

            if (e.Column is LayerNameColumn lnCol)
            {
                // The new name is read from the Proposed version. The old name comes from
                // OldLayerName, which the Changing handler captured just before this event.
                string newValue = DataHelpers.ConvertToString(e.Row[lnCol, DataRowVersion.Proposed]);
                // relations are always group to non group tables
                List<LamaTable> relatedTables = LamaTables.GetTablesWithRelatedID(Id);
                // go through all of them
                if (relatedTables != null && relatedTables.Count > 0)
                {
                    foreach (var lmTable in relatedTables)
                    {
                        if (lmTable is IClassTable classTable)
                        {
                            // get the related column
                            DataColumn relatedColumn = classTable.GetClassColumnByTable(Id);
                            if (relatedColumn == null)
                                continue;

                            // get all rows which contain an out of date value
                            List<DataRow> rows = lmTable.GetRows(relatedColumn, OldLayerName, true);
                            // if there are no relations, continue with next table
                            if (rows == null || rows.Count == 0)
                                continue;

                            // change the value
                            foreach (var row in rows)
                            {
                                string value = DataHelpers.ConvertToString(row[relatedColumn]);
                                // The class cell can hold a list of names. Only the entry matching
                                // the old name is replaced, and the other entries stay in place.
                                DataHelpers.ReplaceFromStringList(ref value, OldLayerName, newValue);
                                // Writing the rewritten value back raises that related table's own
                                // column events.
                                row[relatedColumn] = value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event Handler deleting orphan references in related tables
        /// </summary>
        /// <param name="sender">events sender</param>
        /// <param name="e">Event parameters</param>
        protected void OnRowDeleting_AdaptRelations(object sender, DataRowChangeEventArgs e)
        {
            // Without a table collection there is nothing to clean up, and the row is deleted
            // anyway.
            if (LamaTables == null)
                return;
            // is the deleted row a layer row?
            if ((e.Row is LayerRow lrow) && (lrow.Table is LayerTable table))
            {
                // This handler runs on RowDeleting, before the row is removed, so the layer name
                // can still be read from the current row version.
                LayerNameColumn lnCol = table.GetLayerNameColumn();
                string oldValue = DataHelpers.ConvertToString(e.Row[lnCol]);

                // relations are always group to non group tables
                List<LamaTable> relatedTables = LamaTables.GetTablesWithRelatedID(Id);
                // go through all of them
                if (relatedTables == null || relatedTables.Count == 0)
                    return;

                // Each related table that exposes a class column for this table loses the deleted
                // name from its references.
                foreach (var lmTable in relatedTables)
                {
                    if (lmTable is IClassTable classTable)
                    {
                        // get the related column
                        DataColumn relatedColumn = classTable.GetClassColumnByTable(Id);
                        if (relatedColumn == null)
                            continue;

                        // get all rows which contain an out of date value
                        List<DataRow> rows = lmTable.GetRows(relatedColumn, oldValue);
                        // if there are no relations, continue with next table
                        if (rows == null || rows.Count == 0)
                            continue;

                        // change the value
                        foreach (var row in rows)
                        {
                            string value = DataHelpers.ConvertToString(row[relatedColumn]);
                            // Only the deleted name is removed from the list. Other names in a
                            // multi-value cell stay.
                            DataHelpers.RemoveFromStringList(ref value, oldValue);
                            row[relatedColumn] = value;
                        }

                        // The cleaned-up related rows are committed, so they show as unchanged
                        // instead of as pending edits.
                        lmTable.AcceptChanges();
                    }
                }

            }
        }

        /// <summary>
        /// Gets a list of the extension colums defined on this layer table
        /// </summary>
        /// <returns>A list of extension colums</returns>
        public List<ExtensionColumn> GetExtensionColumns()
        {
            // Results follow column order. An empty list, not null, is returned when there are no
            // extension columns.
            return Columns.Cast<DataColumn>()
                .Where(c => c is ExtensionColumn)
                .Select(c => c as ExtensionColumn)
                .ToList();
        }

        /// <summary>
        /// Gets a list of ExtensionColumns based on a certain category
        /// </summary>
        /// <param name="category">Category to consider</param>
        /// <returns>List of extension columns</returns>
        public List<ExtensionColumn> GetExtensionColumnsByCategory(LamaCategory category)
        {
            return Columns.Cast<DataColumn>()
                .Where(c => c is ExtensionColumn t && t.CategoryID == category.Id)
                .Select(c => c as ExtensionColumn)
                .ToList();
        }
        /// <summary>
        /// Gets a list of ExtensionColumns based on a certain category
        /// </summary>
        /// <param name="categoryId">Category Id to consider</param>
        /// <returns>List of extension columns</returns>
        public List<ExtensionColumn> GetExtensionColumnsByCategory(Guid categoryId)
        {
            return Columns.Cast<DataColumn>()
                .Where(c => c is ExtensionColumn t && t.CategoryID == categoryId)
                .Select(c => c as ExtensionColumn)
                .ToList();
        }

        /// <summary>
        /// Gets a specific ExtensionColumn by its name (Name is expected to be given in camel naming)
        /// </summary>
        /// <param name="columnName">Name of the column</param>
        /// <returns>The desired Column</returns>
        public ExtensionColumn GetExtensionColumn(string columnName)
        {
            // When several extension columns share a name, the first in column order is returned.
            // Null is returned when none match.
            return Columns.Cast<DataColumn>()
                .Where(c => c is ExtensionColumn t && t.LamaColumnName == columnName)
                .Select(c => c as ExtensionColumn)
                .FirstOrDefault();
        }

        /// <summary>
        /// Gets a specific ExtensionColumn defined by an ID
        /// </summary>
        /// <param name="columnID">ID of the ExcentionColumn of choice</param>
        /// <returns>An ExtensionColumn object</returns>
        public ExtensionColumn GetExtensionColumn(Guid columnID)
        {
            return Columns.Cast<DataColumn>()
                .Where(c => c is ExtensionColumn t && t.Id == columnID)
                .Select(c => c as ExtensionColumn)
                .FirstOrDefault();
        }

        /// <summary>
        /// Deletes a specific ExtensionColumn from the table
        /// </summary>
        /// <param name="columnName">Name of the columns to delete</param>
        public void RemoveExtensionColumnByName(string columnName)
        {
            ExtensionColumn column = GetExtensionColumn(columnName);

            // An unknown name is ignored, so this call is a no-op when the column does not exist.
            if (column == null)
                return;
            Columns.Remove(column);
        }

        /// <summary>
        /// Removes all ExtensionColumns from a certain category
        /// </summary>
        /// <param name="categoryID">ID of the desired category</param>
        public void RemoveExtensionColumnsByCategory(Guid categoryID)
        {
            List<ExtensionColumn> columns = GetExtensionColumnsByCategory(categoryID);

            if (columns == null || columns.Count == 0)
                return;

            // This loop iterates a separately built list, so removing columns from Columns does
            // not change the sequence being enumerated.
            foreach (DataColumn dcol in columns)
                Columns.Remove(dcol);
        }
        /// <summary>
        /// Removes all ExtensionColumns from a certain category
        /// </summary>
        /// <param name="category">Desired category</param>
        public void RemoveExtensionColumnsByCategory(LamaCategory category)
        {
            // The category must not be null, because its Id is read directly.
            RemoveExtensionColumnsByCategory(category.Id);
        }

        /// <summary>
        /// Adds a ClassColumn
        /// </summary>
        /// <param name="col">Column to add</param>
        public void AddColumn(ClassColumn col)
        {
            Columns.Add(col);
        }

        /// <summary>
        /// Adds a ClassColumn to the table
        /// </summary>
        /// <param name="relatedTable">The table to which the column belongs</param>
        /// <param name="categoryID">ID of the desired category</param>
        /// <param name="isMultiple">Wether or not this should be a double value column</param>
        public void AddClassColumn(LamaTable relatedTable, Guid categoryID, bool isMultiple)
        {
            // The new class column links this table to relatedTable. The rename and delete
            // handlers in relatedTable later find it through its TableId.
            ClassColumn col = new ClassColumn(relatedTable, categoryID, isMultiple);
            Columns.Add(col);
        }

        /// <summary>
        /// Adds a ClassColumn to the table
        /// </summary>
        /// <param name="relatedTable">The table to which the column belongs</param>
        /// <param name="category">The desired category that is present in that table</param>
        /// <param name="isMultiple">Wether or not this should be a double value column</param>
        public void AddClassColumn(LamaTable relatedTable, LamaCategory category, bool isMultiple)
        {
            ClassColumn col = new ClassColumn(relatedTable, category.Id, isMultiple);
            Columns.Add(col);
        }

        /// <summary>
        /// Returns all classcolumns
        /// </summary>
        /// <returns>A list of Columns of the desired Type</returns>
        public List<ClassColumn> GetClassColumns()
        {
            return Columns.Cast<DataColumn>()
                    .Where(c => c is ClassColumn)
                    .Select(c => c as ClassColumn)
                    .ToList();
        }

        /// <summary>
        /// Gets all ClassColumns in this table for a certain category
        /// </summary>
        /// <param name="categoryId">The category we are looking for</param>
        /// <returns>A list of Columns of the desired Type</returns>
        public List<ClassColumn> GetClassColumnsByCategory(Guid categoryId)
        {
            return Columns.Cast<DataColumn>()
                    .Where(c => c is ClassColumn t && t.CategoryID == categoryId)
                    .Select(c => c as ClassColumn)
                    .ToList();
        }

        public List<ClassColumn> GetClassColumnsByCategory(LamaCategory category)
        {
            return GetClassColumnsByCategory(category.Id);
        }

        /// <summary>
        /// Gets a specific ClassColumn rtelating to a certain Table
        /// </summary>
        /// <param name="tableID">ID of the table we are referncing</param>
        /// <returns>A ClassColumn of choice</returns>
        public ClassColumn GetClassColumnByTable(Guid tableID)
        {
            // When several class columns point at the same table, only the first in column order
            // is returned. Both relation handlers use this lookup.
            return Columns.Cast<DataColumn>()
                    .Where(c => c is ClassColumn t && t.TableId == tableID)
                    .Select(c => c as ClassColumn)
                    .FirstOrDefault();
        }
        public ClassColumn GetClassColumnByTable(LamaTable lmTable)
        {
            return GetClassColumnByTable(lmTable.Id);
        }

        /// <summary>
        /// Gets a specific ClassColumn rtelating to a certain Table
        /// </summary>
        /// <param name="tableName">Name of the table we are referncing</param>
        /// <returns>A ClassColumn of choice</returns>
        public ClassColumn GetClassColumnByTable(string tableName)
        {
            // This matches on the column's name, not on the related table's ID.
            return Columns.Cast<DataColumn>()
                    .Where(c => c is ClassColumn t && t.LamaColumnName == tableName)
                    .Select(c => c as ClassColumn)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Removes the ClassColumn at the given table
        /// </summary>
        /// <param name="tableID">The ID of the table we are referecing</param>
        public void RemoveClassColumnByTableID(Guid tableID)
        {
            ClassColumn col = GetClassColumnByTable(tableID);

            if (col == null)
                return;

            Columns.Remove(col);
        }
        /// <summary>
        /// Removes the ClassColumn at the given table
        /// </summary>
        /// <param name="tableName">The name of the table we are referecing</param>
        public void RemoveClassColumnByTableName(string tableName)
        {
            ClassColumn col = GetClassColumnByTable(tableName);

            if (col == null)
                return;

            Columns.Remove(col);
        }

        /// <summary>
        /// Removes a row from this table
        /// </summary>
        /// <param name="layerName">The Layername to the related row</param>
        public void RemoveClassRow(string layerName)
        {
            // If no row has that name, or the row is not a LayerRow, nothing is removed.
            DataRow row = GetRowByLayerName(layerName);

            if (row is LayerRow)
                RemoveClassRow((LayerRow)row);
        }

        /// <summary>
        /// Removes a row from this table
        /// </summary>
        /// <param name="row">The respective Identification row</param>
        public void RemoveClassRow(LamaRow row)
        {
            if (row is LayerRow lrow)
            {
                string layerName = lrow.GetLayerName();
                // The layer name is read before the null check. When there is no table collection,
                // the row is left in place.
                if (LamaTables == null)
                    return;

                // References in related tables are cleared before the row is removed, while the
                // layer name is still known.
                LamaTables.RemoveRelationValue(Id, layerName);
                // Removing the row also raises RowDeleting, which runs the relation cleanup
                // handler.
                Rows.Remove(row);
            }
        }


        /// <summary>
        /// Adds a LeafColumn to the table
        /// </summary>
        /// <param name="col">Column to add</param>
        public void AddColumn(LeafColumn col)
        {
            Columns.Add(col);
        }

        /// <summary>
        /// Adds a leaf column to this table
        /// </summary>
        /// <param name="name">Name of the column</param>
        /// <param name="dataType">Datatype of the column</param>
        /// <param name="categoryID">ID of the category to which this column belongs</param>
        /// <param name="isMultiple">True if more than one value can be attached to the column</param>
        public void AddLeafColumn(string name, Type dataType, Guid categoryID, bool isMultiple)
        {
            // isMultiple lets the column hold more than one value per row.
            LeafColumn col = new LeafColumn(name, dataType, categoryID, isMultiple);

            AddColumn(col);
        }

        /// <summary>
        /// Returns all LeafColumns defined on this table
        /// </summary>
        /// <returns>A list of columns of the desired type</returns>
        public List<LeafColumn> GetLeafColumns()
        {
            return Columns.Cast<DataColumn>()
                    .Where(c => c is LeafColumn)
                    .Select(c => c as LeafColumn)
                    .ToList();
        }

        /// <summary>
        /// Gets all LeafColumns in this table based on a certain category
        /// </summary>
        /// <param name="categoryId">The category we are looking for</param>
        /// <returns>A list of Columns of the desired Type</returns>
        public List<LeafColumn> GetLeafColumnsByCategory(Guid categoryId)
        {
            return Columns.Cast<DataColumn>()
                    .Where(c => c is LeafColumn t && t.CategoryID == categoryId)
                    .Select(c => c as LeafColumn)
                    .ToList();
        }
        /// <summary>
        /// Gets all LeafColumns in this table based on a certain category
        /// </summary>
        /// <param name="category">The category we are looking for</param>
        /// <returns>A list of Columns of the desired Type</returns>
        public List<LeafColumn> GetLeafColumnsByCategory(LamaCategory category)
        {
            return GetLeafColumnsByCategory(category.Id);

        }

        /// <summary>
        /// Gets a specific LeafColumn by its name (Name is expected to be given in Camel naming)
        /// </summary>
        /// <param name="columnName">Name of the column</param>
        /// <returns>The desired Column</returns>
        public LeafColumn GetLeafColumn(string columnName)
        {
            // When several leaf columns share a name, the first in column order is returned. Null
            // is returned when none match.
            return Columns.Cast<DataColumn>()
                    .Where(c => c is LeafColumn t && t.LamaColumnName == columnName)
                    .Select(c => c as LeafColumn)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Gets a specific LeafColumn defined by an ID
        /// </summary>
        /// <param name="columnID">Id of the desired column</param>
        /// <returns>An LeafColumn of the desired Type</returns>
        public LeafColumn GetLeafColumn(Guid columnID)
        {
            return Columns.Cast<DataColumn>()
                    .Where(c => c is LeafColumn t && t.Id == columnID)
                    .Select(c => c as LeafColumn)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Deletes a specific LeafColumn from the table
        /// </summary>
        /// <param name="columnName">Name of the columns to delete</param>
        public void RemoveLeafColumnByName(string columnName)
        {
            LeafColumn column = GetLeafColumn(columnName);

            if (column == null)
                return;

            Columns.Remove(column);
        }

        /// <summary>
        /// Gets all LearningColumns defined on this table
        /// </summary>
        public List<LearningColumn> GetLearningColumns()
        {
            return Columns.Cast<DataColumn>()
                    .Where(c => c is LearningColumn)
                    .Select(c => c as LearningColumn)
                    .ToList();
        }

        /// <summary>
        /// Gets a specific learning column defined by its ID
        /// </summary>
        /// <param name="columnId">Learning Column id</param>
        public LearningColumn GetLearningColumn(Guid columnId)
        {
            // Null is returned when no learning column has this ID.
            return Columns.Cast<DataColumn>()
                    .Where(c => c is LearningColumn t && t.Id == columnId)
                    .Select(c => c as LearningColumn)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Gets a specific learning column defined by its name
        /// </summary>
        /// <param name="columnName">Learningcolumn's name</param>
        public LearningColumn GetLearningColumn(string columnName)
        {
            return Columns.Cast<DataColumn>()
                    .Where(c => c is LearningColumn t && t.LamaColumnName == columnName)
                    .Select(c => c as LearningColumn)
                    .FirstOrDefault();
        }
    }
}
