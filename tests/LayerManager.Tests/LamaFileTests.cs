using LayerManager.Base;
using LayerManager.Data;
using LayerManager.Doc;
using LayerManager.Helpers;
using LayerManager.Parser;
using Rhino.FileIO;
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace LayerManager.Tests
{
    [Collection("Lama")]
    public class LamaFileTests
    {
        private static string[] RowNames(LamaData data, string table) =>
            ((LayerTable)data.LamaTables.GetTable(table)).Rows.Cast<LayerRow>().Select(r => r.GetLayerName()).ToArray();

        // Lama_Manage reads the file, the manager adds a model and a project and connects
        // the new project, and OK writes the file and starts on the connected project.
        [Fact]
        public void ManagerAddsModelAndProjectConnectsAndOkSaves()
        {
            using var lama = new TestLama();
            lama.Start();
            var settings = LamaDoc.Instance.Settings;
            var parser = new LamaMainParser();
            var lmBase = parser.ReadLama();
            var model = lmBase.Models.GetModel(lama.ModelId);
            Assert.Equal(lama.ProjectId, model.Projects.Single().Id);

            var newProjectId = model.Projects.AddDefault();
            lmBase.Models.AddDefault();
            lmBase.Models[1].Projects.AddDefault();
            lmBase.Models.Rename(lmBase.Models[1], "Second");
            settings.ActiveModelId = model.Id;
            settings.ActiveProjectId = newProjectId;
            Assert.True(parser.WriteLama(lmBase));
            LamaDoc.Instance.Init();

            var data = LamaDoc.Instance.ActiveLamaData;
            Assert.Equal(newProjectId, data.ProjectId);
            Assert.Equal("Wall", RhinoHelpers.FindLayerByLamaId(data.LamaTables.GetTable("Wall").Id).Name);
            var read = parser.ReadLama();
            Assert.Equal(new[] { model.Name, "Second" }, read.Models.Select(m => m.Name));
            Assert.Equal(new[] { lama.ProjectId, newProjectId }, read.GetModel(lama.ModelId).Projects.Select(p => p.Id));
            Assert.Single(read.Models[1].Projects);
            Assert.Equal(new[] { "Thin", "Thick" }, RowNames(parser.ReadLamaData(lama.ModelId, lama.ProjectId), "Thickness"));

            // CopyModel_Click: the copy's columns stay in the copy's own categories
            var copy = model.Copy(false);
            lmBase.Models.Add(copy);
            Assert.True(parser.WriteLama(lmBase));
            var copied = parser.ReadLamaData(copy.Id);
            var column = ((RhinoElementTable)copied.LamaTables.GetTable("Wall")).GetExtensionColumn("Thickness");
            Assert.Equal("General", copied.LamaCategories.GetCategory(column.CategoryID)?.Name);
        }

        // Save-as copies the file and writes the base into the copy; loading the copy gives
        // the base and the data back, and the old file is left as it was.
        [Fact]
        public void SaveAsCopiesTheFileAndLoadReadsTheCopy()
        {
            using var lama = new TestLama();
            var settings = LamaDoc.Instance.Settings;
            var lmBase = new LamaMainParser(settings).ReadLama();
            lmBase.Models[0].Name = "Renamed";
            var newPath = Path.Combine(lama.Folder, "Copy.lama");

            MiscHelpers.CopyXmlDocument(settings.LamaFilePath, newPath);
            settings.LamaFilePath = newPath;
            Assert.True(new LamaMainParser(settings).WriteLama(lmBase));

            settings.LamaFilePath = lama.FilePath;
            Assert.Equal("Model", new LamaMainParser(settings).ReadLama().Models[0].Name);
            settings.LamaFilePath = newPath;
            var loaded = new LamaMainParser(settings);
            Assert.Equal("Renamed", loaded.ReadLama().Models[0].Name);
            Assert.Equal(new[] { "Thin", "Thick" }, RowNames(loaded.ReadLamaData(lama.ModelId, lama.ProjectId), "Thickness"));
        }

        // Metadata fields with values on the base, the models and the projects are written
        // and read back; a deleted field leaves no value behind.
        [Fact]
        public void MetaDataFieldsAndValuesAreWrittenAndReadBack()
        {
            using var lama = new TestLama();
            var parser = new LamaMainParser();
            var lmBase = parser.ReadLama();
            var model = lmBase.Models[0];
            var project = model.Projects[0];
            var client = new MetaDataItem("Client", "", MetaDataTypeEnum.SingleLine);
            var phase = new MetaDataItem("Phase", "", MetaDataTypeEnum.SingleLine);
            var owner = new MetaDataItem("Owner", "", MetaDataTypeEnum.SingleLine);
            var stage = new MetaDataItem("Stage", "", MetaDataTypeEnum.SingleLine);
            lmBase.AddMetaDataItem(client);
            lmBase.MetaDataValues[client.Id] = "ACME";
            lmBase.Models.AddMetaDataItem(phase);
            lmBase.Models.AddMetaDataItem(owner);
            model.MetaDataValues[phase.Id] = "Design";
            model.Projects.AddMetaDataItem(stage);
            project.MetaDataValues[stage.Id] = "Draft";
            lmBase.Models.DeleteMetaDataItem(owner.Id);
            lmBase.Models.Add(model.Copy(false)); // CopyModel_Click, keeping the projects
            Assert.True(parser.WriteLama(lmBase));

            var read = parser.ReadLama();
            Assert.Equal("Client", read.MetaDataItems.Single().Name);
            Assert.Equal("ACME", read.MetaDataValues[client.Id]);
            Assert.Equal("Phase", read.Models.MetaDataItems.Single().Name);
            Assert.Equal(phase.Id, read.Models[0].MetaDataValues.Keys.Single());
            Assert.Equal("Design", read.Models[0].MetaDataValues[phase.Id]);
            Assert.Equal("Stage", read.Models[0].Projects.MetaDataItems.Single().Name);
            Assert.Equal("Draft", read.Models[0].Projects[0].MetaDataValues[stage.Id]);
            Assert.Equal("Stage", read.Models[1].Projects.MetaDataItems.Single().Name);
        }

        // Saving the drawing writes the Lama data, and the settings written into the drawing
        // bring the same file, model and project back when it is opened again.
        [Fact]
        public void DrawingSaveWritesDataAndSettingsComeBackFromTheDrawing()
        {
            using var lama = new TestLama();
            var data = lama.Start();
            ((DropdownTable)data.LamaTables.GetTable("Thickness")).AddLayerRow("Medium");
            Assert.True(new LamaMainParser().WriteLamaData(LamaDoc.Instance.ActiveLamaData));
            var writer = new BinaryArchiveWriter();
            LamaDoc.Instance.Settings.WriteDocument(writer);

            LamaDoc.Instance.Settings = new LamaDocSettings();
            LamaDoc.Instance.Settings.ReadDocument(new BinaryArchiveReader(writer));
            LamaDoc.Instance.Init();

            Assert.Equal(lama.FilePath, LamaDoc.Instance.Settings.LamaFilePath);
            Assert.Equal(lama.ModelId, LamaDoc.Instance.Settings.ActiveModelId);
            Assert.Equal(lama.ProjectId, LamaDoc.Instance.Settings.ActiveProjectId);
            Assert.Equal(new[] { "Thin", "Thick", "Medium" }, RowNames(LamaDoc.Instance.ActiveLamaData, "Thickness"));
        }

        // A class column comes back with the id of its table as its own id, so only its TypeId
        // (the table id) is compared.
        private static string Describe(LamaData data)
        {
            string Cols(LamaTable t) => string.Join(",", t.Columns.Cast<DataColumn>().Select(c => c is ExtensionColumn e
                ? $"{e.GetType().Name}:{e.LamaColumnName}:{e.LamaDataType}:{e.IsMultiple}:{e.CategoryID}:{e.TypeId}"
                : c.ColumnName));
            string Rows(LamaTable t) => string.Join(";", t.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray.Select(DataHelpers.ConvertToString))));
            var tables = data.LamaTables.Prepend(data.LamaTables.Elementtable).Select(t =>
                $"{t.GetType().Name} {t.Id} {t.Name} {t.IsActive} {(t as RhinoElementTable)?.LayerColor} [{Cols(t)}] [{(t is ILayerTable ? Rows(t) : "")}]");
            var categories = data.LamaCategories.Select(c => $"{c.Id} {c.Name}");
            var views = data.LamaViews.Select(v => $"{v.Id} {v.Name} {v.ViewTableType} {v.IsActive} " + string.Join(",", v.LamaColumnViews.Select(c =>
                $"{c.Id}:{c.RelatedLamaColumnName}:{c.ReducedBy}:{c.NumberFunction}:" + string.Join("/", c.Filters1.Concat(c.Filters2).Select(f =>
                    $"{f.Id} {f.OperandValue} {f.FunctionValue} {f.Value}")))));
            return string.Join("\n", tables.Concat(categories).Concat(views));
        }

        // What the table, column and view managers made is written with WriteLamaData and
        // read back the same: tables, columns, rows, categories and views.
        [Fact]
        public void WriteThenReadGivesBackTheSameTablesColumnsCategoriesAndViews()
        {
            using var lama = new TestLama();
            var data = lama.Start();
            var wall = (RhinoElementTable)data.LamaTables.GetTable("Wall");
            var physics = new LamaCategory("Physics");
            data.LamaCategories.Add(physics);
            wall.AddLeafColumn("Height", typeof(double), physics.Id, true);
            var levels = new NumberTable("Levels");
            data.LamaTables.Add(levels);
            var row = levels.NewLayerRow();
            row.SetLayerName("Low");
            row[levels.GetMinColumn()] = 0.5;
            row[levels.GetMaxColumn()] = 3.5;
            levels.AddLayerRow(row);
            data.LamaTables.Add(new BoolTable("Loadbearing"));
            data.LamaTables.Add(new TextTable("Notes") { IsActive = false });
            wall.AddClassColumn(levels, physics, false);
            var view = new LamaView("Check") { ViewTableType = ViewTableEnum.ValidationViewTable };
            view.ImportColumns(wall);
            var height = view.LamaColumnViews.GetColumnView("Height");
            height.ReducedBy = true;
            height.NumberFunction = NumberFunctions.Sum;
            height.Filters1.Add(new ColumnViewFilter("Height") { FunctionValue = FilterFunction.GreaterThan, Value = "2" });
            data.LamaViews.Add(view);
            // a hidden column, also in a copied view; inclusive bounds; a name that is no XML
            // name; a copied table, whose leaf column takes a new name
            height.IsVisible = false;
            data.LamaViews.Add(view.Copy(false));
            levels.GetMinColumn().IsEqual = false;
            levels.GetMaxColumn().IsEqual = true;
            levels.Name = "2F";
            data.LamaTables.Add(wall.Copy(false));

            Assert.True(new LamaMainParser().WriteLamaData(data));

            Assert.Equal(Describe(data), Describe(lama.Read()));
            var read = lama.Read();
            Assert.All(read.LamaViews, v => Assert.False(v.LamaColumnViews.GetColumnView("Height").IsVisible));
            var bounds = (NumberTable)read.LamaTables.GetTable("2F");
            Assert.Equal([false, true], new[] { bounds.GetMinColumn().IsEqual, bounds.GetMaxColumn().IsEqual });
            // a class column keeps its own id beside the id of the table it links
            Assert.Equal(wall.GetClassColumns().Select(c => (c.Id, c.TableId)), ((RhinoTable)read.LamaTables.GetTable("Wall")).GetClassColumns().Select(c => (c.Id, c.TableId)));
        }
    }
}
