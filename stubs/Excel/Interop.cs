// Stand-in for the spreadsheet program's interop types (Microsoft.Office.Interop.Excel): only the
// interfaces and members that Parser/Export/ExcelParser.cs calls. The program itself is reached
// through COM, which this machine lacks, so nothing here implements them.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Only xlNoChange is declared here; the real enumeration also has xlShared and xlExclusive.
    /// </summary>
    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    public interface Application
    {
        Workbooks Workbooks { get; }
        bool DisplayAlerts { get; set; }
        void Quit();
    }

    public interface Workbooks
    {
        /// <summary>
        /// Every argument must be passed here, whereas the real interop marks all but Filename as
        /// optional.
        /// </summary>
        Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword,
            object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter,
            object AddToMru, object Local, object CorruptLoad);
        Workbook Add(object Template);
    }

    public interface Workbook
    {
        Sheets Sheets { get; }
        Sheets Worksheets { get; }
        void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
            object TextVisualLayout, object Local);
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }

    public interface Sheets : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
        object Add(object Before, object After, object Count, object Type);
    }

    public interface Worksheet
    {
        string Name { get; set; }
        Range UsedRange { get; }
        Range Cells { get; }
        void Delete();
    }

    public interface Range
    {
        Range Rows { get; }
        Range Columns { get; }
        Range Cells { get; }
        int Count { get; }
        dynamic this[object RowIndex, object ColumnIndex] { get; set; }
        object Value { get; set; }
        object Value2 { get; set; }
    }
}
