/*
 * Builds a data table whose fixed schema holds an object id, a visibility flag, a color, a layer
 * name and a single text column, and gives it the same extension, class and leaf column handling
 * as the number-valued table. Lookups walk Columns in insertion order and filter by subtype plus
 * an id, a category or a name, returning the first match or null. Removers call those lookups and
 * return quietly when nothing matches. Both constructors lay out the five fixed columns
 * identically; the one taking a Guid keeps a given id and the other generates a new one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LayerManager.Data
{
    /// <summary>
    /// This class implements the same three table interfaces as NumberTable with matching member
    /// bodies; only the fixed columns and the first extension index differ.
    /// </summary>
    public class TextTable : LayerTable, IClassTable, IExtensionTable, ILeafTable
    {
        // First ExtensionColumn index per type
        public int GetFirstExtColIndex() => 5;

        // New
        public TextTable(string name) : base()
        {
            // Five fixed columns are added in this order, so the first extension column index is
            // 5; the two constructors must stay in step.
            ObjectIDColumn objIDcol = new ObjectIDColumn();
            Columns.Add(objIDcol);

            VisibilityColumn visibilityColumn = new VisibilityColumn();
            Columns.Add(visibilityColumn);

            ColorColumn colorCol = new ColorColumn();
            Columns.Add(colorCol);

            LayerNameColumn layerCol = new LayerNameColumn(name);
            Columns.Add(layerCol);

            // The text column takes the place of the min and max value columns used by
            // NumberTable.
            TextColumn textCol = new TextColumn();
            Columns.Add(textCol);


            // A fresh random id marks this as a newly created table rather than a restored one.
            Id = Guid.NewGuid();

            _name = name;
        }

        /// <summary>
        /// Used in serialization deserialization
        /// </summary>
        /// <param name="tableID"></param>
        /// <param name="name"></param>

        public TextTable(Guid tableID, string name) : base()
        {
            // This is the same layout as the other constructor, so loaded and new tables end up
            // with identical column positions.
            ObjectIDColumn objIDcol = new ObjectIDColumn();
            Columns.Add(objIDcol);

            VisibilityColumn visibilityColumn = new VisibilityColumn();
            Columns.Add(visibilityColumn);

            ColorColumn colorCol = new ColorColumn();
            Columns.Add(colorCol);

            LayerNameColumn layerCol = new LayerNameColumn(name);
            Columns.Add(layerCol);

            TextColumn textCol = new TextColumn();
            Columns.Add(textCol);


            // The supplied id is kept as is, so the identity from before saving is preserved.
            Id = tableID;

            _name = name;
        }

        /// <summary>
        /// Returns the first TextColumn found, or null if none is present.
        /// </summary>
        public TextColumn GetTextColumn() => Columns.Cast<DataColumn>()
            .Where(c => c is TextColumn)
            .Select(c => c as TextColumn)
            .FirstOrDefault();

        #region Extension
        public List<ExtensionColumn> GetExtensionColumns() => Columns.Cast<DataColumn>()
            .Where(c => c is ExtensionColumn v)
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

        /// <summary>
        /// The name match uses exact string equality on LamaColumnName, so case differences miss,
        /// and the first match in column order is returned.
        /// </summary>
        public ExtensionColumn GetExtensionColumn(string columnName) => Columns.Cast<DataColumn>()
            .Where(c => c is ExtensionColumn cl && cl.LamaColumnName == columnName)
            .Select(c => c as ExtensionColumn)
            .FirstOrDefault();
        public ExtensionColumn GetExtensionColumn(Guid columnID) => Columns.Cast<DataColumn>()
            .Where(c => c is ExtensionColumn cl && cl.Id == columnID)
            .Select(c => c as ExtensionColumn)
            .FirstOrDefault();
        public void RemoveExtensionColumnByName(string columnName)
        {
            ExtensionColumn col = GetExtensionColumn(columnName);
            if (col == null) return;

            Columns.Remove(col);
        }
        /// <summary>
        /// Takes every extension column in the category, not just the first one.
        /// </summary>
        public void RemoveExtensionColumnsByCategory(Guid categoryID)
        {
            // The list is a separate copy, so removing from Columns in the loop below is safe for
            // the enumeration.
            var cols = GetExtensionColumnsByCategory(categoryID);
            if (cols == null || cols.Count == 0) return;

            foreach (var col in cols) Columns.Remove(col);

        }
        public void RemoveExtensionColumnsByCategory(LamaCategory category)
        {
            // A null category throws on the Id access before anything is removed.
            RemoveExtensionColumnsByCategory(category.Id);

        }
        #endregion


        #region ClassColumn

        /// <summary>
        /// Overloads of AddColumn are chosen by the argument's static type, so ClassColumn and
        /// LeafColumn instances go through their own entry points.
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
        /// Returns the class column whose TableId equals the given id, or null; if several share
        /// it, the first added wins.
        /// </summary>
        public ClassColumn GetClassColumnByTable(Guid tableID) => Columns.Cast<DataColumn>()
            .Where(c => c is ClassColumn cl && cl.TableId == tableID)
            .Select(c => c as ClassColumn)
            .FirstOrDefault();

        public ClassColumn GetClassColumnByTable(LamaTable lmTable) => GetClassColumnByTable(lmTable.Id);
        
        /// <summary>
        /// The argument is compared with LamaColumnName, the same field the name lookups for the
        /// other column kinds use.
        /// </summary>
        public ClassColumn GetClassColumnByTable(string tableName) => Columns.Cast<DataColumn>()
            .Where(c => c is ClassColumn cl && cl.LamaColumnName == tableName)
            .Select(c => c as ClassColumn)
            .FirstOrDefault();
        /// <summary>
        /// Removes at most one column, and nothing if no column has the given TableId.
        /// </summary>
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
        /// Changes Rows, not the schema; every other remover here acts on Columns.
        /// </summary>
        public void RemoveClassRow(LamaRow row)
        {
            Rows.Remove(row);
        }
        #endregion

        #region LeafColumn


        public void AddColumn(LeafColumn col) => Columns.Add(col);
        /// <summary>
        /// Builds the column from its parts and passes it to AddColumn(LeafColumn), so both paths
        /// share one Columns.Add call.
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

        /// <summary>
        /// Only LeafColumn instances are considered, so an extension or class column with the same
        /// name is not returned.
        /// </summary>
        public LeafColumn GetLeafColumn(string columnName) => Columns.Cast<DataColumn>()
            .Where(c => c is LeafColumn cl && cl.LamaColumnName == columnName) 
            .Select(c => c as LeafColumn) 
            .FirstOrDefault(); 
        public LeafColumn GetLeafColumn(Guid columnID) => Columns.Cast<DataColumn>()
            .Where(c => c is LeafColumn cl && cl.Id == columnID)
            .Select(c => c as LeafColumn)
            .FirstOrDefault();
         
        /// <summary>
        /// Returns quietly when no leaf column has that name, so calling it twice is harmless.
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
