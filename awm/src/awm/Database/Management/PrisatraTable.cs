/*
 * Maps database table names to string constants and resolves the table name for a set of domain
 * model types. The constants give each table one spelling in code. GetTable takes a Type, compares
 * it by exact equality against a fixed chain of model types, and returns the matching constant or
 * null. Constants marked Obsolete still carry the old table name. Any use of them is flagged at
 * build time, and most of their messages name the replacement. The class keeps no state, so the
 * order of calls does not matter.
 */
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Geographic.Notes;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.RuleEngine.Models;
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
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.Management;
using System;

namespace zalnetec.awm.Database.Management
{
    /// <summary>
    /// Holds only constants and one static method, so an instance has nothing to work with. Every
    /// member is reached through the class name.
    /// </summary>
    public class PrisatraTable
    {
        /// <summary>
        /// These are public const fields, so a referencing assembly embeds the string value itself
        /// when it is built. If a table name changes here, every consuming assembly must be
        /// rebuilt, or it keeps using the old name.
        /// </summary>
        public const string ADDRESS = "address";
        public const string ARC = "arc";
        public const string ARC_CONNECTION = "arc_connection";
        public const string ARC_ROUTE = "arc_route";
        public const string BENCHMARK_TEMPLATE = "benchmark_template";
        /// <summary>
        /// This is the table GetTable returns for CollectionVat. The obsolete COLLECTIONVAT
        /// constant further down is not used for it.
        /// </summary>
        public const string BIN = "bin";
        public const string BIN_BLOCKLIST_ENTRY = "bin_blocklist_entry";
        public const string BIN_CUSTOMER = "bin_customer";
        public const string BIN_MOVEMENT = "bin_movement";
        public const string BIN_CHANGE_MANAGEMENT = "bin_change_management";
        public const string BIN_FILL_LEVEL_HISTORY = "bin_fill_level_history";
        public const string BIN_TYPE = "bin_type";
        public const string BIN_SERVICE_INFO = "bin_service_info";
        public const string BIN_DEPOT = "bin_depot";
        public const string BIN_SNAPSHOT = "bin_snapshot";
        public const string BRANCH = "branch";
        public const string BRANCH_DEVICE = "branch_device";
        public const string BRANCH_TOUR = "branch_tour";
        public const string BRANCH_ACCESS_REGION = "branch_access_region";
        public const string BULKY_WASTE_ADDRESS = "bulky_waste_address";
        public const string BULKY_WASTE_ARTICLE = "bulky_waste_article";
        /// <summary>
        /// The message points to HOLIDAYS, which is itself marked obsolete further down. Following
        /// the messages from this constant therefore does not reach an unmarked constant.
        /// </summary>
        [Obsolete("Wurde in Version 164 in HOLIDAYS umbenannt")]
        public const string BULKY_WASTE_HOLIDAYS = "bulky_waste_holidays";
        /// <summary>
        /// The message names ORDER as the replacement. ORDER holds the plain name "order" and is
        /// not marked obsolete.
        /// </summary>
        [Obsolete("Wurde in Version 309 in ORDER umbenannt")]
        public const string BULKY_WASTE_ORDER = "bulky_waste_order";
        public const string BULKY_WASTE_ORDER_ITEM = "bulky_waste_order_item";
        public const string BULKY_WASTE_ORDER_ITEM_PICTURE = "bulky_waste_order_item_picture";
        public const string BULKY_WASTE_TOUR = "bulky_waste_tour";
        public const string BULKY_WASTE_ZONE = "bulky_waste_zone";
        public const string BULKY_WASTE_ZONE_REGION = "bulky_waste_zone_region";
        public const string CLEANING_EVENT = "cleaning_event";
        public const string CLUSTER = "cluster";
        public const string CLUSTER_BIN = "cluster_bin";
        public const string CLUSTER_COLLECTIONPOINT = "cluster_collectionpoint";
        public const string CLUSTER_COLLECTIONPOINT_TYPE = "cluster_collectionpoint_type";
        public const string CLUSTER_ROUTE_GENERATOR = "cluster_route_generator";
        public const string CLUSTERSET = "clusterset";
        public const string COMMUNITY = "community";
        public const string COMMUNITY_COLLECTION_TARIFF = "community_collection_tariff";
        public const string COMMUNITY_FRACTION_DENSITY = "community_fraction_density";
        public const string COMMUNITY_FRACTION_WASTE_CONTRACTOR = "community_fraction_waste_contractor";
        public const string COMMUNITY_TARIFF = "community_tariff";
        public const string COMPLAINT = "complaint";
        public const string CONDITION_DEFINITION = "condition_definition";
        public const string COMPLAINT_CATEGORY = "complaint_category";
        public const string COMPLAINT_PICTURE = "complaint_picture";
        public const string COMPLAINT_PLANNED_VEHICLE = "complaint_planned_vehicle";
        public const string COMPLAINT_RESULT = "complaint_result";
        public const string COMPLAINT_TYPE = "complaint_type";
        public const string CONDITION_VALUE = "condition_value";
        public const string CONTAINER = "container";
        public const string CUSTOMER = "customer";
        public const string CUSTOMER_GROUP = "customer_group";
        public const string CUSTOMER_LOCATION = "customer_location";
        public const string CUSTOMER_LOCATION_TIME_WINDOW = "customer_location_time_window";
        public const string CLUSTER_BIN_TYPE = "cluster_bin_type";
        /// <summary>
        /// The replacement named in the message is CLUSTER_COLLECTION_TARIFF, defined on the next
        /// line with the value "cluster_collection_tariff".
        /// </summary>
        [Obsolete("Wurde in DB275 in cluster_collection_tariff umbenannt")]
        public const string CLUSTER_BIN_TARIFF = "cluster_bin_tariff";
        public const string CLUSTER_COLLECTION_TARIFF = "cluster_collection_tariff";
        public const string COLLECTION_SERVICE = "collection_service";
        public const string COLLECTION_TARIFF = "collection_tariff";
        public const string COLLECTION_TARIFF_LINK = "collection_tariff_link";
        public const string COLLECTION_TARIFF_PRICE = "collection_tariff_price";
        public const string COLLECTION_EVENT = "collection_event";
        public const string COLLECTION_EVENT_DETECTED_FRACTION = "collection_event_detected_fraction";
        public const string COLLECTION_EVENT_PICTURE = "collection_event_picture";
        public const string COLLECTIONPOINT = "collectionpoint";
        /// <summary>
        /// The replacement table named in the message, "bin_depot", is the value of BIN_DEPOT.
        /// </summary>
        [Obsolete("Wurde in DB247 in bin_depot umbenannt")]
        public const string COLLECTIONVATDEPOT = "collectionvatdepot";
        public const string COLLECTIONPOINT_VAT = "collectionpoint_vat";
        public const string COLLECTIONPOINT_ATTRIBUTES = "collectionpoint_attributes";
        public const string COLLECTIONPOINT_COLLECTION_TARIFF = "collectionpoint_collection_tariff";
        public const string COLLECTIONPOINT_TOUR_CHANGE = "collectionpoint_tour_change";
        public const string COLLECTIONPOINT_TYPE = "collectionpoint_type";
        /// <summary>
        /// GetTable already returns BIN for the CollectionVat type. No mapping in this class yields
        /// this constant.
        /// </summary>
        [Obsolete("COLLECTIONVAT was replaced with BIN")]
        public const string COLLECTIONVAT = "collectionvat";
        public const string COLLECTIONPOINT_TOUR = "collectionpoint_tour";
        /// <summary>
        /// The message names no replacement table, so this constant has no current counterpart to
        /// switch to.
        /// </summary>
        [Obsolete("COLLECTION_SEASON was removed in DB247")]
        public const string COLLECTION_SEASON = "collection_season";
        public const string COLLECTION_EXCEPTION = "collection_exception";
        public const string CONTAINER_TYPE = "container_type";
        public const string CONTAINER_COMPATIBILITY_CLASS = "container_compatibility_class";
        public const string CONTAINER_DEPOT = "container_depot";
        public const string CONTAINER_DEPOT_TIME_WINDOW = "container_depot_time_window";
        public const string CONTAINER_DEPOT_INVENTORY = "container_depot_inventory";
        public const string COMMUNITY_REGION = "community_region";
        [Obsolete("Wurde in Version 165 in CONTAINER_SLOT umbenannt")]
        public const string CONTAINER_SLOT_GROUP = "container_slot_group";
        public const string CONTAINER_SLOT = "container_slot";
        public const string CP_ADDITIONAL_ADDRESS = "cp_additional_address";
        public const string CONTAINER_SLOT_LOADING_CONFIG = "container_slot_loading_config";
        /// <summary>
        /// The message names NOTE as the replacement. NOTE is also the table GetTable returns for
        /// the Note type.
        /// </summary>
        [Obsolete("Wurde in Version 98 in NOTE umbenannt")]
        public const string DAILY_WORKLOAD = "daily_workload";
        public const string DUMP = "dump";
        public const string DUMP_LOCATION = "dump_location";
        public const string DUMP_LOCATION_TYPES = "dump_location_types";
        public const string DUMP_LOCATION_FRACTIONS = "dump_location_fractions";
        public const string DUMP_LOCATION_TIME_WINDOW = "dump_location_time_window";
        public const string DEVICE = "device";
        public const string DEVICE_BRANCH = "device_branch";
        public const string DISPOSAL = "disposal";
        public const string DRIVER_MESSAGE = "driver_message";
        public const string DRIVER_NOTIFICATION = "driver_notification";
        /// <summary>
        /// The replacement table named in the message, "text_block", is the value of TEXT_BLOCK.
        /// </summary>
        [Obsolete("Wurde in db304 in text_block umbenannt")]
        public const string DRIVER_NOTIFICATION_LIST = "driver_notification_list";
        public const string DEFAULT_BIN_VALUES = "default_bin_values";
        public const string DEVICE_NOTIFICATION = "device_notification";
        public const string DEVICE_NOTIFICATION_MESSAGE = "device_notification_message";
        public const string DEVICE_NOTIFICATION_REQUESTS = "device_notification_requests";
        public const string DEVICE_NOTIFICATION_CHANGE_CONFIGURATION = "device_notification_change_configuration";
        public const string DRIVER_NOTIFICATION_PICTURE = "driver_notification_picture";
        public const string DISTRICT = "district";
        public const string DUMP_LOCATION_DEFAULT_STAFF = "dump_location_default_staff";
        public const string EMPLOYEE = "employee";
        public const string EMPLOYEE_CONTRACT_TYPE = "employee_contract_type";
        public const string EMPLOYEE_AVAILABILITY = "employee_availability";
        public const string ENERGY_CONSUMPTION = "energy_consumption";
        public const string FACILITY = "facility";
        public const string FACILITY_FRACTION = "facility_fraction";
        public const string FRACTION = "fraction";
        public const string ROADNETWORK = "roadnetwork";
        /// <summary>
        /// The message names no target. HOLIDAY, on the next line, is the unmarked constant with
        /// the singular name.
        /// </summary>
        [Obsolete("This table has been renamed in version 199")]
        public const string HOLIDAYS = "holidays";
        public const string HOLIDAY = "holiday";
        public const string INTERSECTION = "intersection";
        public const string INDUSTRY_BRANCH = "industry_branch";
        public const string KEYCARD = "keycard";
        public const string HOUSE_MANAGEMENT = "house_management";
        public const string LEGACY_ORDER_ACTION = "legacy_order_action";
        public const string LEGACY_ORDER_DUMP_LOCATION = "legacy_order_dump_location";
        public const string LEGACY_ORDER_ITEM = "legacy_order_item";
        public const string LEGACY_ORDER_OPTIMIZATION_JOB = "legacy_order_optimization_job";
        public const string LEGACY_ORDER_TIME_WINDOW = "legacy_order_time_window";
        public const string LEGACY_ORDER_VEHICLE = "legacy_order_vehicle";
        public const string LEGACY_ORDERS = "legacy_orders";
        /// <summary>
        /// Like the other constants whose message says "removed", this one names no replacement. It
        /// is still compiled, and only warns when used.
        /// </summary>
        [Obsolete("This table has been removed in version 11")]
        public const string LOCATION_FRACTION_AMOUNT = "location_fraction_amount";
        [Obsolete("This table has been removed in version 129")]
        public const string LOCATION = "location";
        [Obsolete("This table has been removed in version 11")]
        public const string LOCATION_TIME_WINDOWS = "location_time_windows";
        [Obsolete("This table has been removed in version 180")]
        public const string MISSION_LIST = "mission_list";
        [Obsolete("This table has been removed in version 180")]
        public const string MISSION_STOP = "mission_stop";
        public const string NODE = "node";
        public const string NODE_VATS = "node_vats";
        public const string NOTE = "note";
        public const string OBJECT_MARKER = "object_marker";
        /// <summary>
        /// "order" is a reserved word in SQL. Any statement that inserts this name into SQL text
        /// must quote it as an identifier, or the statement will not parse.
        /// </summary>
        public const string ORDER = "order";
        /// <summary>
        /// Despite the similar name, this is a different table from ORDER. Its message points to
        /// "legacy_orders", which is the value of LEGACY_ORDERS above.
        /// </summary>
        [Obsolete("This table has been renamed to legacy_orders in version 309")]
        public const string ORDERS = "orders";
        public const string ORDER_SERVICE_TYPE = "order_service_type";
        public const string ORDER_ATTACHMENT = "order_attachment";
        /// <summary>
        /// This constant and the ORDER_* constants marked obsolete after it each name a "legacy_"
        /// table as replacement. Those names match the LEGACY_ORDER_* constants defined earlier;
        /// ORDER_ITEM, for example, pairs with LEGACY_ORDER_ITEM.
        /// </summary>
        [Obsolete("This table has been renamed to legacy_order_vehicle in version 309")]
        public const string ORDER_VEHICLE = "order_vehicle";
        [Obsolete("This table has been renamed to legacy_order_time_window in version 309")]
        public const string ORDER_TIME_WINDOW = "order_time_window";
        [Obsolete("This table has been renamed to legacy_order_action in version 309")]
        public const string ORDER_ACTION = "order_action";
        [Obsolete("This table has been renamed to legacy_order_item in version 309")]
        public const string ORDER_ITEM = "order_item";
        [Obsolete("This table has been renamed to legacy_order_dump_location in version 309")]
        public const string ORDER_DUMP_LOCATION = "order_dump_location";
        [Obsolete("This table has been renamed to legacy_order_optimization_job in version 309")]
        public const string ORDER_OPTIMIZATION_JOB = "order_optimization_job";
        public const string ORDER_PLANNING = "order_planning";
        public const string ORDER_PLANNING_VEHICLES = "order_planning_vehicles";
        public const string ORDER_PLANNING_ORDERS = "order_planning_orders";
        public const string ORDER_PLANNING_CONTAINER_DEPOTS = "order_planning_container_depots";
        public const string ORDER_PLANNING_DUMP_LOCATIONS = "order_planning_dump_locations";
        public const string PHOTOS = "photos";
        public const string POINTROUTE = "pointroute";
        public const string POINTROUTEPOINT = "pointroutepoint";
        public const string PRP_CP = "prp_cp";
        public const string REGION = "region";
        public const string REGION_COORDINATE = "region_coordinate";
        public const string REFUELING = "refueling";
        public const string ROUTE = "route";
        public const string ROUTE_STATUS = "route_status";
        public const string ROUTE_STATUS_ENTRY = "route_status_entry";
        public const string RULE = "rule";
        public const string RULE_CONDITION = "rule_condition";
        public const string SCENARIO = "scenario";
        public const string SCENARIO_LINK = "scenario_link";
        public const string SERVICE_JOURNAL = "service_journal";
        public const string SIMULATION = "simulation";
        public const string SIMULATION_FRACTION = "simulation_fraction";
        public const string SIMULATION_ITEM = "simulation_item";
        public const string SIMULATION_ITEM_BREAK = "simulation_item_break";
        public const string SIMULATION_ITEM_DUMP = "simulation_item_dump";
        public const string EMPLOYEE_HISTORY = "employee_history";
        public const string EMPLOYEE_CALENDAR_ENTRY = "employee_calendar_entry";
        /// <summary>
        /// The replacement named in the message is STAFF_PLANNING_TOUR_ENTRY, defined on the next
        /// line. STAFF_PLANNING_DUMP_LOCATION_ENTRY sits beside it as a separate table.
        /// </summary>
        [Obsolete("Replaced by STAFF_PLANNING_TOUR_ENTRY in 1.190")]
        public const string STAFF_PLANNING_ENTRY = "staff_planning_entry";
        public const string STAFF_PLANNING_TOUR_ENTRY = "staff_planning_tour_entry";
        public const string STAFF_PLANNING_DUMP_LOCATION_ENTRY = "staff_planning_dump_location_entry";
        public const string STAFF_PLANNING = "staff_planning";
        public const string STAFF_PLANNING_LOG = "staff_planning_log";
        public const string SYSTEM = "system";
        public const string STREET = "street";
        public const string TEXT_BLOCK = "text_block";
        public const string TOUR = "tour";
        public const string TOUR_COMMUNITY_TARIFF = "tour_community_tariff";
        public const string TOUR_BRANCH = "tour_branch";
        public const string TOUR_LOCATION = "tour_location";
        public const string TRACKING = "tracking";
        public const string TRACKING_LOG = "tracking_log";
        public const string TRACKING_IMAGE = "tracking_image";
        public const string TRACKING_META = "tracking_meta";
        /// <summary>
        /// The replacement table named in the message, "bin_movement", is the value of
        /// BIN_MOVEMENT.
        /// </summary>
        [Obsolete("Wurde in db247 in bin_movement umbenannt")]
        public const string VAT_MOVEMENT = "vat_movement";
        public const string VEHICLE = "vehicle";
        public const string VEHICLE_ABSENCE = "vehicle_absence";
        public const string VEHICLE_BRANCH = "vehicle_branch";
        public const string VEHICLE_HISTORY = "vehicle_history";
        public const string VEHICLE_HISTORY_TOUR = "vehicle_history_tour";
        public const string VEHICLE_TOUR_MAPPING = "vehicle_tour_mapping";
        public const string VEHICLE_LOCATION = "vehicle_location";
        public const string VEHICLE_CONTAINER_SLOT_GROUP = "vehicle_container_slot_group";
        public const string VEHICLE_CONTAINER_KIND = "vehicle_container_kind";
        public const string WASTE_CONTRACTOR = "waste_contractor";
        public const string WASTE_CONTRACTOR_BRANCH = "waste_contractor_branch";
        public const string WASTE_FLOW_DATA = "waste_flow_data";
        public const string WASTE_FLOW_PARTITION = "waste_flow_partition";
        public const string WASTE_FLOW_DISTANCE_BUSINESS = "waste_flow_distance_business";
        public const string WASTE_LOCK = "waste_lock";
        public const string WASTE_LOCK_BIN = "waste_lock_bin";
        public const string WAYPOINT = "waypoint";
        public const string WEIGHING_EVENT = "weighing_event";
        public const string WEIGHING_EVENT_BRANCH = "weighing_event_branch";
        public const string SENSOR_BATTERY_LEVEL_HISTORY = "sensor_battery_level_history";
        public const string BIN_DUMP_LOCATION = "bin_dump_location";

        /// <summary>
        /// Returns the table for a model type by testing it against each listed type in turn with
        /// Type.Equals, which is an exact identity match. A subclass of a listed type is a
        /// different Type, so it falls through and gets null. A null argument throws a
        /// NullReferenceException at the first check, because Equals is called on it. For example,
        /// typeof(Fraction) passes the first eleven checks, matches on the twelfth and returns
        /// "fraction".
        /// </summary>
        public static string GetTable(Type type)
        {
            // No type is tested twice, so the order of these checks changes only how many
            // comparisons run, not the result. If a second check for a type already listed were
            // added, it could never be reached, because the earlier one returns first.
            if (type.Equals(typeof(AddressLocation)))
                return ADDRESS;
            if (type.Equals(typeof(Arc)))
                return ARC;
            // ArcRoute maps to ROUTE ("route"), not to ARC_ROUTE ("arc_route"). Any change to this
            // pairing changes which table every caller reads and writes for arc routes.
            if (type.Equals(typeof(ArcRoute)))
                return ROUTE;
            if (type.Equals(typeof(Cluster)))
                return CLUSTER;
            if (type.Equals(typeof(ClusterSet)))
                return CLUSTERSET;
            if (type.Equals(typeof(CollectionEvent)))
                return COLLECTION_EVENT;
            if (type.Equals(typeof(CollectionPoint)))
                return COLLECTIONPOINT;
            // The CollectionVat model type is stored in the "bin" table, so the obsolete
            // COLLECTIONVAT name never comes out of this method.
            if (type.Equals(typeof(CollectionVat)))
                return BIN;
            // The Condition type maps to the "condition_definition" table, while ConditionValue on
            // the next check maps to "condition_value". Condition and RuleCondition therefore use
            // different tables.
            if (type.Equals(typeof(Condition)))
                return CONDITION_DEFINITION;
            if (type.Equals(typeof(ConditionValue)))
                return CONDITION_VALUE;
            if (type.Equals(typeof(BinServiceInfo)))
                return BIN_SERVICE_INFO;
            if (type.Equals(typeof(Fraction)))
                return FRACTION;
            // GeographicRegion resolves to the plain "region" table. REGION_COORDINATE and
            // COMMUNITY_REGION have no type mapping here.
            if (type.Equals(typeof(GeographicRegion)))
                return REGION;
            if (type.Equals(typeof(Intersection)))
                return INTERSECTION;
            if (type.Equals(typeof(Node)))
                return NODE;
            if (type.Equals(typeof(Note)))
                return NOTE;
            if (type.Equals(typeof(PointRoute)))
                return POINTROUTE;
            if (type.Equals(typeof(PointRoutePoint)))
                return POINTROUTEPOINT;
            // The type is RoadNetwork, but the table name is the single word "roadnetwork", with
            // no underscore, matching ROADNETWORK.
            if (type.Equals(typeof(RoadNetwork)))
                return ROADNETWORK;
            if (type.Equals(typeof(Rule)))
                return RULE;
            if (type.Equals(typeof(RuleCondition)))
                return RULE_CONDITION;
            if (type.Equals(typeof(Scenario)))
                return SCENARIO;
            if (type.Equals(typeof(Simulation)))
                return SIMULATION;
            if (type.Equals(typeof(Tour)))
                return TOUR;
            if (type.Equals(typeof(Tracking)))
                return TRACKING;
            // TrackingWaypoint maps to "waypoint", not to any of the TRACKING_* tables. The table
            // names for tracking-related types therefore do not share a prefix.
            if (type.Equals(typeof(TrackingWaypoint)))
                return WAYPOINT;
            if (type.Equals(typeof(Vehicle)))
                return VEHICLE;
            // VehicleTourMapping is the only vehicle-related type besides Vehicle that has a
            // mapping. Other vehicle tables such as VEHICLE_HISTORY are reachable only through
            // their constants.
            if (type.Equals(typeof(VehicleTourMapping)))
                return VEHICLE_TOUR_MAPPING;
            if (type.Equals(typeof(IndustryBranch)))
                return INDUSTRY_BRANCH;
            if (type.Equals(typeof(TourLocation)))
                return TOUR_LOCATION;
            // Any type not matched above gets null rather than an exception; typeof(string), for
            // example, returns null. A caller that puts the result straight into SQL text would
            // produce a statement with no table name. It should check for null first.
            return null;
        }
    }
}
