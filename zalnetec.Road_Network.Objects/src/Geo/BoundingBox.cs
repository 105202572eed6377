namespace zalnetec.Road_Network.Objects.Geo
{
	public class BoundingBox
	{
		/// <summary>
		/// Min starts high and max starts low, so a new box contains no point until the bounds are
		/// set.
		/// </summary>
		public double MinLatitude { get; set; } = 180;
		public double MaxLatitude { get; set; } = -180;

		public double MinLongitude { get; set; } = 180;
		public double MaxLongitude { get; set; } = -180;

		//basic bounding box check for a 2 point area, this could be done better, consider date-line cases, but we arent using this for anything sensitive
		public bool Contains(ILatLon p)
		{
			// Inclusive on all four edges; a box crossing longitude 180 is not handled.
			return (p.Latitude >= MinLatitude &&
					p.Latitude <= MaxLatitude &&
					p.Longitude >= MinLongitude &&
					p.Longitude <= MaxLongitude
					);
		}
	}
}
