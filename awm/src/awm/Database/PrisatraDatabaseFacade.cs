/*
 * Provides the MySQL-backed data access for the waste-collection models by extending
 * GenericDatabaseFacade. It registers one broker and one id cache per persisted model type. It
 * builds MySqlConnection objects from the configured access information. Most query methods open a
 * connection with GetConnection, fetch the broker for a model type with GetBroker<T>(), cast it to
 * its concrete class and delegate to a broker-specific query. The rest run their own SQL and map
 * rows into load items or plain values. Load items resolve tour and vehicle references through
 * GetFromCache instead of issuing extra queries. Several methods share the key/value table system,
 * which is read and written by attribute name.
 */
using zalnetec.awm.Analysis.Benchmarks;
using zalnetec.awm.Database.Brokers;
using zalnetec.awm.Database.DirtyHandlers;
using zalnetec.awm.Database.Management;
using zalnetec.awm.Database.Updates;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Geographic.Notes;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Optimizations;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.RuleEngine.Models;
using Rule = zalnetec.awm.RuleEngine.Models.Rule;
using zalnetec.awm.Simulations;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionEvents;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVatDepots;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.DumpLocations;
using zalnetec.awm.Waste.Management;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace zalnetec.awm.Database
{
    /// <summary>
    /// Methods here reach the database in one of two ways: they delegate to the registered brokers,
    /// or they send SQL over a connection they open and dispose themselves. A few methods instead
    /// take a connection from the caller and leave it open.
    /// </summary>
    public class PrisatraDatabaseFacade : GenericDatabaseFacade
    {
        #region constructor
        /// <summary>
        /// The access configuration is passed to the base class, and later calls read it back
        /// through AccessInformation to build connection strings and the database updater.
        /// </summary>
        public PrisatraDatabaseFacade(DatabaseAccessConfiguration access)
            : base(access)
        {
        }
        #endregion
        #region registration
        /// <summary>
        /// Each broker is given this facade. Methods below cast GetBroker&lt;T&gt;() with "as" to
        /// classes such as PointRouteBroker, TrackingBroker or ScenarioBroker. The broker
        /// registered for each of those model types must therefore be an instance of that class,
        /// because otherwise the cast yields null and the following call throws
        /// NullReferenceException.
        /// </summary>
        protected override void RegisterBrokers()
        {
            this.AddBroker(new VehicleBroker(this));
            this.AddBroker(new NodeBroker(this));
            this.AddBroker(new IntersectionBroker(this));
            this.AddBroker(new ArcBroker(this));
            this.AddBroker(new ClusterBroker(this));
            this.AddBroker(new TrackingBroker(this));
            this.AddBroker(new ArcRouteBroker(this));
            this.AddBroker(new RoadNetworkBroker(this));
            this.AddBroker(new VehicleLocationBroker(this));
            this.AddBroker(new DumpLocationBroker(this));
            this.AddBroker(new DumpLocationTypeBroker(this));
            this.AddBroker(new FractionBroker(this));
            this.AddBroker(new RegionBroker(this));
            this.AddBroker(new NoteBroker(this));
            this.AddBroker(new BinBroker(this));
            this.AddBroker(new BinBlocklistEntryBroker(this));
            this.AddBroker(new BinSnapshotBroker(this));
            this.AddBroker(new TourBroker(this));
            this.AddBroker(new PointRouteBroker(this));
            this.AddBroker(new CollectionPointBroker(this));
            this.AddBroker(new ScenarioBroker(this));
            this.AddBroker(new ScenarioLinkBroker(this));
            this.AddBroker(new ClusterSetBroker(this));
            this.AddBroker(new VehicleHistoryRecordBroker(this));
            this.AddBroker(new TrackingWaypointBroker(this));
            this.AddBroker(new PointRoutePointBroker(this));
            this.AddBroker(new TrackingLogMessageBroker(this));
            this.AddBroker(new VatMovementBroker(this));
            this.AddBroker(new VehicleTourMappingBroker(this));
            this.AddBroker(new CollectionPointTypeBroker(this));
            this.AddBroker(new CollectionTariffBroker(this));
            this.AddBroker(new CollectionServiceBroker(this));
            this.AddBroker(new CollectionVatDepotBroker(this));
            this.AddBroker(new BinTypeBroker(this));
            this.AddBroker(new RuleBroker(this));
            this.AddBroker(new RuleConditionBroker(this));
            this.AddBroker(new ConditionBroker(this));
            this.AddBroker(new ConditionValueBroker(this));
            this.AddBroker(new DefaultBinValuesBroker(this));
            this.AddBroker(new IndustryBranchBroker(this));
            this.AddBroker(new TourLocationBroker(this));
            this.AddBroker(new BinServiceInfoBroker(this));
            this.AddBroker(new CollectionPointCollectionTariffBroker(this));
            this.AddBroker(new BinDumpLocationBroker(this));
            this.AddBroker(new EnergyConsumptionBroker(this));
        }

        /// <summary>
        /// Adds one IdCache per model type. GetPointRouteLoadItems and GetTrackingLoadItems look up
        /// tours and vehicles by id through GetFromCache&lt;Tour&gt; and
        /// GetFromCache&lt;Vehicle&gt;, so they depend on the Tour and Vehicle caches added here.
        /// </summary>
        protected override void RegisterCaches()
        {
            this.AddCache(new IdCache<AbstractOptimizationProblem>());
            this.AddCache(new IdCache<Cluster>());
            this.AddCache(new IdCache<Arc>());
            this.AddCache(new IdCache<Fraction>());
            this.AddCache(new IdCache<RoadNetwork>());
            this.AddCache(new IdCache<DumpLocation>());
            this.AddCache(new IdCache<DumpLocationType>());
            this.AddCache(new IdCache<VehicleLocation>());
            this.AddCache(new IdCache<Node>());
            this.AddCache(new IdCache<Intersection>());
            this.AddCache(new IdCache<ArcRoute>());
            this.AddCache(new IdCache<Simulation>());
            this.AddCache(new IdCache<Tracking>());
            this.AddCache(new IdCache<Vehicle>());
            this.AddCache(new IdCache<GeographicRegion>());
            this.AddCache(new IdCache<Note>());
            this.AddCache(new IdCache<CollectionVat>());
            this.AddCache(new IdCache<BinBlocklistEntry>());
            this.AddCache(new IdCache<BinSnapshot>());
            this.AddCache(new IdCache<Tour>());
            this.AddCache(new IdCache<PointRoute>());
            this.AddCache(new IdCache<CollectionPoint>());
            this.AddCache(new IdCache<Scenario>());
            this.AddCache(new IdCache<ScenarioLink>());
            this.AddCache(new IdCache<ClusterSet>());
            this.AddCache(new IdCache<CollectionEvent>());
            this.AddCache(new IdCache<VehicleHistoryRecord>());
            this.AddCache(new IdCache<TrackingWaypoint>());
            this.AddCache(new IdCache<PointRoutePoint>());
            this.AddCache(new IdCache<CollectionVatMovement>());
            this.AddCache(new IdCache<VehicleTourMapping>());
            this.AddCache(new IdCache<CollectionPointType>());
            this.AddCache(new IdCache<CollectionTariff>());
            this.AddCache(new IdCache<CollectionService>());
            this.AddCache(new IdCache<CollectionVatDepot>());
            this.AddCache(new IdCache<BinType>());
            this.AddCache(new IdCache<BinValues>());
            this.AddCache(new IdCache<Condition>());
            this.AddCache(new IdCache<ConditionValue>());
            this.AddCache(new IdCache<Rule>());
            this.AddCache(new IdCache<RuleCondition>());
            this.AddCache(new IdCache<IndustryBranch>());
            this.AddCache(new IdCache<TourLocation>());
            this.AddCache(new IdCache<BinServiceInfo>());
            this.AddCache(new IdCache<CollectionPointCollectionTariff>());
            this.AddCache(new IdCache<BinDumpLocation>());
            this.AddCache(new IdCache<EnergyConsumption>());
        }
        #endregion
        #region overrides
        /// <summary>
        /// Clearing the dirty flag goes to the static PrisatraStateObjectDirtyHandlerFacade rather
        /// than to base-class logic.
        /// </summary>
        protected override void MarkAsNotDirty(LayerObject item)
        {
            PrisatraStateObjectDirtyHandlerFacade.MarkAsNotDirty(item);
        }

        /// <summary>
        /// Each call creates a new MySqlConnection whose connection string comes from
        /// AccessInformation. The two numeric arguments are passed through unchanged to
        /// ToMySqlConnectionString.
        /// </summary>
        public override IDbConnection GetConnectionObject()
        {
            return new MySqlConnection(AccessInformation.ToMySqlConnectionString(50, 300));
        }
        #endregion
        #region database facade methods
        /// <summary>
        /// Gibt eine Liste aller Classinstanzen von <see cref="T"/> in der Datenbank zurück.
        /// </summary>
        /// <typeparam name="T">Eines der Models, welches als Tabelle in der Datenbank besteht.</typeparam>
        /// <returns></returns>
        public IEnumerable<string> GetAllNames<T>()
            where T : LayerObject
        {
            // The table for T comes from PrisatraTable.GetTable. A null result means T has no
            // table, and the exception is thrown inside the using block, so the connection is
            // still disposed. Names are returned in ascending order.
            using (var connection = this.GetConnection())
            {
                string tablename = PrisatraTable.GetTable(typeof(T));
                if (tablename != null)
                {
                    return MySqlQueryHelper.GetAllNames(connection, tablename, MySqlOrdering.ASC);
                }

                throw new Exception($"Für '{typeof(T).Name}' wurde keine Datenbanktabelle gefunden!");
            }
        }

        /// <summary>
        /// The broker looks up only the id of the point route for the tour whose released flag
        /// matches isReleased. The route is then loaded through the generic Get&lt;PointRoute&gt;,
        /// which is not handed the connection opened here.
        /// </summary>
        public PointRoute GetPointRouteOfTourReleased(int idTour, bool isReleased)
        {
            using (var connection = this.GetConnection())
            {
                var broker = this.GetBroker<PointRoute>() as PointRouteBroker;

                var idPointRoute = broker.GetIdOfReleasedPointRouteForTour(connection, idTour, isReleased);

                return this.Get<PointRoute>(idPointRoute);
            }
        }

        /// <summary>
        /// No connection is opened here, so the broker has to obtain its own. The result lists the
        /// names of the road networks that use the intersection.
        /// </summary>
        public IList<string> GetGraphNamesUsing(Intersection intersection)
        {
            var broker = GetBroker<RoadNetwork>() as RoadNetworkBroker;
            return broker.IsUsedBy(intersection);
        }

        /// <summary>
        /// Liefert eine Liste von <see cref="PointRouteLoadItem"/>s
        /// </summary>
        /// <returns></returns>
        public List<PointRouteLoadItem> GetPointRouteLoadItems()
        {
            // The column and table names are constants, so the query is "SELECT id, name,
            // edit_state, released, id_tour FROM pointroute" and has no filter or ordering.
            var query = string.Format(@"SELECT {0}, {1}, {2}, {3}, {4} FROM {5}", "id", "name", "edit_state", "released", "id_tour", "pointroute");
            using (var connection = this.GetConnection())
            {
                var loadItemList = new List<PointRouteLoadItem>();
                using (var reader = query.ExecuteReader(connection))
                {
                    while (reader.Read())
                    {
                        Tour tour = null;
                        // A NULL id_tour leaves the load item's tour as null. Otherwise the tour
                        // is taken from the Tour id cache without a further query.
                        if (reader["id_tour"] != DBNull.Value)
                        {
                            tour = this.GetFromCache<Tour>((int)reader["id_tour"]);
                        }
                        // Unboxing requires the exact boxed type, so edit_state must arrive as a
                        // 16-bit integer and id and released as 32-bit integers, or an
                        // InvalidCastException is thrown. The released flag is true only for the
                        // value 1, so 0 and any other value give false.
                        loadItemList.Add(new PointRouteLoadItem((int)reader["id"], (string)reader["name"], (EditState)(Int16)reader["edit_state"], (int)reader["released"] == 1, tour));
                    }
                }
                return loadItemList;
            }
        }

        /// <summary>
        /// Ruft rudimentäre Informationen über alle Trackings ab.
        /// </summary>
        /// <returns></returns>
        public List<TrackingLoadItem> GetTrackingLoadItems()
        {
            // The subquery joins the distinct meta_value entries of this tracking's waypoints that
            // carry the given meta_tag into one comma-separated string, origins. GROUP_CONCAT
            // yields NULL when no waypoint matches. Rows come back newest recording first.
            var query = @"SELECT t.id, t.name, t.description, t.benchmark_state, t.edit_state, t.id_tour, t.id_vehicle, t.recorded,
(SELECT GROUP_CONCAT(DISTINCT waypoint.meta_value) FROM waypoint WHERE id_tracking = t.id AND meta_tag = 16) as origins
FROM tracking t
ORDER BY recorded DESC;";
            using (var connection = this.GetConnection())
            {
                var loadItemList = new List<TrackingLoadItem>();
                using (var reader = query.ExecuteReader(connection))
                {
                    while (reader.Read())
                    {
                        // A NULL recorded column gives DateTime.MinValue instead of failing the
                        // conversion.
                        DateTime recorded = DateTime.MinValue;
                        if (reader["recorded"] != DBNull.Value)
                            recorded = Convert.ToDateTime(reader["recorded"]);
                        Tour tour = null;
                        if (reader["id_tour"] != DBNull.Value)
                        {
                            tour = this.GetFromCache<Tour>((int)reader["id_tour"]);
                        }
                        Vehicle vehicle = null;
                        if (reader["id_vehicle"] != DBNull.Value)
                        {
                            vehicle = this.GetFromCache<Vehicle>((int)reader["id_vehicle"]);
                        }
                        // The list is empty, not null, when origins is NULL.
                        List<TrackingOrigin> origins = new List<TrackingOrigin>();
                        if (reader["origins"] != DBNull.Value)
                        {
                            // The concatenated string is split on commas. A token that does not
                            // parse as an int, or that parses to a value not defined in
                            // TrackingOrigin, is dropped. For example, "3,x" keeps at most the 3,
                            // and keeps it only if 3 is a defined TrackingOrigin.
                            foreach (string strOrigin in reader["origins"].ToStringIfNotNull().Split(','))
                            {
                                if (int.TryParse(strOrigin, out int originInt) &&
                                    Enum.IsDefined(typeof(TrackingOrigin), originInt))
                                {
                                    origins.Add((TrackingOrigin)originInt);
                                }
                            }
                        }
                        // benchmark_state and edit_state are unboxed straight to their enums. This
                        // works only when each column value is boxed as the enum's underlying
                        // integer type.
                        loadItemList.Add(new TrackingLoadItem(
                            (int)reader["id"],
                            reader["name"].ToStringIfNotNull(),
                            reader["description"].ToStringIfNotNull(),
                            (BenchmarkState)reader["benchmark_state"],
                            (EditState)reader["edit_state"],
                            tour,
                            recorded,
                            vehicle,
                            origins));
                    }
                }
                return loadItemList;
            }
        }

        /// <summary>
        /// Gibt das betreffende Standardobjekt zurück.
        /// Sollte es noch nicht in der Datenbank vorhanden sein, wird ein neues Standardobjekt angelegt
        /// und danach zurückgeben.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetDefault<T>()
            where T : LayerObject
        {
            // Vehicle, Tour and Fraction defaults are found by their fixed names. When no row with
            // that name exists, one is created with preset values, saved and returned, so later
            // calls return the stored object. Renaming that row in the database makes the next
            // call create a new default. Any type other than these and CollectionPointType throws
            // NotSupportedException.
            if (typeof(T) == typeof(Vehicle))
            {
                Vehicle vehicle = this.Get<Vehicle>("Unbekanntes Fahrzeug");
                if (vehicle == null)
                {
                    vehicle = new Vehicle();
                    vehicle.Name = "Unbekanntes Fahrzeug";
                    vehicle.Consumption = 50;
                    vehicle.Description = "Beschreibung";
                    vehicle.EmptyWeight = 10000;
                    vehicle.Euroclass = Euroclass.Get(EuroclassName.Euro1);
                    vehicle.Filter = true;
                    vehicle.FirstCompartment = 20;
                    vehicle.Height = 400;
                    vehicle.Length = 1000;
                    vehicle.Width = 350;
                    vehicle.MaxAxleWeight = 10000;
                    vehicle.MaxWeight = 25000;
                    vehicle.NumberOfAxles = 3;
                    vehicle.BodyType = CollectorType.Hecklader;
                    this.Save(vehicle);
                }
                return vehicle as T;
            }
            else if (typeof(T) == typeof(Tour))
            {
                Tour tour = this.Get<Tour>("Unbekannte Tour");
                if (tour == null)
                {
                    tour = new Tour();
                    tour.Name = "Unbekannte Tour";
                    // The tour's fraction is resolved through GetDefault<Fraction>(), which saves
                    // the default fraction if needed before the tour itself is saved.
                    tour.FirstFraction = GetDefault<Fraction>();
                    tour.Region = "Unbekannte Region";
                    tour.Rhythms = "1";
                    // The start date is the local time at which the default tour is first created.
                    // It is not refreshed on later calls, because the stored tour is returned.
                    tour.StartDate = DateTime.Now;
                    this.Save(tour);
                }
                return tour as T;
            }
            else if (typeof(T) == typeof(Waste.Fraction))
            {
                Fraction fraction = this.Get<Fraction>("Unbekannte Fraktion");
                if (fraction == null)
                {
                    fraction = new Fraction();
                    fraction.Name = "Unbekannte Fraktion";
                    fraction.DefaultLargeVatLoadingTime = 40;
                    fraction.DefaultSmallVatLoadingTime = 10;
                    fraction.DefaultWeightPerPerson = 100;
                    fraction.DensityCompressed = 200;
                    fraction.DensityUncompressed = 300;
                    this.Save(fraction);
                }
                return fraction as T;
            }
            else if (typeof(T) == typeof(CollectionPointType))
            {
                // Unlike the other defaults, this object is never saved or looked up. Every call
                // returns a new instance with Id 0.
                CollectionPointType unknown = new CollectionPointType()
                {
                    Id = 0
                };
                unknown.Name = "Unbekannt";
                unknown.Category = CollectionPointTypeCategory.Privat;
                return unknown as T;
            }
            else
            {
                throw new NotSupportedException("Für den Typ '" + typeof(T).Name + "' kann kein Standardobjekt zur Verfügung gestellt werden");
            }
        }

        /// <summary>
        /// Speichert den neuen Zustand.
        /// Achtung: ruft nicht die Speichern-Funktionen anderer Sections auf, obwohl z.b. der benchmarkstate dort gespeichert werden könnte
        /// </summary>
        /// <param name="tracking"></param>
        public void UpdateTrackingBenchmarkState(Tracking tracking)
        {
            // Only the benchmark_state and benchmark_accepted columns of the tracking row with
            // this id are written. The bool is converted with ToInt, and no other tracking data or
            // dependent objects are saved.
            using (var connection = this.GetConnection())
            {
                // BenchmarkState
                MySqlQueryHelper.Update(connection, "tracking", "id", tracking.Id, "benchmark_state", (int)tracking.BenchmarkState);
                MySqlQueryHelper.Update(connection, "tracking", "id", tracking.Id, "benchmark_accepted", tracking.BenchmarkAccepted.ToInt());
            }
        }

        /// <summary>
        /// The broker's select-all command text is extended with a WHERE clause. idVehicle is an
        /// int and is formatted into the text. The two dates are bound as DateTime parameters. A
        /// record matches when its time lies in the inclusive BETWEEN range from..until, and
        /// results come back latest time first.
        /// </summary>
        public IReadOnlyCollection<VehicleHistoryRecord> GetVehicleHistory(int idVehicle, DateTime from, DateTime until)
        {
            using (var connection = this.GetConnection())
            {
                var broker = GetBroker<VehicleHistoryRecord>();
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = broker.SelectAllCommand.CommandText;
                    command.CommandText += string.Format(@" WHERE {0} = '{1}' AND ({2} BETWEEN {3} AND {4} OR (({2} BETWEEN {3} AND {4}) AND ({5} BETWEEN {3} AND {4}))) ORDER BY {2} DESC", "id_vehicle", idVehicle, "time", command.Param("fromDate"), command.Param("untilDate"), "last_change");
                    command.Parameters.Add(MySqlQueryHelper.CreateParam("fromDate", MySqlDbType.DateTime, from));
                    command.Parameters.Add(MySqlQueryHelper.CreateParam("untilDate", MySqlDbType.DateTime, until));
                    return broker.GetAll(connection, command);
                }
            }
        }

        /// <summary>
        /// Gibt alle Ids von Trackings zurück, welche noch nicht akzeptiert wurden.
        /// </summary>
        /// <returns></returns>
        public IList<int> GetUnacceptedTrackingIds()
        {
            using (var connection = this.GetConnection())
            {
                var broker = this.GetBroker<Tracking>() as TrackingBroker;
                return broker.GetUnacceptedTrackingIds(connection);
            }
        }

        /// <summary>
        /// Gibt den aktuellen Unsere-RFIDCode-Wert zurück und erhöht diesen danach auf den nächsten zu verwendenden Wert in der Datenbank.
        /// </summary>
        /// <returns></returns>
        public virtual int GetPseudoRFIDCode()
        {
            // The sequence is kept as a string in the system row pseudo_rfid_sequence. The current
            // value is returned and the stored value becomes that plus one. For example, a stored
            // "41" returns 41 and leaves "42". If no row is read, returnValue stays 0 and 1 is
            // written through Update.
            using (var connection = GetConnection())
            {
                int returnValue = 0;
                // Lese aktuellen Wert aus der system Tabelle
                using (var reader = MySqlQueryHelper.Select(connection, "system", "attribute", "pseudo_rfid_sequence", "value").ExecuteReader())
                {
                    if (reader.Read())
                    {
                        returnValue = int.Parse((string)reader["value"]);
                    }
                }
                // setze auf den nächsten Wert
                MySqlQueryHelper.Update(connection, "system", "attribute", "pseudo_rfid_sequence", "value", returnValue + 1);
                return returnValue;
            }
        }
        /// <summary>
        /// Gibt den Wert des <see cref="attribute"/> in der Tabelle system zurück.
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public object GetSystemValue(string attribute)
        {
            // The table is qualified with the connection's own database name. Both a missing
            // attribute row and a NULL value return null, so the caller cannot tell these two
            // cases apart.
            using (var connection = GetConnection())
            {
                using (var reader = MySqlQueryHelper.Select(connection, connection.Database + ".system", "attribute", attribute, "value").ExecuteReader())
                {
                    if (reader.Read())
                    {
                        object value = reader["value"];
                        if (!DBNull.Value.Equals(value))
                        {
                            return value;
                        }
                    }

                    return null;
                }
            }
        }
        /// <summary>
        /// Gibt alle Trackings des <see cref="recorded"/>-Tages und mit den angegebenen Fahrzeug und Tour zurück.
        /// </summary>
        /// <param name="vehicle"></param>
        /// <param name="tour"></param>
        /// <param name="recorded"></param>
        /// <returns></returns>
        public IList<Tracking> GetTrackings(Vehicle vehicle, Tour tour, DateTime recorded)
        {
            // Matching by vehicle, tour and recording day is done entirely inside
            // TrackingBroker.GetLike.
            using (var connection = GetConnection())
            {
                var broker = GetBroker<Tracking>() as TrackingBroker;
                return broker.GetLike(connection, vehicle, tour, recorded);
            }
        }
        /// <summary>
        /// Gibt alle <see cref="Tracking"/>s zurück, welche innerhalb des <see cref="from"/> - <see cref="until"/> Zeitraumes erstellt wurden.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="until"></param>
        /// <param name="fraction">Fraktion, nach der der Tracking gefiltert wird. Optional</param>
        /// <returns></returns>
        public List<Tracking> GetTrackings(DateTime from, DateTime until, Fraction fraction)
        {
            // The broker result is converted with "as List<Tracking>". If the broker returns any
            // other IList implementation, this method returns null.
            using (var connection = GetConnection())
            {
                var broker = GetBroker<Tracking>() as TrackingBroker;
                return broker.GetLike(connection, from, until, fraction) as List<Tracking>;
            }
        }
        /// <summary>
        /// Gibt die Versionsnummer zurück, welche in der Datenbank installiert ist.
        /// </summary>
        /// <returns>Dei .Net-konforme Versionsnummer</returns>
        public int GetInstalledVersion()
        {
            // A new AwmDatabaseUpdater is created from the same access information, and it reads
            // the installed version over the connection opened here.
            using (var connection = GetConnection())
            {
                var updater = new AwmDatabaseUpdater(AccessInformation);
                return updater.GetInstalledDatabaseVersion(connection);
            }
        }
        /// <summary>
        /// Gibt die möglichen Behältervolumina zurück, welche in der Datenbank hinterlegt sind.
        /// </summary>
        /// <returns></returns>
        public virtual IReadOnlyCollection<int> GetVatVolumes()
        {
            // The volumes live in the system row 'vatvolumes' as one string, which ToIntList turns
            // into ints. SaveVatVolumes stores them joined with ';'. If several rows matched, the
            // last one read would win. With no row, the result is an empty list, and the values
            // are returned in ascending order.
            var result = new List<int>();
            using (var connection = GetConnection())
            {
                using (var reader = ("SELECT * FROM " + connection.Database + ".system WHERE attribute = 'vatvolumes';").ExecuteReader(connection))
                {
                    while (reader.Read())
                    {
                        result = new List<int>(reader.GetString("value").ToIntList());
                    }
                }
            }

            result.Sort();
            return result;
        }

        /// <summary>
        /// Speichert die angegebenen Larvolumina in der Datenbank ab
        /// </summary>
        /// <param name="vatVolumes"></param>
        public void SaveVatVolumes(List<int> vatVolumes)
        {
            // List.Sort works in place, so the caller's list is sorted as a side effect. The
            // values are then joined with ';', so [1100, 120, 240] is stored as '120;240;1100'.
            // REPLACE INTO overwrites an existing 'vatvolumes' row when attribute is a primary or
            // unique key of system.
            vatVolumes.Sort();
            using (var connection = GetConnection())
            {
                ($"REPLACE INTO {connection.Database}.system (attribute, value)" +
                                       $" VALUES ('vatvolumes', '{string.Join(";", vatVolumes)}');").Execute(connection);
            }
        }

        /// <summary>
        /// Gibt die Namen aller Szenarios zurück, welche vom Straßennetz genutzt werden.
        /// </summary>
        /// <param name="network"></param>
        /// <returns></returns>
        public IList<string> GetScenarioNamesForRoadNetwork(RoadNetwork network)
        {
            // The broker receives no connection from here and returns the names of scenarios tied
            // to the given road network.
            var broker = this.GetBroker<Scenario>() as ScenarioBroker;
            return broker.GetNamesForRoadNetwork(network);
        }
        /// <summary>
        /// Gibt alle IDs der Trackings zurück, welche im Zeitraum <see cref="fromDate"/> und <see cref="toDate"/> vom angegebenen
        /// Fahrzeug <see cref="vehicleId"/> getätigt wurden
        /// </summary>
        /// <param name="vehicleId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        public IEnumerable<int> GetTrackingIdsOfVehicle(int vehicleId, DateTime fromDate, DateTime toDate)
        {
            // This delegates to the broker without opening a connection here. Only tracking ids
            // are returned, not the trackings.
            var broker = this.GetBroker<Tracking>() as TrackingBroker;
            return broker.GetTrackingIdsOfVehicle(vehicleId, fromDate, toDate);
        }

        /// <summary>
        /// Gibt alle IDs der Trackings zurück, welche im Zeitraum <see cref="fromDate"/> und <see cref="toDate"/> von der angegebenen Tour <see cref="tourId"/> durchgeführt worden sind
        /// </summary>
        /// <param name="tourId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        public IEnumerable<int> GetTrackingIdsOfTour(int tourId, DateTime fromDate, DateTime toDate)
        {
            // Same delegation as GetTrackingIdsOfVehicle, with the tour id as the filter.
            var broker = this.GetBroker<Tracking>() as TrackingBroker;
            return broker.GetTrackingIdsOfTour(tourId, fromDate, toDate);
        }

        /// <summary>
        /// Both networks are resolved to ids by name on one connection. Arcs, then scenarios, are
        /// moved from the source id to the target id before the source network is deleted, so at
        /// the time of the delete nothing moved here is attached to the source anymore.
        /// </summary>
        public void MergeRoadNetworkInto(string sourceRoadNetworkName, string targetRoadNetworkName)
        {
            using (var connection = GetConnection())
            {
                int srcId = GetIdFromName<RoadNetwork>(connection, sourceRoadNetworkName);
                int tgtId = GetIdFromName<RoadNetwork>(connection, targetRoadNetworkName);

                var arcBroker = this.GetBroker<Arc>() as ArcBroker;
                arcBroker.MoveArcsTo(connection, srcId, tgtId);

                var scenarioBroker = this.GetBroker<Scenario>() as ScenarioBroker;
                scenarioBroker.MoveScenarioTo(connection, srcId, tgtId);

                this.Delete<RoadNetwork>(srcId);
            }
        }

        /// <summary>
        /// An intersection counts as unused when it appears neither as id_begin nor as id_end of
        /// any arc. Each such id is then loaded one at a time with Get&lt;Intersection&gt;.
        /// </summary>
        public IEnumerable<Intersection> GetUnusedIntersections()
        {
            List<Intersection> intersections = new List<Intersection>();

            using (var connection = this.GetConnection())
            {
                using (var reader = ("SELECT intersection.id FROM intersection WHERE intersection.id NOT IN (SELECT distinct(id_begin) FROM arc) AND intersection.id NOT IN (SELECT distinct(id_end) FROM arc);").ExecuteReader(connection))
                {
                    while (reader.Read())
                    {
                        intersections.Add(Get<Intersection>((int)reader["id"]));
                    }

                }
            }

            return intersections;
        }

        /// <summary>
        /// Joins simulation to scenario to roadnetwork and filters on the simulation name, bound as
        /// a VarChar parameter. Each simulation with that name contributes its network name, so
        /// duplicates are possible. The connection is released in finally rather than by using.
        /// </summary>
        public IList<string> GetRoadNetworkNamesLinkedInSimulation(string name)
        {
            var result = new List<string>();
            var connection = GetConnection();
            try
            {
                var query = "SELECT rn.name name FROM simulation s INNER JOIN scenario ON s.id_scenario = scenario.id INNER JOIN roadnetwork rn ON scenario.id_roadnetwork = rn.id WHERE s.name = ?name";

                var command = connection.CreateCommand();
                command.CommandText = query;
                command.Parameters.Add(MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, name));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add((string)reader["name"]);
                    }
                }
            }
            finally
            {
                ReleaseConnection(connection);
            }

            return result;
        }

        /// <summary>
        /// Only the ids of the records are passed, and the broker deletes them in a single call
        /// over one connection.
        /// </summary>
        public void DeleteVehicleHistoryRecords(IEnumerable<VehicleHistoryRecord> records)
        {
            using (var connection = GetConnection())
            {
                GetBroker<VehicleHistoryRecord>().Delete(connection, records.Select(x => x.Id).ToList());
            }
        }

        /// <summary>
        /// The imei is bound as a parameter against the device table. The result is null when no
        /// device matches or its id_vehicle is NULL. Otherwise the vehicle is loaded over the same
        /// connection.
        /// </summary>
        public Vehicle GetVehicleByIMEI(string imei)
        {
            using (IDbConnection connection = GetConnection())
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = string.Format(@"SELECT {0} FROM {1} WHERE {2} = {3}", "id_vehicle", "device", "imei", command.Param("imei"));
                    command.Parameters.Add(command.CreateParameter("imei", DbType.String, imei));
                    object ret = command.ExecuteScalar();
                    if (ret != null && !DBNull.Value.Equals(ret))
                    {
                        return Get<Vehicle>(connection, (int)ret);
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// The scenario name is resolved to an id first, and the broker then returns the name of
        /// that scenario's road network.
        /// </summary>
        public string GetRoadNetworkOfScenario(string scenarioName)
        {
            using (var connection = this.GetConnection())
            {
                int idScenario = GetIdFromName<Scenario>(connection, scenarioName);
                var scenarioBroker = this.GetBroker<Scenario>() as ScenarioBroker;
                return scenarioBroker.GetRoadNetworkName(connection, idScenario);
            }
        }

        /// <summary>
        /// Log messages are loaded for the given tracking over a connection opened for this call.
        /// </summary>
        public List<TrackingLogMessage> GetLogMessagesForTracking(Tracking tracking)
        {
            using (var connection = GetConnection())
            {
                var broker = GetBroker<TrackingLogMessage>() as TrackingLogMessageBroker;
                return broker.GetLogMessages(connection, tracking);
            }
        }

        /// <summary>
        /// This overload and the next two differ only in their filter: vats, collection points or a
        /// depot. Each returns the movements between from and until.
        /// </summary>
        public List<CollectionVatMovement> GetVatMovements(IReadOnlyCollection<CollectionVat> vats, DateTime from, DateTime until)
        {
            using (var connection = GetConnection())
            {
                var broker = GetBroker<CollectionVatMovement>() as VatMovementBroker;
                return broker.GetVatMovements(connection, from, until, vats);
            }
        }

        public List<CollectionVatMovement> GetVatMovements(IReadOnlyCollection<CollectionPoint> points, DateTime from, DateTime until)
        {
            using (var connection = GetConnection())
            {
                var broker = GetBroker<CollectionVatMovement>() as VatMovementBroker;
                return broker.GetVatMovements(connection, from, until, points);
            }
        }

        public List<CollectionVatMovement> GetVatMovements(CollectionVatDepot depot, DateTime from, DateTime until)
        {
            using (var connection = GetConnection())
            {
                var broker = GetBroker<CollectionVatMovement>() as VatMovementBroker;
                return broker.GetVatMovements(connection, from, until, depot);
            }
        }

        /// <summary>
        /// Delegates the check to ArcRouteBroker and returns the list of arcs the broker produces
        /// for the route.
        /// </summary>
        public List<Arc> CheckIfAllUsedArcsStillExist(ArcRoute route)
        {
            using (var connection = GetConnection())
            {
                var broker = GetBroker<ArcRoute>() as ArcRouteBroker;
                return broker.CheckIfAllUsedArcsStillExist(connection, route);
            }
        }

        /// <summary>
        /// The affected points are the union of each movement's old and new point, with nulls
        /// removed. For example, movements A→B and B→C give the points A, B and C. Points are saved
        /// before the movements that refer to them, and both are committed in one transaction. Any
        /// exception rolls back and is rethrown.
        /// </summary>
        public void SaveMovements(List<CollectionVatMovement> movements)
        {
            using (IDbConnection connection = this.GetConnection())
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var points = movements.Select(m => m.OldPoint).Union(movements.Select(m => m.NewPoint)).Where(p => p != null).Distinct().ToList();
                        Save(connection, points);
                        Save(connection, movements);

                        CommitSavedObjects(connection, transaction);
                    }
                    catch (Exception)
                    {
                        Rollback(connection, transaction);
                        throw;
                    }
                }
            }

        }

        /// <summary>
        /// When no VehicleTourMappingBroker is registered, the method returns null without opening
        /// a connection. Otherwise it returns the broker's newest mapping for the vehicle from
        /// minDate on.
        /// </summary>
        public VehicleTourMapping GetNewestVehicleTourMapping(Vehicle vehicle, DateTime minDate)
        {
            var broker = GetBroker<VehicleTourMapping>() as VehicleTourMappingBroker;
            if (broker != null)
            {
                using (IDbConnection connection = GetConnection())
                {
                    return broker.GetNewestMapping(connection, vehicle.Id, minDate);
                }
            }

            return null;
        }


        /// <summary>
        /// The caller owns the connection and keeps it open. ExecuteScalar returns only the first
        /// column of the first row, so only the id is used. If several routes reference the
        /// cluster, the first row returned wins. The route is loaded with a new ArcRouteBroker, not
        /// the registered one.
        /// </summary>
        public ArcRoute GetRoute(IDbConnection connection, int idCluster)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = $"SELECT id, name FROM route WHERE id_cluster = ?idCluster";
                command.Parameters.Add(command.CreateParameter("?idCluster", DbType.Int32, idCluster));
                object ret = command.ExecuteScalar();
                if (ret != null && !DBNull.Value.Equals(ret))
                {
                    var id = (int)ret;
                    return new ArcRouteBroker(this).Get(connection, id);
                }
                return null;
            }
        }

        /// <summary>
        /// All routes pointing at the cluster are detached by setting id_cluster to NULL. The
        /// routes themselves are kept, and the caller's connection is used and left open.
        /// </summary>
        public void RemoveRouteFromCluster(IDbConnection connection, int idCluster)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = $"UPDATE route SET id_cluster = NULL WHERE id_cluster = ?idCluster";
                command.Parameters.Add(command.CreateParameter("?idCluster", DbType.Int32, idCluster));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Turns a lightweight proxy back into a full route by loading it by id.
        /// </summary>
        public ArcRoute GetRouteFromProxy(ArcRouteProxy proxy)
        {
            var broker = this.GetBroker<ArcRoute>() as ArcRouteBroker;
            using (IDbConnection connection = GetConnection())
            {
                return broker.Get(connection, proxy.Id);
            }
        }

        /// <summary>
        /// The joins produce one row per arc of a route, so a route appears as many times as it has
        /// arcs. The HashSet keeps only the first row for each id. For example, a route with three
        /// arcs in the network yields a single proxy. Proxies follow last_change, newest first.
        /// </summary>
        public IEnumerable<ArcRouteProxy> GetRouteProxiesWithNoCluster(int idRoadnetwork)
        {
            List<ArcRouteProxy> routes = new List<ArcRouteProxy>();
            var broker = this.GetBroker<ArcRoute>() as ArcRouteBroker;
            using (IDbConnection connection = GetConnection())
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = @"SELECT r.* FROM route r
                                                LEFT JOIN arc_route ar ON ar.id_route = r.id
                                                LEFT JOIN arc a ON a.id = ar.id_arc
                                                LEFT JOIN roadnetwork rn ON rn.id = a.id_roadnetwork
                                                WHERE rn.id = ?idRoadnetwork AND id_cluster IS NULL ORDER by last_change desc";
                    command.Parameters.Add(command.CreateParameter("?idRoadnetwork", DbType.Int32, idRoadnetwork));
                    HashSet<int> existingIds = new HashSet<int>();
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int id = reader.GetInt("id");
                            if (!existingIds.Contains(id))
                            {
                                var proxy = new ArcRouteProxy();
                                proxy.Id = id;
                                proxy.Name = reader.GetString("name");
                                proxy.LastChange = reader.GetValidDateOrMinValue("last_change");
                                routes.Add(proxy);
                                existingIds.Add(id);
                            }
                        }
                    }
                }
            }
            return routes;
        }



        /// <summary>
        /// StreetBroker is created on demand rather than registered. The default empty search term
        /// is passed on unchanged.
        /// </summary>
        public virtual List<StreetCityCode> GetStreets(string searchTerm = "")
        {
            using (IDbConnection connection = GetConnection())
            {
                var broker = new StreetBroker();
                return broker.GetStreets(connection, searchTerm);
            }
        }

        /// <summary>
        /// The next id is max(id) + 1, or 1 when the table is empty and MAX returns NULL. For
        /// example, a maximum of 41 gives 42. A connection opened here is closed here, while a
        /// connection supplied by the caller is left open.
        /// </summary>
        public int GetNextId(string table, IDbConnection connection = null)
        {
            int nextId = -1;

            bool requestedByUs = false;
            if (connection == null)
            {
                connection = this.GetConnection();
                requestedByUs = true;
            }

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT max(id) FROM " + table;
                object maxOrNull = command.ExecuteScalar();
                if (DBNull.Value.Equals(maxOrNull))
                {
                    nextId = 1;
                }
                else
                {
                    nextId = (int)maxOrNull + 1;
                }
            }

            if (requestedByUs)
            {
                connection.Close();
            }

            return nextId;
        }

        /// <summary>
        /// A road network without an id has never been stored, so DateTime.MinValue is returned
        /// without touching the database.
        /// </summary>
        public DateTime GetLastChangeOfRoadNetwork(RoadNetwork roadNetwork)
        {
            if (!roadNetwork.HasId)
            {
                return DateTime.MinValue;
            }
            using (IDbConnection connection = GetConnection())
            {
                var broker = GetBroker<RoadNetwork>() as RoadNetworkBroker;
                return broker.GetLastChange(connection, roadNetwork.Id);
            }
        }

        /// <summary>
        /// Validation comes first. If any condition or any of its values has errors, nothing is
        /// saved and an exception is thrown. Otherwise only dirty conditions, or those with dirty
        /// components, are saved and flagged as no longer new, and after them the dirty values.
        /// </summary>
        public void SaveConditions(ObservableCollection<Condition> conditions)
        {
            if (conditions.Any(c => c.HasErrors) ||
                conditions.SelectMany(c => c.Values).Any(v => v.HasErrors))
            {
                // Irgendein Fehler muss noch behoben werden
                throw new Exception("Definitionen können aufgrund fehlerhaften Eingaben nicht gespeichert werden.");
            }
            // The connection is held open across all the saves below, even though it is not passed
            // to Save.
            using (this.GetConnection())
            {
                foreach (Condition condition in conditions.Where(c => c.IsDirty || c.HasDirtyComponents))
                {
                    this.Save(condition);
                    condition.IsNewCondition = false;
                }
                foreach (ConditionValue conditionValue in conditions
                    .SelectMany(c => c.Values)
                    .Where(v => v.IsDirty || v.HasDirtyComponents))
                {
                    this.Save(conditionValue);
                }
            }
        }

        /// <summary>
        /// The scenario is passed by name, and the broker resolves the cluster set names for it.
        /// </summary>
        public List<string> GetClusterSetNamesForScenario(string scenarioName)
        {
            using (IDbConnection connection = GetConnection())
            {
                var broker = GetBroker<ClusterSet>() as ClusterSetBroker;
                return broker.GetClusterSetNamesForScenario(connection, scenarioName);
            }
        }

        /// <summary>
        /// A public wrapper that gives GetIdFromName its own connection for callers that do not
        /// hold one.
        /// </summary>
        public int GetIdForName<T>(string name)
            where T : LayerObject
        {
            using (IDbConnection connection = GetConnection())
            {
                return this.GetIdFromName<T>(connection, name);
            }
        }

        /// <summary>
        /// Reads every attribute/value pair of the system table. Dictionary.Add throws
        /// ArgumentException on a repeated attribute. A NULL value becomes an empty string, because
        /// DBNull.ToString returns String.Empty.
        /// </summary>
        public Dictionary<string, string> LoadSystemTable()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            using (IDbConnection connection = GetConnection())
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM " + connection.Database + ".system";
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(reader["attribute"].ToString(), reader["value"].ToString());
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The broker returns the sequences of the given tour over a connection opened for this
        /// call.
        /// </summary>
        public List<TourSequence> GetTourSequences(Tour tour)
        {
            using (IDbConnection connection = GetConnection())
            {
                var broker = GetBroker<Tour>() as TourBroker;
                return broker.GetTourSequences(connection, tour);
            }
        }

        /// <summary>
        /// The whole operation runs inside TourBroker on a connection opened for this call.
        /// </summary>
        public void TerminateOrphanTourSequences()
        {
            using (IDbConnection connection = GetConnection())
            {
                var broker = GetBroker<Tour>() as TourBroker;
                broker.TerminateOrphanTourSequences(connection);
            }
        }

        /// <summary>
        /// Returns each distinct non-NULL fraction_id referenced by bins. The list is returned from
        /// inside the using blocks, so reader, command and connection are disposed afterwards.
        /// </summary>
        public List<int> GetBinFractionIds()
        {
            using (IDbConnection connection = GetConnection())
            {
                List<int> fractionIds = new List<int>();
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT DISTINCT fraction_id FROM bin WHERE fraction_id IS NOT null;";
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            fractionIds.Add((int)reader["fraction_id"]);
                        }
                        return fractionIds;
                    }
                }
            }
        }

        /// <summary>
        /// Energy consumptions are selected by tracking id through the registered
        /// EnergyConsumptionBroker.
        /// </summary>
        public List<EnergyConsumption> GetEnergyConsumptionsForTracking(int trackingId)
        {
            using (IDbConnection connection = GetConnection())
            {
                var broker = GetBroker<EnergyConsumption>() as EnergyConsumptionBroker;
                return broker.GetEnergyConsumptionsForTracking(connection, trackingId);
            }
        }

        #endregion
    }
}
