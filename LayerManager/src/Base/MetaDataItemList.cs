using LayerManager.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LayerManager.Base
{
    /// <summary>
    /// List of MetaDataItems. Every MataDataItem has a MetaDataValue,
    /// that associates a string text with the item. This MetaDataValue
    /// can for example be added to a LamaModel or a LamaProject.
    /// MataDataItems represent the sheme for MetaData in a given project or model.
    /// All LamaModel or LamaProjects have the same Scheme of MetaData.
    /// </summary>
    public class MetaDataItemList : IList<MetaDataItem> {
        /// <summary>
        /// Order in this list is the order of the metadata scheme; the indexer setter and Insert
        /// bypass the unique-name check that Add and Rename apply.
        /// </summary>
        private IList<MetaDataItem> _list = new List<MetaDataItem>();

        public MetaDataItem this[int index] {
            get {
                return _list[index];
            }
            set {
                _list[index] = value;
            }
        }

        public int Count {
            get {
                return _list.Count;
            }
        }

        public bool IsReadOnly {
            get {
                return _list.IsReadOnly;
            }
        }

        /// <summary>
        /// Adds the item to the collection, but before that,
        /// <br/>It is ensured that it has a unique internal name.
        /// </summary>
        /// <param name="item"></param>
        public void Add(MetaDataItem item) {
            CheckSingleNaming(item.Name, out var newName);
            item.Name = newName;
            _list.Add(item);
        }

        public void Clear() {
            _list.Clear();
        }

        public bool Contains(MetaDataItem item) {
            return _list.Contains(item);
        }

        public void CopyTo(MetaDataItem[] array, int arrayIndex) {
            _list.CopyTo(array, arrayIndex);
        }

        public IEnumerator<MetaDataItem> GetEnumerator() {
            foreach (MetaDataItem t in _list)
                yield return t;
        }

        public int IndexOf(MetaDataItem item) {
            return _list.IndexOf(item);
        }

        public void Insert(int index, MetaDataItem item) {
            _list.Insert(index, item);
        }

        public bool Remove(MetaDataItem item) {
            return _list.Remove(item);
        }

        /// <summary>
        /// If no item has this id, GetItem returns null and the list is left unchanged, returning
        /// false.
        /// </summary>
        public bool Remove(Guid id) {
            MetaDataItem item = this.GetItem(id);
            return _list.Remove(item);
        }

        public void RemoveAt(int index) {
            _list.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public MetaDataItem GetItem(Guid id) {
            return this._list.Where(i => i.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// With fullCopy the copies keep the original ids, so existing MetaDataValues keys still
        /// match; otherwise every item gets a new id and old values no longer map to it.
        /// </summary>
        public MetaDataItemList Copy(bool fullCopy) {
            var copy = new MetaDataItemList();
            foreach (var metaDataItem in this) {
                var mdi = fullCopy ? new MetaDataItem(metaDataItem.Id, metaDataItem.Name, metaDataItem.MetaData, metaDataItem.MetaDataType) : new MetaDataItem(metaDataItem.Name, metaDataItem.MetaData, metaDataItem.MetaDataType);
                // Add runs the unique-name check, but the source names are already distinct within
                // this list, so names normally come through unchanged.
                copy.Add(mdi);
            }
            return copy;
        }

        /// <summary>
        /// Items not in the list are ignored silently. The item's own current name is among the
        /// names checked, so renaming to its present name may still yield an altered name.
        /// </summary>
        internal void Rename(MetaDataItem item, string newName) {
            int idx = IndexOf(item);
            if (idx >= 0 && idx < Count) {
                CheckSingleNaming(newName, out string actualName);
                _list[idx].Name = actualName;
            }
        }

        /// <summary>
        /// Returns whatever DataHelpers reports; on an empty list the name is passed through
        /// unchanged and false is returned.
        /// </summary>
        internal bool CheckSingleNaming(string name, out string newName) {
            // normal case
            newName = name;

            bool foundIt = false;
            if (this._list is not null && _list.Count > 0) {
                List<string> existingNames = [.. this._list.Select(i => i.Name)];
                foundIt = DataHelpers.CheckSingleNaming(name, existingNames, out newName);
            }

            return foundIt;
        }
    }
}
