using Zalnetec.Library.Data;

namespace zalnetec.awm.Waste.CollectionVats
{
	/// <summary>
	/// Ein Rohdatensatz für das Gewicht pro Liter einer Fraktion in einer Region
	/// </summary>
	public class BinWeightModelValues
	{
		/// <summary>
		/// Die Fraktion
		/// </summary>
		public Fraction Fraction { get; set; }

		/// <summary>
		/// Die Gültigkeitsregion
		/// </summary>
		public Geographic.Regions.GeographicRegion Region { get; set; }

		/// <summary>
		/// Das Gewicht pro Liter
		/// </summary>
		public double WeightPerLiter { get; set; }
	}
}
