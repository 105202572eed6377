/*
 * Maps default_bin_values rows to BinValues objects and back. Each object holds a volume, a
 * weight, a city and an optional fraction. FillObject reads these columns and turns fraction_id
 * into a Fraction through a facade lookup. GetParameters does the reverse and writes the
 * Fraction's id, or NULL when there is none.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library.Database;

namespace zalnetec.awm.Database.Brokers
{
    /// <summary>
    /// Broker for the default bin volume and weight per fraction and city.
    /// </summary>
    public class DefaultBinValuesBroker : PrisatraBroker<BinValues>
    {
        public DefaultBinValuesBroker(IFacade facade) : base(facade, "default_bin_values", true, false)
        {
            // Each name here has a matching parameter in GetParameters. The id is not listed.
            TableColumns = new string[] { "volume", "weight", "fraction_id", "city" };
        }

        protected override BinValues FillObject(DataRow row, IDbConnection connection)
        {
            BinValues result = new BinValues();
            // Convert accepts any numeric column type, unlike a direct cast. A NULL id, volume or
            // weight still throws InvalidCastException, so these columns must hold values.
            result.Id = Convert.ToInt32(row["id"]);
            result.Volume = Convert.ToDouble(row["volume"]);
            result.Weight = Convert.ToDouble(row["weight"]);
            result.City = row.GetString("city");
            // A NULL fraction_id leaves Fraction null. Otherwise each row costs one facade lookup
            // for its fraction.
            if (!DBNull.Value.Equals(row["fraction_id"]))
            {
                result.Fraction = facade.Get<Fraction>(connection, Convert.ToInt32(row["fraction_id"]));
            }

            return result;
        }

        protected override List<IDbDataParameter> GetParameters(BinValues item)
        {
            List<IDbDataParameter> param = new List<IDbDataParameter>();
            param.Add(MySqlQueryHelper.CreateParam("weight", MySqlDbType.Double, item.Weight));
            param.Add(MySqlQueryHelper.CreateParam("volume", MySqlDbType.Double, item.Volume));
            // The city is bound as Text and read back with GetString.
            param.Add(MySqlQueryHelper.CreateParam("city", MySqlDbType.Text, item.City));
            // This mirrors the read: a missing Fraction is stored as NULL.
            if (item.Fraction != null)
            {
                param.Add(MySqlQueryHelper.CreateParam("fraction_id", MySqlDbType.Int32, item.Fraction.Id));
            }
            else
            {
                param.Add(MySqlQueryHelper.CreateParam("fraction_id", MySqlDbType.Int32, DBNull.Value));
            }

            return param;
        }

    }
}
