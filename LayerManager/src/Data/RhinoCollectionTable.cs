/*
 * Gathers Rhino objects from several element tables into one table keyed by Rhino object ID, with
 * an element-name column telling which element table each row came from. Extension columns and
 * rows are merged in from element tables, and rows are upserted by object ID. Three DataTable
 * event handlers keep relations in other tables consistent: when a row's element name changes or a
 * row is deleted, its object ID is removed from the ID lists stored in class columns of tables
 * related to the element table it belonged to. The changing and changed handlers share
 * OldElementName to compare old and new names.
 */
using LayerManager.Helpers;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LayerManager.Data
{
    public class RhinoCollectionTable : RhinoTable, ICollectionTable
    {
        /// <summary>
        /// Written by the ColumnChanging handler and read by the ColumnChanged handler for the same
        /// edit; it holds the element name the row had before the change.
        /// </summary>
        private string OldElementName { get; set; }

        /// <summary>
        /// The two fixed columns, object ID and element name, occupy indices 0 and 1, so extension
        /// columns start at index 2.
        /// </summary>
        internal int GetFirstExtColIndex() => 2;

        public RhinoCollectionTable()
        {
            //Columns---------
            var column = new ObjectIDColumn();
            this.Columns.Add(column);
            var elementNameColumn = new ElementNameColumn();
            this.Columns.Add(elementNameColumn);
            //Events adaptations for keyrelationships------------------
            this.ColumnChanging += new DataColumnChangeEventHandler(OnColumnChanging_AdaptRelations);
            // ColumnChanging is raised before the new value is stored and ColumnChanged after it,
            // so the old name captured by the first handler is still available when the second one
            // compares.
            this.ColumnChanged += new DataColumnChangeEventHandler(OnColumnChanged_AdaptRelations);
            this.RowDeleting += new DataRowChangeEventHandler(OnRowDeleting_AdaptRelations);

            // The Id and Name are fixed rather than generated, so every instance of this table
            // carries the same identity.
            Id = new Guid("6df1954d-a270-49f0-9eaa-96275a8e8207");
            Name = "RhinoCollectionTable";
        }

        protected void OnColumnChanging_AdaptRelations(object sender, DataColumnChangeEventArgs e)
        {
            // Only element-name edits are tracked; the value read here is still the old one
            // because the change has not been applied yet.
            if (e.Column is ElementNameColumn column)
                OldElementName = DataHelpers.ConvertToString(e.Row[column]);
        }

        protected void OnColumnChanged_AdaptRelations(object sender, DataColumnChangeEventArgs e)
        {
            // Without the table collection there are no related tables to adjust.
            if (LamaTables == null)
                return;

            if (e.Column is ElementNameColumn column)
            {
                string newElementName = DataHelpers.ConvertToString(e.Row[column]);

                // Writing the same name again, for example A to A, leaves all relations untouched.
                if (newElementName == OldElementName)
                    return;

                if (e.Row is RhinoCollectionRow row && row.Table is RhinoTable table)
                {
                    string id = row.GetRhinoObjectID().ToString();

                    // The old name selects the element table the row belonged to before the
                    // change; when no table has that name there are no relations to adjust.
                    LamaTable oldTable = LamaTables.GetTable(OldElementName);

                    if(oldTable == null)
                        return;

                    List<LamaTable> tables = LamaTables.GetTablesWithRelatedID(oldTable.Id);

                    if (tables == null || tables.Count == 0)
                        return;

                    foreach (var t in tables)
                    {
                        if (t is IClassTable classTable)
                        {
                            // The class column of the related table that refers to the old element
                            // table holds the ID lists to edit.
                            DataColumn classColumn = classTable.GetClassColumnByTable(oldTable.Id);

                            if (classColumn == null)
                                return;

                            // Only rows that GetRows matches for this object ID in that column are
                            // edited; tables with no such rows are skipped.
                            List<DataRow> rows = t.GetRows(classColumn, id);

                            if (rows == null || rows.Count == 0)
                                continue;

                            foreach (DataRow r in rows)
                            {
                                string idList = DataHelpers.ConvertToString(r[classColumn]);
                                // The object ID is taken out of the stored list and the shorter
                                // list written back, so after a rename from A to B the object no
                                // longer appears in relations pointing at table A.
                                DataHelpers.RemoveFromStringList(ref idList, id);
                                r[classColumn] = idList;
                            }
                            // Commits the edits in the related table so they are not left as
                            // pending changes.
                            t.AcceptChanges();
                        }
                    }
                }
            }
        }

        protected void OnRowDeleting_AdaptRelations(object sender, DataRowChangeEventArgs e)
        {
            if (LamaTables == null)
                return;

            if (e.Row is RhinoCollectionRow row && row.Table is RhinoCollectionTable table)
            {
                string id = row.GetRhinoObjectID().ToString();

                // On deletion the row's current element name identifies its element table, and the
                // same ID-list cleanup as for a rename runs on every related class table.
                ElementNameColumn nameColumn = table.GetRhinoNameColumn();

                string nameString = DataHelpers.ConvertToString(e.Row[nameColumn]);

                LamaTable elementTable = LamaTables.GetTable(nameString);

                if(elementTable == null)
                    return;

                List<LamaTable> tables = LamaTables.GetTablesWithRelatedID(elementTable.Id);

                if (tables == null || tables.Count == 0)
                    return;

                foreach (var t in tables)
                {
                    if(t is IClassTable classTable)
                    {
                        DataColumn column = classTable.GetClassColumnByTable(elementTable.Id);

                        if (column == null)
                            return;

                        List<DataRow> rows = t.GetRows(column, id);

                        if (rows == null || rows.Count == 0)
                            continue;

                        foreach (DataRow r in rows)
                        {
                            string idList = DataHelpers.ConvertToString(r[column]);
                            DataHelpers.RemoveFromStringList(ref idList, id);
                            r[column] = idList;
                        }
                        t.AcceptChanges();
                    }
                }
            }
        }

        //-------------VIRTUAL OVERRIDES--------------------
        protected override Type GetRowType()
        {
            return typeof(RhinoCollectionRow);
        }
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new RhinoCollectionRow(builder);
        }

        //-------------PUBLIC-------------------------
        public RhinoCollectionRow this[int idx]
        {
            get { return (RhinoCollectionRow)Rows[idx]; }
        }

        public RhinoCollectionRow NewRhinoCollectionRow()
        {
            // The row is created with this table's schema but not added; AddRhinoCollectionRow or
            // Rows.Add puts it in.
            return (RhinoCollectionRow)this.NewRow();
        }

        public void AddRhinoCollectionRow(RhinoCollectionRow row)
        {
            // Adds or merges by Rhino object ID: an existing row with the same ID receives every
            // column value of the passed row, and the passed row itself is not added.
            if (this.Rows.Count > 0)
            {
                var existingRow = this.Rows.Cast<RhinoCollectionRow>().Where(r => r.GetRhinoObjectID() == row.GetRhinoObjectID()).FirstOrDefault();
                if (existingRow != null)
                {
                    foreach (DataColumn c in Columns)
                        existingRow[c] = row[c];
                    return;
                }
            }
            this.Rows.Add(row);
        }

        public void RemoveRhinoCollectionRow(RhinoCollectionRow row)
        {
            this.Rows.Remove(row);
        }

        public RhinoCollectionRow GetRow(DataColumn col, object value)
        {
            return this.Rows.Cast<DataRow>().Where(r => r is RhinoCollectionRow && r[col].ToString() == value.ToString()).Select(r => r as RhinoCollectionRow).FirstOrDefault();
        }

        public void AddRow(RhinoObject rhObj)
        {
            var row = NewRhinoCollectionRow();
            row.SetRhinoObjectID(rhObj.Id);
            // UpdateRhinoRow fills the row from the object's ID; the row is then appended
            // directly, without the merge by object ID.
            row.UpdateRhinoRow();
            this.Rows.Add(row);
        }
        public void AddRow(RhinoElementRow rhinoRow)
        {
            var row = NewRhinoCollectionRow();
            // The element name comes from the source row's table name; when the source table is
            // not an element table, an empty row is still appended.
            if(rhinoRow.Table is RhinoElementTable rhTable)
            {
                row.SetElementName(rhTable.Name);
                row.SetRhinoObjectID(rhinoRow.GetRhinoObjectID());

                List<ExtensionColumn> rhCols = rhTable.GetExtensionColumns();
                List<ExtensionColumn> cols = GetExtensionColumns();
                foreach (var e in rhCols)
                {
                    // Extension columns are matched by Id, not by name; source columns without a
                    // counterpart here are skipped, so their values are not copied.
                    ExtensionColumn col = cols.Where(c => c.Id == e.Id).FirstOrDefault();
                    if (col == null)
                        continue;
                    row[col] = rhinoRow[e];
                }
            }
            this.Rows.Add(row);
        }

        public bool TryAddRow(RhinoObject rhObj)
        {
            string rhName = RhinoHelpers.GetElementName(rhObj) ?? string.Empty;

            // Only objects with a non-blank element name are accepted; unlike an element table,
            // any element name is allowed.
            if (string.IsNullOrWhiteSpace(rhName))
                return false;
            AddRow(rhObj);
            return true;
        }

        public ElementNameColumn GetRhinoNameColumn()
        {
            return this.Columns.Cast<DataColumn>().Where(c => c is ElementNameColumn).Select(c => c as ElementNameColumn).FirstOrDefault();
        }

        /// <summary>
        /// Merges an element table in two steps: missing extension columns are added first so the
        /// copied rows have columns for their values, then every element row is copied and stamped
        /// with the element table's name.
        /// </summary>
        public void AddRhinoTable(RhinoElementTable rhTable)
        {
            List<ExtensionColumn> rhCols = rhTable.GetExtensionColumns();
            List<ExtensionColumn> cols = GetExtensionColumns();
            if (rhCols != null && rhCols.Count > 0)
            {
                foreach (ExtensionColumn rhExtCol in rhCols)
                {
                    // A column counts as present when one here has the same LamaColumnName, so
                    // merging the same table twice adds no duplicate columns.
                    if (cols.Where(c => c.LamaColumnName == rhExtCol.LamaColumnName).FirstOrDefault() == null)
                    {
                        if(rhExtCol is ClassColumn rhCol)
                        {
                            ClassColumn column = new ClassColumn(rhCol.LamaColumnName, rhCol.LamaDataType, rhCol.CategoryID, rhCol.TableId, rhCol.PredType, rhCol.IsMultiple);
                            // Setting the Id keeps this column matchable by Id against the source
                            // column; the leaf column below receives its Id through the
                            // constructor instead.
                            column.Id = rhCol.Id;
                            AddColumn(column);
                        }
                        if(rhExtCol is LeafColumn rhLeaf)
                        {
                            LeafColumn column = new LeafColumn(rhLeaf.LamaColumnName, rhLeaf.LamaDataType, rhLeaf.CategoryID ,rhLeaf.Id, rhLeaf.IsMultiple);
                            AddColumn(column);
                        }
                    }
                }
            }

            if(rhTable != null && rhTable.Rows.Count > 0)
            {
                foreach (DataRow dr in rhTable.Rows)
                {
                    if (dr is RhinoElementRow rhRow)
                    {
                        var row = NewRhinoCollectionRow();
                        row.CopyValues(rhRow);
                        row.SetElementName(rhTable.Name);
                        // Going through the merge by object ID means re-adding a table updates its
                        // rows instead of duplicating them.
                        AddRhinoCollectionRow(row);
                    }
                }
            }
        }
    }
}
