/*
 * Schema update numbered 168, whose Execute adds four columns to collectionpoint_tour, each
 * declared with a default of "0": is_favourite as an integer, and angle, latitude and longitude as
 * doubles. NochBenötigt holds a separate, larger change that runs independently of Execute. It
 * creates an order_planning table and four link tables that tie a plan to vehicles, orders,
 * container depots and dump locations. It then adds reference columns with foreign keys to
 * order_optimization_job and container, plus a from_date column to orders. Its steps are ordered
 * so that each foreign key's target table exists when the key is added.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Database.Updates.Versions.Versions16x
{
    public class DatabaseUpdate168 : DatabaseUpdate
    {
        /// <summary>
        /// Passes 168 to the base DatabaseUpdate to identify this update.
        /// </summary>
        public DatabaseUpdate168() : base(168) { }

        /// <summary>
        /// No step is wrapped in try, so the first exception ends the method, and because MySQL
        /// commits DDL implicitly, the earlier steps stay applied. The connection has to be a
        /// MySqlConnection, since it is cast to one for table and key creation.
        /// </summary>
        public void NochBenötigt(IDbConnection connection)
        {
            //Order Planning 
            OnMessageAnnounced($"Erstelle Tabelle ORDER__PLANNING");
            // A plan has a date and a state whose default is "0". It is created first because
            // every later link table and order_optimization_job point foreign keys at its id.
            var orderPlanningColumns = new List<ColumnSchema>();
            orderPlanningColumns.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, string.Empty));
            orderPlanningColumns.Add(new ColumnSchema("date", MySqlDbType.DateTime, true, false, false, typeDefaultValue: null));
            orderPlanningColumns.Add(new ColumnSchema("state", MySqlDbType.Int16, true, false, false, "0"));
            MySqlSchema.CreateTable((MySqlConnection)connection, "order_planning", orderPlanningColumns);

            OnMessageAnnounced($"Erstelle Tabelle ORDER__PLANNING__VEHICLES");
            // Each link table pairs a plan id with one target id, and both carry foreign keys.
            // That means vehicle, orders, container_depot and dump_location must already have an
            // id column.
            var orderPlanningVehicles = new List<ColumnSchema>();
            orderPlanningVehicles.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, string.Empty));
            orderPlanningVehicles.Add(new ColumnSchema("order_planning_id", MySqlDbType.Int32, true, false, false, typeDefaultValue: null));
            orderPlanningVehicles.Add(new ColumnSchema("vehicle_id", MySqlDbType.Int32, true, false, false, typeDefaultValue: null));
            MySqlSchema.CreateTable((MySqlConnection)connection, "order_planning_vehicles", orderPlanningVehicles);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_planning_vehicles", "order_planning_id", "order_planning", "id", "FK_order_planning_vehicles_order_planning_id");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_planning_vehicles", "vehicle_id", "vehicle", "id", "FK_order_planning_vehicles_vehicle_id");

            OnMessageAnnounced($"Erstelle Tabelle ORDER__PLANNING__ORDERS");
            var orderPlanningOrders = new List<ColumnSchema>();
            orderPlanningOrders.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, string.Empty));
            orderPlanningOrders.Add(new ColumnSchema("order_planning_id", MySqlDbType.Int32, true, false, false, typeDefaultValue: null));
            orderPlanningOrders.Add(new ColumnSchema("order_id", MySqlDbType.Int32, true, false, false, typeDefaultValue: null));
            MySqlSchema.CreateTable((MySqlConnection)connection, "order_planning_orders", orderPlanningOrders);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_planning_orders", "order_planning_id", "order_planning", "id", "FK_order_planning_orders_order_planning_id");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_planning_orders", "order_id", "orders", "id", "FK_order_planning_orders_order_id");

            OnMessageAnnounced($"Erstelle Tabelle ORDER__PLANNING__CONTAINER__DEPOTS");
            var orderPlanningContainerDepots = new List<ColumnSchema>();
            orderPlanningContainerDepots.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, string.Empty));
            orderPlanningContainerDepots.Add(new ColumnSchema("order_planning_id", MySqlDbType.Int32, true, false, false, typeDefaultValue: null));
            orderPlanningContainerDepots.Add(new ColumnSchema("container_depot_id", MySqlDbType.Int32, true, false, false, typeDefaultValue: null));
            MySqlSchema.CreateTable((MySqlConnection)connection, "order_planning_container_depots", orderPlanningContainerDepots);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_planning_container_depots", "order_planning_id", "order_planning", "id", "FK_order_planning_container_depots_order_planning_id");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_planning_container_depots", "container_depot_id", "container_depot", "id", "FK_order_planning_container_depots_container_depot_id");

            OnMessageAnnounced($"Erstelle Tabelle ORDER__PLANNING__DUMP__LOCATIONS");
            var orderPlanningDumpLocations = new List<ColumnSchema>();
            orderPlanningDumpLocations.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, false, string.Empty));
            orderPlanningDumpLocations.Add(new ColumnSchema("order_planning_id", MySqlDbType.Int32, true, false, false, typeDefaultValue: null));
            orderPlanningDumpLocations.Add(new ColumnSchema("dump_location_id", MySqlDbType.Int32, true, false, false, typeDefaultValue: null));
            MySqlSchema.CreateTable((MySqlConnection)connection, "order_planning_dump_locations", orderPlanningDumpLocations);
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_planning_dump_locations", "order_planning_id", "order_planning", "id", "FK_order_planning_dump_locations_order_planning_id");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_planning_dump_locations", "dump_location_id", "dump_location", "id", "FK_order_planning_dump_locations_dump_location_id");

            OnMessageAnnounced($"Füge Spalte ORDER__PLANNING__ID in Tabelle ORDER__OPTIMIZATION__JOB hinzu");
            // The new column on order_optimization_job gets the default text "NULL", while the
            // other added columns in this method pass null.
            MySqlSchema.AddColumn(connection, connection.Database, "order_optimization_job", "order_planning_id", MySqlDbType.Int32, false, false, false, false, "NULL");
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "order_optimization_job", "order_planning_id", "order_planning", "id", "FK_order_optimization_job_order_planning_id");

            OnMessageAnnounced($"Füge Spalte FROM__DATE in Tabelle ORDERS hinzu");
            // from_date on orders is added without a foreign key.
            MySqlSchema.AddColumn(connection, connection.Database, "orders", "from_date", MySqlDbType.DateTime, false, false, true, false, null);

            OnMessageAnnounced($"Füge Spalte CONTAINER__DEPOT__ID in Tabelle CONTAINER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "container", "container_depot_id", MySqlDbType.Int32, false, false, false, false, null);
            // Under NO ACTION, deleting a container depot that a container still references is
            // refused, while changing a depot's id is cascaded into container_depot_id.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "container", "container_depot_id", "container_depot", "id", "FK_container_container_depot_id_container_depot", onDelete: ForeignKeyAction.NoAction, onUpdate: ForeignKeyAction.Cascade);

            OnMessageAnnounced($"Füge Spalte CUSTOMER__LOCATION__ID in Tabelle CONTAINER hinzu");
            MySqlSchema.AddColumn(connection, connection.Database, "container", "customer_location_id", MySqlDbType.Int32, false, false, false, false, null);
            // The customer location key behaves the same way: deletion of a referenced location is
            // refused and id changes cascade.
            MySqlSchema.AddForeignKey((MySqlConnection)connection, "container", "customer_location_id", "customer_location", "id", "FK_container_customer_location_id_customer_location", onDelete: ForeignKeyAction.NoAction, onUpdate: ForeignKeyAction.Cascade);
        }

        protected override void Execute(IDbConnection connection)
        {
            // The four columns differ only in name and type. The integer is_favourite and the
            // double columns angle, latitude and longitude all pass the default "0".
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint_tour", "is_favourite", MySqlDbType.Int32, false, false, true, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint_tour", "angle", MySqlDbType.Double, false, false, true, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint_tour", "latitude", MySqlDbType.Double, false, false, true, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "collectionpoint_tour", "longitude", MySqlDbType.Double, false, false, true, false, "0");
        }
    }
}
