/*
 * Pairs a distance value with its unit and provides arithmetic that keeps the left operand's unit.
 * For + and - the right operand is first converted into that unit through MathUtil.ConvertUnits.
 */
namespace Zennetia.SyraLor.Measurement
{
	using System;
	using Zennetia.SyraLor;
    using Zennetia.SyraLor.Internal;
	
    [JSONSerializable]
	public struct Distance
	{
        [Serialize]
		public Double Value;
        [Serialize]
		public DistanceUnit Unit;
		public Distance (Double value, DistanceUnit unit)
		{
			this.Value = value;
			this.Unit = unit;
		}
		
		public Double Convert (DistanceUnit toUnit)
		{
			return MathUtil.ConvertUnits(this.Value, this.Unit, toUnit);
		}
		public static Distance Zero
		{
			get
			{
				// Zero is stored in meters, so Zero + d comes back in meters, while d + Zero keeps
				// d's unit.
				return new Zennetia.SyraLor.Measurement.Distance(0, DistanceUnit.METERS);
			}
		}
		
		public static Distance operator +(Distance a, Distance b)
		{
			Double converted = b.Convert(a.Unit);
			return new Distance(a.Value + converted, a.Unit); 
		}
		
		public static Distance operator -(Distance a, Distance b)
		{
			Double converted = b.Convert(a.Unit);
			return new Distance(a.Value - converted, a.Unit); 
		}
		
		public static Distance operator *(Distance a, Double b)
		{
			return new Distance(a.Value * b, a.Unit); 
		}
		
		/// <summary>
		/// Scaling keeps the distance's unit and does no conversion. Dividing by zero follows
		/// double rules and gives infinity or NaN instead of throwing.
		/// </summary>
		public static Distance operator *(Double a, Distance b)
		{
			return new Distance(a * b.Value, b.Unit); 
		}

		public static Distance operator /(Distance a, Double b)
		{
			return new Distance(a.Value / b, a.Unit); 
		}
	}
}
