/*
 * Adapts three kinds of managed traffic source to NativeTrafficSourceBase, which passes each a
 * request of link items. The TMC and link adapters query their source one item at a time and write
 * the returned speed back into the item in miles per hour. The batch adapter hands the whole
 * request to its source, which must set the speeds itself.
 */
using Zennetia.SyraLor;
using Zennetia.SyraLor.Traffic;

namespace NativeInterop
{
	internal class TrafficSourceAdapter : NativeTrafficSourceBase
	{
		ITrafficSource source;

		public TrafficSourceAdapter(ITrafficSource source)
		{
			this.source = source;
		}

		protected override void ProcessRequest(ITrafficRequest trafficRequest)
		{
			int count = trafficRequest.Count;
            TrafficInfo info;
            for (int i = 0; i < count; i++)
            {
                ITrafficItem item = trafficRequest[i];
                // Items with no TMC code are skipped and keep whatever speed they had; only the
                // first code of each item is looked up.
                if (item.TMCs != null && item.TMCs.Length > 0)
                {
                    TimeZone? timeZone = item.TimeZone;
                    // The overload that takes a time zone is used only when the native record
                    // carries one.
                    if (timeZone == null)
                    {
                        info = source.GetTrafficInfo(item.TMCs[0], item.Time);
                    }
                    else
                    {
                        info = source.GetTrafficInfo(item.TMCs[0], item.Time, (TimeZone)timeZone);
                    }
                    // Speed is read and written in miles per hour, so the only change is
                    // SetSpeed's truncation to a whole number.
                    item.SetSpeed(info.GetSpeed(SpeedUnit.MilesPerHour), SpeedUnit.MilesPerHour);
                }
            }
		}
	}

	internal class LinkSourceAdapter : NativeTrafficSourceBase
	{
		ILinkTrafficSource source;

		public LinkSourceAdapter(ILinkTrafficSource source)
		{
			this.source = source;
		}

		protected override void ProcessRequest(ITrafficRequest trafficRequest)
		{
			int count = trafficRequest.Count;
            TrafficInfo info;
            for (int i = 0; i < count; i++)
            {
                ITrafficItem item = trafficRequest[i];
                TimeZone? tz = item.TimeZone;
                if (tz == null)
                {
                    // Unlike the TMC adapter, every item is queried, keyed by its link id and
                    // direction.
                    info = source.GetTrafficInfo(item.LinkId, item.Direction, item.Time);
                }
                else
                {
                    info = source.GetTrafficInfo(item.LinkId, item.Direction, item.Time, (TimeZone)tz);
                }
                item.SetSpeed(info.GetSpeed(SpeedUnit.MilesPerHour), SpeedUnit.MilesPerHour);
            }
		}
	}

	internal class BatchSourceAdapter : NativeTrafficSourceBase
	{
		IBatchTrafficSource source;

		public BatchSourceAdapter(IBatchTrafficSource source)
		{
			this.source = source;
		}

		protected override void ProcessRequest(ITrafficRequest trafficRequest)
		{
			// Nothing is written back here; any speed the native side gets comes from the source's
			// own SetSpeed calls.
			source.GetTraffic(trafficRequest);
		}
	}
}
