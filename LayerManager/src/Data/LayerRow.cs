/*
 * Binds one data-table row to a Rhino layer, reading and writing the layer's ID, name, color and
 * visibility through columns that the owning table exposes. Reads fall back to Guid.Empty, null,
 * black or false when the table or column is missing, and writes are dropped unless the column
 * exists with the expected type. Syncing runs both ways: layer color and visibility are pulled
 * into the row, and row values are pushed onto a layer that is found, or created, by its stored
 * ID. The row can also test an input string against its own cells according to the table kind, and
 * copy matching columns from another row.
 */
using LayerManager.Helpers;
using Rhino.DocObjects;
using System;
using System.Data;
using System.Drawing;
using System.Linq;

namespace LayerManager.Data
{
    public class LayerRow : LamaRow
    {
        #region Constructors

        internal LayerRow(DataRowBuilder builder) : base(builder)
        {

        }

        #endregion

        #region Layer Manipulation

        /// <summary>
        /// Reads ID from the row
        /// </summary>
        public Guid GetLayerID()
        {
            // The ID column comes from LamaTable rather than ILayerTable, so any LamaTable row can
            // carry an ID.
            if (Table is LamaTable lamaTable)
            {
                var column = lamaTable.GetObjectIDColumn();
                // Converted back from the string form that SetLayerID stores.
                if (column != null) return (Guid)DataHelpers.ConvertTo(this[column], typeof(Guid));
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Reads Name from the row
        /// </summary>
        public string GetLayerName()
        {
            if (Table is ILayerTable layerTable)
            {
                var column = layerTable.GetLayerNameColumn();
                // A DBNull cell gives an empty string, so null means only that no name column
                // exists.
                if(column != null) return this[column].ToString();
            }

            return null;
        }

        /// <summary>
        /// Reads Color from the row
        /// </summary>
        public Color GetLayerColor()
        {
            if (Table is ILayerTable layerTable)
            {
                var column = layerTable.GetColorColumn();
                // The column must be typed Color; an empty cell reads as black.
                if(column != null && column.DataType == typeof(Color)) return this[column] == DBNull.Value ? Color.Black : (Color)this[column];
            }

            return Color.Black;
        }

        public bool GetLayerIsVisible()
        {
            if(Table is ILayerTable layerTable)
            {
                var column = layerTable.GetIsVisibleColumn();
                // An empty cell counts as visible, but a missing or non-bool column counts as
                // hidden.
                if (column != null && column.DataType == typeof(bool)) return this[column] == DBNull.Value || (bool)this[column];
            }

            return false;
        }

        /// <summary>
        /// Insert ID to the row
        /// </summary>
        public void SetLayerID(Guid layerID)
        {
            if (Table is LamaTable lamaTable)
            {
                var column = lamaTable.GetObjectIDColumn();
                // The ID is stored as a string whatever the column's type.
                if(column != null) this[column] = layerID.ToString();
            }
        }

        /// <summary>
        /// Insert Name to the row
        /// </summary>
        public void SetLayerName(string layerName)
        {
            if (Table is ILayerTable layerTable)
            {
                var column = layerTable.GetLayerNameColumn();
                if (column != null && column.DataType == typeof(string))
                {
                    // The value is ignored unless the column is string-typed.
                    this[column] = layerName;
                }
            }
        }

        /// <summary>
        /// Insert visibility to the row
        /// </summary>
        public void SetLayerIsVisible(bool layerIsVisible)
        {
            if (Table is ILayerTable layerTable)
            {
                var column = layerTable.GetIsVisibleColumn();
                if (column != null && column.DataType == typeof(bool)) this[column] = layerIsVisible;
            }
        }

        /// <summary>
        /// Insert Color to the row
        /// </summary>
        public void SetLayerColor(Color layerColor)
        {
            if (Table is ILayerTable layerTable)
            {
                var column = layerTable.GetColorColumn();
                if (column != null && column.DataType == typeof(Color)) this[column] = layerColor;
            }
        }

        public void ReadLayer()
        {
            // Only looks the layer up and never creates one; name and ID are not read back into
            // the row.
            var layer = GetLayer();
            if (layer == null) return;

            SetLayerColor(layer.Color);
            SetLayerIsVisible(layer.IsVisible);
        }


        public void WriteLayer()
        {
            // Defaults to creating the layer when no layer matches the stored ID.
            WriteLayer(true);
        }

        public void WriteLayer(bool createLayer)
        {
            if (Table is LamaTable lamaTable)
            {
                var layerID = GetLayerID();
                var layerName = GetLayerName();

                // Only the creating path passes the table's Id; the find-only path returns null
                // when no layer carries this ID, and nothing is written.
                var layer = createLayer? RhinoHelpers.FindOrCreateLayer(layerID, layerName, lamaTable.Id) : RhinoHelpers.FindLayerByLamaId(layerID);
                if (layer == null) return;

                layer.Color = GetLayerColor();
                layer.IsVisible = GetLayerIsVisible();
                // The name is taken from the row last, so a renamed row renames the existing
                // layer.
                layer.Name = GetLayerName();
            }
        }


        public void DeleteLayer()
        {
            Layer layer = GetLayer();
            // Does nothing when no layer with this row's ID exists.
            if (layer != null) RhinoHelpers.DeleteLamaLayer(layer);
        }
        
        public Layer GetLayer()
        {
            return GetLayer(false);
        }
        public Layer GetLayer(bool createLayer)
        {
            if (Table is LamaTable lamaTable)
            {
                var layerID = GetLayerID();

                // Unlike WriteLayer, creation here passes no table Id, and a null name becomes an
                // empty string.
                return createLayer ? RhinoHelpers.FindOrCreateLayer(layerID, GetLayerName() ?? "") : RhinoHelpers.FindLayerByLamaId(layerID);
            }
            else return null;
        }

        #endregion

        #region Import Locks

        public bool EvaluateLayerName(string name)
        {
            if (Table is ILayerTable layerTable)
            {
                var column = layerTable.GetLayerNameColumn();
                // Compares the stringified cell, so an empty cell matches only an empty name.
                if (column == null) return false;

                else return this[column].ToString() == name;
            }

            else return false;
        }

        public bool EvaluateValue(string value)
        {
            // A blank input never matches, whatever the table kind.
            if (string.IsNullOrWhiteSpace(value)) return false;

            if (Table is DropdownTable dropTable)
            {
                var column = dropTable.GetLayerNameColumn();
                if (column == null) return false;
                else return this[column].ToString() == value;
            }

            else if (Table is NumberTable numTable)
            {
                var minColumn = numTable.GetMinColumn();
                if (minColumn == null) return false;
                var maxColumn = numTable.GetMaxColumn();
                if (maxColumn == null) return false;

                // Both bounds go through ToString before conversion, so the cells may hold text or
                // numbers.
                var rowMin = (double)DataHelpers.ConvertTo(this[minColumn].ToString(), typeof(double));
                var rowMax = (double)DataHelpers.ConvertTo(this[maxColumn].ToString(), typeof(double));

                var caseValue = (double)DataHelpers.ConvertTo(value, typeof(double));

                // Each column's IsEqual flag makes its bound inclusive; with min 2 and max 5, an
                // input of 5 matches only if the max column has IsEqual set.
                var lowerBoundOK = minColumn.IsEqual ? rowMin <= caseValue : rowMin < caseValue;
                var upperBoundOK = maxColumn.IsEqual ? rowMax >= caseValue : rowMax > caseValue;

                return lowerBoundOK && upperBoundOK;
            }

            else if (Table is TextTable textTable)
            {
                var column = textTable.GetTextColumn();
                if (column == null) return false;
                var rowValue = DataHelpers.ConvertToString(this[column]);
                var caseValue = DataHelpers.ConvertToString(value);

                // The input must contain the row's text, so a row of "wall" matches "exterior
                // wall"; an empty row text matches any non-blank input.
                return caseValue.Contains(rowValue);
            }

            // Other table kinds never match.
            return false;
        }

        #endregion

        #region Override methods

        /// <summary>
        /// Fills each LamaColumn of this row from the source row when the source has exactly one
        /// column with the same LamaColumnName and data type.
        /// </summary>
        public void CopyValues(DataRow row, bool overrideValues)
        {
            foreach(DataColumn targetColumn in this.Table.Columns)
            {
                if (targetColumn is LamaColumn targetLmCol)
                {
                    var foundColumns = row.Table.Columns.Cast<DataColumn>()
                        .Where(column =>
                        {
                            // Columns that are not LamaColumn in the source never count as
                            // matches.
                            if (column is LamaColumn sourceLmCol) return sourceLmCol.LamaColumnName.Equals(targetLmCol.LamaColumnName) && column.DataType == targetLmCol.DataType;
                            else return false;
                        });

                    // With zero or several matches, the cell is cleared only when overrideValues
                    // is true; otherwise it keeps its value.
                    if(foundColumns != null && foundColumns.Count() == 1)
                    {
                        this[targetLmCol.LamaColumnName] = row[targetLmCol.LamaColumnName];
                    }
                    else if (overrideValues) this[targetLmCol.LamaColumnName] = DBNull.Value;
                }
            }
        }

        #endregion
    }
}
