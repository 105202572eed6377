/*
 * Maps C# member names to the column-name strings used against the database, so that code spells
 * each column through one member instead of typing the text. Most members are const strings, which
 * the compiler copies into every place that uses them. MIN_TOURS, MAX_TOURS and
 * HAS_DRIVING_LICENSE are static readonly and KEY is a plain static field, so those four are read
 * at run time. There are no methods, no instance state and no required call order, and KEY is the
 * only field that can be reassigned. Members marked with ObsoleteAttribute, from the System
 * namespace imported here, keep their old strings and make the compiler warn wherever they are
 * used.
 */
using System;
namespace zalnetec.awm.Database.Management
{
  /// <summary>
  ///   Static names of all database columns
  /// </summary>
  public class PrisatraColumn
  {
    /// <summary>
    /// KEY is neither const nor readonly, so any code that can see it may assign it. Because the
    /// field is static and shared, every later reader in the process then sees the new string.
    /// Being a field rather than a constant, it cannot appear in a switch case label or an
    /// attribute argument, and each use reads whatever value it holds at that moment.
    /// </summary>
    public static string KEY = "key";
    /// <summary>
    /// Each const here is a compile-time constant, and its string is copied into the compiled code
    /// of whatever uses it, other assemblies included. Changing a value therefore only takes effect
    /// in code that is rebuilt afterwards. Unlike the static fields in this class, constants can
    /// serve as switch case labels, attribute arguments and parts of other constant expressions.
    /// </summary>
    public const string ACTION = "action";
    public const string ACTION_TYPE = "action_type";
    public const string ACTIVATION_DATE = "activation_date";
    /// <summary>
    /// MIN_TOURS is static readonly rather than const. It is set once when the class is initialised
    /// and cannot be reassigned afterwards, and callers read it from this assembly at run time
    /// instead of holding a copy. That also keeps it out of switch case labels and attribute
    /// arguments, which require a compile-time constant.
    /// </summary>
    public static readonly string MIN_TOURS = "min_tours";
    /// <summary>
    /// MAX_TOURS is declared the same way as MIN_TOURS, so the two behave alike: both are fixed
    /// after class initialisation and read at run time rather than copied into callers.
    /// </summary>
    public static readonly string MAX_TOURS = "max_tours";
    public const string ACCOUNT_NUMBER = "account_number";
    public const string ADDITIONAL_GEOJSON = "additional_geojson";
    public const string ADDRESS = "address";
    public const string ADDRESS_ID = "address_id";
    /// <summary>
    /// ATTRIBUTE holds the same string as SYSTEM_ATTRIBUTE further down, so both members produce
    /// identical column text. Editing one of them leaves the other unchanged, and code built from
    /// the two would then name different columns.
    /// </summary>
    public const string ATTRIBUTE = "attribute";
    public const string ADDRESS_TO_COLLECTION_POINT = "address_to_collection_point";
    public const string ADDRESS_TO_RESIDENTIAL_COLLECTION_POINT = "address_to_residential_collection_point";
    public const string ADDRESS_TO_CONTAINER_COLLECTION_POINT = "address_to_container_collection_point";
    public const string ALTERNATIVE_WEIGHT = "alternative_weight";
    public const string ALTERNATIVE_SERVICETIME = "alternative_servicetime";
    public const string AMOUNT = "amount";
    public const string AMOUNT_UNIT = "amount_unit";
    public const string ANGLE = "angle";
    public const string ANL_GLN = "anl_gln";
    public const string AUTO_OPTIMIZATION_LOCKED = "auto_optimization_locked";
    public const string ALLOW_OVERLOAD = "allow_overload";
    public const string ALTITUDE = "altitude";
    /// <summary>
    /// The AVG_SPEED_ constants use eight suffixes: collection, connection, no_collection,
    /// transfer, approach, dump_driving, dump and return. The DISTANCE_ and DURATION_ groups
    /// further down share only six of them, all but no_collection and transfer. The three groups
    /// therefore line up one for one on those six suffixes only.
    /// </summary>
    public const string AVG_SPEED_COLLECTION = "avg_speed_collection";
    public const string AVG_SPEED_CONNECTION = "avg_speed_connection";
    public const string AVG_SPEED_NO_COLLECTION = "avg_speed_no_collection";
    public const string AVG_SPEED_TRANSFER = "avg_speed_transfer";
    public const string AVG_SPEED_APPROACH = "avg_speed_approach";
    public const string AVG_SPEED_DUMP_DRIVING = "avg_speed_dump_driving";
    public const string AVG_SPEED_DUMP = "avg_speed_dump";
    public const string AVG_SPEED_RETURN = "avg_speed_return";
    public const string ADDITIONAL_ADDRESSES = "additional_addresses";
    public const string ADDITIONAL_WORKTIME_DURATION= "additional_worktime_duration";
    public const string ADDITIONAL_WORKTIME_COMMENT = "additional_worktime_comment";
    public const string BENCHMARK_STATE = "benchmark_state";
    public const string BIN_VOLUME = "bin_volume";
    public const string BENCHMARK_ACCEPTED = "benchmark_accepted";
    public const string BEGIN = "begin";
    public const string BAG_VOLUME = "bag_volume";
    public const string BEGIN_NAME = "begin_name";
    public const string BENCHMARK_VALUES = "benchmark_values";
    public const string BEGIN_TIME = "begin_time";
    public const string BIN_GROUPS = "bin_groups";
    public const string USE_BAG_TYPE_KIND = "use_bag_type_kind";
    public const string USE_BIN_TYPE_KIND = "use_bin_type_kind";
    /// <summary>
    /// An ObsoleteAttribute that carries only a message makes the compiler emit a warning, not an
    /// error, wherever the member is referenced. Such code still builds unless the build treats
    /// warnings as errors. The member stays const, so its old string is still copied into callers,
    /// and any query built with it names the old column.
    /// </summary>
    [Obsolete("Replaced by break_duration1 in db196")]
    public const string BREAK_DURATION = "break_duration";
    /// <summary>
    /// BREAK_DURATION1 holds break_duration1, the string named in the obsolete message just above.
    /// BREAK_TIME1 below uses the same numbered naming.
    /// </summary>
    public const string BREAK_DURATION1 = "break_duration1";
    public const string BREAK_TIME1 = "break_time1";
    /// <summary>
    /// BRANCHES and the three numbered BRANCHES_ constants after it all carry warning-only obsolete
    /// attributes. BRANCH_ID below is a separate, unmarked string and is not an alias for any of
    /// them.
    /// </summary>
    [Obsolete("replaced by branches_1 in 1.190")]
    public const string BRANCHES = "branches";
    [Obsolete("replaced by table in db235")]
    public const string BRANCHES_1 = "branches_1";
    [Obsolete("replaced by table in db235")]
    public const string BRANCHES_2 = "branches_2";
    [Obsolete("replaced by table in db235")]
    public const string BRANCHES_3 = "branches_3";
    public const string BRANCH_ID = "branch_id";
    public const string BLOCK_TYPE = "block_type";
    public const string BUILDING = "building";
    public const string BIN_ID = "bin_id";
    public const string BIN_IDS = "bin_ids";
    public const string BIN_INFO = "bin_info";
    public const string BIN_TYPE_ID = "bin_type_id";
    public const string BOOKING_DATE = "booking_date";
    public const string BOOKING_TYPE = "booking_type";
    /// <summary>
    /// The obsolete message here names target_date, which is the value of TARGET_DATE further down,
    /// yet this member still yields bsi_divergent_start. DIVERGENT_START holds a third string,
    /// divergent_start. None of the three is an alias of another.
    /// </summary>
    [Obsolete("renamed to target_date in db324")]
    public const string BSI_DIVERGENT_START = "bsi_divergent_start";
    public const string BULKY_WASTE_ORDER_ITEM_ID = "bulky_waste_order_item_id";
    /// <summary>
    /// ZONE_ID and ZONE sit among the B entries, so the list is only loosely alphabetical. When
    /// checking whether a column name already exists, searching for the string value is more
    /// reliable than scanning by position.
    /// </summary>
    public const string ZONE_ID = "zone_id";
    public const string ZONE = "zone";
    public const string BIN_CHANGE_MANAGEMENT_ID = "bin_change_management_id";
    public const string BIN_CUSTOMER_ID = "bin_customer_id";
    public const string BIN_DEPOT_ID = "bin_depot_id";
    public const string BIN_SERVICE_INFO_ID = "bin_service_info_id";
    public const string CALCULATED_DISTANCE = "calculated_distance";
    public const string CALCULATED_DURATION = "calculated_duration";
    public const string CANNED_NET_AMOUNT = "canned_net_amount";
    public const string CANNED_QUANTITY = "canned_quantity";
    public const string CLEANING_EVENT_ID = "cleaning_event_id";
    public const string CONCLUSION = "conclusion";
    public const string CONSUMPTION_PER_100_KM = "consumption_per_100_km";
    public const string COMPLAINT_ID = "complaint_id";
    public const string COMPLAINT_CATEGORY_ID = "complaint_category_id";
    public const string COMPLAINT_TYPE_ID = "complaint_type_id";
    public const string COMPLAINT_RESULT_ID = "complaint_result_id";
    public const string COMPLETION_FLAGS = "completion_flags";
    public const string COMMUNITY_TARIFF_ID = "community_tariff_id";
    public const string CATEGORY = "category";
    public const string CITIES = "cities";
    public const string CITY_CODE = "city_code";
    public const string CHIPNUMBER = "chipnumber";
    public const string CHIPNUMBER_ALTERNATIVE = "chipnumber_alternative";
    /// <summary>
    /// This attribute only warns, so code that still uses SWAP_CHIPNUMBER compiles. Whether a query
    /// built with it succeeds depends on the schema it runs against. CHIPNUMBER and
    /// CHIPNUMBER_ALTERNATIVE above carry no attribute.
    /// </summary>
    [Obsolete("column was dropped in database update 303")]
    public const string SWAP_CHIPNUMBER = "swap_chipnumber";
    public const string COLLECTION_AREA_DEFINITION = "collection_area_definition";
    public const string COLLECTION_WEEKS_PER_YEAR = "collection_weeks_per_year";
    public const string COLLECTIONS_PER_YEAR = "collections_per_year";
    public const string COLLECTIONPOINT_TYPE = "collectionpoint_type";
    public const string COLLECTIONPOINT_ID = "collectionpoint_id";
    public const string CHAMBER1 = "chamber1";
    public const string CHAMBER2 = "chamber2";
    public const string CHARGE_ID = "charge_id";
    public const string CHARGED = "charged";
    public const string CHASSIS_NUMBER = "chassis_number";
    public const string CONSUMPTION = "consumption";
    public const string CREATION_DATE = "creation_date";
    public const string COLOR = "color";
    public const string COLOR_CODE = "color_code";
    public const string CODE = "code";
    public const string COMMENT = "comment";
    public const string COMPANY = "company";
    public const string CONCURRENT_USAGE = "concurrent_usage";
    public const string COORDINATES = "coordinates";
    public const string COUNTRY = "country";
    public const string COLLECTION_SIDE = "collection_side";
    public const string CONTACT = "contact";
    public const string CONTENTS = "contents";
    public const string CONSTRUCTION_TYPE = "construction_type";
    public const string CITY = "city";
    public const string CLUSTER_ID = "cluster_id";
    public const string CLUSTERSET_ID = "clusterset_id";
    public const string RATING = "rating";
    public const string COST_CENTER = "cost_center";
    public const string COST_TYPE = "cost_type";
    public const string COST_LOCATION = "cost_location";
    public const string COST_PAYER = "cost_payer";
    public const string COST_PROCESS = "cost_process";
    public const string COSTS = "costs";
    /// <summary>
    /// The driver and loader per-hour constants here are the ones that the obsolete messages of
    /// COSTS_ONE_LOADER and COSTS_TWO_LOADERS point to: the driver rate for the first and the
    /// loader rate for the second. The two obsolete members still yield their own strings.
    /// </summary>
    public const string COSTS_VEHICLE_PER_HOUR = "costs_vehicle_per_hour";
    public const string COSTS_DRIVER_PER_HOUR = "costs_driver_per_hour";
    public const string COSTS_LOADER_PER_HOUR = "costs_loader_per_hour";
    [Obsolete("Replaced by COSTS_DRIVER_PER_HOUR in 1.190")]
    public const string COSTS_ONE_LOADER = "costs_one_loader";
    [Obsolete("Replaced by COSTS_LOADER_PER_HOUR in 1.190")]
    public const string COSTS_TWO_LOADERS = "costs_two_loaders";
    public const string COUNT = "count";
    public const string CONGESTION_FACTOR = "congestion_factor";
    public const string CONNECTIONS_OVERHEAD = "connections_overhead";
    public const string CO = "co";
    public const string COMPENSATE_OVERTIME = "compensate_overtime";
    public const string CREATED = "created";
    public const string COLLECTION_EVENT_ID = "collection_event_id";
    public const string COLLECTION_TARIFF_ID = "collection_tariff_id";
    public const string COLLECTIONTIME = "collectiontime";
    public const string COLLECTIONVAT_ID = "collectionvat_id";
    public const string CONTAINER_TYPE_ID = "container_type_id";
    public const string CONTAINER_TYPE_KIND = "container_type_kind";
    public const string CONTAINER_DEPOT_ID = "container_depot_id";
    public const string CONTAMINATION_SCORE = "contamination_score";
    public const string CONTAMINATION_SCORE_TIME = "contamination_score_time";
    public const string CREATED_BY = "created_by";
    public const string CREATED_DATE = "created_date";
    public const string CUSTOMER_ID = "customer_id";
    public const string CUSTOMER = "customer";
    public const string CUSTOMER_LOCATION_ID = "customer_location_id";
    public const string CUSTOMER_PRICE = "customer_price";
    public const string CONTAINER_KIND = "container_kind";
    public const string CONTAINER_ID = "container_id";
    public const string CONTAINER_COMPATIBILITY_CLASS_ID = "container_compatibility_class_id";
    public const string CONSUMPTION_PER_HOUR = "consumption_per_hour";
    public const string CONSUMPTION_VALUE = "consumption_value";
    /// <summary>
    /// The message on this attribute names container_slot_id, the value of CONTAINER_SLOT_ID on the
    /// next line. The obsolete member itself still yields container_slot_group_id, so code gets the
    /// other string only by switching to the other member.
    /// </summary>
    [Obsolete("Wurde in DB Update 166 in container_slot_id umbenannt")]
    public const string CONTAINER_SLOT_GROUP_ID = "container_slot_group_id";
    public const string CONTAINER_SLOT_ID = "container_slot_id";
    public const string CAN_ONLY_BE_STACKED_ON_TOP = "can_only_be_stacked_on_top";
    public const string COMMUNITY_ID = "community_id";
    public const string CONTRACT_TYPE_ID = "contract_type_id";
    public const string CURRENT_DEPOT_ID = "current_depot_id";
    public const string CURRENT_COLLECTIONPOINT_ID = "current_collectionpoint_id";
    /// <summary>
    /// The DATA_CREATOR_ constants end in gln, std_gln and anl_gln. These are the same three
    /// suffixes used by the plain GLN, STD_GLN and ANL_GLN constants and by the HAND_OVER_ and
    /// TAKE_OVER_ groups.
    /// </summary>
    public const string DATA_CREATOR_GLN = "data_creator_gln";
    public const string DATA_CREATOR_STD_GLN = "data_creator_std_gln";
    public const string DATA_CREATOR_ANL_GLN = "data_creator_anl_gln";
    public const string DAILY_WORKLOAD = "daily_workload";
    public const string DATE_OF_BIRTH = "date_of_birth";
    public const string DATE = "date";
    public const string DEFAULT_LARGE_VAT_VOLUME = "default_large_vat_volume";
    public const string DEFAULT_SMALL_VAT_VOLUME = "default_small_vat_volume";
    public const string DESCRIPTION = "description";
    public const string DESCRIPTION_APP = "description_app";
    public const string DURATION = "duration";
    public const string DEBITOR = "debitor";
    /// <summary>
    /// DELETED, DELETED_BY, DELETED_AT and IS_DELETED are four distinct strings. So are CREATED,
    /// CREATED_BY, CREATED_DATE and CREATION_DATE. None of them is a synonym of another, so the
    /// member used has to match the column the table actually has.
    /// </summary>
    public const string DELETED = "deleted";
    public const string DELETED_BY = "deleted_by";
    public const string DEMAND = "demand";
    public const string DEFAULT_BAG_VOLUME = "default_bag_volume";
    public const string DEFAULT_SMALL_VAT_LOADING_TIME = "default_small_vat_loading_time";
    public const string DEFAULT_LARGE_VAT_LOADING_TIME = "default_large_vat_loading_time";
    /// <summary>
    /// The default crew slots mirror the per-record ones. DEFAULT_DRIVER_ID and
    /// DEFAULT_CODRIVER1_ID to DEFAULT_CODRIVER4_ID are here, and DRIVER_ID and CODRIVER1_ID to
    /// CODRIVER4_ID follow below. Each value puts the digit before _id, and both sets have four
    /// co-driver slots.
    /// </summary>
    public const string DEFAULT_DRIVER_ID = "default_driver_id";
    public const string DEFAULT_CODRIVER1_ID = "default_codriver1_id";
    public const string DEFAULT_CODRIVER2_ID = "default_codriver2_id";
    public const string DEFAULT_CODRIVER3_ID = "default_codriver3_id";
    public const string DEFAULT_CODRIVER4_ID = "default_codriver4_id";
    public const string DEFAULT_COLLECTION_TARIFF_ID = "default_collection_tariff_id";
    public const string DRIVER_ID = "driver_id";
    public const string CODRIVER1_ID = "codriver1_id";
    public const string CODRIVER2_ID = "codriver2_id";
    public const string CODRIVER3_ID = "codriver3_id";
    public const string CODRIVER4_ID = "codriver4_id";
    /// <summary>
    /// Vehicle slots follow the same pattern with three entries: DEFAULT_VEHICLE_ID,
    /// DEFAULT_VEHICLE2_ID and DEFAULT_VEHICLE3_ID here, and VEHICLE_ID, VEHICLE2_ID and
    /// VEHICLE3_ID further down. The first slot carries no digit, so the strings run vehicle_id,
    /// vehicle2_id, vehicle3_id rather than starting at 1.
    /// </summary>
    public const string DEFAULT_VEHICLE_ID = "default_vehicle_id";
    public const string DEFAULT_VEHICLE2_ID = "default_vehicle2_id";
    public const string DEFAULT_VEHICLE3_ID = "default_vehicle3_id";
    public const string DEFAULT_START_ID = "default_start_id";
    public const string DEFAULT_END_ID = "default_end_id";
    public const string DEFAULT_DUMP_ID = "default_dump_id";
    public const string DELETED_AT = "deleted_at";
    /// <summary>
    /// The DESTINATION_ constants cover facility, community, waste contractor and location ids. The
    /// SOURCE_ constants further down cover only community, waste contractor and location, so only
    /// the destination side has a facility id string.
    /// </summary>
    public const string DESTINATION_FACILITY_ID = "destination_facility_id";
    public const string DESTINATION_COMMUNITY_ID = "destination_community_id";
    public const string DESTINATION_WASTE_CONTRACTOR_ID = "destination_waste_contractor_id";
    public const string DESTINATION_LOCATION_ID = "destination_location_id";
    public const string DEVICE_ID = "device_id";
    public const string DUMP_AT_END = "dump_at_end";
    public const string DUMP_NAME = "dump_name";
    public const string DUMP_ZONE = "dump_zone";
    public const string DUMP_DURATION = "dump_duration";
    public const string DEFAULT_TRASH_PER_PERSON = "default_trash_per_person";
    public const string DENSITY_COMPRESSED = "density_compressed";
    public const string DENSITY_UNCOMPRESSED = "density_uncompressed";
    public const string DUE_DATE = "due_date";
    public const string DISTRICT = "district";
    public const string DUMP_AMOUNT = "dump_amount";
    public const string DUMP_LOCATION_ID = "dump_location_id";
    public const string DEFAULT_FILL_LEVEL = "default_fill_level";
    public const string DEFAULT_INHABITANTS_PER_ADDRESS = "default_inhabitants_per_address";
    public const string DRIVERS_VALID = "drivers_valid";
    public const string DRIVER_FEEDBACK = "driver_feedback";
    public const string DRIVER_NOTIFICATION_ID = "driver_notification_id";
    public const string DEFAULT_BIN_TYPE_ID = "default_bin_type_id";
    public const string DISTANCE_APPROACH = "distance_approach";
    /// <summary>
    /// Unlike the other DISTANCE_ constants, DISTANCE_BUSINESS_ACTOR has a value ending in _id. The
    /// column text is therefore distance_business_actor_id, even though the member name leaves that
    /// part off.
    /// </summary>
    public const string DISTANCE_BUSINESS_ACTOR = "distance_business_actor_id";
    public const string DISTANCE_COLLECTION = "distance_collection";
    public const string DISTANCE_CONNECTION = "distance_connection";
    public const string DISTANCE_DUMP_DRIVING = "distance_dump_driving";
    public const string DISTANCE_DUMP = "distance_dump";
    public const string DISTANCE_RETURN = "distance_return";
    public const string DIVERGENT_START = "divergent_start";
    /// <summary>
    /// Apart from DISTANCE_BUSINESS_ACTOR, the DURATION_ group pairs one for one with the DISTANCE_
    /// group just above on approach, collection, connection, dump_driving, dump and return.
    /// NO_COLLECTION_LENGTH and NO_COLLECTION_DURATION put the no_collection part first instead of
    /// using these prefixes.
    /// </summary>
    public const string DURATION_APPROACH = "duration_approach";
    public const string DURATION_COLLECTION = "duration_collection";
    public const string DURATION_CONNECTION = "duration_connection";
    public const string DURATION_DUMP_DRIVING = "duration_dump_driving";
    public const string DURATION_DUMP = "duration_dump";
    public const string DURATION_RETURN = "duration_return";
    public const string EFFECTIVE_DATE = "effective_date";
    public const string EDIT_STATE = "edit_state";
    public const string EMPTY_COUNT = "empty_count";
    public const string EMAIL = "email";
    public const string EMAIL_FLAGS = "email_flags";
    public const string EMAIL_SENT = "email_sent";
    /// <summary>
    /// END holds end, which is a reserved word in standard SQL. SQL text that writes this column
    /// name directly may need it quoted as an identifier, depending on the database.
    /// </summary>
    public const string END = "end";
    public const string END_ID = "end_id";
    public const string EMPTYWEIGHT = "emptyweight";
    public const string EUROCLASS = "euroclass";
    public const string END_NAME = "end_name";
    public const string END_OF_TOUR_MESSAGE = "end_of_tour_message";
    public const string EXECUTION_STATE = "execution_state";
    public const string EXECUTION_DATE = "execution_date";
    public const string EXECUTION_POSITION = "execution_position";
    public const string EXECUTION_BEGIN = "execution_begin";
    public const string EXECUTION_END = "execution_end";
    public const string EXECUTION_VEHICLE_ID = "execution_vehicle_id";
    public const string END_TIME = "end_time";
    public const string EMPLOYMENT = "employment";
    public const string EMPLOYEE_ID = "employee_id";
    public const string EVENT = "event";
    public const string EXCEPTION_DATE = "exception_date";
    public const string EXTERNAL_ID = "external_id";
    public const string EXTERNAL_NAME = "external_name";
    public const string EXTERNAL_NUMBER = "external_number";
    public const string EXTERNAL_ID_SRC_DATASET = "external_id_src_dataset";
    public const string EXTERNAL_ID_COLLECTIONPOINT = "external_id_collectionpoint";
    public const string EXTERNAL_SYSTEMS = "external_systems";
    /// <summary>
    /// The obsolete member keeps its string, external_id_collectionvat. EXTERNAL_ID_BIN on the next
    /// line holds external_id_bin, and as far as this code is concerned the two strings are
    /// unrelated.
    /// </summary>
    [Obsolete("Was renamed db247")]
    public const string EXTERNAL_ID_COLLECTIONVAT = "external_id_collectionvat";
    public const string EXTERNAL_ID_BIN = "external_id_bin";
    public const string EXTERNAL_GROUPNAME = "external_groupname";
    public const string EXTERNAL_CATEGORY = "external_category";
    public const string EMPLOYEES_AVAILABLE = "employees_available";
    public const string EMPLOYEES_USED_MULTIPLY = "employees_used_multiply";
    public const string EXPECTED_TOUR_COUNT = "expected_tour_count";
    public const string ENTRY_DATE = "entry_date";
    public const string ERROR = "error";
    public const string EXPECTED_DUMP_LOCATION_COUNT = "expected_dump_location_count";
    public const string EXECUTION_VOLUME = "execution_volume";
    public const string EXECUTOR = "executor";
    public const string FACILITY_NUMBER = "facility_number";
    public const string FACILITY_ID = "facility_id";
    public const string FEEDBACK = "feedback";
    public const string FEEDBACK_CHIPNUMBER = "feedback_chipnumber";
    public const string FIELD_NAME = "field_name";
    public const string FILL_LEVEL = "fill_level";
    public const string FILENAME = "filename";
    /// <summary>
    /// FILEPATH holds file_path, with an underscore, whereas FILENAME holds filename without one.
    /// The member names therefore do not predict the separator, and ORIGINAL_FILE_NAME further down
    /// also uses underscores.
    /// </summary>
    public const string FILEPATH = "file_path";
    public const string FRACTION_ID = "fraction_id";
    public const string FRACTION = "fraction";
    public const string FAX = "fax";
    /// <summary>
    /// The FIRST_FRACTION_ and SECOND_FRACTION_ constants form parallel sets. They cover small and
    /// large vat use, small and large vat loading times, default vat volume and loading time, small
    /// and large vat volumes, the fill level threshold, the two large vat thresholds, the weight
    /// calculation type and values. FIRST_FRACTION_ALTERNATIVE_DENSITY_COMPRESSED is the one entry
    /// whose suffix has no SECOND_FRACTION_ twin.
    /// </summary>
    public const string FIRST_FRACTION_USE_SMALL_VATS = "first_fraction_use_small_vats";
    public const string FIRST_FRACTION_USE_LARGE_VATS = "first_fraction_use_large_vats";
    public const string FIRST_FRACTION_SMALL_VAT_LOADING_TIME = "first_fraction_small_vat_loading_time";
    public const string FIRST_FRACTION_LARGE_VAT_LOADING_TIME = "first_fraction_large_vat_loading_time";
    public const string FIRST_FRACTION_DEFAULT_VAT_VOLUME = "first_fraction_default_vat_volume";
    public const string FIRST_FRACTION_DEFAULT_VAT_LOADING_TIME = "first_fraction_default_vat_loading_time";
    /// <summary>
    /// This alternative density sits beside DENSITY_COMPRESSED and DENSITY_UNCOMPRESSED above. Only
    /// a compressed variant exists with a fraction prefix.
    /// </summary>
    public const string FIRST_FRACTION_ALTERNATIVE_DENSITY_COMPRESSED = "first_fraction_alternative_density_compressed";
    public const string FIRST_VAT_PLACEMENT = "first_vat_placement";
    public const string FILL_LEVEL_EXPOSE_THRESHOLD = "fill_level_expose_threshold";
    public const string FIRST_FRACTION_FILL_LEVEL_EXPOSE_THRESHOLD = "first_fraction_fill_level_expose_threshold";
    public const string FACTOR_MAX_SPEED_COLLECTION = "factor_max_speed_collection";
    public const string FACTOR_MAX_SPEED_NO_COLLECTION = "factor_max_speed_no_collection";
    public const string FIRST_FRACTION_LARGE_VAT_VOLUME_THRESHOLD = "first_fraction_large_vat_volume_threshold";
    public const string FIRST_FRACTION_LARGE_VAT_INHABITANTS_THRESHOLD = "first_fraction_large_vat_inhabitants_threshold";
    public const string FILTER = "filter";
    public const string FIRSTNAME = "firstname";
    /// <summary>
    /// The plain FIRST_FRACTION_WEIGHT and its _1 to _3 variants all carry the same warning-only
    /// attribute, as do the four SECOND_FRACTION_WEIGHT constants later on.
    /// FIRST_FRACTION_WEIGHT_CALCULATION_TYPE below is unmarked and remains an ordinary constant.
    /// </summary>
    [Obsolete("Has been removed in DB256 for meta-data cleanup")]
    public const string FIRST_FRACTION_WEIGHT = "first_fraction_weight";
    [Obsolete("Has been removed in DB256 for meta-data cleanup")]
    public const string FIRST_FRACTION_WEIGHT_1 = "first_fraction_weight_1";
    [Obsolete("Has been removed in DB256 for meta-data cleanup")]
    public const string FIRST_FRACTION_WEIGHT_2 = "first_fraction_weight_2";
    [Obsolete("Has been removed in DB256 for meta-data cleanup")]
    public const string FIRST_FRACTION_WEIGHT_3 = "first_fraction_weight_3";
    public const string FIRST_WEEK = "first_week";
    public const string FIRST_FRACTION_WEIGHT_CALCULATION_TYPE = "first_fraction_weight_calculation_type";
    public const string FIRST_FRACTION_SMALL_VAT_VOLUME = "first_fraction_small_vat_volume";
    public const string FIRST_FRACTION_LARGE_VAT_VOLUME = "first_fraction_large_vat_volume";
    public const string FIRST_FRACTION_VALUES = "first_fraction_values";
    public const string FIRST_REGISTRATION = "first_registration";
    public const string FORCED_RHYTHM = "forced_rhythm";
    public const string FROM_DATE = "from_date";
    public const string FILL_LEVEL_LAST_CHANGE = "fill_level_last_change";
    public const string FILL_LEVEL_MAX_SENSOR_VALUE = "fill_level_max_sensor_value";
    public const string FEEDBACK_TYPE = "feedback_type";
    public const string FOLLOW_UP_CLUSTER_ID = "follow_up_cluster_id";
    public const string GARBAGE_CALCULATION = "garbage_calculation";
    public const string GENERAL_SPECIFICATION = "general_specification";
    public const string GLN = "gln";
    /// <summary>
    /// GRAPH_NAME and GRAPHNAME differ only by the underscore, in the member and in the value:
    /// graph_name versus graphname. They therefore address different columns, and the same holds
    /// for GROUPNAME and GROUP_NAME just below.
    /// </summary>
    public const string GRAPH_NAME = "graph_name";
    public const string GRAPHNAME = "graphname";
    public const string GROUPNAME = "groupname";
    public const string GROUP_ID = "group_id";
    public const string GROUP_KEY = "group_key";
    public const string GROUP_NAME = "group_name";
    public const string GUID = "guid";
    public const string GENERATOR_WEEKDAY = "generator_weekday";
    public const string GENERATOR_START = "generator_start";
    public const string GENERATOR_END = "generator_end";
    public const string GENERATOR_INTERVAL = "generator_interval";
    public const string GENERATE_ROUTE_TO_NAVIGATE = "generate_route_to_navigate";
    public const string GLOBAL_LOCATION_NUMBER = "global_location_number";
    /// <summary>
    /// The value of GTIN is a longer string than the member name. Searching SQL or schema text for
    /// the member name will not find this column.
    /// </summary>
    public const string GTIN = "global_trade_item_number";
    public const string HOUSENUMBER = "housenumber";
    public const string HEADING = "heading";
    public const string HEIGHT = "height";
    public const string HARDWARE_KEY = "hardware_key";
    public const string HAS_DIVIDED_COLLECTOR = "has_divided_collector";
    public const string HANDLED_DATE = "handled_date";
    public const string HAS_PARKING_LOT = "has_parking_lot";
    public const string HOME_LOCATION_ID = "home_location_id";
    public const string HARD_CATEGORY_FILTER = "hard_category_filter";
    /// <summary>
    /// HAS_DRIVING_LICENSE is the only static readonly member apart from MIN_TOURS and MAX_TOURS.
    /// Like them it is read at run time and cannot be a switch case label or attribute argument,
    /// while its neighbours are const.
    /// </summary>
    public static readonly string HAS_DRIVING_LICENSE = "has_driving_license";
    public const string HOLIDAY_ENTITLEMENT = "holiday_entitlement";
    public const string HOLIDAY_TOUR = "holiday_tour";
    /// <summary>
    /// The HAND_OVER_ and TAKE_OVER_ constants mirror each other suffix for suffix. Both have id,
    /// person_id, community_id, waste_contractor_id, facility_id and location_id, an obsolete
    /// installation_id, and gln, std_gln and anl_gln, so every hand-over column has a take-over
    /// counterpart.
    /// </summary>
    public const string HAND_OVER_ID = "hand_over_id";
    public const string HAND_OVER_PERSON_ID = "hand_over_person_id";
    public const string HAND_OVER_COMMUNITY_ID = "hand_over_community_id";
    public const string HAND_OVER_WASTE_CONTRACTOR_ID = "hand_over_waste_contractor_id";
    public const string HAND_OVER_FACILITY_ID = "hand_over_facility_id";
    public const string HAND_OVER_LOCATION_ID = "hand_over_location_id";
    /// <summary>
    /// The facility member in this group is HAND_OVER_FACILITY_ID above. HAND_OVER_INSTALLATION_ID
    /// stays in place with its own string and only triggers a compiler warning where it is used.
    /// </summary>
    [Obsolete("HAND_OVER_FACILIY_ID verwenden")]
    public const string HAND_OVER_INSTALLATION_ID = "hand_over_installation_id";
    public const string HAND_OVER_GLN = "hand_over_gln";
    public const string HAND_OVER_STD_GLN = "hand_over_std_gln";
    public const string HAND_OVER_ANL_GLN = "hand_over_anl_gln";
    /// <summary>
    /// ID holds the bare id column name. Two conventions appear below. ID_ constants have values
    /// that start with id_, such as id_tour and id_vehicle, and _ID constants have values that end
    /// in _id, such as tour_id and vehicle_id. Such pairs are different strings, not aliases, so
    /// the member chosen must match the table being addressed.
    /// </summary>
    public const string ID = "id";
    public const string ID_ROADNETWORK = "id_roadnetwork";
    public const string ID_COLLECTIONPOINT_TYPE = "id_collectionpoint_type";
    public const string ID_CLUSTER = "id_cluster";
    public const string ID_ARC = "id_arc";
    public const string ID_ROUTE = "id_route";
    public const string ID_REVERSE = "id_reverse";
    public const string ID_DUMP = "id_dump";
    public const string ID_NODE_START = "id_node_start";
    public const string ID_NODE_END = "id_node_end";
    public const string ID_VEHICLE_COST = "id_vehicle_cost";
    public const string ID_SIMULATION = "id_simulation";
    public const string ID_ACCOUNT = "id_account";
    public const string ID_CLUSTERSET = "id_clusterset";
    public const string ID_REGION = "id_region";
    public const string ID_REFERENCE = "id_reference";
    public const string ID_SOFTWARE = "id_software";
    public const string ID_TOUR = "id_tour";
    public const string ID_HOLIDAY = "id_holiday";
    public const string ID_VEHICLE = "id_vehicle";
    public const string ID_DRIVER = "id_driver";
    public const string ID_EMPLOYEE = "id_employee";
    public const string ID_EXECUTION_VEHICLE = "id_execution_vehicle";
    public const string ID_COLLECTIONPOINT = "id_collectionpoint";
    /// <summary>
    /// Only ID_COLLECTIONVAT carries the attribute at this point. ID_COLLECTIONVATDEPOT two lines
    /// below is unmarked, so using it raises no warning, whereas the old and new collectionvatdepot
    /// constants further down are marked.
    /// </summary>
    [Obsolete("Renamed in db247")]
    public const string ID_COLLECTIONVAT = "id_collectionvat";
    public const string ID_COLLECTIONVATDEPOT = "id_collectionvatdepot";
    public const string ID_TRACKING = "id_tracking";
    public const string ID_LOCATION = "id_location";
    public const string ID_FIRST_FRACTION = "id_first_fraction";
    public const string ID_SECOND_FRACTION = "id_second_fraction";
    public const string ID_PORT = "id_port";
    public const string ID_BEGIN = "id_begin";
    public const string ID_END = "id_end";
    public const string ID_WAYPOINT = "id_waypoint";
    public const string ID_NODE = "id_node";
    public const string ID_CUSTOMER = "id_customer";
    public const string ID_DISPOSER = "id_disposer";
    /// <summary>
    /// From here on, the obsolete id_old_, id_new_ and id_movement members each sit directly before
    /// an unmarked member in the trailing _id form: OLD_COLLECTIONPOINT_ID, NEW_COLLECTIONPOINT_ID,
    /// OLD_BIN_DEPOT_ID, NEW_BIN_DEPOT_ID and MOVEMENT_ID. The obsolete ones keep their own
    /// strings, so switching member changes the column text a query uses.
    /// </summary>
    [Obsolete("Renamed in db247")]
    public const string ID_OLD_COLLECTIONPOINT = "id_old_collectionpoint";
    public const string OLD_COLLECTIONPOINT_ID = "old_collectionpoint_id";
    [Obsolete("Renamd in db247")]
    public const string ID_NEW_COLLECTIONPOINT = "id_new_collectionpoint";
    public const string NEW_COLLECTIONPOINT_ID = "new_collectionpoint_id";
    /// <summary>
    /// For the collectionvatdepot pair, the following members change wording as well as form, to
    /// old_bin_depot_id and new_bin_depot_id. A text search for collectionvatdepot therefore finds
    /// only the obsolete names and ID_COLLECTIONVATDEPOT.
    /// </summary>
    [Obsolete("Removed in db247")]
    public const string ID_OLD_COLLECTIONVATDEPOT = "id_old_collectionvatdepot";
    public const string OLD_BIN_DEPOT_ID = "old_bin_depot_id";
    [Obsolete("Removed in db247")]
    public const string ID_NEW_COLLECTIONVATDEPOT = "id_new_collectionvatdepot";
    public const string NEW_BIN_DEPOT_ID = "new_bin_depot_id";
    public const string ID_FRACTION = "id_fraction";
    public const string ID_ARC_OUT = "id_arc_out";
    public const string ID_SCENARIO = "id_scenario";
    public const string ID_LINK = "id_link";
    [Obsolete("renamd in db247")]
    public const string ID_MOVEMENT = "id_movement";
    public const string MOVEMENT_ID = "movement_id";
    public const string ID_MISSION_LIST = "id_mission_list";
    public const string ID_BENCHMARK_TEMPLATE = "id_benchmark_template";
    public const string ID_DEVICE = "id_device";
    public const string ID_SIMULATION_ITEM = "id_simulation_item";
    public const string ID_POINTROUTE = "id_pointroute";
    public const string ID_PRP = "id_prp";
    public const string ID_CP = "id_cp";
    public const string ID_TYPE = "id_type";
    public const string ID_HOUSE_MANAGEMENT = "id_house_management";
    public const string ID_TARIFF = "id_tariff";
    public const string ID_SERVICE = "id_service";
    public const string ID_DUMPLOCATION = "id_dumplocation";
    public const string ID_CONDITION = "id_condition";
    public const string ID_RULE = "id_rule";
    public const string ID_VALUE = "id_value";
    public const string ID_DRIVER_NOTIFICATION = "id_driver_notification";
    public const string ID_STAFF_DROP_OFF_LOCATION = "id_staff_drop_off_location";
    public const string IS_BASIC_CHARGE = "is_basic_charge";
    public const string IS_BIN_EMPTIED = "is_bin_emptied";
    public const string IS_COMPLETE = "is_complete";
    public const string IS_INACTIVE = "is_inactive";
    public const string IGNORE_FOR_STAFF_PLANNING = "ignore_for_staff_planning";
    public const string IGNORE_FOR_SYNCHRONISATION = "ignore_for_synchronisation";
    public const string IMAGE = "image";
    public const string IMAGE_ID = "image_id";
    public const string ICON = "icon";
    public const string IGNORE_WASTEFLOW = "ignore_wasteflow";
    public const string IS_IGNORED = "is_ignored";
    public const string IS_IMPORTANT = "is_important";
    public const string INHABITANTS = "inhabitants";
    public const string IMEI = "imei";
    [Obsolete("Removed in 248")]
    public const string WEEK_PARITY = "week_parity";
    public const string IS_ACTIVE = "is_active";
    public const string IS_ADDITIONAL = "is_additional";
    public const string IS_POSITIVE = "is_positive";
    public const string IS_DISABLED = "is_disabled";
    public const string IS_DUMP = "is_dump";
    public const string IS_BACKWARDS = "is_backwards";
    public const string IS_BACKWARDS_PREFERRED = "is_backwards_preferred";
    public const string IS_CANCELLED = "is_cancelled";
    public const string IS_ONEWAY = "is_oneway";
    public const string IS_POPUP = "is_popup";
    public const string IS_DELETED = "is_deleted";
    public const string IS_DEFECT = "is_defect";
    public const string IS_ENABLED = "is_enabled";
    public const string IS_INVALID = "is_invalid";
    public const string IS_SYNCHRONIZED = "is_synchronized";
    public const string INDUSTRY_BRANCH = "industry_branch";
    public const string INDUSTRY_BRANCH_ID = "industry_branch_id";
    /// <summary>
    /// IS_DEPOT is still a const string despite its attribute. Other depot-related names, such as
    /// BIN_DEPOT_ID, CONTAINER_DEPOT_ID and CURRENT_DEPOT_ID, are separate unmarked constants.
    /// </summary>
    [Obsolete("This column has been removed in version 128")]
    public const string IS_DEPOT = "is_depot";
    public const string IS_PREFERRED = "is_preferred";
    public const string IS_BAG_COLLECTION = "is_bag_collection";
    public const string IS_SELF_SERVICE = "is_self_service";
    public const string IS_LOCKABLE = "is_lockable";
    public const string IS_ARCHIVED = "is_archived";
    public const string IGNORE_MAX_WEIGHT = "ignore_max_weight";
    public const string IMPLEMENTATION = "implementation";
    public const string INTERSECTION_INNER_RADIUS = "intersection_inner_radius";
    public const string INTERSECTION_OUTER_RADIUS = "intersection_outer_radius";
    public const string INHABITANTS2 = "inhabitants2";
    /// <summary>
    /// Several obsolete messages in this class, this one among them, are written in German. The
    /// compiler repeats the message text unchanged in its warning, so a search of build output for
    /// English words will not bring these up.
    /// </summary>
    [Obsolete("Wurde in Db249 entfernt")]
    public const string IS_FAVOURITE = "is_favourite";
    public const string IS_EXPORTED = "is_exported";
    public const string IS_BLACKLISTED = "is_blacklisted";
    public const string INVOICEABLE = "invoiceable";
    public const string INVOICE_PLANNED_DATE = "invoice_planned_date";
    public const string INVOICE_ADDRESS = "invoice_address";
    public const string INVOICE_STREET = "invoice_street";
    public const string INVOICE_HOUSENUMBER = "invoice_housenumber";
    public const string INVOICE_TOPNUMBER = "invoice_topnumber";
    public const string INVOICE_TYPE = "invoice_type";
    public const string INVOICE_ZIPCODE = "invoice_zipcode";
    public const string INVOICE_CITY = "invoice_city";
    public const string INVOICE_COUNTRY = "invoice_country";
    public const string INVOICE_EMAIL = "invoice_email";
    public const string INVOICE_PHONE_NUMBER = "invoice_phone_number";
    public const string INVOICE_STATUS = "invoice_status";
    public const string INVOICE_EXTERNAL_ID = "invoice_external_id";
    public const string IS_LOCKED = "is_locked";
    public const string IS_TEMPLATE = "is_template";
    public const string IS_PAUSE = "is_pause";
    public const string IS_CODRIVER_DROPOFF = "is_codriver_dropoff";
    public const string IS_FLASH_LIGHTNING_SPEED_MODE_ON = "is_flash_lightning_speed_mode_on";
    public const string JOB = "job";
    public const string KEYCARD_CODE = "keycard_code";
    public const string KEYCARD_ID = "keycard_id";
    public const string KIND = "kind";
    public const string LENGTH = "length";
    /// <summary>
    /// LAST_CHANGE_BY and LAST_CHANGE_USERACCOUNT are different strings, and USERACCOUNT further
    /// down is a third. Nothing in this class says which of them a given table uses.
    /// </summary>
    public const string LAST_CHANGE = "last_change";
    public const string LAST_CHANGE_BY = "last_change_by";
    public const string LAST_CHANGE_USERACCOUNT = "last_change_useraccount";
    public const string LAST_VAT_CHANGE = "last_vat_change";
    public const string LAST_MOVEMENT = "last_movement";
    public const string LASTNAME = "lastname";
    public const string LAST_WEEK = "last_week";
    public const string LATITUDE = "latitude";
    public const string LARGE_VAT_INHABITANTS_THRESHOLD = "large_vat_inhabitants_threshold";
    public const string LARGE_VAT_VOLUME_THRESHOLD = "large_vat_volume_threshold";
    public const string LICENSE_KEY = "license_key";
    public const string LOCAL_BIN_ID = "local_bin_id";
    public const string LOCAL_BIN_NAME = "local_bin_name";
    public const string LOCAL_COLLECTIONPOINT_ID = "local_collectionpoint_id";
    public const string LONGITUDE = "longitude";
    /// <summary>
    /// LOADERS and NR_OF_LOADERS further down are distinct strings, as are LOADING_TIME and the
    /// vat-specific loading time constants. Each member names exactly one column text.
    /// </summary>
    public const string LOADERS = "loaders";
    public const string LOADING_TIME = "loading_time";
    public const string LOADING_PERCENTAGE = "loading_percentage";
    public const string LOADED_COUNT = "loaded_count";
    public const string LOCATION_ID = "location_id";
    public const string LOCATION_INFORMATION = "location_information";
    public const string LIFTER = "lifter";
    public const string LIFTER_TYPE = "lifter_type";
    public const string LINKED_COLLECTION_TARIFF_ID = "linked_collection_tariff_id";
    public const string LEAVING_DATE = "leaving_date";
    public const string LOG = "log";
    public const string LOCK_REASON = "lock_reason";
    public const string LIFTER_PERFORMANCE_COLLECTION_TIME_FACTOR = "lifter_performance_collection_time_factor";
    public const string MAX_DRIVING_DURATION = "max_driving_duration";
    public const string MATERIAL = "material";
    public const string MIN_DISTANCE_OF_NODES = "min_distance_of_nodes";
    public const string MIN_DISTANCE_OF_COLLECTION_POINTS = "min_distance_of_collection_points";
    public const string MAX_DISTANCE_TO_START = "max_distance_to_start";
    public const string MAX_DISTANCE_TO_END = "max_distance_to_end";
    public const string MAX_DISTANCE_TO_DUMP = "max_distance_to_dump";
    public const string MAX_AXLE_WEIGHT = "max_axle_weight";
    public const string MILEAGE_IN_KM = "mileage_in_km";
    public const string MINIMUM_CONNECTION_LENGTH = "minimum_connection_length";
    public const string MAX_DISTANCE_SLAVE_TO_MASTER = "max_distance_slave_to_master";
    public const string MAXWEIGHT = "maxweight";
    public const string MAX_CHAMBER_USAGE = "max_chamber_usage";
    public const string MAX_CPU_TIME = "max_cpu_time";
    public const string MAX_KAPPA = "max_kappa";
    public const string MAX_ROUTE_DURATION = "max_route_duration";
    public const string MESSAGE = "message";
    public const string MOVEMENT_DATE = "movement_date";
    public const string META_TAG = "meta_tag";
    public const string META_VALUE = "meta_value";
    public const string MIN_FILL_LEVEL = "min_fill_level";
    public const string MIME_TYPE ="mime_type";
    public const string NAME = "name";
    public const string NET_LOAD = "net_load";
    public const string NO_EXPORT = "no_export";
    public const string NOT_PARTITION = "not_partition";
    public const string NR_OF_LOADERS = "nr_of_loaders";
    public const string NR_OF_AXLES = "nr_of_axles";
    public const string NO_COLLECTION_LENGTH = "no_collection_length";
    public const string NO_COLLECTION_DURATION = "no_collection_duration";
    public const string NUMBER = "number";
    public const string NOX = "nox";
    public const string NOTIFICATION_STATE = "notification_state";
    public const string NR_OF_STARTROUTES = "nr_of_startroutes";
    public const string OBJECT_MARKER_ID = "object_marker_id";
    /// <summary>
    /// The message here names owner_name, which is the value of OWNER_NAME right below. The
    /// obsolete member still yields ownername without the underscore, so the two members address
    /// different columns.
    /// </summary>
    [Obsolete("Wurde in Version 1.210.0 durch owner_name ersetzt")]
    public const string OWNERNAME = "ownername";
    public const string OWNER_NAME = "owner_name";
    public const string OWNER_NUMBER = "owner_number";
    public const string OWNER_PHONENUMBER = "owner_phonenumber";
    public const string OWNER_EMAIL = "owner_email";
    public const string ORIGINAL_PICKUP_DATE = "original_pickup_date";
    public const string ORIGINS = "origins";
    public const string OPENING_HOURS = "opening_hours";
    public const string ORDERS_ID = "orders_id";
    public const string ORDER_ITEM_ID = "order_item_id";
    public const string ORDER_ACTION_ID = "order_action_id";
    public const string OPT_STATE = "opt_state";
    public const string ORDER_PLANNING_ID = "order_planning_id";
    public const string ORDER_ID = "order_id";
    public const string ORDER_NUMBER = "order_number";
    public const string OPERATOR = "operator";
    public const string OPERATORS = "operators";
    public const string OPTIMIZATION_BEGIN_LATITUDE = "optimization_begin_latitude";
    public const string OPTIMIZATION_BEGIN_LONGITUDE = "optimization_begin_longitude";
    public const string ORIGINAL_FILE_NAME = "original_file_name";
    /// <summary>
    /// The member name ORIGINAL_FILZE_SIZE and its value original_file_size are spelled
    /// differently. Code must use the member name exactly as declared, while the database only ever
    /// sees the value.
    /// </summary>
    public const string ORIGINAL_FILZE_SIZE = "original_file_size";
    public const string PARENT_FRACTION_ID = "parent_fraction_id";
    public const string PARENT_ID = "parent_id";
    /// <summary>
    /// The PICKUP_POINT_ constants carry latitude, longitude, description, street, house number,
    /// zip code, city, external id and last change. The INVOICE_ group above shares street,
    /// housenumber, zipcode, city and external_id, and adds address, topnumber, country, email and
    /// phone number, but it has no coordinates.
    /// </summary>
    public const string PICKUP_POINT = "pickup_point";
    public const string PICKUP_POINT_LATITUDE = "pickup_point_latitude";
    public const string PICKUP_POINT_LONGITUDE = "pickup_point_longitude";
    public const string PICKUP_POINT_DESCRIPTION = "pickup_point_description";
    public const string PICKUP_POINT_STREET = "pickup_point_street";
    public const string PICKUP_POINT_HOUSENUMBER = "pickup_point_housenumber";
    public const string PICKUP_POINT_ZIPCODE = "pickup_point_zipcode";
    public const string PICKUP_POINT_CITY = "pickup_point_city";
    public const string PICKUP_POINT_EXTERNAL_ID = "pickup_point_external_id";
    public const string PICKUP_POINT_LAST_CHANGE = "pickup_point_last_change";
    public const string PICKUP_INFO = "pickup_info";
    public const string PLATE = "plate";
    public const string PARAMETERS = "parameters";
    public const string POINTS = "points";
    public const string POSITION = "position";
    public const string PASSWORD = "password";
    public const string PERCENTAGE = "percentage";
    public const string PM = "pm";
    public const string PHONE_NUMBER = "phone_number";
    public const string PLANNED_DATE = "planned_date";
    public const string PLANNED_VEHICLE_ID = "planned_vehicle_id";
    public const string PREFERRED_DATE = "preferred_date";
    public const string PREFERRED_DATE_FIXEDNESS = "preferred_date_fixedness";
    public const string PRICE_PER_TON = "price_per_ton";
    public const string PROCESSED_DATE = "processed_date";
    public const string PROCESSED_TOUR_ID = "processed_tour_id";
    public const string PROCESSED_VEHICLE_ID = "processed_vehicle_id";
    public const string PROCESSED_DEVICE_ID = "processed_device_id";
    public const string PROCESSED_LATITUDE = "processed_latitude";
    public const string PROCESSED_LONGITUDE = "processed_longitude";
    public const string PRODUCT_NAME = "product_name";
    public const string PRODUCT_NUMBER = "product_number";
    public const string PLANNED_DEVICE_ID = "planned_device_id";
    public const string PLANNED_TOUR_COUNT = "planned_tour_count";
    public const string PLANNED_TOUR_ID = "planned_tour_id";
    public const string PLANNED_DUMP_LOCATION_COUNT = "planned_dump_location_count";
    public const string PROCEDURE_TYPE = "procedure_type";
    public const string PROVISION_QUOTA = "provision_quota";
    public const string RASTER_SIZE = "raster_size";
    public const string RASTER_CENTER_LONGITUDE = "raster_center_longitude";
    public const string RASTER_CENTER_LATITUDE = "raster_center_latitude";
    public const string REASON = "reason";
    public const string REFERENCE_NUMBER = "reference_number";
    public const string RFID = "rfid";
    public const string RADIUS = "radius";
    public const string REGION = "region";
    public const string REGION_NUMBER = "region_number";
    public const string RECORDED = "recorded";
    public const string RHYTHM = "rhythm";
    public const string RELEASED = "released";
    public const string REMOTE_BIN_EXTERNAL_ID = "remote_bin_external_id";
    public const string REMOTE_COLLECTIONPOINT_EXTERNAL_ID = "remote_collectionpoint_external_id";
    public const string REPORTER_IDENTIFICATION = "reporter_identification";
    public const string REPORTING_INTERVAL = "reporting_interval";
    public const string ROUTING_STRATEGY = "routing_strategy";
    public const string REQUEST_VEHICLE_LIST = "request_vehicle_list";
    public const string REQUEST_TOUR_LIST = "request_tour_list";
    public const string REQUEST_POINTROUTE_LIST = "request_pointroute_list";
    public const string REQUEST_MISSION_LISTS = "request_mission_lists";
    public const string REPLACEMENT_DATE = "replacement_date";
    public const string RESPONSE_TO = "response_to";
    public const string REFRESH_TOUR_SEQUENCES = "refresh_tour_sequences";
    public const string ROUTE_STATUS_ID = "route_status_id";
    public const string SERVICE_ID = "service_id";
    public const string SCALE_ID = "scale_id";
    public const string SCALE_TYPE = "scale_type";
    public const string SCENARIO_ID = "scenario_id";
    public const string SEND_EMAIL = "send_email";
    public const string SLIPNUMBER = "slipnumber"; 
    public const string SERVICETIME = "servicetime";
    public const string SIMULATION_DURATION = "simulation_duration";
    /// <summary>
    /// The SECOND_FRACTION_WEIGHT constants mirror the obsolete FIRST_FRACTION_WEIGHT set. Their
    /// messages differ, but both sets behave the same at compile time: a warning only, with the old
    /// string kept.
    /// </summary>
    [Obsolete("Has been removed in DB255 for meta-data cleanup")]
    public const string SECOND_FRACTION_WEIGHT= "second_fraction_weight";
    [Obsolete("Has been removed in DB255 for meta-data cleanup")]
    public const string SECOND_FRACTION_WEIGHT_1 = "second_fraction_weight_1";
    [Obsolete("Has been removed in DB255 for meta-data cleanup")]
    public const string SECOND_FRACTION_WEIGHT_2 = "second_fraction_weight_2";
    [Obsolete("Has been removed in DB255 for meta-data cleanup")]
    public const string SECOND_FRACTION_WEIGHT_3 = "second_fraction_weight_3";
    public const string SECOND_FRACTION_VALUES = "second_fraction_values";
    public const string SECOND_FRACTION_SMALL_VAT_VOLUME = "second_fraction_small_vat_volume";
    public const string SECOND_FRACTION_LARGE_VAT_VOLUME = "second_fraction_large_vat_volume";
    public const string SENSOR_BATTERY_LAST_REPLACEMENT = "sensor_battery_last_replacement";
    public const string SENSOR_BATTERY_LEVEL = "sensor_battery_level";
    public const string SENSOR_BATTERY_LEVEL_LAST_CHANGE = "sensor_battery_level_last_change";
    public const string SENSOR_INSTALLATION_DATE = "sensor_installation_date";
    public const string SENSOR_BATTERY_MAX_LEVEL = "sensor_battery_max_level";
    public const string SENSOR_ID = "sensor_id";
    public const string SEASON_START = "season_start";
    public const string SEASON_END = "season_end";
    public const string SERIAL_NUMBER = "serial_number";
    public const string SERVICE_PERIOD_FROM = "service_period_from";
    public const string SERVICE_PERIOD_UNTIL = "service_period_until";
    public const string SIGNATURE = "signature";
    public const string SOURCE_COMMUNITY_ID = "source_community_id";
    public const string SOURCE_WASTE_CONTRACTOR_ID = "source_waste_contractor_id";
    public const string SOURCE_LOCATION_ID = "source_location_id";
    public const string START_OF_TOUR_MESSAGE = "start_of_tour_message";
    /// <summary>
    /// STATIC_WEIGHT has first- and second-fraction variants. USE_STATIC_WEIGHT_FIRST_FRACTION and
    /// USE_STATIC_WEIGHT_SECOND_FRACTION further down exist only for those two, not for the plain
    /// STATIC_WEIGHT.
    /// </summary>
    public const string STATIC_WEIGHT = "static_weight";
    public const string STATIC_WEIGHT_FIRST_FRACTION = "static_weight_first_fraction";
    public const string STATIC_WEIGHT_SECOND_FRACTION = "static_weight_second_fraction";
    /// <summary>
    /// SYSTEM_ATTRIBUTE and SYSTEM_VALUE hold attribute and value, the same strings as ATTRIBUTE
    /// and VALUE elsewhere in the class, so they differ only in the member name callers use. All
    /// four are const, so each caller holds its own copy, and changing one member of a duplicated
    /// pair leaves the other as it was.
    /// </summary>
    public const string SYSTEM_ATTRIBUTE = "attribute";
    public const string SYSTEM_VALUE = "value";
    public const string SEQUENCE = "sequence";
    public const string SECOND_FRACTION_WEIGHT_CALCULATION_TYPE = "second_fraction_weight_calculation_type";
    public const string START_TIME = "start_time";
    public const string START_ID = "start_id";
    public const string START = "start";
    public const string START_DATE = "start_date";
    public const string START_WEIGHT = "start_weight";
    public const string STREET = "street";
    public const string STREET_CODE = "street_code";
    public const string STREET_NAME = "street_name";
    public const string STATE = "state";
    public const string STATUS = "status";
    public const string STATUS_REASON = "status_reason";
    public const string SENT_DATE = "sent_date";
    public const string SECOND_FRACTION_SMALL_VAT_LOADING_TIME = "second_fraction_small_vat_loading_time";
    public const string SECOND_FRACTION_LARGE_VAT_LOADING_TIME = "second_fraction_large_vat_loading_time";
    public const string START_ROUTE_CREATION = "start_route_creation";
    public const string SECOND_FRACTION_DEFAULT_VAT_VOLUME = "second_fraction_default_vat_volume";
    public const string SECOND_FRACTION_DEFAULT_VAT_LOADING_TIME = "second_fraction_default_vat_loading_time";
    public const string SECOND_FRACTION_FILL_LEVEL_EXPOSE_THRESHOLD = "second_fraction_fill_level_expose_threshold";
    public const string SECOND_FRACTION_LARGE_VAT_VOLUME_THRESHOLD = "second_fraction_large_vat_volume_threshold";
    public const string SECOND_FRACTION_LARGE_VAT_INHABITANTS_THRESHOLD = "second_fraction_large_vat_inhabitants_threshold";
    public const string SECOND_FRACTION_USE_SMALL_VATS = "second_fraction_use_small_vats";
    public const string SECOND_FRACTION_USE_LARGE_VATS = "second_fraction_use_large_vats";
    public const string SELECTED_INTERVALS = "selected_intervals";
    public const string SETUP_DURATION = "setup_duration";
    public const string SPEED_METHOD = "speed_method";
    public const string SPACE = "space";
    public const string SPEED = "speed";
    public const string SERVICE = "service";
    public const string SERVICE_BILLING_MODEL = "service_billing_model";
    public const string SERVICE_TYPE = "service_type";
    public const string SESSION_KEY = "session_key";
    public const string SIZE = "size";
    public const string SHORTNAME = "shortname";
    /// <summary>
    /// Like the container slot group attribute, this one only warns. CONTAINER_KIND and
    /// CONTAINER_TYPE_KIND above are separate, unmarked constants, and the compiler warns only
    /// where SUPPORTED_CONTAINER_KINDS itself is referenced.
    /// </summary>
    [Obsolete("Spalte wurde in DB Update 166 entfernt")]
    public const string SUPPORTED_CONTAINER_KINDS = "supported_container_kinds";
    /// <summary>
    /// STAFF_REQUIREMENT_GROUP is followed by one constant per weekday, Monday through Sunday,
    /// seven in all. Each value spells its weekday out in lower case.
    /// </summary>
    public const string STAFF_REQUIREMENT_GROUP = "staff_requirement_group";
    public const string STAFF_REQUIREMENT_MONDAY = "staff_requirement_monday";
    public const string STAFF_REQUIREMENT_TUESDAY = "staff_requirement_tuesday";
    public const string STAFF_REQUIREMENT_WEDNESDAY = "staff_requirement_wednesday";
    public const string STAFF_REQUIREMENT_THURSDAY = "staff_requirement_thursday";
    public const string STAFF_REQUIREMENT_FRIDAY = "staff_requirement_friday";
    public const string STAFF_REQUIREMENT_SATURDAY = "staff_requirement_saturday";
    public const string STAFF_REQUIREMENT_SUNDAY = "staff_requirement_sunday";
    public const string STD_GLN = "std_gln";
    public const string SUCCESSOR_TOUR_ID = "successor_tour_id";
    public const string SYNCHRONISATION_STATE = "synchronisation_state";
    public const string TAKE_OVER_ID = "take_over_id";
    public const string TAKE_OVER_PERSON_ID = "take_over_person_id";
    public const string TAKE_OVER_COMMUNITY_ID = "take_over_community_id";
    public const string TAKE_OVER_WASTE_CONTRACTOR_ID = "take_over_waste_contractor_id";
    public const string TAKE_OVER_FACILITY_ID = "take_over_facility_id";
    public const string TAKE_OVER_LOCATION_ID = "take_over_location_id";
    /// <summary>
    /// As in the hand-over group, the facility member here is TAKE_OVER_FACILITY_ID above. The
    /// obsolete installation member keeps its own string, take_over_installation_id.
    /// </summary>
    [Obsolete("TAKE_OVER_FACILIY_ID verwenden")]
    public const string TAKE_OVER_INSTALLATION_ID = "take_over_installation_id";
    public const string TAKE_OVER_GLN = "take_over_gln";
    public const string TAKE_OVER_STD_GLN = "take_over_std_gln";
    public const string TAKE_OVER_ANL_GLN = "take_over_anl_gln";
    /// <summary>
    /// TARGET_DATE holds target_date, the name quoted in the obsolete message on
    /// BSI_DIVERGENT_START. That member still yields its own string, so only code that uses
    /// TARGET_DATE reads this column.
    /// </summary>
    public const string TARGET_DATE = "target_date";
    public const string TAX_RATE = "tax_rate";
    public const string TOUR_ID = "tour_id"; 
    public const string TARIFF = "tariff";
    public const string TIME = "time";
    public const string TEXT = "text";
    public const string TOPS = "tops";
    public const string TRIPS_PER_YEAR = "trips_per_year";
    public const string TURN_TYPE = "turn_type";
    public const string TYPE = "type";
    public const string TIME_WINDOW_START = "time_window_start";
    public const string TIME_WINDOW_END = "time_window_end";
    public const string TIME_WINDOW_TYPE = "time_window_type";
    public const string TOPNUMBER = "topnumber";
    public const string TOTAL_PERFORMANCE = "total_performance";
    public const string TRASH_INDUSTRY_AND_YEAR = "trash_industry_and_year";
    public const string TRASH_PER_PERSON_AND_YEAR = "trash_per_person_and_year";
    public const string TYPE_ID = "type_id";
    public const string TRACKING_ID = "tracking_id";
    public const string TARIFF_ID = "tariff_id";
    public const string TOUR_REF = "tour_ref";
    public const string TOLL_ROAD_CATEGORY = "toll_road_category";
    public const string TEAR_DOWN_DURATION = "tear_down_duration";
    public const string TRANSPORTER_GLN = "transporter_gln";
    public const string TRANSPORTER_ID = "transporter_id";
    /// <summary>
    /// Several servicetime switches coexist: the plain one, collection point, bin and bin
    /// alternative, each a distinct column string. ALTERNATIVE_SERVICETIME and SERVICETIME
    /// elsewhere hold the matching names without the use_ prefix.
    /// </summary>
    public const string USE_SERVICETIME = "use_servicetime";
    public const string USE_STATIC_WEIGHT_FIRST_FRACTION = "use_static_weight_first_fraction";
    public const string USE_STATIC_WEIGHT_SECOND_FRACTION = "use_static_weight_second_fraction";
    public const string USE_DEFAULT_VATS = "use_default_vats";
    public const string USE_SMALL_VATS = "use_small_vats";
    public const string USE_LARGE_VATS = "use_large_vats";
    public const string USE_SMALL_VATS_AS_BAGS = "use_small_vats_as_bags";
    public const string USE_COLLECTIONPOINT_SERVICETIME = "use_collectionpoint_servicetime";
    /// <summary>
    /// The obsolete collectionvat servicetime member is followed by the bin-based ones, and the
    /// obsolete collectionvat collectiontime member below is followed by USE_BIN_COLLECTIONTIME.
    /// Each obsolete member keeps its own string and only warns.
    /// </summary>
    [Obsolete("Was renamed in db247")]
    public const string USE_COLLECTIONVAT_SERVICETIME = "use_collectionvat_servicetime";
    public const string USE_BIN_ALTERNATIVE_SERVICETIME = "use_bin_alternative_servicetime";
    public const string USE_BIN_SERVICETIME = "use_bin_servicetime";
    public const string USE_CUSTOM_SPEEDS = "use_custom_speeds";
    [Obsolete("was renamed in db247")]
    public const string USE_COLLECTIONVAT_COLLECTIONTIME = "use_collectionvat_collectiontime";
    public const string USE_BIN_COLLECTIONTIME = "use_bin_collectiontime";
    public const string USERACCOUNT = "useraccount";
    public const string USE_IN_HOLIDAY_WEEK = "use_in_holiday_week";
    public const string USAGE_PREFERENCE = "usage_preference";
    /// <summary>
    /// VALUE and SYSTEM_VALUE produce identical strings, so a switch over column names can use only
    /// one of them as a case label. Two case labels with the same constant value do not compile,
    /// and the same applies to ATTRIBUTE and SYSTEM_ATTRIBUTE.
    /// </summary>
    public const string VALUE = "value";
    public const string VALID_FROM = "valid_from";
    public const string VALID_UNTIL = "valid_until";
    public const string VERSION = "version";
    public const string VOLUME = "volume";
    public const string VAT_FILL_STRATEGY = "vat_fill_strategy";
    public const string VATIN = "vatin";
    public const string VEHICLE_ID = "vehicle_id";
    public const string VEHICLE2_ID = "vehicle2_id";
    public const string VEHICLE3_ID = "vehicle3_id"; 
    public const string VEHICLE_REF = "vehicle_ref";
    public const string VEHICLES_VALID = "vehicles_valid";
    public const string VEHICLES_USED_MULTIPLY = "vehicles_used_multiply";
    public const string VEHICLE_LOCATION_ID = "vehicle_location_id";
    public const string WASTECALENDAR_ADDITIONAL_SHORTTEXT = "wastecalendar_additional_shorttext";
    public const string WASTECALENDAR_ADDITIONAL_TEXT = "wastecalendar_additional_text";
    /// <summary>
    /// ID_WASTE_CONTRACTOR and WASTE_CONTRACTOR_ID are adjacent but hold different strings,
    /// id_waste_contractor and waste_contractor_id. They are one of the leading-id and trailing-id
    /// pairs described at ID.
    /// </summary>
    public const string ID_WASTE_CONTRACTOR = "id_waste_contractor";
    public const string WASTE_CONTRACTOR_ID = "waste_contractor_id";
    public const string WASTE_CONTRACTOR_PRICE = "waste_contractor_price";
    /// <summary>
    /// VEHICLE_GROUPNAME_DEFAULT puts DEFAULT at the end, unlike the DEFAULT_ constants, so it does
    /// not sort with them. Its value follows the same order as its name.
    /// </summary>
    public const string VEHICLE_GROUPNAME_DEFAULT = "vehicle_groupname_default";
    public const string WIDTH = "width";
    public const string WAYPOINTS = "waypoints";
    public const string WAYPOINTS_XML = "waypoints_xml";
    public const string WEEKDAY = "weekday";
    public const string WEEKDAYS = "weekdays";
    public const string WEIGHT = "weight";
    /// <summary>
    /// The value of WEIGHT3 is weight3, matching its name. WEIGHT1 and WEIGHT2 just below map to
    /// longer column names with no digit in them, so the numbers in these three member names do not
    /// form a series in the database.
    /// </summary>
    public const string WEIGHT3 = "weight3";
    public const string WEIGHT_DISTRIBUTION_TYPE = "weight_distribution_type";
    public const string WEIGHT_CALCULATION_TYPE = "weight_calculation_type";
    /// <summary>
    /// WEIGHT1 yields weight_per_person_and_year, and WEIGHT2 yields the same text with
    /// alternative_ in front. TRASH_PER_PERSON_AND_YEAR and DEFAULT_TRASH_PER_PERSON are further
    /// distinct strings, not aliases for either.
    /// </summary>
    public const string WEIGHT1 = "weight_per_person_and_year";
    public const string WEIGHT2 = "alternative_weight_per_person_and_year";
    public const string WASTE_LOCK_ID = "waste_lock_id";
    public const string WAYPOINT_ID = "waypoint_id";
    public const string WEIGHING_EVENT_ID = "weighing_event_id";
    public const string WEIGHING_EVENT_TYPE = "weighing_event_type";
    public const string WEIGHING_SLIP = "weighing_slip";
    public const string WEIGHT_NET_CORRECTED = "weight_net_corrected";
    public const string WEIGHT_CORRECTED = "weight_corrected";
    public const string WEIGHT_TARE = "weight_tare";
    public const string WEIGHT_NET = "weight_net";
    public const string WEIGHT_GROSS = "weight_gross";
    public const string WORKLOAD = "workload";
    public const string WORKLOAD_FACTOR = "workload_factor";
    /// <summary>
    /// COORDINATE_X, COORDINATE_Y and COORDINATE_FORMAT are separate from LATITUDE and LONGITUDE.
    /// They are also separate from the PICKUP_POINT_, PROCESSED_, OPTIMIZATION_BEGIN_ and
    /// RASTER_CENTER_ latitude and longitude pairs, and nothing in this class links the x and y
    /// columns to any of them.
    /// </summary>
    public const string COORDINATE_X = "coordinate_x";
    public const string COORDINATE_Y = "coordinate_y";
    public const string COORDINATE_FORMAT = "coordinate_format";
    public const string YEAR_OF_CONSTRUCTION = "year_of_construction";
    /// <summary>
    /// ZIPCODE is the last member. INVOICE_ZIPCODE and PICKUP_POINT_ZIPCODE are separate strings,
    /// so code reading the zip code of an invoice or pickup point has to use those members instead
    /// of this one.
    /// </summary>
    public const string ZIPCODE = "zipcode";
  }
}
