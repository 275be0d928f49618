/*
 * Builds sample data in memory for testing. It makes a LamaData with one category and seven
 * tables, which are linked by class columns and include two element tables with one row each. It
 * also makes a LamaBase with one model holding two projects, with meta data values at each level,
 * and document settings pointing at a fixed file path. The settings object is the shared
 * instance's, so changes made here reach LamaDoc.Instance.
 */
using LayerManager.Base;
using LayerManager.Data;
using LayerManager.Doc;
using System;
using System.Drawing;

namespace LayerManager.Helpers {
    internal static class TestHelpers {
        internal static LamaData CreateDefaultLamaData(LamaDocSettings docSettings) {
            // The model id comes from the shared instance's settings, while the project id comes
            // from the parameter.
            var lmData = new LamaData(LamaDoc.Instance.Settings.ActiveModelId, docSettings.ActiveProjectId);

            //create test objects
            var category = new LamaCategory("Allgemein");
            lmData.LamaCategories.Add(category);

            var numberTable = new NumberTable("Dicke");

            // Two rows hold the ranges 0 to 50 and 50 to 100, set through the table's min and max
            // columns, so the boundary value 50 appears in both.
            var row = numberTable.NewLayerRow();
            row.SetLayerName("I");
            row[numberTable.GetMinColumn()] = 0;
            row[numberTable.GetMaxColumn()] = 50;
            numberTable.Rows.Add(row);

            var row2 = numberTable.NewLayerRow();
            row2.SetLayerName("II");
            row2[numberTable.GetMinColumn()] = 50;
            row2[numberTable.GetMaxColumn()] = 100;
            numberTable.Rows.Add(row2);

            var dropTable = new DropdownTable("Schicht");

            var cRow = dropTable.NewLayerRow();
            cRow.SetLayerName("Schicht1");
            dropTable.Rows.Add(cRow);

            var cRow2 = dropTable.NewLayerRow();
            cRow2.SetLayerName("Schicht2");
            dropTable.Rows.Add(cRow2);


            // DropdownTable
            var table = new DropdownTable("Bauteil");
            // Class columns link the "Bauteil" rows to the "Dicke" and "Schicht" tables. Each
            // column is fetched back by its table so the rows can be indexed by it.
            table.AddClassColumn(numberTable, category.Id, false);
            table.AddClassColumn(dropTable, category.Id, true);

            ClassColumn dC = table.GetClassColumnByTable(numberTable);
            ClassColumn dC2 = table.GetClassColumnByTable(dropTable);

            var row1 = table.NewLayerRow();
            row1.SetLayerName("BauteilA");
            row1.SetLayerColor(Color.AliceBlue);
            // 30 lies in the range of row "I" and 80 in that of row "II".
            row1[dC] = 30;
            // One value names both "Schicht" rows; row3 below names only one.
            row1[dC2] = "Schicht1;Schicht2";
            table.Rows.Add(row1);

            var row3 = table.NewLayerRow();
            row3.SetLayerName("BauteilB");
            row3[dC] = 80;
            row3[dC2] = "Schicht1";
            table.Rows.Add(row3);

            var boolTable = new BoolTable("Glas");

            // RhinoTable
            var rhTable = new RhinoElementTable("Fenster");
            rhTable.AddClassColumn(boolTable, category.Id, false);

            ClassColumn rC = rhTable.GetClassColumnByTable(boolTable);

            var rhRow = rhTable.NewRhinoElementRow();
            // A fresh random id, so this row is not tied to any object in the Rhino document.
            rhRow.SetRhinoObjectID(Guid.NewGuid());
            rhRow[rC] = "Yes";
            rhTable.AddRhinoRow(rhRow);

            //Text Table
            var textTable = new TextTable("Code");
            // The text table supplies its own text column rather than receiving one through
            // AddClassColumn.
            var cC = textTable.GetTextColumn();

            var cRow3 = textTable.NewLayerRow();
            cRow3.SetLayerName("I");
            cRow3[cC] = "XY";
            textTable.AddLayerRow(cRow3);

            var rhTable2 = new RhinoElementTable("Wand");
            rhTable2.AddClassColumn(table, category.Id, false);
            rhTable2.AddClassColumn(textTable, category.Id, false);

            ClassColumn rC2 = rhTable2.GetClassColumnByTable(table);
            ClassColumn tC2 = rhTable2.GetClassColumnByTable(textTable);

            var rhRow2 = rhTable2.NewRhinoElementRow();
            rhRow2.SetRhinoObjectID(Guid.NewGuid());
            // The value names a "Bauteil" row by its layer name.
            rhRow2[rC2] = "BauteilA";
            rhRow2[tC2] = "X";
            rhTable2.AddRhinoRow(rhRow2);


            // Tables are registered only after all rows and columns are set up.
            lmData.LamaTables.Add(numberTable);
            lmData.LamaTables.Add(dropTable);
            lmData.LamaTables.Add(rhTable2);
            lmData.LamaTables.Add(table);
            lmData.LamaTables.Add(boolTable);
            lmData.LamaTables.Add(rhTable);
            lmData.LamaTables.Add(textTable);

            return lmData;
        }

        internal static LamaBase CreateDefaultLamaBase() {
            var lmBase = new LamaBase();

            var baseMd = new MetaDataItem("BaseMetaData", string.Empty, MetaDataTypeEnum.SingleLine);
            lmBase.AddMetaDataItem(baseMd);
            // Meta data values are keyed by the meta data item's id.
            lmBase.MetaDataValues[baseMd.Id] = "MetaDataLama";

            var modelMd = new MetaDataItem("ModelMetaData", string.Empty, MetaDataTypeEnum.SingleLine);
            lmBase.Models.AddMetaDataItem(modelMd);
            // AddDefault returns only an id, so the model is fetched by it before being named.
            var modelId = lmBase.Models.AddDefault();
            var lamaModel = lmBase.Models.GetModel(modelId);
            lamaModel.Name = "Stadtplanung";
            lamaModel.MetaDataValues[modelMd.Id] = "MetaDataStadt";

            var projectsMD = new MetaDataItem("ProjectsMetaData", string.Empty, MetaDataTypeEnum.SingleLine);
            lamaModel.Projects.AddMetaDataItem(projectsMD);
            var berlinProjectId = lamaModel.Projects.AddDefault();
            var lamaProject_BLN = lamaModel.Projects.GetProject(berlinProjectId);
            lamaProject_BLN.Name = "Berlin";
            lamaProject_BLN.MetaDataValues[projectsMD.Id] = "MetaDataBerlin";

            var hamburgProjectId = lamaModel.Projects.AddDefault();
            var lamaProject_HAB = lamaModel.Projects.GetProject(hamburgProjectId);
            lamaProject_HAB.Name = "Hamburg";
            lamaProject_HAB.MetaDataValues[projectsMD.Id] = "MetaDataHamburg";

            return lmBase;
        }

        internal static LamaDocSettings CreateDefaultLamaDocSettings() {
            // Edits the shared settings object in place and returns that same object, so Init on
            // LamaDoc.Instance sees the new path.
            var docSettings = LamaDoc.Instance.Settings;
            docSettings.LamaFilePath = @"C:\Users\jdoe\OneDrive\Desktop\Lama.xml";
            return docSettings;
        }
    }
}
