/*
 * Loads street records, each pairing a street code and name with a city code, a city name and a
 * zip code. The list can be filtered by a substring of the street name, and each result row
 * becomes a StreetCityCode.
 */
using System.Collections.Generic;
using System.Data;
using zalnetec.awm.Geographic.Addresses;
using Zalnetec.Library.Database;

namespace zalnetec.awm.Database.Brokers
{
    public class StreetBroker
    {
        public List<StreetCityCode> GetStreets(IDbConnection connection, string searchTerm = "")
        {
            var streetCityCodes = new List<StreetCityCode>();

            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT * FROM street";
                // A null or empty search term leaves out the WHERE clause, so every street in the
                // table is returned.
                if (!string.IsNullOrEmpty(searchTerm))
                {
                    // The term goes in as a parameter wrapped in % on both sides, so "ring"
                    // matches any street_name that contains "ring" anywhere.
                    command.CommandText += " WHERE street_name LIKE CONCAT('%', ?searchTerm, '%')";
                    command.Parameters.Add(command.CreateParameter("?searchTerm", DbType.String, searchTerm));
                }

                // All matching rows are read into memory before mapping, and the single SELECT
                // yields one table, read as Tables[0].
                var dataSet = new DataSet();
                command.CreateDataAdapter().Fill(dataSet);

                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    var streetCityCode = new StreetCityCode();
                    streetCityCode.Id = row.GetInt("id");
                    streetCityCode.StreetCode = row.GetString("street_code");
                    streetCityCode.StreetName = row.GetString("street_name");
                    streetCityCode.CityCode = row.GetString("city_code");
                    // The city name comes from the column named city.
                    streetCityCode.CityName = row.GetString("city");
                    streetCityCode.Zipcode = row.GetString("zipcode");
                    streetCityCodes.Add(streetCityCode);
                }
            }

            return streetCityCodes;
        }
    }
}
