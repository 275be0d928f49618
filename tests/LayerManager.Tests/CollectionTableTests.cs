using LayerManager.Data;
using LayerManager.Helpers;
using System;
using Xunit;

namespace LayerManager.Tests
{
    [Collection("Lama")]
    public class CollectionTableTests
    {
        // In the collection grid, giving an object another element or removing its
        // row clears the relations that point at it.
        [Fact]
        public void ChangingOrRemovingAnObjectInTheCollectionClearsItsRelations()
        {
            var data = new LamaData(Guid.NewGuid(), Guid.NewGuid());
            var wall = new RhinoElementTable("Wall");
            var door = new RhinoElementTable("Door");
            data.LamaTables.Add(wall);
            data.LamaTables.Add(door);
            door.AddClassColumn(wall, Guid.Empty, true);
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            foreach (var id in new[] { a, b })
            {
                var row = wall.NewRhinoElementRow();
                row.SetRhinoObjectID(id);
                wall.AddRhinoRow(row);
            }
            var doorRow = door.NewRhinoElementRow();
            doorRow.SetRhinoObjectID(Guid.NewGuid());
            doorRow[door.GetClassColumnByTable(wall)] = a + ";" + b;
            door.AddRhinoRow(doorRow);

            var collection = data.LamaTables.RhinoCollectionTable();
            collection[0].SetElementName("Door");
            Assert.Equal(b.ToString(), DataHelpers.ConvertToString(doorRow[door.GetClassColumnByTable(wall)]));

            collection.RemoveRhinoCollectionRow(collection[1]);
            Assert.Equal("", DataHelpers.ConvertToString(doorRow[door.GetClassColumnByTable(wall)]));
        }
    }
}
