/*
 * Wraps System.Data tables with lookup, copy and row-moving helpers for a set of linked tables,
 * and adds an abstract RhinoTable whose rows stand for Rhino document objects. Each LamaTable
 * reaches its sibling tables through LamaTables, and both renaming and copying read that list: a
 * new name is checked against other tables' names and leaf column names, and a non-full Copy
 * renames leaf columns against every extension column in the set. Row lookups convert a cell to a
 * string, split it into a list and test membership, so one cell can hold several ids. RhinoTable
 * sorts column queries by column class (extension, class, leaf, learning) and passes row changes
 * to and from Rhino objects through RhinoRow.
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
    /// <summary>
    /// Base for every table in the set; ImportLamaRow and Copy branch on the concrete subclass to
    /// pick row factories and constructors.
    /// </summary>
    public abstract class LamaTable : DataTable
    {
        /// <summary>
        /// Copy hands this field straight to the new table's constructor.
        /// </summary>
        protected string _name = "Table";
        protected bool _isActive = true;

        #region properties
        /// <summary>
        /// Identifies the table within the set: GetSingleName skips its own entry by this id, and
        /// Copy(true) gives the copy this same id while Copy(false) leaves the new table's own.
        /// </summary>
        public Guid Id { get; set; }
        public virtual string Name
        {
            get => _name;
            set
            {
                // Null, empty or whitespace input is ignored and the old name stays.
                if (string.IsNullOrWhiteSpace(value)) return;

                // The name is made unique against the rest of the set before it is stored, so the
                // stored name can differ from the value assigned.
                _name = GetSingleName(value);

                // A layer table mirrors its name into its layer-name column.
                if (this is LayerTable lyrTable)
                {
                    LayerNameColumn nameCol = lyrTable.GetLayerNameColumn();
                    nameCol.LamaColumnName = _name;
                }

                // For a Rhino element table, the element table's row whose layer id equals this
                // table's Id takes the new name too; this is skipped while the table has no list
                // or the list has no element table.
                if (this is RhinoElementTable rhTable)
                {
                    if (LamaTables != null && LamaTables.Elementtable != null)
                    {
                        LayerRow elementRow = LamaTables.Elementtable.GetRowByLayerID(Id);
                        if (elementRow != null) elementRow.SetLayerName(_name);
                    }
                }
            }
        }

        /// <summary>
        /// Gathers every name that would clash: a fixed set of reserved words, the leaf column
        /// names of every leaf table, and every other table's name. DataHelpers.CheckSingleNaming
        /// then derives the name to use from newName and that list. With no table list, or an empty
        /// one, newName comes back unchanged.
        /// </summary>
        internal string GetSingleName(string newName)
        {
            string uniqueName = newName;

            if (LamaTables != null && LamaTables.Count > 0)
            {
                List<string> usedNames = new List<string> {"Element", "RhinoCollectionTable",
                    "RhinoGeometryTable","Multiple","Default","Lama","Color","IsVisible"};
                
                foreach (LamaTable lmTable in LamaTables)
                {
                    if (lmTable is ILeafTable leafTable)
                    {
                        List<LeafColumn> leafCols = leafTable.GetLeafColumns();
                        if(leafCols != null)
                        {
                            foreach (LeafColumn item in leafCols)
                                usedNames.Add(item.LamaColumnName);
                        }
                    }

                    // This check comes after the leaf columns are gathered, so this table's own
                    // leaf column names still count as taken; only its own table name is skipped,
                    // so renaming to the current name does not clash with itself.
                    if (Id == lmTable.Id) continue;

                    usedNames.Add(lmTable.Name);
                }


                DataHelpers.CheckSingleNaming(newName, usedNames, out string checkedName);
                // The out value is what is returned.
                uniqueName = checkedName;
            }

            return uniqueName;
        }

        public virtual bool IsActive { get => _isActive; set => _isActive = value; }
        /// <summary>
        /// Set by the owning list; MoveRow clears it while it works, which turns off the naming and
        /// linking lookups that test it for null.
        /// </summary>
        internal LamaTableList LamaTables { get; set; }
        #endregion properties

        #region  LamaColumns
        /// <summary>
        /// Ids are compared by their string forms; only LamaColumn instances can match, and null
        /// comes back when none does.
        /// </summary>
        public LamaColumn GetLamaColumn(Guid columnId)
        {
            return Columns.Cast<DataColumn>()
            .Where(c => c is LamaColumn lmCol && lmCol.Id.ToString() == columnId.ToString()).Select(c => c as LamaColumn).FirstOrDefault();
        }

        public LamaColumn GetLamaColumn(string columnName)
        {
            return Columns.Cast<DataColumn>()
            .Where(c => c is LamaColumn lmCol && lmCol.LamaColumnName.ToString() == columnName.ToString()).Select(c => c as LamaColumn).FirstOrDefault();
        }

        public LamaColumn GetLamaColumnByType(Guid typeId)
        {
            return Columns.Cast<DataColumn>()
            .Where(c => c is LamaColumn lmCol && lmCol.Id.ToString() == typeId.ToString()).Select(c => c as LamaColumn).FirstOrDefault();
        }

        /// <summary>
        /// Only columns that are LamaColumn instances, kept in column order.
        /// </summary>
        public List<LamaColumn> GetLamaColumns()
        {
            return Columns.Cast<DataColumn>().Where(c => c is LamaColumn).Select(c => c as LamaColumn).ToList();
        }
        #endregion LamaColumns

        /// <summary>
        /// First ObjectIDColumn or null; on tables without one the object-id lookups below return
        /// null.
        /// </summary>
        public ObjectIDColumn GetObjectIDColumn()
        {
            return Columns.Cast<DataColumn>().Where(c => c is ObjectIDColumn).Select(c => c as ObjectIDColumn).FirstOrDefault();
        }

        #region  rows
        /// <summary>
        /// A cell matches when its string form, split by DataHelpers.ToList, contains
        /// value.ToString(), so a cell holding several ids matches any of them. Returns the first
        /// such row or null. value must not be null.
        /// </summary>
        public DataRow GetRow(DataColumn col, object value)
        {
            return Rows.Cast<DataRow>()
            .Where(r => DataHelpers.ToList<string>(DataHelpers.ConvertToString(r[col])) is List<string> idList && idList != null && idList.Contains(value.ToString()))
            .FirstOrDefault();
        }

        public List<DataRow> GetRows(DataColumn col, object value)
        {
            return GetRows(col, value, false);
        }

        /// <summary>
        /// With allowNull, a null or DBNull value finds rows whose cell is DBNull, and a blank
        /// string finds rows whose cell converts to ""; any other value falls through to the
        /// membership test below. Without allowNull, value must not be null.
        /// </summary>
        public List<DataRow> GetRows(DataColumn col, object value, bool allowNull)
        {
            if (allowNull)
            {
                if (value == null || value == DBNull.Value)
                    return Rows.Cast<DataRow>().Where(r => r[col] == DBNull.Value).ToList();
                else if (value is string str && string.IsNullOrWhiteSpace(str))
                    return Rows.Cast<DataRow>().Where(r => DataHelpers.ConvertToString(r[col]) == "").ToList();
            }

            return Rows.Cast<DataRow>()
                .Where(r => DataHelpers.ToList<string>(DataHelpers.ConvertToString(r[col])) is List<string> idList && idList != null && idList.Contains(value.ToString()))
                .ToList();
        }

        /// <summary>
        /// Returns null when the table has no object-id column or no row holds the id.
        /// </summary>
        public DataRow GetRowByObjectID(Guid objectID)
        {
            DataColumn objIDCol = GetObjectIDColumn();
            if (objIDCol == null) return null;
            return GetRow(objIDCol, objectID);
        }

        /// <summary>
        /// Rhino tables search their object-id column, layer tables defer to GetRowByLayerValue,
        /// and any other table gives null.
        /// </summary>
        public DataRow GetRowByValue(string rowValue)
        {
            if (this is RhinoTable rhTable)
                return rhTable.GetRow(rhTable.GetObjectIDColumn(), rowValue);

            else if (this is LayerTable lyrTable)
                return lyrTable.GetRowByLayerValue(rowValue);

            else return null;
        }

        /// <summary>
        /// Unlike the overload above, only Rhino element tables search the object-id column; for
        /// layer tables, layerNameColumn picks a search of the layer-name column over
        /// GetRowByLayerValue.
        /// </summary>
        public DataRow GetRowByValue(string rowValue, bool layerNameColumn)
        {
            if (this is RhinoElementTable rhTable)
                return rhTable.GetRow(rhTable.GetObjectIDColumn(), rowValue);

            else if (this is LayerTable lyrTable)
            {
                if (layerNameColumn) return lyrTable.GetRow(lyrTable.GetLayerNameColumn(), rowValue);
                else return lyrTable.GetRowByLayerValue(rowValue);
            }
            else return null;
        }

        /// <summary>
        /// True when any row's object-id cell contains the id; false as well when the table has no
        /// object-id column.
        /// </summary>
        public bool Contains(Guid objectId)
        {
            return GetRowByObjectID(objectId) != null;
        }
        #endregion rows

        /// <summary>
        /// Does nothing with fewer than two rows or with a target outside 0 to Count-1; sourceIndex
        /// must be a valid row index.
        /// </summary>
        public void MoveRow(int sourceIndex, int targetIndex)
        {
            if (Rows != null && Rows.Count > 1)
            {
                if (targetIndex > -1 && targetIndex < Rows.Count)
                {
                    // The values are copied into a new row before the old one is removed, because
                    // a removed DataRow is detached and cannot be inserted again. Removing first
                    // also shifts later rows down by one, so targetIndex counts positions after
                    // the removal: with 5 rows, moving 0 to 4 ends with the row last. LamaTables is
                    // unset meanwhile, so the row-deleting handlers leave the linked values alone.
                    DataRow targetRow = NewRow();
                    targetRow.ItemArray = Rows[sourceIndex].ItemArray;
                    LamaTableList lamaTables = LamaTables;
                    LamaTables = null;
                    Rows.RemoveAt(sourceIndex);
                    Rows.InsertAt(targetRow, targetIndex);
                    LamaTables = lamaTables;
                }
            }
        }

        /// <summary>
        /// Creates an empty table of the same concrete type, rebuilds its columns from copies of
        /// the source's LamaColumns only (CopyLamaColumn decides what fullCopy keeps), imports the
        /// rows, then adjusts ids and names. Copy(true) keeps the table Id; Copy(false) yields a
        /// separate table with fresh layer ids and leaf names that do not clash. Returns null for a
        /// type not listed here.
        /// </summary>
        public LamaTable Copy(bool fullCopy)
        {
            LamaTable copy = null;
            if (this is ElementTable) copy = new ElementTable();
            if (this is DropdownTable) copy = new DropdownTable(_name);
            if (this is BoolTable)
            {
                copy = new BoolTable(_name);
                // The new BoolTable's rows are cleared so that only the rows imported from the
                // source remain.
                copy.Rows.Clear();
            }
            if (this is NumberTable) copy = new NumberTable(_name);
            if (this is TextTable) copy = new TextTable(_name);
            if (this is RhinoElementTable) copy = new RhinoElementTable(_name);
            if (this is RhinoCollectionTable) copy = new RhinoCollectionTable();
            if (this is RhinoGeometryTable) copy = new RhinoGeometryTable();

            if (copy != null)
            {
                // Clearing first drops whatever columns the constructor created, so the copy's
                // columns match the source's LamaColumns one to one.
                copy.Columns.Clear();
                foreach (DataColumn col in Columns)
                {
                    if (col is LamaColumn lmCol)
                    {
                        LamaColumn lmColCopy = lmCol.CopyLamaColumn(fullCopy);
                        copy.Columns.Add(lmColCopy);
                    }
                }

                // Rows are imported after the columns exist because ImportLamaRow matches cells by
                // column name, and source columns with no counterpart are skipped. Copy(false) of an
                // element table takes none of its rows, so the objects keep their element.
                foreach (DataRow dataRow in Rows)
                {
                    if (dataRow is LamaRow lamaRow && (fullCopy || !(this is RhinoElementTable)))
                        copy.ImportLamaRow(lamaRow);
                }

                // A copied layer table gets new layer ids, so its rows make their own layers;
                // the element table's rows keep theirs, the ids of the element tables.
                if (!fullCopy && copy is LayerTable && !(copy is ElementTable))
                    foreach (LayerRow layerRow in copy.Rows) layerRow.SetLayerID(Guid.NewGuid());

                // In a non-full copy, each leaf column is renamed so it does not clash with any
                // extension column name in the set; ColumnName and the Lama name both take the
                // result.
                if (!fullCopy)
                {
                    foreach (DataColumn col in copy.Columns)
                    {
                        if (col is LeafColumn leafCol)
                        {
                            // Without a table list the copied leaf names are kept as they are.
                            if(LamaTables != null)
                            {
                                List<string> allValues = new List<string>();
                                foreach (IExtensionTable extTable in LamaTables.IExtensionTables())
                                {
                                    List<string> extColNames = extTable.GetExtensionColumns()?.Select(c => c.LamaColumnName)?.ToList();
                                    allValues.AddRange(extColNames);
                                }

                                allValues.Distinct();

                                DataHelpers.CheckSingleNaming(col.ColumnName, allValues, out string singleValue);
                                leafCol.ColumnName = leafCol._lamaColumnName = singleValue;
                            }
                        }
                    }
                }

                // IsActive, and for Rhino element tables the layer colour, are set on the copy
                // here.
                copy.IsActive = IsActive;

                if (copy is RhinoElementTable rhinoCopy && this is RhinoElementTable rhinoSource) rhinoCopy.LayerColor = rhinoSource.LayerColor;

                if(copy != null && fullCopy == true)copy.Id = Id;

            }
            return copy;
        }

        /// <summary>
        /// Gives a table of the same kind with fresh layer ids and leaf names that do not clash,
        /// but no rows: Clear removes the rows that Copy(false) imported.
        /// </summary>
        public LamaTable CloneLama()
        {
            LamaTable copy = Copy(false);
            copy.Clear();
            return copy;
        }

        public void ClearLamaTable()
        {
            Clear();
        }

        /// <summary>
        /// Picks the row factory by table kind, and a table of none of these kinds adds nothing.
        /// Cells are matched by column name, so source columns missing here are dropped and columns
        /// missing in the source keep the new row's defaults.
        /// </summary>
        public void ImportLamaRow(LamaRow lamaRow)
        {
            LamaRow row = null;

            if (this is LayerTable layerTable) row = layerTable.NewLayerRow();
            if (this is RhinoTable rhTable) row = rhTable.NewRhinoRow();
            if (this is AbstractTable abTable) row = abTable.NewAbstractRow();

            if (row == null) return;

            foreach (DataColumn sourceCol in lamaRow.Table.Columns)
            {
                DataColumn col = Columns.Cast<DataColumn>().Where(c => c.ColumnName == sourceCol.ColumnName).FirstOrDefault();
                if (col == null) continue;
                row[col] = lamaRow[sourceCol];
            }

            Rows.Add(row);
        }

        /// <summary>
        /// Builds a standard view for StandardViewTable and a validation view for every other
        /// ViewTableType, then lets Init fill it from this table and the view.
        /// </summary>
        public ViewTable ApplyLamaView(LamaView lmView)
        {
            ViewTable viewTable;
            if (lmView.ViewTableType == ViewTableEnum.StandardViewTable)
                viewTable = new StandardViewTable(lmView.Name);
            else
                viewTable = new ValidationViewTable(lmView.Name);

            viewTable.Init(this, lmView);
            return viewTable;
        }
    }

    /// <summary>
    /// Table whose rows stand for Rhino objects; each column-kind interface is met by filtering
    /// Columns by column class.
    /// </summary>
    public abstract class RhinoTable : LamaTable, IRhinoTable, IClassTable, IExtensionTable, ILeafTable, ILearningTable
    {
        public virtual int GetFirstExtColIndex() => 1;

        /// <summary>
        /// Returns null for a Rhino table outside these three kinds, and ImportLamaRow then adds no
        /// row.
        /// </summary>
        public RhinoRow NewRhinoRow()
        {
                if (this is RhinoElementTable eTable) return eTable.NewRhinoElementRow();
                else if (this is RhinoGeometryTable gTable) return gTable.NewRhinoGeometryRow();
                else if (this is RhinoCollectionTable cTable) return cTable.NewRhinoCollectionRow();
                else return null;
        }

        public void AddRhinoRow(RhinoRow row)
        {
            if (Rows.Count > 0)
            {
                // Rows are compared by Rhino object id; on a match every column of the existing
                // row is overwritten and the new row is not added, so the table keeps one row per
                // object.
                RhinoElementRow searchRow = Rows.Cast<RhinoElementRow>()
                                                .Where(r => r.GetRhinoObjectID() == row.GetRhinoObjectID()).FirstOrDefault();
                //If rhinotable already contants row wit same objectID, this row will be updated
                if (searchRow != null)
                {
                    foreach (DataColumn col in Columns)
                        searchRow[col] = row[col];

                    return;
                }
            }
            //If no row with same objectID found, this row will be added
            Rows.Add(row);
        }

        public void RemoveRow(RhinoRow row)
        {
            Rows.Remove(row);
        }

        /// <summary>
        /// Returns early on an empty table. When no row has the object's id, nothing is removed.
        /// </summary>
        public void RemoveRow(RhinoObject rhObj)
        {
            if (Rows == null || Rows.Count == 0) return;

            // Only the first row whose Rhino object id equals rhObj.Id is removed; any later row
            // with the same id stays.
            DataRow row = Rows.Cast<DataRow>()
                            .Where(r => r is RhinoRow rhRow && rhRow.GetRhinoObjectID() == rhObj.Id).FirstOrDefault();
            if (row != null) Rows.Remove(row);
        }

        #region extension stuff
        public List<ExtensionColumn> GetExtensionColumns()
        {
            return Columns.Cast<DataColumn>().Where(c => c is ExtensionColumn).Select(c => c as ExtensionColumn).ToList();
        }

        /// <summary>
        /// Matches extension columns whose CategoryID equals the category's Id; an empty list when
        /// none does.
        /// </summary>
        public List<ExtensionColumn> GetExtensionColumnsByCategory(LamaCategory category)
        {
            return Columns.Cast<DataColumn>().Where(c => c is ExtensionColumn _col && _col.CategoryID == category.Id).Select(c => c as ExtensionColumn).ToList();
        }

        public List<ExtensionColumn> GetExtensionColumnsByCategory(Guid categoryId)
        {
            return Columns.Cast<DataColumn>().Where(c => c is ExtensionColumn _col && _col.CategoryID == categoryId).Select(c => c as ExtensionColumn).ToList();
        }

        public ExtensionColumn GetExtensionColumn(string columnName)
        {
            return Columns.Cast<DataColumn>().Where(c => c is ExtensionColumn extCol && extCol.LamaColumnName == columnName).Select(c => c as ExtensionColumn).FirstOrDefault();
        }

        public ExtensionColumn GetExtensionColumn(Guid columnID)
        {
            return Columns.Cast<DataColumn>().Where(c => c is ExtensionColumn _col && _col.Id == columnID).Select(c => c as ExtensionColumn).FirstOrDefault();
        }

        /// <summary>
        /// Removes the first extension column with that Lama name; an unknown name is ignored.
        /// </summary>
        public void RemoveExtensionColumnByName(string columnName)
        {
            ExtensionColumn extCol = GetExtensionColumn(columnName);
            if (extCol == null) return;
            Columns.Remove(extCol);
        }

        public void RemoveExtensionColumnsByCategory(Guid categoryID)
        {
            List<ExtensionColumn> extCols = GetExtensionColumnsByCategory(categoryID);
            if (extCols == null || extCols.Count == 0) return;
            // The loop runs over a separate list, so removing from Columns inside it is allowed.
            foreach (ExtensionColumn col in extCols) Columns.Remove(col);
        }

        public void RemoveExtensionColumnsByCategory(LamaCategory category)
        {
            RemoveExtensionColumnsByCategory(category.Id);
        }
        #endregion extension stuff

        #region class stuff
        public void AddColumn(ClassColumn col)
        {
            Columns.Add(col);
        }

        public void AddClassColumn(LamaTable relatedTable, Guid categoryID, bool isMultiple)
        {
            ClassColumn col = new ClassColumn(relatedTable, categoryID, isMultiple);
            Columns.Add(col);
        }

        public void AddClassColumn(LamaTable relatedTable, LamaCategory category, bool isMultiple)
        {
            ClassColumn col = new ClassColumn(relatedTable, category.Id, isMultiple);
            Columns.Add(col);
        }

        public List<ClassColumn> GetClassColumns()
        {
            return Columns.Cast<DataColumn>().Where(c => c is ClassColumn).Select(c => c as ClassColumn).ToList();
        }

        public List<ClassColumn> GetClassColumnsByCategory(Guid categoryId)
        {
            return Columns.Cast<DataColumn>().Where(c => c is ClassColumn _col && _col.CategoryID == categoryId).Select(c => c as ClassColumn).ToList();
        }

        public List<ClassColumn> GetClassColumnsByCategory(LamaCategory category)
        {
            return GetClassColumnsByCategory(category.Id);
        }

        public ClassColumn GetClassColumnByTable(Guid tableID)
        {
            return Columns.Cast<DataColumn>().Where(c => c is ClassColumn _col && _col.TableId == tableID).Select(c => c as ClassColumn).FirstOrDefault();
        }

        public ClassColumn GetClassColumnByTable(LamaTable lmTable)
        {
            return GetClassColumnByTable(lmTable.Id);
        }

        /// <summary>
        /// Matches on LamaColumnName, so a class column is only found here when its Lama name
        /// equals the given table name.
        /// </summary>
        public ClassColumn GetClassColumnByTable(string tableName)
        {
            return Columns.Cast<DataColumn>().Where(c => c is ClassColumn extCol && extCol.LamaColumnName == tableName).Select(c => c as ClassColumn).FirstOrDefault();
        }

        /// <summary>
        /// Removes the first class column tied to that table id; none found means nothing happens.
        /// </summary>
        public void RemoveClassColumnByTableID(Guid tableID)
        {
            ClassColumn extCol = GetClassColumnByTable(tableID);
            if (extCol == null) return;
            Columns.Remove(extCol);
        }

        public void RemoveClassColumnByTableName(string tableName)
        {
            ClassColumn extCol = GetClassColumnByTable(tableName);
            if (extCol == null) return;
            Columns.Remove(extCol);
        }

        /// <summary>
        /// Only Rhino rows are removed; rows of other types are left in place.
        /// </summary>
        public void RemoveClassRow(LamaRow row)
        {
            if (row is RhinoRow rhRow)
            {
                Rows.Remove(row);
            }
        }

        #region  RhinoObject Stuff
        /// <summary>
        /// Calls UpdateRhinoRow on every Rhino row; an empty table returns at once.
        /// </summary>
        public void UpdateRhinoRows()
        {
            if (Rows == null || Rows.Count == 0) return;
            foreach (DataRow row in Rows)
            {
                if (row is RhinoRow rhRow)
                    rhRow.UpdateRhinoRow();
            }
        }

        /// <summary>
        /// Calls WriteRhinoObject on every Rhino row, in row order.
        /// </summary>
        public void WriteRhinoObjects()
        {
            if (Rows == null || Rows.Count == 0) return;
            foreach (DataRow row in Rows)
            {
                if (row is RhinoRow rhRow)
                    rhRow.WriteRhinoObject();
            }
        }

        /// <summary>
        /// Returns null on an empty table but a list otherwise, filled from GetRhinoObject for each
        /// Rhino row in row order.
        /// </summary>
        public List<RhinoObject> GetRhinoObjects()
        {
            List<RhinoObject> rhObjs = new List<RhinoObject>();
            if (Rows == null || Rows.Count == 0) return null;
            foreach (DataRow row in Rows)
            {
                if (row is RhinoRow rhRow)
                    rhObjs.Add(rhRow.GetRhinoObject());
            }
            return rhObjs;
        }

        #endregion  rhinoobjectstuff
        #endregion class stuff

        #region LeafColumn stuff
        public void AddColumn(LeafColumn col)
        {
            Columns.Add(col);
        }

        /// <summary>
        /// Builds the leaf column and adds it; the name is used as given, with no uniqueness check
        /// here.
        /// </summary>
        public void AddLeafColumn(string name, Type dataType, Guid categoryID, bool isMultiple)
        {
            LeafColumn col = new LeafColumn(name, dataType, categoryID, isMultiple);
            AddColumn(col);
        }

        public List<LeafColumn> GetLeafColumns()
        {
            return Columns.Cast<DataColumn>().Where(c => c is LeafColumn).Select(c => c as LeafColumn).ToList();
        }

        public List<LeafColumn> GetLeafColumnsByCategory(Guid categoryId)
        {
            return Columns.Cast<DataColumn>().Where(c => c is LeafColumn _col && _col.CategoryID == categoryId).Select(c => c as LeafColumn).ToList();
        }

        public List<LeafColumn> GetLeafColumnsByCategory(LamaCategory category)
        {
            return GetLeafColumnsByCategory(category.Id);
        }

        public LeafColumn GetLeafColumn(string columnName)
        {
            return Columns.Cast<DataColumn>().Where(c => c is LeafColumn extCol && extCol.LamaColumnName == columnName).Select(c => c as LeafColumn).FirstOrDefault();
        }

        public LeafColumn GetLeafColumn(Guid columnID)
        {
            return Columns.Cast<DataColumn>().Where(c => c is LeafColumn _col && _col.Id == columnID).Select(c => c as LeafColumn).FirstOrDefault();
        }

        /// <summary>
        /// Removes the first leaf column with that Lama name; an unknown name is ignored.
        /// </summary>
        public void RemoveLeafColumnByName(string columnName)
        {
            LeafColumn extCol = GetLeafColumn(columnName);
            if (extCol == null) return;
            Columns.Remove(extCol);
        }
        #endregion LeafColumn stuff

        #region Learning Columns
        /// <summary>
        /// Only LearningColumn instances, kept in column order.
        /// </summary>
        public List<LearningColumn> GetLearningColumns()
        {
            return Columns.Cast<DataColumn>().Where(c => c is LearningColumn).Select(c => c as LearningColumn).ToList();
        }

        public LearningColumn GetLearningColumn(Guid columnId)
        {
            return Columns.Cast<DataColumn>().Where(c => c is LearningColumn _col && _col.Id == columnId).Select(c => c as LearningColumn).FirstOrDefault();
        }

        public LearningColumn GetLearningColumn(string columnName)
        {
            return Columns.Cast<DataColumn>().Where(c => c is LearningColumn extCol && extCol.LamaColumnName == columnName).Select(c => c as LearningColumn).FirstOrDefault();
        }
        #endregion Learning Columns
    }
}
