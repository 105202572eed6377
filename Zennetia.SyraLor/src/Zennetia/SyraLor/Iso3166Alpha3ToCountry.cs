/*
 * Converts a three-letter ISO 3166-1 alpha-3 country code into the Country enumeration with a
 * single static switch, keeping no state. Any string without a case, including lowercase codes,
 * two-letter codes and null, gives Country.Unknown. The order of the cases has no effect on the
 * result.
 */
using System.Runtime.InteropServices;


namespace Zennetia.SyraLor
{
    /// <summary>
    /// A helper class use to translate from a country code to a Country value
    /// </summary>
		[ComVisible(false)]
    public class Iso3166Alpha3ToCountry
    {
        /// <summary>
        /// Translates a string representing a Alpha3 ISO-3166 to a Country.
        /// </summary>
        /// <param name="iSOCountryCode"></param>
        /// <returns></returns>
        public static Country ToCountry(string iSOCountryCode)
        {
            // A C# switch on a string uses exact, case-sensitive ordinal equality with no
            // trimming. So "gbr", " GBR" and "GB" all fall to default, and a null argument also
            // reaches default instead of throwing.
            switch (iSOCountryCode)
            {
                // This placeholder code is mapped explicitly to Unknown, the same value as
                // default, so callers cannot tell it apart from an unrecognised code.
                case "---": return Country.Unknown;
                // These first six cases are not in alphabetical order, unlike most of the list.
                // Case labels must be unique constants, so a duplicate code would fail to compile
                // rather than shadow an earlier case.
                case "USA": return Country.USA;
                case "CAN": return Country.Canada;
                case "MEX": return Country.Mexico;
                // The enumeration member names do not follow the code letters, as with GBR to UK
                // here. A new case must name the exact enum member, not one guessed from the code.
                case "GBR": return Country.UK;
                case "IRL": return Country.Ireland;
                // Trinidad and Tobago is grouped with the first entries rather than placed at T.
                // Moving it changes nothing.
                case "TTO": return Country.TrinidadTobago;
                case "AFG": return Country.Afghanistan;
                case "ALB": return Country.Albania;
                case "DZA": return Country.Algeria;
                case "ASM": return Country.AmericanSamoa;
                case "AND": return Country.Andorra;
                case "AGO": return Country.Angola;
                case "AIA": return Country.Anguilla;
                case "ATA": return Country.Antarctica;
                case "ATG": return Country.AntiguaandBarbuda;
                case "ARG": return Country.Argentina;
                case "ARM": return Country.Armenia;
                case "ABW": return Country.Aruba;
                case "AUS": return Country.Australia;
                case "AUT": return Country.Austria;
                case "AZE": return Country.Azerbaijan;
                case "BHS": return Country.Bahamas;
                case "BHR": return Country.Bahrain;
                case "BGD": return Country.Bangladesh;
                case "BRB": return Country.Barbados;
                case "BLR": return Country.Belarus;
                case "BEL": return Country.Belgium;
                case "BLZ": return Country.Belize;
                case "BEN": return Country.Benin;
                case "BMU": return Country.Bermuda;
                case "BTN": return Country.Bhutan;
                case "BOL": return Country.Bolivia;
                // Member capitalisation is not uniform: this one is BosniaAndHerzegovina, while
                // others such as AntiguaandBarbuda use a lowercase "and". Copy names exactly when
                // adding cases.
                case "BIH": return Country.BosniaAndHerzegovina;
                case "BWA": return Country.Botswana;
                case "BRA": return Country.Brazil;
                case "VGB": return Country.BritishVirginIslands;
                case "BRN": return Country.Brunei;
                case "BGR": return Country.Bulgaria;
                case "BFA": return Country.BurkinaFaso;
                case "BDI": return Country.Burundi;
                case "KHM": return Country.Cambodia;
                case "CMR": return Country.Cameroon;
                case "CPV": return Country.CapeVerde;
                case "CYM": return Country.CaymanIslands;
                case "CAF": return Country.CentralAfricanRepublic;
                case "TCD": return Country.Chad;
                case "CHL": return Country.Chile;
                case "CHN": return Country.China;
                case "COL": return Country.Colombia;
                case "COM": return Country.Comoros;
                case "COG": return Country.Congo;
                // COG and COD map to two distinct members, Congo and CongoDR. Swapping them would
                // compile and silently misclassify both countries.
                case "COD": return Country.CongoDR;
				case "COK": return Country.CookIslands;
				case "CRI": return Country.CostaRica;
				case "HRV": return Country.Croatia;
				case "CUB": return Country.Cuba;
				case "CYP": return Country.Cyprus;
				case "CZE": return Country.CzechRepublic;
				case "DNK": return Country.Denmark;
				case "DJI": return Country.Djibouti;
				case "DMA": return Country.Dominica;
				case "DOM": return Country.DominicanRepublic;
				case "TLS": return Country.EastTimor;
				case "ECU": return Country.Ecuador;
				case "EGY": return Country.Egypt;
				case "SLV": return Country.ElSalvador;
				case "GNQ": return Country.EquatorialGuinea;
				case "ERI": return Country.Eritrea;
				case "EST": return Country.Estonia;
				case "ETH": return Country.Ethiopia;
				case "FLK": return Country.FalklandIslands;
				case "FRO": return Country.FaroeIslands;
				// FJI maps to FijiIslands, another member whose name differs from the common short
				// country name.
				case "FJI": return Country.FijiIslands;
				case "FIN": return Country.Finland;
                case "FRA": return Country.France;
                case "GUF": return Country.FrenchGuiana;
                case "PYF": return Country.FrenchPolynesia;
				case "ATF": return Country.FrenchSouthernTerritories;
				case "GAB": return Country.Gabon;
				case "GMB": return Country.Gambia;
				case "GEO": return Country.Georgia;
				case "DEU": return Country.Germany;
				case "GHA": return Country.Ghana;
				case "GIB": return Country.Gibraltar;
				case "GRC": return Country.Greece;
				case "GRL": return Country.Greenland;
				case "GRD": return Country.Grenada;
				case "GLP": return Country.Guadeloupe;
				case "GUM": return Country.Guam;
				case "GTM": return Country.Guatemala;
				// GGY maps to a single combined member. No separate code here yields Alderney on
				// its own.
				case "GGY": return Country.GuernseyandAlderney;
				case "GIN": return Country.Guinea;
				case "GNB": return Country.GuineaBissau;
				case "GUY": return Country.Guyana;
				case "HTI": return Country.Haiti;
				case "HND": return Country.Honduras;
				case "HUN": return Country.Hungary;
				case "ISL": return Country.Iceland;
				case "IND": return Country.India;
				case "IDN": return Country.Indonesia;
				case "IRN": return Country.Iran;
				case "IRQ": return Country.Iraq;
				case "ISR": return Country.Israel;
				case "ITA": return Country.Italy;
				// CIV maps to IvoryCoast, so the code letters cannot be derived from the member
				// name.
				case "CIV": return Country.IvoryCoast;
                case "JAM": return Country.Jamaica;
                case "JPN": return Country.Japan;
                case "JEY": return Country.Jersey;
                case "JOR": return Country.Jordan;
				case "KAZ": return Country.Kazakhstan;
				case "KEN": return Country.Kenya;
				case "KIR": return Country.Kiribati;
				// PRK and KOR map to NorthKorea and SouthKorea, members named by region rather
				// than by the letters of the code.
				case "PRK": return Country.NorthKorea;
                case "KOR": return Country.SouthKorea;
                case "KWT": return Country.Kuwait;
				case "KGZ": return Country.Kyrgyzstan;
				case "LAO": return Country.Laos;
				case "LVA": return Country.Latvia;
				case "LBN": return Country.Lebanon;
				case "LSO": return Country.Lesotho;
				case "LBR": return Country.Liberia;
				case "LBY": return Country.Libya;
				case "LIE": return Country.Liechtenstein;
				case "LTU": return Country.Lithuania;
				case "LUX": return Country.Luxembourg;
				case "MKD": return Country.Macedonia;
				case "MDG": return Country.Madagascar;
				case "MWI": return Country.Malawi;
				case "MYS": return Country.Malaysia;
				case "MDV": return Country.Maldives;
				case "MLI": return Country.Mali;
				case "MLT": return Country.Malta;
				case "MHL": return Country.MarshallIslands;
				case "MTQ": return Country.Martinique;
				case "MRT": return Country.Mauritania;
				case "MUS": return Country.Mauritius;
				case "MYT": return Country.Mayotte;
				case "FSM": return Country.Micronesia;
				case "MDA": return Country.Moldova;
				case "MCO": return Country.Monaco;
				case "MNG": return Country.Mongolia;
				case "MSR": return Country.Montserrat;
				case "MAR": return Country.Morocco;
				case "MOZ": return Country.Mozambique;
				case "MMR": return Country.Myanmar;
				case "NAM": return Country.Namibia;
				case "NRU": return Country.Nauru;
				case "NPL": return Country.Nepal;
				case "NLD": return Country.Netherlands;
				// ANT still maps to NetherlandsAntilles. Input carrying this code, which ISO
				// 3166-1 has withdrawn, therefore still resolves to a specific country instead of
				// Unknown.
				case "ANT": return Country.NetherlandsAntilles;
				case "NCL": return Country.NewCaledonia;
				case "NZL": return Country.NewZealand;
				case "NIC": return Country.Nicaragua;
				case "NER": return Country.Niger;
				case "NGA": return Country.Nigeria;
				case "NIU": return Country.Niue;
				case "NFK": return Country.NorfolkIsland;
				case "MNP": return Country.NorthernMarianaIslands;
				case "NOR": return Country.Norway;
				case "OMN": return Country.Oman;
				case "PAK": return Country.Pakistan;
				case "PLW": return Country.Palau;
				// PSE maps to Palestine. Like every case here, it is a plain string match with no
				// validation of the code against the standard.
				case "PSE": return Country.Palestine;
				case "PAN": return Country.Panama;
				case "PNG": return Country.PapuaNewGuinea;
				case "PRY": return Country.Paraguay;
				case "PER": return Country.Peru;
				case "PHL": return Country.Philippines;
				case "POL": return Country.Poland;
				case "PRT": return Country.Portugal;
				case "PRI": return Country.PuertoRico;
				case "QAT": return Country.Qatar;
				case "REU": return Country.Reunion;
				case "ROU": return Country.Romania;
				case "RUS": return Country.Russia;
				case "RWA": return Country.Rwanda;
				case "SHN": return Country.SaintHelena;
				case "KNA": return Country.SaintKittsandNevis;
				case "LCA": return Country.SaintLucia;
				case "SPM": return Country.SaintPierreandMiquelon;
				case "VCT": return Country.SaintVincentandTheGrenadines;
				case "WSM": return Country.Samoa;
				case "SMR": return Country.SanMarino;
				case "SAU": return Country.SaudiArabia;
				case "SEN": return Country.Senegal;
				case "SRB": return Country.Serbia;
				case "SYC": return Country.Seychelles;
				case "SLE": return Country.SierraLeone;
				case "SGP": return Country.Singapore;
				case "SVK": return Country.Slovakia;
				case "SVN": return Country.Slovenia;
				case "SLB": return Country.SolomonIslands;
				case "SOM": return Country.Somalia;
				case "ZAF": return Country.SouthAfrica;
				case "ESP": return Country.Spain;
				case "LKA": return Country.SriLanka;
				case "SDN": return Country.Sudan;
				case "SUR": return Country.Suriname;
				// SJM covers two territories under one combined member, as GGY does above.
				case "SJM": return Country.SvalbardandJanMayen;
				case "SWZ": return Country.Swaziland;
				case "SWE": return Country.Sweden;
				case "CHE": return Country.Switzerland;
				case "SYR": return Country.Syria;
				// STP sits out of alphabetical order among the S entries. Placement has no effect
				// because switch cases are matched by value.
				case "STP": return Country.SaoTomeandPrincipe;
				case "TWN": return Country.Taiwan;
				case "TJK": return Country.Tajikistan;
				case "TZA": return Country.Tanzania;
				case "THA": return Country.Thailand;
				case "TGO": return Country.Togo;
				case "TKL": return Country.Tokelau;
				case "TON": return Country.Tonga;
				case "TUN": return Country.Tunisia;
				case "TUR": return Country.Turkey;
				case "TKM": return Country.Turkmenistan;
				case "TCA": return Country.TurksandCaicosIslands;
				case "TUV": return Country.Tuvalu;
				case "UGA": return Country.Uganda;
				case "UKR": return Country.Ukraine;
				case "ARE": return Country.UnitedArabEmirates;
				// UMI maps to the minor outlying islands member, separate from Country.USA, so
				// those territories are not folded into the USA result.
				case "UMI": return Country.UnitedStatesMinorOutlyingIslands;
				case "URY": return Country.Uruguay;
				case "UZB": return Country.Uzbekistan;
				case "VUT": return Country.Vanuatu;
				case "VAT": return Country.VaticanCity;
				case "VEN": return Country.Venezuela;
				case "VNM": return Country.Vietnam;
				// VIR maps to the US Virgin Islands, distinct from VGB, which maps to
				// BritishVirginIslands further up.
				case "VIR": return Country.VirginIslandsoftheUnitedStates;
				case "WLF": return Country.WallisandFutuna;
				case "ESH": return Country.WesternSahara;
				case "YEM": return Country.Yemen;
				case "ZMB": return Country.Zambia;
				case "ZWE": return Country.Zimbabwe;
                // These last cases are grouped outside the alphabetical run. A new country needs
                // both a Country member and a case here, or its code returns Unknown.
                case "HKG": return Country.HongKong;
                case "MAC": return Country.Macau;
                case "MNE": return Country.Montenegro;
                // XKX is not an officially assigned ISO 3166-1 code. It is a user-assigned code in
                // common use for Kosovo and is matched here like any other string.
                case "XKX": return Country.Kosovo;
                case "SSD": return Country.SouthSudan;

                // Every other input, including empty strings, numeric codes and codes of countries
                // with no case, returns Unknown rather than raising an error.
                default: return Country.Unknown;
            }
        }

    }
}
