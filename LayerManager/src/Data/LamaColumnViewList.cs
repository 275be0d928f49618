/*
 * Keeps a list of column views whose ids and column names stay distinct when items enter through
 * Add: Add ignores an id already present and stores whatever name DataHelpers.CheckSingleNaming
 * returns. Add, Remove, RemoveAt and Clear raise the add or remove event; Insert and the indexer
 * setter skip the checks and the events. GetFilterExpression1 and GetFilterExpression2 combine the
 * column views' Filters1 or Filters2 text into one expression, optionally limited to the columns
 * in a given list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LayerManager.Helpers;

namespace LayerManager.Data
{
    public class LamaColumnViewList : IList<LamaColumnView>
    {
        private IList<LamaColumnView> _list = new List<LamaColumnView>();
        public LamaColumnView this[int index] { get => _list[index]; set => _list[index] = value; }

        public int Count => _list.Count;

        public bool IsReadOnly => _list.IsReadOnly;

        /// <summary>
        /// only add the column view 
        /// if it really isnt in list yet
        /// </summary>
        public void Add(LamaColumnView item)
        {
            // A duplicate id returns before naming, so the passed item keeps its name and no event
            // fires.
            var existingColView = GetColumnView(item.Id);
            if (existingColView != null) return;

            // The bool result is ignored; newName starts as the given name, so with an empty list
            // the name is stored unchanged.
            CheckSingleNaming(item.RelatedLamaColumnName, out var newName);
            item.RelatedLamaColumnName = newName;

            _list.Add(item);
            OnAddLamaColumnViewEvent?.Invoke();
        }
        public void Clear()
        {
            _list.Clear();
            // The remove event fires even when the list was already empty.
            OnRemoveLamaColumnViewEvent?.Invoke();
        }

        public bool Contains(LamaColumnView item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(LamaColumnView[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }
        public int IndexOf(LamaColumnView item)
        {
            return _list.IndexOf(item);
        }
        public void Insert(int index, LamaColumnView item)
        {
            // Unlike Add, this skips the id and name checks and raises no event, so callers must
            // keep names distinct themselves.
            _list.Insert(index, item);
        }
        public bool Remove(LamaColumnView item)
        {
            var removed = _list.Remove(item);
            if (removed) OnRemoveLamaColumnViewEvent?.Invoke();
            return removed;
        }
        public void RemoveAt(int index)
        {
            // An index out of range throws from the underlying list before the event can fire.
            _list.RemoveAt(index);
            OnRemoveLamaColumnViewEvent?.Invoke();
        }


        public IEnumerator<LamaColumnView> GetEnumerator()
        {
            // Yields straight from the inner list, so adding or removing while enumerating makes
            // the List enumerator throw.
            foreach (var item in _list)
            {
                yield return item;
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        /// <summary>
        /// Nothing happens when the item is not in the list. The item's own name is no clash.
        /// </summary>
        internal void Rename(LamaColumnView item, string newName)
        {
            var index = IndexOf(item);
            if (index >= 0 && index < Count)
            {
                // The bool result is ignored; the name the helper returns is written back through
                // the index.
                DataHelpers.CheckSingleNaming(newName, _list.Where(i => i != item).Select(i => i.RelatedLamaColumnName).ToList(), out var newGoodName);
                _list[index].RelatedLamaColumnName = newGoodName;
            }
        }
        /// <summary>
        /// The name is checked against every listed name.
        /// </summary>
        internal bool CheckSingleNaming(string name, out string newName)
        {
            // newName is preset so that an empty list returns the name unchanged and false.
            newName = name;
            bool wasRenamed = false;
            if (_list != null && _list.Count > 0)
            {
                var names = _list.Select(i => i.RelatedLamaColumnName).ToList();
                wasRenamed = DataHelpers.CheckSingleNaming(name, names, out newName);
            }
            return wasRenamed;
        }
        #region methods
        public LamaColumnView GetColumnView(Guid columnViewId)
        {
            return _list.Where(v => v.Id == columnViewId).FirstOrDefault();
        }
        public LamaColumnView GetColumnView(string columnName)
        {
            // Returns the first column view with that column name; names are distinct only when
            // entered through Add or Rename.
            return _list.Where(v => v.RelatedLamaColumnName == columnName).FirstOrDefault();
        }
        #endregion
        /// <summary>
        /// Each copy goes through Add, so its name is checked against the copies already added. The
        /// new list starts empty, so a full copy keeps every id without hitting the duplicate
        /// check, and the copy has no event subscribers.
        /// </summary>
        public LamaColumnViewList Copy(bool fullCopy)
        {
            var newLamaColViewList = new LamaColumnViewList();
            foreach (var lmColumnView in _list)
                newLamaColViewList.Add(lmColumnView.Copy(fullCopy));
            return newLamaColViewList;
        }

        internal string GetFilterExpression1() => GetFilterExpression1(null);

        internal string GetFilterExpression1(List<LamaColumn> lmColumns)
        {
            var finalExpr = string.Empty;
            // counter records whether a part has been written yet, so the first part gets no
            // leading AND.
            var counter = 0;
            foreach (var lmColView in _list)
            {
                // A null list means every column view counts; otherwise a column view is skipped
                // when no column in lmColumns has its name.
                if (lmColumns != null)
                    if (lmColumns.Where(c => c.LamaColumnName == lmColView.RelatedLamaColumnName).FirstOrDefault() == null)
                        continue;
                var colViewExpr = lmColView.Filters1.GetFilterExpression();
                if (!string.IsNullOrEmpty(colViewExpr))
                {
                    // Example: A has "A = '1'", B has none and C has "C = 'x' OR C = 'y'", which
                    // gives "(A = '1')AND(C = 'x' OR C = 'y')". Column views without filter text
                    // are left out, and no spaces surround AND.
                    finalExpr = counter == 0 ? "(" + colViewExpr + ")" : finalExpr + FilterOperand.AND.ToString() + "(" + colViewExpr + ")";
                    counter++;
                }
            }
            return finalExpr;
        }

        internal string GetFilterExpression2() => GetFilterExpression2(null);

        /// <summary>
        /// Joined like the first expression, e.g. "(A = '1')AND(B &gt; '2')".
        /// </summary>
        internal string GetFilterExpression2(List<LamaColumn> lmColumns)
        {
            var finalExpr = string.Empty;
            foreach (var lmColView in _list)
            {
                if (lmColumns != null)
                    if (lmColumns.Where(c => c.LamaColumnName == lmColView.RelatedLamaColumnName).FirstOrDefault() == null)
                        continue;
                var colViewExpr = lmColView.Filters2.GetFilterExpression();
                if (!string.IsNullOrEmpty(colViewExpr))
                    finalExpr = finalExpr == string.Empty ? "(" + colViewExpr + ")" : finalExpr + FilterOperand.AND.ToString() + "(" + colViewExpr + ")";
            }
            return finalExpr;
        }

        #region event definitions
        /// <summary>
        /// The delegates carry no arguments, so subscribers learn only that something was added or
        /// removed.
        /// </summary>
        public event OnAddLamaColumnView OnAddLamaColumnViewEvent;
        public event OnRemoveLamaColumnView OnRemoveLamaColumnViewEvent;
        public delegate void OnAddLamaColumnView();
        public delegate void OnRemoveLamaColumnView();
        #endregion
    }
}
