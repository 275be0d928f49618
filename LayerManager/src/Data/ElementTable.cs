/*
 * Keeps one row per active RhinoElementTable, holding its ID, visibility, color and name, and
 * pushes color edits back to that table. AddLayerRow places each new row at the table's position
 * among the active element tables. The ColumnChanged handler copies a new color to the element
 * table found through the row's object ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino;
using LayerManager.Helpers;

namespace LayerManager.Data
{
    public class ElementTable : LayerTable
    {
        public ElementTable()
        {
            this._name = "Element";
            Id = Guid.Parse("fa516b22-1260-4360-9d5a-c2b72ae329b0");

            ColumnChanged += OnColumnChanged_AdaptLayerColor;

            ObjectIDColumn oidCol = new ObjectIDColumn();
            Columns.Add(oidCol);

            VisibilityColumn visCol = new VisibilityColumn();
            Columns.Add(visCol);

            ColorColumn colCol = new ColorColumn();
            Columns.Add(colCol);

            LayerNameColumn nameCol = new LayerNameColumn(_name);
            Columns.Add(nameCol);

            this.IsActive = true;
        }

        protected void OnColumnChanged_AdaptLayerColor(object sender, DataColumnChangeEventArgs e)
        {
            if (LamaTables == null)
                return;

            if (e.Column is ColorColumn colCol && e.Row is LayerRow lRow)
            {
                LamaTable lTable = LamaTables.GetTable(lRow.GetObjectID());
                if (lTable is RhinoElementTable rhTable)
                {
                    // The proposed value is read, and only a System.Drawing.Color is applied;
                    // DBNull or any other type leaves LayerColor unchanged.
                    object objValue = e.Row[colCol, DataRowVersion.Proposed];

                    if (objValue.GetType() == typeof(System.Drawing.Color))
                    {
                        rhTable.LayerColor = (Color)objValue;
                    }
                }
            }
        }

        public void AddLayerRow(RhinoElementTable rhTable)
        {
            #region Check availability

            if (!rhTable.IsActive)
                return;

            // A row whose layer ID is already rhTable.Id means the table is listed, so no
            // duplicate row is added.
            if (Rows.Count > 0)
            {
                List<Guid> layerIds = Rows.Cast<LayerRow>().Select(r => r.GetLayerID()).ToList();
                if (layerIds.Contains(rhTable.Id))
                    return;
            }

            if (LamaTables == null)
                return;

            List<LamaTable> rhTables = LamaTables.Where(r => r is RhinoElementTable && r.IsActive).ToList();
            if (rhTables == null || rhTables.Count == 0)
                return;

            // idx is rhTable's position among the active RhinoElementTables in LamaTables order; a
            // table missing from that list gets no row.
            int idx = -1;
            for (int i = 0; i < rhTables.Count(); i++)
            {
                if (rhTables[i].Id == rhTable.Id)
                {
                    idx = i;
                    break;
                }
            }

            if (idx == -1)
                return;
            #endregion

            // Create the layer entry
            LayerRow newRow = NewLayerRow();

            newRow.SetLayerID(rhTable.Id);
            newRow.SetLayerIsVisible(true);
            newRow.SetLayerColor(rhTable.LayerColor);
            newRow.SetLayerName(rhTable.Name);

            // Example: with active tables A, B and C and rows for A and C, adding B gives idx 1
            // and inserts the row between them; an idx past the end appends.
            if (idx < Rows.Count)
                Rows.InsertAt(newRow, idx);
            else
                Rows.Add(newRow);
        }
    }
}
