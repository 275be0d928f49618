/*
 * Applies table, row and column edits directly through LamaTables, rows and columns, then checks
 * the results. WriteLayers(true) stands in for OK, and the parser round trip checks what is
 * stored. Each test starts Lama on the file from TestLama, which holds Thickness (Thin, Thick) and
 * Wall linked to it.
 */
using LayerManager.Data;
using LayerManager.Helpers;
using LayerManager.Parser;
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using Xunit;

namespace LayerManager.Tests
{
    [Collection("Lama")]
    public class TableManagerTests
    {
        /// <summary>
        /// Gives row layer names in row order and column names in ordinal order, so the assertions
        /// also check ordering.
        /// </summary>
        private static string[] RowNames(LamaTable table) => table.Rows.Cast<LayerRow>().Select(r => r.GetLayerName()).ToArray();

        private static string[] ColumnNames(LamaTable table) => table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();

        // The table manager creates a table of each kind, renames, deactivates, reorders,
        // copies, clones, clears and deletes tables; OK rebuilds the Lama layers from them.
        [Fact]
        public void TableManagerEditsTablesAndOkRebuildsTheLayers()
        {
            using var lama = new TestLama();
            var data = lama.Start();
            var tables = data.LamaTables;
            var wall = tables.GetTable("Wall");
            var thickness = tables.GetTable("Thickness");
            // Each new table is named "Table" and renamed on adding. The list becomes Thickness,
            // Wall, Table, Table1, Table2, Table3, Table4.
            tables.Add(new RhinoElementTable("Table") { IsActive = true });
            tables.Add(new DropdownTable("Table") { IsActive = true });
            tables.Add(new BoolTable("Table") { IsActive = true });
            tables.Add(new NumberTable("Table") { IsActive = true });
            tables.Add(new TextTable("Table") { IsActive = true });
            // Index 2 is the element table "Table". Index 5 is the number table "Table3", which is
            // deactivated.
            tables[2].Name = "Slab";
            thickness.Name = "Depth";
            tables[5].IsActive = false;
            // Swapping the first two entries gives Wall, Depth, Slab, Table1, Table2, Table3,
            // Table4.
            tables.Move(0, 1);
            // Copy(false) appends "Depth1", which the assertions show keeps Thin and Thick under a
            // new Id. CloneLama appends "Depth2", which has no rows.
            tables.Add(thickness.Copy(false));
            tables.Add(thickness.CloneLama());
            // Index 4 is the bool table "Table2". Index 3, removed next, is the drop-down table
            // "Table1", which leaves the eight asserted names.
            tables[4].ClearLamaTable();
            var deleted = tables[3];
            tables.Remove(deleted);
            // WriteLayers(true) runs only after every edit, so the layers must reflect the final
            // list.
            data.WriteLayers(true);

            Assert.Equal(new[] { "Wall", "Depth", "Slab", "Table2", "Table3", "Table4", "Depth1", "Depth2" }, tables.Select(t => t.Name));
            // Wall's link column follows the rename of Thickness to Depth.
            Assert.Equal(new[] { "ObjectID", "Depth" }, ColumnNames(wall));
            Assert.Empty(tables[3].Rows);
            Assert.Equal(new[] { "Thin", "Thick" }, RowNames(tables[6]));
            Assert.Empty(tables[7].Rows);
            Assert.NotEqual(thickness.Id, tables[6].Id);
            // Only the two element tables, Wall and Slab, sit under the element layer, in list
            // order.
            Assert.Equal(new[] { "Wall", "Slab" }, RhinoHelpers.FindLayerByLamaId(tables.Elementtable.Id).GetChildren().Select(l => l.Name));
            // A LayerTable has a layer with its name only while it is active. The inactive
            // "Table3" must have none.
            foreach (var t in tables.Where(t => t is LayerTable))
                Assert.Equal(t.IsActive ? t.Name : null, RhinoHelpers.FindLayerByLamaId(t.Id)?.Name);
            Assert.Null(RhinoHelpers.FindLayerByLamaId(deleted.Id));
            foreach (var t in new[] { thickness, tables[6] })
                Assert.Equal(new[] { "Thin", "Thick" }, RhinoHelpers.FindLayerByLamaId(t.Id).GetChildren().Select(l => l.Name));
            // deleting a table with rows removes its layer too
            var withRows = tables[6];
            // Depth1 still has its Thin and Thick rows when it is removed. A second WriteLayers
            // must delete its layer anyway.
            tables.Remove(withRows);
            data.WriteLayers(true);
            Assert.Null(RhinoHelpers.FindLayerByLamaId(withRows.Id));
            // a copy of an element table starts without its objects, which keep their element
            var obj = Draw.Object(lama.Doc, wall);
            data.ReadRhinoObjects();
            tables.Add(wall.Copy(false));
            // After writing the objects back, the object must still report Wall as its element.
            data.WriteRhinoObjects();
            Assert.Empty(tables[^1].Rows);
            Assert.Equal("Wall", obj.GetElementName());
        }

        // Rows of a drop-down table are added below the selection, edited (name, colour,
        // multi-value cell), deleted and moved; renaming a value renames it in the linked element
        // rows, and OK writes the row layers with their ids.
        [Fact]
        public void LayerTableRowsAreAddedEditedDeletedAndMoved()
        {
            using var lama = new TestLama();
            var data = lama.Start();
            var thickness = (DropdownTable)data.LamaTables.GetTable("Thickness");
            var wall = (RhinoElementTable)data.LamaTables.GetTable("Wall");
            // The multi-value Tags column is placed in category "General", the first category in
            // the data.
            var tags = new LeafColumn("Tags", typeof(string), data.LamaCategories[0].Id, true);
            thickness.AddColumn(tags);
            var wallRow = wall.NewRhinoElementRow();
            wallRow.SetRhinoObjectID(Guid.NewGuid());
            // The wall row links to "Thick", which is renamed to "Heavy" later and must follow.
            wallRow[wall.GetClassColumnByTable(thickness)] = "Thick";
            wall.Rows.Add(wallRow);

            // The new row is appended at index 2 and moved up to index 1, giving Thin, new, Thick.
            thickness.AddLayerRow(thickness.NewLayerRow());
            thickness.MoveRow(2, 1);
            var added = thickness[1];
            added.SetLayerName("Medium");
            added.SetLayerColor(Color.Red);
            // ConcatToString stores several values in one cell, and ConvertToString splits them
            // back for the assertion.
            added[tags] = new[] { "a", "b" }.ConcatToString();
            // Index 2 is now Thick, which becomes Heavy. Removing index 0 (Thin) leaves Medium,
            // Heavy, and the move swaps them.
            thickness[2].SetLayerName("Heavy");
            thickness.Rows.RemoveAt(0);
            thickness.MoveRow(1, 0);
            data.WriteLayers(true);

            Assert.Equal(new[] { "Heavy", "Medium" }, RowNames(thickness));
            Assert.Equal("Heavy", wallRow[wall.GetClassColumnByTable(thickness)]);
            var medium = thickness[1];
            Assert.Equal(Color.Red, medium.GetLayerColor());
            Assert.Equal(new[] { "a", "b" }, DataHelpers.ConvertToString(medium[tags]).ToList<string>());
            var layers = RhinoHelpers.FindLayerByLamaId(thickness.Id).GetChildren();
            Assert.Equal(new[] { "Heavy", "Medium" }, layers.Select(l => l.Name));
            // Each child layer must carry its row's layer id as its Lama id, in row order.
            Assert.Equal(new[] { thickness[0].GetLayerID(), medium.GetLayerID() }, layers.Select(l => l.GetLamaId()));
            // copying the wall row over a row takes the linked name and clears what the wall lacks
            var bare = new DropdownTable("Thickness");
            bare.AddLayerRow("Thin");
            bare[0].CopyValues(wallRow, true);
            Assert.Equal("Heavy", bare[0].GetLayerName());
            // IsVisible is a layer-row column that the wall row does not have, so copying with
            // true leaves it DBNull.
            Assert.Equal(DBNull.Value, bare[0]["IsVisible"]);
        }

        // OK in the column manager of "Wall" deletes a column, adds a category before
        // "General" with a new number column and an existing column moved, renamed and retyped
        // into it, makes the link column multiple and renames "General".
        [Fact]
        public void ColumnManagerChangesCategoriesAndColumns()
        {
            using var lama = new TestLama();
            var data = lama.Start();
            var wall = (RhinoElementTable)data.LamaTables.GetTable("Wall");
            var general = data.LamaCategories[0];
            // Wall starts as ObjectID, Thickness. Adding two columns gives ObjectID, Thickness,
            // Height, Old.
            wall.AddLeafColumn("Height", typeof(string), general.Id, false);
            wall.AddLeafColumn("Old", typeof(string), general.Id, false);
            var link = wall.GetClassColumnByTable("Thickness");
            var height = wall.GetLeafColumn("Height");
            var physics = Guid.NewGuid();
            var row = wall.NewRhinoElementRow();
            row.SetRhinoObjectID(Guid.NewGuid());
            row[height] = "2.50";
            wall.Rows.Add(row);

            // Removing Old and appending U, then moving U to 1, gives ObjectID, U, Thickness,
            // Height.
            wall.Columns.Remove(wall.GetLeafColumn("Old"));
            var u = new LeafColumn("U", typeof(double), physics, false);
            wall.Columns.Add(u);
            u.SetOrdinal(1);
            height.LamaColumnName = "Length";
            // Retyping to double converts the stored "2.50", and the row then reads "2.5".
            height.LamaDataType = typeof(double);
            height.CategoryID = physics;
            // Moving Height, now Length, to ordinal 2 pushes Thickness to 3, so the later move of
            // the link column leaves it there.
            height.SetOrdinal(2);
            link.IsMultiple = true;
            link.SetOrdinal(3);
            // The Physics category is inserted only after columns already point at its id.
            data.LamaCategories.Insert(0, new LamaCategory("Physics", physics));
            general.Name = "Main";

            Assert.Equal(new[] { "ObjectID", "U", "Length", "Thickness" }, ColumnNames(wall));
            // Both columns in Physics come back in column order.
            Assert.Equal(new[] { "U", "Length" }, wall.GetExtensionColumnsByCategory(physics).Select(c => c.LamaColumnName));
            Assert.Equal("2.5", row[height]);

            // Writing and reading again must keep category order, column order, the new type and
            // the multiple flag.
            Assert.True(new LamaMainParser().WriteLamaData(data));
            var read = lama.Read();
            var readWall = (RhinoElementTable)read.LamaTables.GetTable("Wall");
            Assert.Equal(new[] { "Physics", "Main" }, read.LamaCategories.Select(c => c.Name));
            Assert.Equal(new[] { "ObjectID", "U", "Length", "Thickness" }, ColumnNames(readWall));
            Assert.Equal(typeof(double), readWall.GetLeafColumn("Length").LamaDataType);
            Assert.True(readWall.GetClassColumnByTable("Thickness").IsMultiple);
        }
    }
}
