/*
 * Starts Lama on the file that TestLama writes, checks the layer tree built from its tables, then
 * stops Lama. Also checks that deleting the Default layer leaves an object on that layer.
 */
using LayerManager.Data;
using LayerManager.Doc;
using LayerManager.Helpers;
using System.Linq;
using Xunit;

namespace LayerManager.Tests
{
    /// <summary>
    /// Joins the "Lama" collection, whose definition turns off parallel runs, because every test
    /// here uses the singleton LamaDoc.
    /// </summary>
    [Collection("Lama")]
    public class StartStopTests
    {
        // Lama_StartStop starts Lama on the connected file and stops it again.
        [Fact]
        public void StartReadsTheFileAndBuildsTheLayerTreeAndStopClearsTheData()
        {
            // When the method ends, Dispose stops Lama if it is still running, clears the settings
            // and deletes the temp folder.
            using var lama = new TestLama();
            var data = lama.Start();

            Assert.NotNull(data);
            // The root layer carries LamaData.Id as its Lama id, so it is found by id and not by
            // name.
            var lamaLayer = RhinoHelpers.FindLayerByLamaId(LamaData.Id);
            Assert.Equal("Lama", lamaLayer.Name);
            var children = lamaLayer.GetChildren().Select(l => l.Name).ToList();
            Assert.Contains("Default", children);
            Assert.Contains("Multiple", children);
            Assert.Contains("Element", children);

            // Each table's layer is looked up by the table's Id, so its name must match the table
            // name that TestLama wrote.
            var wall = data.LamaTables.GetTable("Wall");
            var thickness = data.LamaTables.GetTable("Thickness");
            Assert.Equal("Wall", RhinoHelpers.FindLayerByLamaId(wall.Id).Name);
            Assert.Equal("Thickness", RhinoHelpers.FindLayerByLamaId(thickness.Id).Name);

            LamaDoc.Instance.Stop();
            Assert.False(LamaDoc.Instance.IsRunning);
            Assert.Null(LamaDoc.Instance.ActiveLamaData);
        }

        // Deleting the Default layer while it holds objects keeps them there instead of failing.
        [Fact]
        public void DeletingTheDefaultLayerKeepsItsObjects()
        {
            using var lama = new TestLama();
            lama.Start();
            var defaultLayer = RhinoHelpers.FindOrCreateDefaultLayer();
            // Making Default current puts the new point on it. Index 0 is then made current again
            // so that Default is not the current layer when it is deleted.
            lama.Doc.Layers.SetCurrentLayerIndex(defaultLayer.Index, true);
            var obj = lama.Doc.Objects.FindId(lama.Doc.Objects.Add(new Rhino.Geometry.Point()));
            lama.Doc.Layers.SetCurrentLayerIndex(0, true);

            RhinoHelpers.DeleteLamaLayer(defaultLayer);
            // Reads the attributes of the object found before the delete.
            Assert.Equal(defaultLayer.Index, obj.Attributes.LayerIndex);
        }
    }
}
