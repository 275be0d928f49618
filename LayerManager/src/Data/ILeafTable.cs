/*
 * Contract for an extension table of leaf columns, each built from a name, value type, category id
 * and multiple flag. Columns are found by category, name or id, and removed by name.
 */
using LayerManager.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace LayerManager.Data {
    public interface ILeafTable : IExtensionTable {
        void AddColumn(LeafColumn col);
        void AddLeafColumn(string name, Type dataType, Guid categoryID, bool isMultiple);

        List<LeafColumn> GetLeafColumns();
        List<LeafColumn> GetLeafColumnsByCategory(LamaCategory category);
        List<LeafColumn> GetLeafColumnsByCategory(Guid categoryId);

        LeafColumn GetLeafColumn(string columnName);
        LeafColumn GetLeafColumn(Guid columnID);

        void RemoveLeafColumnByName(string columnName);
    }
}
