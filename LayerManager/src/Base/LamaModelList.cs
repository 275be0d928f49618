/*
 * Keeps the models of one base in order and owns the metadata schema they share. Add and Insert
 * make a model's name unique, give it an empty value for each schema item it lacks and attach it
 * to this list's base. AddMetaDataItem and DeleteMetaDataItem carry schema changes into every
 * stored model by adding or removing the matching key, so models keep one value per schema item.
 */
using LayerManager.Data;
using LayerManager.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LayerManager.Base {
    public class LamaModelList : IMetaData, IList<LamaModel> {
        internal LamaBase LmBase;

        private IList<LamaModel> _list = new List<LamaModel>();
        public MetaDataItemList MetaDataItems {
            get;
            set;
        } = new MetaDataItemList();

        public LamaModelList(LamaBase lmBase) {
            this.LmBase = lmBase;
        }
        /// <summary>
        /// The setter stores the model as given, without the naming, metadata and base steps that
        /// Add applies.
        /// </summary>
        public LamaModel this[int index] {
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

        public void Add(LamaModel item) {
            // The result is ignored; only the possibly adjusted name is used.
            CheckSingleNaming(item.Name, out var newName);
            item.Name = newName;
            // Values the model already has are kept; only missing schema keys are filled with an
            // empty string.
            foreach (MetaDataItem mdi in MetaDataItems) {
                if (!item.MetaDataValues.Keys.Contains(mdi.Id))
                    item.MetaDataValues.Add(mdi.Id, string.Empty);
            }
            item.LmBase = this.LmBase;
            _list.Add(item);
        }

        public void Clear() {
            _list.Clear();
        }

        public bool Contains(LamaModel item) {
            return _list.Contains(item);
        }

        public void CopyTo(LamaModel[] array, int arrayIndex) {
            _list.CopyTo(array, arrayIndex);
        }

        public IEnumerator<LamaModel> GetEnumerator() {
            foreach (LamaModel t in _list)
                yield return t;
        }

        public int IndexOf(LamaModel item) {
            return _list.IndexOf(item);
        }

        public void Insert(int index, LamaModel item) {
            CheckSingleNaming(item.Name, out var newName);
            item.Name = newName;
            foreach (MetaDataItem mdi in MetaDataItems) {
                if (!item.MetaDataValues.Keys.Contains(mdi.Id))
                    item.MetaDataValues.Add(mdi.Id, string.Empty);
            }
            item.LmBase = this.LmBase;
            _list.Insert(index, item);
        }

        public bool Remove(LamaModel item) {
            return _list.Remove(item);
        }

        public bool Remove(Guid id) {
            LamaModel item = this.GetModel(id);
            return _list.Remove(item);
        }

        public void RemoveAt(int index) {
            _list.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public LamaModel GetModel(Guid modelId) {
            // Returns the first match, or null when there is none; with duplicate names the name
            // overload below also returns only the first.
            return this._list.Where(i => i.Id == modelId).FirstOrDefault();
        }

        public LamaModel GetModel(string modelName) {
            return this._list.Where(i => i.Name == modelName).FirstOrDefault();
        }

        // custom
        internal void Rename(LamaModel item, string newName) {
            // Does nothing when the model is not in this list or already has the requested name.
            // Otherwise the new name is checked against all current names, including the model's
            // own old name.
            int idx = IndexOf(item);
            if (idx >= 0 && idx < Count && _list[idx].Name != newName) {
                CheckSingleNaming(newName, out string actualName);
                _list[idx].Name = actualName;
            }
        }

        /// <summary>
        /// Starts from the given name and hands the names of all current models to
        /// DataHelpers.CheckSingleNaming, passing back its output name and result. An empty list
        /// leaves the name as given and returns false.
        /// </summary>
        internal bool CheckSingleNaming(string name, out string newName) {

            // normal case
            newName = name;

            bool foundIt = false;
            if (this._list is not null && _list.Count > 0) {
                List<string> existingNames = this._list.Select(i => i.Name).ToList();
                foundIt = DataHelpers.CheckSingleNaming(name, existingNames, out newName);
            }

            return foundIt;
        }

        /// <summary>
        /// The new model goes through Add, so its name and metadata keys are adjusted before its id
        /// is returned.
        /// </summary>
        public Guid AddDefault() {
            LamaModel model = this.LmBase.NewLamaModel();
            this.Add(model);
            return model.Id;
        }

        [Helpers.Attributes.MustRefactor]
        public void AddMetaDataItem(MetaDataItem metaDataItem) {
            // Null items and items whose id is already in the schema are ignored, so a repeated
            // call has no effect.
            if (metaDataItem == null)
                return;
            MetaDataItem match = this.MetaDataItems
                                                            .Where(item => item.Id == metaDataItem.Id).FirstOrDefault();
            if (match != null)
                return;
            // MetaDataItems.Add may rename the item to keep schema names unique.
            this.MetaDataItems.Add(metaDataItem);

            if (_list is not null && _list.Count > 0) {
                // Dictionary.Add throws if a model already holds a value under this id.
                foreach (LamaModel model in _list)
                    model.MetaDataValues.Add(metaDataItem.Id, string.Empty);
            }
        }

        [Helpers.Attributes.MustRefactor]
        public void DeleteMetaDataItem(Guid itemId) {
            MetaDataItem match = this.MetaDataItems
                                                            .Where(item => item.Id == itemId).FirstOrDefault();
            // An id not in the schema leaves both the schema and the models unchanged.
            if (match == null)
                return;
            this.MetaDataItems.Remove(match);

            if (_list is not null && _list.Count > 0) {
                foreach (LamaModel model in _list)
                    model.MetaDataValues.Remove(itemId);
            }
        }
    }
}
