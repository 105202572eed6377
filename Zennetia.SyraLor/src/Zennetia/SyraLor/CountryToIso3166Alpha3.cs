/*
 * Turns a Country enum value into its three-letter ISO 3166-1 alpha-3 string using a single static
 * switch. The class holds no state, so callers use the static ToString method directly and never
 * need an instance. Every result is three characters long: either an uppercase country code or the
 * placeholder "---". Because Unknown and every unmatched value both give "---", a caller cannot
 * tell those two cases apart from the result.
 */
using System.Data.Common;
using System.Data.Odbc;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Timers;
using System.Web.Caching;
using System.Web.Security;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Web;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// Keeps this type out of COM type libraries and hidden from COM clients, even if the assembly
	/// as a whole is exposed to COM.
	/// </summary>
	[ComVisibleAttribute(false)]
	public class CountryToIso3166Alpha3
	{
		/// <summary>
		/// The constructor sets nothing, because the only other member is static and instances
		/// carry no data.
		/// </summary>
		public CountryToIso3166Alpha3() { }

		/// <summary>
		/// Converts a syralor country id to the correct Iso3166 Alpha 3 code.
		/// </summary>
		/// <remarks>
		/// All non-contiguous island countries are mapped to their correct parents. Anything that cannot be mapped returns "---".
		/// </remarks>
		public static string ToString(Country country)
		{
			// Each case returns at once, so there is no fall-through and the order of cases does
			// not change any result. An enum member added without a case drops to the final return
			// and yields "---". The codes do not always follow the English names, so each one must
			// be entered by hand. For example, Country.Germany gives "DEU" and Country.Switzerland
			// gives "CHE".
			switch (country)
			{
				// Unknown returns the same placeholder as the final fallback. The placeholder is
				// three characters wide, like a real code, so consumers that expect fixed-width
				// values still get three characters.
				case Country.Unknown: return "---";
				// The first few cases sit ahead of the alphabetical run, but because each case
				// returns on its own, this placement has no effect.
				case Country.USA: return "USA";
				case Country.Canada: return "CAN";
				case Country.Mexico: return "MEX";
				case Country.UK: return "GBR";
				case Country.Ireland: return "IRL";
				case Country.TrinidadTobago: return "TTO";
				case Country.Afghanistan: return "AFG";
				case Country.Albania: return "ALB";
				case Country.Algeria: return "DZA";
				case Country.AmericanSamoa: return "ASM";
				case Country.Andorra: return "AND";
				case Country.Angola: return "AGO";
				case Country.Anguilla: return "AIA";
				case Country.Antarctica: return "ATA";
				case Country.AntiguaandBarbuda: return "ATG";
				case Country.Argentina: return "ARG";
				case Country.Armenia: return "ARM";
				case Country.Aruba: return "ABW";
				case Country.Australia: return "AUS";
				case Country.Austria: return "AUT";
				case Country.Azerbaijan: return "AZE";
				case Country.Bahamas: return "BHS";
				case Country.Bahrain: return "BHR";
				case Country.Bangladesh: return "BGD";
				case Country.Barbados: return "BRB";
				case Country.Belarus: return "BLR";
				case Country.Belgium: return "BEL";
				case Country.Belize: return "BLZ";
				case Country.Benin: return "BEN";
				case Country.Bermuda: return "BMU";
				case Country.Bhutan: return "BTN";
				case Country.Bolivia: return "BOL";
				case Country.BosniaAndHerzegovina: return "BIH";
				case Country.Botswana: return "BWA";
				case Country.Brazil: return "BRA";
				case Country.BritishVirginIslands: return "VGB";
				case Country.Brunei: return "BRN";
				case Country.Bulgaria: return "BGR";
				case Country.BurkinaFaso: return "BFA";
				case Country.Burundi: return "BDI";
				case Country.Cambodia: return "KHM";
				case Country.Cameroon: return "CMR";
				case Country.CapeVerde: return "CPV";
				case Country.CaymanIslands: return "CYM";
				case Country.CentralAfricanRepublic: return "CAF";
				case Country.Chad: return "TCD";
				case Country.Chile: return "CHL";
				case Country.China: return "CHN";
				case Country.Colombia: return "COL";
				case Country.Comoros: return "COM";
				case Country.Congo: return "COG";
				case Country.CongoDR: return "COD";
				case Country.CookIslands: return "COK";
				case Country.CostaRica: return "CRI";
				case Country.Croatia: return "HRV";
				case Country.Cuba: return "CUB";
				case Country.Cyprus: return "CYP";
				case Country.CzechRepublic: return "CZE";
				case Country.Denmark: return "DNK";
				case Country.Djibouti: return "DJI";
				case Country.Dominica: return "DMA";
				case Country.DominicanRepublic: return "DOM";
				case Country.EastTimor: return "TLS";
				case Country.Ecuador: return "ECU";
				case Country.Egypt: return "EGY";
				case Country.ElSalvador: return "SLV";
				case Country.EquatorialGuinea: return "GNQ";
				case Country.Eritrea: return "ERI";
				case Country.Estonia: return "EST";
				case Country.Ethiopia: return "ETH";
				// Maps to the parent's code rather than a code of its own. As a result, "AUS"
				// comes from both this value and Country.Australia, and the original value cannot
				// be recovered by reversing the mapping.
				case Country.ExternalTerritoriesofAustralia: return "AUS";
				case Country.FalklandIslands: return "FLK";
				case Country.FaroeIslands: return "FRO";
				case Country.FijiIslands: return "FJI";
				case Country.Finland: return "FIN";
				case Country.France: return "FRA";
				case Country.FrenchGuiana: return "GUF";
				case Country.FrenchPolynesia: return "PYF";
				case Country.FrenchSouthernTerritories: return "ATF";
				case Country.Gabon: return "GAB";
				case Country.Gambia: return "GMB";
				case Country.Georgia: return "GEO";
				case Country.Germany: return "DEU";
				case Country.Ghana: return "GHA";
				case Country.Gibraltar: return "GIB";
				case Country.Greece: return "GRC";
				case Country.Greenland: return "GRL";
				case Country.Grenada: return "GRD";
				case Country.Guadeloupe: return "GLP";
				case Country.Guam: return "GUM";
				case Country.Guatemala: return "GTM";
				// The combined enum member gets the single Guernsey code. No separate value is
				// produced for Alderney.
				case Country.GuernseyandAlderney: return "GGY";
				case Country.Guinea: return "GIN";
				case Country.GuineaBissau: return "GNB";
				case Country.Guyana: return "GUY";
				case Country.Haiti: return "HTI";
				case Country.Honduras: return "HND";
				case Country.Hungary: return "HUN";
				case Country.Iceland: return "ISL";
				case Country.India: return "IND";
				case Country.Indonesia: return "IDN";
				case Country.Iran: return "IRN";
				case Country.Iraq: return "IRQ";
				case Country.Israel: return "ISR";
				case Country.Italy: return "ITA";
				case Country.IvoryCoast: return "CIV";
				case Country.Jamaica: return "JAM";
				case Country.Japan: return "JPN";
				case Country.Jersey: return "JEY";
				case Country.Jordan: return "JOR";
				case Country.Kazakhstan: return "KAZ";
				case Country.Kenya: return "KEN";
				case Country.Kiribati: return "KIR";
				case Country.NorthKorea: return "PRK";
				case Country.SouthKorea: return "KOR";
				case Country.Kuwait: return "KWT";
				case Country.Kyrgyzstan: return "KGZ";
				case Country.Laos: return "LAO";
				case Country.Latvia: return "LVA";
				case Country.Lebanon: return "LBN";
				case Country.Lesotho: return "LSO";
				case Country.Liberia: return "LBR";
				case Country.Libya: return "LBY";
				case Country.Liechtenstein: return "LIE";
				case Country.Lithuania: return "LTU";
				case Country.Luxembourg: return "LUX";
				case Country.Macedonia: return "MKD";
				case Country.Madagascar: return "MDG";
				case Country.Malawi: return "MWI";
				case Country.Malaysia: return "MYS";
				case Country.Maldives: return "MDV";
				case Country.Mali: return "MLI";
				case Country.Malta: return "MLT";
				case Country.MarshallIslands: return "MHL";
				case Country.Martinique: return "MTQ";
				case Country.Mauritania: return "MRT";
				case Country.Mauritius: return "MUS";
				case Country.Mayotte: return "MYT";
				case Country.Micronesia: return "FSM";
				case Country.Moldova: return "MDA";
				case Country.Monaco: return "MCO";
				case Country.Mongolia: return "MNG";
				case Country.Montserrat: return "MSR";
				case Country.Morocco: return "MAR";
				case Country.Mozambique: return "MOZ";
				case Country.Myanmar: return "MMR";
				case Country.Namibia: return "NAM";
				case Country.Nauru: return "NRU";
				case Country.Nepal: return "NPL";
				case Country.Netherlands: return "NLD";
				// Returns a code for a grouping that the enum treats as separate from
				// Country.Netherlands, which gives "NLD".
				case Country.NetherlandsAntilles: return "ANT";
				case Country.NewCaledonia: return "NCL";
				case Country.NewZealand: return "NZL";
				case Country.Nicaragua: return "NIC";
				case Country.Niger: return "NER";
				case Country.Nigeria: return "NGA";
				case Country.Niue: return "NIU";
				case Country.NorfolkIsland: return "NFK";
				case Country.NorthernMarianaIslands: return "MNP";
				case Country.Norway: return "NOR";
				case Country.Oman: return "OMN";
				case Country.Pakistan: return "PAK";
				case Country.Palau: return "PLW";
				case Country.Palestine: return "PSE";
				case Country.Panama: return "PAN";
				case Country.PapuaNewGuinea: return "PNG";
				case Country.Paraguay: return "PRY";
				case Country.Peru: return "PER";
				case Country.Philippines: return "PHL";
				case Country.Poland: return "POL";
				case Country.Portugal: return "PRT";
				case Country.PuertoRico: return "PRI";
				case Country.Qatar: return "QAT";
				case Country.Reunion: return "REU";
				case Country.Romania: return "ROU";
				case Country.Russia: return "RUS";
				case Country.Rwanda: return "RWA";
				case Country.SaintHelena: return "SHN";
				case Country.SaintKittsandNevis: return "KNA";
				case Country.SaintLucia: return "LCA";
				case Country.SaintPierreandMiquelon: return "SPM";
				case Country.SaintVincentandTheGrenadines: return "VCT";
				case Country.Samoa: return "WSM";
				case Country.SanMarino: return "SMR";
				case Country.SaudiArabia: return "SAU";
				case Country.Senegal: return "SEN";
				case Country.Serbia: return "SRB";
				case Country.Seychelles: return "SYC";
				case Country.SierraLeone: return "SLE";
				case Country.Singapore: return "SGP";
				case Country.Slovakia: return "SVK";
				case Country.Slovenia: return "SVN";
				// This case and the next two map grouped smaller territories to their parent's
				// code. Together with the Australian external territories, these are the four
				// cases where two enum members share one output code, so the mapping is not
				// one-to-one.
				case Country.SmallerTerritoriesofChile: return "CHL";
				case Country.SmallerTerritoriesofNorway: return "NOR";
				case Country.SmallerTerritoriesoftheUK: return "GBR";
				case Country.SolomonIslands: return "SLB";
				case Country.Somalia: return "SOM";
				case Country.SouthAfrica: return "ZAF";
				case Country.Spain: return "ESP";
				case Country.SriLanka: return "LKA";
				case Country.Sudan: return "SDN";
				case Country.Suriname: return "SUR";
				// Keeps its own code rather than NOR, so this member and the smaller Norwegian
				// territories give different results.
				case Country.SvalbardandJanMayen: return "SJM";
				case Country.Swaziland: return "SWZ";
				case Country.Sweden: return "SWE";
				case Country.Switzerland: return "CHE";
				case Country.Syria: return "SYR";
				case Country.SaoTomeandPrincipe: return "STP";
				case Country.Taiwan: return "TWN";
				case Country.Tajikistan: return "TJK";
				case Country.Tanzania: return "TZA";
				case Country.Thailand: return "THA";
				case Country.Togo: return "TGO";
				case Country.Tokelau: return "TKL";
				case Country.Tonga: return "TON";
				case Country.Tunisia: return "TUN";
				case Country.Turkey: return "TUR";
				case Country.Turkmenistan: return "TKM";
				case Country.TurksandCaicosIslands: return "TCA";
				case Country.Tuvalu: return "TUV";
				case Country.Uganda: return "UGA";
				case Country.Ukraine: return "UKR";
				case Country.UnitedArabEmirates: return "ARE";
				// Has a distinct code of its own instead of being folded into "USA".
				case Country.UnitedStatesMinorOutlyingIslands: return "UMI";
				case Country.Uruguay: return "URY";
				case Country.Uzbekistan: return "UZB";
				case Country.Vanuatu: return "VUT";
				case Country.VaticanCity: return "VAT";
				case Country.Venezuela: return "VEN";
				case Country.Vietnam: return "VNM";
				case Country.VirginIslandsoftheUnitedStates: return "VIR";
				case Country.WallisandFutuna: return "WLF";
				case Country.WesternSahara: return "ESH";
				case Country.Yemen: return "YEM";
				case Country.Zambia: return "ZMB";
				case Country.Zimbabwe: return "ZWE";
				// These cases follow the alphabetical run. As with the rest of the switch, their
				// position does not affect the result.
				case Country.HongKong: return "HKG";
				case Country.Macau: return "MAC";
				case Country.Montenegro: return "MNE";
				// XKX is not an officially assigned ISO 3166-1 code but a widely used
				// user-assigned one. Consumers that check codes against the official list may
				// therefore reject it.
				case Country.Kosovo: return "XKX";
				case Country.SouthSudan: return "SSD";
			}

			// Reached when the value matches no case, for example an integer cast to Country that
			// is not a defined member, or a member with no case above. Because of this fallback,
			// the method never throws on an unexpected value and never returns null.
			return "---";
		}
	}
}
