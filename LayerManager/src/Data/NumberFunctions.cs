/*
 * Aggregations available for numeric values: none, sum, average, minimum or maximum.
 */
#pragma warning disable

using LayerManager.Data;

namespace LayerManager.Data
{
    public enum NumberFunctions
    {
        None,
        Sum,
        Average,
        Min,
        Max
    }
}
