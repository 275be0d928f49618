/*
 * Merges several LamaTables into one table: the constructor copies the first table's columns and
 * rows, and each Concat call adds the columns of another RhinoTable or LayerTable and fills them
 * into the existing rows through a join. Concat never adds rows, so a combined row only gains
 * values when its join value finds a row in the added table. TableCount counts the first table
 * plus each Concat that ran to its end.
 */
using LayerManager.Helpers;
using System;
using System.Data;
using System.Linq;

namespace LayerManager.Data
{
    public class CombinedTable : AbstractTable
    {
        public int TableCount { get; set; }
        /// <summary>
        /// Set once from the first table. When true, later RhinoTables are joined on the object ID
        /// column; otherwise they are joined on the column named after the added table.
        /// </summary>
        private bool RhinoGeoIsFirst { get; set; }

        public CombinedTable(LamaTable lmTable)
        {
            Id = new Guid("6dc51ad4-c4da-461f-bb33-72f52f5fdd3d");
            Name = "CombinedTable";
            RhinoGeoIsFirst = lmTable is RhinoGeometryTable;
            TableCount = 1;

            #region Add Columns and rows
            // Columns and rows belong to lmTable, so copies of them are added.
            foreach (DataColumn col in lmTable.Columns)
                Columns.Add(col is LamaColumn lmCol ? lmCol.CopyLamaColumn(true) : new DataColumn(col.ColumnName, col.DataType));

            // ImportRow copies each row with its values and state into the copied columns and
            // leaves the source table's rows untouched.
            foreach (DataRow row in lmTable.Rows)
                ImportRow(row);
            #endregion
        }

        public void Concat(LamaTable table)
        {

            if (table is RhinoTable rhTable)
            {
                #region Concat columns 
                foreach (DataColumn tblCol in rhTable.Columns)
                {
                    // A name that is already present means the first table or an earlier Concat
                    // brought the column. A column that is not a LamaColumn is added regardless.
                    if (tblCol is ObjectIDColumn || (tblCol as LamaColumn != null && Columns.Contains((tblCol as LamaColumn).LamaColumnName)))
                    {
                        // is ObjectID or column already added
                    }
                    else
                    {
                        Columns.Add(tblCol is LamaColumn lmCol ? lmCol.CopyLamaColumn(true) : new DataColumn(tblCol.ColumnName, tblCol.DataType));
                    }
                }
                #endregion

                #region Concat Rows

                // Example: if the first table was not geometry, a combined row reaches a
                // RhinoTable named X through its own column whose LamaColumnName is X, read below
                // as a Guid.
                var joinColumn = RhinoGeoIsFirst ? GetObjectIDColumn() :
                    Columns.Cast<DataColumn>().Where(c => c is LamaColumn && (c as LamaColumn).LamaColumnName == rhTable.Name).FirstOrDefault();
                // Without a join column, the newly added columns stay empty and TableCount is not
                // raised.
                if (joinColumn == null)
                    return;

                foreach (DataRow combRow in Rows)
                {
                    // A value read as Guid.Empty means the row has no link, so it is skipped.
                    Guid objId = (Guid)DataHelpers.ConvertTo(combRow[joinColumn].ToString(), typeof(Guid));
                    if (objId == Guid.Empty)
                        continue;

                    DataRow rhRow = rhTable.GetRowByObjectID(objId);
                    if (rhRow == null)
                        continue;

                    foreach (DataColumn tblColumn in rhTable.Columns)
                    {
                        // The row keeps its own object id, as the column pass above keeps its column.
                        if (tblColumn is LamaColumn tblColumnL && !(tblColumn is ObjectIDColumn))
                        {
                            LamaColumn combCol = GetLamaColumn(tblColumnL.LamaColumnName);
                            // A missing column ends the whole Concat here, so later rows stay
                            // unfilled and TableCount is unchanged.
                            if (combCol == null)
                                return;

                            combRow[combCol] = rhRow[tblColumn];
                        }
                    }
                }
                #endregion

                TableCount++;
            }
            else if (table is LayerTable layerTable)
            {
                #region Concat columns 
                foreach (DataColumn tblCol in layerTable.Columns)
                {
                    if (tblCol is LamaColumn tblLamaCol)
                    {
                        // Only LamaColumns are taken from a LayerTable; other columns are ignored,
                        // unlike in the RhinoTable branch.
                        if (tblCol is ObjectIDColumn || GetLamaColumn(tblLamaCol.LamaColumnName) != null)
                        {
                            // is ObjectID or column already added
                            continue;
                        }
                        else
                        {
                            Columns.Add(tblLamaCol.CopyLamaColumn(true));
                        }
                    }
                }
                #endregion

                #region Concat Rows

                // Rows join a LayerTable by layer name: the combined column named after the layer
                // table holds each row's layer name, which is looked up with GetRowByLayerName.
                var layerNameCol = GetLamaColumn(layerTable.Name);
                if (layerNameCol == null)
                    return;

                foreach (DataRow combRow in Rows)
                {
                    DataRow layerRow = layerTable.GetRowByLayerName(combRow[layerNameCol].ToString());
                    if (layerRow == null)
                        continue;

                    foreach (DataColumn tblColumn in layerTable.Columns)
                    {
                        // The row keeps its own object id, as the column pass above keeps its column.
                        if (tblColumn is LamaColumn tblColumnL && !(tblColumn is ObjectIDColumn))
                        {
                            LamaColumn combCol = GetLamaColumn(tblColumnL.LamaColumnName);
                            if (combCol == null)
                                return;

                            combRow[combCol] = layerRow[tblColumn];
                        }
                    }
                }
                #endregion

                TableCount++;
            }

        }
    }
}
