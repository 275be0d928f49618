/*
 * Holds one model's tables, categories and views and moves data between them and the Rhino
 * document. Both constructors point each list's LmData back at the new object, which the lists
 * need for cross-list work such as removing a category's extension columns. Reading clears the
 * Rhino element tables and gives each object to the first table that accepts it. Writing layers
 * ensures a root, a default and a multiple layer and then writes the layers of active tables.
 * ShowLayer moves Rhino objects onto layers chosen by an element table or by attribute values, and
 * the copy methods rebuild the three lists for a new model and re-point extension columns to the
 * copied categories.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using LayerManager.Helpers;
using Rhino;
using Rhino.DocObjects;

namespace LayerManager.Data
{
  public class LamaData
  {
    /// <summary>
    /// The root layer is found or created under this fixed Id with the name "Lama"; being static,
    /// it is shared by every model.
    /// </summary>
    public static readonly Guid Id = new Guid("f0a82cde-5524-4ec6-b2d0-2ba0f0183c10");

    public readonly Guid ProjectId;
    public readonly Guid ModelId;

    private readonly string Name = "Lama";

    #region Properties 
    public LamaTableList LamaTables { get; internal set; } = new LamaTableList();
    public LamaCategoryList LamaCategories { get; internal set; } = new LamaCategoryList();
    public LamaViewList LamaViews { get; internal set; } = new LamaViewList();
    #endregion

    internal LamaData(Guid modelId)
    {
      this.ModelId = modelId;
      // A model made without a project gets Guid.Empty as its project Id.
      this.ProjectId = System.Guid.Empty;

      LamaTables.LmData = this;
      LamaCategories.LmData = this;
      LamaViews.LmData = this;
    }
    internal LamaData(Guid modelId, Guid projectId)
    {
      this.ModelId = modelId;
      this.ProjectId = projectId;

      LamaTables.LmData = this;
      LamaCategories.LmData = this;
      LamaViews.LmData = this;
    }
    // OBJECTS

    #region Object Methods
    public void ReadRhinoObjects()
    {
      // With no objects the method returns before the element tables are cleared, so they keep
      // their previous rows.
      ObjRef[] objRefs = RhinoHelpers.GetObjRefs();
      if (objRefs == null || objRefs.Length == 0) return;

      ReadRhinoObjects(objRefs);
    }
    /// <summary>
    /// Unlike the overload without objects, this clears the tables before the selection is read, so
    /// an empty selection leaves them empty.
    /// </summary>
    public void ReadSelectedRhinoObjects()
    {
      List<RhinoElementTable> rootTables = LamaTables.RhinoElementTables();
      if (rootTables == null || rootTables.Count == 0) return;

      foreach (RhinoElementTable rhTable in rootTables)
        rhTable.Clear();

      ObjRef[] objRefs = RhinoHelpers.GetSelectedObjRefs();
      if (objRefs == null || objRefs.Length == 0) return;

      foreach (ObjRef objRef in objRefs)
      {
        // Each object goes only to the first table whose TryAddRow accepts it, so table order
        // decides which table gets an object more than one would take.
        foreach (RhinoElementTable rhTable in rootTables)
          if (rhTable.TryAddRow(objRef.Object())) break;
      }
    }
    public void ReadRhinoObjects(ObjRef[] objRefs)
    {
      List<RhinoElementTable> rootTables = LamaTables.RhinoElementTables();
      if(rootTables == null || rootTables.Count == 0) return;

      foreach (RhinoElementTable rhTable in rootTables)
        rhTable.Clear();

      foreach (ObjRef objRef in objRefs)
      {
        foreach (RhinoElementTable rhTable in rootTables)
          if (rhTable.TryAddRow(objRef.Object())) break;
      }
    }

    public void WriteRhinoObjects()
    {
      List<RhinoElementTable> rootTables = LamaTables.RhinoElementTables();
      if(rootTables == null || rootTables.Count == 0) return;

      foreach (RhinoElementTable rhTable in rootTables)
        rhTable.WriteRhinoObjects();
    }
    #endregion

    // LAYERS

    #region Layer Methods
    public void WriteLayers(bool deleteLayers)
    {
      // With deleteLayers, the child layers under the root layer are rebuilt from scratch and the
      // objects that were on them are put back afterward.
      if(deleteLayers)
      {
        Layer lamaLayer = RhinoHelpers.FindOrCreateLayer(Id, Name);
        Layer defLayer = RhinoHelpers.FindOrCreateDefaultLayer();
        Layer multLayer = RhinoHelpers.FindOrCreateMultipleLayer();
        
        // get all children layer to delete
        List<Layer> children = RhinoHelpers.GetAllChildren(lamaLayer);
        // Objects on each non-empty child layer are recorded before any layer changes, because
        // after the layers are moved and deleted their contents can no longer be read from them.
        List<LayerObject> layerObjects = new List<LayerObject>();

        foreach (Layer layer in children)
        {
          var lamaLayerObject = new LayerObject(layer);
          if (lamaLayerObject.RhinoObjectIds != null && lamaLayerObject.RhinoObjectIds.Count > 0)
            layerObjects.Add(lamaLayerObject);
        }

        // Every child is passed to RhinoHelpers.ChangeLayerTo with the default layer before
        // anything is deleted; the delete loop then keeps the default and multiple layers.
        foreach (Layer layer in children)
          RhinoHelpers.ChangeLayerTo(layer, defLayer);

        // Delete Layers
        foreach (Layer layer in children)
        {
          if (RhinoHelpers.IsDefaultLayer(layer) || RhinoHelpers.IsMultipleLayer(layer)) continue;

          RhinoDoc.ActiveDoc.Layers.Delete(layer, true);
        }

        // Layers are written before the recorded objects are restored, so the layers they go back
        // to exist again.
        WriteLayers();

        if (layerObjects != null && layerObjects.Count > 0)
        {
          foreach (LayerObject layerObject in layerObjects)
            layerObject.SetLayer();
        }
      }
      else 
      {
        WriteLayers();
      }
    }

    /// <summary>
    /// The root, default and multiple layers are found or created first; then the element table and
    /// each layer table write their layers, each only when active.
    /// </summary>
    private void WriteLayers()
    {
      RhinoHelpers.FindOrCreateLayer(Id, Name);
      RhinoHelpers.FindOrCreateDefaultLayer();
      RhinoHelpers.FindOrCreateMultipleLayer();

      if(LamaTables.Elementtable.IsActive)
        LamaTables.Elementtable.WriteLayers();

      List<LayerTable> layerTables = LamaTables.LayerTables();
      if (layerTables!=null && layerTables.Count >0)
      {
        foreach (LayerTable tb in layerTables)
          if (tb.IsActive) tb.WriteLayers();
      }
    }

    /// <summary>
    /// An element table sends whole tables of objects to each row's layer; any other layer table
    /// picks a layer per object from its attribute value.
    /// </summary>
    public void ShowLayer(ILayerTable layerTable, bool defaultLayer)
    {
      if (layerTable is ElementTable elementTable)
      {
        ElementToLayer(elementTable, defaultLayer);
      }
      else AttributeToLayer(layerTable, defaultLayer);
    }

    public void ShowLayer(LayerRow layerRow, bool defaultLayer)
    {
      if (layerRow.Table is ElementTable elementTable)
      {
        ElementToLayer(layerRow, defaultLayer);
      }
      else 
        AttributeToLayer(layerRow, defaultLayer);
    }

    /// <summary>
    /// For every Rhino table at the root of this table, each object's Id is looked up through the
    /// related tables to a value in the layer table; a failed lookup gives an empty string.
    /// </summary>
    private void AttributeToLayer(ILayerTable layerTable, bool useDefaultLayer)
    {
      if (layerTable is LamaTable lamaTable)
      {
        List<RhinoElementTable> rhinoRootTables = LamaTables.GetRootRhinoTables(lamaTable);
        if (rhinoRootTables == null || rhinoRootTables.Count == 0) return;

        foreach (RhinoElementTable rhinoTable in rhinoRootTables)
        {
          foreach (DataRow dataRow in rhinoTable.Rows)
          {
            if (dataRow is RhinoElementRow rhinoRow)
            {
              string valueString = rhinoRow.GetRhinoObjectID().ToString();
              if (!LamaTables.TryGetCellValueByRelatedTable(rhinoTable, layerTable, ref valueString, out string valueToSet)) valueToSet = string.Empty;

              // function to get default and reuse
              Func<bool, Layer> GetDefaultLayer = b => b ? RhinoHelpers.FindOrCreateDefaultLayer() : null;

              // function to get layer by value
              Func<string, bool, Layer> GetLayer = (value, b) =>
              layerTable.GetLayerByValue(value, false) ?? GetDefaultLayer(b);

              // A value holding a list sends the object to the multiple layer. A single value goes
              // to the layer GetLayerByValue finds, else to the default layer when useDefaultLayer
              // is set, else to no layer.
              Layer layer = DataHelpers.IsStringList(valueToSet) 
              ? RhinoHelpers.FindOrCreateMultipleLayer()
              : GetLayer(valueToSet, useDefaultLayer);
              
              // With useDefaultLayer false, an object whose value matches no layer is left where it
              // is.
              if (layer == null) continue;

              RhinoObject obj = rhinoRow.GetRhinoObject();
              if(obj is null) continue;

              RhinoHelpers.SetLayer(obj, layer);
              obj.CommitChanges();
            }
          }
        }

        // With useDefaultLayer, the objects in Rhino element tables that are not among this
        // table's root tables all go to the default layer, so only objects this table describes
        // keep an attribute layer.
        if(useDefaultLayer)
        {
          Layer defLayer = RhinoHelpers.FindOrCreateDefaultLayer();
          if(defLayer == null) return;

          if (lamaTable.LamaTables != null)
          {
            foreach (RhinoElementTable rhTable in lamaTable.LamaTables.RhinoElementTables())
            {
              if (rhinoRootTables.Where(r => r.Id == rhTable.Id).FirstOrDefault() != null) continue;

              foreach (DataRow dataRow in rhTable.Rows)
              {
                if (dataRow is RhinoElementRow rhinoRow)
                {
                  RhinoObject obj = rhinoRow.GetRhinoObject();
                  if(obj is null) continue;

                  RhinoHelpers.SetLayer(obj, defLayer);
                  obj.CommitChanges();
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Unlike the table overload, only this row decides: the object's value is split into a list,
    /// and the first entry the row's EvaluateValue accepts picks the layer through GetLayerByValue.
    /// Example: with entries "A" and "B" and a row accepting only "B", the object goes to the layer
    /// for "B"; if no entry is accepted, the object goes to the default layer or stays where it is.
    /// </summary>
    private void AttributeToLayer(LayerRow layerRow, bool useDefaultLayer)
    {
      if (layerRow.Table is LamaTable lamaTable
          && layerRow.Table is ILayerTable layerTable)
      {
        List<RhinoElementTable> rhinoRootTables = LamaTables.GetRootRhinoTables(lamaTable);
        if (rhinoRootTables == null || rhinoRootTables.Count == 0) return;

        foreach (RhinoElementTable rhinoTable in rhinoRootTables)
        {
          foreach (DataRow dataRow in rhinoTable.Rows)
          {
            if (dataRow is RhinoElementRow rhinoRow)
            {
              string valueString = rhinoRow.GetRhinoObjectID().ToString();
              if (!LamaTables.TryGetCellValueByRelatedTable(rhinoTable, layerTable, ref valueString, out string valueToSet)) valueToSet = string.Empty;

              Func<bool, Layer> GetDefaultLayer = b => b ? RhinoHelpers.FindOrCreateDefaultLayer() : null;

              Func<string, bool, Layer> GetLayer = (value, b) =>
              layerTable.GetLayerByValue( value, false ) ?? GetDefaultLayer(b);

              // The default, or null, is set first so that an object whose values the row rejects
              // falls back to it.
              Layer layer = GetDefaultLayer(useDefaultLayer);

              List<string> valuesToSet = DataHelpers.ToList<string>(valueToSet);

              if (valuesToSet != null && valuesToSet.Count > 0)
              {
                foreach (string value in valuesToSet)
                  if(layerRow.EvaluateValue(value))
                  {
                    layer = GetLayer(value, useDefaultLayer);
                    break;
                  }
              }

              if (layer == null) continue;

              RhinoObject obj = rhinoRow.GetRhinoObject();
              if(obj is null) continue;
              
              RhinoHelpers.SetLayer(obj, layer);
              obj.CommitChanges();
            }
          }
        }

        if(useDefaultLayer)
        {
          Layer defLayer = RhinoHelpers.FindOrCreateDefaultLayer();
          if(defLayer == null) return;

          if (lamaTable.LamaTables != null)
          {
            foreach (RhinoElementTable rhTable in lamaTable.LamaTables.RhinoElementTables())
            {
              if (rhinoRootTables.Where(r => r.Id == rhTable.Id).FirstOrDefault() != null) continue;

              foreach (DataRow dataRow in rhTable.Rows)
              {
                if (dataRow is RhinoElementRow rhinoRow)
                {
                  RhinoObject obj = rhinoRow.GetRhinoObject();
                  if(obj is null) continue;

                  RhinoHelpers.SetLayer(obj, defLayer);
                  obj.CommitChanges();
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Each layer row names a table through GetLayerID and a layer through GetLayer(true), and
    /// every object of that table, when it is a Rhino element table, goes to the row's layer. Rows
    /// without a layer or a table are skipped.
    /// </summary>
    private void ElementToLayer(ElementTable elementTable, bool useDefaultLayer)
    {
      foreach (DataRow dataRow in elementTable.Rows)
      {
        if (dataRow is LayerRow layerRow)
        {
          Layer layerFromRow = layerRow.GetLayer(true);
          if (layerFromRow == null) continue;

          LamaTable table = elementTable.LamaTables?.GetTable(layerRow.GetLayerID());
          if (table == null) continue;

          if (table is RhinoElementTable rhinoTable)
          {
            foreach (DataRow row in rhinoTable.Rows)
            {
              if (row is RhinoElementRow rhinoRow)
              {
                RhinoObject obj = rhinoRow.GetRhinoObject();
                if(obj is null) continue;

                RhinoHelpers.SetLayer(obj, layerFromRow);
                obj.CommitChanges();
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// The row's table is found through GetObjectID, and all of its Rhino objects go to the row's
    /// layer.
    /// </summary>
    private void ElementToLayer(LayerRow layerRow, bool useDefaultLayer)
    {
      if (layerRow.Table is ElementTable elementTable)
      {
        // set table from table row
        LamaTable table = LamaTables.GetTable(layerRow.GetObjectID());
        if (table == null) return;

        // set all objects in table to the layer to an element
        if (table is RhinoElementTable rhinoTable)
        {
          Layer layer = layerRow.GetLayer(true);
          // A missing layer returns before the default-layer pass, so no other object moves
          // either.
          if (layer == null) return;

          foreach (DataRow dataRow in rhinoTable.Rows)
          {
            if (dataRow is RhinoElementRow rhinoRow)
            {
              RhinoObject obj = rhinoRow.GetRhinoObject();
              if(obj is null) continue;
              RhinoHelpers.SetLayer(obj, layer);
              obj.CommitChanges();
            }
          }
        }

        // With useDefaultLayer, the objects of every other row's table go to the default layer,
        // leaving only this row's objects on an element layer. This pass runs even when the row's
        // own table is not a Rhino element table.
        if (useDefaultLayer)
        {
          Layer defLayer = RhinoHelpers.FindOrCreateDefaultLayer();
          if (defLayer == null) return;

          foreach (DataRow dataRow in elementTable.Rows)
          {
            if (dataRow is LayerRow lRow)
            {
              Guid id = lRow.GetLayerID();
              if (id == table.Id) continue;

              LamaTable otherTable = table.LamaTables?.GetTable(id);
              if (otherTable == null) continue;

              if (otherTable is RhinoElementTable rhTable)
              {
                foreach (DataRow objectRow in rhTable.Rows)
                {
                  if (objectRow is RhinoElementRow rhinoRow)
                  {
                    RhinoObject obj = rhinoRow.GetRhinoObject();
                    if(obj is null) continue;

                    RhinoHelpers.SetLayer(obj, defLayer);
                    obj.CommitChanges();
                  }
                }
              }
            }
          }
        }
      }
    }
    #endregion
    
    #region Copy Methods

    /// <summary>
    /// Makes a non-full copy under the given model and project Ids. Categories get new Ids, so
    /// extension columns are re-pointed by category name afterward.
    /// </summary>
    internal LamaData CopyAs(Guid newModelId, Guid newProjectId)
    {
      LamaData copy = new LamaData(newModelId, newProjectId);
      copy.LamaCategories = LamaCategories.Copy(false);
      copy.LamaTables = LamaTables.Copy(false);
      copy.LamaViews = LamaViews.Copy(false);

      // The lists are linked again because the copied lists replace the ones the constructor
      // linked, and a copied category list holds either no LmData or the original's.
      copy.LamaTables.LmData = copy;
      copy.LamaCategories.LmData= copy;
      copy.LamaViews.LmData= copy;

      MoveExtensionColumnsToCopiedCategories(copy);

      return copy;
    }

    public LamaData Copy(bool fullCopy)
    {
      // A full copy keeps both Ids; otherwise both are new, even a project Id that was Guid.Empty.
      Guid newModelId = fullCopy ? this.ModelId : Guid.NewGuid();
      Guid newProjectId = fullCopy ? this.ProjectId : Guid.NewGuid();

      LamaData copy = new LamaData(newModelId, newProjectId);
      copy.LamaCategories = LamaCategories.Copy(fullCopy);
      copy.LamaTables = LamaTables.Copy(fullCopy);
      copy.LamaViews = LamaViews.Copy(fullCopy);

      copy.LamaTables.LmData = copy;
      copy.LamaCategories.LmData = copy;
      copy.LamaViews.LmData = copy;

      // A full copy keeps the category Ids, so its columns need no re-pointing.
      if (!fullCopy)
        MoveExtensionColumnsToCopiedCategories(copy);

      return copy;
    }

    /// <summary>
    /// Finds each column's original category by CategoryID, then the copied category with the same
    /// name, and gives the column the copy's Id. Example: a column holding the Id of the original
    /// "Walls" ends up with the Id of the copy's "Walls". A column with no match in either list
    /// keeps its old Id.
    /// </summary>
    private void MoveExtensionColumnsToCopiedCategories(LamaData copy)
    {
      foreach (IExtensionTable extTable in copy.LamaTables.IExtensionTables())
      {
        // Categories
        List<ExtensionColumn> extCols = extTable.GetExtensionColumns();
        if (extCols == null || extCols.Count == 0) continue;

        foreach (ExtensionColumn extCol in extCols)
        {
          LamaCategory category = LamaCategories.GetCategory(extCol.CategoryID);
          if (category == null) continue;

          LamaCategory catCopy = copy.LamaCategories.GetCategory(category.Name);
          if (catCopy == null) continue;

          extCol.CategoryID = catCopy.Id;
        }
      }
    }
    #endregion
  }
}
