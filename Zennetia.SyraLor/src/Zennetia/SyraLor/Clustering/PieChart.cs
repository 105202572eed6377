/*
 * Models a pie chart as rings of colored slices, where the slice counts of every added ring must
 * sum to the chart's total count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using NativeInterop;

namespace Zennetia.SyraLor.Clustering
{
	public class PieRing
	{
		internal List<PieSlice> Slices;
		internal int Radius;

		public PieRing(int radius)
		{
			Slices = new List<PieSlice>();
			Radius = radius;
		}

		/// <summary>
		/// Sums the slice counts; an empty ring gives 0.
		/// </summary>
		internal int GetTotalCount()
		{
			int total = 0;
			foreach (PieSlice pieSlice in Slices)
			{
				total += pieSlice.Count;
			}
			return total;
		}

		public void AddSlice(Color sectionColor, int count)
		{
			Slices.Add(new PieSlice(sectionColor, count));
		}
	}

	public class PieChart
	{
		private readonly List<PieRing> rings;
		internal Point Origin;
		internal Size Size;
		internal int Count;

		public PieChart(int count)
		{
			rings = new List<PieRing>();
			Count = count;
		}

		public void AddRing(PieRing ring)
		{
			// Mismatched rings are rejected, so an empty ring is accepted only when Count is 0.
			if (ring.GetTotalCount() != Count)
			{
				throw new ApplicationException(string.Format("PieRing count of {0} did not match PieChart count of {1}.", ring.GetTotalCount(), Count));
			}
			rings.Add(ring);
		}

		/// <summary>
		/// Returns the live list, so callers see rings in the order AddRing added them.
		/// </summary>
		internal List<PieRing> Rings
		{
			get
			{
				return rings;
			}
		}
	}
}
