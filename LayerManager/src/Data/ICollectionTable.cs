namespace LayerManager.Data {
    /// <summary>
    /// Marks the tables that collect rows of other tables.
    /// </summary>
    public interface ICollectionTable {
    }
}
