using System;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// The small update objects the recording methods hand to the collector: each carries the
	/// values of one report and adds them to the current stat block. A record that was not
	/// registered is left alone.
	/// </summary>
	public static partial class GeoStreamStatistics
	{
		static void AddIfRegistered(StatBlock stats, string name, double amount)
		{
			if (stats.StatNames().Contains(name)) stats.IncrementBy(name, amount);
		}

		private sealed class TileCacheMissCounter
		{
			public TileType Tile;

			public void CountMiss(StatBlock stats)
			{
				AddIfRegistered(stats, BuildKey("TilesCacheMissed", Tile), 1);
			}
		}

		private sealed class TileGeneratedCounter
		{
			public TileType Tile;

			public void CountGenerated(StatBlock stats)
			{
				AddIfRegistered(stats, BuildKey(TilesGenerated, Tile), 1);
			}
		}

		private sealed class TileFailedCounter
		{
			public TileType Tile;

			public void CountFailed(StatBlock stats)
			{
				AddIfRegistered(stats, BuildKey(TilesFailed, Tile), 1);
			}
		}

		private sealed class TileSkippedCounter
		{
			public TileType Tile;

			public void CountSkipped(StatBlock stats)
			{
				AddIfRegistered(stats, BuildKey("TilesSkipped", Tile), 1);
			}
		}

		private sealed class QueueWaitTimer
		{
			public TimeSpan Elapsed;

			public void RecordQueueWait(StatBlock stats)
			{
				AddIfRegistered(stats, "QueueWaitTimeMs", Elapsed.TotalMilliseconds);
			}
		}

		private sealed class TileCompressTimer
		{
			public TimeSpan Elapsed;

			public void RecordCompress(StatBlock stats)
			{
				AddIfRegistered(stats, "TileCompressTimeMs", Elapsed.TotalMilliseconds);
			}
		}

		private sealed class TileEncodeTimer
		{
			public TimeSpan Elapsed;

			public void RecordEncode(StatBlock stats)
			{
				AddIfRegistered(stats, "TileEncodeTimeMs", Elapsed.TotalMilliseconds);
			}
		}

		private sealed class PrefixTimer
		{
			public string Prefix;
			public TimeSpan Elapsed;

			public void RecordPrefixTime(StatBlock stats)
			{
				AddIfRegistered(stats, Prefix + "Count", 1);
				AddIfRegistered(stats, Prefix + "TimeMs", Elapsed.TotalMilliseconds);
			}
		}

		private sealed class PercentageRecorder
		{
			public string Prefix;
			public double Value;

			public void RecordPrefixValue(StatBlock stats)
			{
				AddIfRegistered(stats, Prefix + "Count", 1);
				AddIfRegistered(stats, Prefix + "Sum", Value);
			}
		}

		private sealed class TileStoreTimer
		{
			public TimeSpan Elapsed;

			public void RecordStore(StatBlock stats)
			{
				AddIfRegistered(stats, "TileStoreTimeMs", Elapsed.TotalMilliseconds);
			}
		}

		private sealed class RoutingTimer
		{
			public TimeSpan Elapsed;

			public void RecordRouting(StatBlock stats)
			{
				AddIfRegistered(stats, DirectionsServed, 1);
				AddIfRegistered(stats, "DirectionsServedTimeMs", Elapsed.TotalMilliseconds);
			}
		}

		private sealed class GeocodeTimer
		{
			public TimeSpan Elapsed;

			public void RecordGeocode(StatBlock stats)
			{
				AddIfRegistered(stats, GeocodesPerformed, 1);
				AddIfRegistered(stats, GeocodesPerformedTimeMs, Elapsed.TotalMilliseconds);
			}
		}

		private sealed class ReverseGeocodeTimer
		{
			public TimeSpan Elapsed;

			public void RecordReverseGeocode(StatBlock stats)
			{
				AddIfRegistered(stats, ReverseGeocodesPerformed, 1);
				AddIfRegistered(stats, "ReverseGeocodesPerformedTimeMs", Elapsed.TotalMilliseconds);
			}
		}

		private sealed partial class TileKindHolder
		{
			public void Count(StatBlock stats)
			{
				AddIfRegistered(stats, BuildKey(TilesRejected, Kind), 1);
			}
		}
	}
}
