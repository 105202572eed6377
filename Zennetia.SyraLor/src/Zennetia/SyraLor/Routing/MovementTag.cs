/*
 * Carries a caller-supplied object together with a distance held in radians, both fixed at
 * construction and exposed read-only.
 */
using NativeInterop;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
	[JSONSerializable]
	public class MovementTag
	{
		private object _customObject;

		private double _distanceInRadians;

		internal double DistanceInRadians
		{
			get
			{
				return _distanceInRadians;
			}
		}

		/// <summary>
		/// Wraps the stored radian value in a DistanceValue for the requested unit system.
		/// </summary>
		public DistanceValue Distance (UnitSystem units)
		{
			return new DistanceValue(_distanceInRadians, units);
		}

		public object Tag
		{
			get
			{
				return _customObject;
			}
		}

		internal MovementTag(object tag, double distanceInRadians)
		{
			_customObject = tag;
			_distanceInRadians = distanceInRadians;
		}
	}
}
