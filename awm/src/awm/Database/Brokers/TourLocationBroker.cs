/*
 * Maps tour locations to and from rows of the "tour_location" table. GetParameters turns a
 * TourLocation into named parameters, one per entry in TableColumns, and FillObject rebuilds a
 * TourLocation from a row. Flags are stored as integers, the country as its enum value, and the
 * optional region polygon as a JSON list of coordinates in a blob column that is NULL when there
 * is no region.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Geographic.Regions;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Zennetia.SyraLor;

namespace zalnetec.awm.Database.Brokers
{
    public class TourLocationBroker : PrisatraBroker<TourLocation>
    {
        public TourLocationBroker(PrisatraDatabaseFacade facade) : base(facade, "tour_location", false, true)
        {
            // Each column named here has a parameter of the same name built in GetParameters, so
            // adding a column means adding its parameter there and reading it back in FillObject.
            TableColumns = new[]
            {
                "name",
                "street",
                "housenumber",
                "zipcode",
                "city",
                "country",
                "latitude",
                "longitude",
                "released",
                "region",
                "is_pause",
                "is_codriver_dropoff"
            };
        }

        protected override List<IDbDataParameter> GetParameters(TourLocation item)
        {
            var parameters = new List<IDbDataParameter>();
            parameters.Add(MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name));
            parameters.Add(MySqlQueryHelper.CreateParam("street", MySqlDbType.VarChar, item.Address.Street));
            parameters.Add(MySqlQueryHelper.CreateParam("housenumber", MySqlDbType.VarChar,
                item.Address.Housenumber));
            parameters.Add(MySqlQueryHelper.CreateParam("city", MySqlDbType.VarChar, item.Address.City));
            parameters.Add(MySqlQueryHelper.CreateParam("zipcode", MySqlDbType.VarChar, item.Address.Zipcode));
            // The enum is stored as its integer value, and FillObject casts it back to Country.
            parameters.Add(MySqlQueryHelper.CreateParam("country", MySqlDbType.Int32, (int) item.Address.Country));
            parameters.Add(MySqlQueryHelper.CreateParam("latitude", MySqlDbType.Double, item.Position.Lat));
            parameters.Add(MySqlQueryHelper.CreateParam("longitude", MySqlDbType.Double, item.Position.Lon));
            // Booleans become integers here, and FillObject reads only the value 1 as true, so any
            // other stored number comes back as false.
            parameters.Add(MySqlQueryHelper.CreateParam("is_pause", MySqlDbType.Int32, item.IsPause.ToInt()));
            parameters.Add(MySqlQueryHelper.CreateParam("is_codriver_dropoff", MySqlDbType.Int32, item.IsCoDriverDropOff.ToInt()));
            parameters.Add(MySqlQueryHelper.CreateParam("released", MySqlDbType.Int32, item.IsReleased.ToInt()));
            // A location without a region is written as SQL NULL, which makes FillObject leave
            // Region unset.
            if (item.Region != null)
            {
                var json = JsonConvert.SerializeObject(item.Region.GetCoordinates());
                parameters.Add(MySqlQueryHelper.CreateParam("region", MySqlDbType.Blob, json));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("region", MySqlDbType.Blob, DBNull.Value));
            }

            return parameters;
        }

        protected override TourLocation FillObject(DataRow row, IDbConnection connection)
        {
            TourLocation item = new TourLocation();
            // This direct cast expects the id column to hold a boxed int and throws if it is NULL
            // or of another type.
            item.Id = (int) row["id"];
            item.Name = row.GetString("name");
            item.Position = new LatLon(row.GetDouble("latitude"), row.GetDouble("longitude"));
            item.IsReleased = row.GetInt("released") == 1;
            item.IsPause = row.GetInt("is_pause") == 1;
            item.IsCoDriverDropOff = row.GetInt("is_codriver_dropoff") == 1;
            // Address is filled in without being created here, so a new TourLocation must already
            // carry one. NULL columns leave that field at whatever the new Address holds.
            if (!row["street"].Equals(DBNull.Value))
            {
                item.Address.Street = (string) row["street"];
            }

            if (!row["housenumber"].Equals(DBNull.Value))
            {
                item.Address.Housenumber = (string) row["housenumber"];
            }

            if (!row["zipcode"].Equals(DBNull.Value))
            {
                item.Address.Zipcode = (string) row["zipcode"];
            }

            if (!row["city"].Equals(DBNull.Value))
            {
                item.Address.City = (string) row["city"];
            }

            item.Address.Country = (Country)row.GetInt("country");

            // The blob is decoded as UTF-8 JSON into the coordinate list. The region's name is not
            // stored, so it is taken from the location's name.
            if (!row["region"].Equals(DBNull.Value))
            {
                var region = new GeographicRegion();
                region.Name = item.Name;
                region.Add(
                    JsonConvert.DeserializeObject<List<LatLon>>(Encoding.UTF8.GetString((byte[]) row["region"])));
                item.Region = region;
            }

            return item;
        }
    }
}
