using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zennetia.SyraLor;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.Management;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;

namespace zalnetec.awm.Database.Brokers
{
    /// <summary>
    /// Broker for the collectionpoint table. It loads the points together with their bins, tour
    /// assignments (collectionpoint_tour) and additional addresses (cp_additional_address), and
    /// saves all of them. Deleting only flags rows.
    /// </summary>
    public class CollectionPointBroker : PrisatraBroker<CollectionPoint>
    {
        public CollectionPointBroker(PrisatraDatabaseFacade facade) : base(facade, "collectionpoint", true, true)
        {
            UseTransactionWhenDeleting = true;
            UseTransactionWhenSaving = true;

            // Deleted points are never loaded.
            SelectAllCommand.CommandText = "SELECT * FROM collectionpoint WHERE is_deleted = 0;";

            TableColumns = new[]
            {
                "name", "street", "housenumber", "topnumber", "building", "zipcode", "city", "district", "country",
                "latitude", "longitude", "inhabitants", "inhabitants2", "tops", "servicetime",
                "weight_per_person_and_year", "alternative_weight_per_person_and_year", "weight3",
                "comment", "groupname", "collection_side", "heading", "radius", "region",
                "id_type", "id_service", "industry_branch_id", "external_id",
                "pickup_point_latitude", "pickup_point_longitude", "pickup_point_description", "pickup_point_external_id", "pickup_point_last_change",
                "location_information", "is_lockable", "is_bag_collection",
                "owner_name", "owner_number", "owner_phonenumber", "owner_email", "facility_number",
                "zone", "debitor", "charge_id", "created", "is_deleted", "week_parity"
            };
        }

        protected override List<IDbDataParameter> GetParameters(CollectionPoint item)
        {
            return new List<IDbDataParameter>
            {
                MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name),
                MySqlQueryHelper.CreateParam("street", MySqlDbType.VarChar, item.Address.Street),
                MySqlQueryHelper.CreateParam("housenumber", MySqlDbType.VarChar, item.Address.Housenumber),
                MySqlQueryHelper.CreateParam("topnumber", MySqlDbType.VarChar, item.Address.Topnumber),
                MySqlQueryHelper.CreateParam("building", MySqlDbType.VarChar, item.Building),
                MySqlQueryHelper.CreateParam("zipcode", MySqlDbType.VarChar, item.Address.Zipcode),
                MySqlQueryHelper.CreateParam("city", MySqlDbType.VarChar, item.Address.City),
                MySqlQueryHelper.CreateParam("district", MySqlDbType.VarChar, item.Address.District),
                MySqlQueryHelper.CreateParam("country", MySqlDbType.Int32, (int)item.Address.Country),
                MySqlQueryHelper.CreateParam("latitude", MySqlDbType.Double, item.Position.Lat),
                MySqlQueryHelper.CreateParam("longitude", MySqlDbType.Double, item.Position.Lon),
                MySqlQueryHelper.CreateParam("inhabitants", MySqlDbType.Double, item.Inhabitants),
                MySqlQueryHelper.CreateParam("inhabitants2", MySqlDbType.Double, item.Inhabitants2),
                MySqlQueryHelper.CreateParam("tops", MySqlDbType.Double, item.Tops),
                MySqlQueryHelper.CreateParam("servicetime", MySqlDbType.Double, item.ServiceTime),
                MySqlQueryHelper.CreateParam("weight_per_person_and_year", MySqlDbType.Double, item.Weight1),
                MySqlQueryHelper.CreateParam("alternative_weight_per_person_and_year", MySqlDbType.Double, item.Weight2),
                MySqlQueryHelper.CreateParam("weight3", MySqlDbType.Double, item.Weight3),
                MySqlQueryHelper.CreateParam("comment", MySqlDbType.Text, item.Comment),
                MySqlQueryHelper.CreateParam("groupname", MySqlDbType.Text, item.Group),
                MySqlQueryHelper.CreateParam("collection_side", MySqlDbType.Int32, (int)item.Side),
                MySqlQueryHelper.CreateParam("heading", MySqlDbType.Double, item.Heading),
                MySqlQueryHelper.CreateParam("radius", MySqlDbType.Double, item.Radius),
                MySqlQueryHelper.CreateParam("region", MySqlDbType.Text, item.Region != null ? (object)item.Region.ToWKT() : DBNull.Value),
                MySqlQueryHelper.CreateParam("id_type", MySqlDbType.Int32, item.Type != null ? (object)item.Type.Id : DBNull.Value),
                MySqlQueryHelper.CreateParam("id_service", MySqlDbType.Int32, item.Service != null ? (object)item.Service.Id : DBNull.Value),
                MySqlQueryHelper.CreateParam("industry_branch_id", MySqlDbType.Int32, item.IndustryBranch != null ? (object)item.IndustryBranch.Id : DBNull.Value),
                MySqlQueryHelper.CreateParam("external_id", MySqlDbType.MediumText, string.IsNullOrEmpty(item.ExternalId) ? (object)DBNull.Value : item.ExternalId),
                MySqlQueryHelper.CreateParam("pickup_point_latitude", MySqlDbType.Double, item.PickupPoint.Lat),
                MySqlQueryHelper.CreateParam("pickup_point_longitude", MySqlDbType.Double, item.PickupPoint.Lon),
                MySqlQueryHelper.CreateParam("pickup_point_description", MySqlDbType.Text, item.PickupPointDescription),
                MySqlQueryHelper.CreateParam("pickup_point_external_id", MySqlDbType.Text, item.PickupPointExternalId),
                MySqlQueryHelper.CreateParam("pickup_point_last_change", MySqlDbType.DateTime, item.PickupPointLastChange.HasValue ? (object)item.PickupPointLastChange.Value : DBNull.Value),
                MySqlQueryHelper.CreateParam("location_information", MySqlDbType.Text, item.LocationInformation),
                MySqlQueryHelper.CreateParam("is_lockable", MySqlDbType.Int32, item.IsLockable ? 1 : 0),
                MySqlQueryHelper.CreateParam("is_bag_collection", MySqlDbType.Int32, item.IsBagCollectionPoint ? 1 : 0),
                MySqlQueryHelper.CreateParam("owner_name", MySqlDbType.Text, item.OwnerName),
                MySqlQueryHelper.CreateParam("owner_number", MySqlDbType.Text, item.OwnerNumber),
                MySqlQueryHelper.CreateParam("owner_phonenumber", MySqlDbType.Text, item.OwnerPhonenumber),
                MySqlQueryHelper.CreateParam("owner_email", MySqlDbType.VarChar, item.OwnerEmail),
                MySqlQueryHelper.CreateParam("facility_number", MySqlDbType.Text, item.FacilityNumber),
                MySqlQueryHelper.CreateParam("zone", MySqlDbType.Text, item.Zone),
                MySqlQueryHelper.CreateParam("debitor", MySqlDbType.Text, item.Debitor),
                MySqlQueryHelper.CreateParam("charge_id", MySqlDbType.VarChar, item.ChargeId),
                MySqlQueryHelper.CreateParam("created", MySqlDbType.DateTime, item.Created),
                MySqlQueryHelper.CreateParam("is_deleted", MySqlDbType.Int32, item.IsDeleted ? 1 : 0),
                MySqlQueryHelper.CreateParam("week_parity", MySqlDbType.Int32, (int)item.WeekParity)
            };
        }

        protected override CollectionPoint FillObject(DataRow row, IDbConnection connection)
        {
            var item = new CollectionPoint
            {
                Id = row.GetInt("id"),
                Name = row.GetString("name"),
                Position = new LatLon(row.GetDouble("latitude"), row.GetDouble("longitude")),
                Inhabitants = row.GetDouble("inhabitants"),
                Inhabitants2 = row.GetDouble("inhabitants2"),
                Tops = row.GetDouble("tops"),
                Building = row.GetString("building"),
                ServiceTime = row.GetDouble("servicetime"),
                Weight1 = row.GetDouble("weight_per_person_and_year"),
                Weight2 = row.GetDouble("alternative_weight_per_person_and_year"),
                Weight3 = row.GetDouble("weight3"),
                Comment = row.GetString("comment"),
                Group = row.GetString("groupname"),
                Side = (CollectionSide)row.GetInt("collection_side"),
                Heading = row.GetDouble("heading"),
                Radius = row.GetDouble("radius"),
                ExternalId = row.GetString("external_id"),
                PickupPoint = new LatLon(row.GetDouble("pickup_point_latitude"), row.GetDouble("pickup_point_longitude")),
                PickupPointDescription = row.GetString("pickup_point_description"),
                LocationInformation = row.GetString("location_information"),
                IsLockable = row.GetBool("is_lockable"),
                IsBagCollectionPoint = row.GetBool("is_bag_collection"),
                OwnerName = row.GetString("owner_name"),
                OwnerNumber = row.GetString("owner_number"),
                OwnerPhonenumber = row.GetString("owner_phonenumber"),
                FacilityNumber = row.GetString("facility_number"),
                Zone = row.GetString("zone"),
                ChargeId = row.GetString("charge_id"),
                Created = row.GetValidDateOrNow("created"),
                IsDeleted = row.GetBool("is_deleted"),
                WeekParity = (WeekParity)row.GetInt("week_parity"),
                LastChange = row.GetValidDateOrNow("last_change")
            };

            item.Address.Street = row.GetString("street");
            item.Address.Housenumber = row.GetString("housenumber");
            item.Address.Topnumber = row.GetString("topnumber");
            item.Address.Zipcode = row.GetString("zipcode");
            item.Address.City = row.GetString("city");
            item.Address.District = row.GetString("district");
            item.Address.Country = (Country)row.GetInt("country");

            // NULL columns keep the defaults of the point.
            if (!row["pickup_point_external_id"].Equals(DBNull.Value))
                item.PickupPointExternalId = row.GetString("pickup_point_external_id");
            if (!row["pickup_point_last_change"].Equals(DBNull.Value))
                item.PickupPointLastChange = row.GetValidDateOrMinValue("pickup_point_last_change");
            if (!row["owner_email"].Equals(DBNull.Value))
                item.OwnerEmail = row.GetString("owner_email");
            if (!row["debitor"].Equals(DBNull.Value))
                item.Debitor = row.GetString("debitor");
            if (!string.IsNullOrEmpty(row.GetString("region")))
                item.Region = GeographicRegion.FromWKT(row.GetString("region"));
            if (!row["id_type"].Equals(DBNull.Value))
                item.Type = facade.Get<CollectionPointType>(connection, row.GetInt("id_type"));
            if (!row["id_service"].Equals(DBNull.Value))
                item.Service = facade.Get<CollectionService>(connection, row.GetInt("id_service"));
            if (!row["industry_branch_id"].Equals(DBNull.Value))
                item.IndustryBranch = facade.Get<IndustryBranch>(connection, row.GetInt("industry_branch_id"));

            return item;
        }

        public override CollectionPoint Get(IDbConnection connection, int itemId)
        {
            CollectionPoint item = base.Get(connection, itemId);
            if (item != null)
            {
                LoadComponents(connection, new Dictionary<int, CollectionPoint> { { item.Id, item } }, " = @cp");
            }
            return item;
        }

        /// <summary>
        /// Loads all points that are not deleted, then attaches their bins, tour assignments and
        /// additional addresses.
        /// </summary>
        public override List<CollectionPoint> GetAll(IDbConnection connection)
        {
            List<CollectionPoint> result = base.GetAll(connection);
            // The points are cached before their bins and tours are looked up through the facade.
            facade.AddToCache(result);
            LoadComponents(connection, result.ToDictionary(cp => cp.Id), " IS NOT NULL");
            return result;
        }

        /// <summary>
        /// Attaches bins, tour assignments and additional addresses to the given points. The
        /// condition is applied to the collection point id column of each child table.
        /// </summary>
        private void LoadComponents(IDbConnection connection, Dictionary<int, CollectionPoint> points, string idCondition)
        {
            using (IDbCommand cmd = connection.CreateCommand())
            {
                // A single point is read by its id, which the condition takes as @cp.
                cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@cp", MySqlDbType.Int32, points.Keys.FirstOrDefault()));
                cmd.CommandText = "SELECT id, current_collectionpoint_id FROM bin WHERE is_deleted = 0 AND current_collectionpoint_id" + idCondition;
                foreach (DataRow row in Fill(cmd).Rows)
                {
                    if (points.TryGetValue(row.GetInt("current_collectionpoint_id"), out var point))
                    {
                        CollectionVat bin = facade.Get<CollectionVat>(connection, row.GetInt("id"));
                        if (bin != null)
                        {
                            point.Vats.Add(bin);
                            bin.MarkAsNotDirty();
                        }
                    }
                }

                cmd.CommandText = "SELECT * FROM collectionpoint_tour WHERE collectionpoint_id" + idCondition + " ORDER BY id";
                foreach (DataRow row in Fill(cmd).Rows)
                {
                    if (points.TryGetValue(row.GetInt("collectionpoint_id"), out var point))
                    {
                        var tourSequence = new TourSequence(point)
                        {
                            Tour = facade.Get<Tour>(connection, row.GetInt("tour_id")),
                            Sequence = row.GetInt("sequence"),
                            PickupPosition = new LatLon(row.GetDouble("latitude"), row.GetDouble("longitude")),
                            PickupPointDescription = row.GetString("pickup_info"),
                            BinInfo = row.GetString("bin_info"),
                            BinIds = row.GetString("bin_ids"),
                            ValidFrom = row.GetValidDateOrNow("valid_from"),
                            IsInactive = row.GetBool("is_inactive"),
                            SelectedIntervalsText = row["selected_intervals"].Equals(DBNull.Value) ? null : row.GetString("selected_intervals")
                        };
                        if (!row["valid_until"].Equals(DBNull.Value))
                        {
                            tourSequence.ValidUntil = row.GetValidDateOrNow("valid_until");
                        }
                        // Set last, because assigning the sequence above stamps the current time.
                        tourSequence.LastChange = row.GetValidDateOrNow("last_change");
                        tourSequence.MarkAsNotDirty();
                        point.TourSequences.Add(tourSequence);
                    }
                }

                cmd.CommandText = "SELECT * FROM cp_additional_address WHERE id_collectionpoint" + idCondition + " ORDER BY id";
                foreach (DataRow row in Fill(cmd).Rows)
                {
                    if (points.TryGetValue(row.GetInt("id_collectionpoint"), out var point))
                    {
                        point.AdditionalAddresses.Add(new AddressInformation
                        {
                            Street = row.GetString("street"),
                            Housenumber = row.GetString("housenumber"),
                            Topnumber = row.GetString("topnumber"),
                            Zipcode = row.GetString("zipcode"),
                            City = row.GetString("city"),
                            Country = (Country)row.GetInt("country")
                        });
                    }
                }
            }

            // Freshly loaded points count as unchanged.
            foreach (var point in points.Values)
            {
                point.MarkAsNotDirty();
            }
        }

        private static DataTable Fill(IDbCommand cmd)
        {
            var dataSet = new DataSet();
            cmd.CreateDataAdapter().Fill(dataSet);
            return dataSet.Tables[0];
        }

        /// <summary>
        /// Saves the points, rewrites their tour assignments and additional addresses, and then
        /// saves their bins, so each bin is written after the point it refers to. Bins stored on a
        /// point that have left it since (to a depot or another point) are saved with them.
        /// </summary>
        public override void Save(IDbConnection connection, IReadOnlyCollection<CollectionPoint> items)
        {
            base.Save(connection, items);
            var bins = items.SelectMany(point => point.Vats).ToList();

            using (IDbCommand cmd = connection.CreateCommand())
            {
                foreach (var point in items)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@cp", MySqlDbType.Int32, point.Id));
                    cmd.CommandText = "SELECT id FROM bin WHERE current_collectionpoint_id = @cp";
                    bins.AddRange(Fill(cmd).Rows.Cast<DataRow>().Select(row => facade.Get<CollectionVat>(connection, row.GetInt("id"))).Where(bin => bin != null && bin.CollectionPoint != point));
                    cmd.CommandText = "DELETE FROM collectionpoint_tour WHERE collectionpoint_id = @cp; DELETE FROM cp_additional_address WHERE id_collectionpoint = @cp;";
                    cmd.ExecuteNonQuery();

                    foreach (var tourSequence in point.TourSequences.Where(ts => ts.Tour != null))
                    {
                        cmd.Parameters.Clear();
                        cmd.CommandText = "INSERT INTO collectionpoint_tour (collectionpoint_id, tour_id, sequence, latitude, longitude, pickup_info, bin_info, bin_ids, valid_from, valid_until, is_inactive, selected_intervals, last_change) " +
                                          "VALUES (@cp, @tour, @sequence, @latitude, @longitude, @pickup_info, @bin_info, @bin_ids, @valid_from, @valid_until, @is_inactive, @selected_intervals, @last_change);";
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@cp", MySqlDbType.Int32, point.Id));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@tour", MySqlDbType.Int32, tourSequence.Tour.Id));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@sequence", MySqlDbType.Int32, tourSequence.Sequence));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@latitude", MySqlDbType.Double, tourSequence.PickupPosition.Lat));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@longitude", MySqlDbType.Double, tourSequence.PickupPosition.Lon));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@pickup_info", MySqlDbType.Text, tourSequence.PickupPointDescription));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@bin_info", MySqlDbType.Text, tourSequence.BinInfo));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@bin_ids", MySqlDbType.Text, tourSequence.BinIds));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@valid_from", MySqlDbType.DateTime, tourSequence.ValidFrom));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@valid_until", MySqlDbType.DateTime, tourSequence.ValidUntil.HasValue ? (object)tourSequence.ValidUntil.Value : DBNull.Value));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@is_inactive", MySqlDbType.Int32, tourSequence.IsInactive ? 1 : 0));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@selected_intervals", MySqlDbType.Text, (object)tourSequence.SelectedIntervalsText ?? DBNull.Value));
                        // A sequence that was never stamped gets the time of this save.
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@last_change", MySqlDbType.DateTime, tourSequence.LastChange > new DateTime(2000, 1, 1) ? tourSequence.LastChange : DateTime.Now));
                        cmd.ExecuteNonQuery();
                        tourSequence.MarkAsNotDirty();
                    }

                    foreach (var address in point.AdditionalAddresses)
                    {
                        cmd.Parameters.Clear();
                        cmd.CommandText = "INSERT INTO cp_additional_address (id_collectionpoint, street, housenumber, topnumber, zipcode, city, country) " +
                                          "VALUES (@cp, @street, @housenumber, @topnumber, @zipcode, @city, @country);";
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@cp", MySqlDbType.Int32, point.Id));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@street", MySqlDbType.VarChar, address.Street));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@housenumber", MySqlDbType.VarChar, address.Housenumber));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@topnumber", MySqlDbType.VarChar, address.Topnumber));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@zipcode", MySqlDbType.VarChar, address.Zipcode));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@city", MySqlDbType.VarChar, address.City));
                        cmd.Parameters.Add(MySqlQueryHelper.CreateParam("@country", MySqlDbType.Int32, (int)address.Country));
                        cmd.ExecuteNonQuery();
                    }
                }
            }

            facade.Save(connection, bins.Distinct().ToList());
        }

        /// <summary>
        /// Soft delete: the rows stay with is_deleted = 1, so tour assignments and movements keep
        /// their reference. Open tour assignments of deleted points are closed by the tour broker.
        /// </summary>
        public override void Delete(IDbConnection connection, IReadOnlyCollection<int> itemIds)
        {
            // An empty id list would produce "IN ()", which MySQL rejects.
            if (itemIds.Count <= 0)
                return;

            using (var command = connection.CreateCommand())
            {
                var ids = itemIds.Select((id, i) => MySqlQueryHelper.CreateParam("@id" + i, MySqlDbType.Int32, id)).ToList();
                command.CommandText = "UPDATE collectionpoint SET is_deleted = 1 WHERE id IN (" + string.Join(",", ids.Select(p => p.ParameterName)) + ");";
                ids.ForEach(p => command.Parameters.Add(p));
                command.ExecuteNonQuery();
            }
        }
    }
}
