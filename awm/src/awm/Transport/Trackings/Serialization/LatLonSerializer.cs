/*
 * Writes each tracking point to a text file as latitude, then longitude, formatted with invariant
 * culture so the decimal separator is a point.
 */
using Zalnetec.Library.Extensions;
using System.IO;

namespace zalnetec.awm.Transport.Trackings.Serialization
{
    public class LatLonSerializer
    {
		public void Write(Tracking tracking, string filename)
		{
			StreamWriter sw = null;

			try
			{
				sw = new StreamWriter(filename);

				foreach (var point in tracking)
					sw.WriteLine(string.Format("{0}, {1}\n", point.Position.Lat.ToInvariantString(), point.Position.Lon.ToInvariantString()));
			}
			catch (System.Exception)
			{
				throw;
			}
			finally
			{
				// The writer is null here only if opening the file failed; otherwise it is closed
				// even when writing throws.
				if (sw != null)
					sw.Close();
			}
		}
    }
}
