/*
 * Binding entry for one Lama table: it keeps the table id, the table as a DataTable, and
 * dynamicList, the values of its layer name column. The constructor fills only the id and the
 * list. Table stays null until Update assigns it, and Update then raises PropertyChanged for both
 * Table and dynamicList.
 */
using LayerManager.Data;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LayerManagerUI.Models
{
    internal class TableBinding : INotifyPropertyChanged
    {
        public Guid TableID { get; set; }
        private System.Data.DataTable _table;
        public System.Data.DataTable Table
        {
            get => _table;
            set
            {
                _table = value;
                RaisePropertyChanged(nameof(Table));
            }
        }

        /// <summary>
        /// Replaced by a new collection on each update, so listeners learn of it only through
        /// PropertyChanged.
        /// </summary>
        public ObservableCollection<object> dynamicList { get; set; }

        public TableBinding(LamaTable tableDB)
        {
            this.TableID = tableDB.Id;
            UpdateDynamicList(tableDB);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            // Copied to a local so an unsubscribe between the check and the call cannot null the
            // handler.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void Update<T>(T leafTable) where T : ILeafTable
        {
            // Anything that is not a LamaTable, including null, changes nothing and raises no
            // event.
            LamaTable lmTable = leafTable as LamaTable;
            if (lmTable != null)
            {
                Table = lmTable;
                UpdateDynamicList(lmTable);
                RaisePropertyChanged(nameof(dynamicList));
            }
        }
        /// <summary>
        /// Stays empty unless the table has rows, is a LayerTable and has a name column; otherwise
        /// it holds one entry per row, in row order.
        /// </summary>
        private void UpdateDynamicList(LamaTable tableDB)
        {
            dynamicList = new ObservableCollection<object>();
            if (tableDB != null)
            {
                if (tableDB != null && tableDB.Rows.Count > 0)
                {
                    LayerTable layerTable = tableDB as LayerTable;
                    if (layerTable != null)
                    {
                        LayerNameColumn nameColumn = layerTable.GetLayerNameColumn();
                        if (nameColumn == null)
                            return;
                        foreach (System.Data.DataRow row in tableDB.Rows)
                            dynamicList.Add(row[nameColumn]);
                    }
                }
            }
        }
    }
}
