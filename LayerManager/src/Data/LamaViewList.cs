/*
 * Keeps an ordered list of views whose names stay distinct when they enter through Add or Rename,
 * using DataHelpers.CheckSingleNaming. Add, Remove, RemoveAt and Clear raise the add or remove
 * event; Insert and the indexer setter do neither. LmData links the list to its data object and is
 * carried over only by a full copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LayerManager.Helpers;

namespace LayerManager.Data
{
    public class LamaViewList : IList<LamaView>
    {
        internal LamaData LmData { get; set; }
        private IList<LamaView> _list = new List<LamaView>();
        public LamaView this[int index] { get => _list[index]; set => _list[index] = value; }

        public int Count => _list.Count;

        public bool IsReadOnly => _list.IsReadOnly;

        public void Add(LamaView item)
        {
            // Unlike LamaColumnViewList.Add there is no id check, so only the name is kept
            // distinct and the same view can be added twice.
            CheckSingleNaming(item.Name, out var newName);
            item.Name = newName;
            _list.Add(item);
            OnAddLamaViewEvent?.Invoke();
        }
        public void Clear()
        {
            _list.Clear();
            OnRemoveLamaViewEvent?.Invoke();
        }
        public bool Contains(LamaView item)
        {
            return _list.Contains(item);
        }
        public void CopyTo(LamaView[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }
        public int IndexOf(LamaView item)
        {
            return _list.IndexOf(item);
        }
        public void Insert(int index, LamaView item)
        {
            // Skips the naming check and raises no event.
            _list.Insert(index, item);
        }
        public bool Remove(LamaView item)
        {
            var removed = _list.Remove(item);
            if (removed) OnRemoveLamaViewEvent?.Invoke();
            return removed;
        }
        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
            // An index out of range throws from the underlying list before the event fires.
            OnRemoveLamaViewEvent?.Invoke();
        }

        public IEnumerator<LamaView> GetEnumerator()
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
        /// <summary>
        /// Nothing happens when the item is not in the list. The item's own name is no clash.
        /// </summary>
        internal void Rename(LamaView item, string newName)
        {
            var index = IndexOf(item);
            if (index >= 0 && index < Count)
            {
                // The bool result is ignored; the name the helper returns is written back through
                // the index.
                DataHelpers.CheckSingleNaming(newName, _list.Where(i => i != item).Select(i => i.Name).ToList(), out var newGoodName);
                _list[index].Name = newGoodName;
            }
        }
        internal bool CheckSingleNaming(string name, out string newName)
        {
            // Preset so an empty list returns the given name and false; otherwise the helper
            // compares it with every listed name.
            newName = name;
            bool wasRenamed = false;
            if (_list != null && _list.Count > 0)
            {
                var names = _list.Select(i => i.Name).ToList();
                wasRenamed = DataHelpers.CheckSingleNaming(name, names, out newName);
            }
            return wasRenamed;
        }
        public void AddDefaultView(LamaTableList tables)
        {
            // The new view is named "View"; if that name is taken, Add stores the name the naming
            // check returns.
            var newView = new LamaView("View");
            Add(newView);
        }

        public LamaView GetView(Guid guid)
        {
            return _list.Where(v => v.Id == guid).FirstOrDefault();
        }
        public LamaView GetView(string name)
        {
            // Returns the first view with that name, or null.
            return _list.Where(v => v.Name == name).FirstOrDefault();
        }
        internal LamaViewList Copy(bool fullCopy)
        {
            // Each view copy goes through Add and its name check; the new list has no event
            // subscribers.
            var newLmList = new LamaViewList();
            foreach (var lmView in _list)
                newLmList.Add(lmView.Copy(fullCopy));
            if (fullCopy)
                newLmList.LmData = LmData;
            return newLmList;
        }
        #region event definitions
        public event OnAddLamaView OnAddLamaViewEvent;
        public event OnRemoveLamaView OnRemoveLamaViewEvent;
        public delegate void OnAddLamaView();
        public delegate void OnRemoveLamaView();
        #endregion
    }
}
