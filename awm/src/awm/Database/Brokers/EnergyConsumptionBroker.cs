/*
 * Maps rows of the energy_consumption table to EnergyConsumption objects and back, on top of the
 * shared PrisatraBroker base. FillObject turns a DataRow into an object, and GetParameters turns
 * an object into named MySQL parameters for the three columns listed in TableColumns; id is read
 * but not among those columns. GetEnergyConsumptionsForTracking does not use the DataRow path: it
 * runs a filtered query with a data reader on a connection the caller supplies.
 */
using zalnetec.awm.Transport.Trackings;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Brokers
{
    public class EnergyConsumptionBroker : PrisatraBroker<EnergyConsumption>
    {
        public EnergyConsumptionBroker(PrisatraDatabaseFacade facade) : base(facade, "energy_consumption", false, false)
        {
            // The select-all text is placed on the base class's command, pointing it at this
            // table.
            SelectAllCommand.CommandText = @"SELECT * FROM energy_consumption";
            // Each name here has a parameter of the same name in GetParameters; id is not listed.
            TableColumns = new string[] { "tracking_id", "time", "consumption_value" };
        }

        protected override EnergyConsumption FillObject(DataRow row, IDbConnection connection)
        {
            return new EnergyConsumption()
            {
                Id = row.GetInt("id"),
                TrackingId = row.GetInt("tracking_id"),
                Time = row.GetValidDateOrMinValue("time"),
                ConsumptionValue = row.GetDouble("consumption_value")
            };
        }

        protected override List<IDbDataParameter> GetParameters(EnergyConsumption item)
        {
            return new List<IDbDataParameter>()
            {
                MySqlQueryHelper.CreateParam("tracking_id",MySqlDbType.Int32, item.TrackingId),
                MySqlQueryHelper.CreateParam("time",MySqlDbType.DateTime, item.Time),
                MySqlQueryHelper.CreateParam("consumption_value",MySqlDbType.Double, item.ConsumptionValue)
            };
        }

        public List<EnergyConsumption> GetEnergyConsumptionsForTracking(IDbConnection connection, int trackingId)
        {
            List<EnergyConsumption> energyConsumptions = new List<EnergyConsumption>();

            // Only the command is disposed here; the connection is neither opened nor closed, so
            // the caller must pass an open one.
            using (IDbCommand command = connection.CreateCommand())
            {
                // The ?id name matches the placeholder in the query text, so the tracking id is
                // bound as a value rather than spliced into the SQL.
                MySqlParameter idParam = MySqlQueryHelper.CreateParam("?id", MySqlDbType.Int32, trackingId);
                command.Parameters.Add(idParam);

                command.CommandText = @"  SELECT * FROM energy_consumption
  WHERE energy_consumption.tracking_id = ?id;";

                using (IDataReader reader = command.ExecuteReader())
                {
                    // Each row is read with the same column mapping as FillObject, so a change to
                    // one mapping needs the same change in the other.
                    while (reader.Read())
                    {
                        EnergyConsumption energyConsumption = new EnergyConsumption()
                        {
                            Id = reader.GetInt("id"),
                            TrackingId = reader.GetInt("tracking_id"),
                            Time = reader.GetValidDateOrMinValue("time"),
                            ConsumptionValue = reader.GetDouble("consumption_value")
                        };
                        energyConsumptions.Add(energyConsumption);
                    }
                    // The list is empty when no row has the given tracking id.
                    return energyConsumptions;
                }
            }
        }
    }
}
