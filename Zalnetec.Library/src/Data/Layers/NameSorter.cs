/*
 * Orders layer objects by Name using string.CompareTo. The parameterless constructor leaves
 * SortDirection at its zero value, which is Ascending.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Zalnetec.Library.Data.Layers {
	public class NameSorter<T> : IComparer<T> where T : LayerObject {
    public NameSorter() { }

    public NameSorter(ListSortDirection sortDirection) {
      SortDirection = sortDirection;
    }

    public ListSortDirection SortDirection { get; set; }

    public List<T> SortByName(IEnumerable<T> items) {
      // Sorts a copy, so the caller's sequence keeps its order.
      List<T> result = new List<T>(items);
      result.Sort(this);
      return result;
    }

    public int Compare(T x, T y)
    {
      if (SortDirection == ListSortDirection.Ascending)
      {
        return x.Name.CompareTo(y.Name);
      }
      else
      {
        return y.Name.CompareTo(x.Name);
      }
    }
  }
}
