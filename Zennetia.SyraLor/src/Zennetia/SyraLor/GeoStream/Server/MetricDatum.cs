namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// One value handed to a statistics reporter: its name, the value and its unit ("Count" or
	/// "Milliseconds").
	/// </summary>
	public class MetricDatum
	{
		public string Key { get; set; }
		public double Value { get; set; }
		public string Unit { get; set; }
	}
}
