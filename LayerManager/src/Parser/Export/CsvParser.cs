/*
 * Turns a LamaTable into delimited text and writes it to a file. WriteCsvFile builds the whole
 * text in a StringBuilder through DataTableToStringBuilder, then writes it in one call with the
 * system default encoding. The separators, the header switch and the number format all come from
 * the CsvSettings given to the constructor, so every export from one instance uses the same
 * format.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using LayerManager.Helpers;
using LayerManager.Data;
using LayerManager.Base;
namespace LayerManager.Parser.Export
{
    public class CsvParser
    {
        // ========================================================================
        #region Felder

        private CsvSettings settings;

        #endregion



        // ========================================================================
        #region Constructors

        public CsvParser(CsvSettings csvSettings)
        {
            settings = csvSettings;            
        }

        #endregion



        // ========================================================================
        #region Methods

        /// <summary>
        /// Writes the given table to a csv file.
        /// </summary>
        /// <param name="dt">The table to export</param>
        /// <param name="file">The target csv file</param>
        public void WriteCsvFile(LamaTable dt, string file)
        {
            StringBuilder sb = new StringBuilder();
            DataTableToStringBuilder(dt, sb);

            System.IO.File.WriteAllText(file, sb.ToString(), Encoding.Default);
        }

        private void DataTableToStringBuilder(LamaTable dt, StringBuilder sb)
        {

            // headers
            string sep = settings.CsvSeperator.ToString();

            // When Header is off, the output starts directly with the first data row. The header
            // line holds the raw column names, joined with the same separator as the values.
            if (settings.Header)
            {
                var headerValues = dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName);
                string headerLine = string.Join(sep, headerValues);

                sb.AppendLine(headerLine);
            }

            // rows
            foreach (DataRow dr in dt.Rows)
            {
                // DataHelpers formats each cell using the decimal places and the decimal and
                // multiple-value separators. The strings it returns are joined with the column
                // separator unchanged.
                List<string> transformedValues = DataHelpers.GetTransformedRowValues(dr, settings.DecimalPlaces, settings.DecimalSeperator, settings.MultipleSeperator);
                string rowLine = string.Join(sep, transformedValues);

                sb.AppendLine(rowLine);
            }
        }



        #endregion
    }
}
