/*
 * Keeps the projects of one model in order and owns the metadata schema they share. Add and Insert
 * make a project's name unique within the list, fill an empty value for each schema item it lacks
 * and point it at this list's model. AddMetaDataItem and DeleteMetaDataItem carry schema changes
 * into every project's values, so stored projects keep one value per schema item.
 */
using LayerManager.Helpers;
using static LayerManager.Helpers.Attributes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LayerManager.Base
{
    /// <summary>
    /// ProjectList for one given Model
    /// </summary>
    public class LamaProjectList : IMetaData, IList<LamaProject> {
        /// <summary>
        /// Assigned to each project passed to Add or Insert, linking it back to the model that owns
        /// this list.
        /// </summary>
        internal LamaModel LmModel;
        private IList<LamaProject> _list = new List<LamaProject>();
        public MetaDataItemList MetaDataItems {
            get;
            set;
        } = new MetaDataItemList();

        public LamaProjectList(LamaModel lmModel) {
            LmModel = lmModel;
        }
        /// <summary>
        /// Replacing an entry here skips the naming, metadata and model steps of Add.
        /// </summary>
        public LamaProject this[int index] {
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

        public void Add(LamaProject item) {
            // Only the adjusted name is used; the result is ignored.
            CheckSingleNaming(item.Name, out var newName);
            item.Name = newName;
            // A value already present for a schema item is kept; missing ones start empty.
            foreach (MetaDataItem metaDataItem in this.MetaDataItems) {
                if (!item.MetaDataValues.Keys.Contains(metaDataItem.Id))
                    item.MetaDataValues.Add(metaDataItem.Id, string.Empty);
            }
            item.LmModel = this.LmModel;
            _list.Add(item);
        }

        public void Clear() {
            _list.Clear();
        }

        public bool Contains(LamaProject item) {
            return _list.Contains(item);
        }

        public void CopyTo(LamaProject[] array, int arrayIndex) {
            _list.CopyTo(array, arrayIndex);
        }

        public int IndexOf(LamaProject item) {
            return _list.IndexOf(item);
        }

        public void Insert(int index, LamaProject item) {
            CheckSingleNaming(item.Name, out var newName);
            item.Name = newName;
            foreach (MetaDataItem metaDataItem in this.MetaDataItems) {
                if (!item.MetaDataValues.Keys.Contains(metaDataItem.Id))
                    item.MetaDataValues.Add(metaDataItem.Id, string.Empty);
            }
            item.LmModel = this.LmModel;

            _list.Insert(index, item);
        }

        public bool Remove(LamaProject item) {
            return _list.Remove(item);
        }

        public void RemoveAt(int index) {
            _list.RemoveAt(index);
        }

        public IEnumerator<LamaProject> GetEnumerator() {
            
            // Enumerates the inner list lazily, so changing the list mid-loop makes the next step
            // throw InvalidOperationException.
            foreach(LamaProject p in _list)
                yield return p;
        }
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public LamaProject GetProject(Guid projectId) {
            // Returns the first match, or null; the name lookup likewise returns only the first
            // project with that name.
            return this._list.Where(i => i.Id == projectId).FirstOrDefault();
        }

        public LamaProject GetProject(string projectName) {
            return this._list.Where(i => i.Name == projectName).FirstOrDefault();
        }

        // custom
        internal void RenameProject(LamaProject project, string newName) {
            // Skips projects not in this list and unchanged names. A new name is made unique
            // against all current names, including the project's own old name.
            int idx = this.IndexOf(project);
            if (idx >= 0 && idx < Count && _list[idx].Name != newName) {
                CheckSingleNaming(newName, out string actualName);
                _list[idx].Name = actualName;
            }
        }

        /// <summary>
        /// Delegates to DataHelpers.CheckSingleNaming with all current names and passes its name
        /// and result through. For an empty list the name comes back unchanged, with false.
        /// </summary>
        private bool CheckSingleNaming(string name, out string newName) {

            // normal case
            newName = name;

            bool foundIt = false;
            if (this._list is not null && _list.Count > 0) {
                var existingNames = this._list.Select(i => i.Name).ToList();
                foundIt = DataHelpers.CheckSingleNaming(name, existingNames, out newName);
            }

            return foundIt;
        }

        public Guid AddDefault() {
            // The model builds the project from its own data, named Project. Add then settles that
            // name against existing ones and fills the metadata keys.
            var project = this.LmModel.NewLamaProject();
            this.Add(project);
            return project.Id;
        }

        [MustRefactor]
        public void AddMetaDataItem(MetaDataItem metaDataItem) {
            // Null items and ids already in the schema are ignored.
            if (metaDataItem == null)
                return;
            MetaDataItem match = this.MetaDataItems
                                                            .Where(item => item.Id == metaDataItem.Id).FirstOrDefault();
            if (match != null)
                return;
            this.MetaDataItems.Add(metaDataItem);

            if (_list is not null && _list.Count > 0) {
                // Dictionary.Add throws if a project already holds a value under this id.
                foreach (LamaProject project in this._list)
                    project.MetaDataValues.Add(metaDataItem.Id, string.Empty);
            }
        }

        [MustRefactor]
        public void DeleteMetaDataItem(Guid itemId) {
            MetaDataItem match = this.MetaDataItems
                                                            .Where(item => item.Id == itemId).FirstOrDefault();
            // Unknown ids change nothing. Otherwise the schema entry and each project's value
            // under the id are removed, and projects lacking the key are passed over without
            // error.
            if (match == null)
                return;
            this.MetaDataItems.Remove(match);
            if (_list is not null && _list.Count > 0) {
                foreach (LamaProject p in _list)
                    p.MetaDataValues.Remove(itemId);
            }
        }
    }
}
