-- awm's database at version 335: every table and column that awm's updates
-- (Database/Updates, versions up to 335) and the brokers leave, in the plainest
-- form that MariaDB 10.11 takes. A new database is made from this file before
-- awm's first login; awm's updater then finds nothing to run.
--   mysql -h 127.0.0.1 -u awm -p awm < awm.sql
-- Left out (MariaDB refuses them): the multi-valued indexes on external_id of
-- customer, service_journal (326) and object_marker (327), and the CHECK
-- CHECK_bin_change_management_references_at_most_one (328).
-- Tables that the brokers bulk-load (LOAD DATA without a column list) have
-- their columns in the order the brokers write them: arc, node, scenario_link,
-- bin, vehicle_history, intersection, bin_depot, bin_movement, pointroutepoint,
-- waypoint, tracking_log, bin_service_info, bin_snapshot.

-- the default that update 153 sets
ALTER DATABASE CHARACTER SET utf8 COLLATE utf8_bin;
SET FOREIGN_KEY_CHECKS = 0;

CREATE TABLE `arc` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `is_oneway` int(11),
  `street` varchar(255),
  `city` varchar(255),
  `id_roadnetwork` int(11),
  `type` int(11),
  `id_reverse` int(11),
  `id_begin` int(11),
  `id_end` int(11),
  `zipcode` varchar(255),
  `country` int(11),
  `is_backwards_preferred` int(11),
  `last_change` datetime,
  `is_disabled` int(11) DEFAULT 0,
  `is_preferred` int(11) DEFAULT 0,
  `avg_speed_collection` double DEFAULT 0,
  `avg_speed_connection` double DEFAULT 0,
  `avg_speed_transfer` double DEFAULT 0,
  `category` text,
  `toll_road_category` int(11) NOT NULL DEFAULT 0,
  `external_id` text,
  PRIMARY KEY (`id`),
  KEY `FK_arc_id_roadnetwork` (`id_roadnetwork`),
  CONSTRAINT `FK_arc_id_roadnetwork` FOREIGN KEY (`id_roadnetwork`) REFERENCES `roadnetwork` (`id`) ON DELETE CASCADE
);

CREATE TABLE `arc_connection` (
  `id_arc` int(11) NOT NULL,
  `id_arc_out` int(11) NOT NULL,
  `turn_type` int(11) NOT NULL DEFAULT 0,
  `costs` int(11) NOT NULL DEFAULT 0,
  KEY `FK_arc_connection_id_arc` (`id_arc`),
  KEY `FK_arc_connection_id_arc_out` (`id_arc_out`),
  CONSTRAINT `FK_arc_connection_id_arc` FOREIGN KEY (`id_arc`) REFERENCES `arc` (`id`) ON DELETE CASCADE,
  CONSTRAINT `FK_arc_connection_id_arc_out` FOREIGN KEY (`id_arc_out`) REFERENCES `arc` (`id`) ON DELETE CASCADE
);

CREATE TABLE `arc_route` (
  `id_arc` int(11) NOT NULL,
  `id_route` int(11) NOT NULL,
  `sequence` int(11) NOT NULL,
  `demand` int(11) NOT NULL DEFAULT 0,
  `is_backwards` int(11) NOT NULL DEFAULT 0,
  KEY `FK_arc_route_id_arc` (`id_arc`),
  KEY `FK_arc_route_id_route` (`id_route`),
  CONSTRAINT `FK_arc_route_id_arc` FOREIGN KEY (`id_arc`) REFERENCES `arc` (`id`) ON DELETE CASCADE,
  CONSTRAINT `FK_arc_route_id_route` FOREIGN KEY (`id_route`) REFERENCES `route` (`id`) ON DELETE CASCADE
);

CREATE TABLE `bin` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255),
  `volume` int(11),
  `fraction_id` int(11),
  `servicetime` double DEFAULT 0,
  `alternative_servicetime` double NOT NULL DEFAULT 0,
  `current_collectionpoint_id` int(11),
  `last_change` datetime,
  `material` varchar(255),
  `construction_type` int(11),
  `weight` double,
  `alternative_weight` double,
  `groupname` text,
  `created` datetime,
  `activation_date` datetime,
  `deleted` datetime,
  `is_deleted` smallint(6) NOT NULL DEFAULT 0,
  `description` text,
  `chipnumber` varchar(255),
  `chipnumber_alternative` varchar(255),
  `current_depot_id` int(11),
  `type_id` int(11),
  `external_id` varchar(255),
  `is_inactive` int(11) NOT NULL DEFAULT 0,
  `owner_number` text NOT NULL,
  `owner_name` text,
  `collectiontime` double DEFAULT 0,
  `service_id` int(11),
  `sensor_id` text,
  `invoice_type` varchar(255),
  `fill_level` double,
  `fill_level_last_change` datetime,
  `sensor_installation_date` datetime,
  `sensor_battery_last_replacement` datetime,
  `sensor_battery_level` double,
  `sensor_battery_level_last_change` datetime,
  PRIMARY KEY (`id`),
  KEY `FK_collectionvat_id_collectionvatdepot` (`current_depot_id`),
  KEY `FK_collectionvat_type_id` (`type_id`),
  KEY `FK_collectionvat_id_service` (`service_id`),
  KEY `FK_bin_fraction_id` (`fraction_id`),
  KEY `INDEX_bin_chipnumber_chipnumber_alternative` (`chipnumber`,`chipnumber_alternative`),
  KEY `INDEX_bin_chipnumber_alternative_chipnumber` (`chipnumber_alternative`,`chipnumber`),
  KEY `INDEX_bin_is_deleted_current_collectionpoint_id` (`is_deleted`,`current_collectionpoint_id`),
  CONSTRAINT `FK_bin_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_collectionvat_id_collectionvatdepot` FOREIGN KEY (`current_depot_id`) REFERENCES `bin_depot` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION,
  CONSTRAINT `FK_collectionvat_id_service` FOREIGN KEY (`service_id`) REFERENCES `collection_service` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_collectionvat_type_id` FOREIGN KEY (`type_id`) REFERENCES `bin_type` (`id`) ON DELETE SET NULL ON UPDATE CASCADE
);

CREATE TABLE `bin_blocklist_entry` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `created` datetime NOT NULL DEFAULT current_timestamp(),
  `created_by` varchar(255) NOT NULL,
  `deleted` datetime,
  `deleted_by` varchar(255),
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `last_change_by` varchar(255) NOT NULL,
  `bin_id` int(11) NOT NULL,
  `valid_from` datetime,
  `valid_until` datetime,
  `comment` text,
  PRIMARY KEY (`id`),
  KEY `FK_bin_blocklist_entry_bin` (`bin_id`),
  CONSTRAINT `FK_bin_blocklist_entry_bin` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `bin_change_management` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `group_key` binary(16) NOT NULL,
  `street` varchar(255) NOT NULL,
  `housenumber` varchar(255),
  `topnumber` varchar(255),
  `zipcode` varchar(255),
  `city` varchar(255),
  `district` varchar(255),
  `country` int(11),
  `volume` int(11),
  `fraction` varchar(255) CHARACTER SET latin1 COLLATE latin1_general_ci,
  `chipnumber` varchar(255),
  `tariff_id` int(11),
  `owner_name` text,
  `owner_number` text,
  `customer_id` int(11),
  `comment` varchar(255),
  `waste_contractor_id` int(11),
  `action` int(11) NOT NULL,
  `status` int(11) NOT NULL,
  `status_reason` text,
  `creation_date` datetime NOT NULL DEFAULT current_timestamp(),
  `collections_per_year` int(11),
  `serial_number` int(10) unsigned,
  `target_date` datetime,
  `due_date` datetime,
  `executor` int(11),
  `filename` varchar(255),
  `file_path` varchar(255),
  `external_id` varchar(255),
  `bin_id` int(11),
  `bin_service_info_id` int(11),
  `bin_customer_id` int(11),
  `bin_type_id` int(11),
  `bin_depot_id` int(11),
  `collectionpoint_id` int(11),
  `feedback` text,
  `feedback_chipnumber` varchar(255),
  `planned_date` datetime,
  `planned_vehicle_id` int(11),
  `released` int(11) NOT NULL DEFAULT 0,
  `sequence` int(11),
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `synchronisation_state` int(11) NOT NULL DEFAULT 0,
  `processed_date` datetime,
  `processed_latitude` double,
  `processed_longitude` double,
  `completion_flags` int(11) NOT NULL DEFAULT 0,
  `is_important` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_bin_change_management_waste_contractor_id` (`waste_contractor_id`),
  KEY `FK_bin_change_management_planned_vehicle_id` (`planned_vehicle_id`),
  KEY `FK_bin_change_management_bin` (`bin_id`),
  KEY `FK_bin_change_management_collectionpoint` (`collectionpoint_id`),
  KEY `FK_bin_change_management_customer_id` (`customer_id`),
  KEY `FK_bin_change_management_bin_type_id` (`bin_type_id`),
  KEY `FK_bin_change_management_tariff_id` (`tariff_id`),
  KEY `FK_bin_change_management_bin_depot_id` (`bin_depot_id`),
  KEY `FK_bin_change_management_bin_service_info` (`bin_service_info_id`),
  KEY `FK_bin_change_management_bin_customer` (`bin_customer_id`),
  CONSTRAINT `FK_bin_change_management_bin` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION,
  CONSTRAINT `FK_bin_change_management_bin_customer` FOREIGN KEY (`bin_customer_id`) REFERENCES `bin_customer` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_bin_change_management_bin_depot_id` FOREIGN KEY (`bin_depot_id`) REFERENCES `bin_depot` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_bin_change_management_bin_service_info` FOREIGN KEY (`bin_service_info_id`) REFERENCES `bin_service_info` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_bin_change_management_bin_type_id` FOREIGN KEY (`bin_type_id`) REFERENCES `bin_type` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_bin_change_management_collectionpoint` FOREIGN KEY (`collectionpoint_id`) REFERENCES `collectionpoint` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION,
  CONSTRAINT `FK_bin_change_management_customer_id` FOREIGN KEY (`customer_id`) REFERENCES `customer` (`id`) ON DELETE CASCADE ON UPDATE SET NULL,
  CONSTRAINT `FK_bin_change_management_planned_vehicle_id` FOREIGN KEY (`planned_vehicle_id`) REFERENCES `vehicle` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION,
  CONSTRAINT `FK_bin_change_management_tariff_id` FOREIGN KEY (`tariff_id`) REFERENCES `collection_tariff` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_bin_change_management_waste_contractor_id` FOREIGN KEY (`waste_contractor_id`) REFERENCES `waste_contractor` (`id`)
);

CREATE TABLE `bin_customer` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `bin_id` int(11) NOT NULL,
  `customer_id` int(11) NOT NULL,
  `valid_from` datetime,
  `valid_until` datetime,
  `external_id` varchar(255),
  PRIMARY KEY (`id`),
  KEY `FK_bin_customer_bin` (`bin_id`),
  KEY `FK_bin_customer_customer` (`customer_id`),
  CONSTRAINT `FK_bin_customer_bin` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_bin_customer_customer` FOREIGN KEY (`customer_id`) REFERENCES `customer` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `bin_depot` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `street` varchar(255),
  `housenumber` varchar(255),
  `zipcode` varchar(255),
  `city` varchar(255),
  `country` int(11),
  `last_change` datetime,
  `latitude` double DEFAULT 0,
  `longitude` double DEFAULT 0,
  PRIMARY KEY (`id`)
);

CREATE TABLE `bin_dump_location` (
  `id` int(10) unsigned NOT NULL AUTO_INCREMENT,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `bin_id` int(11) NOT NULL,
  `dump_location_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_bin_id_dump_location_id` (`bin_id`,`dump_location_id`),
  KEY `FK_bin_dump_location_dump_location` (`dump_location_id`),
  CONSTRAINT `FK_bin_dump_location_bin` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_bin_dump_location_dump_location` FOREIGN KEY (`dump_location_id`) REFERENCES `dump_location` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `bin_fill_level_history` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `bin_id` int(11) NOT NULL,
  `time` datetime NOT NULL,
  `value` double NOT NULL DEFAULT 0,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `sensor_id` varchar(255),
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_bin_time` (`time`,`bin_id`),
  KEY `FK_bin_filllevel_bin_id` (`bin_id`),
  CONSTRAINT `FK_bin_filllevel_bin_id` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `bin_movement` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `movement_id` int(11) NOT NULL,
  `bin_id` int(11) NOT NULL,
  `movement_date` datetime NOT NULL,
  `old_collectionpoint_id` int(11),
  `new_collectionpoint_id` int(11),
  `old_bin_depot_id` int(11),
  `new_bin_depot_id` int(11),
  PRIMARY KEY (`id`),
  KEY `FK_vat_movement_vat` (`bin_id`),
  KEY `FK_bin_movement_new_cp` (`new_collectionpoint_id`),
  KEY `FK_bin_movement_old_cp` (`old_collectionpoint_id`),
  KEY `FK_bin_movement_new_depot_id` (`new_bin_depot_id`),
  KEY `FK_bin_movement_old_depot_id` (`old_bin_depot_id`),
  CONSTRAINT `FK_bin_movement_new_cp` FOREIGN KEY (`new_collectionpoint_id`) REFERENCES `collectionpoint` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_bin_movement_new_depot_id` FOREIGN KEY (`new_bin_depot_id`) REFERENCES `bin_depot` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_bin_movement_old_cp` FOREIGN KEY (`old_collectionpoint_id`) REFERENCES `collectionpoint` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_bin_movement_old_depot_id` FOREIGN KEY (`old_bin_depot_id`) REFERENCES `bin_depot` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_vat_movement_new_cp` FOREIGN KEY (`new_collectionpoint_id`) REFERENCES `collectionpoint` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_vat_movement_old_cp` FOREIGN KEY (`old_collectionpoint_id`) REFERENCES `collectionpoint` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_vat_movement_vat` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `bin_service_info` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255),
  `description` text,
  `sequence` int(11),
  `bin_id` int(11) NOT NULL,
  `service_type` int(11) NOT NULL DEFAULT 0,
  `weekday` int(11),
  `collections_per_year` int(11) NOT NULL DEFAULT 0,
  `valid_from` datetime,
  `valid_until` datetime,
  `season_start` int(11),
  `season_end` int(11),
  `divergent_start` datetime,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `external_id` varchar(255),
  `tariff_id` int(11),
  PRIMARY KEY (`id`),
  KEY `FK_bin_service_info_bin` (`bin_id`),
  KEY `FK_tariff_id_collection_tariff` (`tariff_id`),
  CONSTRAINT `FK_bin_service_info_bin` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`),
  CONSTRAINT `FK_tariff_id_collection_tariff` FOREIGN KEY (`tariff_id`) REFERENCES `collection_tariff` (`id`)
);

CREATE TABLE `bin_snapshot` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `valid_from` datetime NOT NULL,
  `bin_id` int(11),
  `fraction_id` int(11),
  PRIMARY KEY (`id`),
  KEY `INDEX_bin_id_valid_from` (`bin_id`,`valid_from`) USING BTREE,
  KEY `FK_bin_snapshot_fraction_id` (`fraction_id`),
  CONSTRAINT `FK_bin_snapshot_bin` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`),
  CONSTRAINT `FK_bin_snapshot_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION
);

CREATE TABLE `bin_type` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `volume` int(11) DEFAULT 0,
  `external_id` text,
  `fill_level_max_sensor_value` double,
  `sensor_battery_max_level` double,
  `kind` int(11) NOT NULL DEFAULT 0,
  `material` int(11) NOT NULL DEFAULT 0,
  `construction_type` int(11) NOT NULL DEFAULT 0,
  `collectiontime` int(11) NOT NULL DEFAULT 0,
  `workload` decimal(5,2),
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_bin_type_name` (`name`)
);

CREATE TABLE `branch` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `cities` text,
  `external_id` text,
  PRIMARY KEY (`id`)
);

CREATE TABLE `branch_access_region` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `branch_id` int(11) NOT NULL,
  `region` longtext,
  PRIMARY KEY (`id`),
  KEY `FK_branch_access_region_branch` (`branch_id`),
  CONSTRAINT `FK_branch_access_region_branch` FOREIGN KEY (`branch_id`) REFERENCES `branch` (`id`)
);

CREATE TABLE `bulky_waste_address` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `customer` varchar(255),
  `street` varchar(255),
  `housenumber` varchar(255),
  `topnumber` varchar(255),
  `zipcode` varchar(255),
  `city` varchar(255),
  `district` text,
  `country` int(11),
  `latitude` double DEFAULT 0,
  `longitude` double DEFAULT 0,
  `pickup_point_street` varchar(255),
  `pickup_point_housenumber` varchar(255),
  `pickup_point_zipcode` varchar(255),
  `pickup_point_city` varchar(255),
  `pickup_point_latitude` double,
  `pickup_point_longitude` double,
  `pickup_point_description` text,
  `last_change` datetime NOT NULL DEFAULT current_timestamp() ON UPDATE current_timestamp(),
  `invoice_street` varchar(255),
  `invoice_housenumber` varchar(255),
  `invoice_topnumber` varchar(255),
  `invoice_zipcode` varchar(255),
  `invoice_city` varchar(255),
  `invoice_country` int(11),
  `invoice_email` varchar(255),
  PRIMARY KEY (`id`)
);

CREATE TABLE `bulky_waste_article` (
  `id` int(10) unsigned NOT NULL AUTO_INCREMENT,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `name` varchar(255) NOT NULL,
  `fraction_id` int(11) NOT NULL,
  `volume` double unsigned NOT NULL DEFAULT 0,
  `weight` double unsigned NOT NULL DEFAULT 0,
  `costs` double unsigned NOT NULL DEFAULT 0,
  `is_enabled` smallint(5) unsigned NOT NULL DEFAULT 1,
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_bulky_waste_article_name` (`name`),
  KEY `FK_bulky_waste_article_fraction_id` (`fraction_id`),
  CONSTRAINT `FK_bulky_waste_article_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION
);

CREATE TABLE `bulky_waste_tour` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `planned_date` datetime NOT NULL,
  `zone_id` int(11),
  `vehicle_id` int(11),
  `start_id` int(11),
  `end_id` int(11),
  `dump_location_id` int(11),
  `released` smallint(6) NOT NULL DEFAULT 0,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `opt_state` smallint(6) DEFAULT 0,
  `vehicle2_id` int(11),
  `vehicle3_id` int(11),
  `calculated_distance` double,
  `calculated_duration` double,
  PRIMARY KEY (`id`),
  KEY `FK_bulky_waste_tour_bulky_waste_zone` (`zone_id`),
  KEY `FK_bulky_waste_tour_vehicle` (`vehicle_id`),
  KEY `FK_bulky_waste_tour_location_start` (`start_id`),
  KEY `FK_bulky_waste_tour_location_end` (`end_id`),
  KEY `FK_bulky_waste_tour_dump_location` (`dump_location_id`),
  KEY `FK_bulky_waste_tour_vehicle2` (`vehicle2_id`),
  KEY `FK_bulky_waste_tour_vehicle3` (`vehicle3_id`),
  CONSTRAINT `FK_bulky_waste_tour_bulky_waste_zone` FOREIGN KEY (`zone_id`) REFERENCES `bulky_waste_zone` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_bulky_waste_tour_dump_location` FOREIGN KEY (`dump_location_id`) REFERENCES `dump_location` (`id`),
  CONSTRAINT `FK_bulky_waste_tour_location_end` FOREIGN KEY (`end_id`) REFERENCES `vehicle_location` (`id`),
  CONSTRAINT `FK_bulky_waste_tour_location_start` FOREIGN KEY (`start_id`) REFERENCES `vehicle_location` (`id`),
  CONSTRAINT `FK_bulky_waste_tour_vehicle` FOREIGN KEY (`vehicle_id`) REFERENCES `vehicle` (`id`),
  CONSTRAINT `FK_bulky_waste_tour_vehicle2` FOREIGN KEY (`vehicle2_id`) REFERENCES `vehicle` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION,
  CONSTRAINT `FK_bulky_waste_tour_vehicle3` FOREIGN KEY (`vehicle3_id`) REFERENCES `vehicle` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION
);

CREATE TABLE `bulky_waste_zone` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `default_vehicle_id` int(11),
  `default_start_id` int(11),
  `default_end_id` int(11),
  `default_dump_id` int(11),
  `last_change` datetime NOT NULL DEFAULT current_timestamp() ON UPDATE current_timestamp(),
  `color` int(11) NOT NULL DEFAULT 0,
  `default_vehicle2_id` int(11),
  `default_vehicle3_id` int(11),
  `external_id` text,
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_bulky_waste_zone_name` (`name`),
  KEY `FK_bulky_waste_zone_vehicle` (`default_vehicle_id`),
  KEY `FK_bulky_waste_zone_location_start` (`default_start_id`),
  KEY `FK_bulky_waste_zone_location_end` (`default_end_id`),
  KEY `FK_bulky_waste_zone_dump_location` (`default_dump_id`),
  KEY `FK_bulky_waste_zone_vehicle2` (`default_vehicle2_id`),
  KEY `FK_bulky_waste_zone_vehicle3` (`default_vehicle3_id`),
  CONSTRAINT `FK_bulky_waste_zone_dump_location` FOREIGN KEY (`default_dump_id`) REFERENCES `dump_location` (`id`),
  CONSTRAINT `FK_bulky_waste_zone_location_end` FOREIGN KEY (`default_end_id`) REFERENCES `vehicle_location` (`id`),
  CONSTRAINT `FK_bulky_waste_zone_location_start` FOREIGN KEY (`default_start_id`) REFERENCES `vehicle_location` (`id`),
  CONSTRAINT `FK_bulky_waste_zone_vehicle` FOREIGN KEY (`default_vehicle_id`) REFERENCES `vehicle` (`id`),
  CONSTRAINT `FK_bulky_waste_zone_vehicle2` FOREIGN KEY (`default_vehicle2_id`) REFERENCES `vehicle` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION,
  CONSTRAINT `FK_bulky_waste_zone_vehicle3` FOREIGN KEY (`default_vehicle3_id`) REFERENCES `vehicle` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION
);

CREATE TABLE `bulky_waste_zone_region` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `coordinates` text,
  `zone_id` int(11) NOT NULL,
  `color` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_bulky_waste_zone_region_bulky_waste_zone` (`zone_id`),
  CONSTRAINT `FK_bulky_waste_zone_region_bulky_waste_zone` FOREIGN KEY (`zone_id`) REFERENCES `bulky_waste_zone` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `cleaning_event` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `bin_id` int(11),
  `collectionpoint_id` int(11),
  `time` datetime NOT NULL,
  `vehicle_id` int(11),
  `tour_id` int(11),
  `latitude` double,
  `longitude` double,
  `comment` varchar(255),
  `rating` int(11),
  PRIMARY KEY (`id`),
  KEY `FK_cleaning_event_collectionvat_id` (`bin_id`),
  KEY `FK_cleaning_event_collectionpoint_id` (`collectionpoint_id`),
  KEY `FK_cleaning_event_vehicle_id` (`vehicle_id`),
  KEY `FK_cleaning_event_tour_id` (`tour_id`),
  CONSTRAINT `FK_cleaning_event_collectionpoint_id` FOREIGN KEY (`collectionpoint_id`) REFERENCES `collectionpoint` (`id`),
  CONSTRAINT `FK_cleaning_event_collectionvat_id` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`),
  CONSTRAINT `FK_cleaning_event_tour_id` FOREIGN KEY (`tour_id`) REFERENCES `tour` (`id`),
  CONSTRAINT `FK_cleaning_event_vehicle_id` FOREIGN KEY (`vehicle_id`) REFERENCES `vehicle` (`id`)
);

CREATE TABLE `cluster` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_clusterset` int(11),
  `groupname` text,
  `avg_speed_collection` double,
  `color` int(11),
  `first_fraction_weight_calculation_type` double,
  `static_weight_first_fraction` double,
  `last_change` datetime,
  `id_vehicle` int(11),
  `allow_overload` smallint(6) NOT NULL DEFAULT 0,
  `connections_overhead` smallint(6) NOT NULL DEFAULT 0,
  `avg_speed_connection` double NOT NULL DEFAULT 0,
  `dump_duration` smallint(6) NOT NULL DEFAULT 1,
  `minimum_connection_length` double DEFAULT 0,
  `dump_zone` double DEFAULT 0,
  `id_tour` int(11),
  `avg_speed_approach` double DEFAULT 0,
  `avg_speed_dump_driving` double DEFAULT 0,
  `avg_speed_dump` double DEFAULT 0,
  `avg_speed_return` double DEFAULT 0,
  `dump_at_end` int(11) DEFAULT 0,
  `start_weight` double DEFAULT 0,
  `use_collectionpoint_servicetime` int(11) DEFAULT 0,
  `use_bin_servicetime` int(11) DEFAULT 0,
  `use_bin_alternative_servicetime` int(11) NOT NULL DEFAULT 0,
  `sequence` int(11) DEFAULT 0,
  `comment` text,
  `use_custom_speeds` int(11) DEFAULT 0,
  `loading_percentage` double NOT NULL DEFAULT 100,
  `first_fraction_alternative_density_compressed` double DEFAULT 0,
  `collections_per_year` text,
  `loaders` int(11) NOT NULL DEFAULT 1,
  `break_duration1` int(11),
  `setup_duration` int(10) unsigned DEFAULT 0,
  `hard_category_filter` varchar(255),
  `use_bin_collectiontime` int(11) DEFAULT 0,
  `id_staff_drop_off_location` int(11),
  `is_template` int(11) NOT NULL DEFAULT 0,
  `auto_optimization_locked` int(11) DEFAULT 0,
  `break_time1` double,
  `start_time` double,
  `optimization_begin_latitude` double,
  `optimization_begin_longitude` double,
  `bin_groups` varchar(255),
  `use_bin_type_kind` int(11) DEFAULT 1,
  `use_bag_type_kind` int(11) DEFAULT 1,
  `follow_up_cluster_id` int(11),
  `is_flash_lightning_speed_mode_on` int(11) DEFAULT 0,
  `provision_quota` double NOT NULL DEFAULT 100,
  `parent_id` int(11),
  PRIMARY KEY (`id`),
  KEY `FK_cluster_vehicle` (`id_vehicle`),
  KEY `FK_cluster_staff_drop_off_location` (`id_staff_drop_off_location`),
  KEY `FK_cluster_follow_up_cluster_id` (`follow_up_cluster_id`),
  KEY `FK_cluster_parent_id` (`parent_id`),
  CONSTRAINT `FK_cluster_follow_up_cluster_id` FOREIGN KEY (`follow_up_cluster_id`) REFERENCES `cluster` (`id`) ON DELETE CASCADE ON UPDATE SET NULL,
  CONSTRAINT `FK_cluster_parent_id` FOREIGN KEY (`parent_id`) REFERENCES `cluster` (`id`) ON DELETE NO ACTION ON UPDATE CASCADE,
  CONSTRAINT `FK_cluster_staff_drop_off_location` FOREIGN KEY (`id_staff_drop_off_location`) REFERENCES `vehicle_location` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_cluster_vehicle` FOREIGN KEY (`id_vehicle`) REFERENCES `vehicle` (`id`) ON DELETE SET NULL ON UPDATE CASCADE
);

CREATE TABLE `cluster_bin` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `cluster_id` int(11) NOT NULL,
  `bin_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_cluster_bin_cluster_id` (`cluster_id`),
  KEY `FK_cluster_bin_bin_id` (`bin_id`),
  CONSTRAINT `FK_cluster_bin_bin_id` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`),
  CONSTRAINT `FK_cluster_bin_cluster_id` FOREIGN KEY (`cluster_id`) REFERENCES `cluster` (`id`)
);

CREATE TABLE `cluster_bin_type` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `cluster_id` int(11) NOT NULL,
  `type_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_cluster_bin_type_cluster` (`cluster_id`),
  KEY `FK_cluster_bin_type_bin_type` (`type_id`),
  CONSTRAINT `FK_cluster_bin_type_bin_type` FOREIGN KEY (`type_id`) REFERENCES `bin_type` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
  CONSTRAINT `FK_cluster_bin_type_cluster` FOREIGN KEY (`cluster_id`) REFERENCES `cluster` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `cluster_collection_tariff` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `cluster_id` int(11) NOT NULL,
  `collection_tariff_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_cluster_collection_tariff_cluster` (`cluster_id`),
  KEY `FK_cluster_collection_tariff_collection_tariff` (`collection_tariff_id`),
  CONSTRAINT `FK_cluster_collection_tariff_cluster` FOREIGN KEY (`cluster_id`) REFERENCES `cluster` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
  CONSTRAINT `FK_cluster_collection_tariff_collection_tariff` FOREIGN KEY (`collection_tariff_id`) REFERENCES `collection_tariff` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `cluster_collectionpoint` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_cluster` int(11) NOT NULL,
  `id_collectionpoint` int(11) NOT NULL,
  `selected_intervals` varchar(255),
  PRIMARY KEY (`id`),
  KEY `FK_cluster_collectionpoint_id_cluster` (`id_cluster`),
  KEY `FK_cluster_collectionpoint_id_collectionpoint` (`id_collectionpoint`),
  CONSTRAINT `FK_cluster_collectionpoint_id_cluster` FOREIGN KEY (`id_cluster`) REFERENCES `cluster` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_cluster_collectionpoint_id_collectionpoint` FOREIGN KEY (`id_collectionpoint`) REFERENCES `collectionpoint` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `cluster_collectionpoint_type` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_cluster` int(11) NOT NULL,
  `id_collectionpoint_type` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_cluster_collectionpoint_type_id_cluster` (`id_cluster`),
  KEY `FK_cluster_collectionpoint_type_id_type` (`id_collectionpoint_type`),
  CONSTRAINT `FK_cluster_collectionpoint_type_id_cluster` FOREIGN KEY (`id_cluster`) REFERENCES `cluster` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_cluster_collectionpoint_type_id_type` FOREIGN KEY (`id_collectionpoint_type`) REFERENCES `collectionpoint_type` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `cluster_route_generator` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `generator_weekday` int(11),
  `generator_start` datetime,
  `generator_end` datetime,
  `generator_interval` int(11) NOT NULL,
  `cluster_id` int(11),
  `min_fill_level` double,
  `fraction_id` int(11),
  `collections_per_year` varchar(255),
  `refresh_tour_sequences` smallint(6) NOT NULL DEFAULT 1,
  `generate_route_to_navigate` smallint(6) NOT NULL DEFAULT 1,
  `id_begin` int(11) NOT NULL,
  `id_end` int(11) NOT NULL,
  `id_dump` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_cluster_route_generator_cluster_id` (`cluster_id`),
  KEY `FK_cluster_route_generator_start_location` (`id_begin`),
  KEY `FK_cluster_route_generator_end_location` (`id_end`),
  KEY `FK_cluster_route_generator_dump_location` (`id_dump`),
  CONSTRAINT `FK_cluster_route_generator_cluster_id` FOREIGN KEY (`cluster_id`) REFERENCES `cluster` (`id`),
  CONSTRAINT `FK_cluster_route_generator_dump_location` FOREIGN KEY (`id_dump`) REFERENCES `dump_location` (`id`),
  CONSTRAINT `FK_cluster_route_generator_end_location` FOREIGN KEY (`id_end`) REFERENCES `vehicle_location` (`id`),
  CONSTRAINT `FK_cluster_route_generator_start_location` FOREIGN KEY (`id_begin`) REFERENCES `vehicle_location` (`id`)
);

CREATE TABLE `clusterset` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_scenario` int(11),
  `name` varchar(255),
  `last_change` datetime,
  `is_synchronized` int(11) DEFAULT 0,
  `fraction_id` int(11),
  `effective_date` datetime,
  PRIMARY KEY (`id`),
  KEY `FK_clusterset_fraction_id` (`fraction_id`),
  CONSTRAINT `FK_clusterset_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION
);

CREATE TABLE `collection_event` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `date` date GENERATED ALWAYS AS (cast(`time` as date)) VIRTUAL,
  `time` datetime,
  `weight` double,
  `bin_id` int(11),
  `last_change` timestamp NULL DEFAULT current_timestamp() ON UPDATE current_timestamp(),
  `id_waypoint` int(11),
  `id_vehicle` int(11),
  `fill_level` double DEFAULT 0,
  `tour_id` int(11),
  `latitude` double DEFAULT 0,
  `longitude` double DEFAULT 0,
  `chipnumber` varchar(255),
  `chipnumber_alternative` varchar(255) NOT NULL,
  `weight_corrected` double DEFAULT 0,
  `comment` text,
  `lifter` int(11) NOT NULL DEFAULT 0,
  `is_exported` int(11) DEFAULT 0,
  `scale_id` text,
  `slipnumber` text,
  `error` text,
  `status` text,
  `scale_type` int(11),
  `collectionpoint_id` int(11),
  `contamination_score` double unsigned,
  `contamination_score_time` datetime,
  `is_locked` bit(1) NOT NULL DEFAULT b'0',
  `external_id` text,
  PRIMARY KEY (`id`),
  KEY `FK_collectionevent_id_waypoint_waypoint_id` (`id_waypoint`),
  KEY `FK_collectionevent_id_vehicle_vehicle_id` (`id_vehicle`),
  KEY `FK_collection_event_tour_id` (`tour_id`),
  KEY `FK_collectionevent_collectionpoint_id` (`collectionpoint_id`),
  KEY `FK_collection_event_bin_id` (`bin_id`),
  KEY `INDEX_collection_event_time` (`time` DESC),
  KEY `INDEX_collection_event_date_id_vehicle` (`date`,`id_vehicle`),
  CONSTRAINT `FK_collection_event_bin_id` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_collection_event_tour_id` FOREIGN KEY (`tour_id`) REFERENCES `tour` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_collectionevent_collectionpoint_id` FOREIGN KEY (`collectionpoint_id`) REFERENCES `collectionpoint` (`id`) ON DELETE SET NULL,
  CONSTRAINT `FK_collectionevent_id_vehicle_vehicle_id` FOREIGN KEY (`id_vehicle`) REFERENCES `vehicle` (`id`) ON DELETE SET NULL ON UPDATE SET NULL,
  CONSTRAINT `FK_collectionevent_id_waypoint_waypoint_id` FOREIGN KEY (`id_waypoint`) REFERENCES `waypoint` (`id`) ON DELETE SET NULL ON UPDATE SET NULL
);

CREATE TABLE `collection_event_detected_fraction` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `collection_event_id` int(11) NOT NULL,
  `fraction_id` int(11),
  `percentage` double unsigned NOT NULL,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_collection_event_id_fraction_id` (`collection_event_id`,`fraction_id`),
  KEY `FK_collection_event_detected_fraction_fraction` (`fraction_id`),
  CONSTRAINT `FK_collection_event_detected_fraction_collection_event` FOREIGN KEY (`collection_event_id`) REFERENCES `collection_event` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_collection_event_detected_fraction_fraction` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE SET NULL ON UPDATE SET NULL,
  CONSTRAINT `CHK_Percentage` CHECK (`percentage` >= 0 and `percentage` <= 1)
);

CREATE TABLE `collection_event_picture` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `collection_event_id` int(11) NOT NULL,
  `image` longblob NOT NULL,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  PRIMARY KEY (`id`),
  KEY `FK_collection_event_picture_collection_event` (`collection_event_id`),
  CONSTRAINT `FK_collection_event_picture_collection_event` FOREIGN KEY (`collection_event_id`) REFERENCES `collection_event` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `collection_exception` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `exception_date` datetime NOT NULL,
  `replacement_date` datetime,
  `id_fraction` int(11),
  `description` varchar(255),
  `id_tour` int(11),
  `zone` varchar(255),
  `groupname` varchar(255),
  `external_id` varchar(255),
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  PRIMARY KEY (`id`),
  KEY `FK_collection_exception_tour_id` (`id_tour`),
  CONSTRAINT `FK_collection_exception_tour_id` FOREIGN KEY (`id_tour`) REFERENCES `tour` (`id`)
);

CREATE TABLE `collection_service` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `description` text,
  `servicetime` int(11) NOT NULL DEFAULT 0,
  `external_id` text,
  `workload_factor` decimal(5,2) NOT NULL DEFAULT 1.00,
  PRIMARY KEY (`id`)
);

CREATE TABLE `collection_tariff` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `description` text,
  `description_app` varchar(255),
  `fraction_id` int(11),
  `default_bin_type_id` int(11),
  `collections_per_year` double DEFAULT 0,
  `code` text,
  `external_id` text,
  `tax_rate` double,
  `groupname` varchar(255),
  `external_groupname` varchar(255),
  `category` varchar(255),
  `external_category` varchar(255),
  `account_number` varchar(255),
  `cost_center` varchar(255),
  `cost_type` varchar(255),
  `cost_location` varchar(255),
  `cost_payer` varchar(255),
  `cost_process` varchar(255),
  `is_basic_charge` int(11) NOT NULL DEFAULT 0,
  `service_type` int(11) NOT NULL,
  `service_billing_model` int(11),
  `season_start` int(11),
  `season_end` int(11),
  `concurrent_usage` int(10) unsigned NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_collection_tariff_fraction_id` (`fraction_id`),
  KEY `FK_collection_tariff_bin_type_id` (`default_bin_type_id`),
  CONSTRAINT `FK_collection_tariff_bin_type_id` FOREIGN KEY (`default_bin_type_id`) REFERENCES `bin_type` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_collection_tariff_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION
);

CREATE TABLE `collection_tariff_link` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `created` datetime NOT NULL DEFAULT current_timestamp(),
  `collection_tariff_id` int(11) NOT NULL,
  `linked_collection_tariff_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_collection_tariff_id_linked_collection_tariff_id` (`collection_tariff_id`,`linked_collection_tariff_id`),
  KEY `FK_linked_collection_tariff_id_collection_tariff` (`linked_collection_tariff_id`),
  CONSTRAINT `FK_collection_tariff_id_collection_tariff` FOREIGN KEY (`collection_tariff_id`) REFERENCES `collection_tariff` (`id`),
  CONSTRAINT `FK_linked_collection_tariff_id_collection_tariff` FOREIGN KEY (`linked_collection_tariff_id`) REFERENCES `collection_tariff` (`id`)
);

CREATE TABLE `collection_tariff_price` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `collection_tariff_id` int(11) NOT NULL,
  `waste_contractor_id` int(11),
  `waste_contractor_price` double,
  `customer_price` double,
  `valid_from` datetime NOT NULL DEFAULT current_timestamp(),
  PRIMARY KEY (`id`),
  KEY `FK_collection_tariff_price_collection_tariff` (`collection_tariff_id`),
  KEY `FK_collection_tariff_price_waste_contractor` (`waste_contractor_id`),
  CONSTRAINT `FK_collection_tariff_price_collection_tariff` FOREIGN KEY (`collection_tariff_id`) REFERENCES `collection_tariff` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_collection_tariff_price_waste_contractor` FOREIGN KEY (`waste_contractor_id`) REFERENCES `waste_contractor` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `collectionpoint` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `servicetime` double DEFAULT 0,
  `weight_per_person_and_year` double DEFAULT 0,
  `alternative_weight_per_person_and_year` double DEFAULT 0,
  `collection_side` varchar(255),
  `street` varchar(255),
  `housenumber` varchar(255),
  `zipcode` varchar(255),
  `city` varchar(255),
  `country` varchar(255),
  `name` varchar(255),
  `comment` text,
  `heading` double,
  `inhabitants` double,
  `last_change` datetime,
  `weight3` double DEFAULT 0,
  `topnumber` varchar(255),
  `district` varchar(255),
  `owner_name` text,
  `groupname` varchar(255),
  `created` datetime,
  `week_parity` int(11) DEFAULT 0,
  `pickup_point_description` text,
  `id_house_management` int(11),
  `radius` double DEFAULT 0,
  `region` text,
  `building` varchar(255),
  `inhabitants2` double DEFAULT 0,
  `tops` double DEFAULT 0,
  `charge_id` varchar(255),
  `id_service` int(11),
  `is_bag_collection` int(11) DEFAULT 0,
  `id_type` int(11),
  `external_id` mediumtext,
  `pickup_point_street` text,
  `pickup_point_housenumber` text,
  `pickup_point_zipcode` text,
  `pickup_point_city` text,
  `location_information` text,
  `latitude` double DEFAULT 0,
  `longitude` double DEFAULT 0,
  `pickup_point_latitude` double DEFAULT 0,
  `pickup_point_longitude` double DEFAULT 0,
  `is_deleted` int(11) DEFAULT 0,
  `pickup_point_external_id` text,
  `zone` text,
  `pickup_point_last_change` datetime,
  `owner_number` text,
  `owner_phonenumber` text,
  `owner_email` varchar(255),
  `facility_number` text,
  `coordinate_x` double DEFAULT 0,
  `coordinate_y` double DEFAULT 0,
  `coordinate_format` int(11) DEFAULT 0,
  `industry_branch_id` int(11),
  `debitor` text,
  `is_lockable` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_collectionpoint_type` (`id_type`),
  KEY `FK_collectionpoint_house_management` (`id_house_management`),
  KEY `FK_collectionpoint_collection_service` (`id_service`),
  KEY `FK_collectionpoint_industry_branch` (`industry_branch_id`),
  KEY `INDEX_collectionpoint_is_deleted_name_id` (`is_deleted`,`name`,`id`),
  CONSTRAINT `FK_collectionpoint_collection_service` FOREIGN KEY (`id_service`) REFERENCES `collection_service` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION,
  CONSTRAINT `FK_collectionpoint_house_management` FOREIGN KEY (`id_house_management`) REFERENCES `house_management` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_collectionpoint_industry_branch` FOREIGN KEY (`industry_branch_id`) REFERENCES `industry_branch` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION,
  CONSTRAINT `FK_collectionpoint_type` FOREIGN KEY (`id_type`) REFERENCES `collectionpoint_type` (`id`) ON DELETE SET NULL ON UPDATE CASCADE
);

CREATE TABLE `collectionpoint_collection_tariff` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `collectionpoint_id` int(11) NOT NULL,
  `collection_tariff_id` int(11) NOT NULL,
  `valid_from` datetime NOT NULL DEFAULT current_timestamp(),
  `valid_until` datetime,
  PRIMARY KEY (`id`),
  KEY `FK_collectionpoint_collection_tariff_collectionpoint` (`collectionpoint_id`),
  KEY `FK_collectionpoint_collection_tariff_collection_tariff` (`collection_tariff_id`),
  CONSTRAINT `FK_collectionpoint_collection_tariff_collection_tariff` FOREIGN KEY (`collection_tariff_id`) REFERENCES `collection_tariff` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_collectionpoint_collection_tariff_collectionpoint` FOREIGN KEY (`collectionpoint_id`) REFERENCES `collectionpoint` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `collectionpoint_tour` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `collectionpoint_id` int(11) NOT NULL,
  `tour_id` int(11) NOT NULL,
  `sequence` int(11),
  `latitude` double NOT NULL DEFAULT 0,
  `longitude` double NOT NULL DEFAULT 0,
  `pickup_info` text,
  `bin_info` text,
  `bin_ids` text,
  `valid_from` datetime NOT NULL DEFAULT current_timestamp(),
  `valid_until` datetime,
  `is_inactive` int(11) DEFAULT 0,
  `selected_intervals` varchar(255),
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `object_marker_id` int(11),
  PRIMARY KEY (`id`),
  KEY `FK_collectionpoint_tour_id_collectionpoint` (`collectionpoint_id`),
  KEY `FK_collectionpoint_tour_id_tour` (`tour_id`),
  KEY `FK_collectionpoint_tour_object_marker` (`object_marker_id`),
  CONSTRAINT `FK_collectionpoint_tour_id_collectionpoint` FOREIGN KEY (`collectionpoint_id`) REFERENCES `collectionpoint` (`id`),
  CONSTRAINT `FK_collectionpoint_tour_id_tour` FOREIGN KEY (`tour_id`) REFERENCES `tour` (`id`),
  CONSTRAINT `FK_collectionpoint_tour_object_marker` FOREIGN KEY (`object_marker_id`) REFERENCES `object_marker` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION
);

CREATE TABLE `collectionpoint_type` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `category` int(11) NOT NULL DEFAULT 0,
  `icon` int(11) NOT NULL DEFAULT 0,
  `size` int(11) NOT NULL DEFAULT 0,
  `color` int(11) DEFAULT -16711936,
  `external_id` varchar(255),
  PRIMARY KEY (`id`)
);

CREATE TABLE `community` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255),
  `zipcode` varchar(255),
  `code` text,
  `inhabitants` double DEFAULT 0,
  `default_inhabitants_per_address` double DEFAULT 0,
  `tariff_id` int(11),
  `last_change` datetime,
  `global_location_number` varchar(255),
  `street` varchar(255),
  `housenumber` varchar(255),
  `city` varchar(255),
  `state` varchar(255),
  `country` int(11),
  `industry_branch_id` int(11),
  `debitor` text,
  `groupname` varchar(255),
  `external_id` text,
  `email` varchar(255) NOT NULL,
  `vatin` varchar(255) NOT NULL,
  PRIMARY KEY (`id`),
  UNIQUE KEY `name_UNIQUE` (`name`),
  KEY `FK_community_community_tariff_id` (`tariff_id`),
  KEY `FK_community_industry_branch_id` (`industry_branch_id`),
  CONSTRAINT `FK_community_community_tariff_id` FOREIGN KEY (`tariff_id`) REFERENCES `community_tariff` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION,
  CONSTRAINT `FK_community_industry_branch_id` FOREIGN KEY (`industry_branch_id`) REFERENCES `industry_branch` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION
);

CREATE TABLE `community_collection_tariff` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `community_id` int(11) NOT NULL,
  `collection_tariff_id` int(11) NOT NULL,
  `valid_from` date NOT NULL DEFAULT curdate(),
  `valid_until` date,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  PRIMARY KEY (`id`),
  KEY `FK_community_collection_tariff_community_id` (`community_id`),
  KEY `FK_community_collection_tariff_collection_tariff_id` (`collection_tariff_id`),
  CONSTRAINT `FK_community_collection_tariff_collection_tariff_id` FOREIGN KEY (`collection_tariff_id`) REFERENCES `collection_tariff` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
  CONSTRAINT `FK_community_collection_tariff_community_id` FOREIGN KEY (`community_id`) REFERENCES `community` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION
);

CREATE TABLE `community_fraction_density` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `fraction_id` int(11) NOT NULL,
  `community_id` int(11) NOT NULL,
  `density_compressed` double DEFAULT 0,
  `density_uncompressed` double DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_community_fraction_density_fraction_id` (`fraction_id`),
  KEY `FK_community_fraction_density_community_id` (`community_id`),
  CONSTRAINT `FK_community_fraction_density_community_id` FOREIGN KEY (`community_id`) REFERENCES `community` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_community_fraction_density_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `community_fraction_waste_contractor` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `community_id` int(11) NOT NULL,
  `fraction_id` int(11) NOT NULL,
  `waste_contractor_id` int(11) NOT NULL,
  `valid_from` datetime NOT NULL DEFAULT current_timestamp(),
  `valid_until` datetime,
  PRIMARY KEY (`id`),
  KEY `FK_community_fraction_waste_contractor_community` (`community_id`),
  KEY `FK_community_fraction_waste_contractor_fraction` (`fraction_id`),
  KEY `FK_community_fraction_waste_contractor_waste_contractor` (`waste_contractor_id`),
  CONSTRAINT `FK_community_fraction_waste_contractor_community` FOREIGN KEY (`community_id`) REFERENCES `community` (`id`),
  CONSTRAINT `FK_community_fraction_waste_contractor_fraction` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`),
  CONSTRAINT `FK_community_fraction_waste_contractor_waste_contractor` FOREIGN KEY (`waste_contractor_id`) REFERENCES `waste_contractor` (`id`)
);

CREATE TABLE `community_region` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `community_id` int(11),
  `name` varchar(255),
  `coordinates` text,
  PRIMARY KEY (`id`),
  KEY `FK_community_region_community` (`community_id`),
  CONSTRAINT `FK_community_region_community` FOREIGN KEY (`community_id`) REFERENCES `community` (`id`)
);

CREATE TABLE `community_tariff` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `description` text,
  `last_change` datetime,
  `type` varchar(255),
  `code` varchar(255),
  `external_id` varchar(255),
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_community_tariff_name` (`name`)
);

CREATE TABLE `complaint` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `collectionpoint_id` int(11),
  `comment` text,
  `created_date` datetime NOT NULL DEFAULT current_timestamp(),
  `time` datetime,
  `execution_state` int(11) NOT NULL DEFAULT 0,
  `vehicle_id` int(11),
  `tour_id` int(11),
  `processed_date` datetime,
  `complaint_type_id` int(11),
  `complaint_category_id` int(10) unsigned,
  `complaint_result_id` int(10) unsigned,
  `contact` text,
  `planned_date` datetime,
  `planned_tour_id` int(11),
  `processed_tour_id` int(11),
  `processed_vehicle_id` int(11),
  `useraccount` varchar(255),
  `bin_volume` int(11),
  `phone_number` varchar(255),
  `waste_contractor_id` int(11),
  `bin_id` int(11),
  `feedback` text,
  `last_change_useraccount` varchar(255),
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `original_pickup_date` datetime,
  `invoiceable` bit(1) NOT NULL DEFAULT b'0',
  `invoice_planned_date` datetime,
  `amount` double,
  `amount_unit` int(10) unsigned,
  `released` bit(1) NOT NULL DEFAULT b'0',
  PRIMARY KEY (`id`),
  KEY `FK_complaint_vehicle` (`vehicle_id`),
  KEY `FK_complaint_tour` (`tour_id`),
  KEY `FK_complaint_collectionpoint` (`collectionpoint_id`),
  KEY `FK_complaint_complaint_type` (`complaint_type_id`),
  KEY `FK_complaint_planned_tour_id_tour_id` (`planned_tour_id`),
  KEY `FK_complaint_processed_tour_id_tour_id` (`processed_tour_id`),
  KEY `FK_complaint_processed_vehicle_id_vehicle_id` (`processed_vehicle_id`),
  KEY `FK_complaint_waste_contractor` (`waste_contractor_id`),
  KEY `FK_complaint_bin` (`bin_id`),
  KEY `FK_complaint_complaint_category` (`complaint_category_id`),
  KEY `FK_complaint_complaint_result` (`complaint_result_id`),
  CONSTRAINT `FK_complaint_bin` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_complaint_collectionpoint` FOREIGN KEY (`collectionpoint_id`) REFERENCES `collectionpoint` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_complaint_complaint_category` FOREIGN KEY (`complaint_category_id`) REFERENCES `complaint_category` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_complaint_complaint_result` FOREIGN KEY (`complaint_result_id`) REFERENCES `complaint_result` (`id`),
  CONSTRAINT `FK_complaint_complaint_type` FOREIGN KEY (`complaint_type_id`) REFERENCES `complaint_type` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_complaint_planned_tour_id_tour_id` FOREIGN KEY (`planned_tour_id`) REFERENCES `tour` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_complaint_processed_tour_id_tour_id` FOREIGN KEY (`processed_tour_id`) REFERENCES `tour` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_complaint_processed_vehicle_id_vehicle_id` FOREIGN KEY (`processed_vehicle_id`) REFERENCES `vehicle` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_complaint_tour` FOREIGN KEY (`tour_id`) REFERENCES `tour` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_complaint_vehicle` FOREIGN KEY (`vehicle_id`) REFERENCES `vehicle` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_complaint_waste_contractor` FOREIGN KEY (`waste_contractor_id`) REFERENCES `waste_contractor` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION
);

CREATE TABLE `complaint_category` (
  `id` int(10) unsigned NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `fraction_id` int(11),
  PRIMARY KEY (`id`),
  KEY `FK_complaint_category_fraction_id` (`fraction_id`),
  CONSTRAINT `FK_complaint_category_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION
);

CREATE TABLE `complaint_picture` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `image` longblob NOT NULL,
  `complaint_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_complaint_picture_complaint` (`complaint_id`),
  CONSTRAINT `FK_complaint_picture_complaint` FOREIGN KEY (`complaint_id`) REFERENCES `complaint` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `complaint_planned_vehicle` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `complaint_id` int(11) NOT NULL,
  `vehicle_id` int(11) NOT NULL,
  `created` datetime NOT NULL DEFAULT current_timestamp(),
  `created_by` varchar(255),
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_complaint_id_vehicle_id` (`complaint_id`,`vehicle_id`),
  KEY `FK_complaint_planned_vehicle_vehicle` (`vehicle_id`),
  CONSTRAINT `FK_complaint_planned_vehicle_complaint` FOREIGN KEY (`complaint_id`) REFERENCES `complaint` (`id`),
  CONSTRAINT `FK_complaint_planned_vehicle_vehicle` FOREIGN KEY (`vehicle_id`) REFERENCES `vehicle` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `complaint_result` (
  `id` int(10) unsigned NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  PRIMARY KEY (`id`)
);

CREATE TABLE `complaint_type` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `kind` int(11) DEFAULT 0,
  `fraction_id` int(11),
  PRIMARY KEY (`id`),
  KEY `FK_complaint_type_fraction_id` (`fraction_id`),
  CONSTRAINT `FK_complaint_type_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION
);

CREATE TABLE `condition_definition` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `field_name` varchar(255),
  `operators` int(11),
  `type` int(11) NOT NULL,
  `implementation` varchar(255),
  PRIMARY KEY (`id`)
);

CREATE TABLE `condition_value` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_condition` int(11) NOT NULL,
  `value` varchar(255) NOT NULL,
  `name` varchar(255),
  PRIMARY KEY (`id`),
  KEY `FK_condition_value_id_condition` (`id_condition`),
  CONSTRAINT `FK_condition_value_id_condition` FOREIGN KEY (`id_condition`) REFERENCES `condition_definition` (`id`)
);

CREATE TABLE `container` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `container_type_id` int(11),
  `container_depot_id` int(11),
  `customer_location_id` int(11),
  `number` varchar(255),
  `last_change` datetime NOT NULL DEFAULT current_timestamp() ON UPDATE current_timestamp(),
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_container_number` (`number`),
  KEY `FK_container_container_type` (`container_type_id`),
  CONSTRAINT `FK_container_container_type` FOREIGN KEY (`container_type_id`) REFERENCES `container_type` (`id`)
);

CREATE TABLE `container_compatibility_class` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `container_kind` smallint(6) NOT NULL,
  PRIMARY KEY (`id`)
);

CREATE TABLE `container_depot` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `street` varchar(255),
  `housenumber` varchar(255),
  `topnumber` varchar(255),
  `zipcode` varchar(255),
  `city` varchar(255),
  `district` varchar(255),
  `country` int(11) DEFAULT 0,
  `longitude` double DEFAULT 0,
  `latitude` double DEFAULT 0,
  `servicetime` int(11) DEFAULT 0,
  `last_change` datetime NOT NULL DEFAULT current_timestamp() ON UPDATE current_timestamp(),
  `type` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_container_depot_name` (`name`)
);

CREATE TABLE `container_depot_inventory` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `container_depot_id` int(11) NOT NULL,
  `container_type_id` int(11) NOT NULL,
  `count` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_containerdepotinventory_containerdepot_id` (`container_depot_id`),
  KEY `FK_containerdepotinventory_containertype_id` (`container_type_id`),
  CONSTRAINT `FK_containerdepotinventory_containerdepot_id` FOREIGN KEY (`container_depot_id`) REFERENCES `container_depot` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
  CONSTRAINT `FK_containerdepotinventory_containertype_id` FOREIGN KEY (`container_type_id`) REFERENCES `container_type` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `container_depot_time_window` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `time_window_start` int(11) NOT NULL DEFAULT 0,
  `time_window_end` int(11) NOT NULL DEFAULT 0,
  `container_depot_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_container_depot_time_window_container_depot_id` (`container_depot_id`),
  CONSTRAINT `FK_container_depot_time_window_container_depot_id` FOREIGN KEY (`container_depot_id`) REFERENCES `container_depot` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `container_slot` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `vehicle_id` int(11) NOT NULL,
  PRIMARY KEY (`id`)
);

CREATE TABLE `container_slot_loading_config` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `empty_count` int(11) NOT NULL DEFAULT 0,
  `loaded_count` int(11) NOT NULL DEFAULT 0,
  `container_slot_id` int(11) NOT NULL,
  `container_compatibility_class_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_container_slot_container_slot_group` (`container_slot_id`),
  KEY `FK_container_slot_container_compatibility_class_id` (`container_compatibility_class_id`),
  CONSTRAINT `FK_container_slot_container_compatibility_class_id` FOREIGN KEY (`container_compatibility_class_id`) REFERENCES `container_compatibility_class` (`id`) ON UPDATE NO ACTION
);

CREATE TABLE `container_type` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255),
  `servicetime` int(11) NOT NULL DEFAULT 0,
  `dump_duration` int(11) NOT NULL DEFAULT 0,
  `image` blob,
  `can_only_be_stacked_on_top` smallint(6) NOT NULL DEFAULT 0,
  `container_compatibility_class_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_container_type_name` (`name`),
  KEY `FK_container_type_container_compatibility_class_id` (`container_compatibility_class_id`),
  CONSTRAINT `FK_container_type_container_compatibility_class_id` FOREIGN KEY (`container_compatibility_class_id`) REFERENCES `container_compatibility_class` (`id`) ON UPDATE NO ACTION
);

CREATE TABLE `cp_additional_address` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_collectionpoint` int(11) NOT NULL,
  `street` varchar(255),
  `housenumber` varchar(255),
  `topnumber` varchar(255),
  `zipcode` varchar(255),
  `city` varchar(255),
  `country` int(11) DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_cp_additional_addresses_id_collectionpoint` (`id_collectionpoint`),
  CONSTRAINT `FK_cp_additional_addresses_id_collectionpoint` FOREIGN KEY (`id_collectionpoint`) REFERENCES `collectionpoint` (`id`)
);

CREATE TABLE `customer` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `created` datetime NOT NULL DEFAULT current_timestamp(),
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `deleted_at` datetime,
  `reference_number` varchar(255),
  `name` varchar(255) NOT NULL,
  `description` text,
  `group_id` int(11),
  `industry_branch` varchar(255),
  `is_locked` bit(1) NOT NULL DEFAULT b'0',
  `external_id` json,
  `contact` varchar(255),
  `street` varchar(255),
  `housenumber` varchar(255),
  `topnumber` varchar(255),
  `zipcode` varchar(255),
  `city` varchar(255),
  `country` int(11),
  `email` varchar(255),
  `phone_number` varchar(255),
  `invoice_street` varchar(255),
  `invoice_housenumber` varchar(255),
  `invoice_topnumber` varchar(255),
  `invoice_zipcode` varchar(255),
  `invoice_city` varchar(255),
  `invoice_country` int(11),
  `invoice_email` varchar(255),
  PRIMARY KEY (`id`),
  KEY `FK_customer_customer_group` (`group_id`),
  CONSTRAINT `FK_customer_customer_group` FOREIGN KEY (`group_id`) REFERENCES `customer_group` (`id`)
);

CREATE TABLE `customer_group` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `external_id` varchar(255),
  `created` datetime NOT NULL DEFAULT current_timestamp(),
  `deleted` datetime,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  PRIMARY KEY (`id`)
);

CREATE TABLE `customer_location` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_customer` int(11) NOT NULL,
  `street` varchar(255),
  `housenumber` varchar(255),
  `zipcode` varchar(255),
  `city` varchar(255),
  `country` int(11) DEFAULT 0,
  `is_deleted` int(11) DEFAULT 0,
  `name` varchar(255),
  `description` text,
  `topnumber` varchar(255),
  `latitude` double DEFAULT 0,
  `longitude` double DEFAULT 0,
  `district` varchar(255),
  `last_change` datetime NOT NULL DEFAULT current_timestamp() ON UPDATE current_timestamp(),
  PRIMARY KEY (`id`),
  KEY `FK_customer_location_id_customer` (`id_customer`),
  CONSTRAINT `FK_customer_location_id_customer` FOREIGN KEY (`id_customer`) REFERENCES `customer` (`id`)
);

CREATE TABLE `customer_location_time_window` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `time_window_start` int(11) NOT NULL DEFAULT 0,
  `time_window_end` int(11) NOT NULL DEFAULT 0,
  `customer_location_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_custloc_time_window_customer_location` (`customer_location_id`),
  CONSTRAINT `FK_custloc_time_window_customer_location` FOREIGN KEY (`customer_location_id`) REFERENCES `customer_location` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `default_bin_values` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `volume` int(10) unsigned NOT NULL DEFAULT 0,
  `weight` double unsigned NOT NULL DEFAULT 0,
  `fraction_id` int(11) NOT NULL,
  `city` text,
  PRIMARY KEY (`id`),
  KEY `FK_DEFAULT_BIN_WEIGHT_FRACTION_ID` (`fraction_id`),
  CONSTRAINT `FK_DEFAULT_BIN_WEIGHT_FRACTION_ID` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `device` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255),
  `last_change` datetime NOT NULL,
  `imei` varchar(255) NOT NULL,
  `id_vehicle` int(11),
  `type` int(11) DEFAULT 0,
  `phone_number` bigint(20) unsigned DEFAULT 0,
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_device_IMEI` (`imei`),
  UNIQUE KEY `UNIQUE_device_name` (`name`),
  KEY `FK_device_id_vehicle` (`id_vehicle`),
  CONSTRAINT `FK_device_id_vehicle` FOREIGN KEY (`id_vehicle`) REFERENCES `vehicle` (`id`) ON DELETE SET NULL ON UPDATE CASCADE
);

CREATE TABLE `device_branch` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `device_id` int(11) NOT NULL,
  `branch_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  UNIQUE KEY `IX_UQ_device_id_branch_id` (`branch_id`,`device_id`),
  KEY `FK_device_branch_device_id` (`device_id`),
  CONSTRAINT `FK_device_branch_branch_id` FOREIGN KEY (`branch_id`) REFERENCES `branch` (`id`),
  CONSTRAINT `FK_device_branch_device_id` FOREIGN KEY (`device_id`) REFERENCES `device` (`id`)
);

CREATE TABLE `device_notification` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_device` int(11) NOT NULL,
  `notification_state` int(11) NOT NULL,
  `creation_date` datetime NOT NULL,
  `handled_date` datetime,
  PRIMARY KEY (`id`),
  KEY `FK_device_notification_id_device` (`id_device`),
  KEY `INDEX_device_notification_state` (`notification_state`),
  KEY `INDEX_device_notification_creation_date` (`creation_date`),
  KEY `INDEX_device_notification_handled_date` (`handled_date`),
  CONSTRAINT `FK_device_notification_id_device` FOREIGN KEY (`id_device`) REFERENCES `device` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `device_notification_change_configuration` (
  `id` int(11) NOT NULL,
  `key` int(11) NOT NULL,
  `value` longblob NOT NULL,
  PRIMARY KEY (`id`),
  CONSTRAINT `FK_device_notification_configuration_id_device_notification` FOREIGN KEY (`id`) REFERENCES `device_notification` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `device_notification_message` (
  `id` int(11) NOT NULL,
  `message` varchar(255),
  PRIMARY KEY (`id`),
  CONSTRAINT `FK_device_notification_message_id_device_notification` FOREIGN KEY (`id`) REFERENCES `device_notification` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `device_notification_requests` (
  `id` int(11) NOT NULL,
  `request_vehicle_list` bit(1) NOT NULL,
  `request_tour_list` bit(1) NOT NULL,
  `request_pointroute_list` bit(1) NOT NULL,
  `request_mission_lists` bit(1) NOT NULL DEFAULT b'0',
  PRIMARY KEY (`id`),
  CONSTRAINT `FK_device_notification_requests_id_device_notification` FOREIGN KEY (`id`) REFERENCES `device_notification` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `disposal` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `time` datetime NOT NULL,
  `keycard_code` varchar(255),
  `keycard_id` int(11),
  `waste_lock_id` int(11),
  `bin_id` int(11),
  `fraction_id` int(11),
  `weight` double,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `external_id` varchar(255),
  PRIMARY KEY (`id`),
  KEY `FK_disposal_keycard` (`keycard_id`),
  KEY `FK_disposal_waste_lock` (`waste_lock_id`),
  KEY `FK_disposal_bin` (`bin_id`),
  KEY `FK_disposal_fraction_id` (`fraction_id`),
  CONSTRAINT `FK_disposal_bin` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`),
  CONSTRAINT `FK_disposal_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_disposal_keycard` FOREIGN KEY (`keycard_id`) REFERENCES `keycard` (`id`),
  CONSTRAINT `FK_disposal_waste_lock` FOREIGN KEY (`waste_lock_id`) REFERENCES `waste_lock` (`id`)
);

CREATE TABLE `driver_notification` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `driver_id` int(11),
  `vehicle_id` int(11),
  `tour_id` int(11),
  `bin_id` int(11),
  `is_bin_emptied` bit(1),
  `comment` text,
  `time` datetime,
  `collectionpoint_id` int(11),
  `edit_state` int(11),
  `last_change` datetime DEFAULT current_timestamp() ON UPDATE current_timestamp(),
  `latitude` double DEFAULT 0,
  `longitude` double DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_driver_notification_driver` (`driver_id`),
  KEY `FK_driver_notification_vehicle` (`vehicle_id`),
  KEY `FK_driver_notification_tour` (`tour_id`),
  KEY `FK_driver_collectionpoint` (`collectionpoint_id`),
  KEY `INDEX_driver_notification_time` (`time`),
  KEY `FK_driver_notification_bin` (`bin_id`),
  CONSTRAINT `FK_driver_collectionpoint` FOREIGN KEY (`collectionpoint_id`) REFERENCES `collectionpoint` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_driver_notification_bin` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_driver_notification_driver` FOREIGN KEY (`driver_id`) REFERENCES `employee` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_driver_notification_tour` FOREIGN KEY (`tour_id`) REFERENCES `tour` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_driver_notification_vehicle` FOREIGN KEY (`vehicle_id`) REFERENCES `vehicle` (`id`) ON DELETE SET NULL ON UPDATE CASCADE
);

CREATE TABLE `driver_notification_picture` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `image` longblob NOT NULL,
  `driver_notification_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_driver_notification_picture` (`driver_notification_id`),
  CONSTRAINT `FK_driver_notification_picture` FOREIGN KEY (`driver_notification_id`) REFERENCES `driver_notification` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `dump_location` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `street` varchar(255),
  `housenumber` varchar(255),
  `zipcode` varchar(255),
  `city` varchar(255),
  `country` int(11),
  `last_change` datetime NOT NULL,
  `duration` bigint(20) unsigned,
  `region` longblob,
  `has_parking_lot` smallint(5) unsigned NOT NULL DEFAULT 1,
  `is_self_service` smallint(5) unsigned NOT NULL DEFAULT 0,
  `contact` varchar(255),
  `opening_hours` varchar(255),
  `code` varchar(255),
  `id_type` int(11),
  `latitude` double DEFAULT 0,
  `longitude` double DEFAULT 0,
  `released` int(11) NOT NULL DEFAULT 0,
  `staff_requirement_group` varchar(255),
  `staff_requirement_monday` int(11) DEFAULT 0,
  `staff_requirement_tuesday` int(11) DEFAULT 0,
  `staff_requirement_wednesday` int(11) DEFAULT 0,
  `staff_requirement_thursday` int(11) DEFAULT 0,
  `staff_requirement_friday` int(11) DEFAULT 0,
  `staff_requirement_saturday` int(11) DEFAULT 0,
  `staff_requirement_sunday` int(11) DEFAULT 0,
  `ignore_for_staff_planning` smallint(6) DEFAULT 0,
  `is_deleted` smallint(6) NOT NULL DEFAULT 0,
  `std_gln` varchar(255),
  `external_id` text,
  `community_id` int(11),
  `state` varchar(255),
  `waste_contractor_id` int(11),
  `min_tours` int(10) unsigned,
  `max_tours` int(10) unsigned,
  PRIMARY KEY (`id`),
  KEY `FK_dump_location_id_type` (`id_type`),
  KEY `FK_dump_location_community_id` (`community_id`),
  KEY `FK_dump_location_waste_contractor_id` (`waste_contractor_id`),
  CONSTRAINT `FK_dump_location_community_id` FOREIGN KEY (`community_id`) REFERENCES `community` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION,
  CONSTRAINT `FK_dump_location_id_type` FOREIGN KEY (`id_type`) REFERENCES `dump_location_types` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_dump_location_waste_contractor_id` FOREIGN KEY (`waste_contractor_id`) REFERENCES `waste_contractor` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `dump_location_default_staff` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `dump_location_id` int(11) NOT NULL,
  `employee_id` int(11) NOT NULL,
  `weekday` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_dump_location_default_staff_dump_location` (`dump_location_id`),
  KEY `FK_dump_location_default_staff_employee` (`employee_id`),
  CONSTRAINT `FK_dump_location_default_staff_dump_location` FOREIGN KEY (`dump_location_id`) REFERENCES `dump_location` (`id`),
  CONSTRAINT `FK_dump_location_default_staff_employee` FOREIGN KEY (`employee_id`) REFERENCES `employee` (`id`)
);

CREATE TABLE `dump_location_fractions` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_fraction` int(11) NOT NULL,
  `id_dumplocation` int(11) NOT NULL,
  `dump_amount` smallint(6) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_dumplocation_fractions_id_dumplocation` (`id_dumplocation`),
  KEY `FK_dump_location_fraction_fraction_id` (`id_fraction`),
  CONSTRAINT `FK_dump_location_fraction_fraction_id` FOREIGN KEY (`id_fraction`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_dumplocation_fractions_id_dumplocation` FOREIGN KEY (`id_dumplocation`) REFERENCES `dump_location` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `dump_location_time_window` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `time_window_start` int(11) NOT NULL DEFAULT 0,
  `time_window_end` int(11) NOT NULL DEFAULT 0,
  `dump_location_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_dump_location_time_window_dump_location_id` (`dump_location_id`),
  CONSTRAINT `FK_dump_location_time_window_dump_location_id` FOREIGN KEY (`dump_location_id`) REFERENCES `dump_location` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `dump_location_types` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `icon` longblob,
  PRIMARY KEY (`id`)
);

CREATE TABLE `employee` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255),
  `firstname` varchar(255),
  `lastname` varchar(255),
  `last_change` timestamp NULL DEFAULT current_timestamp(),
  `job` int(11) DEFAULT 0,
  `description` text,
  `employment` int(11) DEFAULT 0,
  `tariff` text,
  `image` longblob,
  `street` varchar(255),
  `housenumber` varchar(255),
  `zipcode` varchar(255),
  `city` varchar(255),
  `phone_number` varchar(255),
  `date_of_birth` datetime,
  `entry_date` datetime,
  `leaving_date` datetime,
  `contract_type_id` int(11),
  `has_driving_license` int(11) DEFAULT 0,
  `holiday_entitlement` double NOT NULL DEFAULT 0,
  `daily_workload` double NOT NULL DEFAULT 0,
  `ignore_for_staff_planning` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  UNIQUE KEY `name_UNIQUE` (`name`),
  KEY `FK_employee_employee_contract_type_id` (`contract_type_id`),
  CONSTRAINT `FK_employee_employee_contract_type_id` FOREIGN KEY (`contract_type_id`) REFERENCES `employee_contract_type` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION
);

CREATE TABLE `employee_availability` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_employee` int(11) NOT NULL,
  `begin` datetime NOT NULL,
  `end` datetime,
  PRIMARY KEY (`id`),
  KEY `FK_employee_availability_employee_id` (`id_employee`),
  CONSTRAINT `FK_employee_availability_employee_id` FOREIGN KEY (`id_employee`) REFERENCES `employee` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `employee_calendar_entry` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_employee` int(11) NOT NULL,
  `date` datetime NOT NULL,
  `state` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  UNIQUE KEY `IX_UQ_id_employee_date` (`id_employee`,`date`),
  CONSTRAINT `FK_employee_calendar_item_id_employee` FOREIGN KEY (`id_employee`) REFERENCES `employee` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `employee_contract_type` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_employee_contract_type_name` (`name`)
);

CREATE TABLE `employee_history` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_employee` int(11) NOT NULL,
  `id_vehicle` int(11),
  `type` int(11) NOT NULL DEFAULT 0,
  `event` int(11) NOT NULL DEFAULT 0,
  `time` datetime NOT NULL,
  `id_tour` int(11),
  `mileage_in_km` double,
  `compensate_overtime` int(11),
  `additional_worktime_duration` double DEFAULT 0,
  `additional_worktime_comment` double DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_employeehistory_employee` (`id_employee`),
  KEY `FK_employeehistory_vehicle` (`id_vehicle`),
  KEY `FK_employee_history_tour_id` (`id_tour`),
  CONSTRAINT `FK_employee_history_tour_id` FOREIGN KEY (`id_tour`) REFERENCES `tour` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_employeehistory_employee` FOREIGN KEY (`id_employee`) REFERENCES `employee` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_employeehistory_vehicle` FOREIGN KEY (`id_vehicle`) REFERENCES `vehicle` (`id`) ON DELETE SET NULL ON UPDATE CASCADE
);

CREATE TABLE `energy_consumption` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `tracking_id` int(11) NOT NULL,
  `time` datetime NOT NULL,
  `consumption_value` double NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_energy_consumption_tracking` (`tracking_id`),
  CONSTRAINT `FK_energy_consumption_tracking` FOREIGN KEY (`tracking_id`) REFERENCES `tracking` (`id`) ON DELETE CASCADE
);

CREATE TABLE `facility` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` text,
  `anl_gln` text NOT NULL,
  `dump_location_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_facility_dump_location_id` (`dump_location_id`),
  CONSTRAINT `FK_facility_dump_location_id` FOREIGN KEY (`dump_location_id`) REFERENCES `dump_location` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `facility_fraction` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `facility_id` int(11) NOT NULL,
  `fraction_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_facility_fraction_facility_id` (`facility_id`),
  KEY `FK_facility_fraction_fraction_id` (`fraction_id`),
  CONSTRAINT `FK_facility_fraction_facility_id` FOREIGN KEY (`facility_id`) REFERENCES `facility` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
  CONSTRAINT `FK_facility_fraction_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION
);

CREATE TABLE `fraction` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `default_large_vat_loading_time` int(11),
  `default_large_vat_volume` int(11),
  `default_small_vat_loading_time` int(11),
  `default_small_vat_volume` int(11),
  `default_trash_per_person` double,
  `density_compressed` double,
  `density_uncompressed` double,
  `name` varchar(255),
  `last_change` datetime,
  `price_per_ton` double DEFAULT 0,
  `color` int(11) DEFAULT 0,
  `shortname` varchar(255),
  `code` varchar(255),
  `description` text,
  `external_id` text,
  `external_name` varchar(255),
  `sequence` int(11) DEFAULT 0,
  `product_number` varchar(255),
  `product_name` varchar(255),
  `global_trade_item_number` bigint(20),
  `category` int(11) NOT NULL DEFAULT 1,
  `default_bag_volume` int(11),
  `default_collection_tariff_id` int(11),
  `ignore_wasteflow` smallint(6) NOT NULL DEFAULT 0,
  `groupname` varchar(255),
  `parent_fraction_id` int(11),
  PRIMARY KEY (`id`),
  KEY `FK_fraction_collection_tariff_id` (`default_collection_tariff_id`),
  KEY `FK_fraction_fraction_id` (`parent_fraction_id`),
  CONSTRAINT `FK_fraction_collection_tariff_id` FOREIGN KEY (`default_collection_tariff_id`) REFERENCES `collection_tariff` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_fraction_fraction_id` FOREIGN KEY (`parent_fraction_id`) REFERENCES `fraction` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION
);

CREATE TABLE `holiday` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `date` datetime NOT NULL,
  PRIMARY KEY (`id`)
);

CREATE TABLE `house_management` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `description` varchar(255) NOT NULL,
  `district` varchar(255) NOT NULL,
  `contact` varchar(255),
  `email` varchar(255),
  `phone_number` varchar(255),
  `reference_number` varchar(255),
  `fax` varchar(255),
  `company` varchar(255),
  `street` varchar(255) NOT NULL,
  `housenumber` varchar(255) NOT NULL,
  `topnumber` varchar(255) NOT NULL,
  `zipcode` varchar(255) NOT NULL,
  `city` varchar(255) NOT NULL,
  `country` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  UNIQUE KEY `name_UNIQUE` (`name`),
  UNIQUE KEY `reference_number_UNIQUE` (`reference_number`)
);

CREATE TABLE `industry_branch` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_industry_branch_name` (`name`)
);

CREATE TABLE `intersection` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255),
  `radius` double,
  `last_change` datetime,
  `latitude` double DEFAULT 0,
  `longitude` double DEFAULT 0,
  `altitude` double,
  `external_id` text,
  PRIMARY KEY (`id`)
);

CREATE TABLE `keycard` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `code` varchar(255) NOT NULL,
  `valid_from` datetime NOT NULL DEFAULT current_timestamp(),
  `valid_until` datetime,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `external_id` varchar(255),
  PRIMARY KEY (`id`)
);

CREATE TABLE `legacy_order_action` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `action_type` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_order_action_name` (`name`)
);

CREATE TABLE `legacy_order_dump_location` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `order_item_id` int(11) NOT NULL,
  `dump_location_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_order_dump_location_order_item` (`order_item_id`),
  KEY `FK_order_dump_location_dump_location` (`dump_location_id`),
  CONSTRAINT `FK_order_dump_location_dump_location` FOREIGN KEY (`dump_location_id`) REFERENCES `dump_location` (`id`) ON DELETE CASCADE ON UPDATE CASCADE,
  CONSTRAINT `FK_order_dump_location_order_item` FOREIGN KEY (`order_item_id`) REFERENCES `legacy_order_item` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `legacy_order_item` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `comment` text,
  `created_date` datetime NOT NULL DEFAULT current_timestamp() ON UPDATE current_timestamp(),
  `execution_date` datetime,
  `sequence` int(11),
  `container_id` int(11),
  `container_type_id` int(11),
  `order_action_id` int(11),
  `fraction_id` int(11),
  `last_change` datetime NOT NULL DEFAULT current_timestamp() ON UPDATE current_timestamp(),
  `count` int(11) NOT NULL DEFAULT 0,
  `orders_id` int(11) NOT NULL,
  `state` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_order_container` (`container_id`),
  KEY `FK_order_container_type` (`container_type_id`),
  KEY `FK_order_order_action` (`order_action_id`),
  KEY `FK_order_fraction` (`fraction_id`),
  KEY `FK_order_item_orders` (`orders_id`),
  CONSTRAINT `FK_order_container` FOREIGN KEY (`container_id`) REFERENCES `container` (`id`),
  CONSTRAINT `FK_order_container_type` FOREIGN KEY (`container_type_id`) REFERENCES `container_type` (`id`),
  CONSTRAINT `FK_order_fraction` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`),
  CONSTRAINT `FK_order_item_orders` FOREIGN KEY (`orders_id`) REFERENCES `legacy_orders` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
  CONSTRAINT `FK_order_order_action` FOREIGN KEY (`order_action_id`) REFERENCES `legacy_order_action` (`id`)
);

CREATE TABLE `legacy_order_optimization_job` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `guid` char(36) NOT NULL,
  `start` datetime,
  `end` datetime,
  `state` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_ORDER_OPT_JOB_GUID` (`guid`)
);

CREATE TABLE `legacy_order_time_window` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `time_window_start` int(11) NOT NULL DEFAULT 0,
  `time_window_end` int(11) NOT NULL DEFAULT 0,
  `orders_id` int(11),
  PRIMARY KEY (`id`),
  KEY `FK_order_time_window_orders` (`orders_id`),
  CONSTRAINT `FK_order_time_window_orders` FOREIGN KEY (`orders_id`) REFERENCES `legacy_orders` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `legacy_order_vehicle` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `vehicle_id` int(11) NOT NULL DEFAULT 0,
  `order_item_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_order_vehicle_vehicle` (`vehicle_id`),
  KEY `FK_order_vehicle_orderitem_id` (`order_item_id`),
  CONSTRAINT `FK_order_vehicle_orderitem_id` FOREIGN KEY (`order_item_id`) REFERENCES `legacy_order_item` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
  CONSTRAINT `FK_order_vehicle_vehicle` FOREIGN KEY (`vehicle_id`) REFERENCES `vehicle` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `legacy_orders` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `reference_number` varchar(255),
  `comment` text,
  `created_date` datetime NOT NULL DEFAULT current_timestamp() ON UPDATE current_timestamp(),
  `due_date` datetime,
  `customer_id` int(11),
  `customer_location_id` int(11),
  `last_change` datetime NOT NULL DEFAULT current_timestamp() ON UPDATE current_timestamp(),
  `state` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_orders_reference_number` (`reference_number`),
  KEY `FK_orders_customer_location` (`customer_location_id`),
  KEY `FK_orders_customer` (`customer_id`),
  CONSTRAINT `FK_orders_customer` FOREIGN KEY (`customer_id`) REFERENCES `customer` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION,
  CONSTRAINT `FK_orders_customer_location` FOREIGN KEY (`customer_location_id`) REFERENCES `customer_location` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION
);

CREATE TABLE `node` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `type` int(11),
  `comment` varchar(255),
  `id_arc` int(11),
  `sequence` int(11),
  `last_change` datetime,
  `latitude` double DEFAULT 0,
  `longitude` double DEFAULT 0,
  `altitude` double,
  `external_id` text,
  PRIMARY KEY (`id`),
  KEY `FK_node_id_arc` (`id_arc`),
  CONSTRAINT `FK_node_id_arc` FOREIGN KEY (`id_arc`) REFERENCES `arc` (`id`) ON DELETE CASCADE
);

CREATE TABLE `note` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `groupname` text,
  `edit_state` int(11),
  `text` varchar(255),
  `last_change` datetime,
  `creation_date` datetime NOT NULL DEFAULT current_timestamp(),
  `processed_date` datetime,
  `tracking_id` int(11),
  `waypoint_id` int(11),
  `latitude` double DEFAULT 0,
  `longitude` double DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_note_tracking_id` (`tracking_id`),
  KEY `FK_note_waypoint_id` (`waypoint_id`),
  CONSTRAINT `FK_note_tracking_id` FOREIGN KEY (`tracking_id`) REFERENCES `tracking` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION,
  CONSTRAINT `FK_note_waypoint_id` FOREIGN KEY (`waypoint_id`) REFERENCES `waypoint` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION
);

CREATE TABLE `object_marker` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255),
  `created` datetime NOT NULL DEFAULT current_timestamp(),
  `deleted` datetime,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `color_code` varchar(255) NOT NULL,
  `external_id` json,
  PRIMARY KEY (`id`)
);

CREATE TABLE `order` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `preferred_date` datetime,
  `preferred_date_fixedness` int(11) NOT NULL DEFAULT 0,
  `description` text,
  `comment` text,
  `zone_id` int(11),
  `invoice_status` int(11) DEFAULT 0,
  `last_change_by` varchar(255),
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `tour_id` int(11),
  `address_id` int(11),
  `customer` text,
  `created_by` varchar(255),
  `created` datetime NOT NULL DEFAULT current_timestamp(),
  `invoice_street` varchar(255),
  `invoice_housenumber` varchar(255),
  `invoice_topnumber` varchar(255),
  `invoice_zipcode` varchar(255),
  `invoice_city` varchar(255),
  `invoice_country` int(11),
  `invoice_email` varchar(255),
  `invoice_phone_number` varchar(255),
  `order_number` varchar(255),
  `invoice_external_id` varchar(255),
  `external_id` varchar(255),
  `pickup_point_latitude` double,
  `pickup_point_longitude` double,
  `pickup_point_description` text,
  `send_email` int(11) NOT NULL DEFAULT 0,
  `email_sent` datetime,
  `state` smallint(6) NOT NULL DEFAULT 0,
  `fraction_id` int(11) NOT NULL,
  `driver_feedback` varchar(255),
  `sequence` int(11) NOT NULL DEFAULT 0,
  `demand` smallint(6) NOT NULL DEFAULT 0,
  `volume` double,
  `execution_volume` double,
  `execution_date` datetime,
  `execution_vehicle_id` int(11),
  `synchronisation_state` int(11),
  `duration` smallint(6),
  `time_window_start` smallint(6),
  `time_window_end` smallint(6),
  `is_locked` bit(1) NOT NULL DEFAULT b'0',
  `additional_geojson` json,
  PRIMARY KEY (`id`),
  KEY `FK_bulky_waste_order_bulky_waste_zone` (`zone_id`),
  KEY `FK_bulky_waste_order_bulky_waste_tour` (`tour_id`),
  KEY `FK_bulky_waste_order_address_id` (`address_id`),
  KEY `FK_order_vehicle_id` (`execution_vehicle_id`),
  KEY `FK_order_fraction_id` (`fraction_id`),
  CONSTRAINT `FK_bulky_waste_order_address_id` FOREIGN KEY (`address_id`) REFERENCES `bulky_waste_address` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION,
  CONSTRAINT `FK_bulky_waste_order_bulky_waste_tour` FOREIGN KEY (`tour_id`) REFERENCES `bulky_waste_tour` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION,
  CONSTRAINT `FK_bulky_waste_order_bulky_waste_zone` FOREIGN KEY (`zone_id`) REFERENCES `bulky_waste_zone` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_order_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_order_vehicle_id` FOREIGN KEY (`execution_vehicle_id`) REFERENCES `vehicle` (`id`) ON DELETE SET NULL ON UPDATE SET NULL
);

CREATE TABLE `order_attachment` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `order_id` int(11) NOT NULL,
  `original_file_name` varchar(255) NOT NULL,
  `original_file_size` int(10) unsigned NOT NULL,
  `mime_type` varchar(255) NOT NULL,
  `contents` longblob NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_order_attachment_order__id` (`order_id`),
  CONSTRAINT `FK_order_attachment_order__id` FOREIGN KEY (`order_id`) REFERENCES `order` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `pointroute` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `description` varchar(255),
  `id_tour` int(11),
  `last_change` datetime,
  `name` varchar(255),
  `edit_state` smallint(6) NOT NULL DEFAULT 0,
  `released` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
);

CREATE TABLE `pointroutepoint` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `type` smallint(6) NOT NULL,
  `sequence` int(11) NOT NULL,
  `comment` text,
  `is_popup` smallint(6) DEFAULT 0,
  `id_pointroute` int(11) NOT NULL,
  `latitude` double DEFAULT 0,
  `longitude` double DEFAULT 0,
  `altitude` double,
  PRIMARY KEY (`id`),
  KEY `FK_pointroutepoint_id_pointroute_pointroute_id` (`id_pointroute`),
  CONSTRAINT `FK_pointroutepoint_id_pointroute_pointroute_id` FOREIGN KEY (`id_pointroute`) REFERENCES `pointroute` (`id`) ON DELETE CASCADE
);

CREATE TABLE `prp_cp` (
  `id_prp` int(11) NOT NULL,
  `id_cp` int(11) NOT NULL,
  PRIMARY KEY (`id_prp`,`id_cp`),
  UNIQUE KEY `UNIQUE_prp_cp_id_prp_id_cp` (`id_prp`,`id_cp`),
  KEY `FK_prp_cp_cp_id_collectionpoint_id` (`id_cp`),
  CONSTRAINT `FK_prp_cp_cp_id_collectionpoint_id` FOREIGN KEY (`id_cp`) REFERENCES `collectionpoint` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
  CONSTRAINT `FK_prp_cp_prp_id_pointroutepoint_id` FOREIGN KEY (`id_prp`) REFERENCES `pointroutepoint` (`id`) ON DELETE CASCADE
);

CREATE TABLE `refueling` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_employee` int(11),
  `id_vehicle` int(11),
  `time` int(11),
  `volume` int(11),
  PRIMARY KEY (`id`),
  KEY `FK_refueling_employee_id` (`id_employee`),
  KEY `FK_refueling_vehicle_id` (`id_vehicle`),
  CONSTRAINT `FK_refueling_employee_id` FOREIGN KEY (`id_employee`) REFERENCES `employee` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_refueling_vehicle_id` FOREIGN KEY (`id_vehicle`) REFERENCES `vehicle` (`id`) ON DELETE SET NULL ON UPDATE CASCADE
);

CREATE TABLE `region` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `color` int(11),
  `coordinates` longblob,
  `name` varchar(255),
  `last_change` datetime,
  `groupname` varchar(255),
  PRIMARY KEY (`id`)
);

CREATE TABLE `roadnetwork` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255),
  `last_change` datetime,
  `raster_size` double NOT NULL DEFAULT 0,
  `raster_center_latitude` double NOT NULL DEFAULT 0,
  `raster_center_longitude` double NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
);

CREATE TABLE `route` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255),
  `groupname` varchar(255),
  `last_change` datetime,
  `id_cluster` int(11),
  `last_change_useraccount` datetime,
  PRIMARY KEY (`id`),
  KEY `FK_route_id_cluster_cluster_id` (`id_cluster`),
  CONSTRAINT `FK_route_id_cluster_cluster_id` FOREIGN KEY (`id_cluster`) REFERENCES `cluster` (`id`)
);

CREATE TABLE `route_status_entry` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `session_key` binary(16) NOT NULL,
  `vehicle_id` int(11) NOT NULL,
  `tour_id` int(11) NOT NULL,
  `collectionpoint_id` int(11) NOT NULL,
  `sequence` int(11) NOT NULL,
  `last_change` datetime DEFAULT current_timestamp(),
  `status` int(11) NOT NULL,
  `latitude` double,
  `longitude` double,
  `comment` varchar(255),
  PRIMARY KEY (`id`),
  KEY `FK__route_status_entry_vehicle_id` (`vehicle_id`),
  KEY `FK__route_status_entry_collectionpoint_id` (`collectionpoint_id`),
  KEY `INDEX_route_status_entry_last_change` (`last_change`),
  KEY `INDEX_route_status_entry_session_key` (`session_key`),
  KEY `FK_route_status_entry_tour` (`tour_id`),
  CONSTRAINT `FK__route_status_entry_collectionpoint_id` FOREIGN KEY (`collectionpoint_id`) REFERENCES `collectionpoint` (`id`) ON DELETE NO ACTION ON UPDATE CASCADE,
  CONSTRAINT `FK__route_status_entry_vehicle_id` FOREIGN KEY (`vehicle_id`) REFERENCES `vehicle` (`id`) ON DELETE NO ACTION ON UPDATE CASCADE,
  CONSTRAINT `FK_route_status_entry_tour` FOREIGN KEY (`tour_id`) REFERENCES `tour` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `rule` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255),
  `id_scenario` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_rule_id_scenario` (`id_scenario`),
  CONSTRAINT `FK_rule_id_scenario` FOREIGN KEY (`id_scenario`) REFERENCES `scenario` (`id`)
);

CREATE TABLE `rule_condition` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_rule` int(11) NOT NULL,
  `id_condition` int(11) NOT NULL,
  `id_value` int(11),
  `value` varchar(255),
  `operator` int(11) NOT NULL,
  `conclusion` int(11),
  `sequence` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_rule_condition_id_condition` (`id_condition`),
  KEY `FK_rule_condition_id_rule` (`id_rule`),
  KEY `FK_rule_condition_id_value` (`id_value`),
  CONSTRAINT `FK_rule_condition_id_condition` FOREIGN KEY (`id_condition`) REFERENCES `condition_definition` (`id`),
  CONSTRAINT `FK_rule_condition_id_rule` FOREIGN KEY (`id_rule`) REFERENCES `rule` (`id`),
  CONSTRAINT `FK_rule_condition_id_value` FOREIGN KEY (`id_value`) REFERENCES `condition_value` (`id`)
);

CREATE TABLE `scenario` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_roadnetwork` int(11),
  `name` varchar(255),
  `parameters` text,
  `last_change` datetime,
  `general_specification` text,
  PRIMARY KEY (`id`)
);

CREATE TABLE `scenario_link` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_scenario` int(11),
  `id_collectionpoint` int(11),
  `id_arc` int(11),
  `id_node` int(11),
  `last_change` datetime,
  PRIMARY KEY (`id`)
);

CREATE TABLE `sensor_battery_level_history` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `bin_id` int(11) NOT NULL,
  `time` datetime NOT NULL,
  `value` double NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_sensor_battery_level_history` (`bin_id`,`time`)
);

CREATE TABLE `service_journal` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `group_key` binary(16) NOT NULL,
  `created` datetime NOT NULL,
  `created_by` varchar(255) NOT NULL,
  `deleted` datetime,
  `deleted_by` varchar(255),
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `last_change_by` varchar(255) NOT NULL,
  `external_id` json,
  `service_period_from` datetime NOT NULL,
  `service_period_until` datetime NOT NULL,
  `collection_tariff_id` int(11) NOT NULL,
  `is_cancelled` bit(1) NOT NULL DEFAULT b'0',
  `collection_event_id` int(11),
  `cleaning_event_id` int(11),
  `bin_change_management_id` int(11),
  `bin_service_info_id` int(11),
  `complaint_id` int(11),
  `canned_net_amount` decimal(7,2) NOT NULL,
  `canned_quantity` decimal(9,4),
  PRIMARY KEY (`id`),
  KEY `FK_service_journal_collection_tariff` (`collection_tariff_id`),
  KEY `FK_service_journal_collection_event` (`collection_event_id`),
  KEY `FK_service_journal_cleaning_event` (`cleaning_event_id`),
  KEY `FK_service_journal_bin_change_management` (`bin_change_management_id`),
  KEY `FK_service_journal_bin_service_info` (`bin_service_info_id`),
  KEY `FK_service_journal_complaint` (`complaint_id`),
  CONSTRAINT `FK_service_journal_bin_change_management` FOREIGN KEY (`bin_change_management_id`) REFERENCES `bin_change_management` (`id`),
  CONSTRAINT `FK_service_journal_bin_service_info` FOREIGN KEY (`bin_service_info_id`) REFERENCES `bin_service_info` (`id`),
  CONSTRAINT `FK_service_journal_cleaning_event` FOREIGN KEY (`cleaning_event_id`) REFERENCES `cleaning_event` (`id`),
  CONSTRAINT `FK_service_journal_collection_event` FOREIGN KEY (`collection_event_id`) REFERENCES `collection_event` (`id`),
  CONSTRAINT `FK_service_journal_collection_tariff` FOREIGN KEY (`collection_tariff_id`) REFERENCES `collection_tariff` (`id`),
  CONSTRAINT `FK_service_journal_complaint` FOREIGN KEY (`complaint_id`) REFERENCES `complaint` (`id`),
  CONSTRAINT `CHECK_service_journal_references_exactly_one_origin` CHECK ((`collection_event_id` is not null) + (`cleaning_event_id` is not null) + (`bin_change_management_id` is not null) + (`bin_service_info_id` is not null) + (`complaint_id` is not null) = 1)
);

CREATE TABLE `staff_planning` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `last_change` datetime NOT NULL,
  `date` datetime NOT NULL,
  `expected_tour_count` smallint(6) DEFAULT 0,
  `planned_tour_count` smallint(6) DEFAULT 0,
  `released` smallint(6) DEFAULT 0,
  `vehicles_valid` smallint(6) DEFAULT 0,
  `drivers_valid` smallint(6) DEFAULT 0,
  `employees_available` smallint(6) DEFAULT 0,
  `employees_used_multiply` smallint(6) DEFAULT 0,
  `vehicles_used_multiply` smallint(6) DEFAULT 0,
  `expected_dump_location_count` int(11) DEFAULT 0,
  `planned_dump_location_count` int(11) DEFAULT 0,
  `is_complete` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`)
);

CREATE TABLE `staff_planning_dump_location_entry` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `date` datetime NOT NULL,
  `dump_location_id` int(11) NOT NULL,
  `employee_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_staff_planning_dump_location_entry_dump_location` (`dump_location_id`),
  KEY `FK_staff_planning_dump_location_entry_employee` (`employee_id`),
  CONSTRAINT `FK_staff_planning_dump_location_entry_dump_location` FOREIGN KEY (`dump_location_id`) REFERENCES `dump_location` (`id`),
  CONSTRAINT `FK_staff_planning_dump_location_entry_employee` FOREIGN KEY (`employee_id`) REFERENCES `employee` (`id`)
);

CREATE TABLE `staff_planning_log` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `last_change` datetime NOT NULL,
  `id_employee` int(11) NOT NULL,
  `useraccount` varchar(255) NOT NULL,
  `description` text NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_staff_planning_log_employee_id` (`id_employee`),
  CONSTRAINT `FK_staff_planning_log_employee_id` FOREIGN KEY (`id_employee`) REFERENCES `employee` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `staff_planning_tour_entry` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `date` datetime NOT NULL,
  `tour_id` int(11),
  `vehicle_id` int(11),
  `driver_id` int(11),
  `codriver1_id` int(11),
  `codriver2_id` int(11),
  `codriver3_id` int(11),
  `codriver4_id` int(11),
  `is_additional` smallint(6) DEFAULT 0,
  `is_deleted` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_staff_planning_entry_tour_id` (`tour_id`),
  KEY `FK_staff_planning_entry_vehicle_id` (`vehicle_id`),
  KEY `FK_staff_planning_entry_driver_id` (`driver_id`),
  KEY `FK_staff_planning_entry_codriver1_id` (`codriver1_id`),
  KEY `FK_staff_planning_entry_codriver2_id` (`codriver2_id`),
  KEY `FK_staff_planning_entry_codriver3_id` (`codriver3_id`),
  KEY `FK_staff_planning_entry_codriver4_id` (`codriver4_id`),
  CONSTRAINT `FK_staff_planning_entry_codriver1_id` FOREIGN KEY (`codriver1_id`) REFERENCES `employee` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_staff_planning_entry_codriver2_id` FOREIGN KEY (`codriver2_id`) REFERENCES `employee` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_staff_planning_entry_codriver3_id` FOREIGN KEY (`codriver3_id`) REFERENCES `employee` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_staff_planning_entry_codriver4_id` FOREIGN KEY (`codriver4_id`) REFERENCES `employee` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_staff_planning_entry_driver_id` FOREIGN KEY (`driver_id`) REFERENCES `employee` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_staff_planning_entry_tour_id` FOREIGN KEY (`tour_id`) REFERENCES `tour` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_staff_planning_entry_vehicle_id` FOREIGN KEY (`vehicle_id`) REFERENCES `vehicle` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION
);

CREATE TABLE `street` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `street_code` varchar(255),
  `street_name` varchar(255),
  `zipcode` varchar(255),
  `city` varchar(255),
  `city_code` varchar(255),
  PRIMARY KEY (`id`),
  UNIQUE KEY `UNIQUE_street_city_code_zipcode` (`street_code`,`city_code`,`zipcode`)
);

CREATE TABLE `system` (
  `attribute` varchar(255) NOT NULL,
  `value` text,
  PRIMARY KEY (`attribute`)
);

CREATE TABLE `text_block` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255),
  `last_change` datetime NOT NULL,
  `type` int(11) NOT NULL,
  `fraction_id` int(11),
  `sequence` int(11),
  `released` int(11) NOT NULL DEFAULT 0,
  `group_name` varchar(255),
  PRIMARY KEY (`id`),
  KEY `FK_driver_notification_list_fraction_id` (`fraction_id`),
  CONSTRAINT `FK_driver_notification_list_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION
);

CREATE TABLE `tour` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255),
  `id_first_fraction` int(11),
  `id_second_fraction` int(11),
  `avg_speed_collection` double,
  `avg_speed_connection` double,
  `first_fraction_large_vat_volume` int(11),
  `first_fraction_small_vat_volume` int(11),
  `loaders` int(11),
  `region` varchar(255),
  `rhythm` varchar(255),
  `second_fraction_large_vat_volume` int(11),
  `second_fraction_small_vat_volume` int(11),
  `trips_per_year` int(11),
  `weekday` int(11),
  `last_change` datetime,
  `description` text,
  `avg_speed_approach` double DEFAULT 0,
  `avg_speed_dump` double DEFAULT 0,
  `avg_speed_dump_driving` double DEFAULT 0,
  `avg_speed_return` double DEFAULT 0,
  `avg_speed_no_collection` double DEFAULT 0,
  `id_vehicle` int(11),
  `total_performance` double DEFAULT 0,
  `distance_approach` double DEFAULT 0,
  `distance_collection` double DEFAULT 0,
  `distance_connection` double DEFAULT 0,
  `distance_dump_driving` double DEFAULT 0,
  `distance_dump` double DEFAULT 0,
  `distance_return` double DEFAULT 0,
  `duration_approach` double DEFAULT 0,
  `duration_collection` double DEFAULT 0,
  `duration_connection` double DEFAULT 0,
  `duration_dump_driving` double DEFAULT 0,
  `duration_dump` double DEFAULT 0,
  `duration_return` double DEFAULT 0,
  `vehicle_groupname_default` varchar(255),
  `id_begin` int(11),
  `id_end` int(11),
  `id_dump` int(11),
  `released` int(11) NOT NULL DEFAULT 0,
  `price_per_ton` double DEFAULT 0,
  `start_date` datetime,
  `color` int(11) NOT NULL DEFAULT 0,
  `zone` varchar(255),
  `groupname` text,
  `is_archived` int(11) DEFAULT 0,
  `tour_ref` varchar(255),
  `default_driver_id` int(11),
  `default_codriver1_id` int(11),
  `default_codriver2_id` int(11),
  `default_codriver3_id` int(11),
  `default_codriver4_id` int(11),
  `ignore_for_staff_planning` smallint(6) DEFAULT 0,
  `sequence` int(11) DEFAULT 0,
  `external_id` varchar(255),
  `use_in_holiday_week` int(11) DEFAULT 0,
  `staff_requirement_group` varchar(255),
  `is_deleted` smallint(6) NOT NULL DEFAULT 0,
  `type` int(11) NOT NULL DEFAULT 0,
  `wastecalendar_additional_shorttext` varchar(255),
  `wastecalendar_additional_text` varchar(255),
  `successor_tour_id` int(11),
  `begin_time` int(11),
  `end_time` int(11),
  `external_name` varchar(255),
  `external_number` varchar(255),
  `region_number` varchar(255),
  `hand_over_std_gln` varchar(255),
  `id_waste_contractor` int(11),
  `end_of_tour_message` text,
  `start_of_tour_message` text,
  PRIMARY KEY (`id`),
  KEY `FK_tour_id_vehicle_vehicle_id` (`id_vehicle`),
  KEY `FK_tour_id_begin` (`id_begin`),
  KEY `FK_tour_id_end` (`id_end`),
  KEY `FK_tour_id_dump` (`id_dump`),
  KEY `FK_tour_default_driver_id` (`default_driver_id`),
  KEY `FK_tour_default_codriver1_id` (`default_codriver1_id`),
  KEY `FK_tour_default_codriver2_id` (`default_codriver2_id`),
  KEY `FK_tour_default_codriver3_id` (`default_codriver3_id`),
  KEY `FK_tour_default_codriver4_id` (`default_codriver4_id`),
  KEY `FK_successor_tour` (`successor_tour_id`),
  KEY `FK_tour_first_fraction_id` (`id_first_fraction`),
  KEY `FK_tour_second_fraction_id` (`id_second_fraction`),
  CONSTRAINT `FK_successor_tour` FOREIGN KEY (`successor_tour_id`) REFERENCES `tour` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_tour_default_codriver1_id` FOREIGN KEY (`default_codriver1_id`) REFERENCES `employee` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_tour_default_codriver2_id` FOREIGN KEY (`default_codriver2_id`) REFERENCES `employee` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_tour_default_codriver3_id` FOREIGN KEY (`default_codriver3_id`) REFERENCES `employee` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_tour_default_codriver4_id` FOREIGN KEY (`default_codriver4_id`) REFERENCES `employee` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_tour_default_driver_id` FOREIGN KEY (`default_driver_id`) REFERENCES `employee` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_tour_first_fraction_id` FOREIGN KEY (`id_first_fraction`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_tour_id_begin` FOREIGN KEY (`id_begin`) REFERENCES `vehicle_location` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_tour_id_dump` FOREIGN KEY (`id_dump`) REFERENCES `dump_location` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_tour_id_end` FOREIGN KEY (`id_end`) REFERENCES `vehicle_location` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_tour_id_vehicle_vehicle_id` FOREIGN KEY (`id_vehicle`) REFERENCES `vehicle` (`id`),
  CONSTRAINT `FK_tour_second_fraction_id` FOREIGN KEY (`id_second_fraction`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION
);

CREATE TABLE `tour_branch` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `tour_id` int(11) NOT NULL,
  `branch_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  UNIQUE KEY `IX_UQ_tour_id_branch_id` (`branch_id`,`tour_id`),
  KEY `FK_tour_branch_tour_id` (`tour_id`),
  CONSTRAINT `FK_tour_branch_branch_id` FOREIGN KEY (`branch_id`) REFERENCES `branch` (`id`),
  CONSTRAINT `FK_tour_branch_tour_id` FOREIGN KEY (`tour_id`) REFERENCES `tour` (`id`)
);

CREATE TABLE `tour_community_tariff` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `tour_id` int(11) NOT NULL,
  `community_id` int(11) NOT NULL,
  `tariff_id` int(11),
  PRIMARY KEY (`id`),
  KEY `FK_tour_com_tariff_tour_id` (`tour_id`),
  KEY `FK_tour_com_tariff_community_id` (`community_id`),
  KEY `FK_tour_com_tariff_tariff_id` (`tariff_id`),
  CONSTRAINT `FK_tour_com_tariff_community_id` FOREIGN KEY (`community_id`) REFERENCES `community` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
  CONSTRAINT `FK_tour_com_tariff_tariff_id` FOREIGN KEY (`tariff_id`) REFERENCES `community_tariff` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
  CONSTRAINT `FK_tour_com_tariff_tour_id` FOREIGN KEY (`tour_id`) REFERENCES `tour` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `tour_location` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` text NOT NULL,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `street` text,
  `housenumber` text,
  `zipcode` text,
  `city` text,
  `country` int(11),
  `longitude` double,
  `latitude` double,
  `is_pause` int(11) NOT NULL DEFAULT 0,
  `is_codriver_dropoff` int(11) NOT NULL DEFAULT 0,
  `released` int(11) NOT NULL DEFAULT 0,
  `region` blob,
  PRIMARY KEY (`id`)
);

CREATE TABLE `tracking` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `recorded` datetime,
  `benchmark_accepted` int(11),
  `benchmark_state` int(11),
  `description` varchar(255),
  `edit_state` int(11),
  `id_tour` int(11),
  `id_vehicle` int(11),
  `name` varchar(255),
  `last_change` datetime,
  `minimum_connection_length` int(11) DEFAULT 0,
  `dump_zone` int(11) DEFAULT 0,
  `length` double NOT NULL DEFAULT 0,
  `duration` bigint(20) NOT NULL DEFAULT 0,
  `is_exported` int(11) DEFAULT 0,
  `no_export` int(11) NOT NULL DEFAULT 0,
  `is_invalid` bigint(20),
  `external_id` text,
  PRIMARY KEY (`id`)
);

CREATE TABLE `tracking_log` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `time` datetime NOT NULL,
  `message` text NOT NULL,
  `useraccount` varchar(255) NOT NULL,
  `id_tracking` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_tracking_log_id_tracking_tracking_id` (`id_tracking`),
  CONSTRAINT `FK_tracking_log_id_tracking_tracking_id` FOREIGN KEY (`id_tracking`) REFERENCES `tracking` (`id`) ON DELETE CASCADE
);

CREATE TABLE `tracking_meta` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `time` datetime NOT NULL DEFAULT current_timestamp(),
  `tracking_id` int(11) NOT NULL,
  `meta_tag` int(11),
  `meta_value` text,
  PRIMARY KEY (`id`),
  KEY `FK_tracking_meta_tracking` (`tracking_id`),
  CONSTRAINT `FK_tracking_meta_tracking` FOREIGN KEY (`tracking_id`) REFERENCES `tracking` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `vehicle` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255),
  `maxweight` double,
  `emptyweight` double,
  `last_change` datetime NOT NULL DEFAULT current_timestamp() ON UPDATE current_timestamp(),
  `lifter_type` int(11) NOT NULL DEFAULT 0,
  `costs_vehicle_per_hour` double DEFAULT 0,
  `costs_driver_per_hour` double DEFAULT 0,
  `costs_loader_per_hour` double DEFAULT 0,
  `chamber1` double,
  `chamber2` double,
  `consumption` double,
  `description` varchar(255),
  `euroclass` int(11),
  `filter` int(11),
  `has_divided_collector` int(11),
  `height` int(11),
  `length` int(11),
  `max_axle_weight` int(11),
  `nr_of_axles` int(11),
  `width` int(11),
  `color` int(11) DEFAULT 0,
  `groupname` varchar(255),
  `chassis_number` varchar(255),
  `plate` varchar(255) NOT NULL,
  `released` int(11) NOT NULL DEFAULT 0,
  `default_driver_id` int(11),
  `default_codriver1_id` int(11),
  `default_codriver2_id` int(11),
  `default_codriver3_id` int(11),
  `default_codriver4_id` int(11),
  `category` text,
  `net_load` double DEFAULT 0,
  `home_location_id` int(11),
  `max_driving_duration` int(11) DEFAULT 0,
  `time_window_start` int(11) DEFAULT 0,
  `time_window_end` int(11) DEFAULT 0,
  `kind` int(11),
  `external_id` longtext,
  `external_systems` int(11) NOT NULL DEFAULT 0,
  `is_archived` int(11) DEFAULT 0,
  `consumption_per_hour` double DEFAULT 0,
  `year_of_construction` int(11),
  `first_registration` datetime,
  `valid_from` datetime,
  `valid_until` datetime,
  `lifter_performance_collection_time_factor` double DEFAULT 1,
  `waste_contractor_id` int(11),
  `usage_preference` int(11),
  `vehicle_ref` varchar(255),
  PRIMARY KEY (`id`),
  KEY `FK_vehicle_default_driver_id` (`default_driver_id`),
  KEY `FK_vehicle_default_codriver1_id` (`default_codriver1_id`),
  KEY `FK_vehicle_default_codriver2_id` (`default_codriver2_id`),
  KEY `FK_vehicle_default_codriver3_id` (`default_codriver3_id`),
  KEY `FK_vehicle_default_codriver4_id` (`default_codriver4_id`),
  KEY `FK_vehicle_home_location_vehicle_location` (`home_location_id`),
  KEY `FK_vehicle_waste_contractor_id` (`waste_contractor_id`),
  CONSTRAINT `FK_vehicle_default_codriver1_id` FOREIGN KEY (`default_codriver1_id`) REFERENCES `employee` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_vehicle_default_codriver2_id` FOREIGN KEY (`default_codriver2_id`) REFERENCES `employee` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_vehicle_default_codriver3_id` FOREIGN KEY (`default_codriver3_id`) REFERENCES `employee` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_vehicle_default_codriver4_id` FOREIGN KEY (`default_codriver4_id`) REFERENCES `employee` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_vehicle_default_driver_id` FOREIGN KEY (`default_driver_id`) REFERENCES `employee` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_vehicle_home_location_vehicle_location` FOREIGN KEY (`home_location_id`) REFERENCES `vehicle_location` (`id`) ON DELETE NO ACTION ON UPDATE CASCADE,
  CONSTRAINT `FK_vehicle_waste_contractor_id` FOREIGN KEY (`waste_contractor_id`) REFERENCES `waste_contractor` (`id`) ON UPDATE CASCADE
);

CREATE TABLE `vehicle_absence` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_vehicle` int(11) NOT NULL,
  `valid_from` datetime NOT NULL,
  `valid_until` datetime NOT NULL,
  `reason` varchar(255),
  PRIMARY KEY (`id`),
  KEY `FK_vehicle_absence_vehicle_id` (`id_vehicle`),
  CONSTRAINT `FK_vehicle_absence_vehicle_id` FOREIGN KEY (`id_vehicle`) REFERENCES `vehicle` (`id`)
);

CREATE TABLE `vehicle_branch` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `vehicle_id` int(11) NOT NULL,
  `branch_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  UNIQUE KEY `IX_UQ_vehicle_id_branch_id` (`branch_id`,`vehicle_id`),
  KEY `FK_vehicle_branch_vehicle_id` (`vehicle_id`),
  CONSTRAINT `FK_vehicle_branch_branch_id` FOREIGN KEY (`branch_id`) REFERENCES `branch` (`id`),
  CONSTRAINT `FK_vehicle_branch_vehicle_id` FOREIGN KEY (`vehicle_id`) REFERENCES `vehicle` (`id`)
);

CREATE TABLE `vehicle_history` (
  `id_vehicle` int(11),
  `time` timestamp NOT NULL DEFAULT current_timestamp(),
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `type` int(11) DEFAULT 0,
  `comment` text,
  `id_tour` int(11),
  `last_change` datetime NOT NULL,
  `latitude` double DEFAULT 0,
  `longitude` double DEFAULT 0,
  `altitude` double,
  `log` text,
  `meta_tag` int(11) DEFAULT 0,
  `meta_value` text,
  `external_id` text,
  PRIMARY KEY (`id`),
  KEY `FK_vehicle_history_tour` (`id_tour`),
  CONSTRAINT `FK_vehicle_history_tour` FOREIGN KEY (`id_tour`) REFERENCES `tour` (`id`)
);

CREATE TABLE `vehicle_history_tour` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `vehicle_id` int(11) NOT NULL,
  `tour_id` int(11) NOT NULL,
  `begin` datetime NOT NULL,
  `end` datetime NOT NULL,
  PRIMARY KEY (`id`),
  KEY `FK_vehicle_history_tour_vehicle` (`vehicle_id`),
  KEY `FK_vehicle_history_tour_tour` (`tour_id`),
  CONSTRAINT `FK_vehicle_history_tour_tour` FOREIGN KEY (`tour_id`) REFERENCES `tour` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
  CONSTRAINT `FK_vehicle_history_tour_vehicle` FOREIGN KEY (`vehicle_id`) REFERENCES `vehicle` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `vehicle_location` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `street` varchar(255),
  `housenumber` varchar(255),
  `zipcode` varchar(255),
  `city` varchar(255),
  `country` int(11),
  `last_change` datetime NOT NULL,
  `latitude` double DEFAULT 0,
  `longitude` double DEFAULT 0,
  `released` int(11) NOT NULL DEFAULT 0,
  `region` longblob,
  `external_id` varchar(255),
  PRIMARY KEY (`id`)
);

CREATE TABLE `vehicle_tour_mapping` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `id_vehicle` int(11) NOT NULL,
  `id_tour` int(11),
  `time` timestamp NULL DEFAULT current_timestamp(),
  PRIMARY KEY (`id`),
  KEY `FK_vehicle_tour_mapping_vehicle` (`id_vehicle`),
  KEY `FK_vehicle_tour_mapping_tour` (`id_tour`),
  CONSTRAINT `FK_vehicle_tour_mapping_tour` FOREIGN KEY (`id_tour`) REFERENCES `tour` (`id`) ON DELETE SET NULL ON UPDATE CASCADE,
  CONSTRAINT `FK_vehicle_tour_mapping_vehicle` FOREIGN KEY (`id_vehicle`) REFERENCES `vehicle` (`id`) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE `waste_contractor` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `external_id` varchar(255),
  `number` varchar(255),
  `global_location_number` varchar(255),
  `street` varchar(255),
  `housenumber` varchar(255),
  `zipcode` varchar(255),
  `city` varchar(255),
  `state` varchar(255),
  `country` int(11),
  `email` varchar(255),
  `email_flags` int(11) NOT NULL DEFAULT 0,
  `industry_branch_id` int(11),
  `debitor` text,
  `default_collection_tariff_id` int(11),
  `reporting_interval` smallint(6),
  `last_change` datetime NOT NULL DEFAULT current_timestamp() ON UPDATE current_timestamp(),
  PRIMARY KEY (`id`),
  UNIQUE KEY `UniqueName` (`name`),
  KEY `FK_waste_contractor_industry_branch_id` (`industry_branch_id`),
  KEY `FK_waste_contractor_collection_tariff_id` (`default_collection_tariff_id`),
  CONSTRAINT `FK_waste_contractor_collection_tariff_id` FOREIGN KEY (`default_collection_tariff_id`) REFERENCES `collection_tariff` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_waste_contractor_industry_branch_id` FOREIGN KEY (`industry_branch_id`) REFERENCES `industry_branch` (`id`) ON DELETE SET NULL ON UPDATE NO ACTION
);

CREATE TABLE `waste_contractor_branch` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `waste_contractor_id` int(11) NOT NULL,
  `branch_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  UNIQUE KEY `IX_UQ_waste_contractor_id_branch_id` (`branch_id`,`waste_contractor_id`),
  KEY `FK_waste_contractor_branch_waste_contractor_id` (`waste_contractor_id`),
  CONSTRAINT `FK_waste_contractor_branch_branch_id` FOREIGN KEY (`branch_id`) REFERENCES `branch` (`id`),
  CONSTRAINT `FK_waste_contractor_branch_waste_contractor_id` FOREIGN KEY (`waste_contractor_id`) REFERENCES `waste_contractor` (`id`)
);

CREATE TABLE `waste_flow_data` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `hand_over_community_id` int(11),
  `hand_over_location_id` int(11),
  `hand_over_facility_id` int(11),
  `take_over_waste_contractor_id` int(11),
  `take_over_location_id` int(11),
  `take_over_facility_id` int(11),
  `reporter_identification` text,
  `fraction_id` int(11),
  `weight_net` double,
  `time` datetime,
  `status` int(11),
  `booking_date` datetime,
  `booking_type` bigint(20),
  `procedure_type` bigint(20),
  `last_change` datetime NOT NULL,
  `creation_date` datetime NOT NULL,
  `weighing_event_id` int(11),
  `hand_over_waste_contractor_id` int(11),
  `take_over_community_id` int(11),
  PRIMARY KEY (`id`),
  KEY `FK_waste_flow_data_hand_over_community_id` (`hand_over_community_id`),
  KEY `FK_waste_flow_data_hand_over_waste_contractor_id` (`hand_over_waste_contractor_id`),
  KEY `FK_waste_flow_data_hand_over_location_id` (`hand_over_location_id`),
  KEY `FK_waste_flow_data_hand_over_facility_id` (`hand_over_facility_id`),
  KEY `FK_waste_flow_data_take_over_community_id` (`take_over_community_id`),
  KEY `FK_waste_flow_data_take_over_waste_contractor_id` (`take_over_waste_contractor_id`),
  KEY `FK_waste_flow_data_take_over_location_id` (`take_over_location_id`),
  KEY `FK_waste_flow_data_take_over_facility_id` (`take_over_facility_id`),
  KEY `FK_waste_flow_data_weighing_event_id` (`weighing_event_id`),
  KEY `FK_waste_flow_data_fraction_id` (`fraction_id`),
  CONSTRAINT `FK_waste_flow_data_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_waste_flow_data_hand_over_community_id` FOREIGN KEY (`hand_over_community_id`) REFERENCES `community` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_waste_flow_data_hand_over_facility_id` FOREIGN KEY (`hand_over_facility_id`) REFERENCES `facility` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_waste_flow_data_hand_over_location_id` FOREIGN KEY (`hand_over_location_id`) REFERENCES `dump_location` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_waste_flow_data_hand_over_waste_contractor_id` FOREIGN KEY (`hand_over_waste_contractor_id`) REFERENCES `waste_contractor` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_waste_flow_data_take_over_community_id` FOREIGN KEY (`take_over_community_id`) REFERENCES `community` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_waste_flow_data_take_over_facility_id` FOREIGN KEY (`take_over_facility_id`) REFERENCES `facility` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_waste_flow_data_take_over_location_id` FOREIGN KEY (`take_over_location_id`) REFERENCES `dump_location` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_waste_flow_data_take_over_waste_contractor_id` FOREIGN KEY (`take_over_waste_contractor_id`) REFERENCES `waste_contractor` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_waste_flow_data_weighing_event_id` FOREIGN KEY (`weighing_event_id`) REFERENCES `weighing_event` (`id`) ON UPDATE CASCADE
);

CREATE TABLE `waste_flow_distance_business` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `source_community_id` int(11),
  `source_waste_contractor_id` int(11),
  `source_location_id` int(11),
  `destination_community_id` int(11),
  `destination_waste_contractor_id` int(11),
  `destination_location_id` int(11),
  `fraction_id` int(11),
  `distance_business_actor_id` int(11),
  `booking_type` bigint(20),
  `valid_from` datetime NOT NULL DEFAULT current_timestamp(),
  `valid_until` datetime,
  PRIMARY KEY (`id`),
  KEY `FK_waste_flow_distance_business_source_community_id` (`source_community_id`),
  KEY `FK_waste_flow_distance_business_source_waste_contractor_id` (`source_waste_contractor_id`),
  KEY `FK_waste_flow_distance_business_source_location_id` (`source_location_id`),
  KEY `FK_waste_flow_distance_business_destination_community_id` (`destination_community_id`),
  KEY `FK_waste_flow_distance_business_destination_waste_contractor_id` (`destination_waste_contractor_id`),
  KEY `FK_waste_flow_distance_business_destination_location_id` (`destination_location_id`),
  KEY `FK_waste_flow_distance_business_fraction_id` (`fraction_id`),
  KEY `FK_waste_flow_distance_business_distance_business_actor_id` (`distance_business_actor_id`),
  CONSTRAINT `FK_waste_flow_distance_business_destination_community_id` FOREIGN KEY (`destination_community_id`) REFERENCES `community` (`id`) ON UPDATE NO ACTION,
  CONSTRAINT `FK_waste_flow_distance_business_destination_location_id` FOREIGN KEY (`destination_location_id`) REFERENCES `dump_location` (`id`) ON UPDATE NO ACTION,
  CONSTRAINT `FK_waste_flow_distance_business_destination_waste_contractor_id` FOREIGN KEY (`destination_waste_contractor_id`) REFERENCES `waste_contractor` (`id`) ON UPDATE NO ACTION,
  CONSTRAINT `FK_waste_flow_distance_business_distance_business_actor_id` FOREIGN KEY (`distance_business_actor_id`) REFERENCES `waste_contractor` (`id`) ON UPDATE NO ACTION,
  CONSTRAINT `FK_waste_flow_distance_business_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON UPDATE NO ACTION,
  CONSTRAINT `FK_waste_flow_distance_business_source_community_id` FOREIGN KEY (`source_community_id`) REFERENCES `community` (`id`) ON UPDATE NO ACTION,
  CONSTRAINT `FK_waste_flow_distance_business_source_location_id` FOREIGN KEY (`source_location_id`) REFERENCES `dump_location` (`id`) ON UPDATE NO ACTION,
  CONSTRAINT `FK_waste_flow_distance_business_source_waste_contractor_id` FOREIGN KEY (`source_waste_contractor_id`) REFERENCES `waste_contractor` (`id`) ON UPDATE NO ACTION
);

CREATE TABLE `waste_flow_partition` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `percentage` double,
  `fraction_id` int(11),
  `valid_from` datetime NOT NULL DEFAULT current_timestamp(),
  `valid_until` datetime,
  `source_community_id` int(11),
  `destination_community_id` int(11),
  `destination_location_id` int(11),
  `destination_facility_id` int(11),
  `comment` text,
  `not_partition` smallint(6) NOT NULL DEFAULT 0,
  PRIMARY KEY (`id`),
  KEY `FK_waste_flow_partition_source_community_id` (`source_community_id`),
  KEY `FK_waste_flow_partition_destination_community_id` (`destination_community_id`),
  KEY `FK_waste_flow_partition_destination_location_id` (`destination_location_id`),
  KEY `FK_waste_flow_partition_destination_facility_id` (`destination_facility_id`),
  KEY `FK_waste_flow_partition_fraction_id` (`fraction_id`),
  CONSTRAINT `FK_waste_flow_partition_destination_community_id` FOREIGN KEY (`destination_community_id`) REFERENCES `community` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
  CONSTRAINT `FK_waste_flow_partition_destination_facility_id` FOREIGN KEY (`destination_facility_id`) REFERENCES `facility` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
  CONSTRAINT `FK_waste_flow_partition_destination_location_id` FOREIGN KEY (`destination_location_id`) REFERENCES `dump_location` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION,
  CONSTRAINT `FK_waste_flow_partition_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_waste_flow_partition_source_community_id` FOREIGN KEY (`source_community_id`) REFERENCES `community` (`id`) ON DELETE NO ACTION ON UPDATE NO ACTION
);

CREATE TABLE `waste_lock` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `name` varchar(255) NOT NULL,
  `code` varchar(255) NOT NULL,
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  `external_id` varchar(255),
  `deleted` datetime,
  PRIMARY KEY (`id`)
);

CREATE TABLE `waste_lock_bin` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `waste_lock_id` int(11) NOT NULL,
  `bin_id` int(11),
  `valid_from` datetime NOT NULL DEFAULT current_timestamp(),
  `last_change` datetime NOT NULL DEFAULT current_timestamp(),
  PRIMARY KEY (`id`),
  KEY `FK_waste_lock_bin_waste_lock` (`waste_lock_id`),
  KEY `FK_waste_lock_bin_bin` (`bin_id`),
  CONSTRAINT `FK_waste_lock_bin_bin` FOREIGN KEY (`bin_id`) REFERENCES `bin` (`id`),
  CONSTRAINT `FK_waste_lock_bin_waste_lock` FOREIGN KEY (`waste_lock_id`) REFERENCES `waste_lock` (`id`)
);

CREATE TABLE `waypoint` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `time` datetime NOT NULL,
  `type` smallint(6) NOT NULL,
  `sequence` int(11) NOT NULL,
  `comment` text,
  `speed` double DEFAULT 0,
  `heading` double DEFAULT 0,
  `duration` bigint(20) DEFAULT 0,
  `id_tracking` int(11) NOT NULL,
  `block_type` smallint(6) DEFAULT 0,
  `log` text,
  `latitude` double DEFAULT 0,
  `longitude` double DEFAULT 0,
  `altitude` double,
  `meta_tag` int(11) DEFAULT 0,
  `meta_value` text,
  PRIMARY KEY (`id`),
  KEY `INDEX_waypoint_meta_tag_id_tracking` (`meta_tag`,`id_tracking`),
  KEY `FK_waypoint_id_tracking_tracking_id` (`id_tracking`),
  CONSTRAINT `FK_waypoint_id_tracking_tracking_id` FOREIGN KEY (`id_tracking`) REFERENCES `tracking` (`id`) ON DELETE CASCADE
);

CREATE TABLE `weighing_event` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `time` datetime NOT NULL DEFAULT current_timestamp(),
  `vehicle_id` int(11),
  `tour_id` int(11),
  `community_id` int(11),
  `weight_gross` double NOT NULL DEFAULT 0,
  `weight_net` double DEFAULT 0,
  `weight_tare` double DEFAULT 0,
  `weight_net_corrected` double DEFAULT 0,
  `weighing_event_type` int(11) NOT NULL DEFAULT 0,
  `weighing_slip` varchar(255),
  `latitude` double NOT NULL DEFAULT 0,
  `longitude` double NOT NULL DEFAULT 0,
  `fraction_id` int(11) NOT NULL,
  `last_change` datetime,
  `community_tariff_id` int(11),
  `comment` text,
  `is_ignored` smallint(6) NOT NULL DEFAULT 0,
  `is_exported` int(11) DEFAULT 0,
  `useraccount` varchar(255),
  `filename` varchar(255),
  `file_path` text,
  `created_date` datetime NOT NULL DEFAULT current_timestamp(),
  `waste_contractor_id` int(11),
  `hand_over_location_id` int(11),
  `hand_over_facility_id` int(11),
  `transporter_id` int(11),
  `take_over_location_id` int(11),
  `take_over_facility_id` int(11),
  `collection_tariff_id` int(11),
  `collectionpoint_id` int(11),
  `external_id` varchar(255),
  PRIMARY KEY (`id`),
  KEY `FK_weighing_event_community_id` (`community_id`),
  KEY `FK_weighing_event_waste_contractor_id` (`waste_contractor_id`),
  KEY `FK_weighing_event_community_tariff_id` (`community_tariff_id`),
  KEY `FK_weighing_event_hand_over_location_id` (`hand_over_location_id`),
  KEY `FK_weighing_event_take_over_location_id` (`take_over_location_id`),
  KEY `FK_weighing_event_hand_over_facility_id` (`hand_over_facility_id`),
  KEY `FK_weighing_event_take_over_facility_id` (`take_over_facility_id`),
  KEY `FK_weighing_event_tour_id` (`tour_id`),
  KEY `FK_weighing_event_transporter_id` (`transporter_id`),
  KEY `FK_weighing_event_vehicle_id` (`vehicle_id`),
  KEY `FK_weighing_event_collection_tariff_id` (`collection_tariff_id`),
  KEY `FK_weighing_event_collectionpoint_id` (`collectionpoint_id`),
  KEY `FK_weighing_event_fraction_id` (`fraction_id`),
  CONSTRAINT `FK_weighing_event_collection_tariff_id` FOREIGN KEY (`collection_tariff_id`) REFERENCES `collection_tariff` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_weighing_event_collectionpoint_id` FOREIGN KEY (`collectionpoint_id`) REFERENCES `collectionpoint` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_weighing_event_community_id` FOREIGN KEY (`community_id`) REFERENCES `community` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_weighing_event_community_tariff_id` FOREIGN KEY (`community_tariff_id`) REFERENCES `community_tariff` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_weighing_event_fraction_id` FOREIGN KEY (`fraction_id`) REFERENCES `fraction` (`id`) ON DELETE CASCADE ON UPDATE NO ACTION,
  CONSTRAINT `FK_weighing_event_hand_over_facility_id` FOREIGN KEY (`hand_over_facility_id`) REFERENCES `facility` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_weighing_event_hand_over_location_id` FOREIGN KEY (`hand_over_location_id`) REFERENCES `dump_location` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_weighing_event_take_over_facility_id` FOREIGN KEY (`take_over_facility_id`) REFERENCES `facility` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_weighing_event_take_over_location_id` FOREIGN KEY (`take_over_location_id`) REFERENCES `dump_location` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_weighing_event_tour_id` FOREIGN KEY (`tour_id`) REFERENCES `tour` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_weighing_event_transporter_id` FOREIGN KEY (`transporter_id`) REFERENCES `waste_contractor` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_weighing_event_vehicle_id` FOREIGN KEY (`vehicle_id`) REFERENCES `vehicle` (`id`) ON UPDATE CASCADE,
  CONSTRAINT `FK_weighing_event_waste_contractor_id` FOREIGN KEY (`waste_contractor_id`) REFERENCES `waste_contractor` (`id`) ON UPDATE CASCADE
);

CREATE TABLE `weighing_event_branch` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `weighing_event_id` int(11) NOT NULL,
  `branch_id` int(11) NOT NULL,
  PRIMARY KEY (`id`),
  UNIQUE KEY `IX_UQ_weighing_event_id_branch_id` (`branch_id`,`weighing_event_id`),
  KEY `FK_weighing_event_branch_weighing_event_id` (`weighing_event_id`),
  CONSTRAINT `FK_weighing_event_branch_branch_id` FOREIGN KEY (`branch_id`) REFERENCES `branch` (`id`),
  CONSTRAINT `FK_weighing_event_branch_weighing_event_id` FOREIGN KEY (`weighing_event_id`) REFERENCES `weighing_event` (`id`)
);

-- The rows that the updates insert
INSERT INTO `system` (`attribute`, `value`) VALUES ('application', 'awm');
INSERT INTO `system` (`attribute`, `value`) VALUES ('customer_code', '');
INSERT INTO `system` (`attribute`, `value`) VALUES ('customer_full_name', '');
INSERT INTO `system` (`attribute`, `value`) VALUES ('database_creation_date', '');
INSERT INTO `system` (`attribute`, `value`) VALUES ('database_creator', '');
INSERT INTO `system` (`attribute`, `value`) VALUES ('default_dump_zone', '200');
INSERT INTO `system` (`attribute`, `value`) VALUES ('default_minimum_connection_length', '500');
INSERT INTO `system` (`attribute`, `value`) VALUES ('free_bulkywasteorders_per_year_threshold', '1');
INSERT INTO `system` (`attribute`, `value`) VALUES ('order_management_default_tw_begin', '25200');
INSERT INTO `system` (`attribute`, `value`) VALUES ('order_management_default_tw_end', '61200');
INSERT INTO `system` (`attribute`, `value`) VALUES ('vatvolumes', '');
INSERT INTO `system` (`attribute`, `value`) VALUES ('version', '335');
INSERT INTO `fraction` (`id`, `name`) VALUES (1, 'Unbekannte Fraktion');
INSERT INTO `vehicle` (`id`, `name`, `plate`) VALUES (1, 'Unbekanntes Fahrzeug', 'Unbekanntes Fahrzeug');
INSERT INTO `tour` (`id`, `name`, `id_first_fraction`) VALUES (1, 'Unbekannte Tour', 1);
INSERT INTO `collection_service` (`id`, `name`) VALUES (1, 'Normal');
INSERT INTO `collection_service` (`id`, `name`) VALUES (2, 'Bereitstellung');
INSERT INTO `collection_service` (`id`, `name`) VALUES (3, 'Teilservice');
INSERT INTO `collection_service` (`id`, `name`) VALUES (4, 'Vollservice');
INSERT INTO `collectionpoint_type` (`id`, `name`, `size`) VALUES (1, 'Unbekannt', 10);
INSERT INTO `collectionpoint_type` (`id`, `name`, `size`) VALUES (2, 'Haushalt', 10);
INSERT INTO `collectionpoint_type` (`id`, `name`, `category`, `icon`, `size`) VALUES (3, 'Gewerbe', 2, 1, 10);
INSERT INTO `collectionpoint_type` (`id`, `name`, `icon`, `size`) VALUES (4, 'Wohnanlage', 2, 10);
INSERT INTO `collectionpoint_type` (`id`, `name`, `category`, `icon`, `size`) VALUES (5, 'Sammelinsel', 1, 3, 20);
INSERT INTO `container_compatibility_class` (`id`, `name`, `container_kind`) VALUES (1, 'Standard', 0);
SET FOREIGN_KEY_CHECKS = 1;
