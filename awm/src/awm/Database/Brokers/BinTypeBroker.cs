/*
 * Maps BinType objects to and from rows of the bin_type table. FillObject builds a BinType from a
 * DataRow, and GetParameters turns a BinType into MySQL parameters named after the columns in
 * TableColumns. Enum properties travel as their integer values, and a null Workload is stored as
 * database NULL and read back as null.
 */
using zalnetec.awm.Waste.Management;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Waste.CollectionVats;

namespace zalnetec.awm.Database.Brokers
{
    /// <summary>
    /// Broker für die Tabelle "bin_type" (siehe Konstruktor)
    /// </summary>
    public class BinTypeBroker : PrisatraBroker<BinType>
    {
        /// <summary>
        /// The arguments after the table name are passed to PrisatraBroker unchanged; their meaning is
        /// defined there.
        /// </summary>
        public BinTypeBroker(IFacade facade) : base(facade, "bin_type", true, false)
        {
            // Nine writable columns are listed here, and id is left out even though FillObject
            // reads it. Each name has a parameter of the same name in GetParameters, in a
            // different order (material comes before collectiontime there), so a new column needs
            // an entry in both places.
            TableColumns = new[]
            {
                "name",
                "volume",
                "external_id",
                "fill_level_max_sensor_value",
                "kind",
                "construction_type",
                "collectiontime",
                "material",
                "workload"
            };
        }

        protected override BinType FillObject(DataRow row, IDbConnection connection)
        {
            // The casts from int to the enum types do not check the value, so a kind of 7 with no
            // matching member still yields a BinTypeKind holding 7. Field<decimal?> keeps a NULL
            // workload as null instead of failing.
            var type = new BinType
            {
                Id = row.GetInt("id"),
                Name = row.GetString("name"),
                Volume = row.GetInt("volume"),
                ExternalId = row.GetString("external_id"),
                FillLevelMaxSensorValue = row.GetDouble("fill_level_max_sensor_value"),
                Kind = (BinTypeKind)row.GetInt("kind"),
                ConstructionType = (BinConstructionType)row.GetInt("construction_type"),
                CollectionTime = row.GetInt("collectiontime"),
                Material = (BinConstructionMaterial)row.GetInt("material"),
                Workload = row.Field<decimal?>("workload")
            };

            return type;
        }

        protected override List<IDbDataParameter> GetParameters(BinType item)
        {
            // Workload goes through a HasValue check because a null nullable decimal has to be
            // sent as DBNull.Value; a value such as 0.75 is boxed and passed unchanged.
            return new List<IDbDataParameter>
            {
                MySqlQueryHelper.CreateParam("name", MySql.Data.MySqlClient.MySqlDbType.VarChar, item.Name),
                MySqlQueryHelper.CreateParam("volume", MySql.Data.MySqlClient.MySqlDbType.Int32, item.Volume),
                MySqlQueryHelper.CreateParam("external_id", MySql.Data.MySqlClient.MySqlDbType.Text, item.ExternalId),
                MySqlQueryHelper.CreateParam("fill_level_max_sensor_value", MySql.Data.MySqlClient.MySqlDbType.Double, item.FillLevelMaxSensorValue),
                MySqlQueryHelper.CreateParam("kind", MySql.Data.MySqlClient.MySqlDbType.Int32, (int)item.Kind),
                MySqlQueryHelper.CreateParam("construction_type", MySql.Data.MySqlClient.MySqlDbType.Int32, (int)item.ConstructionType),
                MySqlQueryHelper.CreateParam("material", MySql.Data.MySqlClient.MySqlDbType.Int32, (int)item.Material),
                MySqlQueryHelper.CreateParam("collectiontime", MySql.Data.MySqlClient.MySqlDbType.Int32, item.CollectionTime),
                MySqlQueryHelper.CreateParam("workload", MySql.Data.MySqlClient.MySqlDbType.Decimal, item.Workload.HasValue ? (object)item.Workload.Value : DBNull.Value),
            };
        }
    }
}
