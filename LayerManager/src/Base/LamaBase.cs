/*
 * Holds the root of a model tree: a list of models, each with its own projects, plus metadata item
 * definitions and one text value per item, keyed by the item's id. The lookups walk the models and
 * their projects by Guid and return null when nothing matches. AddMetaDataItem and
 * DeleteMetaDataItem change MetaDataItems and MetaDataValues together, so each item added through
 * them has exactly one value slot.
 */
using LayerManager.Data;
using static LayerManager.Helpers.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LayerManager.Base
{
    public class LamaBase : IMetaData
    {
        public Guid Id { get; set; }
        public LamaModelList Models { get; }
        public MetaDataItemList MetaDataItems { get; set; } = new MetaDataItemList();
        public Dictionary<Guid, string> MetaDataValues { get; set; } = new Dictionary<Guid, string>();
        internal LamaBase()
        {
            Id = Guid.NewGuid();
            // The model list gets this base as its owner at construction; Models has no setter and
            // is never replaced afterwards.
            Models = new LamaModelList(this);
        }
        public LamaModel GetModel(Guid modelId)
        {
            return Models?.Where(p => p.Id == modelId).FirstOrDefault();
        }
        public LamaProject GetProject(Guid projectId)
        {
            if (Models == null || Models.Count == 0) return null;
            // Models are searched in list order, so if two models hold a project with the same id,
            // the one in the earlier model is returned.
            foreach (var lmModel in Models)
            {
                var project = lmModel.Projects?.Where(p => p.Id == projectId).FirstOrDefault();
                if (project != null) return project;
            }
            return null;
        }
        public LamaProject GetProject(Guid modelId, Guid projectId)
        {
            var lmModel = GetModel(modelId);
            if (lmModel == null || lmModel.Projects == null) return null;
            return lmModel.Projects.Where(p => p.Id == projectId).FirstOrDefault();
        }

        [MustRefactor]
        public void AddMetaDataItem(MetaDataItem metaDataItem)
        {
            if (metaDataItem == null) return;
            // A repeated id returns before MetaDataValues.Add runs, because Dictionary.Add throws
            // on a key that is already present.
            var existingItem = MetaDataItems.Where
                (item => item.Id == metaDataItem.Id).FirstOrDefault();
            if (existingItem != null) return;

            MetaDataItems.Add(metaDataItem);
            MetaDataValues.Add(metaDataItem.Id, string.Empty);
        }

        [MustRefactor]
        public void DeleteMetaDataItem(Guid itemId)
        {
            var existingItem = MetaDataItems.Where
                (item => item.Id == itemId).FirstOrDefault();
            if (existingItem == null) return;

            MetaDataItems.Remove(existingItem);
            MetaDataValues.Remove(itemId);
        }
        public LamaModel NewLamaModel()
        {
            // The new model points back to this base and gets data with a fresh id, but it is not
            // added to Models; the caller has to add it.
            var newModel = new LamaModel("Model");
            newModel.LmBase = this;
            newModel.ModelData = new LamaData(Guid.NewGuid());
            return newModel;
        }
    }
}
