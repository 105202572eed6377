/*
 * Moves the free-text additional addresses stored on collectionpoint rows into a new
 * cp_additional_address table, one row per single address, and then drops the old column. Execute
 * recreates the table and its foreign key. It then reads every collection point with a non-empty
 * additional_addresses value into a CollectionPoint and asks each one for its parsed Address list.
 * CollectionPoint.GetAdditionalAddresses splits the text into entries and splits each entry into
 * street, house number, zip code and city, while HousenumberHelper expands house number ranges
 * such as "2-8" or "5a-c" into single numbers. The inserts run in one transaction, and the column
 * drop comes last, so an exception from the inserts prevents it.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Extensions;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace zalnetec.awm.Database.Updates.Versions.Versions16x
{
    public class DatabaseUpdate167 : DatabaseUpdate
    {
        /// <summary>
        /// Passes 167 to the base DatabaseUpdate to identify this update.
        /// </summary>
        public DatabaseUpdate167() : base(167) { }
        protected override void Execute(IDbConnection connection)
        {
            // Any failure while removing an earlier cp_additional_address is swallowed, so a
            // database without that table still goes on to create it. If dropping the table
            // throws, the foreign key drop is not attempted.
            try
            {
                OnMessageAnnounced("Entferne Schema CP_ADDITIONAL_ADDRESS, falls diese vorhanden");
                MySqlSchema.DropTable((MySqlConnection)connection, "cp_additional_address");
                MySqlSchema.DropForeignKey(connection, "cp_additional_address", "FK_cp_additional_addresses_id_collectionpoint");
            }
            catch (Exception)
            {
                // ignored
            }

            OnMessageAnnounced($"Erstelle Tabelle CP_ADDITIONAL_ADDRESS");
            // Only country is given a default, "0". The other text fields are filled by the
            // inserts below, with null turned into an empty string.
            var cpAdditionalAddress = new List<ColumnSchema>();
            cpAdditionalAddress.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, string.Empty));
            cpAdditionalAddress.Add(new ColumnSchema("id_collectionpoint", MySqlDbType.Int32, true, false, false, string.Empty));
            cpAdditionalAddress.Add(new ColumnSchema("street", MySqlDbType.VarChar, false, false, false, string.Empty));
            cpAdditionalAddress.Add(new ColumnSchema("housenumber", MySqlDbType.VarChar, false, false, false, string.Empty));
            cpAdditionalAddress.Add(new ColumnSchema("topnumber", MySqlDbType.VarChar, false, false, false, string.Empty));
            cpAdditionalAddress.Add(new ColumnSchema("zipcode", MySqlDbType.VarChar, false, false, false, string.Empty));
            cpAdditionalAddress.Add(new ColumnSchema("city", MySqlDbType.VarChar, false, false, false, string.Empty));
            cpAdditionalAddress.Add(new ColumnSchema("country", MySqlDbType.Int32, false, false, false, "0"));
            MySqlSchema.CreateTable((MySqlConnection)connection, "cp_additional_address", cpAdditionalAddress);
            // The constraint name matches the one the cleanup above tries to drop, so a rerun can
            // remove it before the key is added again.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "cp_additional_address", "id_collectionpoint", "collectionpoint", "id", "FK_cp_additional_addresses_id_collectionpoint");
            ///// migrate additional addresses from collectionpoint to seperate table cp_additional_address
            OnMessageAnnounced($"MERGE and FIX data from COLLECTIONPOINT to CP_ADDITIONAL_ADDRESS");
            using (var command = connection.CreateCommand())
            {
                // All matching rows are buffered in memory first, because the reader has to be
                // closed before the same command and connection can run the inserts.
                var collectionPointWithAdditionalAddresses = new List<CollectionPoint>();
                // Rows whose additional_addresses is NULL or empty are excluded and produce no
                // inserts.
                command.CommandText = "SELECT id, street, housenumber, topnumber, zipcode, city, country, additional_addresses FROM collectionpoint WHERE additional_addresses is not null AND additional_addresses <> ''";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var collectionPoint = new CollectionPoint();
                        // Each column is cast directly, so a NULL in any of these columns makes
                        // the cast throw and ends the update before anything is inserted.
                        collectionPoint.Id = (int)reader["id"];
                        collectionPoint.Street = (string)reader["street"];
                        collectionPoint.Housenumber = (string)reader["housenumber"];
                        collectionPoint.Topnumber = (string)reader["topnumber"];
                        collectionPoint.Zipcode = (string)reader["zipcode"];
                        collectionPoint.City = (string)reader["city"];
                        collectionPoint.Country = (int)reader["country"];
                        collectionPoint.AdditionalAddresses = (string)reader["additional_addresses"];
                        collectionPointWithAdditionalAddresses.Add(collectionPoint);
                    }
                }
                // With no collection points to migrate, no transaction is opened and control goes
                // straight to dropping the column.
                if (collectionPointWithAdditionalAddresses.Count > 0)
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            // The insert is one multi-row VALUES statement. The collection point
                            // id and the country are integers written straight into the text. The
                            // five string fields are passed as parameters whose names carry the
                            // row's position in the current batch, such as @street0 and @street1.
                            var sql = "INSERT INTO cp_additional_address (id_collectionpoint, street, housenumber, topnumber, zipcode, city, country) VALUES ";
                            var sqlBuilder = new StringBuilder(sql);
                            var countValues = 0;
                            foreach (var collectionPoint in collectionPointWithAdditionalAddresses)
                            {
                                foreach (var additionaladdress in collectionPoint.GetAdditionalAddresses())
                                {
                                    // Flushes the batch before appending once it already holds 501
                                    // rows (positions 0 to 500). For 1200 addresses this sends
                                    // statements of 501, 501 and 198 rows, and the last one is
                                    // sent after the loop. Clearing the parameters and resetting
                                    // countValues lets the next batch reuse the names from
                                    // @street0 on.
                                    if (countValues > 500)
                                    {
                                        // Drops the trailing comma left by the last appended
                                        // tuple.
                                        sqlBuilder.RemoveLast();
                                        command.CommandText = sqlBuilder.ToString();
                                        command.ExecuteNonQuery();
                                        command.Parameters.Clear();
                                        sqlBuilder = new StringBuilder(sql);
                                        countValues = 0;
                                    }
                                    // {1} is the position used in the parameter names, while {0}
                                    // and {2} are inlined integers. Every tuple ends with a comma
                                    // that is stripped before execution.
                                    sqlBuilder.AppendFormat("({0}, @street{1}, @housenumber{1}, @topnumber{1}, @zipcode{1}, @city{1}, {2}),"
                                            , collectionPoint.Id
                                            , countValues
                                            , additionaladdress.Country);
                                    AddParameter(command, "@street" + countValues, additionaladdress.Street);
                                    AddParameter(command, "@housenumber" + countValues, additionaladdress.Housenumber);
                                    AddParameter(command, "@topnumber" + countValues, additionaladdress.Topnumber);
                                    AddParameter(command, "@zipcode" + countValues, additionaladdress.Zipcode);
                                    AddParameter(command, "@city" + countValues, additionaladdress.City);
                                    countValues++;
                                }
                            }
                            // countValues is 0 here only when no entry produced an address,
                            // because every flush is followed by an append.
                            if (countValues > 0)
                            {
                                sqlBuilder.RemoveLast();
                                command.CommandText = sqlBuilder.ToString();
                                command.ExecuteNonQuery();
                                command.Parameters.Clear();
                            }
                            // The commit happens only after every batch has succeeded. Any failure
                            // rolls back all batches and is rethrown, which also skips the column
                            // drop below.
                            transaction.Commit();
                        }
                        catch
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }

            OnMessageAnnounced($"DROP COLUMN Additional_Addresses");
            // Runs only after the migration, so the source text is removed once its rows have been
            // copied or when there were none to copy.
            MySqlSchema.DropColumn(connection, "collectionpoint", "additional_addresses");
        }

        /// <summary>
        /// Turns a null value into an empty string, so every text field inserted above is non-null.
        /// </summary>
        private static void AddParameter(IDbCommand command, string name, string value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? string.Empty;
            command.Parameters.Add(parameter);
        }
    }

    /// <summary>
    /// Address record produced by the parser. District is carried along, but the insert in this
    /// update does not write it.
    /// </summary>
    public class Address
    {
        public Address()
        {
        }

        public Address(string Street, string Housenumber, string Topnumber, string Zipcode, string City, string District, int Country)
        {
            this.Street = Street;
            this.Housenumber = Housenumber;
            this.Topnumber = Topnumber;
            this.Zipcode = Zipcode;
            this.City = City;
            this.District = District;
            this.Country = Country;
        }

        public string Street { get; set; }
        public string Housenumber { get; set; }
        public string Topnumber { get; set; }
        public string Zipcode { get; set; }
        public string City { get; set; }
        public string District { get; set; }
        public int Country { get; set; }
    }
    /// <summary>
    /// Holds one collectionpoint row as read by Execute. That reader fills neither Building nor
    /// District, so District stays null here and becomes an empty string in the generated
    /// addresses.
    /// </summary>
    public class CollectionPoint
    {
        public int Id { get; set; }
        public string Street { get; set; }
        public string Housenumber { get; set; }
        public string Topnumber { get; set; }
        public string Building { get; set; }
        public string Zipcode { get; set; }
        public string City { get; set; }
        public string District { get; set; }
        public int Country { get; set; }

        public string AdditionalAddresses { get; set; }

        /// <summary>
        /// Entries are separated by ';' or line breaks. Each has the form "Street Number, Zip
        /// City". Any field an entry leaves out is taken from this collection point. An entry that
        /// makes parsing throw is skipped, and the entries after it are still read.
        /// </summary>
        public List<Address> GetAdditionalAddresses()
        {
            var addressList = new List<Address>();
            if (!string.IsNullOrEmpty(AdditionalAddresses))
            {
                // These digits mark where a house number can begin.
                var number = new char[10] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
                // Splitting on '\r' and '\n' separately, with empty entries removed, means a
                // "\r\n" line break yields no empty entry.
                foreach (var rawAdditionalAddress in AdditionalAddresses.Split(new char[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(rawAdditionalAddress))
                        {
                            var address = new Address(Street, Housenumber, Topnumber, Zipcode, City, District, Country);

                            // Everything before the first comma is street plus number, and text
                            // after a second comma is ignored. An entry made only of commas leaves
                            // addressItems empty, so the indexing throws and the entry is skipped.
                            var addressItems = rawAdditionalAddress.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            var adressRaw = addressItems[0];
                            address.Street = adressRaw;

                            // index is -1 when the street part has no digit. In that case Street
                            // is the whole part and Housenumber stays the collection point's own.
                            var index = adressRaw.IndexOfAny(number);

                            // The first digit after some text starts the number: "Main Street 12a"
                            // gives street "Main Street" and number "12a".
                            if (index > 0)
                            {
                                address.Street = adressRaw.Substring(0, index).Trim();
                                address.Housenumber = adressRaw.Substring(index, adressRaw.Length - index).Trim();
                            }
                            // A street part that starts with a digit keeps those leading digits in
                            // the street name, and the number starts at the first digit after a
                            // non-digit. For "1 May Square 3" the street is "1 May Square" and the
                            // number is "3". For "4 Avenue" the number stays empty, so the entry
                            // yields no address.
                            if (index == 0)
                            {
                                var streetBuilder = new StringBuilder();
                                var numberBuilder = new StringBuilder();
                                var isNumberStarted = false;
                                var isNumberInitialized = false;

                                for (int i = 0; i < adressRaw.Length; i++)
                                {
                                    if (!isNumberInitialized && !number.Contains(adressRaw[i]))
                                    {
                                        isNumberInitialized = true;
                                    }
                                    // && binds tighter than ||, so once isNumberStarted is set,
                                    // every later character goes into the number, including
                                    // letters and spaces.
                                    if (isNumberInitialized && number.Contains(adressRaw[i]) || isNumberStarted)
                                    {
                                        isNumberStarted = true;
                                        numberBuilder.Append(adressRaw[i]);
                                    }
                                    if (!isNumberInitialized || (isNumberInitialized && !isNumberStarted))
                                    {
                                        streetBuilder.Append(adressRaw[i]);
                                    }

                                }

                                address.Street = streetBuilder.ToString().Trim();
                                address.Housenumber = numberBuilder.ToString().Trim();
                            }

                            // The second part is split at its first space: "1010 Vienna" gives zip
                            // "1010" and city "Vienna". A single word becomes the city with an
                            // empty zip. Without a second part, both values stay those of the
                            // collection point.
                            if (addressItems.Length > 1)
                            {
                                var zipCityRaw = addressItems[1].Trim().Split(new char[] { ' ' }, 2);
                                if (zipCityRaw.Length == 1)
                                {
                                    address.Zipcode = string.Empty;
                                    address.City = zipCityRaw[0].Trim();
                                }
                                else if (zipCityRaw.Length == 2)
                                {
                                    address.Zipcode = zipCityRaw[0].Trim();
                                    address.City = zipCityRaw[1].Trim();
                                }
                            }

                            // Adds one Address per expanded house number, and an empty house
                            // number adds none.
                            addressList.AddRange(this.createAddressesWithoutHousenumbersInRange(address));
                        }
                    }
                    catch (Exception)
                    {
                        // Only this entry is skipped.
                    }
                }
            }

            return addressList;
        }

        /// <summary>
        /// Builds a fresh Address for each expanded house number, trimming the text and turning a
        /// null zip, city or district into an empty string. Topnumber is taken from the collection
        /// point, which is also the value the parsed address inherited.
        /// </summary>
        private IEnumerable<Address> createAddressesWithoutHousenumbersInRange(Address address)
        {
            var addresses = new List<Address>();
            foreach (var housenumber in HousenumberHelper.CreateValidHousenumbers(address.Housenumber))
            {
                var newAddress = new Address
                {
                    Street = address.Street.Trim(),
                    Housenumber = housenumber,
                    Topnumber = this.Topnumber,
                    Zipcode = string.IsNullOrEmpty(address.Zipcode) ? string.Empty : address.Zipcode.Trim(),
                    City = string.IsNullOrEmpty(address.City) ? string.Empty : address.City.Trim(),
                    District = string.IsNullOrEmpty(address.District) ? string.Empty : address.District.Trim(),
                    Country = address.Country
                };
                addresses.Add(newAddress);
            }
            return addresses;
        }
    }
    /// <summary>
    /// Expands house number text into the single numbers it covers.
    /// </summary>
    public class HousenumberHelper
    {
        /// <summary>
        /// Matches a number with an optional letter, optionally followed by "-" or "bis" and then a
        /// second number, a letter or both, with spaces allowed between parts. The second number
        /// and letter are captured only after a connector, so "5a" is a single number while "5a-c"
        /// is a letter range.
        /// </summary>
        private static readonly Regex Regex = new Regex(@"^[ ]*(?<firstDigits>\d+)[ ]*(?<firstLetter>[a-zA-Z])?[ ]*(?<connector>(-|bis))?[ ]*(?(connector)(?<secondDigits>\d+)?)[ ]*(?(connector)(?<secondLetter>[a-zA-Z])?)[ ]*$");

        /// <summary>
        /// Null or empty input yields an empty list. The input is lowercased first, so letters come
        /// out lowercase, and non-matching text such as "12/3" is returned lowercased as the only
        /// element.
        /// </summary>
        public static List<string> CreateValidHousenumbers(string prisatraHNr)
        {
            if (string.IsNullOrEmpty(prisatraHNr))
                return new List<string>();

            return GenerateHousenumbersInRange(prisatraHNr.ToLower());
        }

        private static List<string> GenerateHousenumbersInRange(string housenumber)
        {
            var match = Regex.Match(housenumber);
            if (match.Success)
            {
                var firstDigitsGroup = match.Groups["firstDigits"];
                var firstLetterGroup = match.Groups["firstLetter"];
                var secondDigitsGroup = match.Groups["secondDigits"];
                var secondLetterGroup = match.Groups["secondLetter"];
                // A digit string too long for int makes Convert.ToInt32 throw, and
                // GetAdditionalAddresses handles that by skipping the entry.
                var firstDigits = Convert.ToInt32(firstDigitsGroup.Value);
                var firstLetter = firstLetterGroup.Success ? firstLetterGroup.Value.FirstOrDefault() : '\0';
                // When only a second letter is given, the range stays on the first number, so
                // "5a-c" gives 5 and 'c'. When neither is given, -1 marks a single number.
                var secondDigits = secondDigitsGroup.Success ? Convert.ToInt32(secondDigitsGroup.Value) : (secondLetterGroup.Success ? firstDigits : -1);
                var secondLetter = secondLetterGroup.Success ? secondLetterGroup.Value.FirstOrDefault() : '\0';
                return GenerateHousenumbers(firstDigits, firstLetter, secondDigits, secondLetter);
            }
            return new List<string>
            {
                housenumber
            };
        }
        private static List<string> GenerateHousenumbers(int firstDigits, char firstLetter, int secondDigits, char secondLetter)
        {
            // A reversed range is turned around together with its letters, so "10-4" becomes 4 to
            // 10. The test on secondDigits > 0 keeps -1 and 0 from being swapped.
            if (firstDigits > secondDigits && secondDigits > 0)
            {
                SwapDigits(ref firstDigits, ref secondDigits);
                SwapLetters(ref firstLetter, ref secondLetter);
            }

            // Ends of equal parity step by 2, so "2-8" gives 2, 4, 6 and 8. "3-8" steps by 1 and
            // gives 3 through 8.
            if (firstDigits != secondDigits && secondDigits > 0)
            {
                var incr = firstDigits % 2 == secondDigits % 2 ? 2 : 1;
                return CalculateHousenumbersInRange(firstDigits, firstLetter, secondDigits, secondLetter, incr);
            }

            // When both ends share a number, the letters are ordered so the lettered end comes
            // last. For example, "5c-a" becomes a to c, and "5a-5" becomes the bare 5 followed by
            // 5a.
            if (secondDigits > 0)
            {
                if (secondLetter == '\0' && firstLetter != '\0' || firstLetter > secondLetter)
                {
                    SwapLetters(ref firstLetter, ref secondLetter);
                }
            }
            return CalculateHousenumbersInRange(firstDigits, firstLetter, secondLetter);
        }
        private static List<string> CalculateHousenumbersInRange(int firstDigits, char firstLetter = '\0', char secondLetter = '\0')
        {
            // A start letter without an end letter is a single lettered number such as "5a".
            if (firstLetter != '\0' && secondLetter == '\0')
            {
                return new List<string> { $"{firstDigits}{firstLetter}" };
            }

            var housenumbers = new List<string>();

            // Counts down from the end letter to the start letter and inserts each at the front,
            // so the list comes out ascending. The test >= 'a' also stops the loop when no end
            // letter is set. With start 'a' and end 'c' on 5 the result is 5a, 5b, 5c. With no
            // start letter, the bare 5 is added in front, giving 5, 5a, 5b, 5c.
            while (secondLetter >= firstLetter && secondLetter >= 'a')
            {
                housenumbers.Insert(0, $"{firstDigits}{secondLetter}");
                secondLetter--;
            }

            if (firstLetter == '\0')
            {
                housenumbers.Insert(0, firstDigits.ToString());
            }

            return housenumbers;
        }
        /// <summary>
        /// The first end keeps its letter, the numbers strictly between are added bare in steps of
        /// increment, and the last end is expanded with its letter. "2-8c" gives 2, 4, 6, 8, 8a,
        /// 8b, 8c, and "4b-6" gives 4b and 6.
        /// </summary>
        private static List<string> CalculateHousenumbersInRange(int firstDigits, char firstLetter, int secondDigits, char secondLetter, int increment)
        {
            var housenumbers = new List<string>
            {
                firstLetter == '\0' ? firstDigits.ToString() : $"{firstDigits}{firstLetter}"
            };

            firstDigits += increment;
            while (secondDigits > firstDigits)
            {
                housenumbers.AddRange(CalculateHousenumbersInRange(firstDigits));
                firstDigits += increment;
            }
            housenumbers.AddRange(CalculateHousenumbersInRange(secondDigits, secondLetter: secondLetter));

            return housenumbers;
        }
        private static void SwapDigits(ref int first, ref int second)
        {
            var temp = first;
            first = second;
            second = temp;
        }
        private static void SwapLetters(ref char first, ref char second)
        {
            var temp = first;
            first = second;
            second = temp;
        }
    }
}
