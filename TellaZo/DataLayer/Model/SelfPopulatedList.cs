/*
 * Keeps a de-duplicated set of drop-down values twice: in a dictionary for lookup and in an
 * ObservableCollection for binding. Both constructors load SelfPopList rows through Add and then
 * mark every loaded entry as saved. As a result, ItemsToSave and HasNewItems report only values
 * added afterwards, and SetAllSaved clears that state again.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TellaZo.DataLayer.Model
{
  public class SelfPopulatedList
  {
    /// <summary>
    /// Follows the order of ObservableList; Items below reads from the dictionary instead.
    /// </summary>
    public List<string> List => ObservableList.Select(s => s.DropDownValue).ToList();
    private readonly Dictionary<string,SelfPopulatedListItem> _dictionary = new Dictionary<string, SelfPopulatedListItem>();
    public ObservableCollection<SelfPopulatedListItem> ObservableList { get; } = new ObservableCollection<SelfPopulatedListItem>();

    public SelfPopulatedList() {}
    public SelfPopulatedList(IEnumerable<SelfPopList> dbList)
    {
      foreach (var e in dbList)
        Add(e.ColumnName, e.DropDownValue);

      foreach (var l in _dictionary.Values)
        l.IsSaved = true;
    }

    public SelfPopulatedList(IEnumerable<SelfPopList> all, string columnName)
    {
      foreach (var i in all.Where(s => s.ColumnName == columnName))
        Add(i.ColumnName, i.DropDownValue);

      foreach (var p in _dictionary.Values)
        p.IsSaved = true;
    }

    public IList<string> Items => _dictionary.Select(v => v.Value.DropDownValue).ToList();

    /// <summary>
    /// Builds new SelfPopList rows for unsaved entries only, leaving SelfPopId at its default.
    /// </summary>
    public IList<SelfPopList> ItemsToSave =>
      _dictionary.Where(v => !v.Value.IsSaved).Select(v => new SelfPopList
      {
        ColumnName = v.Value.ColumnName,
        DropDownValue = v.Value.DropDownValue
      }).ToList();

    public bool HasNewItems => ItemsToSave.Any();
    public bool IsEmpty => !ObservableList.Any();

    public void Add(string columnName, string value)
    {
      if (string.IsNullOrEmpty(value))
        return;

      var itemToAdd = new SelfPopulatedListItem(columnName, value);
      // A duplicate key is ignored silently and the first entry is kept; null or empty values
      // never reach this point.
      if (_dictionary.ContainsKey(itemToAdd.Key))
        return;
      _dictionary.Add(itemToAdd.Key, itemToAdd);
      ObservableList.Add(itemToAdd);
    }

    public void SetAllSaved()
    {
      foreach (var kvp in _dictionary)
        kvp.Value.IsSaved = true;
    }
  }
}
