/*
 * Stores and queries the movements of collection vats between collection points and vat depots in
 * the bin_movement table. Movements can only be inserted and read through the filtered
 * GetVatMovements overloads: update, single get and get-all all throw NotSupportedException.
 * Insert stamps every item of a call with one new movement id taken from the current maximum, and
 * GetParameters then writes that id. Each read builds rows through FillObject, which loads the
 * referenced vat, points and depots through the facade on the same connection.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Database.Brokers;
using Zalnetec.Library.Data;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Logging;
using System.Linq;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionVatDepots;

namespace zalnetec.awm.Database.Brokers
{
    public class VatMovementBroker : PrisatraBroker<CollectionVatMovement>
    {
        public VatMovementBroker(IFacade facade)
            : base(facade, "bin_movement", false, false)
        {
            this.SupportsBulkQuery = true;
            this.UseTransactionWhenDeleting = true;
            this.UseTransactionWhenSaving = true;
            this.TableColumns = new string[] { "bin_id", "movement_date", "movement_id", "old_collectionpoint_id", "new_collectionpoint_id", "old_bin_depot_id", "new_bin_depot_id" };
        }

        protected override object[] GetValuesArray(CollectionVatMovement item)
        {
            return new List<Object>() {
                this.GetValueString(item.Id),
                this.GetValueString(item.IdMovement),
                this.GetValueString(item.Vat),
                this.GetValueString(item.Timestamp),
                this.GetValueString(item.OldPoint),
                this.GetValueString(item.NewPoint),
                this.GetValueString(item.OldVatDepot),
                this.GetValueString(item.NewVatDepot)
            }.ToArray();
        }

        /// <summary>
        /// The vat is required, since Vat.Id is read without a check. Each old or new point and
        /// depot may be null and is then written as DBNull. movement_id comes from IdMovement,
        /// which Insert sets just before the base write.
        /// </summary>
        protected override List<IDbDataParameter> GetParameters(CollectionVatMovement item)
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();

            parameters.Add(MySqlQueryHelper.CreateParam("bin_id", MySqlDbType.Int32, item.Vat.Id));
            parameters.Add(MySqlQueryHelper.CreateParam("movement_date", MySqlDbType.DateTime, item.Timestamp));

            if (item.OldPoint != null)
                parameters.Add(MySqlQueryHelper.CreateParam("old_collectionpoint_id", MySqlDbType.Int32, item.OldPoint.Id));
            else
                parameters.Add(MySqlQueryHelper.CreateParam("old_collectionpoint_id", MySqlDbType.Int32, DBNull.Value));
            if (item.NewPoint != null)
                parameters.Add(MySqlQueryHelper.CreateParam("new_collectionpoint_id", MySqlDbType.Int32, item.NewPoint.Id));
            else
                parameters.Add(MySqlQueryHelper.CreateParam("new_collectionpoint_id", MySqlDbType.Int32, DBNull.Value));

            if (item.OldVatDepot != null)
                parameters.Add(MySqlQueryHelper.CreateParam("old_bin_depot_id", MySqlDbType.Int32, item.OldVatDepot.Id));
            else
                parameters.Add(MySqlQueryHelper.CreateParam("old_bin_depot_id", MySqlDbType.Int32, DBNull.Value));
            if (item.NewVatDepot != null)
                parameters.Add(MySqlQueryHelper.CreateParam("new_bin_depot_id", MySqlDbType.Int32, item.NewVatDepot.Id));
            else
                parameters.Add(MySqlQueryHelper.CreateParam("new_bin_depot_id", MySqlDbType.Int32, DBNull.Value));
            parameters.Add(MySqlQueryHelper.CreateParam("movement_id", MySqlDbType.Int32, item.IdMovement));

            return parameters;
        }

        /// <summary>
        /// Each reference is loaded through the facade, so one row can lead to up to five lookups:
        /// the vat, plus any point or depot column that is not NULL. A NULL column leaves its
        /// property null.
        /// </summary>
        protected override CollectionVatMovement FillObject(DataRow row, IDbConnection connection)
        {
            CollectionVatMovement cm = new CollectionVatMovement();
            cm.Timestamp = row.GetValidDateOrMinValue("movement_date");
            cm.IdMovement = row.GetInt("movement_id");
            cm.Vat = this.facade.Get<CollectionVat>(connection, row.GetInt("bin_id"));
            if (!DBNull.Value.Equals(row["old_collectionpoint_id"]))
                cm.OldPoint = this.facade.Get<CollectionPoint>(connection, row.GetInt("old_collectionpoint_id"));
            if (!DBNull.Value.Equals(row["new_collectionpoint_id"]))
                cm.NewPoint = this.facade.Get<CollectionPoint>(connection, row.GetInt("new_collectionpoint_id"));
            if (!DBNull.Value.Equals(row["old_bin_depot_id"]))
                cm.OldVatDepot = this.facade.Get<CollectionVatDepot>(connection, row.GetInt("old_bin_depot_id"));
            if (!DBNull.Value.Equals(row["new_bin_depot_id"]))
                cm.NewVatDepot = this.facade.Get<CollectionVatDepot>(connection, row.GetInt("new_bin_depot_id"));
            
            return cm;
        }

        /// <summary>
        /// Movements can only be added, and any update through this broker throws.
        /// </summary>
        protected override void Update(IDbConnection connection, IReadOnlyCollection<CollectionVatMovement> items)
        {
            throw new NotSupportedException("Updating vat movements is not supported");
        }

        /// <summary>
        /// Gives every item of one call the same new movement id, one more than the largest stored.
        /// With a stored maximum of 41, all items get 42.
        /// </summary>
        protected override void Insert(IDbConnection connection, IReadOnlyCollection<CollectionVatMovement> items)
        {
            int movementId = 0;
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = string.Format("SELECT MAX({0}) FROM {1}", "movement_id", "bin_movement");
                var result = cmd.ExecuteScalar();
                // On an empty table MAX returns NULL, so the id stays 0.
                if(result != null && !DBNull.Value.Equals(result))
                {
                    movementId = Convert.ToInt32(result) + 1;
                }
            }

            items.ForEach(vm => vm.IdMovement = movementId);
            // The ids are set before the base insert, so GetParameters sends them as movement_id.
            base.Insert(connection, items);
        }

        /// <summary>
        /// Single reads and full reads are refused here and in the GetAll overloads below.
        /// </summary>
        public override CollectionVatMovement Get(IDbConnection connection, int itemId)
        {
            throw new NotSupportedException("Getting single movements is not supported");
        }

        public override List<CollectionVatMovement> GetAll(IDbConnection connection)
        {
            throw new NotSupportedException("Getting all movements is not supported");
        }

        public override List<CollectionVatMovement> GetAll(IDbConnection connection, IDbCommand command)
        {
            throw new NotSupportedException("Getting all movements is not supported");
        }

        public override List<CollectionVatMovement> GetAll(IDbConnection connection, IDbCommand command, out DataSet result)
        {
            throw new NotSupportedException("Getting all movements is not supported");
        }

        /// <summary>
        /// Returns the movements of the given vats whose movement_date lies between from and until,
        /// with both bounds included.
        /// </summary>
        public List<CollectionVatMovement> GetVatMovements(IDbConnection connection, DateTime from, DateTime until, IReadOnlyCollection<CollectionVat> vats)
        {
            List<CollectionVatMovement> items = new List<CollectionVatMovement>();

            // An empty collection returns at once, because the query would otherwise end in "IN
            // ()", which MySQL rejects as a syntax error.
            if (vats.Count < 1)
                return items;

            using(var command = connection.CreateCommand())
            {
                // Vat ids are joined into the IN list, so ids 3 and 7 give "bin_id IN (3,7)". The
                // two dates are passed as parameters.
                command.CommandText = "SELECT * FROM bin_movement WHERE movement_date >= ?from AND movement_date <= ?until AND bin_id IN (" + string.Join(",", vats.Select(v => v.Id)) + ");";
                command.Parameters.Add(DatabaseExtensions.CreateParameter(command, "?from", DbType.DateTime, from));
                command.Parameters.Add(DatabaseExtensions.CreateParameter(command, "?until", DbType.DateTime, until));
                DataSet result = new DataSet();

                var adapter = DatabaseExtensions.CreateDataAdapter(command);
                adapter.Fill(result);
                foreach(DataRow row in result.Tables[0].Rows)
                {
                    CollectionVatMovement cvm = this.FillObject(row, connection);
                    items.Add(cvm);
                }
            }

            return items;
        }

        /// <summary>
        /// Matches a movement that took a vat to or from any of the given points, within the
        /// inclusive date range. A movement between two listed points is a single row, so it
        /// appears once.
        /// </summary>
        public List<CollectionVatMovement> GetVatMovements(IDbConnection connection, DateTime from, DateTime until, IReadOnlyCollection<CollectionPoint> points)
        {
            List<CollectionVatMovement> items = new List<CollectionVatMovement>();

            // The same empty guard as above keeps both IN lists from being empty.
            if (points.Count < 1)
                return items;

            using(var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT * FROM bin_movement WHERE movement_date >= ?from AND movement_date <= ?until ";
                command.CommandText += " AND (new_collectionpoint_id IN (" + string.Join(",", points.Select(p => p.Id)) + ") ";
                command.CommandText += " OR old_collectionpoint_id IN (" + string.Join(",", points.Select(p => p.Id)) + "))";

                command.Parameters.Add(DatabaseExtensions.CreateParameter(command, "?from", DbType.DateTime, from));
                command.Parameters.Add(DatabaseExtensions.CreateParameter(command, "?until", DbType.DateTime, until));
                DataSet result = new DataSet();

                var adapter = DatabaseExtensions.CreateDataAdapter(command);
                adapter.Fill(result);
                foreach (DataRow row in result.Tables[0].Rows)
                {
                    CollectionVatMovement cvm = this.FillObject(row, connection);
                    items.Add(cvm);
                }
            }

            return items;
        }

        /// <summary>
        /// This overload has no early return. depot must not be null, since depot.Id is read. The
        /// one ?depot parameter serves both comparisons, so movements into or out of the depot
        /// match.
        /// </summary>
        public List<CollectionVatMovement> GetVatMovements(IDbConnection connection, DateTime from, DateTime until, CollectionVatDepot depot)
        {
            List<CollectionVatMovement> items = new List<CollectionVatMovement>();

            using(var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT * FROM bin_movement WHERE movement_date >= ?from AND movement_date <= ?until ";
                command.CommandText += " AND (OLD_BIN_DEPOT_ID = ?depot OR NEW_BIN_DEPOT_ID = ?depot)";

                command.Parameters.Add(DatabaseExtensions.CreateParameter(command, "?from", DbType.DateTime, from));
                command.Parameters.Add(DatabaseExtensions.CreateParameter(command, "?until", DbType.DateTime, until));
                command.Parameters.Add(DatabaseExtensions.CreateParameter(command, "?depot", DbType.Int32, depot.Id));
                DataSet result = new DataSet();

                var adapter = DatabaseExtensions.CreateDataAdapter(command);
                adapter.Fill(result);
                foreach (DataRow row in result.Tables[0].Rows)
                {
                    // Going through FillObject means each row's vat, points and depots are loaded
                    // again through the facade.
                    CollectionVatMovement cvm = this.FillObject(row, connection);
                    items.Add(cvm);
                }
            }

            return items;
        }
    }
}
