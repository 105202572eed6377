/*
 * Plain data holder pairing a volume and a Fraction with a count.
 */
using Zalnetec.Library.Data.Layers;

namespace zalnetec.awm.Waste.CollectionVats
{
  public class CollectionVatGroup
  {
    public int Volume { get; set; }
    public Fraction Fraction { get; set; }
    public int Count { get; set; }
  }
}
