namespace LayerManager.Data {
    /// <summary>
    /// Marks the columns that hold a property of the Rhino layer of a row.
    /// </summary>
    public interface ILayerColumn {
    }
}
