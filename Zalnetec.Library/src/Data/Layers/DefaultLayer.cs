using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalnetec.Library.Data.Layers {
  /// <summary>
  /// Ein Layer mit nicht eindeutiger Namensgebung
  /// </summary>
  public class DefaultLayer<T> : LayerBase<T> where T : LayerObject
  {
    /// <summary>
    /// HashSet uses object equality, so several items with the same name can coexist here.
    /// </summary>
    private HashSet<T> items = new HashSet<T>();

    override protected IReadOnlyCollection<T> GetLayerItems() {
      return items.ToList();
    }

    override protected void AddItem(T item) {
      items.Add(item);
    }

    override protected bool RemoveItem(T item) {
      return items.Remove(item);
    }

    override protected bool ExistsItem(T item) {
      return items.Contains(item);
    }

    /// <summary>
    /// Überprüft ob es im Layer den Namen gibt
    /// </summary>
    /// <param name="name">Name</param>
    /// <returns>wenn der Namen existiert wird true ansonsten false zurückgegeben</returns>
    public override bool Exists(string name)
    {
      // Searches only unsaved items in the layer storage, not the database cache. string.Equals is
      // ordinal and case-sensitive.
      foreach (T t in items)
      {
        if (t.Name.Equals(name))
        {
          return true;
        }
      }

      return false;
    }

  }
}
