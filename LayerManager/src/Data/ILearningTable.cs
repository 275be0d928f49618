/*
 * Internal contract for listing a table's learning columns and finding one by id or name.
 */
using LayerManager.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace LayerManager.Data {
    internal interface ILearningTable {
        List<LearningColumn> GetLearningColumns();
        LearningColumn GetLearningColumn(Guid columnId);
        LearningColumn GetLearningColumn(string columnName);
    }
}
