using LayerManager.Data;
using System;
using Xunit;

namespace LayerManager.Tests
{
    [Collection("Lama")]
    public class TableListTests
    {
        [Fact]
        public void ReservedNamesAndLeafColumnNamesAreRefused()
        {
            var data = new LamaData(Guid.NewGuid(), Guid.NewGuid());
            var first = new DropdownTable("Table");
            first.AddLeafColumn("Length", typeof(double), Guid.Empty, false);
            data.LamaTables.Add(first);
            var second = new DropdownTable("Element");
            data.LamaTables.Add(second);
            Assert.Equal("Element1", second.Name);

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
            wall.AddClassColumn(thickness, Guid.Empty, false);
            var view = new LamaView("View");
            data.LamaViews.Add(view);
            view.ImportColumns(wall);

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
            Assert.NotNull(data.LamaTables.Elementtable.GetRowByLayerID(wall.Id));

            data.LamaTables.Remove(wall);
            Assert.Null(data.LamaTables.Elementtable.GetRowByLayerID(wall.Id));
        }
    }
}
