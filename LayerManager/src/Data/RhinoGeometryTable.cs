/*
 * Records Rhino objects by object ID together with the name of their geometry type, one row per
 * object. Objects are admitted only when their element name equals the table's fixed Name, and
 * AddRhinoGeometryRow merges rows by object ID.
 */
using LayerManager.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LayerManager.Data
{
    class RhinoGeometryTable: RhinoTable
    {
        public RhinoGeometryTable()
        {
            //Columns---------
            var column = new ObjectIDColumn();
            this.Columns.Add(column);
            // A plain column identified by the name GeometryType; AddRow finds it again by that
            // name.
            var geometryTypeColumn = new DataColumn("GeometryType");
            this.Columns.Add(geometryTypeColumn);

            // The Id and Name are fixed rather than generated, so every instance of this table
            // carries the same identity.
            Id = new Guid("b0cd5bb1-0fec-4fc0-b438-084f82f88f58");
            Name = "RhinoGeometryTable";
        }

        //-------------VIRTUAL OVERRIDES--------------------
        protected override Type GetRowType()
        {
            return typeof(RhinoGeometryRow);
        }
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new RhinoGeometryRow(builder);
        }

        //-------------PUBLIC-------------------------
        public RhinoGeometryRow this[int idx]
        {
            get { return (RhinoGeometryRow)Rows[idx]; }
        }

        public RhinoGeometryRow NewRhinoGeometryRow()
        {
            return (RhinoGeometryRow)this.NewRow();
        }

        public void AddRhinoGeometryRow(RhinoGeometryRow row)
        {
            // Adds or merges by Rhino object ID: an existing row with the same ID receives every
            // column value of the passed row, and the passed row is not added.
            if (this.Rows.Count > 0)
            {
                var existingRow = this.Rows.Cast<RhinoGeometryRow>().Where(r => r.GetRhinoObjectID() == row.GetRhinoObjectID()).FirstOrDefault();
                if (existingRow != null)
                {
                    foreach (DataColumn c in Columns)
                        existingRow[c] = row[c];
                    return;
                }
            }
            this.Rows.Add(row);
        }

        public void RemoveRhinoGeometryRow(RhinoGeometryRow row)
        {
            this.Rows.Remove(row);
        }

        public RhinoGeometryRow GetRow(DataColumn col, object value)
        {
            return this.Rows.Cast<DataRow>().Where(r => r is RhinoGeometryRow && r[col].ToString() == value.ToString()).Select(r => r as RhinoGeometryRow).FirstOrDefault();
        }

        public void AddRow(Rhino.DocObjects.RhinoObject rhObj)
        {
            // A null object is ignored and no row is added.
            if (rhObj == null)
                return;

            var row = NewRhinoGeometryRow();
            row.SetRhinoObjectID(rhObj.Id);
            DataColumn geomColumn = Columns.Cast<DataColumn>().Where(c => c.ColumnName == "GeometryType").FirstOrDefault();
            // Stores the name of the geometry's ObjectType, for example "Brep" for a Brep; rows
            // are appended without the merge by object ID.
            row[geomColumn] = rhObj.Geometry.ObjectType.ToString();
            this.Rows.Add(row);
        }

        public bool TryAddRow(Rhino.DocObjects.RhinoObject rhObj)
        {
            string rhName = RhinoHelpers.GetElementName(rhObj) ?? string.Empty;

            // The element name must be non-blank and equal this table's Name, so only objects
            // whose element name is RhinoGeometryTable are added.
            if (string.IsNullOrWhiteSpace(rhName) || rhName != this.Name)
                return false;
            AddRow(rhObj);
            return true;
        }
    }
}
