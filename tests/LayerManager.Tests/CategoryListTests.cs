using LayerManager.Data;
using System;
using Xunit;

namespace LayerManager.Tests
{
    [Collection("Lama")]
    public class CategoryListTests
    {
        [Fact]
        public void RemovingACategoryRemovesItsColumnsFromEveryTable()
        {
            var data = new LamaData(Guid.NewGuid(), Guid.NewGuid());
            var general = new LamaCategory("General");
            var other = new LamaCategory("Other");
            data.LamaCategories.Add(general);
            data.LamaCategories.Add(other);
            var thickness = new DropdownTable("Thickness");
            var wall = new RhinoElementTable("Wall");
            data.LamaTables.Add(thickness);
            data.LamaTables.Add(wall);
            thickness.AddLeafColumn("Length", typeof(double), general.Id, false);
            wall.AddClassColumn(thickness, general.Id, false);
            wall.AddLeafColumn("Note", typeof(string), other.Id, false);

            data.LamaCategories.Remove(general);

            Assert.Empty(thickness.GetExtensionColumns());
            Assert.Equal("Note", Assert.Single(wall.GetExtensionColumns()).LamaColumnName);
        }

        [Fact]
        public void CategoryNamesStayUniqueOnAddAndRename()
        {
            var data = new LamaData(Guid.NewGuid(), Guid.NewGuid());
            data.LamaCategories.Add(new LamaCategory("General"));
            var second = new LamaCategory("General");
            data.LamaCategories.Add(second);
            Assert.Equal("General1", second.Name);

            var third = new LamaCategory("Other");
            data.LamaCategories.Add(third);
            data.LamaCategories.RenameCategory(third, "General");
            Assert.Equal("General2", third.Name);
        }
    }
}
