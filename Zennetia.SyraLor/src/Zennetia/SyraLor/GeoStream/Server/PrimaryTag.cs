/*
 * Defines the top-level labels for server statistics. Fixed instances cover the standard groups.
 * GetCombinedTag builds a new tag on each call, with the type's text first, as "type: main", so
 * combining Tiles with TileType.Raster gives "Raster: Tiles". Tags sort by the Id kept in
 * StatsTag.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
	public class PrimaryTag : StatsTag, IComparable<PrimaryTag>
	{
		public static readonly PrimaryTag GeneralTiles = new PrimaryTag("General Tiles");
		public static readonly PrimaryTag JsonRequest = new PrimaryTag("JSON Requests");
		public static readonly PrimaryTag Geocoding = new PrimaryTag("Geocoding");
		public static readonly PrimaryTag Routing = new PrimaryTag("Routing");
		public static readonly PrimaryTag Seeding = new PrimaryTag("Seeding");
		public static readonly PrimaryTag Tiles = new PrimaryTag("Tiles");
		public static readonly PrimaryTag ExternalImagery = new PrimaryTag("External Imagery");
		public static readonly PrimaryTag WorkerPool = new PrimaryTag("Worker Pool");

		[Unobfuscated]
		internal PrimaryTag(string displayText) : base(displayText)
		{
		}

		public static PrimaryTag GetCombinedTag(PrimaryTag mainTag, PrimaryTag typeTag)
		{
			// typeTag comes first in the text, so combining main tag Tiles with type tag Seeding
			// gives "Seeding: Tiles".
			return new PrimaryTag(CombineText(typeTag.DisplayText, mainTag.DisplayText));
		}

		[Unobfuscated]
		internal static PrimaryTag GetCombinedTag(PrimaryTag tag, TileType tileType)
		{
			return new PrimaryTag(CombineText(tileType.ToString(), tag.DisplayText));
		}

		private static string CombineText(string first, string second)
		{
			return $"{first}: {second}";
		}

		public int CompareTo(PrimaryTag otherTag)
		{
			return base.Id.CompareTo(otherTag.Id);
		}
	}
}
