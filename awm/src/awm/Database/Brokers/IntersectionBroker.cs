/*
 * Persists Intersection objects in the intersection table, storing the LatLon position as separate
 * latitude and longitude columns and rebuilding it on load. SupportsBulkQuery is switched on, and
 * GetValuesArray gives each item's values as a positional array of value strings, while
 * GetParameters gives named parameters. Altitude and external id are optional and are written as
 * NULL when missing.
 */
using zalnetec.awm.Transport.Intersections;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Zennetia.SyraLor;

namespace zalnetec.awm.Database.Brokers
{
    internal class IntersectionBroker : PrisatraBroker<Intersection>
    {
        public IntersectionBroker(PrisatraDatabaseFacade facade) : base(facade, "intersection", false, true) 
        {
            // Set together with the GetValuesArray override below.
            SupportsBulkQuery = true;
            TableColumns = new string[] { "name", "radius", "latitude", "longitude", "altitude", "external_id"};
        }

        protected override object[] GetValuesArray(Intersection item)
        {           
            // The values are positional, in this order: id, name, radius, last change, latitude,
            // longitude, altitude, external id; each is turned into a value string by
            // GetValueString.
            return new List<object>()
            {
                GetValueString(item.Id),
                GetValueString(item.Name),
                GetValueString(item.Radius),
                GetValueString(item.LastChange),
                GetValueString(item.Position.Lat),
                GetValueString(item.Position.Lon),
                GetValueString(item.Altitude),
                GetValueString(item.ExternalId)
            }.ToArray();
        }

        protected override List<IDbDataParameter> GetParameters(Intersection item)
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            parameters.Add(MySqlQueryHelper.CreateParam("name", MySqlDbType.String, item.Name));
            parameters.Add(MySqlQueryHelper.CreateParam("radius", MySqlDbType.Double, item.Radius));
            parameters.Add(MySqlQueryHelper.CreateParam("latitude", MySqlDbType.Double, item.Position.Lat));
            parameters.Add(MySqlQueryHelper.CreateParam("longitude", MySqlDbType.Double, item.Position.Lon));

            // A null altitude becomes NULL rather than 0.
            if (item.Altitude.HasValue)
            {
                parameters.Add(MySqlQueryHelper.CreateParam("altitude", MySqlDbType.Double, item.Altitude.Value)); 
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("altitude", MySqlDbType.Double, DBNull.Value));
            }

            // Both a null and an empty external id are stored as NULL.
            if (!string.IsNullOrEmpty(item.ExternalId))
            {
                parameters.Add(MySqlQueryHelper.CreateParam("external_id", MySqlDbType.VarChar, item.ExternalId));
            }
            else
            {
                parameters.Add(MySqlQueryHelper.CreateParam("external_id", MySqlDbType.VarChar, DBNull.Value));
            }

            return parameters;
        }

        protected override Intersection FillObject(DataRow row, IDbConnection connection)
        {
            Intersection intersection = new Intersection();
            // The id is unboxed straight to int, so the column must come back as an Int32.
            intersection.Id = (int)row["id"];           
            intersection.Name = row.GetString("name");
            intersection.Radius = row.GetDouble("radius");
            // Latitude is the first LatLon argument, matching the latitude and longitude columns
            // written in GetParameters.
            intersection.Position = new LatLon(row.GetDouble("latitude"), row.GetDouble("longitude"));

            // Altitude is read only when it is not NULL; otherwise it stays unset.
            if (!DBNull.Value.Equals(row["altitude"]))
            {
                intersection.Altitude = row.GetDouble("altitude");
            }

            intersection.ExternalId = row.GetString("external_id");
           
            return intersection;
        }
    }
}
