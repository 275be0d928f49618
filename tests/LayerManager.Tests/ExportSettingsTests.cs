using LayerManager.Base;
using LayerManager.Data;
using LayerManager.Parser;
using LayerManager.Parser.Export;
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace LayerManager.Tests
{
    [Collection("Lama")]
    public class ExportSettingsTests
    {
        // Written export settings read back into the settings they came from.
        [Fact]
        public void CsvAndExcelSettingsReadBackIntoTheirOwnSettings()
        {
            using var lama = new TestLama();
            var settings = lama.LmBase.Models.GetModel(lama.ModelId).Settings;
            settings.CsvSettings.CsvSeperator = ',';
            settings.CsvSettings.DecimalPlaces = 1;
            settings.ExcelSettings.DecimalPlaces = 5;
            settings.ExcelSettings.Header = false;
            Assert.True(new LamaMainParser().WriteLama(lama.LmBase));

            var read = new LamaMainParser().ReadLama().Models.GetModel(lama.ModelId).Settings;
            Assert.Equal(',', read.CsvSettings.CsvSeperator);
            Assert.Equal(1, read.CsvSettings.DecimalPlaces);
            Assert.True(read.CsvSettings.Header);
            Assert.Equal(5, read.ExcelSettings.DecimalPlaces);
            Assert.False(read.ExcelSettings.Header);
        }

        /// <summary>Exports the view of a table "Room" with rows A and B of Kind x, under a culture that writes ',' for decimals.</summary>
        private static string[] ExportRooms(Action<LamaView> setView)
        {
            var table = new DropdownTable("Room");
            table.AddLeafColumn("Kind", typeof(string), Guid.Empty, false);
            table.AddLeafColumn("Length", typeof(double), Guid.Empty, false);
            table.AddLeafColumn("Sizes", typeof(double), Guid.Empty, true);
            foreach (var (name, length, sizes) in new[] { ("A", "1.256", "1.5;2"), ("B", "2", "3") })
            {
                var row = table.NewLayerRow();
                row.SetLayerName(name);
                row["Kind"] = "x";
                row["Length"] = length;
                row["Sizes"] = sizes;
                table.AddLayerRow(row);
            }
            var view = new LamaView("View");
            view.ImportColumns(table);
            setView(view);
            var csv = new CsvSettings { Header = false, CsvSeperator = ';', DecimalPlaces = 2, DecimalSeperator = '.', MultipleSeperator = '|' };
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");

            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { new CsvParser(csv).WriteCsvFile(table.ApplyLamaView(view), file); }
            finally { CultureInfo.CurrentCulture = culture; }
            var lines = File.ReadAllLines(file);
            File.Delete(file);
            return lines;
        }

        // Numbers are rounded and take the chosen separator whatever the machine's culture.
        [Fact]
        public void CsvExportWritesNumbersWithTheChosenSeparator() =>
            Assert.EndsWith(";x;1.26;1.5|2", ExportRooms(view => { })[0]);

        // A grouped view's "varies" and "multiple" in number columns are no numbers and stay as they are.
        [Fact]
        public void CsvExportKeepsTheTextOfGroupedNumberColumns() =>
            Assert.EndsWith(";x;varies;multiple", Assert.Single(ExportRooms(view => view.LamaColumnViews.GetColumnView("Kind").ReducedBy = true)));
    }
}
