/*
 * Uses reflection to set one public property, named by a string, to the same value on each given
 * vat, and returns how many vats were visited.
 */
using System.Collections.Generic;
using System.Reflection;

namespace zalnetec.awm.Waste.CollectionVats
{
  public class CollectionVatMassOperations
  {
    public int SetProperty<V>(IEnumerable<CollectionVat> items, string property, V value)
    {
      int count = 0;

      var p = typeof(CollectionVat).GetProperty(property);

      foreach (CollectionVat item in items)
      {
        p.SetValue(item, value);
        count++;
      }

      return count;
    }
  }
}
