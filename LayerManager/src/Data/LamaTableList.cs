using LayerManager.Helpers;
using LayerManager.Learning;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LayerManager.Data
{
    /// <summary>
    /// Ordered list of the document's tables. Besides storing them, it keeps the Elementtable rows
    /// in step with the active RhinoElementTables and cleans up class-column links when tables are
    /// removed.
    /// </summary>
    public class LamaTableList : IList<LamaTable>
    {
        private IList<LamaTable> _list = new List<LamaTable>();
        /// <summary>
        /// LamaTable for <see cref="NewTableType.Element"/>.
        /// </summary>
        private ElementTable elementtable = new ElementTable();
        // Properties ############################################

        /// <summary>
        /// LamaTable for <see cref="NewTableType.Element"/>.
        /// 
        /// Assigns this list to it, if not set yet.
        /// </summary>
        public ElementTable Elementtable
        {
            get
            {
                // Lazy back-reference: a table assigned before this list existed gets linked on
                // first access, so callers always receive a table that knows its owner.
                if (elementtable.LamaTables == null) elementtable.LamaTables = this;
                return elementtable;
            }
            set
            {
                // The newly assigned table is linked to this list. A null value leaves the field
                // null, and the next get then throws.
                if (value != null) value.LamaTables = this;

                elementtable = value;
            }
        }
        internal LamaData LmData { get; set; } //Acces to LamaData, to get individual Rows and Columnstyles
        /// <summary>
        /// Each list starts with a fresh learning model under a new random Guid, so two lists never
        /// share a model id.
        /// </summary>
        internal LamaElementLearning ElementLearningModel { get; set; } = new LamaElementLearning(Guid.NewGuid());

        // Constructors ############################################
        public LamaTableList()
        {

        }
        // Indexers ################################################
        public LamaTable this[int index]
        {
            get
            {
                return _list[index];
            }
            set
            {
                _list[index] = value;
            }
        }
        // Methods #################################################
        #region ICollection Methods
        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return _list.IsReadOnly;
            }
        }

        public void Add(LamaTable item)
        {
            // The preview event fires even when the add is skipped as a duplicate, and so does the
            // add event on line 98; handlers cannot tell from the args whether anything was
            // inserted.
            LamaTableArgs args = new LamaTableArgs(item);
            OnPreviewAddLamaTable(args);

            // An Id that is already present, or that matches one of the three built-in table Ids
            // in GetTable, makes the add a silent no-op.
            if (GetTable(item.Id) == null)
            {
                item.LamaTables = this;
                // The name is made unique before the table enters the list, so lookups by name in
                // GetTable and Copy find one match.
                item.Name = item.GetSingleName(item.Name);

                _list.Add(item);

                // Only active RhinoElementTables get a row in Elementtable, placed by the table's
                // position in this list, so the table must be in the list first.
                if (item.IsActive && item is RhinoElementTable rTable)
                    Elementtable.AddLayerRow(rTable);
            }

            OnAddLamaTable(args);
        }

        public void Clear()
        {
            // Elementtable is cleared first so its layer rows never point at tables that have been
            // removed.
            Elementtable.Clear();
            _list.Clear();
        }

        public bool Contains(LamaTable item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(LamaTable[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }
        #endregion

        #region IList Methods

        public int IndexOf(LamaTable item)
        {
            return _list.IndexOf(item);
        }
        public int IndexOf(Guid guid)
        {
            for (int i = 0;  i < Count; i++)
            {
                // Linear scan. Unlike GetTable, this does not resolve the three built-in table Ids
                // and returns -1 for them.
                if (_list[i].Id == guid)
                {
                    return i;
                }
            }
            return -1;
        }

        public void Insert(int index, LamaTable item)
        {

            LamaTableArgs args = new LamaTableArgs(item);
            OnPreviewAddLamaTable(args);

            // Unlike Add, Insert does not reject a duplicate Id: the table is inserted anyway and
            // only keeps its name.
            item.LamaTables = this;
            if (GetTable(item.Id) == null)
                item.Name = item.GetSingleName(item.Name);

            _list.Insert(index, item);

            // If is an active RhinoElement-Table, add it to the Elementtable, placed by the table's
            // position in this list, so the table must be in the list first.
            if (item.IsActive && item is RhinoElementTable rTable)
                Elementtable.AddLayerRow(rTable);

            OnAddLamaTable(args);
        }

        public bool Remove(LamaTable item)
        {
            LamaTableArgs args  = new LamaTableArgs(item);
            OnPreviewRemoveLamaTable(args);

            // Remove ClassColumn from any table related to the removed table.
            IClassTables()?.ForEach(c => c.RemoveClassColumnByTableID(item.Id));

            // Removes ClassColumns of related Tables from Views
            if (LmData != null)
            {
                foreach(LamaView view in LmData.LamaViews)
                {
                    // Iterates backwards so RemoveAt does not shift entries that have not been
                    // visited yet.
                    for(int i = view.LamaColumnViews.Count - 1; i >= 0; i--)
                    {
                        // Column views are matched by table name, not Id, so a view of a different
                        // table with the same name would also be dropped.
                        if (view.LamaColumnViews[i].RelatedLamaColumnName == item.Name)
                            view.LamaColumnViews.RemoveAt(i);
                    }
                }
            }

            // If the removed table is a RhinoElementsTable, the Corrisponding Row in Elementtable is also removed.
            if(item is RhinoElementTable rTable)
            {
                var row = Elementtable.GetRowByLayerID(rTable.Id);

                if (row != null)
                    Elementtable.RemoveRow(row);
            }

            bool result = _list.Remove(item);
            OnRemoveLamaTable(args);

            return result;
        }

        public void RemoveAt(int index)
        {
            // An index at or past Count is ignored silently, but a negative index still reaches
            // _list and throws.
            if(_list.Count > index)
            {
                LamaTable itemToRemove = _list[index];
                Remove(itemToRemove);
            }
        }

        // Enumerator ##############################################
        public IEnumerator<LamaTable> GetEnumerator()
        {
            foreach (LamaTable table in _list)
            {
                yield return table;
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        // Custom Methods #############################################
        internal RhinoGeometryTable RhinoGeometryTable()
        {
            var geometryTable = new RhinoGeometryTable();

            var rhinotables = RhinoElementTables();
            foreach (RhinoElementTable table in rhinotables)
            {
                // Empty Rhino tables contribute nothing. The geometry table is rebuilt on every
                // call, so it is a snapshot and holds no live link.
                if (table.Rows.Count == 0) continue;

                foreach (RhinoElementRow row in table.Rows)
                    geometryTable.AddRow(row.GetRhinoObject());
            }

            geometryTable.LamaTables = this;
            return geometryTable;
        }
        public LamaTable GetTable(Guid tableGuid)
        {
            // Three fixed Ids stand for the derived tables. The collection and geometry tables are
            // rebuilt on each lookup, so edits to the returned instance do not persist.
            if (tableGuid.ToString() == "6df1954d-a270-49f0-9eaa-96275a8e8207")
                return RhinoCollectionTable();
            else if (tableGuid.ToString() == "b0cd5bb1-0fec-4fc0-b438-084f82f88f58")
                return RhinoGeometryTable();
            else if (tableGuid.ToString() == "fa516b22-1260-4360-9d5a-c2b72ae329b0")
                return Elementtable;

            return _list.Where(t => t.Id == tableGuid).FirstOrDefault();
        }
        public LamaTable GetTable(string tableName)
        {
            // The reserved names take precedence, so a user table named "Element" or
            // "RhinoGeometryTable" can never be found by name.
            if (tableName.ToString() == "RhinoCollectionTable")
                return RhinoCollectionTable();
            else if (tableName.ToString() == "RhinoGeometryTable")
                return RhinoGeometryTable();
            else if (tableName.ToString() == "Element")
                return Elementtable;

            return _list.Where(t => t.Name == tableName).FirstOrDefault();
        }

        public List<IExtensionTable> IExtensionTables()
        {
            return _list.Where(t => t is IExtensionTable).Select(t => t as IExtensionTable).ToList();
        }
        public List<IClassTable> IClassTables()
        {
            return _list.Where(t => t is IClassTable).Select(t => t as IClassTable).ToList();
        }
        public List<ILayerTable> ILayerTables()
        {
            return _list.Where(t => t is ILayerTable).Select(t => t as ILayerTable).ToList();
        }

        public List<RhinoElementTable> RhinoElementTables()
        {
            return _list.Where(t => t is RhinoElementTable).Select(t => t as RhinoElementTable).ToList();
        }
        public List<DropdownTable> AttributeTables()
        {
            return _list.Where(t => t is DropdownTable).Select(t => t as DropdownTable).ToList();
        }
        public List<LayerTable> LayerTables()
        {
            return _list.Where(t => t is LayerTable).Select(t => t as LayerTable).ToList();
        }
        public List<NumberTable> ValueTables()
        {
            return _list.Where(t => t is NumberTable).Select(t => t as NumberTable).ToList();
        }

        public List<TextTable> TextTables()
        {
            return _list.Where(t => t is TextTable).Select(t => t as TextTable).ToList();
        }

        internal CombinedTable GetCombinedTable(List<Guid> tableIds)
        {
            if (tableIds == null || tableIds.Count == 0)
                return null;

            LamaTable firstTable = GetTable(tableIds[0]);
            if (firstTable == null)
                return null;

            // The first Id becomes the main table and the rest are concatenated in list order. A
            // single unknown Id makes the whole result null rather than partial.
            CombinedTable combTable = new CombinedTable(firstTable);

            if (tableIds.Count > 0)
            {
                for (int i = 1; i < tableIds.Count; i++) // start at 1, because 0 is already set as Main
                {
                    var tableToConcat = GetTable(tableIds[i]);
                    if (tableToConcat == null)
                        return null;

                    combTable.Concat(tableToConcat);
                }
            }

            return combTable;
        }
        internal CombinedTable GetCombinedTable(List<LamaTable> tables)
        {
            if (tables == null || tables.Count == 0)
                return null;

            // Unlike the Guid overload, this does not check entries for null, and it sets
            // LamaTables on the result.
            CombinedTable combTable = new CombinedTable(tables[0]);

            if (tables.Count > 0)
            {
                for (int i = 1; i < tables.Count; i++) // start at 1, because 0 is already set as Main
                {
                    combTable.Concat(tables[i]);
                }
            }
            combTable.LamaTables = this;
            return combTable;
        }

        public RhinoCollectionTable RhinoCollectionTable()
        {
            return RhinoCollectionTable(false);
        }
        public RhinoCollectionTable RhinoCollectionTable(bool includeAllObjects)
        {
            RhinoCollectionTable collectionTable = new RhinoCollectionTable();

            List<RhinoElementTable> rhinoElementTables = RhinoElementTables();
            foreach (RhinoElementTable rhinoTable in rhinoElementTables)
                if (rhinoTable.Rows.Count > 0)
                    collectionTable.AddRhinoTable(rhinoTable);

            if (includeAllObjects)
                GetNonElementObjects(collectionTable);

            collectionTable.LamaTables = this;
            return collectionTable;
        }

        /// <summary>
        /// Adds all Selected Objects that are not currently
        /// represented by any table from Rhino. Meant for pre-selections,
        /// as the Active Selections do not update.
        /// </summary>
        /// <param name="rhinoCollTable"><see cref="RhinoCollectionTable"/> the objects are to be added to.</param>
        private void GetNonElementObjects(RhinoCollectionTable rhinoCollTable)
        {
            ObjRef[] selObjectRef =  RhinoHelpers.GetSelectedObjRefs();

            if (selObjectRef == null || selObjectRef.Length == 0)
                return;

            List<Guid> existingGuids = new List<Guid>();
            foreach (DataRow dRow in rhinoCollTable.Rows)
            {
                if (dRow is RhinoCollectionRow rRow)
                    existingGuids.Add(rRow.GetRhinoObjectID());
            }

            foreach (ObjRef objRef in selObjectRef)
            {
                if (!existingGuids.Contains(objRef.ObjectId))
                {
                    rhinoCollTable.AddRow(objRef.Object());
                }
            }
        }

        // Events ###################################################
        public event EventHandler<LamaTableArgs> PreviewAddLamaTable;
        public event EventHandler<LamaTableArgs> AddLamaTable;
        public event EventHandler<LamaTableArgs> PreviewRemoveLamaTable;
        public event EventHandler<LamaTableArgs> RemoveLamaTable;

        protected virtual void OnPreviewAddLamaTable(LamaTableArgs e)
        {
            PreviewAddLamaTable?.Invoke(this, e);
        }
        protected virtual void OnAddLamaTable(LamaTableArgs e)
        {
            AddLamaTable?.Invoke(this, e);
        }

        protected virtual void OnPreviewRemoveLamaTable(LamaTableArgs e)
        {
            PreviewRemoveLamaTable?.Invoke(this, e);
        }
        protected virtual void OnRemoveLamaTable(LamaTableArgs e)
        {
            RemoveLamaTable?.Invoke(this, e);
        }

        public void Move(int oldIndex, int newIndex)
        {
            // The list is reordered first, because the target row index is computed from the new
            // order of active Rhino tables.
            var table = _list[oldIndex];
            _list.RemoveAt(oldIndex);
            _list.Insert(newIndex, table);

            // If a RhinoElementTable is moved, then the LayerRows in the Elementtable need to follow the RhinoElementTables
            if (table is RhinoElementTable rhinoTable && rhinoTable.IsActive == true)
            {
                // Inactive tables have no layer row. If the row is missing, only the list order
                // changes.
                var layerRow = elementtable.GetRowByLayerID(rhinoTable.Id);
                if (layerRow == null)
                    return;

                int oldIndexRow = elementtable.Rows.IndexOf(layerRow);

                // now that the list has been set, retrive the active RhinoElementTables
                var rhinoTables = _list.Where(r => r is RhinoElementTable rTable && rTable.IsActive).ToList();
                if (rhinoTables == null || rhinoTables.Count == 0)
                    return;

                int newIndexRow = -1;
                // The new row index is the table's position among active RhinoElementTables. For
                // example, active tables A, B and C with C moved to the front give C row index 0.
                for (int i = 0; i < rhinoTables.Count(); i++)
                {
                    if (rhinoTables[i].Id == rhinoTable.Id)
                    {
                        newIndexRow = i;
                        break;
                    }
                }

                if (newIndexRow == -1)
                    return;

                if (!(newIndexRow == oldIndexRow))
                {
                    elementtable.MoveRow(oldIndexRow, newIndexRow);
                }
            }
        }

        /// <summary>
        /// On success, layerValue has been walked down the chain of class columns, and
        /// foundCellValue holds the cell that led to the target layer table.
        /// </summary>
        public bool TryGetCellValueByRelatedTable(IClassTable tableToCheck, ILayerTable targetLayerTable, ref string layerValue, out string foundCellValue)
        {
            foundCellValue = string.Empty;
            return TryGetValueByRelatedTable(tableToCheck, targetLayerTable, ref layerValue, ref foundCellValue);
        }

        /// <returns>True if the value is found in the related LamaTable</returns>
        private bool TryGetValueByRelatedTable(IClassTable tableToCheck, ILayerTable relatedLayerTable, ref string layerValue, ref string foundCellValue)
        {
            // Check if the classtable and layertable are LamaTables
            if (tableToCheck is LamaTable table && relatedLayerTable is LamaTable layerTable)
            {
                // Get the row with the layerValue in the table
                DataRow row = table.GetRowByValue(layerValue);

                if (row == null)
                    return false;

                // get all columns of the classtable
                List<ClassColumn> classColumns = tableToCheck.GetClassColumns();
                if (classColumns == null)
                    return true;

                foreach (ClassColumn col in classColumns)
                {
                    // get underlaying table
                    Guid tableId = col.TableId;
                    // Columns with no referenced table are skipped, and so are self-references,
                    // which would otherwise recurse forever.
                    if (tableId == Guid.Empty || tableId == table.Id) // Skip columns without a referenced table
                        continue;

                    // Get cell value of the table
                    foundCellValue = DataHelpers.ConvertToString(row[col]);

                    if (string.IsNullOrWhiteSpace(foundCellValue))
                    {
                        continue;
                    }

                    // convert the value to a list of values
                    List<string> subValues = DataHelpers.ToList<string>(foundCellValue);

                    // A non-blank cell that splits into no values ends the whole search as not
                    // found.
                    if (subValues == null || subValues.Count() == 0)
                        return false;

                    // iterate through each value in the list and find the corresponding table
                    foreach (object subValue in subValues)
                    {
                        // Each value of the cell is followed on its own to the related table.
                        layerValue = DataHelpers.ConvertToString(subValue);

                        if (tableId == layerTable.Id) // if the cell is related to a layertable, we found our match
                            return true;

                        // Any referenced table that is not a class table stops the walk through
                        // this column, and the search moves on to the next column.
                        IClassTable ctable = GetTable(tableId) as IClassTable;
                        if (ctable == null)
                            break;

                        if (TryGetValueByRelatedTable(ctable, relatedLayerTable, ref layerValue, ref foundCellValue)) // else iterate down the chain
                            return true;
                    }
                }
            }

            return false;
        }

        /// <returns>Either all <see cref="RhinoElementTable"/>  related to the given table, or <see langword="null"/></returns>
        public List<RhinoElementTable> GetRootRhinoTables(LamaTable lmTable)
        {
            List<Guid> guids = new List<Guid>();
            GetRootRhinoTables(lmTable.Id, ref guids);

            // Never null at this point, because the list is created above. Null is returned only
            // when no related RhinoElementTable was found.
            if (guids == null || guids.Count == 0)
                return null;

            List<RhinoElementTable> rhinoTables = new List<RhinoElementTable>();
            foreach (var guid in guids)
            {
                var table = GetTable(guid);
                if (table != null && table is RhinoElementTable rhinoTable)
                    rhinoTables.Add(rhinoTable);
            }

            return rhinoTables;
        }

        private void GetRootRhinoTables(Guid relatedID, ref List<Guid> rhinoTableGuids)
        {
            List<LamaTable> tables = GetTablesWithRelatedID(relatedID);
            if (tables == null || tables.Count == 0)
                return;

            foreach (var table in tables)
            {
                // A RhinoElementTable ends a branch. Other tables recurse upwards. A table reached
                // by two paths is added twice, and a cycle between non-Rhino tables would recurse
                // without end.
                if (table is RhinoElementTable rTable)
                {
                    rhinoTableGuids.Add(table.Id);
                    continue;
                }

                GetRootRhinoTables(table.Id, ref rhinoTableGuids);
            }
        }

        /// <summary>
        /// Find every table with a <see cref="ClassColumn"/> related to the table with the <paramref name="relatedID"/>.
        /// </summary>
        /// <param name="relatedID"><see cref="Guid"/> of the table to search for</param>
        /// <returns>All tables that meets the criteria or <see langword="null"/>.</returns>
        public List<LamaTable> GetTablesWithRelatedID(Guid relatedID)
        {
            List<LamaTable> tables = new List<LamaTable>();
            List<IClassTable> allCtables = IClassTables();

            if (allCtables == null || allCtables.Count == 0)
                return null;

            foreach (IClassTable classTable in allCtables)
            {
                if (classTable is LamaTable cTable)
                {
                    // A table's own column pointing back at itself is not reported as a relation.
                    if (cTable.Id == relatedID)
                        continue;

                    ClassColumn classCol = classTable.GetClassColumnByTable(relatedID);
                    if (classCol == null)
                        continue;

                    tables.Add(cTable);
                }
            }

            return tables;
        }

        /// <summary>
        /// Removes the <see cref="Rhino.DocObjects.RhinoObject.Id"/> in any table connected to a <see cref="RhinoElementTable"/>,
        /// if their no longer part of the original table.
        /// </summary>
        internal void RemoveInvalidRhinoRelations()
        {
            List<IClassTable> cTables = IClassTables();

            if (cTables == null || cTables.Count == 0)
                return;

            foreach(IClassTable classTable in cTables)
            {
                if(classTable is LamaTable lmTable)
                {
                    // skip all tables without rows
                    if (lmTable == null || lmTable.Rows == null || lmTable.Rows.Count == 0)
                    {
                        continue;
                    }

                    // get all columns that relate to another table
                    var columns = classTable.GetClassColumns();

                    if (columns == null || columns.Count == 0)
                        continue;

                    foreach (ClassColumn column in columns)
                    {
                        var tableId = column.TableId;

                        if (tableId == Guid.Empty)
                            continue;

                        // get the related table of said column
                        var relatedTable = GetTable(tableId);
                        if (relatedTable == null)
                            continue;

                        // Find Rhino-relevant columns
                        if (relatedTable is RhinoElementTable rhinoTable)
                        {
                            // repeat for each rows
                            foreach (DataRow row in lmTable.Rows)
                            {
                                // Get cell value
                                var cellValue = DataHelpers.ConvertToString(row[column]);

                                if (string.IsNullOrWhiteSpace(cellValue))
                                {
                                    continue;
                                }
                                // seperate Guids
                                List<Guid> adjusted = new List<Guid>();
                                List<Guid> guids = DataHelpers.ToList<Guid>(cellValue);
                                foreach (var guid in guids)
                                {
                                    if (guid == Guid.Empty)
                                        continue;

                                    RhinoObject rObject = Rhino.RhinoDoc.ActiveDoc.Objects.Find(guid);
                                    if (rObject == null)
                                        continue;

                                    string aliveName = rObject.GetElementName() ?? string.Empty;

                                    // If the name and table.Name still are the same, everything is okey
                                    if (aliveName == rhinoTable.Name)
                                        adjusted.Add(guid);
                                }

                                // `adjusted` is never null, so this always writes a string, even
                                // for an empty list, and never writes DBNull.
                                row[column] = adjusted != null ? (object)DataHelpers.ConvertToString(adjusted) : DBNull.Value;
                            }
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Removed the given value from the <paramref name="classTableId"/> in any related table.
        /// </summary>
        /// <param name="classTableId">Should be the ID of a <see cref="ClassTable"/>(really only that).</param>
        /// <param name="value">The value to remove.</param>
        internal void RemoveRelationValue(Guid classTableId, object value)
        {
            RemoveRelationValue(classTableId, value, true);
        }

        /// <summary>
        /// Removed the given value from the <paramref name="classTableId"/> in any related table.
        /// </summary>
        /// <param name="classTableId">Should be the ID of a <see cref="ClassTable"/>(really only that).</param>
        /// <param name="value">The value to remove.</param>
        /// <param name="writeUserStringsDirectly">If <see langword="true"/>, any usages of this value
        /// on any <see cref="RhinoElementTable"/> will be removed from the object properties too.</param>
        internal void RemoveRelationValue(Guid classTableId, object value, bool writeUserStringsDirectly)
        {
            List<LamaTable> lamaTables =  GetTablesWithRelatedID(classTableId);

            if (lamaTables == null)
                return;

            if(writeUserStringsDirectly)
            {
                // Object user strings, keyed by the class table Id, are scrubbed in every document
                // object only when some RhinoElementTable uses the class table.
                if(lamaTables.Any(t => t is RhinoElementTable))
                {
                    List<RhinoObject> allObjects = RhinoHelpers.GetRhinoObjects();

                    if(allObjects != null && allObjects.Count() > 0)
                    {
                        foreach (RhinoObject obj in allObjects)
                            RhinoHelpers.RemoveUserStringValue(obj, classTableId.ToString(), value);
                    }
                }
            }

            foreach (LamaTable lamaTable in lamaTables)
            {
                if(lamaTable is IClassTable classTable)
                {
                    // Get related classColumn of the lamaTable
                    var classColumn = classTable.GetClassColumnByTable(classTableId);
                    if (classColumn == null)
                        continue;

                    // remove it from every row retaining the value
                    foreach (var row in lamaTable.GetRows(classColumn, value))
                        if(row is LamaRow dRow)
                            dRow.RemoveValue(classColumn, value);
                }
            }
        }
        /// <summary>
        /// Replaces the given value from the <paramref name="classTableId"/> in any related table.
        /// </summary>
        /// <param name="classTableId">Should be the ID of a <see cref="ClassTable"/>(really only that).</param>
        /// <param name="value">The value to replace.</param>
        /// <param name="newValue">The value to replace with.</param>
        internal void ReplaceRelationValue(Guid classTableId, object value, object newValue)
        {
            List<LamaTable> lamaTables = GetTablesWithRelatedID(classTableId);

            if (lamaTables == null)
                return;

            foreach (LamaTable lamaTable in lamaTables)
            {
                if (lamaTable is IClassTable classTable)
                {
                    // Get related classColumn of the lamaTable
                    var classColumn = classTable.GetClassColumnByTable(classTableId);
                    if (classColumn == null)
                        continue;

                    // replace it in every row retaining the value
                    foreach (var row in lamaTable.GetRows(classColumn, value))
                        if (row is LamaRow dRow)
                            dRow.ReplaceValue(classColumn, value, newValue);
                }
            }
        }

        /// <returns>Copy of this <see cref="LamaTableList"/>, including the <see cref="LamaData"/> if <paramref name="fullCopy"/> is set</returns>
        internal LamaTableList Copy(bool fullCopy)
        {
            LamaTableList newList = new LamaTableList();

            // Runs through this list's Add, so tables are re-linked and renamed to unique names.
            // The active Rhino tables also get new layer rows, and the Elementtable assignment
            // below replaces them.
            newList.Clear();
            foreach (var table in _list)
                newList.Add(table.Copy(true));

            // get access to the lamadata of said table
            if(fullCopy)
                newList.LmData = LmData;

            newList.Elementtable = Elementtable?.Copy(fullCopy) as ElementTable;

            // Remap ClassTable TableIds to new Copies Tables if incomplete copy
            if(!fullCopy)
            {
                foreach(var cTable in newList.IClassTables())
                {
                    var columns = cTable.GetClassColumns();
                    if (columns == null || columns.Count == 0)
                        continue;

                    foreach (var col in columns)
                    {
                        // Remaps by name, which works only because Add keeps names unique. The
                        // column's TypeId receives the new table's Id.
                        var oldTable = GetTable(col.TableId);
                        if (oldTable == null)
                            continue;

                        var newTable = newList.GetTable(oldTable.Name);
                        if (newTable == null)
                            continue;

                        col.TypeId = newTable.Id;
                    }
                }
            }
            return newList;
        }

        /// <summary>
        /// Searches for all <see cref="RhinoElementTable"/>, and returns <see cref="Rhino.DocObjects.RhinoObject"/> 
        /// from them.
        /// </summary>
        public List<RhinoObject> GetRhinoObjects()
        {
            List<RhinoObject> rhinoObjects = new List<RhinoObject>();

            foreach (var rhinoTable in RhinoElementTables())
            {
                var rObjects = rhinoTable.GetRhinoObjects();
                if (rObjects == null || rObjects.Count() == 0)
                    continue;

                rhinoObjects.AddRange(rObjects);
            }

            return rhinoObjects;
        }
    }
}
