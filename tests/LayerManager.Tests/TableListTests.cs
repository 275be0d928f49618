/*
 * Checks how the table list names, removes and joins tables. The first three tests use a LamaData
 * built in memory. The last starts Lama through TestLama and draws an object.
 */
using LayerManager.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace LayerManager.Tests
{
    [Collection("Lama")]
    public class TableListTests
    {
        [Fact]
        public void ReservedNamesAndLeafColumnNamesAreRefused()
        {
            // Two fresh ids give data that is tied to no file and no document.
            var data = new LamaData(Guid.NewGuid(), Guid.NewGuid());
            var first = new DropdownTable("Table");
            first.AddLeafColumn("Length", typeof(double), Guid.Empty, false);
            data.LamaTables.Add(first);
            var second = new DropdownTable("Element");
            data.LamaTables.Add(second);
            // "Element" is refused, so the list appends a number: "Element" becomes "Element1".
            Assert.Equal("Element1", second.Name);

            // The Name setter keeps the same rule after adding: "Length" clashes with the leaf
            // column of the first table, so it becomes "Length1".
            second.Name = "Length";
            Assert.Equal("Length1", second.Name);
        }

        [Fact]
        public void RemovingATableRemovesTheClassColumnsAndColumnViewsThatPointAtIt()
        {
            var data = new LamaData(Guid.NewGuid(), Guid.NewGuid());
            var thickness = new DropdownTable("Thickness");
            var wall = new RhinoElementTable("Wall");
            data.LamaTables.Add(thickness);
            data.LamaTables.Add(wall);
            // Wall now has a class column pointing at Thickness. ImportColumns gives the view one
            // column view per Wall column, including ObjectID and Thickness.
            wall.AddClassColumn(thickness, Guid.Empty, false);
            var view = new LamaView("View");
            data.LamaViews.Add(view);
            view.ImportColumns(wall);

            // Only what points at Thickness may go: the Thickness column view goes, and the
            // ObjectID view must stay.
            data.LamaTables.Remove(thickness);

            Assert.Null(wall.GetClassColumnByTable(thickness.Id));
            Assert.Null(view.LamaColumnViews.GetColumnView("Thickness"));
            Assert.NotNull(view.LamaColumnViews.GetColumnView("ObjectID"));
        }

        [Fact]
        public void RemovingAnElementTableRemovesItsElementRow()
        {
            var data = new LamaData(Guid.NewGuid(), Guid.NewGuid());
            var wall = new RhinoElementTable("Wall");
            data.LamaTables.Add(wall);
            // Adding an element table puts a row into Elementtable keyed by the table's Id, and
            // removing the table deletes that row.
            Assert.NotNull(data.LamaTables.Elementtable.GetRowByLayerID(wall.Id));

            data.LamaTables.Remove(wall);
            Assert.Null(data.LamaTables.Elementtable.GetRowByLayerID(wall.Id));
        }

        // Tables combine into one, an element table with the drop-down rows its objects link, and
        // the geometry table of the objects with their element table.
        [Fact]
        public void CombinedTablesJoinTheRowsOfTheirTables()
        {
            using var lama = new TestLama();
            var data = lama.Start();
            var wall = (RhinoElementTable)data.LamaTables.GetTable("Wall");
            var thickness = (DropdownTable)data.LamaTables.GetTable("Thickness");
            // The value is written as the string "2" into the new double column. The combined row
            // below must read it back as "2".
            thickness.AddLeafColumn("Length", typeof(double), Guid.Empty, false);
            thickness.GetRowByLayerName("Thick")["Length"] = "2";
            // The drawn object links to the drop-down row "Thick". AddRow enters it into Wall.
            var obj = Draw.Wall(lama.Doc, data, "Thick");
            wall.AddRow(obj);

            // Joining Wall with Thickness gives one row per object. That row carries the ObjectID,
            // the linked name "Thick" and the Length of that linked row.
            var row = Assert.Single(data.LamaTables.GetCombinedTable(new List<LamaTable> { wall, thickness }).Rows.Cast<DataRow>());
            Assert.Equal(new[] { obj.Id.ToString(), "Thick", "2" }, new[] { "ObjectID", "Thickness", "Length" }.Select(c => row[c].ToString()));
            // Wall still holds exactly one row, so building the combined table added no rows to
            // its source.
            Assert.Single(wall.Rows);

            var geometry = data.LamaTables.GetTable("RhinoGeometryTable");
            // The geometry table joins Wall on ObjectID, adding the object's GeometryType "Point"
            // to its Thickness link.
            row = Assert.Single(data.LamaTables.GetCombinedTable(new List<LamaTable> { geometry, wall }).Rows.Cast<DataRow>());
            Assert.Equal(new[] { obj.Id.ToString(), "Point", "Thick" }, new[] { "ObjectID", "GeometryType", "Thickness" }.Select(c => row[c].ToString()));
        }
    }
}
