/*
 * Decodes one native link-flag record, which is a 32-bit word of bit flags plus a 12-character
 * ASCII field, into typed route attributes. Records built from a native pointer keep a file
 * number, which is used to fetch units, country and speed-limit tables from SimpleRepository.
 * Records built by the JSON constructor keep file_num at -1, so those lookups return the
 * deserialized fields instead. The speed limit, implied limit and country are worked out on first
 * read and held in fields. ToInternal packs the two raw fields back into a NativeRecord.
 */
using System;
using System.Text;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Internal;
using System.Globalization;
using Zennetia.SyraLor.Navigation;
using NativeInterop;

namespace Zennetia.SyraLor.Routing
{
	/// <summary>
	/// RouteFlag.
	/// </summary>
	[JSONSerializable, IncludeAllMembers(AllMembers = true)]
	public class RouteFlag
    {
		/// <summary>
		/// Null until SPEED_LIM first parses the two hex characters; after that it holds the parsed
		/// value or 0.
		/// </summary>
		[Serialize]
		internal int? speed_lim;
		internal SpeedUnit mSpeedUnits;
		/// <summary>
		/// A value of -1 marks a record with no repository behind it, and switches SPEED_UNITS,
		/// ImpliedSpeedLimit and Country to their stored values.
		/// </summary>
		int file_num = -1;
		int mImpliedLimit = -1;
		/// <summary>
		/// A value of -1 means the table lookup has not run yet.
		/// </summary>
		int m_cachedImpliedSpeedLimit = -1;
		[Serialize]
		Country m_country;

		internal RouteFlag(int file_no, IntPtr p, uint fnum)
		{
			file_num = file_no;
			NativeRecord lf = NativeRecord.FromPointer(p);
			bflags = lf.Header;
			// Only the first 12 payload bytes are read, one character for each FlagCharIndex
			// position from 0 to 11.
			cflags = Encoding.ASCII.GetChars(lf.Payload, 0, 12);
			flag_num = fnum;
		}

		/// <summary>Flags read from a native record whose flag number is not known (0).</summary>
		internal RouteFlag(int file_no, IntPtr p)
			: this(file_no, p, 0)
		{
		}

		// JSON Constructor.
		internal RouteFlag()
		{
		}

		[Serialize]
		internal uint bflags { get; set; }

		[Serialize]
		internal char[] cflags { get; set; }

		[Serialize]
		internal uint flag_num { get; set; }

		internal NativeRecord ToInternal()
		{
			// The payload is re-encoded from cflags, so its length follows cflags: 12 bytes for
			// records read from native memory.
			NativeRecord lf = new NativeRecord()
			{
				Header = bflags,
				Payload = Encoding.ASCII.GetBytes(cflags)
			};
			return lf;
		}

		[Unobfuscated]
		internal uint Number
		{
			get { return flag_num; }
		}

		internal bool GetFlag(LINK_BIT_FLAGS flag)
		{
			// Tests bit number flag of bflags; for example, TUNNEL is 13, so this checks the mask
			// 0x2000.
			return ((uint)1 << (int)flag & bflags) != 0;
		}

		internal char GetFlag(FlagCharIndex flag)
		{
			return cflags[(int)flag];
		}

		public uint FUNC_CLASS
		{
			// Turns the digit character into its number, so '3' yields 3.
			get { return (uint)(cflags[0] - '0'); }
		}

		public char SPEED_CAT
		{
			get { return cflags[1]; }
		}

		[Serialize]
		public SpeedLimitSource SpeedLimitSource
		{
			// The raw character code at index 11 is cast straight to the enum.
			get { return (SpeedLimitSource)GetFlag(FlagCharIndex.SpeedLimitSourcePosition); }
		}

		public int SPEED_LIM
		{
			get
			{
				if (speed_lim == null)
				{
					int l;
					// Positions 8 and 9 form a two-digit hex number, so '3' and 'C' give "3C",
					// which is 60. If parsing fails, 0 is stored, and ImpliedSpeedLimit treats 0
					// as no posted limit.
					if (Int32.TryParse(string.Format("{0}{1}", GetFlag(FlagCharIndex.SpeedLimitHighPosition), GetFlag(FlagCharIndex.SpeedLimitLowPosition)), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out l))
						speed_lim = l;
					else
						speed_lim = 0;
				}
				return (int)speed_lim;
			}
		}

		[Obsolete]
		public bool POSTED_SPEED
		{
			// Reads the same character as SpeedLimitSource and compares it with 'Y'.
			get { return GetFlag(FlagCharIndex.SpeedLimitSourcePosition) == 'Y'; }
		}

		/// <summary>
		/// Gets a property indicating the units provided by SPEED_LIM
		/// </summary>
		[Serialize("mSpeedUnits"), OptionalMember]
		public SpeedUnit SPEED_UNITS
		{
			get
			{
				// A JSON-built record has no repository, so it returns the deserialized units.
				if(file_num == -1)
					return mSpeedUnits;
				// 'I' gives miles per hour and 'M' gives kilometres per hour. Any other character
				// falls back to the repository's unit system for Country.Unknown, where Unknown
				// and both imperial systems also mean miles per hour.
				switch (GetFlag(FlagCharIndex.SpeedUnitsPosition))
				{
					case 'I':
						return SpeedUnit.MilesPerHour;
					case 'M':
						return SpeedUnit.KilometersPerHour;
					default:
						switch (SimpleRepository.GetById((uint)file_num).GetUnitSystem(Country.Unknown))
						{
							case UnitSystem.Unknown:
							case UnitSystem.ImperialFeet:
							case UnitSystem.ImperialYards:
								return SpeedUnit.MilesPerHour;
							case UnitSystem.Metric:
								return SpeedUnit.KilometersPerHour;
							default:
								return SpeedUnit.Unknown;
						}
				}
			}
			// The private setter lets the serializer restore the value into mSpeedUnits.
			private set
			{
				mSpeedUnits = value;
			}
		}

		[Serialize("mImpliedLimit"), OptionalMember]
		public int ImpliedSpeedLimit
		{
			get
			{
				// A posted limit always wins; the category table is consulted only when SPEED_LIM
				// is 0.
				if (SPEED_LIM != 0)
					return SPEED_LIM;

				// A JSON-built record returns the implied limit that was serialized with it.
				if(file_num == -1)
					return mImpliedLimit;

				if (m_cachedImpliedSpeedLimit == -1)
				{
					var repo = SimpleRepository.GetById((uint)file_num);
					var sltable = repo.GetSpeedLimitTable(Country);

					// Looks up SPEED_CAT in the table for this record's Country, in SPEED_UNITS.
					// Adding 0.01 before truncating turns 49.999 into 50 rather than 49.
					m_cachedImpliedSpeedLimit = (int)(sltable.GetSpeedLimit(SPEED_CAT, SPEED_UNITS) + 0.01); // Small number to deal with floating point errors.
				}

				return m_cachedImpliedSpeedLimit;
			}
			private set
			{
				mImpliedLimit = value;
			}
		}

		/// <summary>
		/// Gets a speed cat that corresponds to the supplied speed
		/// </summary>
		/// <param name="speed">Speed in terms of SPEED_UNITS</param>
		/// <returns>Speed cat</returns>
		public char SpeedToSpeedCat(uint speed)
		{
			// Uses the static table mapping, which needs neither a repository nor Country.
			return SpeedLimitTable.GetSpeedCat(speed, SPEED_UNITS);
		}

		public char LANE_CAT
		{
			get { return GetFlag(FlagCharIndex.LaneCatPosition); }
		}

		public char DIVIDER
		{
			get { return GetFlag(FlagCharIndex.DividerPosition); }
		}

		public char DIR_TRAVEL
		{
			get { return GetFlag(FlagCharIndex.DirTravelPosition); }
		}

		public char FERRY_TYPE
		{
			get { return GetFlag(FlagCharIndex.FerryTypePosition); }
		}

		public char ROUTE_TYPE
		{
			get { return GetFlag(FlagCharIndex.RouteTypePosition); }
		}

		public char PARITY
		{
			get
			{
				// Keeps only the low two bits of the character at index 7, so the result is a raw
				// character code from 0 to 3, not a digit character.
				return (char)(GetFlag(FlagCharIndex.ParityCountryPosition) & 0x03);
			}
		}

		public Country Country
		{
			get
			{
				// The lookup runs again on every read for as long as it keeps returning Unknown.
				if (m_country == Country.Unknown && file_num != -1)
				{
					// The upper bits of the parity character hold the country code; for example,
					// code 45 gives parity 1 and country code 11.
					int countryCode = GetFlag(FlagCharIndex.ParityCountryPosition) >> 2;
					var repo = SimpleRepository.GetById((uint)file_num);
					m_country = repo.GetCountryFromCode(countryCode);
				}

				return m_country;
			}
		}

		public bool LADDR_MIXED
		{
			// Because '0' is 48, a multiple of 4, subtracting it leaves the low two bits
			// unchanged, so bit 0 of the parity value decides the result.
			get { return (((PARITY - '0') & 0x01) == 1); }
		}

		public bool RADDR_MIXED
		{
			// The same reasoning as LADDR_MIXED applies, here testing bit 1 of the parity value.
			get { return (((PARITY - '0') & 0x02) == 2); }
		}

		public bool AR_AUTO
		{
			// Does the same bit test as GetFlag, written inline.
			get { return (bflags & (1u << (int)LINK_BIT_FLAGS.AR_AUTO)) != 0; }
		}

		public bool AR_BUS
		{
			get { return GetFlag(LINK_BIT_FLAGS.AR_BUS); }
		}

		public bool AR_TAXIS
		{
			get { return GetFlag(LINK_BIT_FLAGS.AR_TAXIS); }
		}

		public bool AR_CARPOOL
		{
			get { return GetFlag(LINK_BIT_FLAGS.AR_CARPOOL); }
		}

		public bool AR_PEDEST
		{
			get { return GetFlag(LINK_BIT_FLAGS.AR_PEDEST); }
		}

		public bool AR_TRUCK
		{
			get { return (bflags & (1u << (int)LINK_BIT_FLAGS.AR_TRUCK)) != 0; }
		}

		public bool AR_TRAFF
		{
			get { return (bflags & (1u << (int)LINK_BIT_FLAGS.AR_TRAFF)) != 0; }
		}

		public bool AR_DELIV
		{
			get { return GetFlag(LINK_BIT_FLAGS.AR_DELIV); }
		}

		public bool AR_EMERVEH
		{
			get { return (bflags & (1u << (int)LINK_BIT_FLAGS.AR_EMERVEH)) != 0; }
		}

		public bool PAVED
		{
			get { return GetFlag(LINK_BIT_FLAGS.PAVED); }
		}

		public bool PRIVATE
		{
			get { return GetFlag(LINK_BIT_FLAGS.PRIVATE); }
		}

		public bool FRONTAGE
		{
			get { return GetFlag(LINK_BIT_FLAGS.FRONTAGE); }
		}

		public bool BRIDGE
		{
			get { return GetFlag(LINK_BIT_FLAGS.BRIDGE); }
		}

		public bool TUNNEL
		{
			get { return GetFlag(LINK_BIT_FLAGS.TUNNEL); }
		}

		public bool RAMP
		{
			get { return (bflags & (1u << (int)LINK_BIT_FLAGS.RAMP)) != 0; }
		}

		public bool TOLLWAY
		{
			get { return (bflags & (1u << (int)LINK_BIT_FLAGS.TOLLWAY)) != 0; }
		}

		public bool POIACCESS
		{
			get { return GetFlag(LINK_BIT_FLAGS.POIACCESS); }
		}

		public bool CONTRACC
		{
			get { return GetFlag(LINK_BIT_FLAGS.CONTRACC); }
		}

		public bool ROUNDABOUT
		{
			get { return (bflags & (1u << (int)LINK_BIT_FLAGS.ROUNDABOUT)) != 0; }
		}

		public bool INTERINTER
		{
			get { return (bflags & (1u << (int)LINK_BIT_FLAGS.INTERINTER)) != 0; }
		}

		public bool UNDEFTRAFF
		{
			get { return GetFlag(LINK_BIT_FLAGS.UNDEFTRAFF); }
		}

		public bool MULTIDIGIT
		{
			get { return GetFlag(LINK_BIT_FLAGS.MULTIDIGIT); }
		}

		public bool MAXATTR
		{
			get { return GetFlag(LINK_BIT_FLAGS.MAXATTR); }
		}

		public bool SPECTRFIG
		{
			get { return GetFlag(LINK_BIT_FLAGS.SPECTRFIG); }
		}

		public bool INDESCRIB
		{
			get { return GetFlag(LINK_BIT_FLAGS.INDESCRIB); }
		}

        [Obsolete("RouteFlag.MANOEUVRE is Obsolete. Please use RouteFlag.MANEUVER instead.")]
		public bool MANOEUVRE
		{
			get { return MANEUVER; }
		}

		public bool MANEUVER
		{
			get { return (bflags & (1u << (int)LINK_BIT_FLAGS.MANEUVER)) != 0; }
		}

		public bool DIVIDERLEG
		{
			get { return (bflags & (1u << (int)LINK_BIT_FLAGS.DIVIDERLEG)) != 0; }
		}

		public bool INPROCDATA
		{
			get { return GetFlag(LINK_BIT_FLAGS.INPROCDATA); }
		}

		public bool FULL_GEOM
		{
			get { return GetFlag(LINK_BIT_FLAGS.FULL_GEOM); }
		}

		public bool URBAN
		{
			get { return GetFlag(LINK_BIT_FLAGS.URBAN); }
		}

		public bool JUNCTIONNM
		{
			get { return GetFlag(LINK_BIT_FLAGS.JUNCTIONNM); }
		}

		public bool EXITNUMBER
		{
			get { return GetFlag(LINK_BIT_FLAGS.EXITNUMBER); }
		}

		/// <summary>
		/// Widens the traversable check by also accepting emergency-vehicle access.
		/// </summary>
		internal bool DoesLookLikeRoad
		{
			get
			{
				return DoesLookLikeTraversableRoad
					|| AR_EMERVEH;
			}
		}

		internal bool DoesLookLikeTraversableRoad
		{
			get
			{
				// True when any one of the seven vehicle access bits is set; pedestrian and
				// emergency-vehicle access are not counted.
				return AR_AUTO
					|| AR_BUS
					|| AR_CARPOOL
					|| AR_DELIV
					|| AR_TAXIS
					|| AR_TRAFF
					|| AR_TRUCK;
			}
		}

		/// <summary>
		/// Bit positions within bflags, one name for each of the 32 bits from 0 to 31.
		/// </summary>
		[MakeNativeEnum("linkflags_gen.h", "LINK_BIT_FLAGS", "")]
		internal enum LINK_BIT_FLAGS : int
		{
			AR_AUTO = 0,
			AR_BUS = 1,
			AR_TAXIS = 2,
			AR_CARPOOL = 3,
			AR_PEDEST = 4,
			AR_TRUCK = 5,
			AR_TRAFF = 6,
			AR_DELIV = 7,
			AR_EMERVEH = 8,
			PAVED = 9,
			PRIVATE = 10,
			FRONTAGE = 11,
			BRIDGE = 12,
			TUNNEL = 13,
			RAMP = 14,
			TOLLWAY = 15,
			POIACCESS = 16,
			CONTRACC = 17,
			ROUNDABOUT = 18,
			INTERINTER = 19,
			UNDEFTRAFF = 20,
			MULTIDIGIT = 21,
			MAXATTR = 22,
			SPECTRFIG = 23,
			INDESCRIB = 24,
			MANEUVER = 25,
			DIVIDERLEG = 26,
			INPROCDATA = 27,
			FULL_GEOM = 28,
			URBAN = 29,
			JUNCTIONNM = 30,
			EXITNUMBER = 31
		};

		/// <summary>
		/// Character positions within cflags; the 12 positions match the 12 characters the
		/// constructor reads.
		/// </summary>
		internal enum FlagCharIndex : int
		{
			FuncClassPosition = 0,
			SpeedCatPosition = 1,
			LaneCatPosition = 2,
			DividerPosition = 3,
			DirTravelPosition = 4,
			FerryTypePosition = 5,
			RouteTypePosition = 6,
			ParityCountryPosition = 7,
			SpeedLimitHighPosition = 8,
			SpeedLimitLowPosition = 9,
			SpeedUnitsPosition = 10,
			SpeedLimitSourcePosition = 11
		};
	}
}
