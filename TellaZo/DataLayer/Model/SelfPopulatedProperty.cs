/*
 * Pairs a SelfPopulatedList with the currently selected item, both set through SetProperty.
 */
using System.Collections.Generic;
using System.Linq;

namespace TellaZo.DataLayer.Model
{
  public class SelfPopulatedProperty : NotifiedEntityBase
  {
    private SelfPopulatedList _list = new SelfPopulatedList();
    private SelfPopulatedListItem _item;

    public SelfPopulatedList List { get => _list; set => SetProperty(ref _list, value); }
    public SelfPopulatedListItem Item { get => _item; set => SetProperty(ref _item, value); }

    public void Load(IEnumerable<SelfPopList> allValues, string value, string columnName)
    {
      // Builds the list only from rows whose ColumnName matches, all marked saved; Item becomes
      // the first entry equal to value, or null if none matches.
      List = new SelfPopulatedList(allValues.Where(l => l.ColumnName == columnName));
      Item = List.ObservableList.FirstOrDefault(t => t.DropDownValue == value);
    }

    public SelfPopList GetItemToSave(string currentValue, string columnName)
    {
      if (currentValue == null || columnName == null)
        return null;

      // Returns a new row only when currentValue is missing from the list, for example "Oak"
      // against ["Ash"]; otherwise it returns null.
      return List.ObservableList.All(i => i.DropDownValue != currentValue)
        ? new SelfPopList { ColumnName = columnName, DropDownValue = currentValue }
        : null;
    }
  }
}
