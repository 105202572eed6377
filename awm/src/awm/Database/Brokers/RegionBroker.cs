/*
 * Maps geographic regions to the "region" table, storing the colour as an ARGB integer and the
 * coordinate list serialized to XML in a blob. Reading reverses each conversion. The single-item
 * Insert and Update wrap the region in a list for the base collection methods.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Xml;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using Zennetia.SyraLor;

namespace zalnetec.awm.Database.Brokers
{
    using zalnetec.awm.Geographic.Regions;
    using Zalnetec.Library.Data;
 
    class RegionBroker : PrisatraBroker<GeographicRegion>
    {
        public RegionBroker(PrisatraDatabaseFacade facade) : base(facade, "region", true, true)
        {
            TableColumns = new string[] { "name", "color", "coordinates", "groupname" };
        }

        protected override List<IDbDataParameter> GetParameters(GeographicRegion item)
        {
            return new List<IDbDataParameter>()
            {
                MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name),
                MySqlQueryHelper.CreateParam("groupname", MySqlDbType.VarChar, item.Group),
                MySqlQueryHelper.CreateParam("color", MySqlDbType.Int32, item.Color.ToArgb()),
                MySqlQueryHelper.CreateParam("coordinates", MySqlDbType.LongBlob, XmlService.Write(item.GetCoordinates()))
            };
        }

        protected void Insert(IDbConnection connection, GeographicRegion region)
        {
            base.Insert(connection, new List<GeographicRegion>() { region });
        }

        protected void Update(IDbConnection connection, GeographicRegion region)
        {
            base.Update(connection, new List<GeographicRegion>() { region });
        }

        protected override GeographicRegion FillObject(DataRow row, IDbConnection connection)
        {
            GeographicRegion region = new GeographicRegion() { Id = (int)row["id"] };
            region.Name = row.GetString("name");
            region.Color = Color.FromArgb(row.GetInt("color"));
            region.Group = row.GetString("groupname");
            // The decoded coordinate list is added to the new region.
            region.Add((List<LatLon>)XmlService.Read(typeof(List<LatLon>), Encoding.UTF8.GetString((Byte[])row["coordinates"])));           
            return region;
        }
    }
}
