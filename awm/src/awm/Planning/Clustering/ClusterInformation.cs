/*
 * Plain data holder for a cluster's component and arc counts, length and coverage.
 */
using zalnetec.awm.Waste;
using System.Collections.Generic;

namespace zalnetec.awm.Planning.Clustering
{
	public class ClusterInformation
	{
		public int NrOfComponents { get; set; }
		public double Length { get; set; }

		public double Coverage { get; set; }

		/// <summary>
		/// Starts as an empty dictionary, so it is never null on creation.
		/// </summary>
		public Dictionary<Fraction,int> VatVolumes { get; set; } = new Dictionary<Fraction, int>();

		public int NrOfArcs { get; set; }
	}
}
