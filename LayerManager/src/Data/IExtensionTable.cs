/*
 * Contract extended by class and leaf tables: the index of the first extension column, lookups of
 * all columns, by category, name or id, and removal by name or category.
 */
using System;
using System.Collections.Generic;

namespace LayerManager.Data {
    public interface IExtensionTable {
        int GetFirstExtColIndex();

        List<ExtensionColumn> GetExtensionColumns();
        List<ExtensionColumn> GetExtensionColumnsByCategory(LamaCategory category);
        List<ExtensionColumn> GetExtensionColumnsByCategory(Guid categoryID);

        ExtensionColumn GetExtensionColumn(string columnName);
        ExtensionColumn GetExtensionColumn(Guid columnID);

        void RemoveExtensionColumnByName(string columnName);
        void RemoveExtensionColumnsByCategory(Guid categoryID);
        void RemoveExtensionColumnsByCategory(LamaCategory category);
    }
}
