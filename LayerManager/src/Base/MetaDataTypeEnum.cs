/*
 * Kinds of metadata item value: single-line or multi-line text.
 */
namespace LayerManager.Base
{
    public enum MetaDataTypeEnum {
        SingleLine,
        MultiLine
    }
}
