/*
 * Moves table data between the program's tables and spreadsheet workbooks through COM automation
 * of the spreadsheet application. ReadFile matches each worksheet to a table by sheet name and
 * each column to a table column by header text. It finds or creates a row by key value and writes
 * the converted cell text into it. WriteFile builds a new workbook with one sheet per table, trims
 * layer-only columns from layer tables and saves to the given path. Both directions take their
 * decimal separator, multiple-value separator, decimal places and header flag from the shared
 * settings.
 */
using LayerManager.Base;
using LayerManager.Data;
using LayerManager.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace LayerManager.Parser.Export
{
    public class ExcelParser
    {
        /// <summary>
        /// Separators, rounding and the header flag, used by both ReadFile and WriteFile.
        /// </summary>
        private ExportFileSettings settings;

        public ExcelParser(ExportFileSettings excelSettings)
        {
            settings = excelSettings;
        }

        public void ReadFile(LamaData data, String path)
        {
            // Creates the application as a COM instance from a fixed class id and casts it to the
            // application type.
            Excel.Application app = (Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));

            if (app == null)
            {
                Console.WriteLine("Excel is not installed!!");
                return;
            }

            // Every optional Open argument is passed as Type.Missing, so the workbook opens with
            // the application's defaults.
            Excel.Workbook excelWorkbook = app.Workbooks.Open(path, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            Excel.Sheets excelSheets = excelWorkbook.Sheets;

            foreach (Excel.Worksheet worksheet in excelSheets)
            {
                // Sheets whose name matches no table are skipped.
                LamaTable table = data.LamaTables.GetTable(worksheet.Name);

                if (table == null) continue;

                Excel.Range excelRange = worksheet.UsedRange;

                int rowCount = excelRange.Rows.Count;
                int columnCount = excelRange.Columns.Count;

                // Maps 1-based sheet column numbers to table columns; only headers that equal a
                // column name exactly get an entry.
                var sheetColumnToTableColumn = new Dictionary<int, DataColumn>();

                // Row 1 is always read as the header row here, whatever settings.Header says.
                for (int j = 1; j <= columnCount; j++)
                {
                    // An empty header cell gives an empty name, which matches no column.
                    string header = Convert.ToString((object)excelRange.Cells[1, j].Value2);

                    DataColumn col = table.Columns.Cast<DataColumn>().Where(c => c.ColumnName == header).FirstOrDefault();

                    // Two sheet columns with the same header both map to one table column, so the
                    // later column's value overwrites the earlier one in each row.
                    if (col != null) sheetColumnToTableColumn.Add(j, col);
                }

                // Layer tables are matched by layer name, all other tables by object ID.
                DataColumn keyColumn = (table is LayerTable lt) ? lt.GetLayerNameColumn() : table.GetObjectIDColumn();

                // Without the key column among the headers, no row can be found, so the whole
                // sheet is skipped.
                if (sheetColumnToTableColumn.Values.Where(c => c.ColumnName == keyColumn.ColumnName).Count() > 0)
                {
                    // If the key header appears more than once, the first such column supplies the
                    // key.
                    int keyColumnIndex = sheetColumnToTableColumn.Where(x => x.Value.ColumnName == keyColumn.ColumnName).FirstOrDefault().Key;

                    for (int i = 2; i <= rowCount; i++)
                    {
                        // A row with an empty key cell names no row and is skipped.
                        string key = Convert.ToString((object)excelRange.Cells[i, keyColumnIndex].Value2);
                        if (string.IsNullOrEmpty(key)) continue;
                        // Looks the row up by the key value in the key column; null means the key
                        // is not in the table yet.
                        DataRow row = table.GetRow(keyColumn, key);

                        if (row == null)
                        {
                            if (table is LayerTable layerTable) layerTable.AddLayerRow(layerTable.NewLayerRow());
                            if (table is RhinoTable rhinoTable) rhinoTable.AddRhinoRow(rhinoTable.NewRhinoRow());

                            // Picks up the row just added by taking the table's last row.
                            row = table.Rows[table.Rows.Count - 1];
                        }

                        for (int j = 1; j <= columnCount; j++)
                        {
                            if (!sheetColumnToTableColumn.ContainsKey(j)) continue;

                            DataColumn column = sheetColumnToTableColumn[j];

                            // Only string-typed LamaColumns are written, so every value is stored
                            // as text; other columns are left untouched.
                            if (column is LamaColumn lmColumn && column.DataType == typeof(String))
                            {
                                var cell = excelRange.Cells[i, j];

                                // An empty cell clears the field to DBNull instead of keeping the
                                // old value.
                                if (cell != null && cell.Value != null)
                                {
                                    String value = Convert.ToString(excelRange.Cells[i, j].Value2 );
                                    
                                    if (column is ExtensionColumn ec && ec.IsMultiple)
                                    {
                                        var list = new List<Object>();
                                        // The cell text is turned into parts using the
                                        // multiple-value separator, and each part is converted on
                                        // its own before the list is joined back into one stored
                                        // string.
                                        var stringList = DataHelpers.ToList<string>(value, settings.MultipleSeperator);
                                        if (lmColumn.LamaDataType == typeof(double))
                                        {
                                            foreach (var part in stringList)
                                            {
                                                // With DecimalSeperator ',' and DecimalPlaces 2,
                                                // "3,14159" becomes "3.14159", then 3.14159, then
                                                // 3.14.
                                                var normalizedText = part.Replace(settings.DecimalSeperator, '.');
                                                var number = (double)DataHelpers.ConvertTo(normalizedText, typeof(double));
                                                var rounded = Math.Round(number, settings.DecimalPlaces);
                                                list.Add(rounded);
                                            }
                                        }
                                        else
                                        {
                                            foreach (var part in stringList)
                                            {
                                                var converted = DataHelpers.ConvertTo(part, lmColumn.LamaDataType);
                                                list.Add(converted);
                                            }
                                        }
                                        row[column] = DataHelpers.ConvertToDataTableString(DataHelpers.ConcatToString(list));
                                    }
                                    else
                                    {
                                        if (lmColumn.LamaDataType == typeof(double))
                                        {
                                            var normalizedText = value.Replace(settings.DecimalSeperator, '.');
                                            var number = (double)DataHelpers.ConvertTo(normalizedText, typeof(double));
                                            var rounded = Math.Round(number, settings.DecimalPlaces);
                                            row[column] = DataHelpers.ConvertToDataTableString(rounded);
                                        }
                                        else
                                        {
                                            var converted = DataHelpers.ConvertTo(value, lmColumn.LamaDataType);
                                
                                            row[column] = DataHelpers.ConvertToDataTableString(converted);
                                        }
                                    }
                                }
                                else row[column] = DBNull.Value;
                            }
                        }
                    }
                }
            }
            // Quits the application and releases its COM reference once all sheets are read.
            app.Quit();
            Marshal.ReleaseComObject(app);
        }

        public void WriteFile(List<LamaTable> lmTables, String path)
        {
            // A null or empty list returns before the application is started, so no file is
            // written.
            if (lmTables == null || lmTables.Count == 0) return;

            Excel.Application app = (Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));

            if (app != null)
            {
                // Missing.Value lets the new workbook take the default template.
                object missing = Missing.Value;

                Excel.Workbook excelWorkbook = app.Workbooks.Add(missing);

                foreach (var table in lmTables)
                {
                    if (table == null) continue;

                    Excel.Sheets excelSheets = excelWorkbook.Sheets;

                    // Each sheet is inserted before sheet 1, so table sheets end up in reverse
                    // list order and every sheet the new workbook started with stays behind them.
                    Excel.Worksheet worksheet = (Excel.Worksheet)excelSheets.Add(excelSheets[1], Type.Missing, Type.Missing, Type.Missing);

                    // The sheet name is the table name, which is what ReadFile later matches on.
                    worksheet.Name = table.Name;

                    LamaTable copy;
                    // Layer tables are written from a trimmed copy, so the table in memory keeps
                    // all its columns.
                    if (table is LayerTable layerTable)
                        copy = GetTableWithoutLayerData(layerTable);
                    else copy = table;

                    WriteDataTable(copy, ref worksheet);
                }

                // The last sheet is one the new workbook started with, since every table sheet was
                // inserted in front.
                Excel.Worksheet lastWorksheet = (Excel.Worksheet)excelWorkbook.Worksheets[excelWorkbook.Worksheets.Count];

                // Alerts are switched off so deleting a sheet does not wait on a confirmation
                // prompt.
                app.DisplayAlerts = false;
                lastWorksheet.Delete();

                try
                {
                    // An exception from SaveAs reaches the caller, after the workbook is closed
                    // and Excel quit.
                    excelWorkbook.SaveAs(path, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
                finally
                {
                    // Runs whether or not SaveAs succeeded, so the workbook is closed and both COM
                    // references released in either case.
                    excelWorkbook.Close(Type.Missing, Type.Missing, Type.Missing);
                    app.Quit();

                    Marshal.ReleaseComObject(excelWorkbook);
                    Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// Returns a copy of the layer table without the object ID, visibility and color columns.
        /// Min and max are also removed when the copy is a NumberTable, and the text column when it
        /// is a TextTable.
        /// </summary>
        private LamaTable GetTableWithoutLayerData(LayerTable lmTable)
        {
            LamaTable table = lmTable.Copy(true);

            table.Columns.Remove(table.GetObjectIDColumn());

            if (table is LayerTable lmLayerTable)
            {
                table.Columns.Remove(lmLayerTable.GetIsVisibleColumn());
                table.Columns.Remove(lmLayerTable.GetColorColumn());
            }

            if (table is NumberTable lmNumberTable)
            {
                table.Columns.Remove(lmNumberTable.GetMinColumn());
                table.Columns.Remove(lmNumberTable.GetMaxColumn());
            }

            if (table is TextTable lmTextTable)
            {
                table.Columns.Remove(lmTextTable.GetTextColumn());
            }

            return table;
        }

        /// <summary>
        /// Fills the worksheet one cell at a time, with 1-based cell indices against 0-based table
        /// indices.
        /// </summary>
        private void WriteDataTable(DataTable dt, ref Excel.Worksheet worksheet)
        {
            int startLine = 1;

            // With headers on, column names fill row 1 and data starts at row 2; otherwise data
            // starts at row 1.
            if (settings.Header)
            {
                for (int i = 0; i < dt.Columns.Count; i++) worksheet.Cells[1, i + 1] = dt.Columns[i].ColumnName;

                startLine = 2;
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Gets each row as formatted text using the same decimal places and separators
                // ReadFile uses when parsing. The list is indexed by column position, one entry
                // per column.
                List<String> values = DataHelpers.GetTransformedRowValues(dt.Rows[i], settings.DecimalPlaces, settings.DecimalSeperator, settings.MultipleSeperator);

                for (int j = 0; j < dt.Columns.Count; j++) worksheet.Cells[i + startLine, j+1] = values[j];
            }
        }
    }
}
