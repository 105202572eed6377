/*
 * Reads vats and timestamps from a semicolon-separated text file in the system default encoding,
 * one vat per line.
 */
using System.Collections.Generic;
using Zalnetec.Library.Data.Collections;
using System.IO;
using System.Text;
using System;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Waste.CollectionVats.Serialization
{
  public class CollectionVatTimeSerializer
  {
    ResourceManager resources;

    public CollectionVatTimeSerializer(ResourceManager resources)
    {
      this.resources = resources;
    }

    private static char[] delimiters = new char[] { ';' };

    public List<ValuePair<CollectionVat, DateTime>> Read(string filename)
    {
      var result = new List<ValuePair<CollectionVat, DateTime>>();

      using (var stream = new StreamReader(filename, Encoding.Default))
      {
        string line = null;
        while ((line = stream.ReadLine()) != null)
        {
          // Field 0 creates the vat, field 1 is its volume as an integer, and field 2 is a date
          // parsed with the current culture. A line with fewer than three fields throws.
          var values = line.Split(delimiters);

          var vat = CollectionVatHelper.Create(values[0], null);
          vat.Volume = values[1].ToInt();

          result.Add(new ValuePair<CollectionVat, DateTime>(vat, DateTime.Parse(values[2])));
        }
      }

      return result;
    }
  }
}
