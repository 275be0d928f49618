using System;
using System.Collections.Generic;
using LayerManager.Data;

namespace LayerManagerUI.Views.AddSetWindows
{
    /// <summary>
    /// A category as ManageColumns edits it: its name, its id and the columns of the edited table
    /// that sit in it. OK writes it back to the shared LamaCategory with the same id, or adds one.
    /// </summary>
    public class CategoryItem
    {
        // 1. Fields
        public string Name { get; set; }
        public Guid CategoryID { get; }
        public List<ColumnItem> ColumnItems { get; } = new List<ColumnItem>();

        // 2. Constructor
        /// <summary>
        /// A new category, named and given a new id as a new LamaCategory is; ManageColumns makes
        /// its name unique.
        /// </summary>
        public CategoryItem() : this(new LamaCategory()) { }

        public CategoryItem(LamaCategory category)
        {
            Name = category.Name;
            CategoryID = category.Id;
        }
    }
}
