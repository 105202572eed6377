/*
 * Converts US and Canadian state and province names between full names and abbreviations, and
 * holds regular-expression alternation fragments for state abbreviations, full state names, ZIP
 * codes, directional prefixes and French street-type words. Both conversions first look for a
 * geocoder that implements IStateMapProvider, obtained from the current thread's repository when
 * it is a LocalRepository. When no such provider is found, they fall back to the built-in lists,
 * which pair full names and abbreviations by position. LengthenState also keeps a small shared
 * cache of its results, guarded by a lock.
 */
using System;
using Zennetia.SyraLor.Repositories;
using NativeInterop;

namespace Zennetia.SyraLor.Internal
{
	/// <summary>Access to geographic coding services.</summary>
	[Unobfuscated, System.Runtime.InteropServices.ComVisible( false )]
	class GeoCoderInt
	{
		#region Constants
		/// <summary>
		/// Lower-case alternation with no anchors or group. The order matches the US part of
		/// LongStates entry for entry, including the repeated "vi" that pairs with the two Virgin
		/// Islands spellings.
		/// </summary>
		internal const string UsStateAbbreviationsAsRegex = "al|ak|as|az|ar|ca|co|ct|dc|de|fl|ga|gu|hi|id|il|in|ia|ks|ky|la|me|mh|md|ma|mi|mn|ms|mo|mt|ne|nv|nh|nj|nm|ny|nc|nd|mp|oh|ok|or|pa|pr|ri|sc|sd|tn|tx|ut|vt|vi|vi|va|wa|wv|wi|wy";
		internal const string CanadaStateAbbreviationsAsRegex = "ab|bc|mb|nb|nf|nl|ns|nt|nu|on|pe|qc|sk|yt";
		/// <summary>
		/// The US list followed by the Canadian list, in the same order as LongStates. ShortenState
		/// and GetLongState rely on both lists having equal length and matching positions.
		/// </summary>
		internal const string StateAbbreviationsAsRegex = "al|ak|as|az|ar|ca|co|ct|dc|de|fl|ga|gu|hi|id|il|in|ia|ks|ky|la|me|mh|md|ma|mi|mn|ms|mo|mt|ne|nv|nh|nj|nm|ny|nc|nd|mp|oh|ok|or|pa|pr|ri|sc|sd|tn|tx|ut|vt|vi|vi|va|wa|wv|wi|wy|ab|bc|mb|nb|nf|nl|ns|nt|nu|on|pe|qc|sk|yt";

		/// <summary>
		/// Compound directions are listed before single words, so the regex alternation tries
		/// "northwest" before "north" at the same position. The match is captured in the group
		/// "prefix".
		/// </summary>
		internal const string PrefixesAsRegex = "(?<prefix>northwest|northeast|southwest|southeast|north|south|west|east|ne|nw|se|sw|n|s|so|e|w|st|saint)";

		/// <summary>
		/// Lowercases the French street-type alternation on every read. Optional article groups
		/// such as "( de( l'| la)?)" let "rue de la" match as one type.
		/// </summary>
		internal static string TypeBeforesAsRegex {
			get {
				return @"allée( de( l'| la)?| des| du| les| à)?|ancienne route|autoroute( de( l'| la)?| des| du)?|ave|av|avenue( au| d'| de( l'| la)?| des| du| la)?|boulevard( d'| de( l'| la)?| des| du| le| les)?|calle|carrefour du|carré( d'| de( l'| la)?| des| du)?|cercle( des)?|chaussée des|chemin( au| aux| chez| d'| de( ceinture du| front du| l'| la| ligne de la)?| des| du| à)?|cité|concession|cordon du|cour( du)?|cours( des| du)?|croissant( d'| de( l'| la)?| des| du)?|côte( d'| de( l'| la)?| des|côte du|côte à)?|descente( de( la)?)?|domaine( du)?|dréve|escalier( de la| des)?|esplanade|impasse( d'| de( l'| la)?| des| du)?|jetée|les jardins de|ligne des|marché|montée( d'| de( l'| la)?| des| du| à)?|parc( de( l')?|parc du)?|passage( du)?|passerelle( du)?|petit rang|petite côte des|place( au| d'| de( l'| la)?| des| du| l')?|plateau|pont( de| de( l'| la)| des| du)?|porte( des)?|promenade( de( l'| la)?| des| du)?|quai|rang|rang d'|rang de|rang de l'|rang de la|rang des|rang du|rond-point|route|route d'|route de|route de l'|route de la|route des|route du|route à|route à la|rue( au| chez| d'| de( l'| la)?| des| du| l'| la| le| les| sur la| à)?|ruelle( de( l'| la)?| des| du)?|sentier( de( l'| la)?| des| du)?|terrasse( d'| de( l'| la)?| des| du)?|trait-carré( de la)?|traverse( de( la)?| des| du| l')?|vallée des|vieux chemin( de)?|via|village( de)?|ville de|voie( de| des)?|île( de la| du)?".ToLower();
			}
		}
		internal const string LongStates = @"Alabama|Alaska|American Samoa|Arizona|Arkansas|California|Colorado|Connecticut|District of Columbia|Delaware|Florida|Georgia|Guam|Hawaii|Idaho|Illinois|Indiana|Iowa|Kansas|Kentucky|Louisiana|Maine|Marshall Islands|Maryland|Massachusetts|Michigan|Minnesota|Mississippi|Missouri|Montana|Nebraska|Nevada|New Hampshire|New Jersey|New Mexico|New York|North Carolina|North Dakota|Northern Mariana Islands|Ohio|Oklahoma|Oregon|Pennsylvania|Puerto Rico|Rhode Island|South Carolina|South Dakota|Tennessee|Texas|Utah|Vermont|Us Virgin Islands|U.S. Virgin Islands|Virginia|Washington|West Virginia|Wisconsin|Wyoming|Alberta|British Columbia|Manitoba|New Brunswick|Newfoundland and Labrador|Newfoundland and Labrador|Nova Scotia|Northwest Territories|Nunavut|Ontario|Prince Edward Island|Quebec|Saskatchewan|Yukon Territory";
		internal const string UsLongStateNames = @"Alabama|Alaska|American Samoa|Arizona|Arkansas|California|Colorado|Connecticut|District of Columbia|Delaware|Florida|Georgia|Guam|Hawaii|Idaho|Illinois|Indiana|Iowa|Kansas|Kentucky|Louisiana|Maine|Marshall Islands|Maryland|Massachusetts|Michigan|Minnesota|Mississippi|Missouri|Montana|Nebraska|Nevada|New Hampshire|New Jersey|New Mexico|New York|North Carolina|North Dakota|Northern Mariana Islands|Ohio|Oklahoma|Oregon|Pennsylvania|Puerto Rico|Rhode Island|South Carolina|South Dakota|Tennessee|Texas|Utah|Vermont|Us Virgin Islands|U.S. Virgin Islands|Virginia|Washington|West Virginia|Wisconsin|Wyoming";
		internal const string CanadaLongStateNames = @"Alberta|British Columbia|Manitoba|New Brunswick|Newfoundland and Labrador|Newfoundland and Labrador|Nova Scotia|Northwest Territories|Nunavut|Ontario|Prince Edward Island|Quebec|Saskatchewan|Yukon Territory";
		/// <summary>
		/// Five digits in group "prefix", then an optional hyphen and a 2- or 4-digit "suffix". For
		/// example, "12345-6789" gives prefix 12345 and suffix 6789.
		/// </summary>
		internal const string ZipExp = "(?<prefix>[0-9]{5})(-?(?<suffix>[0-9]{2}([0-9]{2})?))?";
		#endregion Constants

		/// <summary>
		/// Lower-case full names, indexed in parallel with __shortStates.
		/// </summary>
		private static string[] __longStates = LongStates.ToLower().Split( '|' );
		private static string[] __shortStates = StateAbbreviationsAsRegex.Split( '|' );

		private const int StateAbbreviationCacheSize = 20;
		/// <summary>
		/// Holds up to 20 LengthenState results, keyed by the caller's raw input and the country.
		/// </summary>
		private static BoundedCache<Pair<string, Country>, string> __stateAbbreviationCache = new BoundedCache<Pair<string, Country>, string>( StateAbbreviationCacheSize );
		private static object __stateAbbreviationLock = new object();

		/// <summary>
		/// Lower-case full names and abbreviations joined into one alternation.
		/// </summary>
		protected static string __fullStates = LongStates.ToLower()+"|"+StateAbbreviationsAsRegex;

		#region Public methods

		public GeoCoderInt()
		{
		}

		#endregion Public methods

		#region Internal methods

		/// <summary>
		///  Converts a state name to its upper-case abbreviation where one is known.
		/// </summary>
		/// <param name="state">The state name or abbreviation.</param>
		/// <param name="country">The country of the state.</param>
		public static string ShortenState(string state, Country country)
		{
            // repo stays null unless the current thread's repository is a LocalRepository. A null
            // repo selects the built-in table branch below.
            IGeoCoder repo = null;
            LocalRepository localRepository = Repository.CurrentThreadRepository as LocalRepository;
            if (localRepository != null)
                repo = localRepository.GetGeoCoder(country);

            IStateMapProvider statemap = repo as IStateMapProvider;

			if ( statemap != null ) 
			{
				// The provider is queried with a lower-cased, normalized key, but the caller's
				// original text is what gets returned if only GetLongState recognises it.
				string key = state.ToLower();
				StringUtil.NormalizeInPlace(ref key);
				try
				{
					// The provider signals an unknown name with ArgumentOutOfRangeException. If
					// the key is already an abbreviation, the long-name lookup below succeeds and
					// the input is returned unchanged.
					key = statemap.GetAbbrevState(key);
					return key.ToUpper();
				}
				catch(ArgumentOutOfRangeException)
				{
					try
					{
						key = statemap.GetLongState(key);
						return state;
					}
					catch(ArgumentOutOfRangeException)
					{
						// Neither lookup knew the key, so the original input is reported.
						throw new StateNotFoundException(state);
					}

				}
			}
			else
			{
                // statemap is always null in this branch. A non-null repo whose geocoder has no
                // state map leaves the input as it is.
                if (statemap == null && repo != null)
					return state;
				else
				{
                    if (country != Country.USA && country != Country.Canada) return state;

					// Full names are matched case-insensitively and mapped by index. For example,
					// "Texas" finds the same position as "tx" and returns "TX".
					for(int i = 0; i < __longStates.Length; i++)
					{
						if(String.Compare(__longStates[i], state, StringComparison.InvariantCultureIgnoreCase) == 0)
							return __shortStates[i].ToUpper();
					}
					// Input that is already an abbreviation is only uppercased, e.g. "on" becomes
					// "ON". Unknown input falls through and is returned unchanged.
					for(int i = 0; i < __shortStates.Length; i++)
					{
						if(String.Compare(__shortStates[i], state, StringComparison.InvariantCultureIgnoreCase) == 0)
							return __shortStates[i].ToUpper();
					}
					return state;
				}
			}
		}
	
		/// <summary>
		/// Sets first letter of each word to uppercase.
		/// </summary>
		static string Dress( string name )
		{
			// Builds the result one character at a time. Empty input returns an empty string.
			string dressedName = string.Empty;
			for(int i = 0; i < name.Length; i++)
			{
				// A letter is capitalised at the start of the text or after a space, '(' or '-';
				// all other letters are lowercased. For example, "trait-carré" becomes
				// "Trait-Carré".
				if(i == 0 || name[i-1] == ' ')
					dressedName += char.ToUpper(name[i]).ToString();
				else if(name[i-1] == '(' || name[i-1] == '-')
					dressedName += char.ToUpper(name[i]).ToString();
				else
					dressedName += char.ToLower(name[i]).ToString();
			}
			return dressedName.Trim();
		}

		internal static string LengthenState( string state, Country country )
		{
            // The key uses the input before normalization, so differently written inputs get
            // separate cache entries.
            Pair<string,Country> cacheKey = new Pair<string, Country>(state, country);

			// The lock covers only the cache reads and writes. Two threads that miss at the same
			// time both compute the value, and the later write simply replaces the earlier one.
			lock(__stateAbbreviationLock)
			{
                if (__stateAbbreviationCache.ContainsKey(cacheKey))
				{
                    return __stateAbbreviationCache[cacheKey];
				}
			}

			StringUtil.NormalizeInPlace(ref state);
            IStateMapProvider statemap = GetStateMapProviderForCountry(country);

            string longState = GetLongState(state, statemap);

			if(longState == null)
			{
				// With no mapping found, the input is title-cased, e.g. "new york" becomes "New
				// York".
				longState = Dress(state);
			}

            lock (__stateAbbreviationLock)
            {
                __stateAbbreviationCache[cacheKey] = longState;
            }

			return longState;
		}

        private static IStateMapProvider GetStateMapProviderForCountry(Country country)
        {
            try
            {
                // A thread with no repository set counts as having no provider.
                return GetStateMapProviderForCountry(country, Repository.CurrentThreadRepository);
            }
            catch (Exceptions.RepositoryNotSetException)
            {

            }
            return null;
        }

        private static IStateMapProvider GetStateMapProviderForCountry(Country country, Repository repo)
        {
            LocalRepository localRepository;
            if ((localRepository = repo as LocalRepository) != null)
            {
                // Only a LocalRepository can supply a geocoder. The "as" cast yields null when
                // that geocoder has no state map.
                return localRepository.GetGeoCoder(country) as IStateMapProvider;
            }
            return null;
        }

        private static string GetLongState(string state, IStateMapProvider statemap)
        {
            string longState = null;

            if (statemap != null)
            {
                try
                {
                    string mappedState = statemap.GetLongState(state);

                    // A mapped name that differs from the input only in case leaves longState
                    // null, so the built-in table is consulted next.
                    if (mappedState.ToLower() != state)
                        longState = Dress(mappedState);
                }
                catch (StateNotFoundException)
                {
                    // The provider rejected the name, so the normalized input is kept as it is,
                    // without title-casing.
                    longState = state;
                }
            }
            if (longState == null)
            {
                for (int i = 0; i < __shortStates.Length; i++)
                {
                    // The comparison is case-sensitive against lower-case abbreviations. "tx" maps
                    // to "Texas", and the first "vi" entry gives "Us Virgin Islands".
                    if (__shortStates[i] == state)
                    {
                        longState = Dress(__longStates[i]);
                        break;
                    }
                }
            }
            // Null means no mapping was found, and the caller then applies Dress to the input.
            return longState;
        }

		#endregion Internal methods
	}
}
