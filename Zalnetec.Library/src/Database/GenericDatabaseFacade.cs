/*
 * Provides the generic data-access layer: for each entity type a registered broker does the SQL
 * work and a registered id cache holds loaded objects, and the public methods route every call to
 * the pair registered for exactly T. Get by id checks the cache first, falls back to the broker,
 * then caches the result and marks it not dirty. Save and Delete open their own connection, and if
 * needed a transaction, only when the caller passes none. Every saved object is recorded per
 * connection in saveSequenceObjects, so a commit can mark it not dirty and a rollback can undo ids
 * given to new objects. That record lives until ReleaseConnection drops it, so with a
 * caller-supplied connection, finishing through CommitSavedObjects or Rollback and then
 * ReleaseConnection is left to the caller.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Zalnetec.Library.Database
{
    /// <summary>
    /// Subclasses supply the connection object, register brokers and caches, and define how an
    /// object is reset to not dirty.
    /// </summary>
    public abstract class GenericDatabaseFacade : IFacade
    {
        protected abstract void RegisterBrokers();
        protected abstract void RegisterCaches();
        /// <summary>
        /// Called after every load by GetAll and Get and for every object recorded on a connection
        /// when CommitSavedObjects runs, so the subclass alone decides what "not dirty" means.
        /// </summary>
        protected abstract void MarkAsNotDirty(LayerObject item);

        private DatabaseAccessConfiguration accessInformation;

        /// <summary>
        /// For each connection, the objects saved on it in order; the bool is whether the object
        /// already had an id before the save, which Rollback uses to tell new objects (false) from
        /// updated ones.
        /// </summary>
        private Dictionary<IDbConnection, List<KeyValuePair<LayerObject, bool>>> saveSequenceObjects = new Dictionary<IDbConnection, List<KeyValuePair<LayerObject, bool>>>();
        /// <summary>
        /// Keyed by exact entity type; values are Broker&lt;T&gt; stored as object and cast back
        /// with as, so a lookup by a subtype of a registered type finds nothing.
        /// </summary>
        private Dictionary<Type, object> brokers = new Dictionary<Type, object>();
        /// <summary>
        /// Same exact-type keying as brokers; each IdCache&lt;T&gt; is stored through its IIdCache
        /// interface.
        /// </summary>
        private Dictionary<Type, IIdCache> caches = new Dictionary<Type, IIdCache>();

        public GenericDatabaseFacade(DatabaseAccessConfiguration access)
        {
            accessInformation = access;

            // Called from the base constructor, so these overrides run before the subclass
            // constructor body and must not rely on fields that body assigns; the dictionaries
            // already exist through their field initializers, so AddBroker and AddCache work here.
            RegisterBrokers();
            RegisterCaches();
        }

        /// <summary>
        /// Informations zum Datenbankzugriff (Server, Datenbank, Benutzer usw)
        /// </summary>
        public DatabaseAccessConfiguration AccessInformation
        {
            get
            {
                return accessInformation;
            }
        }

        /// <summary>
        /// Fügt einen neuen Broker hinzu
        /// </summary>
        protected void AddBroker<T>(Broker<T> broker) where T : LayerObject
        {
            // Dictionary.Add throws ArgumentException if a broker for T is already registered, so
            // each type can be registered once.
            brokers.Add(typeof(T), broker);
        }

        /// <summary>
        /// Fügt einen neuen Cache hinzu
        /// </summary>
        protected void AddCache<T>(IdCache<T> cache) where T : LayerObject
        {
            caches.Add(typeof(T), cache);
        }

        #region Basic functions

        /// <summary>
        /// Öffnet eine Verbindung und gibt diese zurück
        /// </summary>
        /// <param name="openConnection">Optional wird die Datenbankverbindung geöffnet</param>
        public virtual IDbConnection GetConnection(bool openConnection = true)
        {
            // The subclass creates the connection object; opening is skipped when the caller wants
            // to configure it first.
            IDbConnection connection = GetConnectionObject();

            if (openConnection)
            {
                connection.Open();
            }

            return connection;
        }

        /// <summary>
        /// Gibt die angegebene Verbindung wieder frei (wird dabei auch geschlossen)
        /// </summary>
        public void ReleaseConnection(IDbConnection connection)
        {
            if (connection != null)
            {
                // Drops the saved-object record for this connection before closing, so a later
                // CommitSavedObjects or Rollback on it finds nothing to mark or undo.
                saveSequenceObjects.Remove(connection);

                // Close and Dispose only run when the connection is not already closed; a null
                // connection is ignored.
                if (connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Supplies the connection object that GetConnection then opens or hands back unopened.
        /// </summary>
        public abstract IDbConnection GetConnectionObject();

        #endregion Basic functions

        #region Database actions (GET|SAVE|DELETE)

        /// <summary>
        /// Kümmert sich um das Laden aller Items vom angegebenen Typen
        /// </summary>
        public IReadOnlyCollection<T> GetAll<T>() where T : LayerObject
        {
            // The using block disposes the connection once the broker has loaded the list.
            using (IDbConnection connection = GetConnection())
            {
                return GetAll<T>(connection);
            }
        }

        /// <summary>
        /// Gibt alle Objekte vom Typ LayerObject zurück
        /// </summary>
        public IReadOnlyCollection<LayerObject> GetAllPlainLayerObjects<T>() where T : LayerObject
        {
            return GetAllPlainLayerObjects<T>(new List<QueryParameter>(), true);
        }

        /// <summary>
        /// Gibt alle Objekte vom Typ LayerObject zurück, welche die Query-Parameter erfüllen
        /// </summary>
        public IReadOnlyCollection<LayerObject> GetAllPlainLayerObjects<T>(QueryParameter parameter) where T : LayerObject
        {
            return GetAllPlainLayerObjects<T>(new List<QueryParameter>() { parameter }, true);
        }

        /// <summary>
        /// Gibt alle Objekte vom Typ LayerObject zurück, welche die Query-Parameter erfüllen
        /// </summary>
        public IReadOnlyCollection<LayerObject> GetAllPlainLayerObjects<T>(List<QueryParameter> parameters, bool andConditions = true) where T : LayerObject
        {
            Broker<T> broker = GetBroker<T>();

            // Only the broker's table name is used; the broker itself does not run this query.
            return GetAllPlainLayerObjects<T>(broker.BrokerTable, parameters, andConditions);
        }

        /// <summary>
        /// Liefert alle LayerObjekte der Tabelle
        /// </summary>
        public IReadOnlyCollection<LayerObject> GetAllPlainLayerObjects<T>(string table, List<QueryParameter> parameters, bool andConditions = true) where T : LayerObject
        {
            using (IDbConnection connection = GetConnection())
            {
                using (IDbCommand cmd = connection.CreateCommand())
                {
                    StringBuilder sb = new StringBuilder();

                    // With table t and two IS parameters on columns a and b joined by AND, the
                    // text becomes "SELECT id,name,last_change FROM t WHERE  a = ?a  AND  b = ?b
                    // "; an empty list leaves out WHERE entirely.
                    sb.AppendFormat("SELECT {0} FROM {1}", string.Join(",", new string[] {
                    "id",
                    "name",
                    "last_change"
                    }), table);

                    #region Query Parameters

                    if (parameters.Count > 0)
                    {
                        sb.Append(" WHERE ");
                        for (int i = 0; i < parameters.Count; i++)
                        {
                            sb.Append(parameters[i].ToString());

                            // The joiner goes only between conditions, never after the last;
                            // andConditions picks AND or OR for all of them at once, so mixed
                            // AND/OR logic cannot be built here.
                            if (i < parameters.Count - 1)
                            {
                                if (andConditions)
                                {
                                    sb.Append(" AND ");
                                }
                                else
                                {
                                    sb.Append(" OR ");
                                }
                            }

                            // Each condition adds its own parameter objects to the command; the
                            // QueryParameter constructor names WhereValue1 after the column, which
                            // is what its ?column placeholder refers to.
                            if (parameters[i].WhereValue1 != null)
                            {
                                cmd.Parameters.Add(parameters[i].WhereValue1);
                            }
                            if (parameters[i].WhereValue2 != null)
                            {
                                cmd.Parameters.Add(parameters[i].WhereValue2);
                            }
                        }
                    }

                    #endregion

                    cmd.CommandText = sb.ToString();

                    // Runs inside both using blocks, so the command and connection are disposed
                    // only after the rows have been read.
                    return GetAllPlainLayerObjects<T>(cmd);
                }
            }
        }

        public IReadOnlyCollection<LayerObject> GetAllPlainLayerObjects<T>(IDbCommand cmd) where T : LayerObject
        {
            List<LayerObject> result = new List<LayerObject>();

            // CreateDataAdapter is an extension on the command; Fill loads every row into memory
            // before the loop, and only the first result table is read.
            IDataAdapter adapter = cmd.CreateDataAdapter();
            DataSet set = new DataSet();
            adapter.Fill(set);

            foreach (DataRow row in set.Tables[0].Rows)
            {
                // Results are bare LayerObject instances holding id, name and last change, not
                // instances of T, and they are neither cached nor marked not dirty.
                LayerObject obj = new LayerObject()
                {
                    Id = row.GetInt("id"),
                    Name = row.GetString("name"),
                    LastChange = row.GetValidDateOrNow("last_change")
                };
                result.Add(obj);
            }

            return result;
        }

        public IReadOnlyCollection<T> GetAll<T>(IDbConnection connection) where T : LayerObject
        {
            try
            {
                // The list is cached and each object marked not dirty before it is returned, so
                // later Get calls by id for these objects are answered from the cache; any
                // failure, including no cache or broker registered for T, surfaces as a
                // DatabaseException naming the type.
                IdCache<T> cache = GetCache<T>();
                List<T> list = GetBroker<T>().GetAll(connection);
                cache.Add(list);
                foreach (T obj in list)
                {
                    MarkAsNotDirty(obj);
                }
                return list;
            }
            catch (Exception e)
            {
                throw new DatabaseException("Fehler beim Laden aller Objekte vom Typ " + typeof(T).Name, e);
            }
        }

        public int GetIdFromName(IDbConnection connection, string table, string name)
        {
            IDbCommand cmd = connection.CreateCommand();
            IDbDataParameter paramName = cmd.CreateParameter("name", DbType.String, name);

            // The name travels as a command parameter, while the table and column names go through
            // the Table and Column extensions of the command.
            cmd.CommandText = string.Format("SELECT {0} FROM {1} WHERE name = {2};", cmd.Column("id"), cmd.Table(table), paramName.Param("name"));
            cmd.Parameters.Add(paramName);

            // ExecuteScalar returns the first column of the first row, so when several rows share
            // the name only one id comes back.
            object id = cmd.ExecuteScalar();
            // No row and a NULL id both give NoId (-1), which Get treats as not found because it
            // returns default for ids of zero or less.
            if (id == null || id == DBNull.Value)
            {
                return IdObject.NoId;
            }
            return Convert.ToInt32(id);
        }

        protected int GetIdFromName<T>(IDbConnection connection, string name) where T : LayerObject
        {
            return GetIdFromName(connection, GetBroker<T>().BrokerTable, name);
        }

        /// <summary>
        /// Gibt ein Objekt des angegebenen Typen zurück mit allen Informationen der Datenbank
        /// </summary>
        public T Get<T>(string name) where T : LayerObject
        {
            using (IDbConnection connection = GetConnection())
            {
                return Get<T>(connection, name);
            }
        }

        /// <summary>
        /// Gibt ein Objekt des angegebenen Typen zurück mit allen Informationen der Datenbank
        /// </summary>
        public T Get<T>(IDbConnection connection, string name) where T : LayerObject
        {
            try
            {
                // Name lookup and id lookup run on the same connection, and a failure in either is
                // wrapped with the name in the message.
                return Get<T>(connection, GetIdFromName<T>(connection, name));
            }
            catch (Exception e)
            { 
                throw new DatabaseException("Fehler beim Laden eines Objekts vom Typ " + typeof(T).Name + " anhand des Namens (" + name + ")", e);
            }
        }

        /// <summary>
        /// Gibt ein Objekt des angegebenen Typen zurück mit allen Informationen der Datenbank
        /// </summary>
        public T Get<T>(int id) where T : LayerObject
        {
            // Passing null lets Get open a connection only on a cache miss and release it again
            // afterwards.
            return Get<T>(null, id);
        }

        /// <summary>
        /// Gibt ein Objekt des angegebenen Typen zurück mit allen Informationen der Datenbank
        /// </summary>
        public T Get<T>(IDbConnection connection, int id) where T : LayerObject
        {
            // Ids of zero or less, including NoId, never reach the cache or the database.
            if (id <= 0)
            {
                return default(T);
            }

            bool closeConnection = false;
            try
            {
                IdCache<T> cache = GetCache<T>();
                // A cache hit returns the cached instance without any query, even if the database
                // row has changed since it was cached.
                if (cache.IsCached(id))
                {
                    return cache.Get(id);
                }

                Broker<T> broker = GetBroker<T>();

                // Only a connection opened here is released in finally; a caller's connection
                // stays open.
                if (connection == null)
                {
                    connection = this.GetConnection();
                    closeConnection = true;
                }

                T item = broker.Get(connection, id);

                // A null result from the broker is returned as is and not cached.
                if (item != null)
                {
                    cache.Add(item);
                    MarkAsNotDirty(item);
                }

                return item;
            }
            catch (Exception e)
            {
                throw new DatabaseException("Fehler beim Laden eines Objekts vom Typ " + typeof(T).Name + " anhand der Id (" + id.ToString() + ")", e);
            }
            finally
            {
                if (closeConnection)
                {
                    ReleaseConnection(connection);
                }
            }
        }

        /// <summary>
        /// Öffnet eventuell eine neue Connection.
        /// </summary>
        /// <param name="openTransaction">Optional wird bei einer neuen Connection eine Transaktion gestartet</param>
        private bool OpenSaveConnection(ref IDbConnection connection, ref IDbTransaction transaction, bool openTransaction)
        {
            // Returns true only when this call created the connection, which tells the caller it
            // owns commit, rollback and release; a transaction is begun only on such a new
            // connection, so a caller's connection keeps whatever transaction state it already
            // has.
            bool wasOpened = false;

            if (connection == null)
            {
                connection = GetConnection();
                if (openTransaction)
                {
                    transaction = connection.BeginTransaction();
                }

                wasOpened = true;
            }
            
            // A list is ensured even for a caller's connection, so the Save loops can append to
            // saveSequenceObjects[connection] without a missing key.
            if (!saveSequenceObjects.ContainsKey(connection))
            {
                saveSequenceObjects[connection] = new List<KeyValuePair<LayerObject, bool>>();
            }

            return wasOpened;
        }

        /// <summary>
        /// Bestätigt die Transaktion und markiert alle im Speichervorgang enthaltenen Objekte als nicht geändert
        /// </summary>
        protected void CommitSavedObjects(IDbConnection connection, IDbTransaction transaction)
        {
            // With no transaction, as on a caller's connection or a single save without the
            // broker's flag, only the marking below happens.
            if (transaction != null)
            {
                this.GetLogger().Info("Start committing transaction");
                transaction.Commit();
                this.GetLogger().Info("Committing transaction done");
            }

            // The list is not cleared here but only by ReleaseConnection, so objects recorded on a
            // reused connection are marked again on a later commit.
            if (saveSequenceObjects.ContainsKey(connection))
            {
                foreach (KeyValuePair<LayerObject, bool> pair in saveSequenceObjects[connection])
                {
                    this.GetLogger().InfoFormat("Saved {0} {1}", pair.Key.GetType().Name, pair.Key.Id);

                    // Mark item as not dirty
                    MarkAsNotDirty(pair.Key);
                }
            }
        }

        /// <summary>
        /// Führt einen Rollback aus und benachrichtigt falls notwendig den Cache
        /// </summary>
        protected void Rollback(IDbConnection connection, IDbTransaction transaction)
        {
            if (transaction != null)
            {
                transaction.Rollback();
            }

            if (saveSequenceObjects.ContainsKey(connection))
            {
                Dictionary<Type, List<LayerObject>> removeObjectsFromCache = new Dictionary<Type, List<LayerObject>>();
                foreach (KeyValuePair<LayerObject, bool> pair in saveSequenceObjects[connection])
                {
                    this.GetLogger().InfoFormat("Rollbacked Save (Item={0};Item.ToString={1})", pair.Key.GetType(), pair.Key.ToString());
                    // Only objects that had no id before the save are undone: their id goes back
                    // to NoId and LastChange to the default DateTime, so a retry saves them as
                    // new; objects that already had an id keep it.
                    if (pair.Value == false)
                    {
                        Type type = pair.Key.GetType();
                        if (!removeObjectsFromCache.ContainsKey(type))
                        {
                            removeObjectsFromCache.Add(type, new List<LayerObject>());
                        }
                        removeObjectsFromCache[type].Add(pair.Key);
                        pair.Key.Id = IdObject.NoId;
                        pair.Key.LastChange = new DateTime();
                    }
                }

                // Each group holds objects of one runtime type, and that exact type is used as the
                // key; the caches indexer throws if none is registered for it, and Save or Delete
                // then report this as a failed rollback.
                foreach (List<LayerObject> cachedObjects in removeObjectsFromCache.Values)
                {
                    caches[cachedObjects.First().GetType()].Remove(cachedObjects);
                }
            }
        }

        public void Save<T>(T item) where T : LayerObject
        {
            Save<T>(null, item);
        }
        public void Save<T>(IDbConnection connection, T item) where T : LayerObject
        {
            List<T> items = new List<T>();
            items.Add(item);

            Save<T>(connection, items);
        }

        public void Save<T>(IReadOnlyCollection<T> items) where T : LayerObject
        {
            Save<T>(null, items);
        }
        public void Save<T>(IDbConnection connection, IReadOnlyCollection<T> items) where T : LayerObject
        {
            // An empty collection returns before any connection is opened.
            if (items.Count() <= 0)
            {
                return;
            }

            bool wasOpened = false;
            IDbTransaction transaction = null;

            try
            {
                try
                {
                    List<T> saveItems = new List<T>();
                    Dictionary<LayerObject, bool> idHandling = new Dictionary<LayerObject, bool>();

                    foreach (T item in items)
                    {
                        // Clean objects are skipped, and each dirty one is paired with whether it
                        // had an id, captured before the broker runs; the same instance twice in
                        // items makes idHandling.Add throw, which ends as a DatabaseException.
                        if (item.IsDirty || item.HasDirtyComponents)
                        {
                            saveItems.Add(item);
                            idHandling.Add(item, item.HasId);
                        }
                    }

                    // If nothing is dirty the method returns without opening a connection; finally
                    // sees wasOpened false and does nothing.
                    if (saveItems.Count <= 0)
                    {
                        return;
                    }

                    IdCache<T> cache = GetCache<T>();
                    Broker<T> broker = GetBroker<T>();

                    // A transaction is used for several items or when the broker asks for one, and
                    // only on a new connection; for example one dirty item with
                    // UseTransactionWhenSaving false runs without a transaction.
                    wasOpened = OpenSaveConnection(ref connection, ref transaction,
                        (saveItems.Count > 1 || broker.UseTransactionWhenSaving));

                    // Bulk mode records every item before one broker call; otherwise each item is
                    // recorded just before its own save, so if the third of five fails, only the
                    // first three are in the record that Rollback undoes.
                    if (broker.SupportsBulkQuery)
                    {
                        foreach(T item in saveItems)
                        {
                            saveSequenceObjects[connection].Add(new KeyValuePair<LayerObject, bool>(item, idHandling[item]));
                        }
                        broker.Save(connection, saveItems);
                    }
                    else
                    {
                        foreach (T item in saveItems)
                        {
                            saveSequenceObjects[connection].Add(new KeyValuePair<LayerObject, bool>(item, idHandling[item]));
                            broker.Save(connection, item);
                        }
                    }

                    // With a caller's connection nothing is committed or marked here; the items
                    // stay recorded for the caller's own CommitSavedObjects or Rollback.
                    if (wasOpened)
                    {
                        CommitSavedObjects(connection, transaction);
                    }
                    
                    // Caching happens only after the broker calls and any commit have succeeded,
                    // so a failure skips this Add.
                    cache.Add(saveItems);
                }
                catch (Exception e)
                {
                    // The rollback runs only for a connection opened here; if it fails itself,
                    // both exceptions go into an AggregateException, otherwise the original is
                    // rethrown, and the outer catch wraps either in a DatabaseException.
                    try
                    {
                        if (wasOpened)
                        {
                            Rollback(connection, transaction);
                        }
                    }
                    catch (Exception e2)
                    {
                        throw new AggregateException("Rollback failed", e, e2);
                    }

                    throw;
                }
                finally
                {
                    // Runs on success, failure and the early return alike, and releases only what
                    // this call opened.
                    if (wasOpened)
                    {
                        ReleaseConnection(connection);
                    }
                }
            }
            catch (Exception e)
            {
                throw new DatabaseException("Fehler beim Speichern eines Objekts vom Typ " + typeof(T).GetFriendlyName(), e);
            }
        }

        public void Delete<T>(int id) where T : LayerObject
        {
            Delete<T>(null, id);
        }
        public void Delete<T>(IReadOnlyCollection<int> ids) where T : LayerObject
        {
            Delete<T>(null, ids);
        }

        public virtual void Delete<T>(T item) where T : LayerObject
        {
            Delete(null, item);
        }
        public virtual void Delete<T>(IReadOnlyCollection<T> items) where T : LayerObject
        {
            Delete<T>(null, items);
        }

        public void Delete<T>(IDbConnection connection, T item) where T : LayerObject
        {
            List<T> items = new List<T>();
            items.Add(item);

            Delete<T>(connection, items);
        }
        public void Delete<T>(IDbConnection connection, IReadOnlyCollection<T> items) where T : LayerObject
        {
            // Ids are collected without checks; negative ones are dropped by the id overload.
            List<int> ids = new List<int>();
            foreach (T item in items)
            {
                ids.Add(item.Id);
            }

            Delete<T>(connection, ids);
        }

        public void Delete<T>(IDbConnection connection, int id) where T : LayerObject
        {
            List<int> ids = new List<int>();
            ids.Add(id);

            Delete<T>(connection, ids);
        }
        public void Delete<T>(IDbConnection connection, IReadOnlyCollection<int> ids) where T : LayerObject
        {
            // Only negative ids are dropped, so NoId is skipped but 0 still reaches the broker;
            // for example {-1, 0, 5} becomes {0, 5}.
            List<int> validIds = ids.Where(x => x >= 0).ToList();
            if (validIds.Count <= 0) { return; }

            bool wasOpened = false;
            IDbTransaction transaction = null;

            try
            {
                try
                {
                    IdCache<T> cache = GetCache<T>();
                    Broker<T> broker = GetBroker<T>();

                    // Same rule as Save: a transaction only on a new connection, and only when
                    // deleting more than one id or when the broker requests it.
                    wasOpened = OpenSaveConnection(ref connection, ref transaction,
                        (validIds.Count > 1 || broker.UseTransactionWhenDeleting));

                    broker.Delete(connection, validIds);

                    if (wasOpened)
                    {
                        // On a new connection the saved-object list is empty, so this mainly
                        // commits the transaction.
                        CommitSavedObjects(connection, transaction);
                    }
                    
                    // Cache entries are removed only after the delete and any commit have
                    // succeeded.
                    cache.Remove(validIds);
                }
                catch (Exception e)
                {
                    try
                    {
                        if (wasOpened)
                        {
                            Rollback(connection, transaction);
                        }
                    }
                    catch (Exception e2)
                    {
                        throw new AggregateException("Rollback failed", e, e2);
                    }

                    throw;
                }
                finally
                {
                    if (wasOpened)
                    {
                        ReleaseConnection(connection);
                    }
                }
            }
            catch (Exception e)
            {
                throw new DatabaseException("Fehler beim Löschen eines Objekts vom Typ " + typeof(T).GetFriendlyName(), e);
            }
        }

        public void DeleteAll<T>() where T : LayerObject
        {
            DeleteAll<T>(null);
        }

        /// <summary>
        /// Löscht alle Objekte vom angegebenen Typen
        /// </summary>
        public void DeleteAll<T>(IDbConnection connection) where T : LayerObject
        {
            bool wasOpened = false;
            IDbTransaction transaction = null;

            try
            {
                try
                {
                    // A transaction is always requested, but one is begun only when this call
                    // opens the connection.
                    wasOpened = OpenSaveConnection(ref connection, ref transaction, true);

                    GetBroker<T>().DeleteAll(connection);

                    // Unlike Save and Delete, this runs even on a caller's connection; without a
                    // transaction it only marks objects already recorded on that connection.
                    CommitSavedObjects(connection, transaction);
                    
                    // The whole cache for T is cleared after the table is emptied.
                    GetCache<T>().Clear();
                }
                catch (Exception e)
                {
                    try
                    {
                        if (wasOpened)
                        {
                            Rollback(connection, transaction);
                        }
                    }
                    catch (Exception e2)
                    {
                        throw new AggregateException("Rollback failed", e, e2);
                    }

                    throw;
                }
                finally
                {
                    if (wasOpened)
                    {
                        ReleaseConnection(connection);
                    }
                }
            }
            catch (Exception e)
            {
                throw new DatabaseException("Fehler beim Löschen aller Objekte vom Typ " + typeof(T).GetFriendlyName(), e);
            }
        }

        /// <summary>
        /// Gibt an, ob die angegebene Id bereits existiert
        /// </summary>
        public bool Exists<T>(int id) where T : LayerObject
        {
            using (IDbConnection connection = GetConnection())
            {
                // The id is passed in its string form to the Exists extension on the connection.
                return connection.Exists(GetBroker<T>().BrokerTable, "id", id.ToString());
            }
        }
        /// <summary>
        /// Gibt an, ob der angegebene Name bereits existiert
        /// </summary>
        public bool Exists<T>(string name) where T : LayerObject
        {
            using (IDbConnection connection = GetConnection())
            {
                return connection.Exists(GetBroker<T>().BrokerTable, "name", name);
            }
        }

        public void Evict<T>(T item) where T : LayerObject
        {
            Evict(new List<T>() { item });
        }
        public void Evict<T>(IEnumerable<T> items) where T : LayerObject
        {
            IdCache<T> cache = GetCache<T>();
            if (cache != null)
            {
                // Objects without an id are filtered out before removal.
                cache.Remove(items.Where(x => x.HasId));
            }
            else
            {
                throw new Exception("Für '" + typeof(T).Name + "' wurde kein Cache gefunden!");
            }
        }

        /// <summary>
        /// Löscht alle Einträge in der angegebenen Tabelle
        /// </summary>
        public void Clear<T>() where T : LayerObject
        {
            using (IDbConnection connection = GetConnection())
            {
                // DeleteAll receives this connection, so it begins no transaction of its own, and
                // it still clears the cache for T.
                DeleteAll<T>(connection);

                IDbCommand cmd = connection.CreateCommand();
                // AUTO_INCREMENT is MySQL table syntax; resetting it on the emptied table lets new
                // rows start again from the lowest id.
                cmd.CommandText = string.Format("ALTER TABLE {0} AUTO_INCREMENT = 0", cmd.Table(GetBroker<T>().BrokerTable));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gibt den Cache für den angegebenen Objekttypen zurück
        /// </summary>
        public IdCache<T> GetCache<T>() where T : LayerObject
        {
            // Lookup is by exact type T; a subtype of a registered type, or a stored cache of
            // another generic type, gives null.
            if (caches.ContainsKey(typeof(T)))
            {
                return caches[typeof(T)] as IdCache<T>;
            }
            else
            {
                return null;
            }
        }
        private IdCache<T> GetCache<T>(T obj) where T : LayerObject
        {
            if (obj == null)
            {
                return null;
            }

            // Tries the runtime type of obj and then only its direct base type, so a type two
            // levels below a registered one finds no cache.
            if (caches.ContainsKey(obj.GetType()))
            {
                return caches[obj.GetType()] as IdCache<T>;
            }
            else if (caches.ContainsKey(obj.GetType().BaseType))
            {
                return caches[obj.GetType().BaseType] as IdCache<T>;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Gibt den Broker für den angegebenen Objekttypen zurück
        /// </summary>
        private Broker<T> GetBroker<T>(T obj) where T : LayerObject
        {
            if (obj == null)
            {
                return null;
            }

            // Same two-step lookup as the cache: runtime type first, then only the direct base
            // type.
            if (brokers.ContainsKey(obj.GetType()))
            {
                return brokers[obj.GetType()] as Broker<T>;
            }
            else if (brokers.ContainsKey(obj.GetType().BaseType))
            {
                return brokers[obj.GetType().BaseType] as Broker<T>;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Gibt den Broker für den angegebenen Objekttypen zurück
        /// </summary>
        public Broker<T> GetBroker<T>() where T : LayerObject
        {
            // Exact-type lookup; null when nothing is registered for T or the stored broker is of
            // another generic type.
            if (brokers.ContainsKey(typeof(T)))
            {
                return brokers[typeof(T)] as Broker<T>;
            }
            else
            {
                return null;
            }
        }

        #endregion Database actions (GET|SAVE|DELETE)

        #region Cache functions

        /// <summary>
        /// Gibt an, ob das angegebene Objekt im Cache vorhanden ist
        /// </summary>
        public bool IsCached<T>(int id) where T : LayerObject
        {
            // Every cache function here throws a plain Exception, not a DatabaseException, when no
            // cache is registered for exactly T.
            IdCache<T> cache = GetCache<T>();
            if (cache != null)
            {
                return cache.IsCached(id);
            }
            else
            {
                throw new Exception("Für '" + typeof(T).Name + "' wurde kein Cache gefunden!");
            }
        }

        /// <summary>
        /// Fügt einen neuen Wert im Cache ein
        /// </summary>
        public void AddToCache<T>(T obj) where T : LayerObject
        {
            IdCache<T> cache = GetCache<T>();
            if (cache != null)
            {
                cache.Add(obj);
            }
            else
            {
                throw new Exception("Für '" + typeof(T).Name + "' wurde kein Cache gefunden!");
            }
        }

        /// <summary>
        /// Fügt die Items in den Cache hinzu
        /// </summary>
        public void AddToCache<T>(IReadOnlyCollection<T> objs) where T : LayerObject
        {
            IdCache<T> cache = GetCache<T>();
            if (cache != null)
            {
                cache.Add(objs);
            }
            else
            {
                throw new Exception("Für '" + typeof(T).Name + "' wurde kein Cache gefunden!");
            }
        }

        /// <summary>
        /// Entfernt den angegebenen Wert aus dem Cache
        /// </summary>
        public void RemoveFromCache<T>(T obj) where T : LayerObject
        {
            RemoveFromCache<T>(new List<T>() { obj });
        }

        /// <summary>
        /// Entfernt den angegebenen Wert aus dem Cache
        /// </summary>
        public void RemoveFromCache<T>(IReadOnlyCollection<T> objs) where T : LayerObject
        {
            IdCache<T> cache = GetCache<T>();
            if (cache != null)
            {
                cache.Remove(objs);
            }
            else
            {
                throw new Exception("Für '" + typeof(T).Name + "' wurde kein Cache gefunden!");
            }
        }

        /// <summary>
        /// Entfernt den angegebenen Wert aus dem Cache
        /// </summary>
        public void RemoveFromCache<T>(IReadOnlyCollection<int> ids) where T : LayerObject
        {
            IdCache<T> cache = GetCache<T>();
            if (cache != null)
            {
                cache.Remove(ids);
            }
            else
            {
                throw new Exception("Für '" + typeof(T).Name + "' wurde kein Cache gefunden!");
            }
        }

        /// <summary>
        /// Gibt den angegebenen Wert vom Cache zurück
        /// </summary>
        public T GetFromCache<T>(int id) where T : LayerObject
        {
            IdCache<T> cache = GetCache<T>();
            if (cache != null)
            {
                return cache.Get(id);
            }
            else
            {
                throw new Exception("Für '" + typeof(T).Name + "' wurde kein Cache gefunden!");
            }
        }

        /// <summary>
        /// Gibt alle Werte im Cache zurück
        /// </summary>
        public IReadOnlyCollection<T> GetAllFromCache<T>() where T : LayerObject
        {
            IdCache<T> cache = GetCache<T>();
            if (cache != null)
            {
                return cache.All();
            }
            else
            {
                throw new Exception("Für '" + typeof(T).Name + "' wurde kein Cache gefunden!");
            }
        }

        #endregion Cache functions
    }
}
