/*
 * Keeps the ordered filter conditions of one column view. Add and Insert stamp each filter's Name
 * with the owning column view's column name, or an empty string when there is no owner. Add also
 * ignores filter ids already present. GetFilterExpression joins the filters' text in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LayerManager.Data.Views
{
    public class ColumnViewFilterList : IList<ColumnViewFilter>
    {
        internal LamaColumnView LmColView { get; set; }
        private IList<ColumnViewFilter> _list = new List<ColumnViewFilter>();
        public ColumnViewFilter this[int index] { get => _list[index]; set => _list[index] = value; }

        public int Count => _list.Count;

        public bool IsReadOnly => _list.IsReadOnly;

        public void Add(ColumnViewFilter item)
        {
            var existing = GetColumnViewFilter(item.Id);
            if (existing != null) return;

            // The name is overwritten when a filter is added, so renaming the column later does
            // not change filters already in the list.
            item.Name = LmColView?.RelatedLamaColumnName ?? string.Empty;
            _list.Add(item);
        }

        public void Clear()
        {
            _list.Clear();
        }

        public bool Contains(ColumnViewFilter item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(ColumnViewFilter[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }
        public int IndexOf(ColumnViewFilter item)
        {
            return _list.IndexOf(item);
        }
        public void Insert(int index, ColumnViewFilter item)
        {
            // Unlike Add, there is no duplicate-id check here.
            _list.Insert(index, item);
            item.Name = LmColView?.RelatedLamaColumnName ?? string.Empty;
        }

        public bool Remove(ColumnViewFilter item)
        {
            return _list.Remove(item);
        }

        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
        }

        public IEnumerator<ColumnViewFilter> GetEnumerator()
        {
            foreach (var item in _list)
            {
                yield return item;
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public ColumnViewFilter GetColumnViewFilter(Guid filterId)
        {
            return _list.Where(v => v.Id == filterId).FirstOrDefault();
        }
        public ColumnViewFilterList Copy(bool fullCopy)
        {
            var newCopy = new ColumnViewFilterList();
            // The owner is carried over only on a full copy, and it is set before filling because
            // Add reads it. Filter ids are kept on a full copy.
            if (fullCopy) newCopy.LmColView = LmColView;
            foreach (var filter in _list) 
                newCopy.Add(filter.Copy(fullCopy));
            return newCopy;
        }

        public string GetFilterExpression()
        {
            var expr = "";
            for (int i = 0; i < _list.Count; i++)
            {
                // Example: filters "Size = '1'" (AND) and "Size = '2'" (OR) give "Size = '1' OR
                // Size = '2'"; the first filter's operand is dropped, and an empty list gives "".
                expr = i == 0 ? _list[i].GetFilterExpression(false) : expr + " " + _list[i].GetFilterExpression(true);
            }
            return expr;
        }
    }
}
