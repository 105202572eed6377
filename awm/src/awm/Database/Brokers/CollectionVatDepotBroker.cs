/*
 * Maps collection vat depots to the bin_depot table and attaches their bins when loading. The base
 * broker reads the depot rows through FillObject. A join on the bin table's current_depot_id then
 * pairs each bin with its depot, and each bin is fetched through the facade and added to that
 * depot's Vats. Saving writes the depots first and then hands every contained bin to the facade.
 * Single-depot loads are refused, so GetAll is this broker's load path.
 */
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Zennetia.SyraLor;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionVatDepots;
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library.Database;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Database.Brokers
{
    public class CollectionVatDepotBroker : PrisatraBroker<CollectionVatDepot>
    {
        public CollectionVatDepotBroker(PrisatraDatabaseFacade facade) : base(facade, "bin_depot", true, true)
        {
            SupportsBulkQuery = true;
            UseTransactionWhenDeleting = true;
            UseTransactionWhenSaving = true;

            // Lists the eight data columns without id; GetValuesArray below emits ten values,
            // adding Id first and LastChange after country.
            TableColumns = new string[] { "name", "street", "housenumber", "zipcode", "city", "country", "latitude", "longitude" };
        }

        protected override object[] GetValuesArray(CollectionVatDepot item)
        {
            return new List<object>()
            {
                GetValueString(item.Id),
                GetValueString(item.Name),
                GetValueString(item.Address.Street),
                GetValueString(item.Address.Housenumber),
                GetValueString(item.Address.Zipcode),
                GetValueString(item.Address.City),
                GetValueString((int)item.Address.Country),
                GetValueString(item.LastChange),
                GetValueString(item.Latitude),
                GetValueString(item.Longitude)
            }.ToArray();
        }

        protected override List<IDbDataParameter> GetParameters(CollectionVatDepot item)
        {
            // Each parameter is named after its TableColumns entry, and Country is passed as its
            // integer value.
            return new List<IDbDataParameter>()
            {
                MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name),
                MySqlQueryHelper.CreateParam("street", MySqlDbType.VarChar, item.Address.Street),
                MySqlQueryHelper.CreateParam("housenumber", MySqlDbType.VarChar, item.Address.Housenumber),
                MySqlQueryHelper.CreateParam("city", MySqlDbType.VarChar, item.Address.City),
                MySqlQueryHelper.CreateParam("zipcode", MySqlDbType.VarChar, item.Address.Zipcode),
                MySqlQueryHelper.CreateParam("country", MySqlDbType.Int32, (int)item.Address.Country),
                MySqlQueryHelper.CreateParam("latitude", MySqlDbType.Double, item.Position.Lat),
                MySqlQueryHelper.CreateParam("longitude", MySqlDbType.Double, item.Position.Lon)
            };
        }

        public override CollectionVatDepot Get(IDbConnection connection, int itemId)
        {
            // Always throws, so callers must obtain depots through GetAll, which also attaches
            // their bins.
            throw new NotSupportedException("Das Laden einzelner Behälterlager ist nicht möglich!");
        }

        public override List<CollectionVatDepot> GetAll(IDbConnection connection)
        {
            Stopwatch sw = Stopwatch.StartNew();
         
            List<CollectionVatDepot> result = base.GetAll(connection);
            // Indexes depots by Id so each join row can find its depot directly; a repeated Id
            // would keep the last depot.
            Dictionary<int, CollectionVatDepot> depots = new Dictionary<int, CollectionVatDepot>();
            foreach (var depot in result)
            {
                depots[depot.Id] = depot;
            }

            using (IDbCommand cmd = connection.CreateCommand())
            {
                // Yields one row per bin whose current_depot_id matches a depot, e.g. depot 3
                // holding bins 10 and 11 gives (3,10) and (3,11); a depot with no bins yields no
                // rows and keeps its Vats as built.
                cmd.CommandText = string.Format("SELECT depot.{0} AS depotId, b.{0} as binId FROM {1} depot INNER JOIN {2} b ON depot.{0} = b.{3}", "id", "bin_depot", "bin", "current_depot_id");
              
                // Registers the loaded depots with the facade cache before any bin is fetched
                // through the facade below.
                facade.AddToCache(result);

                var adapter = cmd.CreateDataAdapter();
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    int binId = (int)row["binId"];
                    int depotId = (int)row["depotId"];
                    CollectionVat bin = facade.Get<CollectionVat>(connection, binId);
                    depots[depotId].Vats.Add(bin);
                    // Resets the bin so that attaching it during a load is not treated as an
                    // unsaved change.
                    bin.MarkAsNotDirty();
                }
            }
            // Depots are reset only after all bins are attached, because adding to their Vats
            // lists happens in the loop above.
            result.ForEach(d => d.MarkAsNotDirty());

            sw.Stop();

            return result;
        }

        public override void Save(IDbConnection connection, IReadOnlyCollection<CollectionVatDepot> items)
        {
            base.Save(connection, items);
            // Depots are saved first, then the Vats of all depots are flattened into one list and
            // saved through the facade in a single call; a depot with no bins adds nothing to it.
            facade.Save(connection, items.SelectMany(depot => depot.Vats).ToList());
        }

        protected override CollectionVatDepot FillObject(DataRow row, IDbConnection connection)
        {
            CollectionVatDepot collectionVatDepot = new CollectionVatDepot();
            collectionVatDepot.Id = (int)row["id"];
            collectionVatDepot.Name = row.GetString("name");

            collectionVatDepot.Position = new LatLon(row.GetDouble("latitude"), row.GetDouble("longitude"));
            // Each address part is assigned only when its column is not NULL, so a NULL leaves
            // whatever the new depot's Address already holds.
            if (!row["street"].Equals(DBNull.Value))
                collectionVatDepot.Address.Street = (string)row["street"];
            if (!row["housenumber"].Equals(DBNull.Value))
                collectionVatDepot.Address.Housenumber = (string)row["housenumber"];
            if (!row["zipcode"].Equals(DBNull.Value))
                collectionVatDepot.Address.Zipcode = (string)row["zipcode"];
            if (!row["city"].Equals(DBNull.Value))
                collectionVatDepot.Address.City = (string)row["city"];
            collectionVatDepot.Address.Country = (Country)row.GetInt("country");

            return collectionVatDepot;
        }
    }
}
