using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using LayerManager.Base;
using LayerManager.Helpers;
using LayerManager.Learning;

namespace LayerManager.Data
{
    public class ObjectIDColumn : LamaColumn
    {
        #region Constructors

        public ObjectIDColumn() : base()
        {
            Id = Guid.NewGuid();

            _lamaColumnName = "ObjectID";
            base.ColumnName = _lamaColumnName;
            base.DataType = typeof(Guid);
            LamaDataType = typeof(Guid);
        }

        #endregion
    }

    public abstract class LearningColumn : LamaColumn
    {
        #region Properties

        internal LamaLearning LearningModel { get; set; }
        internal PredictionType PredType { get; set; }

        #endregion

        #region Constructors

        protected LearningColumn() : base() { }

        #endregion
        #region Methods

        public abstract void TrainModel(LamaBase lamaFile);
        internal abstract PredictionType GetPredictionType();

        #endregion
    }

    public class ElementNameColumn : LearningColumn
    {
        #region Constructors

        public ElementNameColumn() : base()
        {
            _lamaColumnName = "Element";
            base.ColumnName = _lamaColumnName;
            DataType = typeof(string);
            Id = Guid.NewGuid();
            PredType = GetPredictionType();
            LearningModel = new LamaLearning(Id);
        }

        #endregion
        #region Methods

        public override void TrainModel(LamaBase lamaFile)
        {
            LearningModel.Train(lamaFile, LamaColumnName, PredType);
        }

        internal override PredictionType GetPredictionType()
        {
            return PredictionType.MultiClassification;
        }

        #endregion
    }

    public abstract class ExtensionColumn : LearningColumn
    {
        #region Properties

        public Guid TypeId { get; internal set; }
        public Guid CategoryID { get; set; }

        private bool _isMultiple = false;

        public bool IsMultiple
        {
            get { return _isMultiple; }
            set
            {
                // If the column changes from multiple to single,
                // update the value of the column
                if (_isMultiple && !value)
                {
                    if (Table != null && Table.Rows != null
                        && Table.Rows.Count > 0)
                    {
                        foreach (DataRow row in Table.Rows)
                        {
                            // Stored multi-values are one concatenated string, so the cell is
                            // parsed back into a list before the first item is taken.
                            var valueString = (string)DataHelpers.ConvertTo(row[this].ToString(), typeof(string));
                            var values = DataHelpers.ToList<string>(valueString);

                            // Replace the column list with the first value
                            row[this] = values != null && values.Count > 0 ?
                                values[0] : "";
                        }
                    }
                }

                // The flag is set after the rows are rewritten, because the loop must still treat
                // the cells as lists.
                _isMultiple = value;
            }
        }

        #endregion

        #region Constructors

        protected ExtensionColumn() : base() { }

        #endregion
    }

    public class ClassColumn : ExtensionColumn
    {
        #region Properties

        /// <summary>
        /// Renaming cascades: every view's column view that pointed at the old name is repointed,
        /// and every table holding a column of the old name is renamed too, before this column
        /// takes the new name. The lookups use the old _lamaColumnName, so it must only be assigned
        /// at the end. Blank names are ignored.
        /// </summary>
        public string LamaColumnName
        {
            get { return _lamaColumnName; }
            internal set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    string newColumnName = value;

                    if (Table is LamaTable lmTable && lmTable.LamaTables != null)
                    {
                        if (lmTable.LamaTables.LmData != null
                            && lmTable.LamaTables.LmData.LamaViews != null)
                        {
                            foreach (LamaView view in lmTable.LamaTables.LmData.LamaViews)
                            {
                                if (view.LamaColumnViews != null)
                                {
                                    LamaColumnView columnView = view.LamaColumnViews.GetColumnView(_lamaColumnName);
                                    if (columnView != null)
                                        columnView.RelatedLamaColumnName = newColumnName;
                                }
                            }
                        }

                        foreach (LamaTable table in lmTable.LamaTables)
                        {
                            LamaColumn column = table.GetLamaColumn(_lamaColumnName);
                            if (column != null)
                            {
                                column._lamaColumnName = newColumnName;
                                column.ColumnName = newColumnName;
                            }
                        }
                    }

                    _lamaColumnName = newColumnName;
                    ColumnName = newColumnName;
                }
            }
        }
        public Guid TableId
        {
            get { return TypeId; }
        }

        #endregion

        #region Constructors

        public ClassColumn(string name, Type dataType, Guid categoryID, Guid relatedID, bool isMultiple)
        {
            TypeId = relatedID;
            _lamaColumnName = name;
            ColumnName = _lamaColumnName;
            LamaDataType = dataType;
            CategoryID = categoryID;
            IsMultiple = isMultiple;
            Id = Guid.NewGuid();
            PredType = PredictionType.Default;
            LearningModel = new LamaLearning(Id);
        }

        internal ClassColumn(string name, Type dataType, Guid categoryID,
            Guid relatedID, PredictionType predType, bool isMultiple)
        {
            TypeId = relatedID;
            _lamaColumnName = name;
            ColumnName = _lamaColumnName;
            LamaDataType = dataType;
            CategoryID = categoryID;
            IsMultiple = isMultiple;
            Id = Guid.NewGuid();
            PredType = predType;
            LearningModel = new LamaLearning(Id);
        }

        /// <summary>
        /// Takes the name, type id, data type and prediction type from the related table, so the
        /// column follows the kind of table it refers to.
        /// </summary>
        public ClassColumn(LamaTable relatedTable, Guid categoryID, bool isMultiple)
        {
            _lamaColumnName = relatedTable.Name;
            ColumnName = _lamaColumnName;
            TypeId = relatedTable.Id;
            LamaDataType = GetDatatypeByTable(relatedTable);
            CategoryID = categoryID;
            IsMultiple = isMultiple;
            Id = Guid.NewGuid();
            PredType = GetPredictionType(relatedTable);
            LearningModel = new LamaLearning(Id);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Row-table references are stored as Guids, bool tables as bool, numbers as double;
        /// dropdown, text and any other table as string.
        /// </summary>
        private Type GetDatatypeByTable(LamaTable lmTable)
        {
            if (lmTable is RhinoTable) return typeof(Guid);
            else if (lmTable is DropdownTable) return typeof(string);
            else if (lmTable is NumberTable) return typeof(double);
            else if (lmTable is TextTable) return typeof(string);
            else if (lmTable is BoolTable) return typeof(bool);
            return typeof(string);
        }

        public override void TrainModel(LamaBase lamaFile)
        {
            LearningModel.Train(lamaFile, LamaColumnName, PredType);
        }

        /// <summary>
        /// The related table's type chooses the model: bool is binary, dropdown is multi-class,
        /// number is regression, everything else is Default.
        /// </summary>
        internal PredictionType GetPredictionType(LamaTable relatedTable)
        {
            if (relatedTable is BoolTable) return PredictionType.BinaryClassification;
            else if (relatedTable is DropdownTable) return PredictionType.MultiClassification;
            else if (relatedTable is NumberTable) return PredictionType.LinearRegression;
            else if (relatedTable is TextTable) return PredictionType.Default;
            return PredictionType.Default;
        }

        internal override PredictionType GetPredictionType()
        {
            // Returns Default while the column is not yet in a table or the related table cannot
            // be found, since RelatedTable then gives null.
            return GetPredictionType(RelatedTable());
        }

        internal LamaTable RelatedTable()
        {
            return (Table as LamaTable)?.LamaTables?.GetTable(TableId);
        }

        #endregion
    }

    public class LeafColumn : ExtensionColumn
    {
        #region Properties

        public string LamaColumnName
        {
            get { return _lamaColumnName; }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    string newColumnName = value;

                    if (Table is LamaTable lmTable && lmTable.LamaTables != null)
                    {
                        // Unlike the class and layer-name setters, a leaf rename passes through
                        // GetSingleName first, and only when the column belongs to a LamaTable
                        // with a table set.
                        newColumnName = GetSingleName(value);

                        if (lmTable.LamaTables.LmData != null
                            && lmTable.LamaTables.LmData.LamaViews != null)
                        {
                            foreach (LamaView view in lmTable.LamaTables.LmData.LamaViews)
                            {
                                if (view.LamaColumnViews != null)
                                {
                                    LamaColumnView columnView = view.LamaColumnViews.GetColumnView(_lamaColumnName);
                                    if (columnView != null)
                                        columnView.RelatedLamaColumnName = newColumnName;
                                }
                            }
                        }

                        foreach (LamaTable table in lmTable.LamaTables)
                        {
                            LamaColumn column = table.GetLamaColumn(_lamaColumnName);
                            if (column != null)
                            {
                                column._lamaColumnName = newColumnName;
                                column.ColumnName = newColumnName;
                            }
                        }
                    }

                    _lamaColumnName = newColumnName;
                    base.ColumnName = newColumnName;
                }
            }
        }

        #endregion

        #region Constructors

        public LeafColumn(string name, Type dataType, Guid categoryID, Guid columnID, bool isMultiple)
        {
            Id = columnID;
            // Leaf columns are their own type, so TypeId equals the column id.
            TypeId = Id;
            _lamaColumnName = name;
            ColumnName = _lamaColumnName;
            LamaDataType = dataType;
            CategoryID = categoryID;
            IsMultiple = isMultiple;
            PredType = GetPredictionType();
            LearningModel = new LamaLearning(Id);
        }

        public LeafColumn(string name, Type dataType, Guid categoryID, bool isMultiple)
        {
            Id = Guid.NewGuid();
            TypeId = Id;
            _lamaColumnName = name;
            ColumnName = _lamaColumnName;
            LamaDataType = dataType;
            CategoryID = categoryID;
            IsMultiple = isMultiple;
            PredType = GetPredictionType();
            LearningModel = new LamaLearning(Id);
        }

        #endregion
        #region Methods

        public override void TrainModel(LamaBase lamaFile)
        {
            LearningModel.Train(lamaFile, LamaColumnName, PredType);
        }

        internal override PredictionType GetPredictionType()
        {
            if (LamaDataType == typeof(Int32)) return PredictionType.LinearRegression;
            else if (LamaDataType == typeof(Double)) return PredictionType.LinearRegression;
            else if (LamaDataType == typeof(String)) return PredictionType.Default;
            return PredictionType.Default;
        }

        #endregion
    }

    public class LayerNameColumn : LearningColumn, ILayerColumn
    {
        #region Properties

        public string LamaColumnName
        {
            get { return _lamaColumnName; }
            internal set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    string newColumnName = value;

                    if (Table is LamaTable lmTable && lmTable.LamaTables != null && lmTable.LamaTables.Contains(lmTable))
                    {
                        if (lmTable.LamaTables.LmData != null
                            && lmTable.LamaTables.LmData.LamaViews != null)
                        {
                            foreach (LamaView view in lmTable.LamaTables.LmData.LamaViews)
                            {
                                if (view.LamaColumnViews != null)
                                {
                                    LamaColumnView columnView = view.LamaColumnViews.GetColumnView(_lamaColumnName);
                                    if (columnView != null)
                                        columnView.RelatedLamaColumnName = newColumnName;
                                }
                            }
                        }

                        foreach (LamaTable table in lmTable.LamaTables)
                        {
                            LamaColumn column = table.GetLamaColumn(_lamaColumnName);
                            if (column != null && column != this)
                            {
                                column._lamaColumnName = newColumnName;
                                column.ColumnName = newColumnName;
                            }
                        }
                    }

                    _lamaColumnName = newColumnName;
                    ColumnName = newColumnName;
                }
            }
        }

        #endregion

        #region Constructors

        public LayerNameColumn(string name) : base()
        {
            Id = Guid.NewGuid();
            _lamaColumnName = name;
            ColumnName = _lamaColumnName;
            DataType = typeof(string);
            PredType = GetPredictionType();
            LearningModel = new LamaLearning(Id);
        }

        #endregion
        #region Methods

        public override void TrainModel(LamaBase lamaFile)
        {
            LearningModel.Train(lamaFile, LamaColumnName, PredType);
        }

        /// <summary>
        /// Depends on the table the column is in, so when called from the constructor the column
        /// has no table yet and Default is returned.
        /// </summary>
        internal override PredictionType GetPredictionType()
        {
            if (base.Table is BoolTable) return PredictionType.BinaryClassification;
            else if (base.Table is DropdownTable) return PredictionType.MultiClassification;
            else return PredictionType.Default;
        }

        #endregion
    }

    public class VisibilityColumn : LamaColumn, ILayerColumn
    {
        #region Constructors

        public VisibilityColumn() : base()
        {
            DataType = typeof(Boolean);
            LamaDataType = typeof(Boolean);
            Id = Guid.NewGuid();
            _lamaColumnName = "IsVisible";
            ColumnName = _lamaColumnName;
        }

        #endregion
    }

    public class ColorColumn : LamaColumn, ILayerColumn
    {
        #region Constructors

        public ColorColumn() : base()
        {
            DataType = typeof(System.Drawing.Color);
            LamaDataType = typeof(System.Drawing.Color);
            Id = Guid.NewGuid();
            _lamaColumnName = "Color";
            ColumnName = _lamaColumnName;
        }

        #endregion
    }

    public class ValueColumn : LamaColumn
    {
        #region Fields

        private bool _isEqual;

        #endregion
        #region Properties

        public bool IsEqual
        {
            get { return _isEqual; }
            set { _isEqual = value; }
        }

        public enum ColumnType
        {
            Min,
            Max
        }
        public ColumnType ColType { get; set; }

        #endregion

        #region Constructors

        public ValueColumn(ColumnType type, bool isEqual) : base()
        {
            ColType = type;
            IsEqual = isEqual;
            LamaDataType = typeof(double);
            Id = Guid.NewGuid();
            // The column name is the enum name, so a Min column is named "Min" and a Max column
            // "Max".
            _lamaColumnName = ColType.ToString();
            ColumnName = _lamaColumnName;
        }

        #endregion
    }

    public class TextColumn : LamaColumn
    {
        #region Constructors

        public TextColumn() : base()
        {
            LamaDataType = typeof(String);
            _lamaColumnName = "Text";
            ColumnName = _lamaColumnName;
            Id = Guid.NewGuid();
        }

        #endregion
    }

    public abstract class LamaRow : DataRow
    {
        #region Constructors

        internal LamaRow(DataRowBuilder builder) : base(builder) { }

        #endregion
        #region Methods

        /// <summary>
        /// Get the value by column name with the same data type as specified while adding the column
        /// Use this function to get the value of a leaf, class or layerName column.
        /// </summary>
        public object GetValue(string columnName)
        {
            if (Table is LamaTable lmTable)
            {
                LamaColumn column = lmTable.GetLamaColumn(columnName);
                if (column == null) return null;
                return GetValue(column);
            }

            return null;
        }

        /// <summary>
        /// Get the value by column with the same data type as specified while adding the column
        /// Use this function to get the value of a leaf, class or layerName column.
        /// </summary>
        public object GetValue(LamaColumn lmCol)
        {
            // Multi-value cells hold one concatenated string; they come back as a List of
            // converted items, or null when the list is empty. Single cells are converted directly
            // to the column's LamaDataType.
            if (Table is LamaTable lmTable)
            {
                if (lmCol is ExtensionColumn exCol && exCol.IsMultiple)
                {
                    var valueStrings = DataHelpers.ToList<string>(this[lmCol].ToString());
                    if (valueStrings == null || valueStrings.Count == 0) return null;

                    return valueStrings.Select(x => DataHelpers.ConvertTo(x, lmCol.LamaDataType)).ToList();
                }

                else return DataHelpers.ConvertTo(this[lmCol], lmCol.LamaDataType);
            }
            else return null;
        }

        /// <summary>
        /// Get the value by column name with a custom datatype
        /// </summary>
        public object GetValue(string columnName, Type dataType)
        {
            if (Table is LamaTable lmTable)
            {
                LamaColumn column = lmTable.GetLamaColumn(columnName);
                if (column == null) return null;
                return GetValue(column, dataType);
            }

            return null;
        }

        /// <summary>
        /// Get the value by column with a custom data type
        /// </summary>
        public object GetValue(LamaColumn lmCol, Type dataType)
        {
            // Same as GetValue(LamaColumn) but converts each item to the given type instead of the
            // column's own type.
            if (Table is LamaTable lmTable)
            {
                if (lmCol is ExtensionColumn exCol && exCol.IsMultiple)
                {
                    var valueStrings = DataHelpers.ToList<string>(this[lmCol].ToString());
                    if (valueStrings == null || valueStrings.Count == 0) return null;

                    return valueStrings.Select(x => DataHelpers.ConvertTo(x, dataType)).ToList();
                }

                else return DataHelpers.ConvertTo(this[lmCol], dataType);
            }
            else return null;
        }

        /// <summary>
        /// Get the Value by column name and data type. 
        /// If the column is not a multi-value column, the value is one item as specified, or null.
        /// If the column is multi-value, the returned object is a List of items of the specified data type.
        /// </summary>
        public object GetValue2(string columnName, Type dataType)
        {
            if (Table is LamaTable lmTable)
            {
                LamaColumn column = lmTable.GetLamaColumn(columnName);
                if (column == null) return null;
                return GetValue2(column, dataType);
            }

            return null;
        }

        /// <summary>
        /// Get the Value by column and data type. 
        /// If the column is not a multi-value column, the value is one item as specified, or null.
        /// If the column is multi-value, the returned object is a List of items of the specified data type.
        /// </summary>
        public object GetValue2(LamaColumn lmCol, Type dataType)
        {
            // Unlike GetValue, null, DBNull and blank strings all return null before any
            // conversion is tried.
            if (Table is LamaTable lmTable)
            {
                // Return null if there is no value
                if (this[lmCol] == null || this[lmCol] == DBNull.Value) return null;

                // Return null if the value is empty. Empty is only possible for strings.
                if (this[lmCol] is string strVal && string.IsNullOrWhiteSpace(strVal))
                    return null;

                if (lmCol is ExtensionColumn exCol && exCol.IsMultiple)
                {
                    var valueStrings = DataHelpers.ToList<string>(this[lmCol].ToString());
                    if (valueStrings == null || valueStrings.Count == 0) return null;

                    return valueStrings.Select(x => DataHelpers.ConvertTo(x, dataType)).ToList();
                }

                else return DataHelpers.ConvertTo(this[lmCol], dataType);
            }
            else return null;
        }


        /// <summary>
        /// Sets a value by column name - for all supported types
        /// </summary>
        public void SetValue(string columnName, object value)
        {
            SetValue(columnName, value, false);
        }

        /// <summary>
        /// Sets a value by column- for all supported types
        /// </summary>
        public void SetValue(LamaColumn lmCol, object value)
        {
            SetValue(lmCol, value, false);
        }


        /// <summary>
        /// Sets a value by column name - for all supported types
        /// </summary>
        public void SetValue(string columnName, object value, bool concat)
        {
            if (Table is LamaTable lmTable)
            {
                LamaColumn column = lmTable.GetLamaColumn(columnName);
                if (column == null) return;
                SetValue(column, value, concat);
            }
        }

        /// <summary>
        /// Sets a value by column - for all supported types and concats the new value if the column is multivalue and concat is true
        /// </summary>
        public void SetValue(LamaColumn lmCol, object value, bool concat)
        {
            if (Table is LamaTable lmTable)
            {
                if (concat)
                {
                    if (lmCol is ExtensionColumn exCol && exCol.IsMultiple)
                    {
                        string valueInputString;
                        // A string is IEnumerable of char, so it is excluded to keep it as one
                        // value rather than a list of characters.
                        if (value is IEnumerable itemsToAdd && !(value is string))
                            valueInputString = DataHelpers.ConcatToString(itemsToAdd);
                        else valueInputString = DataHelpers.ConvertToString(value);

                        string resultString = this[lmCol].ToString();
                        if (resultString == null) return;

                        // AddToStringList adds an item to the list
                        // while checking if the item doesn't already exist
                        DataHelpers.AddToStringList(ref resultString, valueInputString);
                        this[lmCol] = DataHelpers.ConvertToDataTableString(resultString);
                        return;
                    }
                }

                // Lists are stored in the DataRow as one concatenated string.
                this[lmCol] = value is IEnumerable items && !(value is string) ?
                    DataHelpers.ConvertToDataTableString(DataHelpers.ConcatToString(items)) :
                    DataHelpers.ConvertToDataTableString(value);
            }
        }


        /// <summary>
        /// Remove a value from a multi-value-column.
        /// </summary>
        internal void RemoveValue(LamaColumn lmCol, object value)
        {
            RhinoApp.WriteLine("RemoveValue: " + lmCol.ToString() + ", " + value.ToString());

            var columnValue = GetValue(lmCol);

            // Multi-value cells come back from GetValue as a List, which is edited and written
            // back whole. Iterating backwards keeps the indices valid while removing.
            if (columnValue is IList list && !(columnValue is string))
            {
                RhinoApp.WriteLine("Multiple");
                for (int i = list.Count - 1; i >= 0; i--)
                    if (list[i].ToString() == value.ToString())
                        list.RemoveAt(i);
                SetValue(lmCol, list);
            }
            else
            {
                RhinoApp.WriteLine("Single");
                // For single-value cells, a match clears the cell to DBNull; otherwise, and for an
                // empty cell, nothing changes.
                if (columnValue != null && columnValue.ToString() == value.ToString())
                {
                    RhinoApp.WriteLine("None");
                    SetValue(lmCol, DBNull.Value);
                }
            }
        }

        internal void ReplaceValue(LamaColumn lmCol, object value, object newValue)
        {
            RhinoApp.WriteLine("RemoveValue: " + lmCol.ToString() + ", " + value.ToString() + ", " + newValue.ToString());

            var columnValue = GetValue(lmCol);

            // Every matching item is replaced, not just the first; comparison is by string form.
            if (columnValue is IList list && !(columnValue is string))
            {
                for (int i = list.Count - 1; i >= 0; i--)
                    if (list[i].ToString() == value.ToString())
                        list[i] = newValue;
                SetValue(lmCol, list);
            }
            else
            {
                // A single-value cell is only replaced when its current value matches by string
                // form; an empty cell is left as it is.
                if (columnValue != null && columnValue.ToString() == value.ToString())
                    SetValue(lmCol, newValue);
            }
        }

        /// <summary>
        /// Get the ObjectID of the row
        /// </summary>
        public Guid GetObjectID()
        {
            // Returns Guid.Empty when the row is not in a LamaTable or the table has no object id
            // column.
            if (Table is LamaTable lmTable)
            {
                var column = lmTable.GetObjectIDColumn();
                if (column != null)
                    return (Guid)DataHelpers.ConvertTo(this[column], typeof(Guid));
            }
            return Guid.Empty;
        }
        #endregion
    }

    public abstract class RhinoRow : LamaRow
    {
        #region Constructors

        internal RhinoRow(DataRowBuilder builder) : base(builder) { }

        #endregion
        #region Methods

        public abstract void WriteRhinoObject();

        public abstract void UpdateRhinoRow();

        /// <summary>
        /// Get the ObjectID of the row from Rhino
        /// This ID comes from this[this.Table.ObjectIDColumn]
        /// </summary>
        public Guid GetRhinoObjectID()
        {
            if (Table is LamaTable lmTable)
            {
                var column = lmTable.GetObjectIDColumn();
                if (column != null)
                    return (Guid)DataHelpers.ConvertTo(this[column], typeof(Guid));
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Set the RhinoObjectID of the Row from Rhino
        /// This sets the value of this[this.Table.ObjectIDColumn]
        /// </summary>
        public void SetRhinoObjectID(Guid rhObjectID)
        {
            if (Table is LamaTable lmTable)
            {
                var column = lmTable.GetObjectIDColumn();
                if (column != null)
                    this[column] = rhObjectID.ToString();
            }
        }

        /// <summary>
        /// Get the Rhino Object of the row by its ObjectID
        /// </summary>
        public RhinoObject GetRhinoObject()
        {
            var rhObjectID = GetRhinoObjectID();
            return RhinoHelpers.FindObjectByID(rhObjectID);
        }

        /// <summary>
        /// Copy all values of the same columns (Names and DataType) from the source row
        /// </summary>
        public void CopyValues(DataRow sourceRow)
        {
            // Loop through target columns and find corresponding column in source and store the current value in the row
            foreach (DataColumn target in Table.Columns)
            {
                // Only LamaColumns get a value, all other columns keep their values

                var targetCol = target as LamaColumn;
                if (targetCol != null)
                {
                    // Non-Lama columns in the source are ignored, so a plain DataColumn with the
                    // same name never matches.
                    IEnumerable<DataColumn> matchingColumns = sourceRow.Table.Columns.Cast<DataColumn>()
                        .Where(column => column is LamaColumn c
                        && c.LamaColumnName.Equals(targetCol.LamaColumnName)
                        && column.DataType == target.DataType);

                    if (matchingColumns != null && matchingColumns.Count() == 1)
                    {
                        // Copies only when exactly one source column matches on both name and
                        // type; with none or several matches the target keeps its value.
                        this[targetCol.LamaColumnName] = sourceRow[targetCol.LamaColumnName];
                    }
                }
            }
        }


        /// <summary>
        /// Turns a concatenated list of layer names into a concatenated list of row ids from the
        /// related dropdown table. Names with no matching row are skipped, so three names with one
        /// unknown give two ids. Columns not related to a dropdown table leave the value untouched.
        /// </summary>
        protected static void ConvertRowValuesToRowIds(ClassColumn classCol, ref string value)
        {

            if (classCol.RelatedTable() is DropdownTable ddt)
            {
                var ids = new List<string>();
                var layers = DataHelpers.ToList<string>(value);
                if(layers != null)
                {
                    foreach (string layer in layers)
                    {
                        LayerRow row = ddt.GetRowByLayerName(layer);
                        if (row != null) ids.Add(DataHelpers.ConvertToString(row.GetObjectID()));
                    }
                }
                
                // Even an empty or unparsable input ends up as the concatenation of an empty id
                // list here, not as the original text.
                value = DataHelpers.ConcatToString(ids);
            }
        }

        /// <summary>
        /// Inverse of ConvertRowValuesToRowIds: ids map to layer names; unknown ids and blank names
        /// are skipped. If the list cannot be parsed, valueList is left as it was.
        /// </summary>
        protected void ConvertRowIdsToRowValues(ClassColumn classCol, ref string valueList)
        {

            if (classCol.RelatedTable() is DropdownTable ddt)
            {
                var ids = DataHelpers.ToList<Guid>(valueList);

                if (ids != null)
                {
                    var layers = new List<string>();
                    foreach (Guid id in ids)
                    {
                        LayerRow row = ddt.GetRowByLayerID(id);
                        if (row != null)
                        {
                            string layerName = row.GetLayerName();
                            if(!string.IsNullOrWhiteSpace(layerName))
                                layers.Add(layerName);
                        }
                    }

                    valueList = DataHelpers.ConcatToString(layers);
                }
            }
        }
        #endregion
    }

    public class RhinoElementRow : RhinoRow
    {
        #region Constructors

        internal RhinoElementRow(DataRowBuilder builder) : base(builder) { }

        #endregion
        #region Methods

        /// <summary>
        /// Set the Attributes from the Table and Row to the RhinoObject by its ObjectID (rhObjectID).
        /// This is basically the backwards Update from Table and Rows to Rhino Objects/Instances.
        /// </summary>
        public override void WriteRhinoObject()
        {
            if (Table is RhinoElementTable reTable)
            {
                var rhObjectID = GetRhinoObjectID();
                var rhObject = RhinoHelpers.FindObjectByID(rhObjectID);
                if (rhObject == null) return;

                // Delete all special Lama attributes from the Rhino object
                // There can also be other attributes, if added via Grasshopper for example
                rhObject.Attributes.DeleteAllUserStrings();

                RhinoHelpers.SetElementId(rhObject, reTable);

                // Sets all column values as attributes to the Rhino object
                var extCols = reTable.GetExtensionColumns();
                if (extCols == null || extCols.Count == 0) return;
                foreach (ExtensionColumn col in extCols)
                {
                    // Convert class values of the row to RowIds
                    string value = DataHelpers.ConvertToString(this[col]);
                    if (col is ClassColumn cl)
                        if (cl.RelatedTable() is DropdownTable)
                            ConvertRowValuesToRowIds(cl, ref value);

                    RhinoHelpers.SetUserString(rhObject, col, value);
                }
            }
        }

        /// <summary>
        /// Get the Attributes from the Rhino Object to the Row and Table.
        /// This will update the Values in the table and rows based on the current Rhino objects and their attributes (ObjectID based).
        /// </summary>
        public override void UpdateRhinoRow()
        {
            if (Table is RhinoElementTable reTable)
            {
                var rhObjectID = GetRhinoObjectID();
                var rhObject = RhinoHelpers.FindObjectByID(rhObjectID);

                var extCols = reTable.GetExtensionColumns();
                if (extCols == null || extCols.Count == 0) return;
                foreach (ExtensionColumn col in extCols)
                {
                    string value = RhinoHelpers.TryGetUserString(rhObject, col);

                    // Convert RowIds to RowValues if the column is a dropdown column
                    if (col is ClassColumn cl)
                        if (cl.RelatedTable() is DropdownTable)
                            ConvertRowIdsToRowValues(cl, ref value);

                    // For dropdown class columns the stored value is layer names, not ids; ids
                    // whose layer row is gone or whose name is blank are dropped, so a read can
                    // shrink the list.
                    this[col] = value;
                }
            }
        }

        public void Predict(LearningColumn learningColumn, LamaBase lamaFile)
        {
            var objID = GetRhinoObjectID();
            var prediction = learningColumn.LearningModel.Predict(objID, lamaFile);
            // The prediction is stored as its string form, whatever type the model returns.
            this[learningColumn] = prediction.ToString();
        }

        #endregion
    }

    public class RhinoCollectionRow : RhinoRow
    {
        #region Constructors

        internal RhinoCollectionRow(DataRowBuilder builder) : base(builder) { }

        #endregion
        #region Methods

        public string GetElementName()
        {
            if (Table is RhinoCollectionTable collectionTable)
            {
                var nameColumn = collectionTable.GetRhinoNameColumn();
                // Only a string-typed name column is used; otherwise the name reads as empty and
                // SetElementName does nothing.
                if (nameColumn != null && nameColumn.DataType == typeof(string))
                    return this[nameColumn].ToString();
            }
            return string.Empty;
        }

        public void SetElementName(string elementName)
        {
            if (Table is RhinoCollectionTable collectionTable)
            {
                var nameColumn = collectionTable.GetRhinoNameColumn();
                if (nameColumn != null && nameColumn.DataType == typeof(string))
                    this[nameColumn] = elementName;
            }
        }

        /// <summary>
        /// Set the Attributes from the Table and Row to the RhinoObject by its ObjectID (rhObjectID).
        /// This is basically the backwards Update from Table and Rows to Rhino Objects/Instances.
        /// 
        /// This is the more complex version, because the RhinoCollection object also has an element name attribute
        /// that points to the element table that needs to be linked and all columns of that element.
        /// </summary>
        public override void WriteRhinoObject()
        {
            if (Table is RhinoCollectionTable coTable)
            {
                var rhObjectID = GetRhinoObjectID();
                var rhObject = RhinoHelpers.FindObjectByID(rhObjectID);
                if (rhObject == null) return;

                // Delete all special Lama attributes from the Rhino object
                // There can also be other attributes, if added via Grasshopper for example
                rhObject.Attributes.DeleteAllUserStrings();

                var elementName = GetElementName();
                // Without an element name there is no element table to link, so no id or column
                // values are written.
                if (string.IsNullOrWhiteSpace(elementName)) return;

                var elTable = coTable.LamaTables?.GetTable(elementName);
                if (!(elTable is RhinoElementTable reTableRel))
                    return;

                RhinoHelpers.SetElementId(rhObject, reTableRel.Id);

                // Sets all column values as attributes to the Rhino object
                var extCols = coTable.GetExtensionColumns();
                if (extCols == null || extCols.Count == 0) return;

                foreach (ExtensionColumn col in extCols)
                {
                    // Convert class values of the row to RowIds
                    string value = DataHelpers.ConvertToString(this[col]);
                    if (col is ClassColumn cl)
                        if (cl.RelatedTable() is DropdownTable)
                            ConvertRowValuesToRowIds(cl, ref value);

                    RhinoHelpers.SetUserString(rhObject, col, value);
                }
            }
        }

        /// <summary>
        /// Get the Attributes from the Rhino Object to the Row and Table.
        /// This will update the Values in the table and rows based on the current Rhino objects and their attributes (ObjectID based).
        /// 
        /// This is the more complex version, because the RhinoCollection object also has an element name attribute
        /// that points to the element table that needs to be linked and all columns of that element.
        /// </summary>
        public override void UpdateRhinoRow()
        {
            if (Table is RhinoCollectionTable coTable)
            {
                var rhObjectID = GetRhinoObjectID();
                var rhObject = RhinoHelpers.FindObjectByID(rhObjectID);

                // The element name is read first so the row is linked to its element table before
                // the column values are filled in.
                var elementName = RhinoHelpers.GetElementName(rhObject) ?? string.Empty;
                SetElementName(elementName);

                var extCols = coTable.GetExtensionColumns();
                if (extCols == null || extCols.Count == 0) return;
                foreach (ExtensionColumn col in extCols)
                {
                    string value = RhinoHelpers.TryGetUserString(rhObject, col);

                    // Convert RowIds to RowValues if the column is a dropdown column
                    if (col is ClassColumn cl)
                        if (cl.RelatedTable() is DropdownTable)
                            ConvertRowIdsToRowValues(cl, ref value);

                    // The stored value is the decoded layer-name list, not the raw id list kept on
                    // the object, so a grid edit followed by WriteRhinoObject round-trips through
                    // names again.
                    this[col] = value;
                }
            }
        }

        #endregion
    }

    public class RhinoGeometryRow : RhinoRow
    {
        #region Constructors

        internal RhinoGeometryRow(DataRowBuilder builder) : base(builder) { }

        #endregion
        #region Methods

        /// <summary>
        /// Geometry rows keep no attributes on the object, so writing and reading do nothing.
        /// </summary>
        public override void WriteRhinoObject() { }

        public override void UpdateRhinoRow() { }

        #endregion
    }
}
