/*
 * Builds view tables from a LamaTable through a LamaView. Subclasses implement Init and name their
 * kind through GetViewTableEnum, and they inherit two in-place reductions of the rows. ReduceTable
 * merges rows whose ReducedBy columns hold equal text into the first such row, aggregates the
 * remaining columns according to their column views, and then deletes the merged rows. FilterTable
 * keeps only the rows selected by a DataTable filter expression, or only the rest when inverse is
 * set, and briefly adds numeric helper columns so the expression can compare number columns as
 * numbers. Both keep the relative order of surviving rows.
 */
using LayerManager.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LayerManager.Data
{
    public abstract class ViewTable : AbstractTable
    {
        /// <summary>
        /// The LamaTable
        /// </summary>
        public abstract void Init(LamaTable lmTable, LamaView lmView);

        internal abstract ViewTableEnum GetViewTableEnum();

        /// <summary>
        /// Both source IDs start as Guid.Empty and are only read here; subclasses set the protected
        /// fields.
        /// </summary>
        public Guid SourceLamaTableId => _sourceLamaTableId;
        public Guid SourceLamaViewId => _sourceLamaViewId;

        /// <summary>
        /// Meta data for the source LamaTable, to reduce performance load on a further request 
        /// </summary>
        protected Guid _sourceLamaTableId = Guid.Empty;

        /// <summary>
        /// Meta data for the source LamaView, to reduce performance load on a further request 
        /// </summary>
        protected Guid _sourceLamaViewId = Guid.Empty;

        /// <summary>
        /// Each remaining row is compared with every later row, so the work grows with the square
        /// of the row count. Nothing happens when there are no rows, no column views or no
        /// ReducedBy column.
        /// </summary>
        protected void ReduceTable(LamaView lmView)
        {
            if (Rows.Count == 0)
                return;

            if (lmView == null || lmView.LamaColumnViews.Count == 0)
                return;

            List<LamaColumn> groupByColumns = new List<LamaColumn>();
            List<LamaColumn> rowByRowColumns = new List<LamaColumn>();
            foreach (LamaColumnView colView in lmView.LamaColumnViews)
            {
                // Each column view is sorted by ReducedBy: those columns define a group, and all
                // other columns are aggregated into the group's first row.
                LamaColumn lmCol = GetLamaColumn(colView.RelatedLamaColumnName);

                if (colView.ReducedBy)
                {
                    groupByColumns.Add(lmCol);
                }
                else
                {
                    rowByRowColumns.Add(lmCol);
                }
            }

            if (groupByColumns.Count == 0)
                return;

            List<int> mergedRowIndexes = new List<int>();
            // Equal text is transitive, so a row merged into one group never matches a later
            // unmerged row, and each row belongs to at most one group.
            for (int i = 0; i < Rows.Count; i++)
            {
                if (mergedRowIndexes.Contains(i))
                    continue;

                DataRow row = Rows[i];
                List<DataRow> rowsToRemove = new List<DataRow>();
                if (i < Rows.Count - 1)
                {
                    for (int j = i + 1; j < Rows.Count; j++)
                    {
                        DataRow otherRow = Rows[j];
                        bool compareIsMatch = true;
                        foreach (DataColumn compareCol in groupByColumns)
                        {
                            // Comparison is by ToString text, so values of different types match
                            // whenever their text matches.
                            if (row[compareCol].ToString() != otherRow[compareCol].ToString())
                            {
                                compareIsMatch = false;
                                break;
                            }
                        }
                        if (compareIsMatch)
                        {
                            rowsToRemove.Add(otherRow);
                            // Indexes are recorded so the outer loop skips merged rows and so they
                            // can be removed after all groups are built.
                            mergedRowIndexes.Add(j);
                        }
                    }
                }

                // Only LamaColumns are aggregated. A ReducedBy column keeps the first row's value,
                // which all rows of the group share as text.
                foreach (DataColumn col in rowByRowColumns)
                {
                    if (col is LamaColumn lmCol)
                    {

                        if (lmCol.LamaDataType == typeof(double))
                        {
                            // A multiple extension column gets the text "multiple" instead of any
                            // aggregate.
                            if (col is ExtensionColumn ext && ext.IsMultiple)
                            {
                                row[col] = "multiple";
                            }
                            else
                            {
                                // Get the ColView
                                LamaColumnView lmColView = lmView.LamaColumnViews.GetColumnView(lmCol.LamaColumnName);
                                // A column with no view keeps the first row's value as it was, and
                                // continue moves on to the next column.
                                if (lmColView == null)
                                {
                                    continue;
                                }
                                else
                                {
                                    // Number is no calc Function
                                    if (lmColView.NumberFunction == NumberFunctions.None)
                                    {
                                        // With no function, all rows of the group are compared; one
                                        // distinct value is kept, more than one gives "varies".
                                        List<string> groupValues = rowsToRemove.Prepend(row).Select(r => DataHelpers.ConvertToString(r[lmCol])).ToList();
                                        IEnumerable<string> distinctValues = groupValues.Distinct();

                                        if (distinctValues.Count() > 1)
                                            row[col] = "varies";

                                        if (distinctValues.Count() == 1)
                                            row[col] = groupValues[0];
                                    }

                                    // Number is sum or average
                                    if (lmColView.NumberFunction == NumberFunctions.Sum || lmColView.NumberFunction == NumberFunctions.Average)
                                    {
                                        // Example: a group with values 2, 4 and 9 gives Sum 15 and
                                        // Average 15 / 3 = 5.
                                        double val = (double)DataHelpers.ConvertTo(row[col], typeof(double));
                                        foreach (DataRow mergedRow in rowsToRemove)
                                        {
                                            val += (double)DataHelpers.ConvertTo(mergedRow[col], typeof(double));
                                        }

                                        if (lmColView.NumberFunction == NumberFunctions.Average)
                                        {
                                            // The count includes the kept row itself, hence the +
                                            // 1.
                                            double count = rowsToRemove.Count() + 1;
                                            val = val / count;
                                        }
                                        // Sum and Average write the text form from
                                        // ConvertToDataTableString back into the column, replacing
                                        // the first row's original value.
                                        row[col] = DataHelpers.ConvertToDataTableString(val);
                                    }

                                    // Number is min or max
                                    if (lmColView.NumberFunction == NumberFunctions.Min || lmColView.NumberFunction == NumberFunctions.Max)
                                    {
                                        // The first row's value starts the list, so a group of one
                                        // yields its own value, reformatted.
                                        List<double> groupValues = new List<double>() { (double)DataHelpers.ConvertTo(row[col], typeof(double)) };
                                        foreach (DataRow mergedRow in rowsToRemove)
                                        {
                                            groupValues.Add((double)DataHelpers.ConvertTo(mergedRow[col], typeof(double)));
                                        }

                                        double val = 0;
                                        if (lmColView.NumberFunction == NumberFunctions.Min)
                                            val = groupValues.Min();
                                        if (lmColView.NumberFunction == NumberFunctions.Max)
                                            val = groupValues.Max();

                                        row[col] = DataHelpers.ConvertToDataTableString(val);
                                    }
                                }
                            }
                        }

                        // Integer columns follow the same rules as double columns, except that
                        // averaging truncates.
                        if (lmCol.LamaDataType == typeof(int))
                        {
                            if (col is ExtensionColumn ext && ext.IsMultiple)
                            {
                                row[col] = "multiple";
                            }
                            else
                            {
                                // Get the ColView
                                LamaColumnView lmColView = lmView.LamaColumnViews.GetColumnView(lmCol.LamaColumnName);
                                if (lmColView == null)
                                {
                                    continue;
                                }
                                else
                                {
                                    // Number is no calc Function
                                    if (lmColView.NumberFunction == NumberFunctions.None)
                                    {
                                        List<string> groupValues = rowsToRemove.Prepend(row).Select(r => DataHelpers.ConvertToString(r[lmCol])).ToList();
                                        IEnumerable<string> distinctValues = groupValues.Distinct();

                                        if (distinctValues.Count() > 1)
                                            row[col] = "varies";

                                        if (distinctValues.Count() == 1)
                                        {
                                            row[col] = groupValues[0];
                                        }
                                    }

                                    // Number is sum or average
                                    if (lmColView.NumberFunction == NumberFunctions.Sum || lmColView.NumberFunction == NumberFunctions.Average)
                                    {
                                        int val = (int)DataHelpers.ConvertTo(row[col], typeof(int));
                                        foreach (DataRow mergedRow in rowsToRemove)
                                        {
                                            val += (int)DataHelpers.ConvertTo(mergedRow[col], typeof(int));
                                        }

                                        if (lmColView.NumberFunction == NumberFunctions.Average)
                                        {
                                            // Integer division truncates: the values 1 and 2
                                            // average to 3 / 2 = 1.
                                            int count = rowsToRemove.Count() + 1;
                                            val = val / count;
                                        }

                                        row[col] = DataHelpers.ConvertToDataTableString(val);
                                    }

                                    // Number is min or max
                                    if (lmColView.NumberFunction == NumberFunctions.Min || lmColView.NumberFunction == NumberFunctions.Max)
                                    {
                                        List<int> groupValues = new List<int>() { (int)DataHelpers.ConvertTo(row[col], typeof(int)) };
                                        foreach (DataRow mergedRow in rowsToRemove)
                                        {
                                            groupValues.Add((int)DataHelpers.ConvertTo(mergedRow[col], typeof(int)));
                                        }

                                        int val = 0;
                                        if (lmColView.NumberFunction == NumberFunctions.Min)
                                            val = groupValues.Min();
                                        if (lmColView.NumberFunction == NumberFunctions.Max)
                                            val = groupValues.Max();

                                        row[col] = DataHelpers.ConvertToDataTableString(val);
                                    }
                                }
                            }
                        }

                        // Text columns use the same rule: one distinct value among the group's rows
                        // is kept, more than one gives "varies".
                        if (lmCol.LamaDataType == typeof(string))
                        {
                            List<string> groupValues = rowsToRemove.Prepend(row).Select(r => DataHelpers.ConvertToString(r[lmCol])).ToList();
                            IEnumerable<string> distinctValues = groupValues.Distinct();

                            if (distinctValues.Count() > 1)
                                row[col] = "varies";

                            if (distinctValues.Count() == 1)
                                row[col] = groupValues[0];
                        }

                        // When the object ID column is aggregated, each kept row, merged or alone,
                        // gets a fresh GUID and no longer carries a source row's object ID.
                        if (col is ObjectIDColumn objCol && lmCol.LamaDataType == typeof(Guid))
                            row[col] = Guid.NewGuid();
                    }
                }
            }
            
            // Removing from the highest index down keeps the lower indexes valid; for example,
            // removing index 1 first would shift the row at index 3 to index 2.
            mergedRowIndexes.Sort();
            mergedRowIndexes.Reverse();
            foreach (int rowIndex in mergedRowIndexes)
                Rows.RemoveAt(rowIndex);
        }
        /// <summary>
        /// The FilterTable1 and FilterTable2 variants differ only in which of the view's two filter
        /// expressions is built from the current LamaColumns; the overloads without inverse keep
        /// the matching rows.
        /// </summary>
        protected void FilterTable1(LamaView lmView) => FilterTable(lmView.GetFilterExpression1(GetLamaColumns()), false);
        protected void FilterTable2(LamaView lmView) => FilterTable(lmView.GetFilterExpression2(GetLamaColumns()), false);
        protected void FilterTable1(LamaView lmView, bool inverse) => FilterTable(lmView.GetFilterExpression1(GetLamaColumns()), inverse);
        protected void FilterTable2(LamaView lmView, bool inverse) => FilterTable(lmView.GetFilterExpression2(GetLamaColumns()), inverse);
        protected void FilterTable(string filterExpression, bool inverse)
        {
            // An empty or whitespace expression leaves every row in place.
            if (string.IsNullOrWhiteSpace(filterExpression))
                return;

            // The number columns that the expression compares are read as numbers into "#Name"
            // columns, where text that is no number stays empty, for ColumnViewFilter.
            var numberColumns = GetLamaColumns().Where(c => (c.LamaDataType == typeof(int) || c.LamaDataType == typeof(double)) && filterExpression.Contains("[#" + c.ColumnName + "]")).Select(c => (c, Columns.Add("#" + c.ColumnName, typeof(double)))).ToList();
            // Every row is filled before Select so that the expression sees each row's number.
            foreach (DataRow row in Rows)
                foreach (var (text, number) in numberColumns)
                    row[number] = double.TryParse(DataHelpers.ConvertToString(row[text]), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : DBNull.Value;
            // Select evaluates the expression against the table, so the helper columns must exist
            // until this call returns.
            DataRow[] matchingRows = Select(filterExpression);
            // The helper columns are removed right after selection, which leaves the table's
            // column set as it was before the call.
            numberColumns.ForEach(c => Columns.Remove(c.Item2));
            // Walking backwards keeps the unvisited indexes stable while rows are removed.
            for (int i = Rows.Count - 1; i >= 0; i--)
            {
                // A row survives when its presence in matchingRows differs from inverse: with
                // inverse false only matches remain, and with inverse true only non-matches
                // remain.
                bool isMatching = inverse;
                foreach (DataRow matchRow in matchingRows)
                {
                    if (Rows[i] == matchRow)
                    {
                        isMatching = !inverse;
                        break;
                    }
                }
                if (!isMatching)
                    Rows.RemoveAt(i);
            }
        }
    }
}
