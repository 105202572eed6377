using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using zalnetec.awm.Database;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Geographic.Notes;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Reports;
using zalnetec.awm.RuleEngine.Models;
using zalnetec.awm.Simulations;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.PointRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Validators;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVatDepots;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.DumpLocations;
using zalnetec.awm.Waste.Management;
using Zennetia.SyraLor;

namespace zalnetec.awm
{
    public class ResourceManager : Zalnetec.Library.Controllers.Verbose, IDisposable, Zalnetec.Library.Data.IResourceManager
    {
        #region Felder
        /// <summary>
        /// Die Datenbank an die Layer angebunden sind
        /// </summary>
        protected PrisatraDatabaseFacade facade;

        /// <summary>
        /// Ruft einen Wert ab, welcher bestimmt, ob mehrere CollectionServices erlaubt sind.
        /// </summary>
        private Boolean? allowMultipleServiceInfos = null;

        /// <summary>
        /// Enthält alle Validierer, die einzelnen LayerObjects zugewiesen wurden
        /// </summary>
        private Dictionary<Type, object> validators = new Dictionary<Type, object>();

        /// <summary>
        /// Enthält die konkrete Zuordnung der Layer zu den PubSubServicen
        /// </summary>
        protected Dictionary<Type, object> layers = new Dictionary<Type, object>();

        /// <summary>
        /// Enthält die Zuordnung aller Types zu ihren Renderern
        /// </summary>
        private IDictionary<Type, object> renderers = new Dictionary<Type, object>();
        #endregion Felder

        #region Initialisierung
        public ResourceManager(PrisatraDatabaseFacade facade) : base(false)
        {
            this.facade = facade;
            ReporterFacade = new ReporterFacade();

            // Adress Layer anlegen
            layers.Add(typeof(AddressLocation), new Zalnetec.Library.Data.Layers.DefaultLayer<AddressLocation>());
            // Each layer is keyed by its exact type. Calls with a subtype or an unregistered type
            // do not find a layer and throw in GetLayer.
            layers.Add(typeof(Fraction), new Zalnetec.Library.Data.Layers.UniqueNameLayer<Fraction> { DatabaseCache = facade.GetCache<Fraction>() });
            layers.Add(typeof(Intersection), new Zalnetec.Library.Data.Layers.DefaultLayer<Intersection> { DatabaseCache = facade.GetCache<Intersection>() });
            layers.Add(typeof(CollectionPointType), new Zalnetec.Library.Data.Layers.DefaultLayer<CollectionPointType> { DatabaseCache = facade.GetCache<CollectionPointType>() });
            layers.Add(typeof(CollectionPoint), new Zalnetec.Library.Data.Layers.DefaultLayer<CollectionPoint> { DatabaseCache = facade.GetCache<CollectionPoint>() });
            layers.Add(typeof(Tracking), new Zalnetec.Library.Data.Layers.UniqueNameLayer<Tracking> { DatabaseCache = facade.GetCache<Tracking>() });
            layers.Add(typeof(RoadNetwork), new Zalnetec.Library.Data.Layers.UniqueNameLayer<RoadNetwork> { DatabaseCache = facade.GetCache<RoadNetwork>() });
            layers.Add(typeof(Scenario), new Zalnetec.Library.Data.Layers.UniqueNameLayer<Scenario> { DatabaseCache = facade.GetCache<Scenario>() });
            layers.Add(typeof(ClusterSet), new Zalnetec.Library.Data.Layers.DefaultLayer<ClusterSet> { DatabaseCache = facade.GetCache<ClusterSet>() });
            layers.Add(typeof(Cluster), new Zalnetec.Library.Data.Layers.DefaultLayer<Cluster> { DatabaseCache = facade.GetCache<Cluster>() });
            layers.Add(typeof(GeographicRegion), new Zalnetec.Library.Data.Layers.UniqueNameLayer<GeographicRegion> { DatabaseCache = facade.GetCache<GeographicRegion>() });
            layers.Add(typeof(Simulation), new Zalnetec.Library.Data.Layers.UniqueNameLayer<Simulation> { DatabaseCache = facade.GetCache<Simulation>() });
            layers.Add(typeof(Optimizations.AbstractOptimizationProblem), new Zalnetec.Library.Data.Layers.UniqueNameLayer<Optimizations.AbstractOptimizationProblem> { DatabaseCache = facade.GetCache<Optimizations.AbstractOptimizationProblem>() });
            layers.Add(typeof(Note), new Zalnetec.Library.Data.Layers.DefaultLayer<Note> { DatabaseCache = facade.GetCache<Note>() });
            layers.Add(typeof(VehicleLocation), new Zalnetec.Library.Data.Layers.UniqueNameLayer<VehicleLocation> { DatabaseCache = facade.GetCache<VehicleLocation>() });
            layers.Add(typeof(DumpLocation), new Zalnetec.Library.Data.Layers.UniqueNameLayer<DumpLocation> { DatabaseCache = facade.GetCache<DumpLocation>() });
            layers.Add(typeof(DumpLocationType), new Zalnetec.Library.Data.Layers.UniqueNameLayer<DumpLocationType> { DatabaseCache = facade.GetCache<DumpLocationType>() });
            layers.Add(typeof(Vehicle), new Zalnetec.Library.Data.Layers.UniqueNameLayer<Vehicle> { DatabaseCache = facade.GetCache<Vehicle>() });
            layers.Add(typeof(CollectionVat), new Zalnetec.Library.Data.Layers.DefaultLayer<CollectionVat> { DatabaseCache = facade.GetCache<CollectionVat>() });
            layers.Add(typeof(CollectionVatDepot), new Zalnetec.Library.Data.Layers.UniqueNameLayer<CollectionVatDepot> { DatabaseCache = facade.GetCache<CollectionVatDepot>() });
            layers.Add(typeof(Tour), new Zalnetec.Library.Data.Layers.UniqueNameLayer<Tour> { DatabaseCache = facade.GetCache<Tour>() });
            layers.Add(typeof(PointRoute), new Zalnetec.Library.Data.Layers.UniqueNameLayer<PointRoute> { DatabaseCache = facade.GetCache<PointRoute>() });
            layers.Add(typeof(CollectionTariff), new Zalnetec.Library.Data.Layers.UniqueNameLayer<CollectionTariff> { DatabaseCache = facade.GetCache<CollectionTariff>() });
            layers.Add(typeof(CollectionService), new Zalnetec.Library.Data.Layers.UniqueNameLayer<CollectionService> { DatabaseCache = facade.GetCache<CollectionService>() });
            layers.Add(typeof(BinType), new Zalnetec.Library.Data.Layers.UniqueNameLayer<BinType> { DatabaseCache = facade.GetCache<BinType>() });
            layers.Add(typeof(BinValues), new Zalnetec.Library.Data.Layers.DefaultLayer<BinValues> { DatabaseCache = facade.GetCache<BinValues>() });
            layers.Add(typeof(Condition), new Zalnetec.Library.Data.Layers.UniqueNameLayer<Condition> { DatabaseCache = facade.GetCache<Condition>() });
            layers.Add(typeof(ConditionValue), new Zalnetec.Library.Data.Layers.UniqueNameLayer<ConditionValue> { DatabaseCache = facade.GetCache<ConditionValue>() });
            layers.Add(typeof(Rule), new Zalnetec.Library.Data.Layers.UniqueNameLayer<Rule> { DatabaseCache = facade.GetCache<Rule>() });
            layers.Add(typeof(RuleCondition), new Zalnetec.Library.Data.Layers.UniqueNameLayer<RuleCondition> { DatabaseCache = facade.GetCache<RuleCondition>() });
            layers.Add(typeof(IndustryBranch), new Zalnetec.Library.Data.Layers.UniqueNameLayer<IndustryBranch> { DatabaseCache = facade.GetCache<IndustryBranch>() });
            layers.Add(typeof(TourLocation), new Zalnetec.Library.Data.Layers.UniqueNameLayer<TourLocation> { DatabaseCache = facade.GetCache<TourLocation>() });
            layers.Add(typeof(BinServiceInfo), new Zalnetec.Library.Data.Layers.DefaultLayer<BinServiceInfo> { DatabaseCache = facade.GetCache<BinServiceInfo>() });
            layers.Add(typeof(CollectionPointCollectionTariff), new Zalnetec.Library.Data.Layers.DefaultLayer<CollectionPointCollectionTariff> { DatabaseCache = facade.GetCache<CollectionPointCollectionTariff>() });
            layers.Add(typeof(BinDumpLocation), new Zalnetec.Library.Data.Layers.DefaultLayer<BinDumpLocation> { DatabaseCache = facade.GetCache<BinDumpLocation>() });
            layers.Add(typeof(EnergyConsumption), new Zalnetec.Library.Data.Layers.DefaultLayer<EnergyConsumption> { DatabaseCache = facade.GetCache<EnergyConsumption>() });

            // Validatoren erstellen. Die Intersection des RoadNetworkValidators muss mit der des ArcValidator identisch sein.
            var nodeValidator = new NodeValidator();
            var intersectionValidator = new IntersectionValidator();
            var arcValidator = new ArcValidator(nodeValidator, intersectionValidator);
            var arcRouteValidator = new ArcRouteValidator();
            var roadNetworkValidator = new RoadNetworkValidator(arcValidator, arcRouteValidator);
            validators.Add(typeof(Node), nodeValidator);
            validators.Add(typeof(Intersection), intersectionValidator);
            validators.Add(typeof(Arc), arcValidator);
            validators.Add(typeof(RoadNetwork), roadNetworkValidator);

            var clusterValidator = new ClusterValidator(facade);
            var clusterSetValidator = new ClusterSetValidator(clusterValidator);
            validators.Add(typeof(Cluster), clusterValidator);
            validators.Add(typeof(ClusterSet), clusterSetValidator);

            var vatValidator = new CollectionVatValidator();
            // Vat names are not validated, neither when vats are validated on their own nor
            // through the CollectionPointValidator that receives this instance.
            vatValidator.ValidateName = false;
            var collectionPointValidator = new CollectionPointValidator(vatValidator);
            validators.Add(typeof(CollectionVat), vatValidator);
            validators.Add(typeof(CollectionPoint), collectionPointValidator);

            // scenario validator erstellen
            var scenarioValidator = new ScenarioValidator(roadNetworkValidator, clusterSetValidator);
            validators.Add(typeof(Scenario), scenarioValidator);

            validators.Add(typeof(Fraction), new FractionValidator());
            validators.Add(typeof(Location), new LocationValidator());
            validators.Add(typeof(Tracking), new TrackingValidator());
            validators.Add(typeof(Vehicle), new VehicleValidator());
            validators.Add(typeof(GeographicRegion), new RegionValidator());
            validators.Add(typeof(Note), new NoteValidator());
            validators.Add(typeof(Tour), new TourValidator());
            validators.Add(typeof(PointRoute), new PointRouteValidator());
            validators.Add(typeof(VehicleHistoryRecord), new VehicleHistoryRecordValidator()); 
        }

        public PointRoute GetPointRouteOfTourReleased(int idTour, bool isReleased)
        {
            return facade.GetPointRouteOfTourReleased(idTour, isReleased);
        }
        #endregion Initialisierung

        #region Getter
        /// <summary>
        /// Gibt die Instanz des ReporterFacades zurück, welche die Reportgenerierung steuert.
        /// </summary>
        public ReporterFacade ReporterFacade { get; private set; }

        /// <summary>
        /// Gibt die zugrundeliegende Datenbank (Facade) zurück.
        /// </summary>
        public Zalnetec.Library.Database.IFacade Database
        {
            get { return facade; }
        }

        /// <summary>
        /// Gibt die Liste mit zugelassenen Typen zurück, welche durch den ResourceManager bearbeitet werden können.
        /// </summary>
        /// <returns>Die liste der zugelassenen Typen</returns>
        public IEnumerable<Type> GetSupportedTypes()
        {
            return new List<Type>(layers.Keys);
        }
        #endregion Getter

        #region Datenbankfunktionalität
        /// <summary>
        /// Initialisiert den gegebenen Layer mit den Objekten aus der Datenbank.
        /// </summary>
        /// <typeparam name="T">Die Art der initialisierenden LayerObjektes</typeparam>
        /// <param name="layer">Der zu initialisierende Layer</param>
        /// <param name="facade">Die Datenbankanbindung, in welcher der initialisierende Layer liegt</param>
        private void InitializeLayer<T>(Zalnetec.Library.Data.Layers.LayerBase<T> layer, PrisatraDatabaseFacade facade) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            // Sammle alle Elemente aus der Datenbank ...
            IReadOnlyCollection<T> elements = facade.GetAll<T>();

            // ... und füge sie in den Layer ein
            layer.AddMany(elements);
        }
        #endregion Datenbankfunktionalität

        #region LayerFunktionalität
        /// <summary>
        /// Gibt den Validator eines Objektes in Abhängigkeit von implizierten Typen zurück.
        /// </summary>
        /// <typeparam name="T">Der Typ des gesuchten Validators</typeparam>
        /// <returns>Der konkrete Validator</returns>
        public Zalnetec.Library.Data.IValidator<T> GetValidator<T>() where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            // A type without a registered validator gives null; Validate and ValidateAndSaveMany then skip
            // validation for it.
            if (validators.ContainsKey(typeof(T)))
            {
                return (Zalnetec.Library.Data.IValidator<T>)validators[typeof(T)];
            }
            return null;
        }
        #endregion LayerFunktionalität

        #region Hinzufügen von Elementen
        /// <summary>
        /// Fügt dem ResourceManager ein neues Element hinzu und behandelt eventuelle Sonderfälle sonderbehandelt.
        /// </summary>
        /// <param name="item">Das hinzuzufügende Element</param>
        public void Add<T>(T item) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            GetLayer<T>().Add(item);
        }

        /// <summary>
        /// Fügt dem ResourceManager einen neuen CollectionPoint hinzu und behandelt eventuelle Sonderfälle sonderbehandelt.
        /// </summary>
        /// <param name="item">Der hinzuzufügende Sammelpunkt</param>
        public void Add(CollectionPoint item)
        {
            GetLayer<CollectionPoint>().Add(item);
            AddCollectionVats(item.Vats);
        }

        /// <summary>
        /// Fügt alle gegebenen Sammelgefäße in den zugrundeliegenden Layer ein.
        /// Sonderfunktionalität, da die Gefäße immer eindeutig sein müssen.
        /// (Es muss also immer zunächst eine Liste mit neuen Instanzen der Gefäße erstellt werden.)
        /// </summary>
        /// <param name="vats">Die hinzuzufügenden Gefäße</param>
        private void AddCollectionVats(IEnumerable<CollectionVat> vats)
        {
            var layer = GetLayer<CollectionVat>();
            List<CollectionVat> uniqueVats = new List<CollectionVat>();
            foreach (CollectionVat vat in vats)
            {
                // Vats that the layer already holds are skipped. Two collection points sharing a
                // vat instance therefore add it only once, and adding a point a second time does
                // not add its vats twice.
                if (!layer.Exists(vat))
                {
                    uniqueVats.Add(vat);
                }
            }
            layer.AddMany(uniqueVats);
        }

        /// <summary>
        /// Fügt dem ResourceManager neue Elemente hinzu
        /// </summary>
        /// <param name="items">Die hinzuzufügenden Elemente</param>
        public void AddMany<T>(IReadOnlyCollection<T> items) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            GetLayer<T>().AddMany(items);
        }

        /// <summary>
        /// Fügt der Inmemoryrepräsentation des Streckennetzes eine Vielzahl gegebener Sammelpunkte hinzu.
        /// </summary>
        /// <param name="items">Die hinzuzufügenden Sammelpunkte</param>
        public void AddMany(IReadOnlyCollection<CollectionPoint> items)
        {
            GetLayer<CollectionPoint>().AddMany(items);
            List<CollectionVat> vats = new List<CollectionVat>();
            foreach (var point in items)
            {
                // The vats of all points are collected first and added in one go, so duplicates
                // across points are filtered in a single pass.
                vats.AddRange(point.Vats);
            }
            AddCollectionVats(vats);
        }
        #endregion Hinzufügen von Elementen

        #region Entfernen von Elementen
        /// <summary>
        /// Entfernt das gegebene Element aus dem ResourceManager und behandelt eventuelle Sonderfälle sonderbehandelt.
        /// </summary>
        /// <param name="item">Das zu entfernende Element</param>
        public void Remove<T>(T item) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            // The item is evicted from the database cache even when it is null; only the removal
            // from the layer is guarded against null.
            facade.Evict<T>(new List<T>() { item });
            var layer = GetLayer<T>();
            if (item != null)
            {
                layer.Remove(item);
            }
        }

        /// <summary>
        /// Entfernt die gegebene Kreuzung aus dem ResourceManager.
        /// Keine generische Funktion, da der zu verwendende Layer nicht ermittelt werden kann.
        /// </summary>
        /// <param name="item">Die zu entfernende Kreuzung</param>
        public void Remove(Intersection item)
        {
            facade.Evict<Intersection>(new List<Intersection>() { item });
            GetLayer<Intersection>().Remove(item);
        }

        /// <summary>
        /// Entfernt die gegebenen Elemente aus dem ResourceManager.
        /// </summary>
        /// <param name="items">Die zu entfernenden Elemente</param>
        public void RemoveMany<T>(IReadOnlyCollection<T> items) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            facade.Evict<T>(items);
            GetLayer<T>().RemoveMany(items);
        }
        #endregion Entfernen von Elementen

        #region Getter
        /// <summary>
        /// Gibt das Streckennetz mit dem gegebenen Namen zurück und l#dt ggf. davon abhängige Objekte aus der Datenbank.
        /// </summary>
        /// <param name="name">Der Name des gesuchten Objektes</param>
        /// <returns>Das Streckennetz mit dem gegebenen Namen oder null</returns>
        public RoadNetwork GetRoadNetwork(string name, bool loadAllAssociatedScenarios = true)
        {
            // The stopwatches are started and stopped, but their values are never read or logged.
            var stopwatch = Stopwatch.StartNew();
            RoadNetwork network = GetLayer<RoadNetwork>().Get(name);
            if (network == null)
            {
                var swdb = Stopwatch.StartNew();
                network = facade.Get<RoadNetwork>(name);
                swdb.Stop();
                if (network != null)
                {
                    // The network is added to the layer before its scenarios are loaded.
                    // GetScenario asks for the network again through Get<RoadNetwork>, and that
                    // call must find it in the layer rather than start a second load from the
                    // database.
                    this.Add(network);

                    var swsc = Stopwatch.StartNew();
                    // With loadAllAssociatedScenarios false, only the network is loaded; its
                    // scenarios stay unloaded until someone asks for them by name.
                    if (loadAllAssociatedScenarios)
                    {
                        IList<string> scenarioNames = GetScenarioNamesForRoadNetwork(network);
                        foreach (string scenarioName in scenarioNames)
                        {
                            this.Get<Scenario>(scenarioName);
                        }
                    }
                    swsc.Stop();
                }
            }
            stopwatch.Stop();
            return network;
        }

        /// <summary>
        /// Ersetzt die Object-References, einer Route in allen Scenarios,
        /// führt kein Neuladen der Streckennetze durch (ist langsam).
        /// Indiziert, dass das entsprechende Streckennetz, neu geladen werden muss.
        /// </summary>
        /// <param name="oldRoute">Object-Reference der alten Route</param>
        /// <param name="newRoute">Object-Reference der neuen Route</param>
        public void ReplaceRoute(ArcRoute oldRoute, ArcRoute newRoute)
        {
            throw new NotImplementedException("Das Problem hier muss noch gefixt werden");
        }

        public void UpdateRouteSections(int id)
        {
        }

        /// <summary>
        /// Gibt das Scenario mit dem gegebenen Namen zurück und l#dt ggf. davon abhängige Objekte aus der Datenbank.
        /// </summary>
        /// <param name="name">Der Name des gesuchten Objektes</param>
        /// <returns>Das Scenario mit dem gegebenen Namen oder null</returns>
        public Scenario GetScenario(string name)
        {
            Scenario scenario = GetLayer<Scenario>().Get(name);
            if (scenario == null)
            {
                // The road network is loaded before the scenario itself, so that the scenario's
                // network is already in memory when the scenario is read from the database.
                string network = facade.GetRoadNetworkOfScenario(name);
                this.Get<RoadNetwork>(network);
                scenario = facade.Get<Scenario>(name);
                if (scenario != null)
                {
                    this.Add(scenario);
                }
            }
            return scenario;
        }

        /// <summary>
        /// Gibt die Simulation mit dem gegebenen Namen zurück und l#dt ggf. davon abhängige Objekte aus der Datenbank.
        /// </summary>
        /// <param name="name">Der Name des gesuchten Objektes</param>
        /// <returns>Die Simulation mit dem gegebenen Namen oder null</returns>
        public Simulation GetSimulation(string name)
        {
            Simulation simulation = GetLayer<Simulation>().Get(name);
            if (simulation == null)
            {
                IList<string> roadnetworkNames = facade.GetRoadNetworkNamesLinkedInSimulation(name);
                foreach (var roadnetworkName in roadnetworkNames)
                {
                    GetRoadNetwork(roadnetworkName);
                }
                // Unlike the other getters, a simulation read from the database is returned
                // without being added to the simulation layer. Each later call therefore misses
                // the layer and reads the database again.
                simulation = facade.Get<Simulation>(name);
            }
            return simulation;
        }

        /// <summary>
        /// Gibt das Objekt mit dem angegebenen Namen zurück. Sucht zunächst im LayerManager und anschließend ggf. in der Datenbank.
        /// Gibt null zurück, wenn das angegebene Objekt nicht gefunden werden kann.
        /// </summary>
        /// <typeparam name="T">Der Typ des gesuchten Layerobjektes</typeparam>
        /// <param name="name">Der Name des gesuchten Layerobjektes</param>
        /// <returns>Das gesuchte Objekt oder null</returns>
        public virtual T Get<T>(string name) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            // Road networks, scenarios and simulations are routed to their own getters because
            // loading one of them also pulls in dependent objects; the plain layer-then-database
            // lookup below would skip that.
            if (typeof(T) == typeof(RoadNetwork))
            {
                return GetRoadNetwork(name) as T;
            }
            if (typeof(T) == typeof(Scenario))
            {
                return GetScenario(name) as T;
            }
            if (typeof(T) == typeof(Simulation))
            {
                return GetSimulation(name) as T;
            }

            T element = GetLayer<T>().Get(name);
            if (element == null)
            {
                element = facade.Get<T>(name);
                if (element != null)
                {
                    this.Add(element);
                }
            }
            return element;
        }

        /// <summary>
        /// Gibt das Objekt mit dem angegebenen Namen zurück. Sucht im Inmemory-Layer.
        /// Gibt null zurück, wenn das angegebene Objekt nicht gefunden werden kann.
        /// </summary>
        /// <typeparam name="T">Der Typ des gesuchten Layerobjektes</typeparam>
        /// <param name="name">Der Name des gesuchten Layerobjektes</param>
        /// <returns>Das gesuchte Objekt oder null</returns>
        public T GetFromLayer<T>(string name) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            return GetLayer<T>().Get(name);
        }

        /// <summary>
        /// Gibt das Objekt mit der angegebenen Id zurück. Sucht zunächst im LayerManager und anschließend ggf. in der Datenbank.
        /// Gibt null zurück, wenn das angegebene Objekt nicht gefunden werden kann.
        /// </summary>
        /// <typeparam name="T">Der Typ des gesuchten Layerobjektes</typeparam>
        /// <param name="id">Die Id des gesuchten Layerobjektes</param>
        /// <returns>Das gesuchte Objekt oder null</returns>
        public T Get<T>(int id) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            T element = GetLayer<T>().Get(id);
            if (element == null)
            {
                element = facade.Get<T>(id);
                if (element != null)
                {
                    this.Add(element);
                }
            }
            return element;
        }

        /// <summary>
        /// Ruft alle Objekte des gegebenen Typen ab.
        /// </summary>
        /// <typeparam name="T">Der Typ der gesuchten Objekte</typeparam>
        /// <param name="where">Optional ein Filter</param>
        /// <returns>Eine Liste der gefundenen Objekte</returns>
        public virtual List<T> GetAll<T>(Func<T, bool> where = null) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            var layer = GetLayer<T>();
            List<T> elements = new List<T>();
            foreach (T layerobject in layer.All(true))
            {
                // Every object in the layer that passes the filter is returned; a null filter
                // keeps them all. The list is sorted by the objects' own ordering.
                if (where == null || (where != null && where(layerobject)))
                {
                    elements.Add(layerobject);
                }
            }
            elements.Sort();
            return elements;
        }

        public List<T> GetAllActive<T>() where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            var layer = GetLayer<T>();
            List<T> elements = new List<T>();
            foreach (T layerobject in layer.All(true))
            {
                if (layerobject.IsActive)
                {
                    elements.Add(layerobject);
                }
            }
            return elements;
        }

        /// <summary>
        /// Ruft alle Objekte des gegebenen Typen ab und fügt am Anfang ein leeres Objekt hinzu.
        /// </summary>
        /// <typeparam name="T">Der Typ der gesuchten Objekte</typeparam>
        /// <param name="where">Optional ein Filter</param>
        /// <returns>Eine Liste der gefundenen Objekte mit einem leeren Objekt am Anfang</returns>
        public IEnumerable GetAllWithEmpty<T>(Func<T, bool> where = null) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            ArrayList elements = new ArrayList();
            // The empty placeholder is added before the sorted objects, so it is always the first
            // entry.
            elements.Add(Zalnetec.Library.Data.Layers.LayerObject.EmptyLayerObject);
            foreach (T element in GetAll<T>())
            {
                if (where == null || (where != null && where(element)))
                {
                    elements.Add(element);
                }
            }
            return elements;
        }

        /// <summary>
        /// Ruft alle Objekte des gegebenen Typen ab und fügt am Ende eine <code>null</code> ein.
        /// </summary>
        /// <typeparam name="T">Der Typ der gesuchten Objekte</typeparam>
        /// <returns>Eine Liste der gefundenen Objekte mit einem null-Element am Ende</returns>
        public IList<T> GetAllWithNull<T>() where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            IList<T> elements = new List<T>(GetAll<T>());
            // The null entry is added after sorting, so it is always last.
            elements.Add(null);
            return elements;
        }

        /// <summary>
        /// Zieht sich alle Objekte des gewünschten Layers aus der Datenbank und gibt diese unter Ausschluss von Cache zurück.
        /// </summary>
        /// <typeparam name="T">Der Typ der gesuchten Objekte</typeparam>
        /// <returns>Alle Objekte des Layers</returns>
        public IEnumerable<T> FetchAll<T>() where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            var layer = GetLayer<T>();
            // The layer is filled from the database only the first time, while it is not yet
            // initialized. Later calls return just what the layer holds.
            if (!layer.IsInitialized)
            {
                InitializeLayer(layer, facade);
            }
            return layer.All(true);
        }

        /// <summary>
        /// Lädt die gegebene Route erneut von der Datenbank und überschreibt ausschließlich deren <code>description</code>, <code>groupName</code>, <code>LastUpdateTime</code>, <code>sections</code>, <code>name</code> und <code>IdCluster</code>.
        /// </summary>
        /// <param name="id">Die der Id der neuzuladenden Route</param>
        public ArcRoute ReloadRoute(int id)
        {
            ArcRoute route = GetLayer<ArcRoute>().Get(id);
            // The route is evicted from the cache first, so that the following Get reads fresh
            // data from the database instead of returning the cached copy. Only the listed fields
            // are copied onto the existing instance, so every other reference to that route sees
            // the update. If no route with this id is in the layer, route is null here and the
            // copy throws.
            facade.Evict(new List<ArcRoute>(1) { route });
            ArcRoute freshRoute = facade.Get<ArcRoute>(id);
            route.Description = freshRoute.Description;
            route.GroupName = freshRoute.GroupName;
            route.LastChange = freshRoute.LastChange;
            route.Name = freshRoute.Name;
            route.Sections = freshRoute.Sections;
            route.IdCluster = freshRoute.IdCluster;
            return route;
        }
        #endregion Getter

        public void ReloadTours()
        {
            List<Tour> toursInMemory = GetAll<Tour>();
            IEnumerable<Cluster> clustersInMemory = GetAll<Cluster>();
            IEnumerable<PointRoute> pointRoutesInMemory = GetAll<PointRoute>();
            IEnumerable<Tracking> trackingsInMemory = GetAll<Tracking>();
            var toursInDatabase = ((PrisatraDatabaseFacade)Database).GetAll<Tour>();
            foreach (Tour refetchedTour in toursInDatabase)
            {
                // A tour is matched by Id, not by name, so a tour that was renamed in the database
                // still updates its in-memory instance.
                Tour memoryTour = toursInMemory.Where(tour => tour.Id == refetchedTour.Id).FirstOrDefault();
                if (memoryTour != null)
                {
                    memoryTour.AvgSpeedApproach = refetchedTour.AvgSpeedApproach;
                    memoryTour.AvgSpeedCollection = refetchedTour.AvgSpeedCollection;
                    memoryTour.AvgSpeedConnection = refetchedTour.AvgSpeedConnection;
                    memoryTour.AvgSpeedDump = refetchedTour.AvgSpeedDump;
                    memoryTour.AvgSpeedDumpDriving = refetchedTour.AvgSpeedDumpDriving;
                    memoryTour.AvgSpeedNoCollection = refetchedTour.AvgSpeedNoCollection;
                    memoryTour.AvgSpeedReturn = refetchedTour.AvgSpeedReturn;
                    memoryTour.DefaultVehicle = refetchedTour.DefaultVehicle;
                    memoryTour.Description = refetchedTour.Description;
                    memoryTour.FirstFraction = refetchedTour.FirstFraction;
                    memoryTour.FirstFractionLargeVatVolume = refetchedTour.FirstFractionLargeVatVolume;
                    memoryTour.FirstFractionSmallVatVolume = refetchedTour.FirstFractionSmallVatVolume;
                    memoryTour.Name = refetchedTour.Name;
                    memoryTour.Region = refetchedTour.Region;
                    memoryTour.Rhythms = refetchedTour.Rhythms;
                    memoryTour.SecondFraction = refetchedTour.SecondFraction;
                    memoryTour.SecondFractionLargeVatVolume = refetchedTour.SecondFractionLargeVatVolume;
                    memoryTour.SecondFractionSmallVatVolume = refetchedTour.SecondFractionSmallVatVolume;
                    memoryTour.TripsPerYear = refetchedTour.TripsPerYear;
                    memoryTour.StartDate = refetchedTour.StartDate;
                    // The copied values come straight from the database, so the tour is marked not
                    // dirty afterwards; otherwise a later SaveAll would write them back.
                    memoryTour.MarkAsNotDirty();
                    // Each matched tour is removed from this list. Whatever is left after the loop
                    // exists only in memory and is treated as deleted in the database.
                    toursInMemory.Remove(memoryTour);
                }
                else
                {
                    Add(refetchedTour);
                }
            }
            foreach (Tour deletedTour in toursInMemory)
            {
                // Clusters, point routes and trackings that still point at a deleted tour are
                // detached first, so that nothing refers to a tour that is about to leave the
                // layer.
                foreach (Cluster cluster in clustersInMemory.Where(c => c.Tour == deletedTour))
                {
                    cluster.Tour = null;
                }

                foreach (PointRoute pointRoute in pointRoutesInMemory.Where(pointRoute => pointRoute.Tour == deletedTour))
                {
                    pointRoute.Tour = null;
                }

                foreach (Tracking tracking in trackingsInMemory.Where(tracking => tracking.Tour == deletedTour))
                {
                    tracking.Tour = null;
                }
            }
            // Tours are dropped from the layer and from the database cache, but they are not
            // deleted in the database.
            RemoveMany(toursInMemory);
            Database.RemoveFromCache<Tour>(toursInMemory);
        }

        #region Speichern
        /// <summary>
        /// Validiert das gegebene Objekt, sofern ein passender Validator gefunden wird.
        /// Abseits dessen keine Funktionalität.
        /// </summary>
        /// <typeparam name="T">Der Typ des zu validierenden Objektes</typeparam>
        /// <param name="item">Das zu validierende Objekt</param>
        private void Validate<T>(T item) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            var validator = GetValidator<T>();
            if (validator != null)
            {
                validator.Validate(item);
            }
        }

        /// <summary>
        /// Validiert und speichert das gegebene Element in der Datenbank und fügt es im zugrundeliegenden Layer hinzu.
        /// </summary>
        /// <typeparam name="T">Der Typ des zu speichernden Objektes</typeparam>
        /// <param name="item">Das zu speichernde Objekt</param>
        public void Save<T>(T item) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            if (item != null)
            {
                Validate<T>(item);
                facade.Save<T>(item);
                // The item is validated before it is saved and added to the layer only after the
                // save succeeds, so an invalid item never reaches the database or the layer.
                this.Add<T>(item);
            }
        }

        /// <summary>
        /// Speichert auch die Cluster.
        /// </summary>
        /// <param name="clustering">Das zu speichernde ClusterSet</param>
        public void Save(ClusterSet clustering)
        {
            // Unlike Save<T>, neither the cluster set nor its clusters are added to the layer
            // here.
            Validate<ClusterSet>(clustering);
            facade.Save<ClusterSet>(clustering);
            foreach (Cluster cluster in clustering.Clusters)
            {
                facade.Save<Cluster>(cluster);
            }
        }

        /// <summary>
        /// Speichert auch die gesamte Routenhierachie unterhalb des Streckennetzes,
        /// falls es inzwischen eine neuere Version in der Datenbank gibt, wird eine Exception geworfen.
        /// </summary>
        /// <param name="roadNetwork">Das zu speichernde Streckennetz</param>
        public void Save(RoadNetwork roadNetwork)
        {
            // This is an optimistic check. If the database's last change time is newer than the
            // one loaded with the network, someone else saved it in the meantime and saving is
            // refused. Equal times are allowed.
            if (((PrisatraDatabaseFacade)Database).GetLastChangeOfRoadNetwork(roadNetwork) > roadNetwork.LastChange)
            {
                throw new Zalnetec.Library.UserErrorException("Das Streckennetz das Sie geladen haben wurde bereits im Hintergrund von einem anderen Benutzer verändert und gespeichert. Sie müssen den awm desktop zuerst neustarten um das Streckennetz wieder bearbeiten zu können. Beachten Sie bitte, dass nicht mehr als ein Benutzer das Streckennetz bearbeiten kann!");
            }
            Save<RoadNetwork>(roadNetwork);
        }

        public void Save(BindingList<Rule> rules)
        {
            foreach (var rule in rules.Where(r => r.IsDirty || r.HasDirtyComponents))
            {
                Save<Rule>(rule);
            }
            // Rules are saved before their constraints and conditions. Both are kept as
            // RuleCondition and saved through the same layer.
            foreach (var constraint in rules.SelectMany(r => r.RuleConstraints).Where(c => c.IsDirty || c.HasDirtyComponents))
            {
                Save<RuleCondition>(constraint);
            }
            foreach (var condition in rules.SelectMany(r => r.RuleConditions).Where(c => c.IsDirty || c.HasDirtyComponents))
            {
                Save<RuleCondition>(condition);
            }
        }

        /// <summary>
        /// Speichert das Szenario. Übergreifende Speicherung, bei der die Kinder mitgespeichert werden.
        /// </summary>
        /// <param name="scenario">Szenario, welches gespeichert wird.</param>
        public void Save(Scenario scenario)
        {
            // The network is saved first, so its concurrency check can throw before any rule or
            // the scenario itself is written.
            Save(scenario.Network);
            Save(scenario.Rules);
            Save<Scenario>(scenario);
        }

        /// <summary>
        /// Validiert und Spechert eine gegebene Menge von Elementen.
        /// </summary>
        /// <typeparam name="T">Der Typ des zu speichernden Objektes.</typeparam>
        /// <param name="items">Die zu speichernden Objekte.</param>
        private IReadOnlyCollection<T> ValidateAndSaveMany<T>(IReadOnlyCollection<T> items) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            var validator = GetValidator<T>();
            List<T> unsavedItems = new List<T>();
            foreach (var item in items)
            {
                if (validator != null)
                {
                    validator.Validate(item);
                }
                // Items without an id are new. They are recorded before facade.Save, because
                // saving presumably gives them an id; only these are added to the layer
                // afterwards, so items already present are not added a second time.
                if (!item.HasId)
                {
                    unsavedItems.Add(item);
                }
            }
            // All items are validated before any is saved, so one invalid item stops the whole
            // batch before the database is touched.
            facade.Save<T>(items);
            return unsavedItems;
        }

        public void SaveMany<T>(IReadOnlyCollection<T> items) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            IReadOnlyCollection<T> unsavedItems = ValidateAndSaveMany(items);
            AddMany(unsavedItems);
        }

        /// <summary>
        /// Speichert und Reported alle n#tigen Objekte.
        /// </summary>
        public void SaveAll()
        {
            foreach (object value in layers.Values)
            {
                ((Zalnetec.Library.Data.Layers.ILayer)value).SaveAll(this);
            }
        }

        /// <summary>
        /// Speichert und Reported alle Objekte des gegebenen Typs, welche gespeichert werden sollten.
        /// </summary>
        public void SaveAll<T>() where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            Zalnetec.Library.Data.Layers.LayerBase<T> layer = GetLayer<T>();
            if (layer != null)
            {
                layer.SaveAll(this);
            }
        }

        /// <summary>
        /// Erstellt den Report für das gegebene Objekt, sofern ein Report verfügbar ist.
        /// </summary>
        /// <param name="item">Das Objekt, für das ein Report erstellt wird</param>
        public void CreateReport<T>(T item) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            // The single item is wrapped in a list so that it goes through the same report path as
            // a batch.
            CreateReports<T>(new List<T>() { item });
        }

        /// <summary>
        /// Erstellt die Reports für die gegebenen Objekte, sofern ein Report verfügbar ist, und protokolliert diese.
        /// </summary>
        /// <param name="items">Die Objekte, für die Reports erstellt werden</param>
        public void CreateReports<T>(IEnumerable<T> items) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            foreach (T item in items)
            {
                if (ReporterFacade.IsReportAvailable(item))
                {
                    string report = ReporterFacade.CreateReport<T>(item, true);
                    // Initial values are refreshed after the report is created, so the next report
                    // starts from the current values.
                    ReporterFacade.RefreshInitialValues(item);
                    Zalnetec.Library.Logging.Log4NetExtensions.GetLogger(typeof(ResourceManager)).Info(report);
                }
            }
        }

        /// <summary>
        /// Generischer Callback für den Empfang von Namenslisten,
        /// welche entweder asynchron erfolgen, oder Datenbankbedingt auf einem entfernten Server erfolgen.
        /// </summary>
        /// <param name="list">Die abgefragten Namen</param>
        public delegate void GetAllNamesCallback(IEnumerable<string> list);

        public delegate void GetRouteNamesCallback(IList<string> names);
        #endregion Speichern

        #region Löschen
        /// <summary>
        /// Löscht den gegebenen Eintrag von der Datenbank und dem Inmemorylayer.
        /// </summary>
        /// <param name="item">Der zu löschende Eintrag</param>
        public void Delete<T>(T item) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            Delete(new List<T>() { item });
        }

        /// <summary>
        /// Löscht die Pointroute S<Touridx>_<Version> von der Datenbank und dem Inmemorylayer falls diese gefunden wird.
        /// </summary>
        /// <param name="name">Der Name der zu löschenden Pointroute</param>
        public void DeletePointRoute(string name)
        {
            PointRoute pointrRoute = Get<PointRoute>(name);
            if (pointrRoute != null)
            {
                Delete<PointRoute>(pointrRoute);
            }
        }

        /// <summary>
        /// Löscht die gegebenen Einträge von der Datenbank und dem Inmemorylayer.
        /// </summary>
        /// <param name="items">Die zu löschenden Einträge</param>
        public void Delete<T>(IReadOnlyCollection<T> items) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            facade.Delete<T>(items);
            RemoveMany(items);
        }

        /// <summary>
        /// Löscht den Sammelpunkt, seine zugehörigen Originalgefäße und Referenzen auf Szenarios.
        /// </summary>
        /// <param name="collectionPoints">Die zu löschenden Sammelpunkte</param>
        public void Delete(IReadOnlyCollection<CollectionPoint> collectionPoints)
        {
            // The points are deleted first; afterwards every scenario and every cluster of its
            // clusterings drops its links to them, so no in-memory object still refers to them.
            Delete<CollectionPoint>(collectionPoints);
            var scenarios = GetAll<Scenario>();
            foreach (var scenario in scenarios)
            {
                scenario.RemoveLinks(collectionPoints);
                foreach (var clustering in scenario.Clusterings)
                {
                    foreach (var cluster in clustering.Clusters)
                    {
                        cluster.Remove(collectionPoints);
                    }
                }
            }

            foreach (var collectionPoint in collectionPoints)
            {
                // The vat list is copied before CollectionVatHelper.Delete runs, because that call
                // may change collectionPoint.Vats; the copy is then saved so that the changed vats
                // are written to the database.
                var vats = collectionPoint.Vats.ToList();
                CollectionVatHelper.Delete(collectionPoint.Vats);
                facade.Save<CollectionVat>(vats);
            }
        }

        /// <summary>
        /// Löscht die gegebene Regel von Datenbank und Layer.
        /// </summary>
        /// <param name="rule">Die zu löschende Regel</param>
        public void Delete(Rule rule)
        {
            var rules = new List<Rule> { rule };
            DeleteRules(rules);
        }

        public void DeleteRules(IReadOnlyCollection<Rule> rules)
        {
            foreach (var rule in rules)
            {
                // Constraints and conditions are deleted one at a time before the rules
                // themselves, so no rule condition is left pointing at a deleted rule.
                foreach (var constraint in rule.RuleConstraints)
                {
                    Delete<RuleCondition>(constraint);
                }
                foreach (var condition in rule.RuleConditions)
                {
                    Delete<RuleCondition>(condition);
                }
            }
            // The rules are deleted in the database and removed from the layer only after all
            // their conditions.
            Delete(rules);
        }

        /// <summary>
        /// Löscht die gegebene Bedingung und dessen Werte von Datenbank und Layer.
        /// </summary>
        /// <param name="condition">Die zu löschende Bedingung</param>
        public void Delete(Condition condition)
        {
            // A condition that cannot be deleted throws before anything is removed. Its values are
            // deleted before the condition itself.
            if (!condition.CanBeDeleted)
            {
                throw new Exception("Condition cannot be deleted.");
            }

            foreach (var value in condition.Values)
            {
                Delete<ConditionValue>(value);
            }
            Delete<Condition>(condition);
        }

        /// <summary>
        /// Löscht den gegebenen Cluster und seine Referenzen in der Datenbank und dem zugehörigen Layer.
        /// </summary>
        /// <param name="cluster">Der zu löschende Cluster</param>
        public void Delete(Cluster cluster)
        {
            // A cluster with no set is not deleted at all, neither in the database nor in the
            // layer. Remove<Cluster> also evicts the cluster from the cache.
            if (cluster.Set != null)
            {
                cluster.Set.Remove(cluster);
                facade.Delete<Cluster>(cluster);
                Remove<Cluster>(cluster);
            }
        }

        /// <summary>
        /// Löscht das gegebene Szenario und seine Referenzen in der Datenbank und dem zugehörigen Layer.
        /// </summary>
        /// <param name="scenario">Das zu löschende Szenario</param>
        public void Delete(Scenario scenario)
        {
            Delete<Scenario>(scenario);
        }

        /// <summary>
        /// Löscht die gegebene Route und alle untergeordneten Verweise in der Datenbank und dem zugehörigen Layer.
        /// </summary>
        /// <param name="route">Die zu löschende Route</param>
        public void Delete(ArcRoute route)
        {
            facade.Delete<ArcRoute>(route);
            Remove<ArcRoute>(route);
        }
        #endregion Löschen

        #region Suche
        /// <summary>
        /// Ruft alle Namen eines gegebenen Typen aus der Datenbank ab.
        /// </summary>
        /// <typeparam name="T">Der Typ des gesuchten Objektes</typeparam>
        /// <param name="includeUnsavedObjectNames">Gibt an, ob Objekte, die sich allein im Arbeitsspeicher befinden, mit einbezogen werden</param>
        /// <returns>Alle Namen des gegebenen Typen</returns>
        public IList<string> GetAllNames<T>(bool includeUnsavedObjectNames = false) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            List<string> objectNames = new List<string>(facade.GetAllNames<T>());
            if (includeUnsavedObjectNames)
            {
                // The names come from the database, and with includeUnsavedObjectNames the names
                // of objects held only in memory are added as well, skipping any duplicates. The
                // combined list is sorted.
                var allClusterings = GetLayer<T>().All(true);
                foreach (var clustering in allClusterings)
                {
                    if (!objectNames.Contains(clustering.Name))
                    {
                        objectNames.Add(clustering.Name);
                    }
                }
            }
            objectNames.Sort();
            return objectNames;
        }

        /// <summary>
        /// Ruft alle Namen eines gegebenen Typen aus der Datenbank ab und fügt einen leeren Eintrag am Anfang ein.
        /// </summary>
        /// <typeparam name="T">Der Typ des gesuchten Objektes</typeparam>
        /// <param name="includeUnsavedObjectNames">Gibt an, ob Objekte, die sich allein im Arbeitsspeicher befinden, mit einbezogen werden</param>
        /// <returns>Alle Namen des gegebenen Typen inkl. einem leeren Eintrag am Anfang</returns>
        public IList<string> GetAllNamesWithEmpty<T>(bool includeUnsavedObjectNames = false) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            IList<string> objectNames = GetAllNames<T>(includeUnsavedObjectNames);
            // The empty entry is inserted after sorting, so it always stays first.
            objectNames.Insert(0, string.Empty);
            return objectNames;
        }

        /// <summary>
        /// Ruft alle Namen eines gegebenen Typen aus der Datenbank ab.
        /// </summary>
        /// <param name="callback">Der Callback der die abgefragten Namen erhält</param>
        /// <typeparam name="T">Der Typ des gesuchten Objektes</typeparam>
        public void GetAllNames<T>(GetAllNamesCallback callback) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            IEnumerable<string> objectNames = facade.GetAllNames<T>();
            callback(objectNames);
        }
        #endregion Suche

        #region Layerverwaltung
        /// <summary>
        /// Gibt eine Liste aller ILayer zurück.
        /// </summary>
        /// <returns>Liste mit allen ILayer</returns>
        public IEnumerable<Zalnetec.Library.Data.Layers.ILayer> GetLayers()
        {
            return layers.Values.Cast<Zalnetec.Library.Data.Layers.ILayer>();
        }

        /// <summary>
        /// Gibt den zugehörigen Layer des reprässentiert durch das gegebene Element zurück
        /// </summary>
        /// <typeparam name="T">Der Typ der Elementrepräsentation</typeparam>
        /// <returns>Der ILayer mit den Elementen</returns>
        public Zalnetec.Library.Data.Layers.ILayer GetILayer<T>() where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            if (layers.ContainsKey(typeof(T)))
            {
                return layers[typeof(T)] as Zalnetec.Library.Data.Layers.ILayer;
            }

            // A type without a registered layer throws here rather than returning null.
            throw new Exception("Der Layer mit dem Typ '" + typeof(T).Name + "' konnte nicht gefunden werden");
        }

        /// <summary>
        /// Gibt den zugehörigen Layer des reprässentiert durch das gegebene Element zurück
        /// </summary>
        /// <typeparam name="T">Der Typ der Elementrepräsentation</typeparam>
        /// <returns>Der Layer mit den Elementen</returns>
        protected Zalnetec.Library.Data.Layers.LayerBase<T> GetLayer<T>() where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            if (layers.ContainsKey(typeof(T)))
            {
                // If the stored layer is not a LayerBase<T>, the 'as' cast gives null instead of
                // throwing.
                return layers[typeof(T)] as Zalnetec.Library.Data.Layers.LayerBase<T>;
            }

            throw new Exception("Der Layer mit dem Typ '" + typeof(T).Name + "' konnte nicht gefunden werden");
        }

        /// <summary>
        /// Gibt zurück, ob der Layer mit dem angegebenen Namen bereits im LayerManager vorhanden ist.
        /// </summary>
        /// <typeparam name="T">Typ des Layers</typeparam>
        /// <param name="name">Name des Layers</param>
        /// <returns><code>true</code>, falls der Layer im LayerManager vorhanden ist, sonst <code>false</code>.</returns>
        public bool ExistsLayer<T>(string name) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            foreach (var layer in layers)
            {
                // This compares the string of each layer object with name; the type parameter T is
                // not used.
                if (layer.Value.ToString() == name)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gibt zurück, ob ein Objekt mit dem angegebenen Namen in der Datenbank vorhanden ist.
        /// </summary>
        /// <typeparam name="T">Der Typ des zu suchenden Objekts.</typeparam>
        /// <param name="name">Name des Objekts.</param>
        /// <returns><code>true</code>, falls ein Objekt mit dem angegebenen Namen in der Datenbank vorhanden ist; sonst <code>false</code>.</returns>
        public bool ExistsInDatabase<T>(string name) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            return facade.Exists<T>(name);
        }

        /// <summary>
        /// Gibt zurück, ob ein Objekt mit dem angegebenen Namen in einem Layer im LayerManager vorhanden ist.
        /// </summary>
        /// <typeparam name="T">Der Typ des zu suchenden Objekts.</typeparam>
        /// <param name="name">Name des Objekts.</param>
        /// <returns><code>true</code>, falls ein Objekt mit dem angegebenen Namen in einem Layer im LayerManager vorhanden ist.; sonst <code>false</code>.</returns>
        public bool ExistsInLayer<T>(string name) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            var layer = GetLayer<T>();
            return layer.Exists(name);
        }

        /// <summary>
        /// Gibt <code>true</code> falls der gegebene Name in der Datenbank oder in den Layern vorhanden ist,
        /// andernfalls <code>false</code>.
        /// </summary>
        public bool ExistsAnywhere<T>(string name) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            // The database is checked first; the layer is only checked when the name is not found
            // there.
            return ExistsInDatabase<T>(name) || ExistsInLayer<T>(name);
        }
        #endregion Layerverwaltung

        /// <summary>
        /// Gibt die Ressource des ResourceManagers wieder frei
        /// </summary>
        public void Dispose()
        {
            // Only the reference to the facade is dropped; the facade itself is not disposed here.
            // Any later database call through this manager throws.
            facade = null;
        }

        #region GetRoadNetwork Data 
        public IList<AddressLocation> GetAddressesFrom(IList<string> communities)
        {
            IList<AddressLocation> addresses = new List<AddressLocation>();
            var layer = GetLayer<AddressLocation>();
            foreach (AddressLocation address in layer.All(true))
            {
                // Addresses are matched on an exact, case-sensitive comparison of the city against
                // the given community names.
                if (communities.Contains(address.Address.City))
                {
                    addresses.Add(address);
                }
            }
            return addresses;
        }

        /// <summary>
        /// Gibt alle AddressLocation Objekten aus dem gewählten Ort zurück.
        /// </summary>
        /// <param name="community">Ort der Adresse</param>
        public IList<AddressLocation> GetAddressesFrom(string community)
        {
            return GetAddressesFrom(new List<string> {community});
        }

        public IList<Intersection> GetIntersections(BoundingBox bounds)
        {
            IList<Intersection> intersections = new List<Intersection>();
            var layer = GetLayer<Intersection>();
            foreach (Intersection intersection in layer.All(true))
            {
                // Only intersections already in the layer are searched; nothing is loaded from the
                // database.
                if (bounds.Contains(intersection.Position))
                {
                    intersections.Add(intersection);
                }
            }
            return intersections;
        }

        public List<TrackingLoadItem> GetTrackingLoadItems()
        {
            return facade.GetTrackingLoadItems();
        }

        public List<PointRouteLoadItem> GetPointRouteLoadItems()
        {
            return facade.GetPointRouteLoadItems();
        }
        #endregion

        /// <summary>
        /// Get the default-object identified by its type.
        /// </summary>
        /// <typeparam name="T">The object's type.</typeparam>
        /// <returns>Default-object</returns>
        public T GetDefault<T>() where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            return facade.GetDefault<T>();
        }

        public void UpdateVehicleHistories(TimeSpan delay)
        {
            var vehicles = GetAll<Vehicle>();
            foreach (var vehicle in vehicles)
            {
                UpdateVehicleHistory(vehicle, delay);
            }
        }

        private void UpdateVehicleHistory(Vehicle vehicle, TimeSpan delay)
        {
            DateTime start = DateTime.Today;
            // The end of the window lags behind now by delay; for example, with a delay of 5
            // minutes at 10:00, records up to 09:55 are fetched.
            DateTime end = DateTime.Now.Subtract(delay);

            // If the vehicle already has history, the query starts one second after the time of
            // its first entry, so that entry is not fetched again. This suggests the history is
            // ordered newest first. Without history, the query starts at midnight today.
            if (vehicle.History.Count() > 0)
            {
                start = vehicle.History.First().Time.AddSeconds(1);
            }

            var vehicleHistory = facade.GetVehicleHistory(vehicle.Id, start, end);
            vehicle.AppendOrUpdateVehicleHistory(vehicleHistory);

            // The status timeout is delay plus the configured InactiveTimeout in minutes; for
            // example, a 5 minute delay and a timeout of 10 give 15 minutes.
            vehicle.UpdateStatus(delay.Add(TimeSpan.FromMinutes(Configuration.PrisatraLibraryConfiguration.Instance.VehicleFleet.InactiveTimeout)));
        }

        #region tracking
        public IList<Tracking> GetTrackings(Vehicle vehicle, Tour tour, DateTime recorded)
        {
            return facade.GetTrackings(vehicle, tour, recorded);
        }

        public List<Tracking> GetTrackings(DateTime from, DateTime until, Fraction fraction)
        {
            return facade.GetTrackings(from, until, fraction);
        }
        #endregion tracking

        public IList<string> GetScenarioNamesForRoadNetwork(RoadNetwork graph)
        {
            return facade.GetScenarioNamesForRoadNetwork(graph);
        }

        /// <summary>
        /// Lädt alle benötigten Objekte für den LayerMananger.
        /// </summary>
        public void Initialize()
        {
            ResourceManagerInitializer startUp = new ResourceManagerInitializer();
            startUp.Manager = this;
            // The initializer receives this manager and does the initial loading through it.
            startUp.Execute();
        }

        /// <summary>
        /// Verschiebt alle Server-Side-Referenzierungen von der Quelle auf das Ziel.
        /// Führt keine Änderung die InMemory-Repräsentation des Entwurfsnetzwerkes.
        /// Beide Entwürfsnetzwerke dürfen nicht geladen sein.
        /// </summary>
        /// <param name="sourceRoadNetworkName">Quellnetzwerk für Merge</param>
        /// <param name="targetRoadNetworkName">Zielnetzwerk, empfängt Objekte des Quellnetzwerkes</param>
        public void MergeRoadNetworkInto(string sourceRoadNetworkName, string targetRoadNetworkName)
        {
            bool isSourceRoadNetworkInMemory = GetLayer<RoadNetwork>().Get(sourceRoadNetworkName) != null;
            bool isTargetRoadNetworkInMemory = GetLayer<RoadNetwork>().Get(targetRoadNetworkName) != null;
            // The merge is run on the server only when neither network is loaded; otherwise it
            // silently does nothing, so in-memory copies never fall out of step with the database.
            if (!isSourceRoadNetworkInMemory && !isTargetRoadNetworkInMemory)
            {
                facade.MergeRoadNetworkInto(sourceRoadNetworkName, targetRoadNetworkName);
            }
        }

        public bool IsLoaded<T>(string name) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            return GetLayer<T>().Get(name) != null;
        }

        public void SetIsActive<T>(List<T> items, bool isActive) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            throw new NotImplementedException("Hier fehlt noch das gesammelte ActiveChanged");
        }

        /// <summary>
        /// Gibt die im ResourceManager enthaltenen dirty Objekte aus.
        /// </summary>
        /// <returns>Eine Liste der dirty Objekte.</returns>
        public Dictionary<Type, List<Zalnetec.Library.Data.Layers.LayerObject>> GetDirtyLayerObjects()
        {
            Dictionary<Type, List<Zalnetec.Library.Data.Layers.LayerObject>> objsWithChanges = new Dictionary<Type, List<Zalnetec.Library.Data.Layers.LayerObject>>();
            foreach (KeyValuePair<Type, object> keyValue in layers)
            {
                List<Zalnetec.Library.Data.Layers.LayerObject> changedItemsList = new List<Zalnetec.Library.Data.Layers.LayerObject>();
                foreach (var currentItem in (keyValue.Value as Zalnetec.Library.Data.Layers.ILayer).All(true))
                {
                    if (currentItem.IsDirty || currentItem.HasDirtyComponents)
                    {
                        changedItemsList.Add(currentItem);
                    }
                }
                if (changedItemsList.Count > 0)
                {
                    objsWithChanges.Add(keyValue.Key, changedItemsList);
                }
            }
            return objsWithChanges;
        }

        /// <summary>
        /// Ermittelt alle Szenarios, die mit diesem Entwurfsnetzwerk verknüpft sind.
        /// </summary>
        /// <param name="network">Zu suchendes Entwurfsnetzwerk.</param>
        /// <returns>Alle Szenarios, die mit diesem Entwurfsnetzwerk verknüpft sind.</returns>
        public IList<string> GetScenarioNamesUsingRoadNetwork(RoadNetwork network)
        {
            return facade.GetScenarioNamesForRoadNetwork(network);
        }

        /// <summary>
        /// Ruft die verfügbaren Clusters für die Benutzung im angegeben Szenario ab.
        /// </summary>
        /// <param name="scenarioName">Name des Szenarios.</param>
        /// <returns>Liste aller Cluster, die für das Szenario verfügbar sind.</returns>
        public List<string> GetClusterSetNamesForScenario(string scenarioName)
        {
            return facade.GetClusterSetNamesForScenario(scenarioName);
        }

        /// <summary>
        /// Search for the object's id identified by the name.
        /// </summary>
        /// <typeparam name="T">The object's type.</typeparam>
        /// <param name="name">The object's name.</param>
        /// <returns>Object's key. If not found, the value is lower than 1.</returns>
        public int GetIdForName<T>(string name) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            return facade.GetIdForName<T>(name);
        }

        public void Delete<T>(int id) where T : Zalnetec.Library.Data.Layers.LayerObject
        {
            // Only the database entry is deleted; a copy already held in the layer stays there.
            facade.Delete<T>(id);
        }

        /// <summary>
        /// Ruft einen Wert ab, welcher bestimmt, ob mehrere CollectionServices erlaubt sind.
        /// </summary>
        public bool AreMultipleServiceInfosAllowed()
        {
            // This always returns false; the field allowMultipleServiceInfos is not consulted.
            return false;
        }

        /// <summary>
        /// Ruft die TourSequences einer Tour ab.
        /// </summary>
        /// <param name="tour">Die Tour.</param>
        /// <returns>Die TourSequences der Tour.</returns>
        public List<TourSequence> GetTourSequences(Tour tour)
        {
            return facade.GetTourSequences(tour);
        }

        /// <summary>
        /// Beendet alle TourSequences, denen kein Szenario zugeordnet ist.
        /// </summary>
        public void TerminateOrphanTourSequences()
        {
            facade.TerminateOrphanTourSequences();
        }

        /// <summary>
        /// Gets the collection vat movements of the provided collection vats in the provided time.
        /// </summary>
        /// <param name="from">From date.</param>
        /// <param name="until">Until date.</param>
        /// <returns>The collection vat movements.</returns>
        public List<CollectionVatMovement> GetVatMovements(IReadOnlyCollection<CollectionVat> vats, DateTime from, DateTime until)
        {
            return facade.GetVatMovements(vats, from, until);
        }

        /// <summary>
        /// Gets the collection vat movements of the provided collection points in the provided time.
        /// </summary>
        /// <param name="from">From date.</param>
        /// <param name="until">Until date.</param>
        /// <returns>The collection vat movements.</returns>
        public List<CollectionVatMovement> GetVatMovements(IReadOnlyCollection<CollectionPoint> points, DateTime from, DateTime until)
        {
            return facade.GetVatMovements(points, from, until);
        }

        /// <summary>
        /// Gets the collection vat movements of the provided collection vat depot in the provided time.
        /// </summary>
        /// <param name="from">From date.</param>
        /// <param name="until">Until date.</param>
        /// <returns>The collection vat movements.</returns>
        public List<CollectionVatMovement> GetVatMovements(CollectionVatDepot depot, DateTime from, DateTime until)
        {
            return facade.GetVatMovements(depot, from, until);
        }

        /// <summary>
        /// Liefert alle Abfallfraktionen, die für eine Tonne in Frage kommen.
        /// </summary>
        /// <returns>Die Liste der Abfallfraktionen.</returns>
        public List<Fraction> GetBinFractions()
        {
            var ids = new HashSet<int>(facade.GetBinFractionIds());
            // The fraction ids come from the database, but only fractions already held in the
            // layer are returned.
            return GetAll<Fraction>(fraction => ids.Contains(fraction.Id));
        }

        /// <summary>
        /// Gets the energy consumptions of a tracking.
        /// </summary>
        /// <param name="trackingId">The tracking identifier.</param>
        /// <returns>The energy consumptions of the tracking.</returns>
        public List<EnergyConsumption> GetEnergyConsumptionsForTracking(int trackingId)
        {
            return facade.GetEnergyConsumptionsForTracking(trackingId);
        }


    }
}
