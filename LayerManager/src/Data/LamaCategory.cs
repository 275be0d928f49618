/*
 * Keeps the named categories of a LamaData model and ties category changes to the extension tables
 * that model holds. LamaCategory pairs a name with a Guid. LamaCategoryList wraps a plain list,
 * passes added and renamed names through DataHelpers.CheckSingleNaming, and raises a preview event
 * before and a done event after each add, insert and remove. When LmData is set, removing a
 * category also removes its extension columns, and moving one re-sorts the extension columns of
 * every extension table to follow category order. LamaCategoryArgs carries the affected category
 * to event handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LayerManager.Helpers;

namespace LayerManager.Data
{
  public class LamaCategory
  {
    public LamaCategory(string name, Guid guid)
    {
      Name = name;
      Id = guid;
    }
    public LamaCategory(string name)
    {
      Name = name;
      Id = Guid.NewGuid();
    }
    public LamaCategory()
    {
      Name = "Categorie";
      Id = Guid.NewGuid();
    }

    #region Properties
    public string Name { get; set; }
    public Guid Id { get; set; }
    #endregion

    //-------------------------------------
    // METHODS
    //-------------------------------------

    #region Methods
    internal LamaCategory Copy(bool fullCopy)
    {
      // A full copy keeps the Id, so lookups by category Id still resolve; otherwise the copy gets
      // a fresh Guid and only the name carries over.
      if (fullCopy) return new LamaCategory(Name, Id);
      return new LamaCategory(Name);
    }
    #endregion
  }

  // LIST
  #region Category List

  public class LamaCategoryList : IList<LamaCategory>
  {
    //-------------------------------------
    // CONSTRCTURS
    //-------------------------------------

    #region Constructurs
    public LamaCategoryList() { }
    #endregion

    //-------------------------------------
    // FIELDS
    //-------------------------------------

    private IList<LamaCategory> _list = new List<LamaCategory>();

    //-------------------------------------
    // PROPERTIES
    //-------------------------------------

    #region Properties
    internal LamaData LmData { get; set; }
    #endregion

    //-------------------------------------
    // INDEXER
    //-------------------------------------

    #region IList wrapper

    public LamaCategory this[int index]
    {
      get => _list[index];
      set => _list[index] = value;
    }

    public int Count => _list.Count;

    public bool IsReadOnly => _list.IsReadOnly;

    /// <summary>
    /// The preview event fires before the name is adjusted, so its handlers see the name as given.
    /// The same args object, holding the same item, goes to the done event once the item is in the
    /// list.
    /// </summary>
    public void Add(LamaCategory item) 
    {
      LamaCategoryArgs args = new LamaCategoryArgs(item);
      OnPreviewAddLamaCategory(args);

      string name;
      // The name is checked against the names already in the list, and the item is renamed in
      // place to the returned name, so the caller's object changes too.
      CheckSingleNaming(item.Name, out name);
      item.Name = name;

      _list.Add(item);

      OnAddLamaCategory(args);
    }

    public void Clear() => _list.Clear();

    public bool Contains(LamaCategory item) => _list.Contains(item);

    public void CopyTo(LamaCategory[] array, int arrayIndex) => _list.CopyTo(array, arrayIndex);

    public int IndexOf(LamaCategory item) => _list.IndexOf(item);

    public void Insert(int index, LamaCategory item) 
    {
      LamaCategoryArgs args = new LamaCategoryArgs(item);

      OnPreviewAddLamaCategory(args);

      _list.Insert(index, item);

      OnAddLamaCategory(args);
    } 

    /// <summary>
    /// The category's extension columns are removed from every extension table and the done event
    /// fires whether or not the category was in the list; the return value only tells whether the
    /// list held it.
    /// </summary>
    public bool Remove(LamaCategory item) 
    {
      LamaCategoryArgs args = new LamaCategoryArgs(item);

      OnPreviewRemoveLamaCategory(args);

      bool success = _list.Remove(item);

      if (LmData != null)
      {
        foreach (var extTable in LmData.LamaTables.IExtensionTables())
          extTable.RemoveExtensionColumnsByCategory(item);
      }

      OnRemoveLamaCategory(args);

      return success;
    }

    /// <summary>
    /// An index at or past Count is ignored; otherwise the item goes through Remove so its events
    /// and extension-column cleanup run.
    /// </summary>
    public void RemoveAt(int index) 
    {
      if (_list.Count > index)
      {
        LamaCategory item = _list[index];
        Remove(item);
      }
    }

    /// <summary>
    /// Enumerates the inner list directly, so changing the list inside a foreach over it throws the
    /// usual collection-modified exception.
    /// </summary>
    public IEnumerator<LamaCategory> GetEnumerator()
    {
      foreach (LamaCategory category in _list)
      {
        yield return category;
      }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    #endregion

    //-------------------------------------
    // METHODS
    //-------------------------------------

    #region Methods

    public LamaCategory GetCategory(Guid categoryId)
    {
      // Returns the first match, or null when no category has this Id; the name overload behaves
      // the same way.
      return _list.Where(i => i.Id == categoryId).FirstOrDefault();
    }

    public LamaCategory GetCategory(string categoryName)
    {
      return _list.Where(i => i.Name == categoryName).FirstOrDefault();
    }

    public void RenameCategory(LamaCategory category, string newName)
    {
      int index = IndexOf(category);

      if (index >= 0 && index < Count)
      {
        string name;
        // The category's own current name is among the names checked, since it is still in the
        // list.
        CheckSingleNaming(newName, out name);
        _list[index].Name = name;
      }
    }

    /// <summary>
    /// Collects the names of all categories and takes the name DataHelpers.CheckSingleNaming gives
    /// back; with an empty list the name comes back unchanged and the result is false.
    /// </summary>
    internal bool CheckSingleNaming(string name, out string newName)
    {
      newName = name;

      bool isChange = false;

      if (_list != null && _list.Count > 0)
      {
        List<string> allNames = _list.Select(i => i.Name).ToList();

        isChange = DataHelpers.CheckSingleNaming(name, allNames, out newName);
      }

      return isChange;
    }

    private bool CheckSingleGuid(Guid guid, out Guid newGuid)
    {
      newGuid = guid;

      bool isChange = false;

      if (_list != null && _list.Count > 0)
      {
        LamaCategory lamaCategory = _list.Where(i => i.Id == guid).FirstOrDefault();

        if (lamaCategory != null)
        {
          newGuid = Guid.NewGuid();
          isChange = true;
        }
      }

      return isChange;
    }

    public Guid AddDefault()
    {
      LamaCategory category = new LamaCategory("Category");
      Add(category);
      return category.Id;
    }

    /// <summary>
    /// The item is removed before it is inserted, so newIndex counts positions in the shortened
    /// list: for [A, B, C], Move(0, 2) gives [B, C, A]. No add or remove events fire.
    /// </summary>
    internal void Move(int oldIndex, int newIndex)
    {
      LamaCategory movingItem = _list[oldIndex];
      _list.RemoveAt(oldIndex);
      _list.Insert(newIndex, movingItem);

      if (LmData != null)
      {
        foreach (var extTable in LmData.LamaTables.IExtensionTables())
          UpdateCategoryOrder(extTable);
      }
    }

    /// <summary>
    /// Lays the extension columns out in blocks by category, in list order, starting at the table's
    /// first extension column index. Example: with a start of 5, category A with 2 columns and B
    /// with 3 puts A at 5 and 6 and B at 7, 8 and 9; a category with no columns takes no slots.
    /// </summary>
    private void UpdateCategoryOrder(IExtensionTable extTable)
    {
      int index = extTable.GetFirstExtColIndex();

      foreach (LamaCategory category in _list)
      {
        List<ExtensionColumn> extCols = extTable.GetExtensionColumnsByCategory(category);

        if (extCols == null || extCols.Count == 0) continue;

        for (int i = 0; i < extCols.Count; i++)
        {
          LamaColumn col = extCols[i];
          if (col != null)
          {
            col.SetOrdinal(index + i);
          }
        }

        // Advances by the full count even where a column was null, so later blocks keep their
        // places.
        index += extCols.Count;
      }
    }

    /// <summary>
    /// Each copied category goes through Add, so its name is checked again against the copies
    /// already added. A full copy keeps the Ids and the same LmData; otherwise the Ids are new and
    /// LmData stays null until the caller sets it.
    /// </summary>
    internal LamaCategoryList Copy(bool fullCopy)
    {
      LamaCategoryList copyOfList = new LamaCategoryList();

      foreach (LamaCategory item in _list)
        copyOfList.Add(item.Copy(fullCopy));

      if (fullCopy)
        copyOfList.LmData = LmData;

      return copyOfList;
    }

    #endregion

    //-------------------------------------
    // EVENTS
    //-------------------------------------

    #region Events
    public event EventHandler<LamaCategoryArgs> PreviewAddLamaCategory;
    public event EventHandler<LamaCategoryArgs> AddLamaCategory;

    /// <summary>
    /// Preview events fire before the list changes and the others after; these methods never read
    /// the args back, so a handler cannot cancel the change.
    /// </summary>
    public event EventHandler<LamaCategoryArgs> PreviewRemoveLamaCategory;
    public event EventHandler<LamaCategoryArgs> RemoveLamaCategory;

    protected virtual void OnPreviewAddLamaCategory(LamaCategoryArgs e)
    {
      PreviewAddLamaCategory?.Invoke(this, e);
    }
    protected virtual void OnAddLamaCategory(LamaCategoryArgs e)
    {
      AddLamaCategory?.Invoke(this, e);
    }

    protected virtual void OnPreviewRemoveLamaCategory(LamaCategoryArgs e)
    {
      PreviewRemoveLamaCategory?.Invoke(this, e);
    }
    protected virtual void OnRemoveLamaCategory(LamaCategoryArgs e)
    {
      RemoveLamaCategory?.Invoke(this, e);
    }
    #endregion
  }

  public class LamaCategoryArgs : EventArgs
  {
    #region Properties
    public LamaCategory LmCategory { get; set; }
    #endregion

    public LamaCategoryArgs(LamaCategory lmCategory)
    {
      LmCategory = lmCategory;
    }
  }

  #endregion
}
