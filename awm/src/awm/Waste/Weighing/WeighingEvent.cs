/*
 * Holds one weighing's net weight and time with its vehicle, tour and fraction ids.
 */
using System;

namespace zalnetec.awm.Waste.Weighing
{
	public class WeighingEvent
	{
		public double WeightNet { get; set; }
		public DateTime Time { get; set; }
		public int VehicleId { get; set; }
		public int TourId { get; set; }
		public int FractionId { get; set; }
	}
}
