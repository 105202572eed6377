/*
 * Wraps an index node read by GbfsReader as a region bucket, copying its offset, level, name,
 * parent offset, bounds and neighbour links when it is built.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;

namespace NativeInterop
{
	internal class BoundingBoxNeighbours : RegionBucket
	{
		internal BoundingBoxNeighbours(CountryData country, GbfsReader.IndexNode node) :
			base(country)
		{
			Offset = (Int32) node.Offset;
			Level = node.Level;
			Name = node.Name;
			ParentOffset = (Int32) node.ParentOffset;
			SourceBoundingBox = node.Bounds;
			// The list reference is shared with the node rather than copied, so changes through
			// either object show in both.
			NeighbourOffsets = node.Links;
		}

		internal BoundingBox SourceBoundingBox
		{
			get;
			private set;
		}

		internal List<uint> NeighbourOffsets
		{
			get;
			private set;
		}

		/// <summary>
		/// The constructor leaves this unset, so it keeps its default value until a caller assigns
		/// it.
		/// </summary>
		internal BoundingBox BoundingBoxWithNeighbours
		{
			get;
			set;
		}
	}
}
