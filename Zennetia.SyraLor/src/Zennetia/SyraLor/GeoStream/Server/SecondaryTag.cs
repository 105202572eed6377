/*
 * Defines the second-level labels for server statistics, such as durations, counts, errors and
 * tile kinds. Fixed instances cover the standard labels, and a worker pool can get its own tag
 * named after the pool. Tags sort by the Id kept in StatsTag, the same way as PrimaryTag.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
	public class SecondaryTag : StatsTag, IComparable<SecondaryTag>
	{
		public static readonly SecondaryTag Duration = new SecondaryTag("Duration");
		public static readonly SecondaryTag Counts = new SecondaryTag("Counts");
		public static readonly SecondaryTag Errors = new SecondaryTag("Errors");
		public static readonly SecondaryTag Rejections = new SecondaryTag("Rejections");
		public static readonly SecondaryTag Cancellations = new SecondaryTag("Cancellations");
		public static readonly SecondaryTag SuperTiles = new SecondaryTag("SuperTiles");
		public static readonly SecondaryTag SubTiles = new SecondaryTag("SubTiles");
		public static readonly SecondaryTag CacheRequests = new SecondaryTag("Cache Requests");
		public static readonly SecondaryTag Fallbacks = new SecondaryTag("Fallbacks");
		public static readonly SecondaryTag Supplements = new SecondaryTag("Supplements");
		public static readonly SecondaryTag ExternalMetadata = new SecondaryTag("External Metadata");
		public static readonly SecondaryTag XyzSubTiles = new SecondaryTag("Xyz SubTiles");
		public static readonly SecondaryTag LegacySubTiles = new SecondaryTag("Legacy SubTiles");

		[Unobfuscated]
		internal SecondaryTag(string displayText) : base(displayText)
		{
		}

		[Unobfuscated]
		internal SecondaryTag(WorkerPool workerPool) : base(workerPool.Name)
		{
		}

		public int CompareTo(SecondaryTag other)
		{
			return base.Id.CompareTo(other.Id);
		}
	}
}
