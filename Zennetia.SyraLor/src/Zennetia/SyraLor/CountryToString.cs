using System.Text;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Names of countries: the raw name is the Country member's name (as used in data file
    /// names, e.g. "TrinidadTobago"); the display name has its words apart ("Trinidad Tobago").
    /// Names that are all capitals (USA, UK) stay as they are.
    /// </summary>
    public static class CountryToString
    {
        public static string GetRawName(Country country)
        {
            return country.ToString();
        }

        public static string ToString(Country country)
        {
            var raw = GetRawName(country);
            var sb = new StringBuilder(raw.Length + 4);
            for (int i = 0; i < raw.Length; i++)
            {
                if (i > 0 && char.IsUpper(raw[i]) && char.IsLower(raw[i - 1]))
                    sb.Append(' ');
                sb.Append(raw[i]);
            }
            return sb.ToString();
        }

        public static string GetLowerCaseName(Country country)
        {
            return ToString(country).ToLowerInvariant();
        }
    }
}
