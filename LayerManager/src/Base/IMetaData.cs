/*
 * Contract for owners of a metadata item schema that can add or remove items.
 */
using System;

namespace LayerManager.Base
{
    public interface IMetaData {
        MetaDataItemList MetaDataItems { get; set; }

        void AddMetaDataItem(MetaDataItem metaDataItem);
        void DeleteMetaDataItem(Guid itemId);
    }
}
