/*
 * Builds a small in-memory "Room" drop-down table and a view of all its columns, then checks what
 * ApplyLamaView returns for filters, grouping by a ReducedBy column, number functions and
 * validation views. Column reads one result column as strings. The result names its row-name
 * column after the table, "Room".
 */
using LayerManager.Data;
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace LayerManager.Tests
{
    [Collection("Lama")]
    public class ViewFilterTests
    {
        /// <summary>A table "Room" with the columns Kind and Length, one row per "name,kind,length", and a view of all its columns.</summary>
        private static (DropdownTable, LamaView) Rooms(Type lengthType, bool multiple, params string[] rows)
        {
            var table = new DropdownTable("Room");
            table.AddLeafColumn("Kind", typeof(string), Guid.Empty, false);
            table.AddLeafColumn("Length", lengthType, Guid.Empty, multiple);
            foreach (var values in rows.Select(r => r.Split(',')))
            {
                var row = table.NewLayerRow();
                row.SetLayerName(values[0]);
                row["Kind"] = values[1];
                // Length is stored through the row indexer as a string, whatever type the column
                // has.
                row["Length"] = values[2];
                table.AddLayerRow(row);
            }
            var view = new LamaView("View");
            // The view gets one column view per column of the table, all visible and with no
            // filters.
            view.ImportColumns(table);
            return (table, view);
        }

        private static (DropdownTable, LamaView) Rooms(params string[] rows) => Rooms(typeof(double), false, rows);

        /// <summary>
        /// Defaults to Equal joined by AND, so most tests pass only the value.
        /// </summary>
        private static ColumnViewFilter Filter(string value, FilterFunction function = FilterFunction.Equal, FilterOperand operand = FilterOperand.AND) =>
            new ColumnViewFilter("") { Value = value, FunctionValue = function, OperandValue = operand };

        /// <summary>
        /// ToString turns a DBNull cell into an empty string.
        /// </summary>
        private static string[] Column(DataTable table, string name) => table.Rows.Cast<DataRow>().Select(r => r[name].ToString()).ToArray();

        // ">" on a number column compares numbers, also on grouped rows; a value that is no number keeps no row.
        [Fact]
        public void NumberComparisonsCompareNumbers()
        {
            // As text, "85.56" sorts after "100", so only a numeric comparison leaves out x.
            // Grouped by Kind, z has the values 1 and 2 and w has none, so only y's 120 is above
            // 100.
            var (table, view) = Rooms("A,x,85.56", "B,y,120", "C,z,1", "D,z,2", "E,w,");
            view.LamaColumnViews.GetColumnView("Kind").ReducedBy = true;
            view.LamaColumnViews.GetColumnView("Length").Filters2.Add(Filter("100", FilterFunction.GreaterThan));
            Assert.Equal(new[] { "y" }, Column(table.ApplyLamaView(view), "Kind"));

            view.LamaColumnViews.GetColumnView("Length").Filters2[0].Value = "abc";
            // The non-numeric "abc" must not match any row.
            Assert.Empty(table.ApplyLamaView(view).Rows);
        }

        [Fact]
        public void FiltersOfOneColumnJoinByTheirOperandAndColumnsJoinWithAnd()
        {
            var (table, view) = Rooms("A,x,1", "B,y,1", "C,z,1", "D,x,2");
            view.LamaColumnViews.GetColumnView("Kind").Filters1.Add(Filter("x"));
            // Kind is x OR y, and Length must equal 1. So A (x,1) and B (y,1) pass, C fails on
            // Kind and D fails on Length.
            view.LamaColumnViews.GetColumnView("Kind").Filters1.Add(Filter("y", operand: FilterOperand.OR));
            view.LamaColumnViews.GetColumnView("Length").Filters1.Add(Filter("1"));

            Assert.Equal(new[] { "A", "B" }, Column(table.ApplyLamaView(view), "Room"));
        }

        [Theory]
        [InlineData(FilterFunction.Contains, "'s", "C")]
        [InlineData(FilterFunction.ContainsNot, "'s", "A,B")]
        public void FilterFunctions(FilterFunction function, string value, string expected)
        {
            // Kind "Tom's" holds a single quote, and the filter must still find "'s" inside it.
            var (table, view) = Rooms("A,x,1", "B,y,1", "C,Tom's,1");
            view.LamaColumnViews.GetColumnView("Kind").Filters1.Add(Filter(value, function));

            Assert.Equal(expected, string.Join(",", Column(table.ApplyLamaView(view), "Room")));
        }

        [Fact]
        public void HiddenColumnsStillFilterButAreNotShown()
        {
            var (table, view) = Rooms("A,x,1", "B,y,1");
            var kind = view.LamaColumnViews.GetColumnView("Kind");
            // Hiding the column does not drop its filter, so only B remains. The hidden column is
            // absent from the result.
            kind.IsVisible = false;
            kind.Filters1.Add(Filter("y"));

            var viewTable = table.ApplyLamaView(view);
            Assert.Equal(new[] { "B" }, Column(viewTable, "Room"));
            Assert.Null(viewTable.GetLamaColumn("Kind"));
        }

        [Fact]
        public void GroupedRowsShowTheCommonValueOrVaries()
        {
            var (table, view) = Rooms("A,x,1", "B,x,2", "C,y,3", "D,y,3");
            // Grouping by Kind gives one row per kind. Room names always differ, so they show
            // "varies". Lengths 1 and 2 show "varies", and 3 and 3 show "3".
            view.LamaColumnViews.GetColumnView("Kind").ReducedBy = true;

            var viewTable = table.ApplyLamaView(view);
            Assert.Equal(new[] { "varies", "varies" }, Column(viewTable, "Room"));
            Assert.Equal(new[] { "varies", "3" }, Column(viewTable, "Length"));

            (table, view) = Rooms(typeof(int), false, "A,x,1", "B,x,2", "C,x,2");
            view.LamaColumnViews.GetColumnView("Kind").ReducedBy = true;
            Assert.Equal(new[] { "varies" }, Column(table.ApplyLamaView(view), "Length"));
        }

        [Theory]
        [InlineData(NumberFunctions.Average, "4")]
        [InlineData(NumberFunctions.Min, "2")]
        public void NumberFunctionsReduceTheGroupedRows(NumberFunctions function, string expected)
        {
            // The lengths 2, 3 and 7 average (2+3+7)/3 = 4, and their minimum is 2.
            var (table, view) = Rooms("A,x,2", "B,x,3", "C,x,7");
            view.LamaColumnViews.GetColumnView("Kind").ReducedBy = true;
            view.LamaColumnViews.GetColumnView("Length").NumberFunction = function;

            Assert.Equal(new[] { expected }, Column(table.ApplyLamaView(view), "Length"));
        }

        [Fact]
        public void WholeNumberColumnsAreSummedAsWholeNumbers()
        {
            // 2+3+6 = 11, and an int column shows it as "11".
            var (table, view) = Rooms(typeof(int), false, "A,x,2", "B,x,3", "C,x,6");
            view.LamaColumnViews.GetColumnView("Kind").ReducedBy = true;
            view.LamaColumnViews.GetColumnView("Length").NumberFunction = NumberFunctions.Sum;

            Assert.Equal(new[] { "11" }, Column(table.ApplyLamaView(view), "Length"));
        }

        [Fact]
        public void GroupedMultiValueNumberColumnsShowMultiple()
        {
            // Row A holds two values in one cell, so Sum shows "multiple" instead of a total.
            var (table, view) = Rooms(typeof(double), true, "A,x,1;2", "B,x,3");
            view.LamaColumnViews.GetColumnView("Kind").ReducedBy = true;
            view.LamaColumnViews.GetColumnView("Length").NumberFunction = NumberFunctions.Sum;

            Assert.Equal(new[] { "multiple" }, Column(table.ApplyLamaView(view), "Length"));
        }

        [Fact]
        public void ValidationViewKeepsTheRowsThatBreakItsRule()
        {
            var (table, view) = Rooms("A,x,1", "B,y,1");
            // Setting ViewTableType makes ApplyLamaView return a ValidationViewTable. Kind = x is
            // the rule, so B, which breaks it, is kept.
            view.ViewTableType = ViewTableEnum.ValidationViewTable;
            view.LamaColumnViews.GetColumnView("Kind").Filters1.Add(Filter("x"));

            var check = (ValidationViewTable)table.ApplyLamaView(view);
            Assert.Equal(new[] { "B" }, Column(check, "Room"));
            Assert.False(check.IsFulfilled);

            // With no filter left there is no rule, so IsFulfilled is null rather than true.
            view.LamaColumnViews.GetColumnView("Kind").Filters1.Clear();
            Assert.Null(((ValidationViewTable)table.ApplyLamaView(view)).IsFulfilled);
        }
    }
}
