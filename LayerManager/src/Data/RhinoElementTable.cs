/*
 * Holds the Rhino objects that belong to one named element, one row per object ID. Objects are
 * admitted only when their element name equals the table's Name, and rows are merged by object ID.
 * Activating the table registers it in the collection's element table and deactivating removes its
 * row there. When a row is deleted, its object ID is removed from the class columns of related
 * tables that refer to this table's Id, and RemoveClassRow clears relation values before removing
 * a row.
 */
using LayerManager.Helpers;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

namespace LayerManager.Data
{
    public class RhinoElementTable: RhinoTable
    {
        /// <summary>
        /// Activation adds this table to the collection's element table and deactivation removes
        /// the row carrying this table's Id; without the collection or its element table only the
        /// flag changes.
        /// </summary>
        public override bool IsActive {  get { return _isActive; } set { _isActive = value; if (LamaTables != null && LamaTables.Elementtable != null) { if (value) { LamaTables.Elementtable.AddLayerRow(this); } else { LayerRow row = LamaTables.Elementtable.GetRowByLayerID(Id); if (row != null) LamaTables.Elementtable.RemoveRow(row); } } } }

        /// <summary>
        /// Defaults to black.
        /// </summary>
        internal Color LayerColor { get; set; } = Color.Black;

        public RhinoElementTable(string name)
        {
            //Columns---------
            var column = new ObjectIDColumn();
            this.Columns.Add(column);

            //Events adaptations for keyrelationships------------------
            this.RowDeleting += new DataRowChangeEventHandler(OnRowDeleting_AdaptRelations);

            // A new random Id is generated; the other constructor takes an existing Id so a table
            // can keep a known identity.
            Id = Guid.NewGuid();
            Name = name;
        }

        public RhinoElementTable(Guid tableID, string name)
        {
            //Columns---------
            var column = new ObjectIDColumn();
            this.Columns.Add(column);
            //Events adaptations for keyrelationships------------------
            this.RowDeleting += new DataRowChangeEventHandler(OnRowDeleting_AdaptRelations);

            Id = tableID;
            Name = name;
        }

        protected void OnRowDeleting_AdaptRelations(object sender, DataRowChangeEventArgs e)
        {
            if (LamaTables == null)
                return;

            if (e.Row is RhinoElementRow row && row.Table is RhinoElementTable table)
            {
                string id = row.GetRhinoObjectID().ToString();

                // Related tables are found by this table's Id, so relations follow the table even
                // when its Name changes.
                List<LamaTable> tables = LamaTables.GetTablesWithRelatedID(Id);

                if (tables == null || tables.Count == 0)
                    return;

                foreach (var t in tables)
                {
                    if (t is IClassTable classTable)
                    {
                        // A related class table without a column for this table is skipped.
                        DataColumn column = classTable.GetClassColumnByTable(Id);

                        if (column == null)
                            continue;

                        // Only rows that GetRows matches for the deleted object's ID in that class
                        // column are edited.
                        List<DataRow> rows = t.GetRows(column, id);

                        if (rows == null || rows.Count == 0)
                            continue;

                        foreach (DataRow r in rows)
                        {
                            string idList = DataHelpers.ConvertToString(r[column]);
                            // The deleted object's ID is taken out of each stored ID list and the
                            // shorter list is written back.
                            DataHelpers.RemoveFromStringList(ref idList, id);
                            r[column] = idList;
                        }
                        // Commits the edits in the related table so they are not left as pending
                        // changes.
                        t.AcceptChanges();
                    }
                }
            }
        }

        //-------------VIRTUAL OVERRIDES--------------------
        protected override Type GetRowType()
        {
            return typeof(RhinoElementRow);
        }
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new RhinoElementRow(builder);
        }

        //-------------PUBLIC-------------------------
        public RhinoElementRow this[int idx]
        {
            get { return (RhinoElementRow)Rows[idx]; }
        }

        public RhinoElementRow NewRhinoElementRow()
        {
            return (RhinoElementRow)this.NewRow();
        }

        public void AddRhinoElementRow(RhinoElementRow row)
        {
            // Adds or merges by Rhino object ID: an existing row with the same ID receives every
            // column value of the passed row, and the passed row is not added.
            if (this.Rows.Count > 0)
            {
                var existingRow = this.Rows.Cast<RhinoElementRow>().Where(r => r.GetRhinoObjectID() == row.GetRhinoObjectID()).FirstOrDefault();
                if (existingRow != null)
                {
                    foreach (DataColumn c in Columns)
                        existingRow[c] = row[c];
                    return;
                }
            }
            this.Rows.Add(row);
        }

        public void RemoveRhinoElementRow(RhinoElementRow row)
        {
            this.Rows.Remove(row);
        }

        public RhinoElementRow GetRow(DataColumn col, object value)
        {
            return this.Rows.Cast<DataRow>().Where(r => r is RhinoElementRow && r[col].ToString() == value.ToString()).Select(r => r as RhinoElementRow).FirstOrDefault();
        }

        public void AddRow(RhinoObject rhObj)
        {
            var row = NewRhinoElementRow();
            row.SetRhinoObjectID(rhObj.Id);
            // The row is filled from the object first, so a merge below copies the refreshed
            // values onto any existing row with the same object ID.
            row.UpdateRhinoRow();
            if (this.Rows.Count > 0)
            {
                var existingRow = this.Rows.Cast<RhinoElementRow>().Where(r => r.GetRhinoObjectID() == row.GetRhinoObjectID()).FirstOrDefault();
                if (existingRow != null)
                {
                    foreach (DataColumn c in Columns)
                        existingRow[c] = row[c];
                    return;
                }
            }
            this.Rows.Add(row);
        }

        public bool TryAddRow(RhinoObject rhObj)
        {
            string rhName = RhinoHelpers.GetElementName(rhObj) ?? string.Empty;

            // The object's element name must be non-blank and equal to this table's Name; for
            // example, an object named A is rejected by a table named B.
            if (string.IsNullOrWhiteSpace(rhName) || rhName != this.Name)
                return false;
            AddRow(rhObj);
            return true;
        }

        public void RemoveClassRow(Guid objId)
        {
            // Writes progress messages to the Rhino command line.
            RhinoApp.WriteLine("RemoveClassRow(ObjId)");
            // GetRowByObjectID comes from the base table; an unknown object ID leaves the table
            // unchanged.
            DataRow row = GetRowByObjectID(objId);
            if (row == null)
                return;
            RhinoApp.WriteLine("RowFound");
            if(row is RhinoRow rRow)
                RemoveClassRow(rRow);

        }
        public void RemoveClassRow(LamaRow row)
        {
            if(row is RhinoRow rhRow)
            {
                Guid rhObjId = rhRow.GetObjectID();

                // Without the table collection the method returns before the row is removed.
                if (LamaTables == null)
                    return;

                // Relation values pointing at this object are cleared across the collection before
                // the row itself is removed.
                LamaTables.RemoveRelationValue(Id, rhObjId);

                this.Rows.Remove(row);
            }
        }

        public void ReadRhinoObjects(ObjRef[] objRefs)
        {
            foreach (var objRef in objRefs)
            {
                // Each referenced object goes through TryAddRow, so objects with another element
                // name are skipped without error.
                TryAddRow(objRef.Object());
            }
        }
    }
}
