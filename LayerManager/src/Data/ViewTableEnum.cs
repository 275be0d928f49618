/*
 * The two kinds of view table: standard and validation.
 */
namespace LayerManager.Data {
    public enum ViewTableEnum {
        StandardViewTable, ValidationViewTable
    }
}
