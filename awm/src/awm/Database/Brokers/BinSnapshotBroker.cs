/*
 * Maps bin snapshots to the "bin_snapshot" table, each one recording a bin, a date and the new
 * fraction it takes from that date. Loading resolves the bin and the fraction through the facade
 * from their stored Ids. Snapshots can be inserted but not updated, because Update always throws.
 * The constructor enables bulk queries and declares that the table has no last-change column.
 */
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using zalnetec.awm.Waste;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace zalnetec.awm.Database.Brokers
{
    public class BinSnapshotBroker : PrisatraBroker<BinSnapshot>
    {
        /// <summary>
        /// With hasLastChangeColumn set to false, the column list below holds only valid_from,
        /// bin_id and fraction_id.
        /// </summary>
        public BinSnapshotBroker(IFacade facade) : base(facade, "bin_snapshot", hasUniqueName: false, hasLastChangeColumn: false)
        {
            SupportsBulkQuery = true;
            UseTransactionWhenDeleting = true;
            UseTransactionWhenSaving = true;

            TableColumns = new string[] { "valid_from", "bin_id", "fraction_id" };
        }

        protected override object[] GetValuesArray(BinSnapshot item)
        {
            return new List<object>()
            {
                GetValueString(item.Id),
                GetValueString(item.ValidFrom),
                GetValueString(item.Bin),
                GetValueString(item.NewFraction)
            }.ToArray();
        }

        protected override List<IDbDataParameter> GetParameters(BinSnapshot item)
        {
            return new List<IDbDataParameter>
            {
                MySqlQueryHelper.CreateParam("valid_from", MySqlDbType.DateTime, item.ValidFrom),
                MySqlQueryHelper.CreateParam("bin_id", MySqlDbType.Int32, ((IdObject)item.Bin).Id),
                MySqlQueryHelper.CreateParam("fraction_id", MySqlDbType.Int32, (item.NewFraction as IdObject)?.Id)
            };
        }

        protected override BinSnapshot FillObject(DataRow row, IDbConnection connection)
        {
            return new BinSnapshot()
            {
                Id = row.GetInt("id"),
                ValidFrom = row.GetValidDateOrMinValue("valid_from"),
                Bin = facade.Get<CollectionVat>(connection, row.GetInt("bin_id")),
                NewFraction = facade.Get<Fraction>(connection, row.GetInt("fraction_id")),
            };
        }

        /// <summary>
        /// Overriding Update to throw means an existing snapshot can never be changed through this
        /// broker. A different date or fraction has to be recorded as a new snapshot.
        /// </summary>
        protected override void Update(IDbConnection connection, IReadOnlyCollection<BinSnapshot> items)
        {
            throw new NotSupportedException("Updating bin snapshots is not supported");
        }
    }
}
