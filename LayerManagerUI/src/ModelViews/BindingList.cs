/*
 * An IList of TableBinding that forwards to an inner list and adds lookup by table id, plus two
 * collections offered as dropdown options. UpdateBindings brings it in line with a table list in
 * three passes: rebuild the element names, add or update one binding per table, then drop bindings
 * whose table is no longer listed.
 */
using LayerManager.Data;
using LayerManagerUI.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LayerManagerUI.ModelViews
{
    internal class BindingList : IList<TableBinding>
    {
        private IList<TableBinding> _list = new List<TableBinding>();

        /// <summary>
        /// Fixed True/False options set in the constructor.
        /// </summary>
        public ObservableCollection<object> BoolOptions { get; set; }
        /// <summary>
        /// Null until UpdateBindings runs, which replaces it with a new collection on every call.
        /// </summary>
        public ObservableCollection<object> ElementNames { get; set; }

        public BindingList()
        {
            BoolOptions = new ObservableCollection<object>() { "True", "False" };
        }

        public TableBinding this[int index] { get => _list[index]; set => _list[index] = value; }
        public int Count => _list.Count;

        public bool IsReadOnly => _list.IsReadOnly;
        public void Add(TableBinding item)
        {
            _list.Add(item);
        }
        public void Clear()
        {
            _list.Clear();
        }
        public bool Contains(TableBinding item)
        {
            return _list.Contains(item);
        }
        public void CopyTo(TableBinding[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }
        public int IndexOf(TableBinding item)
        {
            return _list.IndexOf(item);
        }

        /// <summary>
        /// Index of the first binding with this table id, or -1; UpdateBindings uses -1 to decide
        /// to add.
        /// </summary>
        public int IndexOf(Guid guid)
        {
            for (int i = 0; i < Count; i++)
            {
                if (_list[i].TableID == guid)
                {
                    return i;
                }
            }
            return -1;
        }
        public void Insert(int index, TableBinding item)
        {
            _list.Insert(index, item);
        }
        public bool Remove(TableBinding item)
        {
            return _list.Remove(item);
        }
        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
        }
        /// <summary>
        /// Enumerates the inner list directly, so the list must not change during a foreach over
        /// it.
        /// </summary>
        public IEnumerator<TableBinding> GetEnumerator()
        {
            foreach (var item in _list)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        /// <summary>
        /// First binding for the table, or null when none exists.
        /// </summary>
        public TableBinding GetBinding(LamaTable tableDB)
        {
            return _list.Where(i => i.TableID == tableDB.Id).FirstOrDefault();
        }
        public TableBinding GetBinding(Guid tableID)
        {
            return _list.Where(i => i.TableID == tableID).FirstOrDefault();
        }
        public void UpdateBindings(LamaTableList lmTables)
        {
            ElementNames = new ObservableCollection<object>();
            foreach (var table in lmTables)
            {
                if (table is RhinoElementTable)
                    ElementNames.Add(table.Name);
            }

            foreach (var table in lmTables)
            {
                // For example, bindings A, B and tables B, C update B, append C and then remove A,
                // leaving B, C.
                var index = IndexOf(table.Id);
                if (index == -1)
                {
                    Add(new TableBinding(table));
                }
                else
                    _list[index].Update(table as ILeafTable);
            }
            var guids = lmTables.Select(i => i.Id).ToList();
            var bindingsToRemove = new List<TableBinding>();
            // Removals are collected first and applied after the loop, since removing inside the
            // foreach would break the enumeration.
            foreach (var binding in _list)
            {
                if (!guids.Contains(binding.TableID))
                    bindingsToRemove.Add(binding);
            }
            foreach (var item in bindingsToRemove)
            {
                Remove(item);
            }
        }
    }
}
