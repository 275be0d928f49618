using LayerManager.Data;
using LayerManager.Parser;
using LayerManager.Parser.Export;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace LayerManager.Tests
{
    [Collection("Lama")]
    public class ViewManagerTests
    {
        /// <summary>
        /// Gives "Wall" a number column "Length", draws and selects walls with the given thicknesses
        /// and lengths, and reads the selection as the panel does before it opens the ViewManager.
        /// </summary>
        private static void SelectWalls(TestLama lama, LamaData data, params (string[] Thicknesses, string Length)[] walls)
        {
            var wall = (RhinoElementTable)data.LamaTables.GetTable("Wall");
            wall.AddLeafColumn("Length", typeof(double), data.LamaCategories[0].Id, false);
            foreach (var (thicknesses, length) in walls)
            {
                var obj = Draw.Wall(lama.Doc, data, thicknesses);
                obj.Attributes.SetUserString(wall.GetLeafColumn("Length").Id.ToString(), length);
                lama.Doc.Objects.Select(obj.Id, true);
            }
            data.ReadSelectedRhinoObjects();
        }

        private static LamaColumnView AddColumn(LamaView view, string name)
        {
            var column = new LamaColumnView(name);
            view.LamaColumnViews.Add(column);
            return column;
        }

        // Views are added (standard and validation), renamed, copied, switched off,
        // cleared, deleted and moved as the ViewManager does it.
        [Fact]
        public void ViewManagerAddsRenamesCopiesClearsDeletesAndMovesViews()
        {
            using var lama = new TestLama();
            var views = lama.Start().LamaViews;
            views.Add(new LamaView { ViewTableType = ViewTableEnum.StandardViewTable });
            views.Add(new LamaView { ViewTableType = ViewTableEnum.ValidationViewTable });
            Assert.Equal(["View", "View1"], views.Select(v => v.Name));
            views.Rename(views[1], "View1"); // a rename confirmed without change
            views.Rename(views[0], "View1"); // a clash with another view
            Assert.Equal(["View11", "View1"], views.Select(v => v.Name));

            views[1].Name = "Check"; // TextBox_LostFocus
            AddColumn(views[1], "Thickness");
            views.Add(views[1].Copy(false)); // MenuCopyView_Click
            views[2].IsActive = false;
            views[1].ClearColumnViews(); // MenuClearView_Click
            views.RemoveAt(0); // MenuDeleteView_Click
            var moved = views[1]; // PlaceHolder_DropItem, before the first view
            views.RemoveAt(1);
            views.Insert(0, moved);

            Assert.Equal(["Check1", "Check"], views.Select(v => v.Name));
            Assert.All(views, v => Assert.Equal(ViewTableEnum.ValidationViewTable, v.ViewTableType));
            Assert.Equal([1, 0], views.Select(v => v.LamaColumnViews.Count));
            Assert.NotEqual(views[0].Id, views[1].Id);
        }

        // A view's columns, grouped by thickness with the lengths summed, filtered before
        // and after grouping (on two columns), and with the object id hidden, give its rows.
        [Fact]
        public void ViewColumnsGroupSumFilterAndHide()
        {
            using var lama = new TestLama();
            var data = lama.Start();
            SelectWalls(lama, data, (["Thin"], "2"), (["Thin"], "3"), (["Thick"], "4"), (["Thin"], "9"));
            var view = new LamaView("Lengths");
            data.LamaViews.Add(view);

            // SetColumnViewItems.BtnOk_Click, with the filters of SetFilter
            AddColumn(view, "ObjectID").IsVisible = false;
            var thickness = AddColumn(view, "Thickness");
            thickness.ReducedBy = true;
            var length = AddColumn(view, "Length");
            length.NumberFunction = NumberFunctions.Sum;
            length.Filters1.Add(new ColumnViewFilter("Length") { FunctionValue = FilterFunction.NotEqual, Value = "9" });
            thickness.Filters2.Add(new ColumnViewFilter("Thickness") { Value = "Thin" });
            length.Filters2.Add(new ColumnViewFilter("Length") { Value = "5" });

            var shown = data.LamaTables.RhinoCollectionTable().ApplyLamaView(view); // ViewManager.InitDataGrid
            Assert.Equal(["Thickness", "Length"], shown.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(["Thin|5"], shown.Rows.Cast<DataRow>().Select(r => r[0] + "|" + r[1]));
        }

        // A view is exported as CSV with the export settings kept in the .lama file, whatever the
        // machine's culture.
        [Fact]
        public void CsvExportWritesTheViewRowsWithTheStoredSettings()
        {
            using var lama = new TestLama();
            var lmBase = new LamaMainParser().ReadLama(); // kept by Lama_Manage
            var stored = lmBase.GetModel(lama.ModelId).Settings.CsvSettings;
            stored.Header = false;
            stored.CsvSeperator = '|';
            stored.MultipleSeperator = '+';
            stored.DecimalPlaces = 1;
            stored.DecimalSeperator = '.';
            Assert.True(new LamaMainParser().WriteLama(lmBase));
            var data = lama.Start();
            ((RhinoElementTable)data.LamaTables.GetTable("Wall")).GetExtensionColumn("Thickness").IsMultiple = true;
            SelectWalls(lama, data, (["Thin", "Thick"], "2.34"), (["Thin"], "4.56"));
            var view = new LamaView("Export");
            data.LamaViews.Add(view);
            AddColumn(view, "Thickness");
            AddColumn(view, "Length");

            // LamaPanel.BtnOpenViewManager_Click, ViewManager.BtnExport_Click
            var settings = new LamaMainParser().ReadLamaBase().GetModel(lama.ModelId).Settings.CsvSettings;
            var file = Path.Combine(lama.Folder, "Walls.csv");
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a machine that writes ',' for decimals
            try { new CsvParser(settings).WriteCsvFile(data.LamaTables.RhinoCollectionTable().ApplyLamaView(view), file); }
            finally { CultureInfo.CurrentCulture = culture; }

            Assert.Equal(["Thin+Thick|2.3", "Thin|4.6"], File.ReadAllLines(file));
        }
    }
}
