/*
 * Contract for tables whose rows pair with Rhino layers. It creates, adds and removes layer rows,
 * and exposes the name, color and visibility columns. It finds rows by layer id, name or value,
 * and reads, writes, deletes and fetches layers, optionally creating them.
 */
using Rhino.DocObjects;
using System;

namespace LayerManager.Data
{
    /// <summary>
    /// Attatches and removes Rhino Layers with assigned tables and attribute
    /// </summary>
    public interface ILayerTable {
        /// <summary>
        /// Creates a new LayerRow
        /// </summary>
        /// <returns></returns>
        LayerRow NewLayerRow();
        void AddLayerRow(LayerRow row);
        void RemoveRow(LayerRow row);
        LayerNameColumn GetLayerNameColumn();
        ColorColumn GetColorColumn();
        VisibilityColumn GetIsVisibleColumn();

        LayerRow GetRowByLayerID(Guid layerID);
        LayerRow GetRowByLayerName(string layerName);
        LayerRow GetRowByLayerValue(string layerValue);

        void ReadLayers();
        void WriteLayers();
        void WriteLayer();
        void DeleteLayers();
        Rhino.DocObjects.Layer GetLayer();
        Rhino.DocObjects.Layer GetLayer(bool createLayer);

        Rhino.DocObjects.Layer GetLayerByValue(object value);
        Rhino.DocObjects.Layer GetLayerByValue(object value, bool createLayer);
    }
}
