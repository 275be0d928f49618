/*
 * Base for the model's table columns, built on DataColumn and adding an Id, a display name and a
 * value type. Changing LamaDataType rewrites every cell of the column in its table to the new
 * type. GetSingleName checks a proposed name against reserved words, leaf column names and table
 * names across all tables of the model. CopyLamaColumn rebuilds a column of the same concrete type
 * with its type-specific settings.
 */
using LayerManager.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace LayerManager.Data
{
  public abstract class LamaColumn : DataColumn
  {
    #region Properties
    public Guid Id { get; internal set; }
    public string LamaColumnName { get => _lamaColumnName; }
    public Type LamaDataType
    {
      get => _lamaDataType;
      // Each cell is read as text, converted with DataHelpers.ConvertTo and written back as
      // DataHelpers.ConvertToDataTableString returns it, all before the stored type changes;
      // setting the same type does nothing.
      set
      {
        if (_lamaDataType != value)
        {
          // convert every value in DataTable too
          if (Table != null && Table.Rows != null && Table.Rows.Count > 0)
          {
            foreach (DataRow row in Table.Rows)
            {
              object convertedValue = DataHelpers.ConvertTo(row[this].ToString(), value);
              row[this] = DataHelpers.ConvertToDataTableString(convertedValue);
            }
          }

          _lamaDataType = value;
        }
      }
    }
    #endregion

    //-------------------------------------
    // FIELDS
    //-------------------------------------

    #region Fields
    internal string _lamaColumnName = "Column";
    private Type _lamaDataType = typeof(string);
    #endregion

    //-------------------------------------
    // METHODS - Protected
    //-------------------------------------

    #region Protected
    protected LamaColumn() { }

    /// <summary>
    /// When the column is not in a LamaTable, or that table's set of tables is empty, the name is
    /// returned as given. Otherwise it is checked against fixed words, the leaf columns of every
    /// leaf table and every table name, and the name DataHelpers.CheckSingleNaming returns is used.
    /// </summary>
    internal string GetSingleName(string newName)
    {
      string value = newName;

      if (Table is LamaTable lamaTable)
      {
        if (lamaTable.LamaTables != null && lamaTable.LamaTables.Count > 0)
        {
          // These fixed words are always among the names checked, whatever tables exist.
          List<string> names = new List<string>(){
            "Element", "RhinoCollectionTable", "RhinoGeometryTable", "Multiple", 
            "Default", "Lama", "Color", "IsVisible"};

          foreach (LamaTable lTable in lamaTable.LamaTables)
          {
            if(lTable is ILeafTable leafTable)
            {
              List<LeafColumn> leafColumns = leafTable.GetLeafColumns();
              if (leafColumns != null)
              {
                foreach (LeafColumn lCol in leafColumns)
                {
                  // LeafColumns with the same type are allowed
                  if (this is LeafColumn leafCol && lCol.TypeId == leafCol.TypeId) continue;

                  names.Add(lCol.LamaColumnName);
                }
              }
            }

            // LayerColumn name can be changed to the name of it´s own table
            // Other Layer Columns still can´t be the table name of it´s own table
            if (this is LayerNameColumn && Id == lTable.Id) continue;

            names.Add(lTable.Name);
          }
          
          DataHelpers.CheckSingleNaming(newName, names, out string newValue);

          value = newValue;
        }
      }

      return value;
    }

    public LamaColumn CopyLamaColumn()
    {
      return CopyLamaColumn(false);
    }

    /// <summary>
    /// The type checks run in order and a later match replaces an earlier one; a column of a type
    /// not listed here gives null. Only the name, data type, category and the other listed settings
    /// carry over to the new column.
    /// </summary>
    public LamaColumn CopyLamaColumn(bool fullCopy)
    {
      LamaColumn copy = null;

      // Simple Columns
      if (this is ObjectIDColumn) copy = new ObjectIDColumn();
      if (this is ElementNameColumn) copy = new ElementNameColumn();
      if (this is VisibilityColumn) copy = new VisibilityColumn();

      // Linked Columns
      if (this is ColorColumn) copy = new ColorColumn();
      if (this is LayerNameColumn layerColumn) copy = new LayerNameColumn(layerColumn.LamaColumnName);

      ClassColumn classCol = this as ClassColumn;
      if (classCol != null) copy = new ClassColumn(LamaColumnName, LamaDataType, classCol.CategoryID, classCol.TableId, classCol.PredType, classCol.IsMultiple);

      LeafColumn leafCol = this as LeafColumn;
      if (leafCol != null) copy = new LeafColumn(LamaColumnName, LamaDataType, leafCol.CategoryID, leafCol.IsMultiple);

      ValueColumn valueCol = this as ValueColumn;
      if (valueCol != null) copy = new ValueColumn(valueCol.ColType, valueCol.IsEqual);

      // Extension Columns
      TextColumn textCol = this as TextColumn;
      if (textCol != null) copy = new TextColumn();

      // Without fullCopy the copy keeps whatever Id its constructor gave it.
      if (copy != null & fullCopy)
        copy.Id = Id;

      return copy;
    }
    #endregion
  }
}
