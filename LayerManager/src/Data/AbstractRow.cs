/*
 * Row type adding nothing to LamaRow, built internally from a DataRowBuilder.
 */
using System.Data;

namespace LayerManager.Data
{
    public class AbstractRow : LamaRow
    {
        internal AbstractRow(DataRowBuilder builder) : base(builder)
        {

        }
    }
}
