/*
 * Migrates a MySQL schema for update 98 and moves simulation settings out of XML columns of
 * SIMULATION into relational columns and tables. Execute first adds columns, keys and new tables.
 * It then reads every SIMULATION row into a SimulationObject snapshot, deserializing the
 * parameters and both fraction XML values, and collects each item's old dump location. The helper
 * methods then write the parameters onto SIMULATION_ITEM, copy the fractions into
 * SIMULATION_FRACTION and repoint the simulation's fraction ids, and insert one
 * SIMULATION_ITEM_DUMP row per item. Only after that are the XML columns and
 * SIMULATION_ITEM.id_dump dropped, so the steps must keep this order.
 */
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Database.Updates;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Simulations;
using Zalnetec.Library.Xml;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace zalnetec.awm.Database.Updates.Versions.Versions09x
{
    /// <summary>
    /// The nested types below hold the old simulation data read during Execute. SimulationFraction
    /// comes from zalnetec.awm.Simulations instead and is filled from the fraction XML columns.
    /// </summary>
    public class DatabaseUpdate98 : DatabaseUpdate
    {
        /// <summary>
        /// Mirrors the settings stored as XML in SIMULATION.parameters and is filled through
        /// XmlService.Read. Only the fields that are migrated later matter to this update.
        /// </summary>
        public class SimulationParameters
        {
            private bool useIntelligentRouting = false;
            private double congestionFactor = 0;
            private double factorMaxSpeedCollection = 0;
            private double factorMaxSpeedNoCollection = 0;
            private int minimumConnectionLength = 0;
            private int dumpArea = 0;
            /// <summary>
            /// ignoreMaxWeight and dumpAtEnd start as true, while the other flags start as false.
            /// </summary>
            private bool ignoreMaxWeight = true;
            private int dumpDuration = 0;
            private bool dumpAtEnd = true;
            private bool useAlgorithmicDistanceTimeCalculation = false;
            /// <summary>
            /// The week range starts at 1 to 1. TransferSimulationParametersToSimulationItems
            /// writes these values to SIMULATION.first_week and last_week for every migrated
            /// simulation.
            /// </summary>
            private int firstWeek = 1;
            private int lastWeek = 1;

            public SimulationParameters()
            {

            }

            public bool UseIntelligentRouting
            {
                get
                {
                    return useIntelligentRouting;
                }
                set
                {
                    useIntelligentRouting = value;
                }
            }

            public double CongestionFactor
            {
                get
                {
                    return congestionFactor;
                }
                set
                {
                    // Rejects negative values with an ArgumentException and allows zero, so 0
                    // passes and -0.5 throws. The other numeric setters follow the same rule,
                    // except FirstWeek and LastWeek, which accept any value.
                    if (value < 0)
                    {
                        throw new ArgumentException("Der Staufaktor muss 0 oder größer als 0 sein!");
                    }
                    congestionFactor = value;
                }
            }

            public double FactorMaxSpeedCollection
            {
                get
                {
                    return factorMaxSpeedCollection;
                }
                set
                {
                    if (value < 0)
                    {
                        throw new ArgumentException("Der Beschleunigungsfaktor Sammlung muss größer als 0 sein!");
                    }
                    factorMaxSpeedCollection = value;
                }
            }

            public double FactorMaxSpeedNoCollection
            {
                get
                {
                    return factorMaxSpeedNoCollection;
                }
                set
                {
                    if (value < 0)
                    {
                        throw new ArgumentException("Der Beschleunigungsfaktor Nicht-Sammlung muss größer als 0 sein!");
                    }
                    factorMaxSpeedNoCollection = value;
                }
            }

            public int MinimumConnectionLength
            {
                get
                {
                    return minimumConnectionLength;
                }
                set
                {
                    if (value < 0)
                    {
                        throw new ArgumentException("Die minimale Verbindungsstreckenlänge muss 0 oder größer als 0 sein!");
                    }
                    minimumConnectionLength = value;
                }
            }

            public int DumpArea
            {
                get
                {
                    return dumpArea;
                }
                set
                {
                    if (value < 0)
                    {
                        throw new ArgumentException("Die Reichweite der Entladezone muss 0 oder größer als 0 sein!");
                    }
                    dumpArea = value;
                }
            }

            public bool IgnoreMaxWeight
            {
                get
                {
                    return ignoreMaxWeight;
                }

                set
                {
                    ignoreMaxWeight = value;
                }
            }

            /// <summary>
            /// Becomes the duration of every SIMULATION_ITEM_DUMP row of its simulation, so all
            /// items of one simulation share it.
            /// </summary>
            public int DumpDuration
            {
                get
                {
                    return dumpDuration;
                }
                set
                {
                    if (value < 0)
                    {
                        throw new ArgumentException("Die Entleerdauer muss 0 oder größer als 0 sein!");
                    }
                    dumpDuration = value;
                }
            }

            public bool DumpAtEnd
            {
                get
                {
                    return dumpAtEnd;
                }
                set
                {
                    dumpAtEnd = value;
                }
            }

            /// <summary>
            /// Stored inverted as SIMULATION_ITEM.speed_method: the migration writes ToInt of the
            /// negated flag.
            /// </summary>
            public bool UseAlgorithmicDistanceTimeCalculation
            {
                get
                {
                    return useAlgorithmicDistanceTimeCalculation;
                }
                set
                {
                    useAlgorithmicDistanceTimeCalculation = value;
                }
            }

            public int FirstWeek { get => firstWeek; set => firstWeek = value; }
            public int LastWeek { get => lastWeek; set => lastWeek = value; }
        }

        /// <summary>
        /// Describes one pending SIMULATION_ITEM_DUMP row: the item id, the item's old id_dump as
        /// location, and the simulation's DumpDuration.
        /// </summary>
        public class SimulationItemDumpLocation
        { 
            public int IdSimulationItem { get; set; }
            public int Duration { get; set; }
            public int IdLocation { get; set; }
        }

        /// <summary>
        /// Holds an in-memory copy of one SIMULATION row, taken before its XML columns are dropped.
        /// IdFirstFraction and IdSecondFraction hold -1 when the column was NULL, because they are
        /// read through GetInt.
        /// </summary>
        public class SimulationObject
        {
            public int Id { get; set; }
            public SimulationParameters Parameters { get; set; }
            public SimulationFraction FirstFraction { get; set; }
            public int IdFirstFraction { get; set; }
            public SimulationFraction SecondFraction { get; set; }
            public int IdSecondFraction { get; set; }
            /// <summary>
            /// Starts as an empty list, so the dump loop in Execute can add to it without a null
            /// check. A simulation without items contributes nothing to the dump INSERT.
            /// </summary>
            public List<SimulationItemDumpLocation> Dumps { get; set; } = new List<SimulationItemDumpLocation>();
        }

        /// <summary>
        /// Passes 98 to the DatabaseUpdate base constructor; it does no other setup.
        /// </summary>
        public DatabaseUpdate98() : base(98)
        {

        }

        protected override void Execute(IDbConnection connection)
        {
           
            // The reads below reuse one command. Each reader is closed by its using block before
            // the command runs again, because a MySQL connection allows only one open reader at a
            // time.
            using (IDbCommand command = connection.CreateCommand())
            {
                this.OnMessageAnnounced("Füge die Spalte 'type' in der Tabelle LOCATION hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "location", "type", MySqlDbType.Int32, false, false, true, false, "0");
                this.OnMessageAnnounced("Füge die Spalte 'space' in der Tabelle COLLECTIONVAT hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "collectionvat", "space", MySqlDbType.Double, false, false, true, false, "0");
                this.OnMessageAnnounced("Füge die Spalte 'duration' in der Tabelle LOCATION hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "location", "duration", MySqlDbType.Int64, false, false, true, false, "0");
                this.OnMessageAnnounced("Füge die Spalte 'region' in der Tabelle LOCATION hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "location", "region", MySqlDbType.LongBlob, false, false, false, false);
                this.OnMessageAnnounced("Füge die Spalte 'type' in der Tabelle DEVICE hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "device", "type", MySqlDbType.Int32, false, false, false, false, "0");
                this.OnMessageAnnounced("Füge die Spalte 'phone_number' in der Tabelle DEVICE hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "device", "phone_number", MySqlDbType.Int64, true, false, false, false, "0");
                this.OnMessageAnnounced("Füge die Spalte 'id_vehicle' in der Tabelle TOUR hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "tour", "id_vehicle", MySqlDbType.Int32, false, false, false, false);
                MySqlSchema.AddForeignKey((MySqlConnection)connection, "tour", "id_vehicle", "vehicle", "id", "FK_tour_id_vehicle_vehicle_id", ForeignKeyAction.Restrict);
                this.OnMessageAnnounced("Füge Fremdschlüssel für die Spalte ID_TOUR in der Tabelle VEHICLE_HISTORY hinzu");
                // The key can only be created if every existing vehicle_history.id_tour is NULL or
                // matches a tour id. Otherwise MySQL rejects the constraint and the call fails.
                MySqlSchema.AddForeignKey((MySqlConnection)connection, "vehicle_history", "id_tour", "tour", "id", "FK_vehicle_history_tour", ForeignKeyAction.Restrict);
                this.OnMessageAnnounced("Füge die Tabelle 'DRIVER_NOTIFICATION' hinzu");
                MySqlSchema.CreateTable((MySqlConnection)connection, "driver_notification", new List<ColumnSchema>() {
                        new ColumnSchema("id", MySqlDbType.Int32, true, true),
                        new ColumnSchema("name", MySqlDbType.VarChar, false, false),
                        new ColumnSchema("last_change", MySqlDbType.DateTime, true),
                        new ColumnSchema("type", MySqlDbType.Int32, true) }, "id");
                // From now on, MySQL rejects a second row with the same name and type pair.
                MySqlSchema.AddUnique((MySqlConnection)connection, "driver_notification", new List<string>() { "name", "type"}, "UNIQUE_driver_notification_name_type");
                this.OnMessageAnnounced("Füge Spalte DESCRIPTION zur Tabelle SIMULATION hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "simulation", "description", MySqlDbType.Text, false, false, true, false, "");
                this.OnMessageAnnounced("Füge die Spalte FIRST_WEEK zur Tabelle SIMULATION hinzu");
                // The defaults 1 and 52 apply only to rows inserted later.
                // TransferSimulationParametersToSimulationItems overwrites both columns for every
                // existing simulation.
                MySqlSchema.AddColumn(connection, connection.Database, "simulation", "first_week", MySqlDbType.Int32, false, false, false, false, "1");
                this.OnMessageAnnounced("Füge die Spalte LAST_WEEK zur Tabelle SIMULATION hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "simulation", "last_week", MySqlDbType.Int32, false, false, false, false, "52");

                // Tabelle COMMENT wird in NOTE umbenannt
                this.OnMessageAnnounced("Tabelle COMMENT wird in NOTE umbenannt");
                MySqlSchema.Rename(connection, "comment", "note");

                // These four calls must come before the data transfer. The transfer methods write
                // to the new SIMULATION_ITEM columns and to the SIMULATION_FRACTION and
                // SIMULATION_ITEM_DUMP tables. The old keys on the simulation fraction ids are
                // dropped here so the ids can be repointed.
                CreateStructureFor_SimulationItem(connection);
                CreateStructureFor_SimulationFraction(connection);
                CreateStructureFor_SimulationItemDump(connection);
                CreateStructureFor_SimulationItemBreak(connection);

                // All rows are buffered in this list before any write happens, because the reader
                // must be closed before further commands can run on this connection.
                List<SimulationObject> simulations = new List<SimulationObject>();
                command.CommandText = "SELECT * FROM simulation";

                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        SimulationObject simulation = new SimulationObject();
                        // The id is unboxed directly, so the column must hold a 32-bit signed int.
                        // The three XML columns are cast to string and deserialized, and the
                        // fraction ids go through GetInt so that NULL becomes -1.
                        simulation.Id = (int)reader["id"];
                        simulation.Parameters = (SimulationParameters)XmlService.Read(typeof(SimulationParameters), (string)reader["parameters"]);
                        simulation.FirstFraction = (SimulationFraction)XmlService.Read(typeof(SimulationFraction), (string)reader["first_fraction_values"]);
                        simulation.IdFirstFraction = GetInt(reader, "id_first_fraction");
                        simulation.SecondFraction = (SimulationFraction)XmlService.Read(typeof(SimulationFraction), (string)reader["second_fraction_values"]);
                        simulation.IdSecondFraction = GetInt(reader, "id_second_fraction");
                        simulations.Add(simulation);
                    }
                }

                // Get Dump for every SimulationItem
                foreach (SimulationObject simulation in simulations)
                {
                    // Reads each item's old dump location while simulation_item.id_dump still
                    // exists, because it is dropped further down. For simulation 5 the text
                    // becomes WHERE id_simulation = '5'.
                    command.CommandText = "SELECT id, id_dump FROM simulation_item WHERE id_simulation = '" + simulation.Id.ToString() + "';";

                    using (IDataReader dumpReader = command.ExecuteReader())
                    {
                        while (dumpReader.Read())
                        {
                            SimulationItemDumpLocation nextDump = new SimulationItemDumpLocation();
                            // Every item of a simulation gets the same duration, the
                            // simulation-wide DumpDuration from its XML parameters.
                            nextDump.Duration = simulation.Parameters.DumpDuration;
                            nextDump.IdLocation = GetInt(dumpReader, "id_dump");
                            nextDump.IdSimulationItem = GetInt(dumpReader, "id");
                            simulation.Dumps.Add(nextDump);
                        }
                    }
                }

                // Both transfers work from the snapshots taken above, because the source columns
                // are dropped right after them.
                TransferSimulationParametersToSimulationItems(connection, simulations);
                TransferSimulationItemDumps(connection, simulations);

                // Lösche nicht mehr benötigte Spalten
                this.OnMessageAnnounced("Lösche nicht mehr benötigte Spalten aus der Tabelle SIMULATION");
                // The drops run only after both transfers have finished. After this point the XML
                // content no longer exists in the database.
                MySqlSchema.DropColumn(connection, "simulation", "first_fraction_values");
                MySqlSchema.DropColumn(connection, "simulation", "second_fraction_values");
                MySqlSchema.DropColumn(connection, "simulation", "parameters");
                this.OnMessageAnnounced("Lösche nicht mehr benötigte Spalten aus der Tabelle SIMULATION_ITEM");

                // The foreign key on id_dump is removed first, because MySQL will not drop a
                // column that is still used by a foreign key constraint.
                MySqlSchema.DropForeignKey(connection, "simulation_item", "FK_simulation_item_id_dump");
                MySqlSchema.DropColumn(connection, "simulation_item", "id_dump");

                // Fremdschlüssel für FractionsDatensätze einfügen
                this.OnMessageAnnounced("Füge Fremdschlüssel für die SIMULATION_FRACTION hinzu");
                // These keys are added only now, after each id_first_fraction and
                // id_second_fraction above 0 has been repointed from a FRACTION id to its new
                // SIMULATION_FRACTION row.
                MySqlSchema.AddForeignKey(connection as MySqlConnection, "simulation", "id_first_fraction", "simulation_fraction", "id", "FK_simulation_first_fraction", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
                MySqlSchema.AddForeignKey(connection as MySqlConnection, "simulation", "id_second_fraction", "simulation_fraction", "id", "FK_simulation_second_fraction", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);

                // Spalte ID_CLUSTER zur ROUTE hinzufügen
                this.OnMessageAnnounced("Füge die Spalte 'id_cluster' in der Tabelle ROUTE hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "route", "id_cluster", MySqlDbType.Int32, false, false, false, false);
                MySqlSchema.AddForeignKey((MySqlConnection)connection, "route", "id_cluster", "cluster", "id", "FK_route_id_cluster_cluster_id", ForeignKeyAction.Restrict);
                using (IDbCommand commandUpdateCluster = connection.CreateCommand())
                {
                    // Fills id_cluster by an exact name match. BINARY compares bytes, so route
                    // 'Nord' does not match cluster 'nord'. LIMIT 1 picks a single cluster when
                    // several share a name. Routes without a match get NULL, because the subquery
                    // returns no row.
                    commandUpdateCluster.CommandText = "UPDATE route SET id_cluster = (SELECT id FROM cluster WHERE BINARY route.name = BINARY cluster.name LIMIT 1)";
                    commandUpdateCluster.ExecuteNonQuery();
                }                

                // Spalten für die Verdichtung einfügen
                this.OnMessageAnnounced("Füge Spalte DENSITY_COMPRESSED zur Tabelle SIMULATION_ITEM hinzu");
                // Both density columns default to 0 for every existing item, and no values are
                // migrated into them.
                MySqlSchema.AddColumn(connection, connection.Database, "simulation_item", "density_compressed", MySqlDbType.Double, false, false, false, false, "0");
                this.OnMessageAnnounced("Füge Spalte DENSITY_UNCOMPRESSED zur Tabelle SIMULATION_ITEM hinzu");
                MySqlSchema.AddColumn(connection, connection.Database, "simulation_item", "density_uncompressed", MySqlDbType.Double, false, false, false, false, "0");
            }        
        }

        /// <summary>
        /// Builds one multi-row INSERT from all collected dumps. For example, items 10 and 11 of a
        /// simulation with DumpDuration 300 and old dump location 4 give VALUES (10, 300, 4),(11,
        /// 300, 4) once the trailing comma is gone. The type column is left out, so its default 1
        /// applies.
        /// </summary>
        private void TransferSimulationItemDumps(IDbConnection connection, List<SimulationObject> simulations)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                // Records whether any tuple was appended. With no dumps the statement would end at
                // VALUES and be invalid SQL, so in that case it is not executed.
                bool insertCommandNotEmpty = false;
                StringBuilder sbDumpInsert = new StringBuilder("INSERT INTO simulation_item_dump (id_simulation_item, duration, id_location) VALUES ");

                foreach (var simulation in simulations)
                {
                    foreach (var dump in simulation.Dumps)
                    {
                        // The duration is taken from the simulation's parameters, which is the
                        // same value stored in dump.Duration during Execute.
                        sbDumpInsert.AppendFormat("({0}, {1}, {2}),", dump.IdSimulationItem, simulation.Parameters.DumpDuration, dump.IdLocation);
                        insertCommandNotEmpty = true;
                    }
                }

                if (insertCommandNotEmpty)
                {
                    // Each tuple is appended with a trailing comma, and the one after the last
                    // tuple must not reach the SQL.
                    sbDumpInsert.RemoveLast();
                    command.CommandText = sbDumpInsert.ToString();
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// For each simulation, this issues one UPDATE covering all its SIMULATION_ITEM rows, then
        /// migrates each fraction, then writes the week range. Within a fraction the order matters:
        /// GetLastInsertId is read right after its INSERT, before any other insert on this
        /// connection.
        /// </summary>
        private void TransferSimulationParametersToSimulationItems(IDbConnection connection, List<SimulationObject> simulations)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                foreach (SimulationObject simulation in simulations)
                {
                    StringBuilder sbUpdateQuery = new StringBuilder("UPDATE simulation_item SET ");
                    sbUpdateQuery.AppendFormat("dump_at_end = '{0}', ", simulation.Parameters.DumpAtEnd.ToInt());
                    // speed_method stores the inverse of UseAlgorithmicDistanceTimeCalculation.
                    sbUpdateQuery.AppendFormat("speed_method = '{0}', ", (!simulation.Parameters.UseAlgorithmicDistanceTimeCalculation).ToInt());
                    sbUpdateQuery.AppendFormat("minimum_connection_length = '{0}', ", simulation.Parameters.MinimumConnectionLength);
                    sbUpdateQuery.AppendFormat("dump_zone = '{0}', ", simulation.Parameters.DumpArea);
                    // Every migrated item gets this fixed start_time and a start_weight of 0, not
                    // the column default 420 added in CreateStructureFor_SimulationItem.
                    sbUpdateQuery.AppendFormat("start_time = '252000000000', ");
                    sbUpdateQuery.AppendFormat("start_weight = '0', ");
                    sbUpdateQuery.AppendFormat("ignore_max_weight = '{0}' ", simulation.Parameters.IgnoreMaxWeight.ToInt());
                    // All values are written as quoted literals, which MySQL converts to the
                    // numeric column types.
                    sbUpdateQuery.AppendFormat("WHERE id_simulation = '{0}';", simulation.Id);

                    command.CommandText = sbUpdateQuery.ToString();
                    command.ExecuteNonQuery();

                    // Fraction neu anlegen
                    if (simulation.IdFirstFraction > 0)
                    {
                        // Only ids above 0 are migrated, so a NULL id (-1 from GetInt) creates no
                        // SIMULATION_FRACTION row. For example, simulation 5 with
                        // id_first_fraction 3 inserts a row with id_fraction 3. That row gets a
                        // new id, say 17, and simulation 5 is then set to id_first_fraction 17.
                        command.CommandText = CreateSimulationFractionInsertQuery(simulation.FirstFraction, simulation.IdFirstFraction);
                        command.ExecuteNonQuery();
                        command.CommandText = "UPDATE simulation SET id_first_fraction = '" + connection.GetLastInsertId().ToString() + "' WHERE id = '" + simulation.Id.ToString() + "';";
                        command.ExecuteNonQuery();
                    }

                    // Fraction neu anlegen
                    if (simulation.IdSecondFraction > 0)
                    {
                        // Works the same way as the first fraction: the old id goes into
                        // id_fraction, and the new row's id replaces it on the simulation.
                        command.CommandText = CreateSimulationFractionInsertQuery(simulation.SecondFraction, simulation.IdSecondFraction);
                        command.ExecuteNonQuery();
                        command.CommandText = "UPDATE simulation SET id_second_fraction = '" + connection.GetLastInsertId().ToString() + "' WHERE id = '" + simulation.Id.ToString() + "';";
                        command.ExecuteNonQuery();
                    }

                    // The week range comes from the XML parameters and overrides the column
                    // defaults for every simulation that was read.
                    command.CommandText = string.Format("UPDATE simulation SET first_week = '{0}', last_week = '{1}' WHERE id = '{2}'", simulation.Parameters.FirstWeek.ToString(), simulation.Parameters.LastWeek.ToString(), simulation.Id);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates the empty SIMULATION_ITEM_DUMP table with foreign keys to SIMULATION_ITEM and
        /// LOCATION. TransferSimulationItemDumps inserts its rows later, so this must run before
        /// that call.
        /// </summary>
        private void CreateStructureFor_SimulationItemDump(IDbConnection connection)
        {
            this.OnMessageAnnounced("Erstelle Tabelle SIMULATION_ITEM_DUMP");
            List<ColumnSchema> simItemDumpTable = new List<ColumnSchema>();
            simItemDumpTable.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true, null));
            simItemDumpTable.Add(new ColumnSchema("id_location", MySqlDbType.Int32, false, false, null));
            simItemDumpTable.Add(new ColumnSchema("duration", MySqlDbType.Int64, false, false, 0));
            // type defaults to 1, and the migrated rows receive this default because
            // TransferSimulationItemDumps does not set the column.
            simItemDumpTable.Add(new ColumnSchema("type", MySqlDbType.Int32, true, false, 1));
            simItemDumpTable.Add(new ColumnSchema("id_simulation_item", MySqlDbType.Int32, true, false, null));

            MySqlSchema.CreateTable(connection as MySqlConnection, "simulation_item_dump", simItemDumpTable, "id");
            this.OnMessageAnnounced("Erstelle Fremdschlüssel zu anderen Tabellen");
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "simulation_item_dump", "id_simulation_item", "simulation_item", "id", "FK_simulation_item_dump", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "simulation_item_dump", "id_location", "location", "id", "FK_simulation_item_dump_location", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
        }

        /// <summary>
        /// Creates the SIMULATION_ITEM_BREAK table and its foreign keys only, with no data migrated
        /// into it. The list variable carries the dump table's name but holds the break columns.
        /// </summary>
        private void CreateStructureFor_SimulationItemBreak(IDbConnection connection)
        {
            this.OnMessageAnnounced("Erstelle Tabelle SIMULATION_ITEM_BREAK");
            List<ColumnSchema> simItemDumpTable = new List<ColumnSchema>();
            simItemDumpTable.Add(new ColumnSchema("id", MySqlDbType.Int32, false, false, "0"));
            simItemDumpTable.Add(new ColumnSchema("id_simulation_item", MySqlDbType.Int32, false, false, "0"));
            simItemDumpTable.Add(new ColumnSchema("start_time", MySqlDbType.Int64, false, false, "0"));
            simItemDumpTable.Add(new ColumnSchema("duration", MySqlDbType.Int64, false, false, "0"));
            simItemDumpTable.Add(new ColumnSchema("id_location", MySqlDbType.Int32, false, false, "NULL"));

            MySqlSchema.CreateTable(connection as MySqlConnection, "simulation_item_break", simItemDumpTable, "id");
            this.OnMessageAnnounced("Erstelle Fremdschlüssel zu anderen Tabellen");
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "simulation_item_break", "id_simulation_item", "simulation_item", "id", "FK_simulation_item_break", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "simulation_item_break", "id_location", "location", "id", "FK_simulation_item_break_location", ForeignKeyAction.Restrict, ForeignKeyAction.Restrict);
        }

        /// <summary>
        /// Creates SIMULATION_FRACTION, linked to FRACTION through id_fraction, to receive the
        /// values from the fraction XML. It also drops the two old foreign keys on SIMULATION's
        /// fraction id columns. This lets those columns be repointed to SIMULATION_FRACTION ids
        /// before Execute adds the new keys.
        /// </summary>
        private void CreateStructureFor_SimulationFraction(IDbConnection connection)
        {
            this.OnMessageAnnounced("Erstelle Tabelle SIMULATION_FRACTION");
            List<ColumnSchema> simFractionTable = new List<ColumnSchema>();
            simFractionTable.Add(new ColumnSchema("id", MySqlDbType.Int32, true, true));
            simFractionTable.Add(new ColumnSchema("id_fraction", MySqlDbType.Int32, false, false));
            // The INSERT in CreateSimulationFractionInsertQuery names these columns explicitly and
            // in this order. A column added here stays at its default unless it is added there
            // too.
            simFractionTable.Add(new ColumnSchema("static_weight", MySqlDbType.Double, true, false, 0));
            simFractionTable.Add(new ColumnSchema("weight_calculation_type", MySqlDbType.Int32, true, false, 0));
            simFractionTable.Add(new ColumnSchema("default_small_vat_loading_time", MySqlDbType.Int32, true, false, 0));
            simFractionTable.Add(new ColumnSchema("default_large_vat_loading_time", MySqlDbType.Int32, true, false, 0));
            simFractionTable.Add(new ColumnSchema("default_small_vat_volume", MySqlDbType.Int32, true, false, 0));
            simFractionTable.Add(new ColumnSchema("default_large_vat_volume", MySqlDbType.Int32, true, false, 0));
            simFractionTable.Add(new ColumnSchema("use_small_vats_as_bags", MySqlDbType.Int32, true, false, 0));
            simFractionTable.Add(new ColumnSchema("use_small_vats", MySqlDbType.Int32, true, false, 0));
            simFractionTable.Add(new ColumnSchema("use_large_vats", MySqlDbType.Int32, true, false, 0));
            simFractionTable.Add(new ColumnSchema("vat_fill_strategy", MySqlDbType.Int32, true, false, 0));
            simFractionTable.Add(new ColumnSchema("large_vat_inhabitants_threshold", MySqlDbType.Int32, true, false, 0));
            simFractionTable.Add(new ColumnSchema("large_vat_volume_threshold", MySqlDbType.Int32, true, false, 0));
            simFractionTable.Add(new ColumnSchema("fill_level_expose_threshold", MySqlDbType.Int32, true, false, 0));

            MySqlSchema.CreateTable(connection as MySqlConnection, "simulation_fraction", simFractionTable, "id");
            this.OnMessageAnnounced("Erstelle und korrigiere Fremdschlüssel zu anderen Tabellen");
            MySqlSchema.AddForeignKey(connection as MySqlConnection, "simulation_fraction", "id_fraction", "fraction", "id", "FK_simulation_fraction_fraction", ForeignKeyAction.Restrict);
            MySqlSchema.DropForeignKey(connection, "simulation", "FK_simulation_id_first_fraction");
            MySqlSchema.DropForeignKey(connection, "simulation", "FK_simulation_id_secdond_fraction");
        }

        /// <summary>
        /// Adds the parameter columns that TransferSimulationParametersToSimulationItems fills.
        /// Each defaults to 0 except start_time, which defaults to 420 for items the transfer does
        /// not update.
        /// </summary>
        private void CreateStructureFor_SimulationItem(IDbConnection connection)
        {
            this.OnMessageAnnounced("Füge Spalten zur Tabelle SIMULATION_ITEM");
            MySqlSchema.AddColumn(connection, connection.Database, "simulation_item", "dump_at_end", MySqlDbType.Int32, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "simulation_item", "speed_method", MySqlDbType.Int32, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "simulation_item", "minimum_connection_length", MySqlDbType.Int32, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "simulation_item", "dump_zone", MySqlDbType.Int32, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "simulation_item", "start_time", MySqlDbType.Int64, false, false, false, false, "420");
            MySqlSchema.AddColumn(connection, connection.Database, "simulation_item", "ignore_max_weight", MySqlDbType.Int32, false, false, false, false, "0");
            MySqlSchema.AddColumn(connection, connection.Database, "simulation_item", "start_weight", MySqlDbType.Double, false, false, false, false, "0");
        }


        /// <summary>
        /// Builds one INSERT for SIMULATION_FRACTION from a deserialized fraction. idFraction is
        /// the simulation's old fraction id and goes into id_fraction, so it must match a FRACTION
        /// id or the foreign key rejects the row.
        /// </summary>
        private string CreateSimulationFractionInsertQuery(SimulationFraction simulationFraction, int idFraction)
        {
            StringBuilder sbInsertQuery = new StringBuilder();
            sbInsertQuery.AppendFormat("INSERT INTO simulation_fraction (id_fraction, static_weight, weight_calculation_type, default_small_vat_loading_time, default_large_vat_loading_time, default_small_vat_volume, default_large_vat_volume, use_small_vats_as_bags, use_small_vats, use_large_vats, vat_fill_strategy, large_vat_inhabitants_threshold, large_vat_volume_threshold, fill_level_expose_threshold) VALUES (");
            // The values are joined with commas in the order of the column list above. Enums are
            // cast to int, booleans pass through ToInt, and only the static weight uses
            // ToInvariantString. A culture-formatted decimal such as 12,5 would add an extra value
            // to this comma-joined list.
            sbInsertQuery.AppendFormat(string.Join(",", idFraction.ToString(), simulationFraction.StaticWeightPerPersonAndYear.ToInvariantString(), ((int)simulationFraction.WeightCalculationType).ToString(), simulationFraction.SmallVatLoadingTime.ToString(), simulationFraction.LargeVatLoadingTime.ToString(), simulationFraction.SmallVatVolume.ToString(), simulationFraction.LargeVatVolume.ToString(), simulationFraction.UseSmallVatsAsBags.ToInt().ToString(), simulationFraction.UseSmallVats.ToInt().ToString(), simulationFraction.UseLargeVats.ToInt().ToString(), ((int)simulationFraction.VatFillStrategy).ToString(), simulationFraction.LargeVatInhabitantsThreshold.ToString(), simulationFraction.LargeVatVolumeThreshold.ToString(), simulationFraction.ExposeThreshold.ToString()));
            sbInsertQuery.Append(");");
            return sbInsertQuery.ToString();
        }

        /// <summary>
        /// Returns the int in the named column, or -1 when it is NULL. Callers test for a value
        /// above 0 to tell a real id from a missing one. A non-NULL value is unboxed directly, so
        /// the column must hold a 32-bit signed int.
        /// </summary>
        private int GetInt(IDataReader reader, string column)
        {
            if (!reader[column].Equals(DBNull.Value))
            {
                return (int)reader[column];
            }
            else
            {
                return -1;
            }
        }
    }
}
