using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Indexes;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
	internal class HilbertCurve
	{
		private const int k_EncodedLevel = 31;
		private const int k_SkipLevel = 4;
		internal const ulong ByteMask = 0xff;

		#region Private members
		static private readonly QuadNode s_start;
		static private readonly QuadNode s_vstate, s_ystate, s_zstate;

		static HilbertCurve()
		{
			s_start = new QuadNode(); // Hilbert start state
			s_vstate = new QuadNode();
			s_ystate = new QuadNode();
			s_zstate = new QuadNode();
			s_start.SetSlots(new QuadSlot[] { new QuadSlot(0, s_zstate), new QuadSlot(3, s_ystate),
				new QuadSlot(1, s_start), new QuadSlot(2, s_start) });
			s_ystate.SetSlots(new QuadSlot[] { new QuadSlot(2, s_ystate), new QuadSlot(3, s_start),
				new QuadSlot(1, s_ystate), new QuadSlot(0, s_vstate) });
			s_vstate.SetSlots(new QuadSlot[] { new QuadSlot(2, s_vstate), new QuadSlot(1, s_vstate),
				new QuadSlot(3, s_zstate), new QuadSlot(0, s_ystate) });
			s_zstate.SetSlots(new QuadSlot[] { new QuadSlot(0, s_start), new QuadSlot(1, s_zstate),
				new QuadSlot(3, s_vstate), new QuadSlot(2, s_zstate) });
		}

		static internal ulong ComputePrefixKey(uint a_xmin, uint a_ymin, uint a_xmax, uint a_ymax)
		{
			SyraLorLicense.RequireTransactional();

			if (a_ymin > a_ymax)
				throw new ArgumentException();

			uint diffAt = 32;
			ulong hilbertPoint = 0;

			if (a_xmin <= a_xmax)
			{
				diffAt = k_SkipLevel;
				QuadNode currentState = s_start;

				// Levels below k_SkipLevel are never encoded, so the low 2*k_SkipLevel bits of the
				// key stay free for the level number. Even the smallest diffAt of 4 fits in them.
				for (var i = k_EncodedLevel; i >= k_SkipLevel; i--)
				{
					var xminBit = (a_xmin >> i) & 1;
					var xmaxBit = (a_xmax >> i) & 1;
					var yminBit = (a_ymin >> i) & 1;
					var ymaxBit = (a_ymax >> i) & 1;
					// stop at the first level where the bounds fall into different quads
					if ((xminBit != xmaxBit) || (yminBit != ymaxBit))
					{
						diffAt = (uint)(i + 1);
						break;
					}

					// Slot index is 2*y + x, so slot 0 is (x=0,y=0), 1 is (x=1,y=0), 2 is
					// (x=0,y=1) and 3 is (x=1,y=1); this matches the j loop in
					// createCoveringSingle.
					var transition = currentState.Slots[2 * (int)yminBit + (int)xminBit];
					hilbertPoint |= ((ulong)transition.Prefix << (i * 2));
					currentState = transition.Child;
				}
			}
			// The low bits hold the level where the bounds diverge, and the high bits hold the
			// shared path. If xmin > xmax the path is empty and the level is 32, so the key covers
			// the whole curve.
			return hilbertPoint | diffAt;
		}

		/// <summary>
		/// Creates a list of intervals, where no interval will be more than twice the range required
		/// to cover the passed in bounds.
		/// </summary>
		static internal List<HilbertRange> GetHilbertRanges(uint a_hilXmin, uint a_hilYmin, uint a_hilXmax, uint a_hilYmax, 
			int a_maxNumRanges)
		{
			SyraLorLicense.RequireTransactional();
			if (a_hilYmin > a_hilYmax || a_maxNumRanges < 1)
				throw new ArgumentException();

			List<HilbertQuad> ranges;
			if (a_hilXmin <= a_hilXmax)
			{
				ranges = createCoveringSingle(a_hilXmin, a_hilYmin, a_hilXmax, a_hilYmax, a_maxNumRanges);
			}
			else
			{
				ranges = new List<HilbertQuad>();
				// A box that crosses the antimeridian (xmin > xmax) is split into two boxes, one
				// on each side. Each side gets half the range budget, so an odd budget loses one
				// range, and a budget of 1 gives each half 0.
				ranges.AddRange(createCoveringSingle((new LatLon(0d, -180.0))._x, a_hilYmin, a_hilXmax, a_hilYmax, a_maxNumRanges / 2));
				ranges.AddRange(createCoveringSingle(a_hilXmin, a_hilYmin, (new LatLon(0d, 180.0))._x, a_hilYmax, a_maxNumRanges / 2));
			}

			List<HilbertRange> mergedRanges = mergeOverlappingRanges(ranges);

			return mergedRanges;
		}

		static private List<HilbertQuad> createCoveringSingle(uint a_hilXmin, uint a_hilYmin, uint a_hilXmax, uint a_hilYmax, int a_maxNumRanges)
		{
			var rangeList = new List<HilbertQuad>();
			var queue = new Queue<HilbertQuad>();
			// use a queue instead of a list and do a BFS instead of recursion so it's easier to depth limit.
			// The same worst case for either, but more logical and not much more memory

			// special args for the top level quad
			queue.Enqueue(new HilbertQuad()
						   {
							   Children = s_start, MinX = 0, MinY = 0, MaxX = uint.MaxValue, MaxY = uint.MaxValue,
							   Key = 0, Level = 32
						   });

			// The loop stops while there is still room for one more quad to add four children, so
			// the result never exceeds a_maxNumRanges unless a_maxNumRanges is below 4. In that
			// case the loop never runs and only the top quad is returned.
			while (queue.Count + rangeList.Count + 4 <= a_maxNumRanges) // 4 for the set of 4 at the end
			{
				// Stop splitting once quads reach k_SkipLevel, because ComputePrefixKey never
				// encodes finer levels.
				if (queue.Count == 0 || queue.Peek().Level <= k_SkipLevel)
					break;
				// get level of item at top
				HilbertQuad nextPCRData = queue.Dequeue();

				// The parent is recorded with its level OR'd into the key. This is the same form
				// ComputePrefixKey produces, so the parent's prefix range covers the queue entries
				// that are later added at the end.
				rangeList.Add(new HilbertQuad()
				{
					Children = nextPCRData.Children,
					MinX = nextPCRData.MinX,
					MinY = nextPCRData.MinY,
					MaxX = nextPCRData.MaxX,
					MaxY = nextPCRData.MaxY,
					Key = nextPCRData.Key | (uint)nextPCRData.Level,
					Level = 0 // this is now a leaf node
				});

				var nextLevel = (int)(nextPCRData.Level - 1);
				// The span is one less than the cell size. For example, nextLevel 30 gives cells
				// 2^30 wide with Max = Min + 2^30 - 1. The long shift avoids overflow when
				// nextLevel is 31.
				uint nextSpanX = (uint)((1L << nextLevel) - 1L);
				uint nextSpanY = (uint)((1L << nextLevel) - 1L);

				for (uint j = 0; j <= 3; j++)
				{
					var transition = nextPCRData.Children.Slots[(int)j];

					var nextStartX = nextPCRData.MinX | ((j & 1) << nextLevel);
					var nextStartY = nextPCRData.MinY | ((j & 2) >> 1) << nextLevel;
					var newData = new HilbertQuad()
					{
						Children = transition.Child,
						MinX = nextStartX,
						MinY = nextStartY,
						MaxX = nextStartX + nextSpanX,
						MaxY = nextStartY + nextSpanY,
						Level = nextLevel,
						Key = nextPCRData.Key | ((ulong)transition.Prefix << (nextLevel * 2))
					};
					// if this state touches the query - equal, overlapping, or otherwise
					if (a_hilXmax >= newData.MinX && a_hilXmin <= newData.MaxX
						&& a_hilYmax >= newData.MinY && a_hilYmin <= newData.MaxY)
					{
						// if this state lies inside the query push that result... otherwise, we need to keep trying
						if ((newData.MinX >= a_hilXmin) && (newData.MaxX <= a_hilXmax)
							&& (newData.MinY >= a_hilYmin) && (newData.MaxY <= a_hilYmax))
						{
							rangeList.Add(newData);
						}
						else
						{
							queue.Enqueue(newData);
						}
					}
				} // of 0->3 loop
			} // of inner while

			// add the rest that were not subdivided
			rangeList.AddRange(queue);
			return rangeList;
		}

		static private List<HilbertRange> mergeOverlappingRanges(List<HilbertQuad> a_PCRDList)
		{
			var ll_minLimit = new LatLon(-90.0, -180.0);
			var ll_maxLimit = new LatLon(90.0, 180.0);

			// clamp values of X,y +/- within LatLon boundaries
			foreach (var pcood in a_PCRDList)
			{
				// Coordinates are clamped to the projected lat/lon extents. Start and End are
				// properties of HilbertQuad, so this may affect them.
				pcood.MinX = Math.Min(ll_maxLimit._x, Math.Max(ll_minLimit._x, pcood.MinX));
				pcood.MaxX = Math.Min(ll_maxLimit._x, Math.Max(ll_minLimit._x, pcood.MaxX));
				pcood.MinY = Math.Min(ll_maxLimit._y, Math.Max(ll_minLimit._y, pcood.MinY));
				pcood.MaxY = Math.Min(ll_maxLimit._y, Math.Max(ll_minLimit._y, pcood.MaxY));
			}
			// order the list by starting range point, for merging overlaps

			a_PCRDList.Sort((a_first, a_second) =>
																	{
																		var cmp = a_first.Start.CompareTo(a_second.Start);
																		if (cmp == 0)
																		{
																			cmp = a_first.End.CompareTo(a_second.End);
																		}
																		return cmp;
																	});

			var ranges = new List<HilbertRange>();

			if (a_PCRDList.Count > 0)
			{
				// merge list by range first&last, storing source ranges for future reference
				ulong rangeStart = a_PCRDList[0].Start;
				ulong rangeEnd = a_PCRDList[0].End;
				var usedItems = new List<HilbertQuad>() { a_PCRDList[0] };

				foreach (var pData in a_PCRDList)
				{
					// pData.Start - 1 wraps around when Start is 0, making the test false, so a
					// range starting at 0 always merges. The first element equals the seed, so it
					// is skipped by the duplicate branch and not added twice.
					if (rangeEnd < pData.Start - 1UL)
					{
						ranges.Add(new HilbertRange(rangeStart, rangeEnd, usedItems));
						rangeStart = pData.Start;
						rangeEnd = pData.End;
						usedItems = new List<HilbertQuad>() { pData };
					}
					else if (!(rangeStart == pData.Start && rangeEnd == pData.End))
					{
						rangeEnd = Math.Max(rangeEnd, pData.End);
						usedItems.Add(pData);
					}
				}
				// must add last one, though...
				ranges.Add(new HilbertRange(rangeStart, rangeEnd, usedItems));
			}
			return ranges;
		}

		#endregion
	}
}
