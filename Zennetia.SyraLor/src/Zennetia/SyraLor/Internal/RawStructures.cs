using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeInterop;

namespace Zennetia.SyraLor.Internal
{
	// ========================================================
	// Structs for dealing with address objects
	// ========================================================
	[JSONSerializable]
	public class HMMGeocodeAddress : GeocodeAddress
	{
		[OptionalMember, Serialize]
		private string[] subregions = new string[0];

		//
		// Constructor, used when getting back HMM match results
		//
		public HMMGeocodeAddress( gb_geocode_addr address )
			: base( 4 )
		{
			// Slots are filled by FieldOrder position and must line up with the names returned by
			// GetFields, which the indexer uses to look them up.
			m_values[(int) FieldOrder.Primary] = MarshalString( address.street );
			m_values[(int) FieldOrder.Secondary] = MarshalString( address.city );
			m_values[(int) FieldOrder.Tertiary] = MarshalString( address.state );
			m_values[(int) FieldOrder.Postal] = MarshalString( address.post_code );

			Country = (Country)address.country;
			subregions = GBMarshalHelper.gb_address.ExtractConsecutiveNativeStrings(
				(uint)address.subregion_count,
				address.subregions );

			// The offset is kept only when it is a real value; Unknown or Empty leaves
			// StreetOffsets unset.
			if( address.street_offset != FeatureInfo.Unknown && address.street_offset != FeatureInfo.Empty )
			{
				StreetOffsets = new System.Collections.Generic.List<FeatureInfo>();
				StreetOffsets.Add( address.street_offset );
			}
		}

		/// <summary>
		/// Create a HmmGeocodeAddress with the details of a street address.
		/// </summary>
		public HMMGeocodeAddress( string street, string city, string region, string postcode, Country country, LatLon location )
			: base( 4 )
		{
			m_values[(int) FieldOrder.Primary] = street;
			m_values[(int) FieldOrder.Secondary] = city;
			m_values[(int) FieldOrder.Tertiary] = region;
			m_values[(int) FieldOrder.Postal] = postcode;

			Country = country;
			Location = location;
		}

		// Used for JSONSerialization - do not use.
		protected HMMGeocodeAddress() { }


		/// <summary>
		/// The order here matches the FieldOrder slots filled in the constructors, and the lang
		/// argument is ignored.
		/// </summary>
		/// <summary>
		/// The slot of each field in m_values, in the order GetFields names them.
		/// </summary>
		private enum FieldOrder
		{
			Primary = 0,
			Secondary = 1,
			Tertiary = 2,
			Postal = 3,
		}

		public override string[] GetFields( string lang ) { return new string[] { "street", "city", "region", "postcode" }; }

		/// <summary>
		/// Gets the street for the address, or null if it does not have a street.
		/// </summary>
		public override string Street { get { return this["street"]; } }

		/// <summary>
		/// Gets the city for the address, or null if it does not have a city.
		/// </summary>
		public override string City { get { return this["city"]; } }

		/// <summary>
		/// Gets all subregions for the address, or an empty array if the address does not have any subregions.
		/// </summary>
		public override string[] Subregions { get { return subregions; } }

		/// <summary>
		/// Gets the region, or null if it does not have a region.
		/// </summary>
		public override string Region { get { return this["region"]; } }

		/// <summary>
		/// Gets the postal code for the address, or null if it does not have a postal code.
		/// </summary>
		public override string PostalCode
		{
			get { return this["postcode"]; }
			internal set { this["postcode"] = value; }
		}
	}

	/// <summary>
	/// Structure connected to the internal "geocode_addr" structure
	/// </summary>
	/// <remarks>
	/// A geocode_addr structure corresponds to the <see cref="T:Zennetia.SyraLor.GeocodeAddress"/> class.
	/// For an overview, see <see cref="N:Zennetia.SyraLor.Internal"/>.
	/// </remarks>
	[MakeNativeStruct( "geocode_addr_gen.h", "geocode_addr", "geocode_addr" )]
	public struct gb_geocode_addr
	{
		/// <summary>
		/// The field order and types in this struct follow the native geocode_addr layout named in
		/// the attribute, so members must not be reordered, added or removed on the managed side
		/// alone.
		/// </summary>
		internal FeatureInfo street_offset;

		public int file_no;
		public int number;
		public int min_number;
		public int max_number;
		public int match_type;

		/// <summary>
		/// The number of subregions described by the 'subregions' field below.
		/// </summary>
		public int subregion_count;

		[CustomNativeType( "const utf8char*" )]
		public IntPtr street;

		[CustomNativeType( "MoreNameInfo" )]
		internal MoreNameInformation parsing;

		internal int basenameLen;
		internal int basenameLoc;
		internal int hasNameInfo;

		[CustomNativeType( "const utf8char*" )]
		public IntPtr city;

		[CustomNativeType( "char*" )]
		public IntPtr state;

		[CustomNativeType( "const char*" )]
		public IntPtr state_short;

		[CustomNativeType( "const char*" )]
		public IntPtr county;

		/// <summary>
		/// A null-delimited string of UTF8-encoded subregions
		/// </summary>
		[CustomNativeType( "const utf8char*" )]
		public IntPtr subregions;

		[CustomNativeType( "const char*" )]
		public IntPtr post_code;

		[CustomNativeType( "char*" )]
		public IntPtr post_code_suffix;

		public int zip;

		public uint lat;
		public uint lon;

		public uint intersect_lat;
		public uint intersect_lon;

		public int country;
		public int isShortState;

		[CustomNativeType( "int" )]
		internal CountryFileStructure file_type;

		internal int hasBounds;
		internal uint boundsBottom;
		internal uint boundsLeft;
		internal uint boundsTop;
		internal uint boundsRight;

		/// <summary>
		/// The native struct stores lon as X and lat as Y, so lon is passed first.
		/// </summary>
		internal LatLon LatLon { get { return LatLon.FromXY(lon, lat); } }
		
		/// <summary>
		/// Every string pointer is re-encoded into fresh native UTF-8 memory, so the clone owns its
		/// strings and needs its own Cleanup. street_offset, intersect_lat/lon, file_type and the
		/// bounds fields are not copied and stay at their default values in the clone.
		/// </summary>
		internal gb_geocode_addr Clone()
		{
			return new gb_geocode_addr
			{
				file_no = file_no,
				number = number,
				min_number = min_number,
				max_number = max_number,
				match_type = match_type,
				subregion_count = subregion_count,

				street = CloneString( street ),
				city = CloneString( city ),
				county = CloneString( county ),
				state = CloneString( state ),
				state_short = CloneString( state_short ),

				country = country,
				subregions = cloneConsecutiveStrings( subregions, subregion_count ),
				post_code = CloneString( post_code ),
				post_code_suffix = CloneString( post_code_suffix ),
				zip = zip,


				lat = lat,
				lon = lon,
				isShortState = isShortState,

				parsing = parsing,
				basenameLen = basenameLen,
				basenameLoc = basenameLoc,
				hasNameInfo = hasNameInfo
			};
		}

		/// <summary>
		/// A string key that uniquely identifies this object's data.
		/// Used in caching APIs.
		/// </summary>
		internal string Key
		{
			get
			{
				// Fields are joined with '|' in a fixed order, so reordering or adding a field
				// changes every key and misses any cached entries built the old way. Lat/lon,
				// country, file_no and match_type are not part of the key, so two addresses that
				// differ only there share a key.
				return string.Join( "|", new string[]
				{
					number.ToString(),
					min_number.ToString(),
					max_number.ToString(),
					StringUtil.ReadGBString( street ),
					StringUtil.ReadGBString( city ),
					StringUtil.ReadGBString( county ),
					StringUtil.ReadGBString( state ),
					StringUtil.ReadGBString( state_short ),
                    string.Join(",", GBMarshalHelper.gb_address.ExtractConsecutiveNativeStrings((uint)subregion_count, subregions)),
					StringUtil.ReadGBString( post_code ),
					StringUtil.ReadGBString( post_code_suffix )
				} );
			}
		}

		/// <summary>
		/// A null pointer stays null rather than becoming an empty native string, so the clone
		/// keeps the "field absent" state of the source.
		/// </summary>
		private static IntPtr CloneString( IntPtr parent )
		{
			IntPtr result = IntPtr.Zero;
			if( parent != IntPtr.Zero )
			{
				result = StringUtil.ToNativeUtf8( StringUtil.ReadGBString( parent ) );
			}
			return result;
		}

		// subregion strings 
		private static IntPtr cloneConsecutiveStrings( IntPtr parent, int count )
		{
			var strings = GBMarshalHelper.gb_address.ExtractConsecutiveNativeStrings( (uint)count, parent );
			string joined = string.Join("\0", strings );
			return StringUtil.ToNativeUtf8( joined );
		}


		/// <summary>
		/// Frees every native string this struct points to and then zeroes the pointers, so a
		/// second call or a later Key/Clone does not touch freed memory. Only call this on an
		/// instance whose strings were allocated here, such as one made by Clone.
		/// </summary>
		internal void Cleanup()
		{
				
			NativeMemory.Free( street );
			NativeMemory.Free( city );
			NativeMemory.Free( state );
			NativeMemory.Free( state_short );
			NativeMemory.Free( county );
			NativeMemory.Free( post_code );
			NativeMemory.Free( post_code_suffix );
			NativeMemory.Free( subregions );

			street = IntPtr.Zero;
			city = IntPtr.Zero;
			state = IntPtr.Zero;
			state_short = IntPtr.Zero;
			county = IntPtr.Zero;
			post_code = IntPtr.Zero;
			post_code_suffix = IntPtr.Zero;
			subregions = IntPtr.Zero;
		}
	}

	[global::Zennetia.SyraLor.Internal.Unobfuscated]
	public class StreetAddressMatch
	{
		public int fileNo;
		public Confidence confidence;
		public string original_name;
		public int original_number;

		// The actual values of the fields. Whether they're found here is dependent on
		// which fields the country HMM has been trained to find.
		public int number;
		public string prefix;
		public string bf_type;
		public string name;
		public string af_type;
		public string suffix;

		public string postcode;
		public string city;
		public bool cityHasBeenInferred;
		public string region;
		public string[] subregion;

		public bool probably_street;

		public GeocodeAddress addr;
		public bool dupe;

		public StreetAddressMatch[] cross_street;

		/// <summary>
		/// Starts at a very large distance so that any real measured distance compares as closer.
		/// </summary>
		public double DistanceFromRequestedCity = 9.9999999999e+10;
		public int highway_type;
		public int highway_number;

		internal SEARCH_TYPE found_by;
		internal bool backup;

		public StreetAddressMatch() { }

		/// <summary>
		/// The subregion array is copied into a new array, but addr and cross_street are shared
		/// references with the source. The backup field and DistanceFromRequestedCity are not
		/// copied, so the copy keeps their default values.
		/// </summary>
		public StreetAddressMatch( StreetAddressMatch copy )
		{
			fileNo = copy.fileNo;
			confidence = copy.confidence;

			number = copy.number;
			prefix = copy.prefix;
			bf_type = copy.bf_type;
			name = copy.name;
			af_type = copy.af_type;
			suffix = copy.suffix;

			postcode = copy.postcode;
			city = copy.city;
			cityHasBeenInferred = copy.cityHasBeenInferred;
			region = copy.region;
			if( copy.subregion != null )
			{
				subregion = new string[copy.subregion.Length];
				Array.Copy( copy.subregion, subregion, copy.subregion.Length );
			}

			probably_street = copy.probably_street;

			addr = copy.addr;
			dupe = copy.dupe;

			cross_street = copy.cross_street;

			highway_type = copy.highway_type;
			highway_number = copy.highway_number;

			found_by = copy.found_by;

			original_number = copy.original_number;
			original_name = copy.original_name;
		}

		public override string ToString()
		{
			// Empty and null parts are dropped before joining, so missing fields leave no blank "
			// |  | " gaps; a null subregion is treated as an empty array.
			var fields = new string[] { prefix, bf_type, name, af_type, suffix, city, region, postcode };

			return string.Join (" | ", ArrayUtils.FindAll(ArrayUtils.Concat(fields, subregion ?? new string[0]), 
				value => !string.IsNullOrEmpty(value)));
		}
	}
}
