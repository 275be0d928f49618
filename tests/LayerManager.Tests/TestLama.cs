using LayerManager.Base;
using LayerManager.Data;
using LayerManager.Doc;
using LayerManager.Parser;
using Rhino;
using System;
using System.IO;
using Xunit;

namespace LayerManager.Tests
{
    /// <summary>
    /// The tests share the singleton LamaDoc and the active stand-in document, so they run one at a time.
    /// </summary>
    [CollectionDefinition("Lama", DisableParallelization = true)]
    public class LamaCollection { }

    /// <summary>
    /// A small .lama file with one model and one project, connected as the active ones, whose data
    /// holds an element table ("Wall") and one attribute table ("Thickness", a drop-down table with
    /// rows "Thin" and "Thick") linked to it in category "General", written as the manager and the
    /// panel write them; and a new active stand-in document.
    /// </summary>
    internal class TestLama : IDisposable
    {
        internal string Folder { get; }
        internal string FilePath { get; }
        internal RhinoDoc Doc { get; }
        internal LamaBase LmBase { get; }
        internal Guid ModelId { get; }
        internal Guid ProjectId { get; }

        internal TestLama()
        {
            if (LamaDoc.Instance.IsRunning) LamaDoc.Instance.Stop();
            Doc = RhinoDoc.Create();
            Doc.Layers.Add(new Rhino.DocObjects.Layer { Name = "Layer 01" });

            Folder = Path.Combine(Path.GetTempPath(), "lama-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            FilePath = Path.Combine(Folder, "Test.lama");
            File.WriteAllText(FilePath, "<Lama />");

            var settings = LamaDoc.Instance.Settings;
            settings.LamaFilePath = FilePath;

            LmBase = new LamaBase();
            ModelId = LmBase.Models.AddDefault();
            var model = LmBase.Models.GetModel(ModelId);
            ProjectId = model.Projects.AddDefault();
            Assert.True(new LamaMainParser().WriteLama(LmBase));
            settings.ActiveModelId = ModelId;
            settings.ActiveProjectId = ProjectId;

            var data = new LamaData(ModelId, ProjectId);
            var category = new LamaCategory("General");
            data.LamaCategories.Add(category);
            var thickness = new DropdownTable("Thickness");
            data.LamaTables.Add(thickness);
            AddRow(thickness, "Thin");
            AddRow(thickness, "Thick");
            var wall = new RhinoElementTable("Wall");
            data.LamaTables.Add(wall);
            wall.AddClassColumn(thickness, category.Id, false);
            Assert.True(new LamaMainParser().WriteLamaData(data));
        }

        private static void AddRow(DropdownTable table, string name)
        {
            var row = table.NewLayerRow();
            row.SetLayerName(name);
            table.AddLayerRow(row);
        }

        /// <summary>Starts Lama as the command Lama_StartStop does.</summary>
        internal LamaData Start()
        {
            LamaDoc.Instance.Start();
            return LamaDoc.Instance.ActiveLamaData;
        }

        internal LamaData Read() => new LamaMainParser().ReadLamaData();

        public void Dispose()
        {
            if (LamaDoc.Instance.IsRunning) LamaDoc.Instance.Stop();
            LamaDoc.Instance.Settings.Clear();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
