using System;
using System.Collections.Generic;

namespace LayerManager.Data
{
    /// <summary>
    /// A Table always defaulting to two colums - one true, one false
    /// </summary>
    public class BoolTable : DropdownTable
    {
        /// <summary>
        /// Instantiate without id
        /// if this needs to be a defined well known table, use the constructor with TableID
        /// </summary>
        /// <param name="name">The tables name, a new ID is generated</param>
        public BoolTable(string name) : base(name)
        {
            // set the required base columns
            ObjectIDColumn idColumn = GetObjectIDColumn();
            // These columns come from the base constructor, which has already run by this point.
            LayerNameColumn layerNameColumn = GetLayerNameColumn();

            // set the required base rows
            LayerRow trueRow = NewLayerRow();
            // Each boolean row gets its own new object ID, even when the table ID is fixed.
            trueRow[idColumn] = Guid.NewGuid();
            trueRow[layerNameColumn] = "True";
            // The rows are added in order: "True" first, then "False". AddLayerRow accepts them
            // because the table is still empty.
            AddLayerRow(trueRow);

            LayerRow falseRow = NewLayerRow();
            falseRow[idColumn] = Guid.NewGuid();
            falseRow[layerNameColumn] = "False";
            AddLayerRow(falseRow);

            // This replaces the ID the base constructor generated with another new one, so the
            // final ID is the one set here.
            Id = Guid.NewGuid();
            _name = name;
        }
        /// <summary>
        /// Constructor that should be used in most cases
        /// </summary>
        /// <param name="tableID">The ID of this table</param>
        /// <param name="name">The full table name, not camel naming</param>
        public BoolTable(Guid tableID, string name) : base(tableID, name)
        {
            // set the required base columns
            ObjectIDColumn idColumn = GetObjectIDColumn();
            LayerNameColumn layerNameColumn = GetLayerNameColumn();

            // set the required base rows
            LayerRow trueRow = NewLayerRow();
            trueRow[idColumn] = Guid.NewGuid();
            trueRow[layerNameColumn] = "True";
            AddLayerRow(trueRow);

            LayerRow falseRow = NewLayerRow();
            falseRow[idColumn] = Guid.NewGuid();
            falseRow[layerNameColumn] = "False";
            AddLayerRow(falseRow);

            // The given ID is kept, so a well-known boolean table can be found by the same ID each
            // time.
            Id = tableID;
            _name = name;
        }

        /// <summary>
        /// Adds a new layer row!
        /// </summary>
        /// <param name="row">Row to add</param>
        public void AddLayerRow(LayerRow row)
        {
            //Only 2 rows are allowed
            if (Rows.Count == 2)
                return;

            Rows.Add(row);
        }

        /// <summary>
        /// Removes the given layer row
        /// </summary>
        /// <param name="row">Row to remove</param>
        public void RemoveRow(LayerRow row)
        {
            //This layer table is locked to two layers!
            if (Rows.Count == 2)
                return;

            Rows.Remove(row);
        }
        public void RemoveClassRow(LamaRow row)
        {
            //This layer table is locked to two layers!
            if (Rows.Count == 2)
                return;

            Rows.Remove(row);
        }
        public void RemoveClassRow(string layerName)
        {
            //This layer table is locked to two layers!
            if (Rows.Count == 2)
                return;

            // This lookup only runs when the table does not already hold two rows.
            LamaRow row = GetRowByLayerName(layerName);
            Rows.Remove(row);
        }
    }
}
