/*
 * Converts a Country into its ISO 3166 alpha-2 and alpha-3 codes and a display name, using
 * "AA"/"AAA" when the converters return their dash placeholders.
 */
using System;

namespace Zennetia.SyraLor.GeoStream.Server.Facade
{
  public class IsoCountry
  {
    public IsoCountry(Country country)
    {
      var alpha2 = CountryToIso3166.ToString(country);
      Alpha2 = alpha2 == "--" ? "AA" : alpha2;
      var alpha3 = CountryToIso3166Alpha3.ToString(country);
      Alpha3 = alpha3 == "---" ? "AAA" : alpha3;
      Name = CountryToString.ToString(country);
    }
    public String Name { get; set; }
    public String Alpha2 { get; set; }
    public String Alpha3 { get; set; }
  }
}
