using LayerManager.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace LayerManager.Data
{
  /// <summary>
  /// A table column that carries its own id, display name and value type alongside the DataColumn
  /// ones.
  /// </summary>
  public abstract class LamaColumn : DataColumn
  {
    #region Properties
    public Guid Id { get; internal set; }
    public string LamaColumnName { get => _lamaColumnName; }
    public Type LamaDataType
    {
      get => _lamaDataType;
      set
      {
        // Changing the type rewrites every existing cell through ConvertTo and back to a string
        // before the new type is recorded.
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

    internal string GetSingleName(string newName)
    {
      string value = newName;

      if (Table is LamaTable lamaTable)
      {
        if (lamaTable.LamaTables != null && lamaTable.LamaTables.Count > 0)
        {
          // Reserved names plus every table name and leaf column name in the owner's tables are
          // treated as taken.
          List<string> names = new List<string>(){
            "Element", "RhinoCollectionTable", "RhinoGeometryTable", "Multiple", 
            "Default", "Lama", "Color", "IsVisible"};

          foreach (LamaTable lTable in lamaTable.LamaTables)
          {
            if(lTable is ILeafTable leafTable)
            {
              List<LeafColumn> leafColum = leafTable.GetLeafColumns();
              if (leafColum != null)
              {
                foreach (LeafColumn lCol in leafColum)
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
    /// Builds a new column of the same concrete type; only a full copy keeps the Id, otherwise the
    /// Id is left unset.
    /// </summary>
    public LamaColumn CopyLamaColumn(bool fullCopy)
    {
      LamaColumn _copy = null;

      // Simple Columns
      if (this is ObjectIDColumn) _copy = new ObjectIDColumn();
      if (this is ElementNameColumn) _copy = new ElementNameColumn();
      if (this is VisibilityColumn) _copy = new VisibilityColumn();

      // Linked Columns
      if (this is ColorColumn) _copy = new ColorColumn();
      if (this is LayerNameColumn layerColumn) _copy = new LayerNameColumn(layerColumn.LamaColumnName);

      ClassColumn cc = this as ClassColumn;
      // ClassColumn and LeafColumn checks come after the simple ones, so if the types are derived
      // from each other, the last match is the copy that is kept.
      if (cc != null) _copy = new ClassColumn(LamaColumnName, LamaDataType, cc.CategoryID, cc.TableId, cc.PredType, cc.IsMultiple);

      LeafColumn lc = this as LeafColumn;
      if (lc != null) _copy = new LeafColumn(LamaColumnName, LamaDataType, lc.CategoryID, lc.IsMultiple);

      ValueColumn vc = this as ValueColumn;
      if (vc != null) _copy = new ValueColumn(vc.ColType, vc.IsEqual);

      // Extension Columns
      TextColumn textCol = this as TextColumn;
      if (textCol != null) _copy = new TextColumn();

      if (_copy != null & fullCopy)
        _copy.Id = Id;

      return _copy;
    }
    #endregion
  }
}
