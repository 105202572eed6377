/*
 * Exposes a native array of LinkInfo records as an ITrafficRequest, so managed traffic sources can
 * read each link's street, ids, direction, time, time zone and TMC codes and write a speed back.
 * LinkInfoSet indexes into the array and hands out NativeTrafficItem wrappers that point straight
 * at the indexed record. All reads and writes go to native memory, so the array must stay valid
 * while the set or its items are in use.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Traffic;
using TimeZone = Zennetia.SyraLor.TimeZone;

namespace NativeInterop
{
	unsafe internal class LinkInfoSet : ITrafficRequest
	{
		LinkInfo* infos;
		int count;
		internal LinkInfoSet(LinkInfo* infos, int count)
		{
			this.infos = infos;
			this.count = count;
		}
		public int Count
		{
			get { return count; }
		}

		public ITrafficItem this[int iLink]
		{
			get
			{
				// Pointer indexing does no bounds check of its own, so this guard is the only
				// thing stopping reads past the native array.
				if (iLink < 0 || iLink >= count)
				{
					throw new IndexOutOfRangeException();
				}
				// A new wrapper is made on each access, but every wrapper for one index shares
				// that record, so SetSpeed through any of them is seen by all.
				return new NativeTrafficItem(&infos[iLink]);
			}
		}

		public System.Collections.Generic.IEnumerator<ITrafficItem> GetEnumerator()
		{
			for (int i = 0; i < count; i++)
			{
				yield return this[i];
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	unsafe internal class NativeTrafficItem : ITrafficItem
	{
		LinkInfo* lInfo;
		internal NativeTrafficItem(LinkInfo* linkInfo)
		{
			this.lInfo = linkInfo;
		}

		public Street Street
		{
			get { return GBMarshalHelper.QueryStreet(lInfo->offset); }
		}

		public uint LinkNumber
		{
			get { return lInfo->linkNo; }
		}

		public StreetLink StreetLink
		{
			get { return LocalStreetLink.GetStreetLink(lInfo->offset, lInfo->linkNo); }
		}

		public ulong LinkId
		{
			get { return lInfo->linkId; }
		}

		public TrafficDirectionType Direction
		{
			get { return lInfo->direction; }
		}

		public DateTime Time
		{
			get {
                return Zennetia.SyraLor.Routing.NativeRouting.ConvertRoutingTime(lInfo->time);
			}
		}

		public TimeZone? TimeZone
		{
			get
			{
				// A zero pointer means the link carries no time zone; otherwise the struct is
				// copied out of native memory.
				if(lInfo->timeZonePtr != IntPtr.Zero)
					return *(TimeZone*)lInfo->timeZonePtr.ToPointer();
				return null;
			}
		}

		/// <summary>The TMC codes of the link (the packed codes that are set, unpacked).</summary>
		public string[] TMCs
		{
			get
			{
				var result = new System.Collections.Generic.List<string>();
				// Each record has 16 packed slots and zero marks an empty one, so the result holds
				// only the set codes and may be empty.
				for (int i = 0; i < 16; i++)
				{
					uint packed = lInfo->tmcs[i];
					if (packed != 0)
						result.Add(LinkIdToTMC.UnPackTMC(packed));
				}
				return result.ToArray();
			}
		}

		[Obsolete("TMC is not used, please use TMCs instead.", false)]
		public string TMC
		{
			get
			{
				string[] tmcs = TMCs;
				// Gives null, not an empty string, when no slot is set.
				return tmcs.Length == 0 ? null : tmcs[0];
			}
		}

		public void SetSpeed(double speed, SpeedUnit units)
		{
			// The cast truncates, so a converted speed of 62.9 mph is stored as 62.
			lInfo->sourceTrafficSpeedMph = (int)MathUtil.ConvertUnits(speed, units, SpeedUnit.MilesPerHour);
		}
	}
}
