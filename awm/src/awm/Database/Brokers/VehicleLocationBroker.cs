/*
 * Maps VehicleLocation objects to rows of the vehicle_location table. GetParameters turns a
 * location into one named parameter per entry of TableColumns, and FillObject rebuilds a location
 * from a row. The address is flattened into separate columns, and the optional region is stored in
 * a blob as XML of its coordinate list.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Extensions;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Zalnetec.Library.Xml;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Geographic.Regions;
using Zennetia.SyraLor;
using Zalnetec.Library.Database.MySql;

namespace zalnetec.awm.Database.Brokers
{
    /// <summary>
    /// Persistence class for VehicleLocation
    /// </summary>
    class VehicleLocationBroker : PrisatraBroker<VehicleLocation>
    {
        #region constructor

        /// <summary>
        /// basic constructor
        /// </summary>
        /// <param name="facade">DB Facade</param>
        public VehicleLocationBroker(PrisatraDatabaseFacade facade) : base(facade, "vehicle_location", false, true)
        {
            // Eleven column names, each matched by a parameter of the same name in GetParameters;
            // "id" is not listed and is read separately in FillObject.
            TableColumns = new string[] { "name", "street", "housenumber", "zipcode", "city", "country", "latitude", "longitude", "released", "region", "external_id" };
        }

        #endregion

        #region abstract methods

        /// <summary>
        /// gets a list of parameters from an VehicleLocation
        /// </summary>
        /// <param name="item">VehicleLocation</param>
        /// <returns>list with IDbDataParameters</returns>
        protected override List<IDbDataParameter> GetParameters(VehicleLocation item)
        {
            List<IDbDataParameter> list = new List<IDbDataParameter>();
            list.Add(MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name));
            list.Add(MySqlQueryHelper.CreateParam("street", MySqlDbType.VarChar, item.Address.Street));
            list.Add(MySqlQueryHelper.CreateParam("housenumber", MySqlDbType.VarChar, item.Address.Housenumber));
            list.Add(MySqlQueryHelper.CreateParam("city", MySqlDbType.VarChar, item.Address.City));
            list.Add(MySqlQueryHelper.CreateParam("zipcode", MySqlDbType.VarChar, item.Address.Zipcode));
            // Country is saved as its enum number and cast back in FillObject, so reordering the
            // Country enum would change what the stored numbers mean.
            list.Add(MySqlQueryHelper.CreateParam("country", MySqlDbType.Int32, (int)item.Address.Country));
            list.Add(MySqlQueryHelper.CreateParam("latitude", MySqlDbType.Double, item.Position.Lat));
            list.Add(MySqlQueryHelper.CreateParam("longitude", MySqlDbType.Double, item.Position.Lon));
            // The flag is stored as an int through ToInt; FillObject treats only the value 1 as
            // released.
            list.Add(MySqlQueryHelper.CreateParam("released", MySqlDbType.Int32, item.IsReleased.ToInt()));
            list.Add(MySqlQueryHelper.CreateParam("external_id", MySqlDbType.VarChar, item.ExternalId));
            // A location without a region writes DBNull, which FillObject reads back as a null
            // Region.
            if (item.Region != null)
            {
                list.Add(MySqlQueryHelper.CreateParam("region", MySqlDbType.LongBlob, XmlService.Write(item.Region.GetCoordinates())));
            }
            else
            {
                list.Add(MySqlQueryHelper.CreateParam("region", MySqlDbType.LongBlob, System.DBNull.Value));
            }
            return list;
        }

        /// <summary>
        /// fills an VehicleLocation from a database row
        /// </summary>
        /// <param name="row">dataRow</param>
        /// <param name="connection">db connection</param>
        /// <returns>filled VehicleLocation</returns>
        protected override VehicleLocation FillObject(DataRow row, IDbConnection connection)
        {
            VehicleLocation location = new VehicleLocation();
            // Cast directly, so the id column must arrive as a 32-bit int.
            location.Id = (int)row["id"];
            location.Name = row.GetString("name");
            location.Position = new LatLon(row.GetDouble("latitude"), row.GetDouble("longitude"));
            location.IsReleased = row.GetInt("released") == 1;
            location.ExternalId = row.GetString("external_id");
            // Address columns may be NULL and are copied only when set, so otherwise the new
            // location's Address keeps its own values. This relies on a new VehicleLocation
            // already having a non-null Address.
            if (!row["street"].Equals(System.DBNull.Value))
            {
                location.Address.Street = (string)row["street"];
            }
            if (!row["housenumber"].Equals(System.DBNull.Value))
            {
                location.Address.Housenumber = (string)row["housenumber"];
            }
            if (!row["zipcode"].Equals(System.DBNull.Value))
            {
                location.Address.Zipcode = (string)row["zipcode"];
            }
            if (!row["city"].Equals(System.DBNull.Value))
            {
                location.Address.City = (string)row["city"];
            }
            location.Address.Country = (Country)row.GetInt("country");
            // The blob bytes are decoded as UTF-8 and parsed as a List<LatLon>, the same shape
            // that GetParameters writes from GetCoordinates.
            if (!row["region"].Equals(System.DBNull.Value))
            {
                GeographicRegion region = new GeographicRegion();
                // The region's name is not stored, so it is taken from the location name.
                region.Name = location.Name;
                region.Add((List<LatLon>)XmlService.Read(typeof(List<LatLon>), Encoding.UTF8.GetString((byte[])row["region"])));
                location.Region = region;
            }

            return location;
        }

        #endregion
    }
}
