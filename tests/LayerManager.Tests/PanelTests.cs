using LayerManager.Data;
using LayerManager.Doc;
using LayerManager.Helpers;
using Rhino;
using Rhino.DocObjects;
using System.Data;
using System.Drawing;
using System.Linq;
using Xunit;

namespace LayerManager.Tests
{
    /// <summary>Objects drawn in the stand-in document as a user draws them.</summary>
    internal static class Draw
    {
        /// <summary>
        /// Makes the element's layer current and draws a point there; the new object is tagged as
        /// LayerManagerUIPlugin.RhinoDoc_AddRhinoObject tags it.
        /// </summary>
        internal static RhinoObject Object(RhinoDoc doc, LamaTable element)
        {
            doc.Layers.SetCurrentLayerIndex(RhinoHelpers.FindLayerByLamaId(element.Id).Index, true);
            var obj = doc.Objects.FindId(doc.Objects.Add(new Rhino.Geometry.Point()));
            var table = LamaDoc.Instance.ActiveLamaData.LamaTables.GetTable(RhinoHelpers.GetLamaId(doc.Layers.CurrentLayer));
            if (table is RhinoTable rhinoTable) RhinoHelpers.SetElementId(obj, rhinoTable);
            return obj;
        }

        /// <summary>An object on "Layer 01", with no element.</summary>
        internal static RhinoObject Plain(RhinoDoc doc) => doc.Objects.FindId(doc.Objects.Add(new Rhino.Geometry.Point(), new ObjectAttributes()));

        /// <summary>A wall whose thicknesses the drawing keeps as the ids of the drop-down rows.</summary>
        internal static RhinoObject Wall(RhinoDoc doc, LamaData data, params string[] thicknesses)
        {
            var obj = Object(doc, data.LamaTables.GetTable("Wall"));
            var thickness = (DropdownTable)data.LamaTables.GetTable("Thickness");
            obj.Attributes.SetUserString(thickness.Id.ToString(), string.Join(";", thicknesses.Select(t => thickness.GetRowByLayerName(t).GetLayerID())));
            return obj;
        }

        /// <summary>A second element table "Door", which walls link in their multiple column "Door".</summary>
        internal static RhinoElementTable AddDoor(LamaData data)
        {
            var door = new RhinoElementTable("Door");
            data.LamaTables.Add(door);
            ((RhinoElementTable)data.LamaTables.GetTable("Wall")).AddClassColumn(door, data.LamaCategories[0].Id, true);
            data.WriteLayers(true);
            return door;
        }
    }

    [Collection("Lama")]
    public class PanelTests
    {
        // An object drawn with an element's layer current gets that element; when it is
        // deleted, the objects that link it lose the link.
        [Fact]
        public void NewObjectTakesTheElementOfTheCurrentLayerAndDeletingItRemovesItsLinks()
        {
            using var lama = new TestLama();
            var data = lama.Start();
            var door = Draw.AddDoor(data);
            var wall = Draw.Object(lama.Doc, data.LamaTables.GetTable("Wall"));
            var doorObj = Draw.Object(lama.Doc, door);
            Assert.Equal("Wall", wall.GetElementName());
            Assert.Equal("Door", doorObj.GetElementName());
            wall.Attributes.SetUserString(door.Id.ToString(), doorObj.Id.ToString());
            // a second wall links the door too; both are loaded as selected
            var wall2 = Draw.Object(lama.Doc, data.LamaTables.GetTable("Wall"));
            wall2.Attributes.SetUserString(door.Id.ToString(), doorObj.Id.ToString());
            foreach (var w in new[] { wall, wall2 }) lama.Doc.Objects.Select(w.Id, true);
            data.ReadSelectedRhinoObjects();

            lama.Doc.Objects.Delete(doorObj.Id, true);
            var walls = (RhinoElementTable)data.LamaTables.GetTable("Wall");
            walls.RemoveRow(doorObj); // not a wall: the walls stay
            Assert.Equal(2, walls.Rows.Count);
            // LayerManagerUIPlugin.RemoveRelationValueAfterDelay, once the deletion has settled
            data.LamaTables.RemoveRelationValue(doorObj.GetElementId(), doorObj.Id);
            // removing or replacing the link again leaves the emptied cell as it is
            var wallTable = (RhinoElementTable)data.LamaTables.GetTable("Wall");
            var wallRow = (LamaRow)wallTable.Rows[0];
            wallRow.RemoveValue(wallTable.GetClassColumnByTable(door.Id), doorObj.Id);
            wallRow.ReplaceValue(wallTable.GetClassColumnByTable(door.Id), doorObj.Id, wall.Id);
            Assert.Equal("", wallRow[wallTable.GetClassColumnByTable(door.Id)].ToString());

            Assert.Equal("", wall.Attributes.GetUserString(door.Id.ToString()));
            data.WriteRhinoObjects();
            Assert.Equal("", wall2.Attributes.GetUserString(door.Id.ToString()));
        }

        // Selecting objects fills the panel with their element and attribute values;
        // deselecting empties it.
        [Fact]
        public void SelectionShowsTheElementAndAttributesOfTheSelectedObjects()
        {
            using var lama = new TestLama();
            var data = lama.Start();
            var wall = (RhinoElementTable)data.LamaTables.GetTable("Wall");
            var thin = Draw.Wall(lama.Doc, data, "Thin");
            var thick = Draw.Wall(lama.Doc, data, "Thick");
            Draw.Wall(lama.Doc, data, "Thin");
            lama.Doc.Objects.Select(thin.Id, true);
            lama.Doc.Objects.Select(thick.Id, true);

            data.ReadSelectedRhinoObjects(); // LamaPanel.InitAttributesPanel
            Assert.Equal([thin.Id, thick.Id], wall.Rows.Cast<RhinoElementRow>().Select(r => r.GetRhinoObjectID()));
            Assert.Equal(["Thin", "Thick"], wall.Rows.Cast<DataRow>().Select(r => r["Thickness"].ToString()));

            lama.Doc.Objects.UnselectAll();
            data.ReadSelectedRhinoObjects();
            Assert.Empty(wall.Rows);
        }

        // The editor gives the selection an element, a thickness and two linked doors
        // (picked one after the other), which reach the objects; removing the element clears them.
        [Fact]
        public void EditorWritesElementAttributeAndLinksToTheObjectsAndRemovesThem()
        {
            using var lama = new TestLama();
            var data = lama.Start();
            var door = Draw.AddDoor(data);
            var wall = (RhinoElementTable)data.LamaTables.GetTable("Wall");
            var thickness = (DropdownTable)data.LamaTables.GetTable("Thickness");
            var doors = new[] { Draw.Object(lama.Doc, door), Draw.Object(lama.Doc, door) };
            var selection = new[] { Draw.Plain(lama.Doc), Draw.Plain(lama.Doc) };
            foreach (var obj in selection) lama.Doc.Objects.Select(obj.Id, true);
            data.ReadSelectedRhinoObjects();

            // ComboBox_Element_SelectionChanged, for a selection without element
            foreach (var obj in RhinoHelpers.GetSelectedRhinoObjects()) wall.AddRow(obj);
            data.WriteRhinoObjects();
            // UpdateDataFromControl
            foreach (var obj in selection) wall.GetRowByObjectID(obj.Id)["Thickness"] = "Thin";
            data.WriteRhinoObjects();
            // BtnSetAttribute_Click with Ctrl, once for each picked door
            foreach (var picked in doors)
            {
                foreach (LamaRow row in wall.Rows) row.SetValue("Door", picked.Id.ToString(), true);
                data.WriteRhinoObjects();
            }

            foreach (var obj in selection)
            {
                Assert.Equal(wall.Id.ToString(), obj.Attributes.GetUserString("Element"));
                Assert.Equal(thickness.GetRowByLayerName("Thin").GetLayerID().ToString(), obj.Attributes.GetUserString(thickness.Id.ToString()));
                Assert.Equal(doors[0].Id + ";" + doors[1].Id, obj.Attributes.GetUserString(door.Id.ToString()));
            }

            // BtnSetElement_MouseRightClick
            wall.GetRhinoObjects().ForEach(RhinoHelpers.RemoveElement);
            data.ReadSelectedRhinoObjects();
            Assert.Empty(wall.Rows);
            Assert.All(selection, obj => Assert.Empty(obj.Attributes.GetUserStrings()));
        }

        // The grid lists every selected object with its element and attributes, an edit in
        // it reaches the object, and a view over it shows the rows its filter keeps.
        [Fact]
        public void CollectionGridListsTheSelectionWritesEditsAndShowsAView()
        {
            using var lama = new TestLama();
            var data = lama.Start();
            var thickness = (DropdownTable)data.LamaTables.GetTable("Thickness");
            var objects = new[] { Draw.Wall(lama.Doc, data, "Thin"), Draw.Wall(lama.Doc, data, "Thick"), Draw.Plain(lama.Doc) };
            foreach (var obj in objects) lama.Doc.Objects.Select(obj.Id, true);
            data.ReadSelectedRhinoObjects();

            var grid = data.LamaTables.RhinoCollectionTable(true); // RhinoCollTableModelView.Update
            Assert.Equal(objects.Select(o => o.Id), grid.Rows.Cast<RhinoCollectionRow>().Select(r => r.GetRhinoObjectID()));
            Assert.Equal(["Wall", "Wall", ""], grid.Rows.Cast<RhinoCollectionRow>().Select(r => r.GetElementName()));

            grid[2].SetElementName("Wall");
            grid[2]["Thickness"] = "Thick";
            grid.WriteRhinoObjects(); // ComboBox_RhCollTable_SelectionChanged
            Assert.Equal("Wall", objects[2].GetElementName());
            Assert.Equal(thickness.GetRowByLayerName("Thick").GetLayerID().ToString(), objects[2].Attributes.GetUserString(thickness.Id.ToString()));

            var view = new LamaView("Thick");
            view.LamaColumnViews.Add(new LamaColumnView("ObjectID"));
            var column = new LamaColumnView("Thickness");
            view.LamaColumnViews.Add(column);
            column.Filters1.Add(new ColumnViewFilter("Thickness") { Value = "Thick" });
            data.LamaViews.Add(view);
            var shown = grid.ApplyLamaView(data.LamaViews.GetView("Thick")); // RhinoCollTableModelView.ApplyView
            Assert.Equal([objects[1].Id.ToString(), objects[2].Id.ToString()], shown.Rows.Cast<DataRow>().Select(r => r["ObjectID"].ToString()));
        }

        // The layer tables offered are the element table and the active attribute tables;
        // "Show" puts each object on the layer of its value (a row's "Show" with Ctrl puts the rest
        // on Default), and a row's visibility and colour reach its layer.
        [Fact]
        public void LayerTablesShowObjectsOnTheirLayersAndSetVisibilityAndColour()
        {
            using var lama = new TestLama();
            var data = lama.Start();
            var thickness = (DropdownTable)data.LamaTables.GetTable("Thickness");
            var thin = Draw.Wall(lama.Doc, data, "Thin");
            var thick = Draw.Wall(lama.Doc, data, "Thick");
            (string, string) Layers() => (lama.Doc.Layers[thin.Attributes.LayerIndex].Name, lama.Doc.Layers[thick.Attributes.LayerIndex].Name);

            // SetLayerComboBoxItemsSource
            Assert.Equal("Element", data.LamaTables.Elementtable.Name);
            Assert.Equal([thickness], data.LamaTables.LayerTables());

            data.ReadRhinoObjects(); // BtnShowLayers_Click, nothing selected
            data.ShowLayer(thickness, false);
            Assert.Equal(("Thin", "Thick"), Layers());
            data.ShowLayer(data.LamaTables.Elementtable, false);
            Assert.Equal(("Wall", "Wall"), Layers());
            data.ShowLayer(thickness.GetRowByLayerName("Thick"), true); // BtnShowLayers_MouseRightButtonDown
            Assert.Equal(("Default", "Thick"), Layers());
            // a wall that reaches no thickness, only two doors, goes where a wall without one goes
            var door = Draw.AddDoor(data);
            var linked = Draw.Wall(lama.Doc, data);
            var doors = new[] { Draw.Object(lama.Doc, door), Draw.Object(lama.Doc, door) };
            linked.Attributes.SetUserString(door.Id.ToString(), doors[0].Id + ";" + doors[1].Id);
            data.ReadRhinoObjects();
            data.ShowLayer(thickness, true);
            Assert.Equal("Default", lama.Doc.Layers[linked.Attributes.LayerIndex].Name);
            // once its doors are thick, it goes on the layer its doors reach
            door.AddClassColumn(thickness, data.LamaCategories[0].Id, false);
            foreach (var d in doors) d.Attributes.SetUserString(thickness.Id.ToString(), thickness.GetRowByLayerName("Thick").GetLayerID().ToString());
            data.ReadRhinoObjects();
            data.ShowLayer(thickness, true);
            Assert.Equal("Thick", lama.Doc.Layers[linked.Attributes.LayerIndex].Name);

            // VisibilityCheckBox_Changed, SetColor_PreviewMouseDown
            var row = thickness.GetRowByLayerName("Thin");
            row.SetLayerIsVisible(false);
            row.SetLayerColor(Color.Red);
            row.WriteLayer(false);
            var layer = RhinoHelpers.FindLayerByLamaId(row.GetLayerID());
            Assert.False(layer.IsVisible);
            Assert.Equal(Color.Red, layer.Color);
        }
    }
}
