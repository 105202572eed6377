/*
 * Records which tour a vehicle was assigned at a given time, one row per vehicle, tour and time in
 * vehicle_tour_mapping. FillObject and GetParameters convert between rows and mappings, resolving
 * vehicle and tour ids through facade.Get. A NULL tour stands for a vehicle without a tour.
 * GetNewestMapping reads only the latest row for a vehicle and returns it only when it is not
 * older than a given date.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Database;
using System.Collections.Generic;
using System.Data;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Planning.Tours;

namespace zalnetec.awm.Database.Brokers
{
    /// <summary>
    /// broker for VehicleTourMapping
    /// </summary>
    public class VehicleTourMappingBroker : Broker<VehicleTourMapping>
    {
        #region constructor

        /// <summary>
        /// basic constructor
        /// </summary>
        /// <param name="facade">facade</param>
        public VehicleTourMappingBroker(IFacade facade) : base(facade, "vehicle_tour_mapping", false, false)
        {
            TableColumns = new string[] { "id_vehicle", "id_tour", "time" };
        }

        #endregion

        #region abstract methods

        /// <summary>
        /// manages the filling of a VehicleTourMapping
        /// </summary>
        /// <param name="row">data row</param>
        /// <param name="connection">database connection</param>
        /// <returns>filled VehicleTourMapping</returns>
        protected override VehicleTourMapping FillObject(DataRow row, IDbConnection connection)
        {
            // Vehicle and tour are loaded through the facade on the same connection, so reading
            // one mapping triggers further lookups; a NULL id_tour gives a null Tour.
            VehicleTourMapping mapping = new VehicleTourMapping
            {
                Vehicle = facade.Get<Vehicle>(connection, (int)row["id_vehicle"]),
                Tour = row.IsNull("id_tour") ? null : facade.Get<Tour>(connection, (int)row["id_tour"]),
                Time = row.GetValidDateOrMinValue("time")
            };

            return mapping;
        }

        /// <summary>
        /// gets the list of parameters needed for SQL queries
        /// </summary>
        /// <param name="item">VehicleTourMapping</param>
        /// <returns>list of parameters</returns>
        protected override List<IDbDataParameter> GetParameters(VehicleTourMapping item)
        {
            List<IDbDataParameter> param = new List<IDbDataParameter>();

            // item.Vehicle must be set because its Id is read here, while a null Tour is written
            // as NULL below.
            param.Add(Zalnetec.Library.Database.MySql.MySqlQueryHelper.CreateParam("id_vehicle", MySql.Data.MySqlClient.MySqlDbType.Int32, item.Vehicle.Id));
            if (item.Tour == null)
            {
                param.Add(Zalnetec.Library.Database.MySql.MySqlQueryHelper.CreateParam("id_tour", MySql.Data.MySqlClient.MySqlDbType.Int32, System.DBNull.Value));
            }
            else
            {
                param.Add(Zalnetec.Library.Database.MySql.MySqlQueryHelper.CreateParam("id_tour", MySql.Data.MySqlClient.MySqlDbType.Int32, item.Tour.GetIdIfNotNull()));
            }
            param.Add(Zalnetec.Library.Database.MySql.MySqlQueryHelper.CreateParam("time", MySql.Data.MySqlClient.MySqlDbType.DateTime, item.Time));
            return param;
        }

        /// <summary>
        /// gets the newest mapping for a given vehicle-id
        /// </summary>
        /// <param name="connection">db connection</param>
        /// <param name="idVehicle">id of the vehicle</param>
        /// <param name="minDate">the minimum vehicle-mapping date until the next check</param>
        /// <returns>newest vehicle to tour mapping or null</returns>
        public VehicleTourMapping GetNewestMapping(IDbConnection connection, int idVehicle, System.DateTime minDate)
        {
            VehicleTourMapping item = null;
            using (IDbCommand command = connection.CreateCommand())
            {
                // Sorting by time descending with limit 1 returns at most one row, the latest, so
                // older rows are never examined.
                command.CommandText = "SELECT * FROM vehicle_tour_mapping WHERE id_vehicle = ?id_vehicle ORDER BY time DESC limit 1;";

                // idVehicle is passed as a parameter rather than written into the SQL text.
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = "id_vehicle";
                parameter.Value = idVehicle;
                command.Parameters.Add(parameter);

                DataSet dataSet = new DataSet();
                command.CreateDataAdapter().Fill(dataSet);

                // If the vehicle has no row, item stays null.
                if (dataSet.Tables[0].Rows.Count > 0)
                {
                    DataRow row = dataSet.Tables[0].Rows[0];
                    System.DateTime time = row.GetValidDateOrMinValue("time");
                    // Example: if the latest mapping is at 10:00 and minDate is 09:00, it is
                    // returned; with minDate 11:00, null is returned and no other row is tried.
                    if (time >= minDate)
                    {
                        item = new VehicleTourMapping();
                        // The vehicle comes from idVehicle and the tour from the row's id_tour,
                        // both loaded through the facade on the same connection.
                        item.Vehicle = facade.Get<Vehicle>(connection, idVehicle);
                        item.Tour = facade.Get<Tour>(connection, row.GetInt("id_tour"));
                        item.Time = time;
                    }
                }
            }

            // Null when the vehicle has no mapping or its latest mapping is older than minDate.
            return item;
        }
        #endregion
    }
}
