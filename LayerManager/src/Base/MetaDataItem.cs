/*
 * Describes one metadata field by name, content and type; the public constructors create a new
 * Guid, while the internal one takes an existing id so an item can be rebuilt under the key its
 * value is stored by.
 */
using System;

namespace LayerManager.Base
{
    public class MetaDataItem
    {
        /// <summary>
        /// Readonly, so the id cannot change after construction; LamaBase keys each item's value by
        /// it.
        /// </summary>
        public readonly Guid Id;
        public string Name { get; set; }
        public string MetaData { get; set; }
        public MetaDataTypeEnum MetaDataType { get; set; }
        public MetaDataItem()
        {
            Name = string.Empty;
            MetaData = string.Empty;
            MetaDataType = MetaDataTypeEnum.SingleLine;
            Id = Guid.NewGuid();
        }
        public MetaDataItem(string name, string metaData, MetaDataTypeEnum metaDataType)
        {
            Name = name;
            MetaData = metaData;
            MetaDataType = metaDataType;
            Id = Guid.NewGuid();
        }
        internal MetaDataItem(Guid id, string name, string metaData, MetaDataTypeEnum metaDataType)
        {
            Id = id;
            Name = name;
            MetaData = metaData;
            MetaDataType = metaDataType;
        }
    }
}
