/*
 * Maps rows of one table to objects of type T without an ORM. Subclasses turn a DataRow into an
 * object with FillObject and supply column values with GetParameters, while this base class builds
 * and runs the SQL. Reads fill a DataSet through an adapter and set LastChange from the
 * last_change column when the table has one. Save asks the database which ids already exist,
 * inserts the rest under fresh consecutive ids and updates the others. Insert and Update each
 * build one prepared command on first use, rebind its values for every item and dispose it when
 * the batch is done.
 */
using Zalnetec.Library.BugReports;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Database.MySql;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Zalnetec.Library.Database
{
    /// <summary>
    /// Dient zur manuellen Abfrage von Daten aus der Datenbank (ohne ORM)
    /// </summary>
    /// <typeparam name="T">Der Datenibjekt-Typ für den die Abfragen erstellt werden sollen, das Objekt muss von LayerObject ableiten</typeparam>
    public abstract class Broker<T> where T : LayerObject
    {
        /// <summary>
        /// MySQL-Tabelle mit der gearbeitet werden soll.
        /// Im laufenden Betrieb nicht veränderbar, wird immer mit Typ des Brokers aus den Defaults geholt.
        /// Wird nur als Konstruktor-Argument gesetzt.
        /// </summary>
        public string BrokerTable { get; protected set; }

        /// <summary>
        /// Muss von Brokern überschrieben werden, die die Spaltennamen anders als Standard abbilden.
        /// </summary>
        protected string[] TableColumns { get; set; }

        protected int lastInsertSize = 0;

        protected bool hasUniqueName;
        /// <summary>
        /// When true, reads copy last_change into LastChange, and writes add a last_change column
        /// and parameter.
        /// </summary>
        protected bool hasLastChangeColumn;

        /// <summary>
        /// Kept only between the first PrepareInsertCommand/PrepareUpdateCommand call of a batch
        /// and the end of Insert/Update; null means the next call builds it again from
        /// TableColumns.
        /// </summary>
        protected IDbCommand insertCommand;
        protected IDbCommand updateCommand;

        /// <summary>
        /// AccessFacade, die aufrufende Facade muss den Broker erzeugen und das Access objekt definieren,
        /// sonst kann der Broken keine Datenbankverbindung aufbauen.
        /// Wird durch Wrapper oder andere Broker gesetzt.
        /// </summary>
        protected IFacade facade;

        /// <summary>
        /// Indiziert ob der Broker bulk-query und lastInserID-unterstützt.
        /// Brokern muss dieser Wert gesetzt werden, um den Insert-Befehl umzustellen,
        /// wenn multiple Datenzeilen eingefügt werden. Sonst entstehen Duplicate-Key-Fehler, oder der letzte Eintrag
        /// verschwindet, wenn unique-Felder gleichgesetzt werden.
        /// </summary>
        public bool SupportsBulkQuery { get; protected set; }

        /// <summary>
        /// Zum Verhindern von Dedlocks, muss eine Transaction verwendet werden, wenn von mehreren Threads
        /// (z.B. Scanner und Client-Kommunikation) auf verschiedene Tabellen zugegriffen wird,
        /// die sich auf einander beziehen (Z.B. Segmentierung und Ergebnis)
        /// </summary>
        public bool UseTransactionWhenSaving { get; protected set; }

        /// <summary>
        /// Like UseTransactionWhenSaving, this starts false in the constructor and only a subclass
        /// can switch it on.
        /// </summary>
        public bool UseTransactionWhenDeleting { get; protected set; }

        /// <summary>
        /// Built in the constructor with a single parameter named "id"; Get sets that parameter's
        /// value and the connection before each run.
        /// </summary>
        protected IDbCommand selectCommand;

        protected IDbCommand selectAllCommand;

        #region Data Handling - implement in extending classes

        /// <summary>
        /// Baut Objekt aus DataRow zusammen
        /// </summary>
        protected abstract T FillObject(DataRow row, IDbConnection connection);

        /// <summary>
        /// Parameter für Save-Operation
        /// </summary>
        /// <returns></returns>
        protected abstract List<IDbDataParameter> GetParameters(T item);

        #endregion

        public Broker(IFacade facade, string table, bool hasUniqueName, bool hasLastChangeColumn)
        {
            this.BrokerTable = table;
            this.SupportsBulkQuery = false;
            this.UseTransactionWhenDeleting = false;
            this.UseTransactionWhenSaving = false;

            this.facade = facade;
            this.hasUniqueName = hasUniqueName;
            this.hasLastChangeColumn = hasLastChangeColumn;

            // The connection is only used to create the two select commands and is disposed at the
            // end of this block, which is why GetAll and Get attach a live connection to them
            // before running.
            using (IDbConnection connection = this.facade.GetConnection(false))
            {
                this.selectAllCommand = connection.CreateCommand();
                selectAllCommand.CommandText = string.Format("SELECT * FROM {0}", selectAllCommand.Table(BrokerTable));

                this.selectCommand = connection.CreateCommand();

                // The parameter starts without a value; Get fills it by name.
                IDbDataParameter idParam = selectCommand.CreateParameter("id", DbType.Int32, null);
                SelectCommand.Parameters.Add(idParam);

                selectCommand.CommandText = string.Format("SELECT * FROM {0} WHERE {1} = {2}", selectCommand.Table(BrokerTable), selectCommand.Column("id"), idParam.Param("id"));
            }
        }

        protected virtual IDbCommand SelectCommand
        { 
            get
            {
                return this.selectCommand;
            }
        }

        public virtual IDbCommand SelectAllCommand
        {
            get
            {
                return this.selectAllCommand;
            }
        }



        /// <summary>
        /// Fragt alle Objekte vom Typ T ab
        /// </summary>
        /// <param name="connection">MySQL-Verbindung über die die Anfrage laufen soll</param>
        /// <returns>Liste mit Objekten</returns>
        public virtual List<T> GetAll(IDbConnection connection)
        {
            this.GetLogger().InfoFormat("Broker/GetAll TYPE={0}", typeof(T).Name);

            // The stored command was created on a connection that is already disposed, so the
            // caller's connection has to be attached first.
            this.SelectAllCommand.Connection = connection;
            return GetAll(connection, this.selectAllCommand);
        }
        public virtual List<T> GetAll(IDbConnection connection, IDbCommand command)
        {
            DataSet result;
            return GetAll(connection, command, out result);
        }

        /// <summary>
        /// Runs any select command the caller built and also hands back the filled DataSet, so
        /// callers can read columns that FillObject does not map. Only the first table of the
        /// result is turned into objects.
        /// </summary>
        public virtual List<T> GetAll(IDbConnection connection, IDbCommand command, out DataSet result)
        {
            this.GetLogger().InfoFormat("Broker/GetAll TYPE={0}", typeof(T).Name);
            List<T> outputList = new List<T>();

            IDataAdapter adapter = command.CreateDataAdapter();
            result = new DataSet(BrokerTable);
            adapter.Fill(result);

            foreach (DataRow row in result.Tables[0].Rows)
            {
                T target = FillObject(row, connection);
                // LastChange is assigned after FillObject, so it replaces whatever FillObject put
                // there.
                if (this.hasLastChangeColumn)
                {
                    target.LastChange = row.GetValidDateOrNow("last_change");
                }
                outputList.Add(target);
            }

            return outputList;
        }

        public virtual T Get(IDbConnection connection, int itemId)
        {
            this.GetLogger().InfoFormat("Broker/Get TYPE={0} ID={1}", typeof(T).Name, itemId);

            // The cached command is rebound to the caller's connection, and its id parameter is
            // set, on every call.
            this.SelectCommand.Connection = connection;
            ((IDbDataParameter)this.SelectCommand.Parameters["id"]).Value = itemId;

            IDataAdapter adapter = selectCommand.CreateDataAdapter();

            DataSet result = new DataSet(BrokerTable);
            adapter.Fill(result);

            // Only the first row is used; when nothing matches, the method returns default(T)
            // instead of throwing.
            if (result.Tables[0].Rows.Count > 0)
            {
                DataRow row = result.Tables[0].Rows[0];
                T target = FillObject(row, connection);

                if (hasLastChangeColumn)
                {
                    target.LastChange = row.GetValidDateOrNow("last_change");
                }

                return target;
            }

            return default(T);
        }

        /// <summary>
        /// Baut die Abfragen für bereits existierende Datensätze zusammen
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual List<T> GetExistingItems(IDbConnection connection, IReadOnlyCollection<T> items, out List<T> newItems)
        {
            // Splits items by whether their Id is already in the table, using one id IN (...)
            // query. Example: ids 5, 9 and 12 with 5 and 12 stored give existing [5, 12] and new
            // [9], both in input order.
            List<T> existingItems = new List<T>();
            newItems = new List<T>();

            // An empty collection skips the query, which would otherwise contain an empty IN ()
            // list.
            if (items.Count > 0)
            {              
                HashSet<int> dbKeys = new HashSet<int>();
                using (IDbCommand selectCommand = connection.CreateCommand())
                {
                    // The ids are written into the SQL text as integers rather than passed as
                    // parameters.
                    selectCommand.CommandText = String.Format("SELECT {0} FROM {1} WHERE {0} IN ({2})", selectCommand.Column("id"), selectCommand.Table(BrokerTable), String.Join(",", items.Select((x) => x.Id)));
                    IDataAdapter adapter = selectCommand.CreateDataAdapter();
                    DataSet result = new DataSet();
                    adapter.Fill(result);
                    // A missing result table is filed as a bug report together with the SQL text.
                    if (result.Tables.Count == 0)
                    {
                        BugReportHandlerFacade.BugReportHandler.CreateBugReport(new System.Exception("Beim Abfragen von Broker.GetExistingItems war kein Result-Table verfügbar:\r\n" + selectCommand.CommandText));
                    }
                    foreach (DataRow row in result.Tables[0].Rows)
                    {
                        dbKeys.Add(row.GetInt("id"));
                    }
                }

                foreach (T item in items)
                {
                    // Remove rather than Contains lets each stored id match one item only: when
                    // two items share an id, the first counts as existing and the second as new.
                    if (dbKeys.Remove(item.Id))
                    {
                        existingItems.Add(item);
                    }
                    else
                    {
                        newItems.Add(item);
                    }
                }
            }
            else
            {
                newItems.AddRange(items);
            }

            return existingItems;
        }

        /// <summary>
        /// Runs a full GetExistingItems query for the single item.
        /// </summary>
        protected virtual bool Exists(IDbConnection connection, T item)
        {
            List<T> newItems;
            List<T> existingItems = this.GetExistingItems(connection, new List<T>() { item }, out newItems);
            return existingItems.Count > 0;
        }

        public void Save(IDbConnection connection, T item)
        {
            this.Save(connection, new List<T>() { item });
        }

        /// <summary>
        /// New items are inserted before existing ones are updated, and both steps run on the
        /// caller's connection.
        /// </summary>
        public virtual void Save(IDbConnection connection, IReadOnlyCollection<T> items)
        {
            List<T> newItems;
            List<T> existingItems = this.GetExistingItems(connection, items, out newItems);

            //neu (noch nicht in db)
            if (newItems.Count > 0)
            {
                // Insert replaces each new item's Id with a freshly allocated one, so an object
                // whose Id was not found in the table is stored under a different id.
                this.Insert(connection, newItems);
            }
            //Update
            if (existingItems.Count > 0)
            {
                this.Update(connection, existingItems);
            }
        }

        public virtual void DeleteAll(IDbConnection connection)
        {
            // Removes every row of the table, because the statement has no WHERE clause.
            IDbCommand cmd = connection.CreateCommand();
            cmd.CommandText = String.Format("DELETE FROM {0}", cmd.Table(BrokerTable));
            cmd.ExecuteNonQuery();
        }

        public virtual void Delete(IDbConnection connection, int itemId)
        {
            this.Delete(connection, new List<int>() { itemId });
        }

        public virtual void Delete(IDbConnection connection, IReadOnlyCollection<int> itemIds)
        {
            if (itemIds.Count > 0)
            {
                // The ids are logged separated by ';'.
                this.GetLogger().InfoFormat("Broker/Delete TYPE={0} ID=({1})", typeof(T).Name, itemIds.ToStringList(';'));
                IDbCommand sqlCommand = connection.CreateCommand();
                StringBuilder stmt = new StringBuilder();
                stmt.Append("DELETE FROM ");
                stmt.Append(sqlCommand.Table(BrokerTable));
                stmt.Append(" WHERE ");
                stmt.Append(sqlCommand.Column("id"));
                stmt.Append(" IN (");
                // Example: ids 4 and 7 build DELETE FROM <table> WHERE <id> IN (4,7).
                foreach (int itemId in itemIds)
                {
                    stmt.Append(itemId);
                    stmt.Append(",");
                }
                // Drops the comma left after the last id.
                stmt.RemoveLast();
                stmt.Append(")");
                sqlCommand.CommandText = stmt.ToString();
                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Insert- und Update-Methoden sind nicht öffentlich - Datenubiekte sind ohne Broker handhabbar
        /// </summary>

        protected void PrepareInsertCommand(IDbConnection connection, T item)
        {
            // Built once per batch from the first item. The column list is TableColumns plus id
            // and, if present, last_change; the parameters are id, last_change and those from
            // GetParameters. Later items only change values, so GetParameters must return the same
            // parameter names every time. TableColumns must be set by then, since copying a null
            // array into a List throws.
            if (this.insertCommand == null)
            {
                List<string> targetColumns = new List<string>(this.TableColumns);
                targetColumns.Add("id");
                if (this.hasLastChangeColumn)
                    targetColumns.Add("last_change");

                this.insertCommand = connection.CreateInsertCommand(this.BrokerTable, targetColumns.ToArray());
                // Created with DBNull; Insert overwrites it with the allocated id before
                // executing.
                this.insertCommand.Parameters.Add(this.insertCommand.CreateParameter("id", DbType.Int32, DBNull.Value));

                if (this.hasLastChangeColumn)
                    this.insertCommand.Parameters.Add(this.insertCommand.CreateParameter("last_change", DbType.DateTime, item.LastChange));

                foreach (IDbDataParameter param in this.GetParameters(item))
                {
                    this.insertCommand.Parameters.Add(param);
                }
                this.insertCommand.Prepare();
            }
            // A command kept from an earlier call is moved to the current call's connection.
            if (this.insertCommand.Connection != connection)
                this.insertCommand.Connection = connection;       
        }

        private void PrepareUpdateCommand(IDbConnection connection, T item)
        {
            if (this.updateCommand == null)
            {
                List<string> targetColumns = new List<string>(this.TableColumns);
                if (this.hasLastChangeColumn)
                    targetColumns.Add("last_change");

                // id is passed separately as the key column, so it stays out of the column list.
                this.updateCommand = connection.CreateUpdateCommand(this.BrokerTable, "id", targetColumns.ToArray());
                this.updateCommand.Parameters.Add(this.updateCommand.CreateParameter("id", DbType.Int32, item.Id));

                if (this.hasLastChangeColumn)
                    this.updateCommand.Parameters.Add(this.updateCommand.CreateParameter("last_change", DbType.DateTime, item.LastChange));

                foreach (IDbDataParameter param in this.GetParameters(item))
                {
                    this.updateCommand.Parameters.Add(param);
                }

                this.updateCommand.Prepare();
            }
            if (this.updateCommand.Connection != connection)
                this.updateCommand.Connection = connection;      
        }

        protected virtual void Insert(IDbConnection connection, IReadOnlyCollection<T> items)
        {
            // Ids are handed out consecutively from the value GetNextId returns: with 40 and three
            // items, they get 40, 41 and 42. All rows in the batch share one timestamp.
            int nextId = connection.GetNextId(this.BrokerTable);
            DateTime curTime = DateTime.Now.ToDatabaseDateTime();
            foreach (T itemInsert in items)
            {
                itemInsert.Id = nextId++;
                itemInsert.LastChange = curTime;

                this.GetLogger().InfoFormat(String.Format("Broker/BulkInsert TYPE={0} TOSTRING={1} ID={2}", itemInsert.GetType().Name, itemInsert, nextId));
                // After preparing, every parameter value is overwritten for this item. The casts
                // to MySqlParameter require parameters created by a MySQL connection.
                PrepareInsertCommand(connection, itemInsert);

                ((global::MySql.Data.MySqlClient.MySqlParameter)this.insertCommand.Parameters["id"]).Value = itemInsert.Id;
                if (this.hasLastChangeColumn)
                    ((global::MySql.Data.MySqlClient.MySqlParameter)this.insertCommand.Parameters["last_change"]).Value = itemInsert.LastChange;
                // GetParameters is called again for this item's values, which are matched to the
                // prepared parameters by name.
                foreach (IDbDataParameter param in this.GetParameters(itemInsert))
                {
                    ((global::MySql.Data.MySqlClient.MySqlParameter)this.insertCommand.Parameters[param.ParameterName]).Value = param.Value;
                }

                this.insertCommand.ExecuteNonQuery();
            }
            // Disposing and clearing the command makes the next batch build and prepare a new one.
            // If ExecuteNonQuery throws, this step is skipped, and the next call reuses the cached
            // command with its connection reassigned.
            if (this.insertCommand != null)
            {
                this.insertCommand.Dispose();
                this.insertCommand = null;
            }
        }

        protected virtual void Update(IDbConnection connection, IReadOnlyCollection<T> items)
        {        
            DateTime curTime = DateTime.Now.ToDatabaseDateTime();
            foreach (T item in items)
            {
                // LastChange is changed on the object before its row is written.
                item.LastChange = curTime;
                this.GetLogger().InfoFormat(String.Format("Broker/Update TYPE={0} TOSTRING={1} ID={2}", item.GetType().Name, item, item.Id));
                PrepareUpdateCommand(connection, item);

                //Parameter muss angepasst werden, weil es im BulkInsert bereits bei der ersten Zeile erzeugt wurde.
                ((global::MySql.Data.MySqlClient.MySqlParameter)this.updateCommand.Parameters["id"]).Value = item.Id;
                if (this.hasLastChangeColumn)
                    ((global::MySql.Data.MySqlClient.MySqlParameter)this.updateCommand.Parameters["last_change"]).Value = item.LastChange;
                foreach (IDbDataParameter param in this.GetParameters(item))
                {
                    ((global::MySql.Data.MySqlClient.MySqlParameter)this.updateCommand.Parameters[param.ParameterName]).Value = param.Value;
                }

                this.updateCommand.ExecuteNonQuery();
            }
            // As in Insert, this forces the next batch to build a fresh prepared command.
            if (this.updateCommand != null)
            {
                this.updateCommand.Dispose();
                this.updateCommand = null;
            }            
        }

        /// <summary>
        /// Passes a one-item list to the facade instead of using a connection supplied by the
        /// caller.
        /// </summary>
        public virtual void Save(T item)
        {
            this.facade.Save(new List<T>() { item });
        }

        public virtual void Delete(int itemId)
        {
            this.facade.Delete<T>(new List<int>() { itemId });
        }

    }

    /// <summary>
    /// Hilfsklasse mit Namensverweisen auf die gängigen Datenbalzeilenspaltennamen von Datenobjekten
    /// </summary>
    public class Column
    {
        /// <summary>
        /// These are the same literals Broker writes inline for its key and change-time columns.
        /// </summary>
        public const string ID = "id";
        public const string NAME = "name";
        public const string LAST_CHANGE = "last_change";
    }
}
