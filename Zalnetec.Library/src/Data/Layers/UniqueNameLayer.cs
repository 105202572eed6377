/*
 * A layer that keys unsaved items by name so that no two items share a name. AddMany rejects a
 * whole batch when any unsaved item clashes with an existing name or with another item in the
 * batch. Each item gets callbacks so that renames are checked against all items and the dictionary
 * key follows the new name. Items arriving through the database cache receive the same callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zalnetec.Library.Data.Layers
{

  /// <summary>
  /// Ein Layer mit eindeutiger Namensgebung
  /// </summary>
  public class UniqueNameLayer<T> : LayerBase<T> where T : LayerObject {
    protected Dictionary<string, T> items = new Dictionary<string, T>();

    public void RegisterUniqueNameEvents(T item){
      // Checks cached and layer items together; a count of zero means no item uses the name yet.
      item.IsNameUnique = newName => GetAllItems().Where(x => x.Name.Equals(newName)).Count() <= 0;
      item.RenamedIdNameObject = oldName => {
        // Only dictionary entries are re-keyed; for cached items Remove returns false and nothing
        // is added.
        if (items.Remove(oldName)) {
          items.Add(item.Name, item);
        }
      };
    }

    protected override void Handle_DatabaseCache_ItemsAdded(IReadOnlyCollection<T> items) {
      base.Handle_DatabaseCache_ItemsAdded(items);
      foreach (T item in items) {
        RegisterUniqueNameEvents(item);
      }
    }

    override protected IReadOnlyCollection<T> GetLayerItems() {
      return items.Values.ToList();
    }

    override protected void AddItem(T item) {
      items.Add(item.Name, item);
      RegisterUniqueNameEvents(item);
    }

    override protected bool RemoveItem(T item) {
      return items.Remove(item.Name);
    }

    override protected bool ExistsItem(T item) {
      return items.ContainsKey(item.Name);
    }

    public override int AddMany(IReadOnlyCollection<T> items) {
      StringBuilder sb = new StringBuilder();
      sb.AppendFormat("{0} können nicht hinzugefügt werden, da die folgenden {1} Namen besitzen die bereits vorhanden sind:\r\n", typeof(T).GetFriendlyName(true, true), typeof(T).GetFriendlyName(false, true));

      bool hasDuplicates = false;

      // Seeded with every existing name. Items with an Id are skipped here because Exists looks
      // them up in the cache. Example: existing "A" with a batch of "B", "B": the first "B" joins
      // the set, and the second is listed as a duplicate.
      HashSet<string> setItems = new HashSet<string>(All(true).Select(x => x.Name));
      foreach (T item in items.Where(x => x.HasId == false)) {
        if (setItems.Contains(item.Name)) {
          // Name ist bereits vorhanden, Element wird in der Fehlermeldung aufgeführt
          sb.AppendFormat("* {0}\r\n", item.Name);
          hasDuplicates = true;
        }
        else {
          setItems.Add(item.Name);
        }
      }
      // Throws before base.AddMany, so no item of the batch is added when any name clashes.
      if (hasDuplicates) {
        throw new DuplicateLayerItemException(sb.ToString());
      }
      return base.AddMany(items);
    }

    /// <summary>
    /// Überprüft ob es den Namen im Layer gibt
    /// </summary>
    /// <param name="name">Name</param>
    /// <returns>wenn der Namen existiert wird true ansonsten false zurückgegeben</returns>
    public override bool Exists(string name)
    {
      // Looks only at unsaved layer items, not at the database cache.
      return items.ContainsKey(name);
    }

  }
}
