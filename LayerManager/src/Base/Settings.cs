/*
 * Export options for CSV and Excel files, kept per model. Both share header, multiple-value
 * separator, decimal separator and precision defaults from the abstract base, and ModelSettings
 * bundles one of each. Every Copy builds new objects, so a copied model can change its export
 * settings without affecting the source.
 */
using LayerManager.Helpers;

namespace LayerManager.Base
{
    #region export settings
    public class CsvSettings : ExportFileSettings {

        internal CsvSettings() {

        }

        public CsvSettings Copy() {
            return new CsvSettings() {
                MultipleSeperator = MultipleSeperator,
                DecimalSeperator = DecimalSeperator,
                DecimalPlaces = DecimalPlaces,
                CsvSeperator = this.CsvSeperator,
                Header = this.Header
            };
        }

        /// <summary>
        /// Field separator for CSV output. It defaults to a semicolon, which differs from the comma
        /// used as the default decimal separator.
        /// </summary>
        public char CsvSeperator { get; set; } = ';';
    }

    public class ExcelSettings : ExportFileSettings {


        internal ExcelSettings() {

        }

        public virtual ExcelSettings Copy() {
            return new ExcelSettings() {
                MultipleSeperator = MultipleSeperator,
                DecimalSeperator = DecimalSeperator,
                DecimalPlaces = DecimalPlaces,
            };
        }
    }

    public abstract class ExportFileSettings {
        protected ExportFileSettings() {
        }

        public bool Header { get; set; } = true;
        /// <summary>
        /// The default vertical bar differs from both the comma decimal separator and the CSV
        /// semicolon.
        /// </summary>
        public char MultipleSeperator { get; set; } = '|';
        public char DecimalSeperator { get; set; } = ',';
        public int DecimalPlaces { get; set; } = 3;

    }
    #endregion

    public class ModelSettings {
        public CsvSettings CsvSettings { get; set; } = new CsvSettings();
        public ExcelSettings ExcelSettings { get; set; } = new ExcelSettings();

        internal ModelSettings() {

        }

        public ModelSettings Copy() {
            return new ModelSettings() {
                CsvSettings = CsvSettings.Copy(),
                ExcelSettings = ExcelSettings.Copy()
            };
        }
    }
}
