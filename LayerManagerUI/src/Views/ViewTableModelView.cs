namespace LayerManagerUI.Views;

using LayerManager.Base;
using LayerManager.Data;
using LayerManager.Parser.Export;

public class ViewTableModelView
{
    /// <summary>
    /// Stays null until UpdateViewTable succeeds, so ExportCSV before that passes a null view table
    /// to the parser.
    /// </summary>
    private ViewTable lmViewTable = null;

    /// <summary>
    /// The <see cref="Data"/> related to this instance.
    /// </summary>
    public LamaData Data;

    /// <summary>
    /// The used <see cref="CsvSettings"/> instance.
    /// </summary>
    public CsvSettings LmCsvSettings;

    /// <summary>
    /// The <see cref="ViewTable"/> related to this instance, which contains only the to view relevant columns.
    /// </summary>
    public ViewTable LmViewTable
    {
        get
        {
            return lmViewTable;
        }
    }

    private LamaTable lmTable = null;

    /// <summary>
    /// The current <see cref="LamaTable"/> used by <see cref="Data"/>.
    /// </summary>
    public LamaTable LmTable
    {
        get
        {
            return lmTable;
        }
        set
        {
            lmTable = value;
        }
    }

    /// <summary>
    /// Create a new <see cref="ViewTableModelView"/> instance.
    /// </summary>
    /// <param name="data">The <see cref="Data"/> related to this instance.</param>
    /// <param name="csvSettings">The used <see cref="CsvSettings"/> instance.</param>
    public ViewTableModelView(LamaData data, CsvSettings csvSettings)
    {
        Data = data;
        LmCsvSettings = csvSettings;
    }

    /// <summary>
    /// Apply the <see cref="LamaView"/> to the <see cref="LmViewTable"/>.
    /// </summary>
    /// <param name="lmView"></param>
    public void UpdateViewTable(LamaView lmView)
    {
        // Returns without touching the previous view table when either the table or the view is
        // null, so a stale view table can remain.
        if (LmTable == null) return;

        if (lmView == null) return;

        lmViewTable = LmTable.ApplyLamaView(lmView);
    }

    /// <summary>
    /// Export all rows of the current table to CSV-File.
    /// </summary>
    /// <param name="fileName"></param>
    public void ExportCSV(string fileName)
    {

        // Exports LmViewTable, the filtered view, not every row of LmTable.
        CsvParser csvParser = new CsvParser(LmCsvSettings);
        csvParser.WriteCsvFile(LmViewTable, fileName);
    }
}
