using LayerManager.Data;
using System;
using Xunit;

namespace LayerManager.Tests
{
    /// <summary>
    /// Tests in the "Lama" collection never run in parallel with each other, since xUnit runs one
    /// collection's tests one after another.
    /// </summary>
    [Collection("Lama")]
    public class ColumnTests
    {
        [Fact]
        public void ChangingTheDataTypeConvertsTheExistingCells()
        {
            var table = new DropdownTable("Thickness");
            table.AddLeafColumn("Length", typeof(string), Guid.Empty, false);
            var column = table.GetLeafColumn("Length");
            table.AddLayerRow("Thin");
            table.AddLayerRow("Thick");
            table[0][column] = "2.50";
            table[1][column] = "wide";

            // Changing the type re-reads every existing cell: "2.50" becomes "2.5", and text that
            // is no number becomes "0".
            column.LamaDataType = typeof(double);

            Assert.Equal("2.5", table[0][column]);
            Assert.Equal("0", table[1][column]);

            // A new number column predicts by regression.
            table.AddLeafColumn("Width", typeof(int), Guid.Empty, false);
            Assert.Equal(LayerManager.Learning.PredictionType.LinearRegression, table.GetLeafColumn("Width").PredType);
        }
    }
}
