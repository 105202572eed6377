namespace NativeInterop
{
	/// <summary>
	/// A map center kept in doubles, so that small pans do not lose precision to the packed
	/// coordinates of LatLon.
	/// </summary>
	internal class PreciseLatLon
	{
		readonly double lat;
		readonly double lon;

		internal PreciseLatLon(double lat, double lon)
		{
			this.lat = lat;
			this.lon = lon;
		}

		internal PreciseLatLon(PreciseLatLon other)
			: this(other.lat, other.lon)
		{
		}

		internal PreciseLatLon(Zennetia.SyraLor.LatLon location)
			: this(location.Lat, location.Lon)
		{
		}

		internal double Lat { get { return lat; } }

		internal double Lon { get { return lon; } }

		internal Zennetia.SyraLor.LatLon LatLon
		{
			get { return new Zennetia.SyraLor.LatLon(lat, lon); }
		}

		internal bool IsEqual(PreciseLatLon other)
		{
			return other != null && other.lat == lat && other.lon == lon;
		}
	}
}
