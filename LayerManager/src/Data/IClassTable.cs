/*
 * Contract for an extension table whose class columns relate to another LamaTable under a
 * category. Columns can be added directly or built from a related table and category. They can be
 * looked up by category or by related table, given as object, id or name, and removed by table id
 * or name.
 */
using LayerManager.Base;
using System;
using System.Collections.Generic;

namespace LayerManager.Data
{
    public interface IClassTable : IExtensionTable
    {
        void AddColumn(ClassColumn col);
        void AddClassColumn(LamaTable relatedTable, Guid categoryID, bool isMultiple);
        void AddClassColumn(LamaTable relatedTable, LamaCategory category, bool isMultiple);

        List<ClassColumn> GetClassColumns();
        List<ClassColumn> GetClassColumnsByCategory(LamaCategory category);
        List<ClassColumn> GetClassColumnsByCategory(Guid categoryID);

        ClassColumn GetClassColumnByTable(LamaTable lmTable);
        ClassColumn GetClassColumnByTable(Guid lmTableId);
        ClassColumn GetClassColumnByTable(string tableName);

        void RemoveClassColumnByTableID(Guid tableID);
        void RemoveClassColumnByTableName(string tableName);
        void RemoveClassRow(LamaRow row);
    }
}
