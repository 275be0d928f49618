/*
 * Holds rows that each describe one layer and keeps them in step with layers in the Rhino
 * document. New rows get default values, added rows are merged by layer ID, and rows are found by
 * ID, by name or by asking each row whether it accepts a value. The table's own layer is found or
 * created through RhinoHelpers from its Id, Name and LamaData.Id. WriteLayers handles the table's
 * layer before its rows' layers and passes createLayer down, while DeleteLayers removes the rows'
 * layers first and the table's layer last.
 */
using LayerManager.Helpers;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

namespace LayerManager.Data
{
    public abstract class LayerTable : LamaTable, ILayerTable
    {
        //-------- VIRTUALS ---------------
        public override bool IsActive { set { _isActive = value; } get { return _isActive; } }
        //-------------VIRTUAL OVERRIDES--------------------
        protected override Type GetRowType()
        {
            // Together with NewRowFromBuilder this makes NewRow produce LayerRow instances, which
            // the casts in the indexer and in NewLayerRow depend on.
            return typeof(LayerRow);
        }
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new LayerRow(builder);
        }

        //-------------PUBLIC-------------------------
        public LayerRow this[int idx]
        {
            get { return (LayerRow)Rows[idx]; }
        }

        public LayerRow NewLayerRow()
        {
            // Each new row gets a fresh random layer ID, is visible and is black; it is not yet in
            // Rows, so callers set further values and then pass it to AddLayerRow.
            var row = (LayerRow)this.NewRow();
            row.SetLayerID(Guid.NewGuid());
            row.SetLayerIsVisible(true);
            row.SetLayerColor(Color.Black);
            return row;
        }

        public void AddLayerRow(LayerRow row)
        {
            // Adds or merges by layer ID: when a row with the same ID already exists, every column
            // value is copied onto that existing row and the passed row stays outside the table,
            // so layer IDs stay unique within Rows and references to the existing row stay valid.
            if (this.Rows.Count > 0)
            {
                var existingRow = this.Rows.Cast<LayerRow>().Where(r => r.GetLayerID() == row.GetLayerID()).FirstOrDefault();
                if (existingRow != null)
                {
                    foreach (DataColumn c in Columns)
                        existingRow[c] = row[c];
                    return;
                }
            }
            this.Rows.Add(row);
        }
        
        public void AddLayerRow(string layerName)
        {
            // A default row named after the argument goes through the same merge by ID, though its
            // fresh Guid means it is always added as a new row.
            LayerRow row = NewLayerRow();
            row.SetLayerName(layerName);
            AddLayerRow(row);
        }

        public void RemoveRow(LayerRow row)
        {
            Rows.Remove(row);
        }

        public LayerRow GetRow(DataColumn col, object value)
        {
            // Matches by comparing string forms, so a Guid value matches a cell holding that Guid
            // or its text; the first matching LayerRow in Rows order is returned, or null when
            // none matches.
            return this.Rows.Cast<DataRow>().Where(r => r is LayerRow && r[col].ToString() == value.ToString()).Select(r => r as LayerRow).FirstOrDefault();
        }

        public LayerNameColumn GetLayerNameColumn()
        {
            return this.Columns.Cast<DataColumn>().Where(c => c is LayerNameColumn).Select(c => c as LayerNameColumn).FirstOrDefault();
        }
        public ColorColumn GetColorColumn()
        {
            return this.Columns.Cast<DataColumn>().Where(c => c is ColorColumn).Select(c => c as ColorColumn).FirstOrDefault();
        }
        public VisibilityColumn GetIsVisibleColumn()
        {
            return this.Columns.Cast<DataColumn>().Where(c => c is VisibilityColumn).Select(c => c as VisibilityColumn).FirstOrDefault();
        }

        public LayerRow GetRowByLayerID(Guid layerID)
        {
            // GetObjectIDColumn comes from the base table; without such a column there is nothing
            // to match against, so the lookup returns null.
            ObjectIDColumn column = GetObjectIDColumn();
            if(column == null)
                return null;
            return GetRow(column, layerID);
        }

        public LayerRow GetRowByLayerName(string layerName)
        {
            LayerNameColumn column = GetLayerNameColumn();
            if (column == null)
                return null;
            return GetRow(column, layerName);
        }

        public LayerRow GetRowByLayerValue(string layerValue)
        {
            // Each row decides through EvaluateValue whether it accepts the value; when several
            // rows accept it, the first in Rows order wins.
            return Rows.Cast<DataRow>().Where(r => r is LayerRow row && row.EvaluateValue(layerValue)).Select(r => r as LayerRow).FirstOrDefault();
        }

        public Layer GetLayer()
        {
            return GetLayer(true);
        }

        public Layer GetLayer(bool createLayer)
        {

            // With createLayer true the layer is looked up by this table's Id and created with its
            // Name and LamaData.Id when absent; with false it is only looked up and may be null.
            return createLayer ? RhinoHelpers.FindOrCreateLayer(Id, Name, LamaData.Id) : RhinoHelpers.FindLayerByLamaId(Id);
        }

        public void WriteLayer()
        {
            WriteLayer(true);
        }
        public void WriteLayer(bool createLayer)
        {
            Layer layer = GetLayer(createLayer);

            // When no layer is found and none is created, nothing is written; otherwise the
            // document layer takes the table's current Name.
            if (layer == null)
                return;

            layer.Name = Name;
        }

        public void WriteLayers()
        {
            WriteLayers(true);
        }

        public void WriteLayers(bool createLayer)
        {
            WriteLayer(createLayer);
            if(Rows != null && Rows.Count > 0)
            {
                foreach (DataRow dr in Rows)
                {
                    if(dr is LayerRow row)
                        row.WriteLayer(createLayer);
                }
            }
        }

        public void ReadLayers()
        {
            if(Rows == null || Rows.Count == 0)
                return;
            
            foreach (DataRow dr in Rows)
            {
                if(dr is LayerRow row)
                {
                    row.ReadLayer();
                }
            }
        }

        public void DeleteLayer()
        {
            // Passing false only looks the layer up, so deleting never creates a layer first.
            Layer layer = GetLayer(false);
            if (layer != null)
                RhinoHelpers.DeleteLamaLayer(layer);
        }

        public void DeleteLayers()
        {
            if (Rows != null && Rows.Count > 0)
            {
                foreach (DataRow dr in Rows)
                {
                    if (dr is LayerRow row)
                    {
                        row.DeleteLayer();
                    }
                }
            }
            DeleteLayer();
        }

        public Layer GetLayerByValue(object value)
        {
            return GetLayerByValue(value, true);
        }
        public Layer GetLayerByValue(object value, bool createLayer)
        {
            // The value is turned into a string before matching, so callers may pass any type
            // DataHelpers.ConvertToString handles; when no row accepts it, null is returned and no
            // layer is created.
            string valString = DataHelpers.ConvertToString(value);
            LayerRow row = GetRowByLayerValue(valString);
            if (row == null)
                return null;
            return row.GetLayer(createLayer);
        }
    }
}
