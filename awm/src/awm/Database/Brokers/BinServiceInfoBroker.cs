/*
 * Maps bin service entries to the "bin_service_info" table, covering schedule, season, validity
 * and tariff data. GetParameters supplies named column parameters, writing NULL for every optional
 * value, and GetValuesArray supplies value strings for the bulk query path that the constructor
 * enables. The select-all query is narrowed to rows that have a valid_from date. Turning a single
 * row back into an object through FillObject is not supported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zalnetec.Library.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using zalnetec.awm.Waste.CollectionVats;
using MySql.Data.MySqlClient;

namespace zalnetec.awm.Database.Brokers
{
    public class BinServiceInfoBroker : PrisatraBroker<BinServiceInfo>
    {
        public BinServiceInfoBroker(PrisatraDatabaseFacade facade) : base(facade, "bin_service_info", hasUniqueName: false, hasLastChangeColumn: true)
        {
            SupportsBulkQuery = true;
            UseTransactionWhenDeleting = true;
            UseTransactionWhenSaving = true;

            // Rows whose valid_from is NULL are excluded from select-all results. GetParameters
            // always writes ValidFrom without a NULL fallback.
            SelectAllCommand.CommandText = @"SELECT * FROM bin_service_info WHERE valid_from IS NOT NULL";
            TableColumns = new string[] { "bin_id", "name", "description", "sequence", "service_type", "weekday", "collections_per_year", "valid_from", "valid_until", "season_start", "season_end", "divergent_start", "external_id", "tariff_id" };
        }

        /// <summary>
        /// Builds the per-item values, starting with the Id, for the bulk path. Optional values are
        /// passed to GetValueString as null rather than DBNull.
        /// </summary>
        protected override object[] GetValuesArray(BinServiceInfo item)
        {
            var valuesList = new List<object>()
            {
                GetValueString(item.Id),
                GetValueString(item.Name),
                GetValueString(item.Description),
                GetValueString(item.Sequence),
                GetValueString(item.BinId),
                GetValueString((int)item.ServiceType),

            };
            // A set Weekday is converted to its integer value, and an unset one stays null.
            valuesList.Add(GetValueString(item.Weekday.HasValue ? (int?)item.Weekday.GetValueOrDefault() : null));
            valuesList.Add(GetValueString(item.CollectionsPerYear));
            valuesList.Add(GetValueString(item.ValidFrom));
            valuesList.Add(GetValueString(item.ValidUntil));
            // Seasons are stored as their Days count, as in GetParameters.
            valuesList.Add(GetValueString(item.SeasonStart?.Days));
            valuesList.Add(GetValueString(item.SeasonEnd?.Days));
            valuesList.Add(GetValueString(item.DivergentStart));
            valuesList.Add(GetValueString(item.LastChange));
            valuesList.Add(GetValueString(item.ExternalId));
            valuesList.Add(GetValueString(item.Tariff));
            return valuesList.ToArray();
        }

        protected override BinServiceInfo FillObject(DataRow row, IDbConnection connection)
        {
            // Any base-broker path that maps a row through FillObject ends in
            // NotSupportedException for this type.
            throw new NotSupportedException();
        }

        protected override List<IDbDataParameter> GetParameters(BinServiceInfo item)
        {
            List<IDbDataParameter> list = new List<IDbDataParameter>
            {
                MySqlQueryHelper.CreateParam("bin_id", MySqlDbType.Int32, item.BinId),
                MySqlQueryHelper.CreateParam("collections_per_year", MySqlDbType.Int32, item.CollectionsPerYear)
            };
            // Each nullable value is written as its value when set and as DBNull otherwise. The
            // same pattern is used for every optional column below.
            list.Add(MySqlQueryHelper.CreateParam("divergent_start", MySqlDbType.DateTime, (item.DivergentStart.HasValue ? ((object)item.DivergentStart.Value) : ((object)DBNull.Value))));
            list.Add(MySqlQueryHelper.CreateParam("weekday", MySqlDbType.Int32, (item.Weekday.HasValue ? ((object)item.Weekday.Value) : ((object)DBNull.Value))));
            list.Add(MySqlQueryHelper.CreateParam("valid_from", MySqlDbType.DateTime, item.ValidFrom));
            list.Add(MySqlQueryHelper.CreateParam("valid_until", MySqlDbType.DateTime, (item.ValidUntil.HasValue ? ((object)item.ValidUntil.Value) : ((object)DBNull.Value))));
            // A season is stored as an integer day count. For example, a SeasonStart spanning 90
            // days is written as 90, and a missing season is written as NULL.
            list.Add(MySqlQueryHelper.CreateParam("season_start", MySqlDbType.Int32, ((item.SeasonStart != null) ? ((object)item.SeasonStart.Days) : ((object)DBNull.Value))));
            list.Add(MySqlQueryHelper.CreateParam("season_end", MySqlDbType.Int32, ((item.SeasonEnd != null) ? ((object)item.SeasonEnd.Days) : ((object)DBNull.Value))));
            list.Add(MySqlQueryHelper.CreateParam("external_id", MySqlDbType.Text, item.ExternalId ?? ((object)DBNull.Value)));
            list.Add(MySqlQueryHelper.CreateParam("service_type", MySqlDbType.Int32, item.ServiceType));
            list.Add(MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name ?? ((object)DBNull.Value)));
            list.Add(MySqlQueryHelper.CreateParam("description", MySqlDbType.Text, item.Description ?? ((object)DBNull.Value)));
            list.Add(MySqlQueryHelper.CreateParam("sequence", MySqlDbType.Int32, (item.Sequence.HasValue ? ((object)item.Sequence) : ((object)DBNull.Value))));
            // The tariff is stored as the Id of the tariff object, or as NULL when there is no
            // tariff.
            list.Add(MySqlQueryHelper.CreateParam("tariff_id", MySqlDbType.Int32, ((item.Tariff != null) ? ((IdObject)item.Tariff).Id : ((object)DBNull.Value))));
            return list;
        }
    }
}
