using LayerManager.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LayerManager.Data
{
    /// <summary>
    /// Generic table whose columns can be extension, class or leaf columns, each kind found again
    /// by its CLR type.
    /// </summary>
    public class AbstractTable : LamaTable,
        IAbstractTable, IClassTable, IExtensionTable, ILeafTable
    {
        #region Abstract Table
        /// <summary>
        /// Always -1 for this table.
        /// </summary>
        public int GetFirstExtColIndex() => -1;
        protected override Type GetRowType()
        {
            return typeof(AbstractRow);
        }

        /// <summary>
        /// Makes every row created by NewRow an AbstractRow, so the casts in the indexer and in
        /// NewAbstractRow hold.
        /// </summary>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new AbstractRow(builder);
        }

        public AbstractRow this[int idx] => (AbstractRow)Rows[idx];

        /// <summary>
        /// The row is only created, not attached; AddAbstractRow must be called to put it in Rows.
        /// </summary>
        public AbstractRow NewAbstractRow()
        {
            return (AbstractRow)NewRow();
        }

        public void AddAbstractRow(AbstractRow row)
        {
            Rows.Add(row);
        }

        public void RemoveRow(AbstractRow row)
        {
            Rows.Remove(row);
        }

        /// <summary>
        /// Find the first row where column matches the value
        /// </summary>
        /// <param name="col">The column the method seaches in.</param>
        /// <param name="value">The value the column must be matching.</param>
        /// <returns></returns>
        public AbstractRow GetRow(DataColumn col, object value)
        {
            // Values are compared as strings, so 1 and "1" match, and DBNull matches an empty
            // string. Returns null when no row matches.
            return Rows.Cast<DataRow>().Where(r => r is AbstractRow && r[col].ToString() == value.ToString()).Select(r => r as AbstractRow).FirstOrDefault();
        }
        #endregion

        #region Extension Column
        public List<ExtensionColumn> GetExtensionColumns()
        {
            // Keeps column order; an empty list, not null, when there are no extension columns.
            return Columns.Cast<DataColumn>().Where(c => c as ExtensionColumn != null).Select(c => c as ExtensionColumn).ToList<ExtensionColumn>();
        }
        public List<ExtensionColumn> GetExtensionColumnsByCategory(LamaCategory category)
        {
            // Compares only the category id; the category object itself is not checked further.
            return Columns.Cast<DataColumn>().Where(c => c as ExtensionColumn != null && (c as ExtensionColumn).CategoryID == category.Id).Select(c => c as ExtensionColumn).ToList<ExtensionColumn>();
        }
        /// <summary>
        /// Get extension columns that match the given category id.
        /// </summary>
        /// <param name="categoryId">ID of the category, extension columns will be based on.</param>
        /// <returns> All matching extension columns.</returns>
        public List<ExtensionColumn> GetExtensionColumnsByCategory(Guid categoryId)
        {
            return Columns.Cast<DataColumn>().Where(c => c as ExtensionColumn != null && (c as ExtensionColumn).CategoryID == categoryId).Select(c => c as ExtensionColumn).ToList<ExtensionColumn>();
        }

        /// <summary>
        /// Find the first extension column that matches the given name or returns NULL if no column matches.
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public ExtensionColumn GetExtensionColumn(string columnName)
        {
            // Matches on LamaColumnName, not on the DataColumn name; the first match wins when
            // names repeat.
            return Columns.Cast<DataColumn>().Where(c => c as ExtensionColumn != null && (c as ExtensionColumn).LamaColumnName == columnName).Select(c => c as ExtensionColumn).FirstOrDefault();
        }

        /// <summary>
        /// Find the first extension column that matches the given id or returns NULL if no column matches.
        /// </summary>
        /// <param name="columnID"></param>
        /// <returns></returns>
        public ExtensionColumn GetExtensionColumn(Guid columnID)
        {
            return Columns.Cast<DataColumn>().Where(c => c as ExtensionColumn != null && (c as ExtensionColumn).Id == columnID).Select(c => c as ExtensionColumn).FirstOrDefault();
        }

        /// <summary>
        /// Remove the first extension column that matches the given name.
        /// </summary>
        /// <param name="columnName"></param>
        public void RemoveExtensionColumnByName(string columnName)
        {
            // A name that matches nothing is ignored.
            ExtensionColumn extCol = GetExtensionColumn(columnName);
            if (extCol == null)
                return;

            Columns.Remove(extCol);
        }

        public void RemoveExtensionColumnsByCategory(Guid categoryID)
        {
            // The list is built before removal, so the column collection is not changed while it
            // is being walked.
            List<ExtensionColumn> extCols = GetExtensionColumnsByCategory(categoryID);
            if (extCols == null || extCols.Count == 0)
                return;

            foreach (DataColumn extCol in extCols)
                Columns.Remove(extCol);
        }

        public void RemoveExtensionColumnsByCategory(LamaCategory category)
        {
            RemoveExtensionColumnsByCategory(category.Id);
        }
        #endregion

        #region Class
        public void AddColumn(ClassColumn col)
        {
            Columns.Add(col);
        }

        /// <summary>
        /// The relation is kept in the column: the related table, the category and whether several
        /// values are allowed.
        /// </summary>
        public void AddClassColumn(LamaTable relatedTable, Guid categoryID, bool isMultiple)
        {
            ClassColumn newCol = new ClassColumn(relatedTable, categoryID, isMultiple);
            Columns.Add(newCol);
        }

        public void AddClassColumn(LamaTable relatedTable, LamaCategory category, bool isMultiple)
        {
            ClassColumn newCol = new ClassColumn(relatedTable, category.Id, isMultiple);
            Columns.Add(newCol);
        }

        /// <summary>
        /// Picks every column whose type is ClassColumn, in column order.
        /// </summary>
        public List<ClassColumn> GetClassColumns()
        {
            return Columns.Cast<DataColumn>().Where(c => c as ClassColumn != null).Select(c => c as ClassColumn).ToList<ClassColumn>();
        }
        public List<ClassColumn> GetClassColumnsByCategory(Guid categoryId)
        {
            return Columns.Cast<DataColumn>().Where(c => c as ClassColumn != null && (c as ClassColumn).CategoryID == categoryId).Select(c => c as ClassColumn).ToList<ClassColumn>();
        }
        public List<ClassColumn> GetClassColumnsByCategory(LamaCategory category)
        {
            return GetClassColumnsByCategory(category.Id);
        }

        /// <summary>
        /// Find the ClassColumn based on relation table
        /// </summary>
        /// <param name="tableID">The table ID</param>
        public ClassColumn GetClassColumnByTable(Guid tableID)
        {
            // Finds the relation by the related table's id; null when this table has no column for
            // it.
            return Columns.Cast<DataColumn>().Where(c => c as ClassColumn != null && (c as ClassColumn).TableId == tableID).Select(c => c as ClassColumn).FirstOrDefault();
        }

        /// <summary>
        /// Find the ClassColumn based on relation table
        /// </summary>
        /// <param name="lmTable">The table</param>
        public ClassColumn GetClassColumnByTable(LamaTable lmTable)
        {
            return GetClassColumnByTable(lmTable.Id);
        }

        /// <summary>
        /// Find the ClassColumn based on relation table
        /// </summary>
        /// <param name="tableName">The source table name</param>
        public ClassColumn GetClassColumnByTable(string tableName)
        {
            // Get the ClassColumn from the table
            return Columns.Cast<DataColumn>().Where(c => c as ClassColumn != null && (c as ClassColumn).LamaColumnName == tableName).Select(c => c as ClassColumn).FirstOrDefault();
        }

        /// <summary>
        /// Remove the ClassColumn based on relation table
        /// </summary>
        /// <param name="tableID">The source table id</param>
        public void RemoveClassColumnByTableID(Guid tableID)
        {
            // Nothing happens when no class column points to the table.
            ClassColumn classCol = GetClassColumnByTable(tableID);
            if (classCol == null)
                return;

            Columns.Remove(classCol);
        }
        /// <summary>
        /// Remove the ClassColumn based on relation table
        /// </summary>
        /// <param name="tableName">The source table name</param>
        public void RemoveClassColumnByTableName(string tableName)
        {
            // The match is on the column's LamaColumnName, which is taken here as the source table
            // name.
            ClassColumn classCol = GetClassColumnByTable(tableName);
            if (classCol == null)
                return;

            Columns.Remove(classCol);
        }

        /// <summary>
        /// Rows.Remove throws if the row is not in this table.
        /// </summary>
        public void RemoveClassRow(LamaRow row)
        {
            Rows.Remove(row);
        }
        #endregion

        #region Leaf
        public void AddColumn(LeafColumn col)
        {
            Columns.Add(col);
        }

        /// <summary>
        /// Builds the leaf column from a plain name and type and adds it through
        /// AddColumn(LeafColumn).
        /// </summary>
        public void AddLeafColumn(string name, Type dataType, Guid categoryID, bool isMultiple)
        {
            LeafColumn newCol = new LeafColumn(name, dataType, categoryID, isMultiple);
            AddColumn(newCol);
        }

        public List<LeafColumn> GetLeafColumns()
        {
            // Picks every column whose type is LeafColumn, in column order.
            return Columns.Cast<DataColumn>().Where(c => c as LeafColumn != null).Select(c => c as LeafColumn).ToList<LeafColumn>();
        }

        public List<LeafColumn> GetLeafColumnsByCategory(Guid categoryId)
        {
            return Columns.Cast<DataColumn>().Where(c => c as LeafColumn != null && (c as LeafColumn).CategoryID == categoryId).Select(c => c as LeafColumn).ToList<LeafColumn>();
        }
        public List<LeafColumn> GetLeafColumnsByCategory(LamaCategory category)
        {
            return GetLeafColumnsByCategory(category.Id);
        }

        /// <summary>
        /// Find the first leaf column that matches the given name or returns NULL if no column matches.
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public LeafColumn GetLeafColumn(string columnName)
        {
            return Columns.Cast<DataColumn>().Where(c => c as LeafColumn != null && (c as LeafColumn).LamaColumnName == columnName).Select(c => c as LeafColumn).FirstOrDefault();
        }

        /// <summary>
        /// Find the first leaf column that matches the given id or returns NULL if no column matches.
        /// </summary>
        /// <param name="columnID"></param>
        /// <returns></returns>
        public LeafColumn GetLeafColumn(Guid columnID)
        {
            return Columns.Cast<DataColumn>().Where(c => c as LeafColumn != null && (c as LeafColumn).Id == columnID).Select(c => c as LeafColumn).FirstOrDefault();
        }

        /// <summary>
        /// Remove the first leaf column that matches the given name.
        /// </summary>
        /// <param name="columnName"></param>
        public void RemoveLeafColumnByName(string columnName)
        {
            // A name that matches nothing is ignored; only the first matching column is removed.
            LeafColumn leaCol = GetLeafColumn(columnName);
            if (leaCol == null)
                return;

            Columns.Remove(leaCol);
        }
        #endregion
    }
}
