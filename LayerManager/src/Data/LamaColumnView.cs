/*
 * Stores the per-column settings of a view: the name of the column it refers to, visibility,
 * whether it takes part in reduction, a number function and two filter lists. The view tables
 * apply Filters1 before reducing and Filters2 after reducing. Both lists point back to this
 * object, so filters added to them take its column name.
 */
using LayerManager.Data.Views;
using System;

namespace LayerManager.Data
{
    public class LamaColumnView
    {
        public Guid Id { get; }
        public string RelatedLamaColumnName { get; internal set; }
        /// <summary>
        /// LamaView.Reduces is true as soon as any column view sets this flag; the view tables then
        /// run ReduceTable and Filters2.
        /// </summary>
        public bool ReducedBy { get; set; } = false;
        public bool IsVisible { get; set; } = true;
        public NumberFunctions NumberFunction { get; set; } = NumberFunctions.None;
        /// <summary>
        /// These are public fields rather than properties, so Copy and outside code can replace a
        /// whole list; a replacement list needs its LmColView set again.
        /// </summary>
        public ColumnViewFilterList Filters1 = new ColumnViewFilterList();
        public ColumnViewFilterList Filters2 = new ColumnViewFilterList();
        #region constructors
        public LamaColumnView(LamaColumn lamaColumn)
        {
            // Every constructor sets the owner of both lists before anything is added, because
            // ColumnViewFilterList.Add reads the owner's column name.
            Id = Guid.NewGuid();
            Filters1.LmColView = this;
            Filters2.LmColView = this;
            RelatedLamaColumnName = lamaColumn.LamaColumnName;
        }
        internal LamaColumnView(string columnName)
        {
            Id = Guid.NewGuid();
            Filters1.LmColView = this;
            Filters2.LmColView = this;
            RelatedLamaColumnName = columnName;
        }
        internal LamaColumnView(Guid colViewId, string columnName)
        {
            // Reuses the given id; a full Copy calls this overload so the copy keeps the same
            // identity.
            Id = colViewId;
            Filters1.LmColView = this;
            Filters2.LmColView = this;
            RelatedLamaColumnName = columnName;
        }
        #endregion
        /// <summary>
        /// Both filter lists are re-pointed at the new column view because their Copy keeps the
        /// old owner on a full copy.
        /// </summary>
        internal LamaColumnView Copy(bool fullCopy)
        {
            var newLmColView = fullCopy ? new LamaColumnView(Id, RelatedLamaColumnName) :
                new LamaColumnView(RelatedLamaColumnName);
            newLmColView.ReducedBy = ReducedBy;
            newLmColView.IsVisible = IsVisible;
            newLmColView.NumberFunction = NumberFunction;
            newLmColView.Filters1 = Filters1.Copy(fullCopy);
            newLmColView.Filters2 = Filters2.Copy(fullCopy);
            newLmColView.Filters1.LmColView = newLmColView;
            newLmColView.Filters2.LmColView = newLmColView;
            return newLmColView;
        }

        internal void SetNumberFunction(string functionName)
        {
            // Matches the exact enum name, e.g. "Sum"; text that matches no name leaves
            // NumberFunction unchanged.
            if (functionName == NumberFunctions.None.ToString()) NumberFunction = NumberFunctions.None;
            if (functionName == NumberFunctions.Sum.ToString()) NumberFunction = NumberFunctions.Sum;
            if (functionName == NumberFunctions.Average.ToString()) NumberFunction = NumberFunctions.Average;
            if (functionName == NumberFunctions.Min.ToString()) NumberFunction = NumberFunctions.Min;
            if (functionName == NumberFunctions.Max.ToString()) NumberFunction = NumberFunctions.Max;
        }
    }
}
