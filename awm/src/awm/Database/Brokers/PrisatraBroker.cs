using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Database.Brokers
{
    /// <summary>
    /// Adds MySQL bulk loading for insert and update when a subclass sets SupportsBulkQuery and
    /// overrides GetValuesArray.
    /// </summary>
    public abstract class PrisatraBroker<T> : Broker<T> where T : LayerObject
    {
        /// <summary>
        /// Multi-character terminators that ordinary text fields are unlikely to contain; a value
        /// holding one would split its row.
        /// </summary>
        private const string FIELD_TERMINATOR = "@/@";
        private const string LINE_TERMINATOR = "@//@";
        /// <summary>
        /// LOAD DATA reads \N as SQL NULL.
        /// </summary>
        private const string NULL_OBJECT_VALUE = "\\N";

        public PrisatraBroker(IFacade facade, string table, bool hasUniqueName = false, bool hasLastChangeColumn = false) : base(facade, table, hasUniqueName, hasLastChangeColumn) { }

        /// <summary>
        /// Formats one value as LOAD DATA text: doubles in invariant culture so the decimal point
        /// is '.', booleans as 1/0, layer objects by id.
        /// </summary>
        protected string GetValueString(object value)
        {
            string valueString = string.Empty;

            if (value == null) {
                valueString = NULL_OBJECT_VALUE;
            } else {
                Type type = value.GetType();
                if (type == typeof(double)) {
                    valueString = ((double)value).ToInvariantString();
                } else if (type == typeof(DateTime)) {
                    valueString = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
                } else if (type == typeof(bool)) {
                    valueString = (bool)value ? "1" : "0";
                } else if (value is LayerObject) {
                    valueString = ((LayerObject) value).Id.ToString();
                } else {
                    valueString = value.ToString();
                }
            }

            return valueString;
        }

        /// <summary>
        /// Writes one line per item into a new temp file; the caller deletes it after loading.
        /// </summary>
        private string GetValuesFile(IEnumerable<T> items)
        {
            string filePath = Path.GetTempFileName();

            using(var writer = new StreamWriter(File.Create(filePath)))
            {
                foreach(T item in items)
                {
                    writer.Write(string.Join(FIELD_TERMINATOR, GetValuesArray(item)) + LINE_TERMINATOR);
                }
            }

            return filePath;
        }

        protected override void Insert(IDbConnection connection, IReadOnlyCollection<T> items)
        {
            if (!SupportsBulkQuery)
            {
                // Fall back to the default insert when bulk loading is not supported by this broker
                base.Insert(connection, items);
                return;
            }

            // Ids are handed out locally from the next free id, so every item gets a sequential id
            // before the file is written; e.g. next id 500 and three items give 500, 501, 502.
            int nextId = connection.GetNextId(this.BrokerTable);
            DateTime now = DateTime.Now;
            try
            {
                foreach (T item in items)
                {
                    item.Id = nextId++;
                    item.LastChange = now;
                }

                var filePath = GetValuesFile(items);

                var bulkLoader = new MySqlBulkLoader((MySqlConnection)connection)
                {
                    CharacterSet = "utf8",
                    TableName = this.BrokerTable,
                    FieldTerminator = FIELD_TERMINATOR,
                    LineTerminator = LINE_TERMINATOR,
                    FileName = filePath,
                    Local = true
                };

                bulkLoader.Load();

                // Delete the temporary file, after it has successfully been handled by bulkLoader.
                File.Delete(filePath);
            }
            catch
            {
                // On failure the ids and timestamps are reset so the items are not mistaken for
                // stored rows.
                foreach (T item in items)
                {
                    item.Id = -1;
                    item.LastChange = default(DateTime);
                }

                throw;
            }
        }

        /// <summary>
        /// Updates the given items in the database. Prevents modifications to the last_change column.
        /// </summary>
        protected override void Update(IDbConnection connection, IReadOnlyCollection<T> items)
        {
            // First, convert items to a list so that a multiple enumeration (i.e. GetValuesFile twice) is not happening
            List<T> itemsList = items.ToList();

            // Assign a new last change value. We need to guarantee
            // that last_change actually gets a new value so Remote Databases can sync the changes properly.
            DateTime now = DateTime.Now;
            // Truncates to whole seconds; e.g. 12:00:05.734 becomes 12:00:05. The bulk file also
            // writes seconds only, so both paths store the same value.
            DateTime lastChange = now;
            lastChange = lastChange.AddTicks(-(lastChange.Ticks % 10000000));
            itemsList.ForEach(item => item.LastChange = lastChange);

            using (IDbCommand command = connection.CreateCommand())
            {
                string tempTableName = "tmp_" + BrokerTable; // Distinct name to avoid deadlocks, when multiple threads are calling this function

                // First create a temporary table with the same structure as the original table
                // We need this because we can save the values to a temp file and then use 'LOAD DATA'
                // Afterwards we'll just move the values from the temp table to the original table
                command.CommandText = "CREATE TEMPORARY TABLE IF NOT EXISTS " + tempTableName + " LIKE " + BrokerTable;
                // A temporary table is visible only to this connection and disappears when the
                // connection closes.
                command.ExecuteNonQuery();

                // Truncate the temporary table, in case there's old data in it
                command.CommandText = "TRUNCATE " + tempTableName;
                // The table may persist from an earlier call on the same connection, so old rows
                // must be cleared before loading.
                command.ExecuteNonQuery();

                // Save data to the temporary table first
                if (SupportsBulkQuery)
                {
                    var filePath = GetValuesFile(itemsList);

                    var bulkLoader = new MySqlBulkLoader((MySqlConnection)connection)
                    {
                        CharacterSet = "utf8",
                        TableName = tempTableName,
                        FieldTerminator = FIELD_TERMINATOR,
                        LineTerminator = LINE_TERMINATOR,
                        FileName = filePath,
                        Local = true
                    };
                    bulkLoader.Load();

                    // Delete the temporary file, after it has successfully been handled by bulkLoader.
                    File.Delete(filePath);
                }
                else
                {
                    // The insert path builds its command from BrokerTable, so it is pointed at the
                    // temp table for the loop and restored afterwards.
                    string origTable = BrokerTable;

                    try
                    {
                        BrokerTable = tempTableName;
                        // Prepare the command once for better performance. Parameters will be re-assigned so there shouldn't be any errors
                        foreach (var item in itemsList)
                        {
                            PrepareInsertCommand(connection, item);
                            ((MySqlParameter)this.insertCommand.Parameters["id"]).Value = item.Id;
                            if (this.hasLastChangeColumn)
                            {
                                ((MySqlParameter)this.insertCommand.Parameters["last_change"]).Value = item.LastChange;
                            }
                            var parameters = GetParameters(item);
                            foreach (var parameter in parameters)
                            {
                                // Should be safe, because all parameters created via GetParameters own a matching entry in insertCommand.Parameters
                                MySqlParameter dbParam = ((MySqlParameter)this.insertCommand.Parameters[parameter.ParameterName]);
                                dbParam.Value = parameter.Value;
                            }

                            this.insertCommand.ExecuteNonQuery();
                        } 
                    }
                    finally
                    {
                        BrokerTable = origTable; 
                        // Drops the command built against the temp table so later inserts rebuild
                        // it for the real table.
                        this.insertCommand = null;
                    }
                }

                // Update the original table using all values from the temp table
                // All columns in the original table will be replaced except the last_change column.
                // Columns in the temp table will always get new values, so the changes will be saved even if the attribute is not in the original table yet
                List<string> supportedColumns = TableColumns.ToList();
                // TableColumns never lists last_change, so it is added here for the copy to the
                // original table.
                if (hasLastChangeColumn)
                {
                    supportedColumns.Add("last_change"); // last_change will actually be inside the temp table when we have bulk support etc. so we need to add it like this
                }
                // Only rows whose id already exists in the original table are updated; items
                // without a stored row change nothing.
                command.CommandText = "UPDATE " + BrokerTable + " origTable JOIN " + "tmp_" + BrokerTable + " tmpTable ON (origTable.id = tmpTable.id) SET " + string.Join(",", supportedColumns.Select(x => string.Format("origTable.{0} = tmpTable.{0}", x)));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Must return values in the table's physical column order, because the bulk loader maps
        /// fields by position.
        /// </summary>
        protected virtual object[] GetValuesArray(T item) {
            throw new NotSupportedException("Usage of bulk loader not supported in this broker");
        }
    }
}
