using System;
using System.ComponentModel;
using LayerManager.Data;

namespace LayerManagerUI.Views.AddSetWindows
{
    /// <summary>
    /// A column as ManageColumns edits it before OK writes it to the table: a class column that
    /// links another table, or a leaf column that holds its own values.
    /// </summary>
    public class ColumnItem : INotifyPropertyChanged
    {
        // 1. Fields
        public enum ColumnType { ClassColumn, LeafColumn }

        /// <summary>
        /// The slider's positions for a leaf column: 0 text, 1 bool, 2 number, 3 integer. A class
        /// column takes its type from the linked table, shown as 0, 1 or 2.
        /// </summary>
        private static readonly Type[] _sliderTypes = [typeof(string), typeof(bool), typeof(double), typeof(int)];

        private Type _dataType;
        private bool _isMultiple;

        public ColumnType ColType { get; }
        public string Name { get; set; }
        public Guid ColumnID { get; }
        /// <summary>The linked table of a class column; empty for a leaf column.</summary>
        public Guid TableID { get; }

        public Type DataType
        {
            get => _dataType;
            set
            {
                if (_dataType == value) return;
                _dataType = value;
                RaisePropertyChanged(nameof(DataTypeValue));
            }
        }

        public bool IsMultiple
        {
            get => _isMultiple;
            set
            {
                if (_isMultiple == value) return;
                _isMultiple = value;
                RaisePropertyChanged(nameof(IsMultiple));
            }
        }

        /// <summary>
        /// The slider position of DataType; a type the slider does not offer (an element's object
        /// ids) shows as text. Setting the position that is already shown leaves DataType as it is,
        /// so a linked element table keeps its Guid type.
        /// </summary>
        public double DataTypeValue
        {
            get => Math.Max(0, Array.IndexOf(_sliderTypes, _dataType));
            set
            {
                int index = (int)Math.Round(value);
                if (index == (int)DataTypeValue) return;
                DataType = _sliderTypes[index];
            }
        }

        // 2. Constructor
        /// <summary>
        /// A new class column that links the given table; the ClassColumn that OK makes of it takes
        /// its type from the table.
        /// </summary>
        public ColumnItem(LamaTable table)
            : this(table.Name, Guid.NewGuid(), ColumnType.ClassColumn, null, false)
        {
            TableID = table.Id;
        }

        public ColumnItem(ExtensionColumn column)
            : this(column.LamaColumnName, column.Id, column is ClassColumn ? ColumnType.ClassColumn : ColumnType.LeafColumn,
                column.LamaDataType, column.IsMultiple)
        {
            if (column is ClassColumn classColumn) TableID = classColumn.TableId;
        }

        public ColumnItem(string name, Guid id, ColumnType colType, Type dataType, bool isMultiple)
        {
            Name = name;
            ColumnID = id;
            ColType = colType;
            _dataType = dataType;
            _isMultiple = isMultiple;
        }

        // 3. Event
        public event PropertyChangedEventHandler PropertyChanged;

        // 3.1 Method
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
