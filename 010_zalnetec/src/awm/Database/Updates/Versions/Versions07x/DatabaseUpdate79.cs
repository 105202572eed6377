using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;

namespace zalnetec.awm.Database.Updates.Versions.Versions07x;

/// <summary>
/// Schema step 79: the tables as the updates from 80 on find them, so that a new, empty database is
/// brought up to date by the updates alone. Only the columns that the later updates and the brokers
/// use are created here; every later change comes from its own update. A database that is already at
/// version 79 or above never runs this step.
/// </summary>
public sealed class DatabaseUpdate79 : DatabaseUpdate
{
    public DatabaseUpdate79() : base(79) { }

    protected override void Execute(IDbConnection connection)
    {
        OnMessageAnnounced("Erstelle Tabelle „system“");
        // The version row is written by the updater after every update, so it must exist first.
        MySqlSchema.CreateTable((MySqlConnection)connection, "system", new List<ColumnSchema>
            {
                new("attribute", MySqlDbType.VarChar, true, false, null),
                new("value", MySqlDbType.Text, false, false, null)
            }, "attribute");
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "INSERT INTO system (attribute, value) VALUES (?attribute, ?value)";
            command.Parameters.Add(MySqlQueryHelper.CreateParam("attribute", MySqlDbType.VarChar, "version"));
            command.Parameters.Add(MySqlQueryHelper.CreateParam("value", MySqlDbType.Text, "0"));
            command.ExecuteNonQuery();
        }

        OnMessageAnnounced("Erstelle die Grundtabellen");
        MySqlSchema.CreateTable((MySqlConnection)connection, "arc", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("city", MySqlDbType.VarChar, false, false, null),
                new("country", MySqlDbType.Int32, false, false, null),
                new("id_begin", MySqlDbType.Int32, false, false, null),
                new("id_end", MySqlDbType.Int32, false, false, null),
                new("id_reverse", MySqlDbType.Int32, false, false, null),
                new("id_roadnetwork", MySqlDbType.Int32, false, false, null),
                new("is_backwards_preferred", MySqlDbType.Int32, false, false, null),
                new("is_oneway", MySqlDbType.Int32, false, false, null),
                new("street", MySqlDbType.VarChar, false, false, null),
                new("type", MySqlDbType.Int32, false, false, null),
                new("zipcode", MySqlDbType.VarChar, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "cluster", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("name", MySqlDbType.VarChar, false, false, null),
                new("id_clusterset", MySqlDbType.Int32, false, false, null),
                new("id_first_fraction", MySqlDbType.Int32, false, false, null),
                new("groupname", MySqlDbType.Text, false, false, null),
                new("rhythm", MySqlDbType.Text, false, false, null),
                new("avg_speed_collection", MySqlDbType.Double, false, false, null),
                new("color", MySqlDbType.Int32, false, false, null),
                new("first_fraction_weight_calculation_type", MySqlDbType.Double, false, false, null),
                new("static_weight_first_fraction", MySqlDbType.Double, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "cluster_arc", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("id_arc", MySqlDbType.Int32, false, false, null),
                new("id_cluster", MySqlDbType.Int32, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "clusterset", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("id_scenario", MySqlDbType.Int32, false, false, null),
                new("name", MySqlDbType.VarChar, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "collectionpoint", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("servicetime", MySqlDbType.DateTime, false, false, null),
                new("weight_per_person_and_year", MySqlDbType.Double, false, false, null),
                new("alternative_weight_per_person_and_year", MySqlDbType.Double, false, false, null),
                new("collection_side", MySqlDbType.VarChar, false, false, null),
                new("type", MySqlDbType.Int32, false, false, null),
                new("street", MySqlDbType.VarChar, false, false, null),
                new("housenumber", MySqlDbType.VarChar, false, false, null),
                new("zipcode", MySqlDbType.VarChar, false, false, null),
                new("city", MySqlDbType.VarChar, false, false, null),
                new("country", MySqlDbType.VarChar, false, false, null),
                new("id_fraction", MySqlDbType.Int32, false, false, null),
                new("name", MySqlDbType.VarChar, false, false, null),
                new("comment", MySqlDbType.Text, false, false, null),
                new("heading", MySqlDbType.Double, false, false, null),
                new("inhabitants", MySqlDbType.Double, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null),
                new("latitude", MySqlDbType.Double, false, false, null),
                new("longitude", MySqlDbType.Double, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "collectionvat", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("servicetime", MySqlDbType.DateTime, false, false, null),
                new("id_collectionpoint", MySqlDbType.Int32, false, false, null),
                new("id_fraction", MySqlDbType.Int32, false, false, null),
                new("material", MySqlDbType.VarChar, false, false, null),
                new("alternative_weight", MySqlDbType.Double, false, false, null),
                new("construction_type", MySqlDbType.Int32, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null),
                new("name", MySqlDbType.VarChar, false, false, null),
                new("volume", MySqlDbType.Int32, false, false, null),
                new("weight", MySqlDbType.Double, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "comment", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("name", MySqlDbType.Text, false, false, null),
                new("edit_state", MySqlDbType.Int32, false, false, null),
                new("text", MySqlDbType.VarChar, false, false, null),
                new("latitude", MySqlDbType.Double, false, false, null),
                new("longitude", MySqlDbType.Double, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "customer", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("name", MySqlDbType.VarChar, false, false, null),
                new("reference_number", MySqlDbType.VarChar, false, false, null),
                new("company", MySqlDbType.VarChar, false, false, null),
                new("fax", MySqlDbType.VarChar, false, false, null),
                new("contact", MySqlDbType.VarChar, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "fraction", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("default_large_vat_loading_time", MySqlDbType.Int32, false, false, null),
                new("default_large_vat_volume", MySqlDbType.Int32, false, false, null),
                new("default_small_vat_loading_time", MySqlDbType.Int32, false, false, null),
                new("default_small_vat_volume", MySqlDbType.Int32, false, false, null),
                new("default_trash_per_person", MySqlDbType.Double, false, false, null),
                new("density_compressed", MySqlDbType.Double, false, false, null),
                new("density_uncompressed", MySqlDbType.Double, false, false, null),
                new("name", MySqlDbType.VarChar, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "intersection", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("name", MySqlDbType.VarChar, false, false, null),
                new("radius", MySqlDbType.Double, false, false, null),
                new("latitude", MySqlDbType.Double, false, false, null),
                new("longitude", MySqlDbType.Double, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "location", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("latitude", MySqlDbType.Double, false, false, null),
                new("longitude", MySqlDbType.Double, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "node", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("comment", MySqlDbType.VarChar, false, false, null),
                new("id_arc", MySqlDbType.Int32, false, false, null),
                new("sequence", MySqlDbType.Int32, false, false, null),
                new("type", MySqlDbType.Int32, false, false, null),
                new("latitude", MySqlDbType.Double, false, false, null),
                new("longitude", MySqlDbType.Double, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "optimization", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "pointroute", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("description", MySqlDbType.VarChar, false, false, null),
                new("id_tour", MySqlDbType.Int32, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null),
                new("name", MySqlDbType.VarChar, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "region", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("color", MySqlDbType.Int32, false, false, null),
                new("coordinates", MySqlDbType.LongBlob, false, false, null),
                new("name", MySqlDbType.VarChar, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "roadnetwork", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("name", MySqlDbType.VarChar, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "route", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("name", MySqlDbType.VarChar, false, false, null),
                new("id_tour", MySqlDbType.Int32, false, false, null),
                new("groupname", MySqlDbType.VarChar, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "scenario", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("id_roadnetwork", MySqlDbType.Int32, false, false, null),
                new("name", MySqlDbType.VarChar, false, false, null),
                new("parameters", MySqlDbType.Text, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "scenario_link", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("id_scenario", MySqlDbType.Int32, false, false, null),
                new("id_arc", MySqlDbType.Int32, false, false, null),
                new("id_node", MySqlDbType.Int32, false, false, null),
                new("id_collectionpoint", MySqlDbType.Int32, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "simulation", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("id_first_fraction", MySqlDbType.Int32, false, false, null),
                new("id_second_fraction", MySqlDbType.Int32, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "simulation_fraction", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("id_fraction", MySqlDbType.Int32, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "simulation_item", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "tour", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("name", MySqlDbType.VarChar, false, false, null),
                new("id_first_fraction", MySqlDbType.Int32, false, false, null),
                new("id_second_fraction", MySqlDbType.Int32, false, false, null),
                new("avg_speed_collection", MySqlDbType.Double, false, false, null),
                new("avg_speed_connection", MySqlDbType.Double, false, false, null),
                new("first_fraction_large_vat_volume", MySqlDbType.Int32, false, false, null),
                new("first_fraction_small_vat_volume", MySqlDbType.Int32, false, false, null),
                new("loaders", MySqlDbType.Int32, false, false, null),
                new("region", MySqlDbType.VarChar, false, false, null),
                new("rhythm", MySqlDbType.VarChar, false, false, null),
                new("second_fraction_large_vat_volume", MySqlDbType.Int32, false, false, null),
                new("second_fraction_small_vat_volume", MySqlDbType.Int32, false, false, null),
                new("trips_per_year", MySqlDbType.Int32, false, false, null),
                new("weekday", MySqlDbType.Int32, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "tracking", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("first_fraction_weight", MySqlDbType.Double, false, false, null),
                new("second_fraction_weight", MySqlDbType.Double, false, false, null),
                new("recorded", MySqlDbType.DateTime, false, false, null),
                new("benchmark_accepted", MySqlDbType.Int32, false, false, null),
                new("benchmark_state", MySqlDbType.Int32, false, false, null),
                new("description", MySqlDbType.VarChar, false, false, null),
                new("edit_state", MySqlDbType.Int32, false, false, null),
                new("id_tour", MySqlDbType.Int32, false, false, null),
                new("id_vehicle", MySqlDbType.Int32, false, false, null),
                new("name", MySqlDbType.VarChar, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "vehicle", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("name", MySqlDbType.VarChar, false, false, null),
                new("maxweight", MySqlDbType.Double, false, false, null),
                new("emptyweight", MySqlDbType.Double, false, false, null),
                new("last_change", MySqlDbType.DateTime, false, false, null),
                new("type", MySqlDbType.Int32, false, false, null),
                new("costs", MySqlDbType.Double, false, false, null),
                new("costs_one_loader", MySqlDbType.Double, false, false, null),
                new("costs_two_loaders", MySqlDbType.Double, false, false, null),
                new("chamber1", MySqlDbType.Double, false, false, null),
                new("chamber2", MySqlDbType.Double, false, false, null),
                new("consumption", MySqlDbType.Double, false, false, null),
                new("description", MySqlDbType.VarChar, false, false, null),
                new("euroclass", MySqlDbType.Int32, false, false, null),
                new("filter", MySqlDbType.Int32, false, false, null),
                new("has_divided_collector", MySqlDbType.Int32, false, false, null),
                new("height", MySqlDbType.Int32, false, false, null),
                new("length", MySqlDbType.Int32, false, false, null),
                new("max_axle_weight", MySqlDbType.Int32, false, false, null),
                new("nr_of_axles", MySqlDbType.Int32, false, false, null),
                new("width", MySqlDbType.Int32, false, false, null)
            });

        MySqlSchema.CreateTable((MySqlConnection)connection, "vehicle_history", new List<ColumnSchema>
            {
                new("id", MySqlDbType.Int32, true, true),
                new("time", MySqlDbType.DateTime, false, false, null),
                new("id_vehicle", MySqlDbType.Int32, false, false, null),
                new("latitude", MySqlDbType.Double, false, false, null),
                new("longitude", MySqlDbType.Double, false, false, null)
            });
    }
}
