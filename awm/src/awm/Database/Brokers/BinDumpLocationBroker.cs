/*
 * Maps the link between a bin and a dump location to the "bin_dump_location" table. Loading
 * resolves the dump location object through the facade from its stored Id. Saving writes the bin
 * Id and the Id of the dump location.
 */
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Brokers
{
    public sealed class BinDumpLocationBroker : PrisatraBroker<BinDumpLocation>
    {
        public BinDumpLocationBroker(IFacade facade) : base(facade, "bin_dump_location", hasUniqueName: false, hasLastChangeColumn: true)
        {
            TableColumns = new string[] { "bin_id", "dump_location_id" };
        }

        protected override BinDumpLocation FillObject(DataRow row, IDbConnection connection)
        {
            return new BinDumpLocation()
            {
                Id = row.GetInt("id"),
                BinId = row.GetInt("bin_id"),
                DumpLocation = facade.Get<awm.Waste.DumpLocations.DumpLocation>(connection, row.GetInt("dump_location_id"))
            };
        }

        protected override List<IDbDataParameter> GetParameters(BinDumpLocation item)
        {
            List<IDbDataParameter> list = new List<IDbDataParameter>();
            list.Add(MySqlQueryHelper.CreateParam("bin_id", MySqlDbType.Int32, item.BinId));
            // DumpLocation is dereferenced here, so it must be set before an entry is saved.
            list.Add(MySqlQueryHelper.CreateParam("dump_location_id", MySqlDbType.Int32, ((IdObject)item.DumpLocation).Id));
            return list;
        }
    }
}
