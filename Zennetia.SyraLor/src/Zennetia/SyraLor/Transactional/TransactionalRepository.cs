/*
 * Opens a database-backed transactional file through native code and presents its tables and
 * indexes as a repository that carries no country data. The constructor reads the table and index
 * lists from the schema and registers two callbacks with the native side. When native code runs a
 * rectangle or nearest-point query, the callback builds a record source, QueryTableT picks the
 * geometry column and index, and FormatGistoresult turns rows into points or polygons for the
 * native query. Transactions go through Begin, End and Abort: one thread at a time may hold one,
 * and a commit that changed rows increments the stored schema version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using NativeInterop;
using Zennetia.SyraLor.Database;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.Transactional
{
    /// <summary>
    /// Represents the contents of a single syralor.net transactional file.
    /// </summary>
    public class TransactionalRepository : LocalRepository, IDisposable
    {
        /// <summary>
        /// Held in fields so the delegates handed to native code stay reachable as long as this
        /// repository does.
        /// </summary>
        private TableQueryCallback tableMatch;
        private NearestCallback queryTable;
        private Dictionary<string, Index> indexes;
        private DBConnection connection;
        /// <summary>
        /// Total change count read at BEGIN; EndTransaction compares it to decide whether the
        /// schema version must be bumped.
        /// </summary>
        private int changesAtBegin;
        /// <summary>
        /// Keyed by the full stored table name including the gbtx_ prefix, as CreateTable and the
        /// constructor both insert it.
        /// </summary>
        private Dictionary<string, Table> tables;

        public TransactionalRepository(string path)
            : this(path, FileAccess.ReadWrite)
        {
        }

        public TransactionalRepository(string path, FileAccess fileAccess)
            : this(path, false, fileAccess)
        {
        }

        string copyright = string.Empty;

        object locker = new object();

        /// <summary>
        /// Threads that have entered BeginTransaction and not yet ended or aborted, used to reject
        /// a second begin from the same thread.
        /// </summary>
        Dictionary<Thread, bool> transactionThreads = new Dictionary<Thread, bool>();
        /// <summary>
        /// Starts signalled, so the first BeginTransaction passes at once; each End or Abort sets
        /// it again to admit one waiting thread.
        /// </summary>
        AutoResetEvent transactionEvent = new AutoResetEvent(true);

        /// <summary>
        /// When internalCall is true the transactional licence check is skipped; the public
        /// constructors always pass false.
        /// </summary>
        internal unsafe TransactionalRepository(string path, bool internalCall, FileAccess fileAccess)
            : base(OpenNative(path, fileAccess))
        {
            if (!internalCall)
                SyraLorLicense.RequireTransactional();

            FileName = path;

            connection = new DBConnection(TransactionalRepositoryNative.GetDbHandle(Native));

            // Only tables named gbtx_ plus a suffix are loaded, so other tables in the file do not
            // appear in Tables.
            using (PreparedStatement command = connection.Prepare("SELECT name,sql FROM sqlite_master WHERE type = 'table' AND name GLOB 'gbtx_*'"))
            {
                tables = new Dictionary<string, Table>();
                while (command.Read())
                {
                    string tableName = command.ReadText(0);
                    string sql = command.ReadText(1);
                    tables.Add(tableName, new Table(this, tableName, sql));
                }
            }

            // Virtual tables are loaded as indexes along with ordinary indexes.
            using (PreparedStatement command = connection.Prepare("SELECT name,sql FROM sqlite_master WHERE sql like 'CREATE VIRTUAL TABLE%' or type = 'index'"))
            {
                indexes = new Dictionary<string, Index>();
                while (command.Read())
                {
                    string indexName = command.ReadText(0);
                    string sql = command.ReadText(1);
                    indexes.Add(indexName, new Index(this, indexName, sql));
                }
            }

            tableMatch = TableMatchFuncTable;
            TransactionalRepositoryNative.SetRectangleQuery(Native, tableMatch);

            queryTable = QueryTableRadialDistance;
            TransactionalRepositoryNative.SetNearestQuery(Native, queryTable);
        }

        internal static Regex NameValidator = new Regex(@"^[a-z0-9_]+$", RegexOptions.Compiled);

        internal DBConnection Connection
        {
            get { return connection; }
        }

        public override Country[] GetCountriesIn(BoundingBox bb)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Read opens the file read-only, ReadWrite opens or creates it, and any other mode, which
        /// leaves only Write, throws.
        /// </summary>
        static IntPtr OpenNative(string path, FileAccess fileAccess)
        {
            switch (fileAccess)
            {
                case FileAccess.Read:
                    return TransactionalRepositoryNative.OpenReadOnly(path);
                case FileAccess.ReadWrite:
                    return TransactionalRepositoryNative.OpenOrCreate(path);
                default:
                    throw new UnexpectedArgumentException("Cannot open TransactionalRepository in write-only mode");
            }
        }

        void PruneTransactionThreads()
        {
            // Keys are copied to a list first because removing from a dictionary while enumerating
            // its keys would throw.
            foreach (var t in transactionThreads.Keys.ToList())
                if (!t.IsAlive)
                    transactionThreads.Remove(t);
        }

        public bool InTransaction { get; private set; }

        /// <summary>
        /// The same thread calling twice without ending throws before it waits, so it cannot block
        /// on its own event; other threads block on the event outside the lock, which leaves End
        /// and Abort free to take the lock and release them.
        /// </summary>
        public void BeginTransaction()
        {
            lock (locker)
            {
                PruneTransactionThreads();
                var thread = Thread.CurrentThread;
                if (transactionThreads.ContainsKey(thread))
                    throw new ReentrantTransactionException();
                transactionThreads[thread] = true;
            }

            transactionEvent.WaitOne();

            lock (locker)
            {
                if (InTransaction)
                    throw new ReentrantTransactionException();

                // The change counter is read right after BEGIN so that only changes made inside
                // this transaction are counted.
                Connection.Execute("BEGIN");
                changesAtBegin = Connection.GetTotalChanges();
                InTransaction = true;
            }
        }

        public void EndTransaction()
        {
            lock (locker)
            {
                if (!InTransaction)
                    throw new OperationOutsideTransactionException();

                // If any row changed since BEGIN, user_version goes up by one before the commit,
                // so it is stored in the same transaction.
                var changesAtEnd = Connection.GetTotalChanges();
                if (changesAtBegin != changesAtEnd)
                    IncrementSchemaVersion();

                Connection.Execute("COMMIT");
                transactionThreads.Remove(Thread.CurrentThread);
                InTransaction = false;
                transactionEvent.Set();
            }
        }

        /// <summary>
        /// Reads the current user_version through Version and writes it back plus one, for example
        /// 7 becomes 8; calling it outside a transaction throws.
        /// </summary>
        internal void IncrementSchemaVersion()
        {
            if (!InTransaction)
                throw new OperationOutsideTransactionException();

            Connection.Execute(String.Format("PRAGMA user_version={0}", Version + 1));
        }

        public void AbortTransaction()
        {
            lock (locker)
            {
                if (!InTransaction)
                    throw new OperationOutsideTransactionException();

                transactionThreads.Remove(Thread.CurrentThread);
                Connection.Execute("ROLLBACK");
                InTransaction = false;
                transactionEvent.Set();
            }
        }

        bool disposed;

        /// <summary>
        /// An open transaction is rolled back before the tables and the connection are disposed;
        /// the disposed flag makes a second call do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                if (InTransaction)
                    AbortTransaction();

                foreach (var table in tables.Values)
                    table.Dispose();

                connection.Dispose();
            }

            disposed = true;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each access wraps the live dictionary in a new collection object.
        /// </summary>
        public IndexCollection Indexes
        {
            get { return new IndexCollection(indexes); }
        }

        public TableCollection Tables
        {
            get { return new TableCollection(tables); }
        }

        /// <summary>
        /// The name is lowercased and checked, then stored as gbtx_ plus the name with only an
        /// integer id column; an open transaction is needed, because IncrementSchemaVersion throws
        /// outside one.
        /// </summary>
        public Table CreateTable(string name)
        {
            lock (locker)
            {
                ValidateName(ref name);
                string sql = String.Format("CREATE TABLE gbtx_{0} (id INTEGER PRIMARY KEY)", name);
                connection.Execute(sql);
                IncrementSchemaVersion();
                var table = new Table(this, "gbtx_" + name, sql);
                tables.Add("gbtx_" + name, table);
                return table;
            }
        }

        /// <summary>
        /// The caller's variable receives the lowercased name; after lowercasing, the name must
        /// contain only a to z, digits or underscores, so an empty name is rejected too.
        /// </summary>
        internal static void ValidateName(ref string name)
        {
            name = name.ToLower();
            if (!NameValidator.Match(name).Success)
                throw new UnexpectedArgumentException("Name must consist entirely of alpha numeric characters: " + name);
        }

        /// <summary>
        /// Country-related members return empty results, false or null, because this repository
        /// holds no country data.
        /// </summary>
        public override List<SimpleRepository> GetRepositoriesForCountry(Country country)
        {
            return new List<SimpleRepository>();
        }

        public override DrivingSide GetDrivingSide(Country country)
        {
            return DrivingSide.Unknown;
        }

        internal override TransactionalRepository[] GetTransactionalRepositories(string regionName, bool internalCall, Country[] countriesIn, BoundingBox bb)
        {
            return new TransactionalRepository[0];
        }

        internal override bool SupportsCountry(Country country)
        {
            return false;
        }

        internal override IGeoCoder GetGeoCoder(Country country)
        {
            return null;
        }

        internal override CountryData[] GetCountryDatasets(Country country)
        {
            return new CountryData[0];
        }

        internal override AutocompleteCore[] GetCountryGrids(Country country)
        {
            return new AutocompleteCore[0];
        }

        public override string VendorVersion
        {
            get { throw new InvalidOperationException(); }
        }

        public override bool HasGlobalData
        {
            get { return false; }
        }

        public override string CopyrightString
        {
            get { return copyright; }
        }

        public void SetCopyrightString(string copyright)
        {
            this.copyright = copyright;
        }

        protected long Version
        {
            get
            {
                using (var t = new EnsureTransaction(this))
                {
                    using (PreparedStatement command = connection.Prepare("PRAGMA user_version"))
                    {
                        if (!command.Read())
                            throw new InvalidOperationException();
                        return command.ReadInt64(0);
                    }
                }
            }
        }

        string fileName;

        public string FileName { get { return fileName; } private set { fileName = value; } }

        public override Country[] Countries { get { return new Country[0]; } }
        public override string[] Regions { get { return new string[0]; } }

        internal void RegisterIndex(string name, Index index)
        {
            indexes.Add(name, index);
        }

        private delegate IEnumerable<Record> RecordSource(TableQuery tableQuery, Table table, Index index,
            string geomColumn);

        /// <summary>
        /// Native rectangle-query callback; any exception is swallowed because it must not cross
        /// back into native code, and the query then simply gets no data from this call.
        /// </summary>
        unsafe void TableMatchFuncTable(NativeTableQuery* tableQuery, ref Rectangle rect)
        {
            try
            {
                BoundingBox bounds = new BoundingBox(rect);
                RecordSource querier = (query, table, index, geomColumn) => QueryTableTable(query, table, index,
                    geomColumn, bounds);

                QueryTableT(tableQuery, querier);
            }
            catch (Exception)
            {
                // Do nothing since we are returning to C++ code
            }
        }

        IEnumerable<Record> QueryTableTable(TableQuery tableQuery, Table table, Index index, string geomColumn,
            BoundingBox bb)
        {
            // When the left X is greater than the right X the box is split at 180 into two boxes;
            // for example a box from 170 to -170 becomes 170 to 180 and -180 to -170, queried in
            // turn.
            if (bb.BottomLeftX <= bb.TopRightX)
            {
                BoundingBox l = bb;

                foreach (Record res in index.Query(new IntersectFilter(geomColumn, l)))
                    yield return res;
            }
            else
            {
                BoundingBox b = new BoundingBox() { P1 = bb.BottomLeft, P2 = new LatLon(bb.TopLeft.Lat, 180) };

                BoundingBox t = new BoundingBox() { P1 = new LatLon(bb.BottomRight.Lat, -180), P2 = bb.TopRight };

                foreach (Record res in index.Query(new IntersectFilter(geomColumn, b)))
                    yield return res;
                foreach (Record res in index.Query(new IntersectFilter(geomColumn, t)))
                    yield return res;
            }
        }

        /// <summary>
        /// Native nearest-query callback; on return maxDistMetres holds the distance of the nearest
        /// record found, or the original limit if none was found or an exception was swallowed
        /// before it was written.
        /// </summary>
        unsafe void QueryTableRadialDistance(NativeTableQuery* tableQuery, LatLon l, ref double maxDistMetres)
        {
            try
            {
                double radius = maxDistMetres;
                {
                    // Grows the search box from 50 metres, doubling each round and capped at the
                    // radius, until a record is found or the whole radius has been covered; with a
                    // radius of 300 the rounds are 50, 100, 200, then 300.
                    RecordSource querier = (query, table, index, geomColumn) =>
                    {
                        double maxDist = 50;
                        List<Record> rec;

                        while (true)
                        {
                            maxDist = Math.Min(maxDist, radius);
                            BoundingBox inflated = new BoundingBox(new LatLon[] { l });
                            inflated.Inflate(MathUtil
                                .ConvertUnits(maxDist, DistanceUnit.METERS, DistanceUnit.DEGREES));

                            rec = new List<Record>(index
                                .Query(new IntersectFilter(geomColumn, inflated)));

                            List<double> distances = rec.ConvertAll(record =>
                            {
                                object geometry = record[geomColumn];
                                if (geometry is LatLon)
                                    return ((LatLon)geometry).DistanceTo(l, DistanceUnit.METERS);
                                if (geometry is Zennetia.SyraLor.Geometry.Polygon)
                                    return ((Zennetia.SyraLor.Geometry.Polygon)geometry).DistanceTo(l, DistanceUnit.METERS);
                                // Geometries other than a point or polygon get the largest double
                                // and so are dropped by the limit filter below.
                                return Double.MaxValue;
                            });


                            // The radius shrinks to the closest distance seen, so the later filter
                            // keeps only the nearest record and any ties; for example records at
                            // 80 m and 95 m in a 100 m box leave only the 80 m one.
                            foreach (double distance in distances)
                                radius = Math.Min(radius, distance);

                            double limit = Math.Min(radius, maxDist);

                            int i;
                            // Walks backwards so RemoveAt does not shift the indices still to be
                            // checked.
                            for (i = rec.Count - 1; i >= 0; --i)
                                if (distances[i] > limit)
                                    rec.RemoveAt(i);

                            // An empty round stops only once the search box has reached the full
                            // radius; otherwise the box doubles and the query repeats.
                            if (rec.Count != 0 || maxDist >= radius)
                                return rec;

                            maxDist *= 2;
                        }
                    };
                    QueryTableT(tableQuery, querier);
                    maxDistMetres = radius;
                }
            }
            catch (Exception)
            {
                // Do nothing since we are returning to C++ code
            }
        }

        /// <summary>
        /// If the requested table does not exist or has no geometry-typed field, nothing is added
        /// to the query.
        /// </summary>
        unsafe void QueryTableT(NativeTableQuery* tableQuery, RecordSource querier)
        {
            TableQuery query = new TableQuery(tableQuery);

            using (var et = new EnsureTransaction(this))
            {
                TableCollection tables = Tables;

                // check if this table exists
                if (tables.Names.Contains(query.TableName))
                {
                    Table table = tables[query.TableName];

                    string geomColumn = null;

                    //find the geomColumn
                    foreach (var kv in table.Fields)
                    {
                        // The first geometry-typed field in the table's field order is used as the
                        // geometry column.
                        if (Table.IsGeometryType(kv.Value))
                        {
                            geomColumn = kv.Key;
                            break;
                        }
                    }

                    if (geomColumn == null)
                        return;

                    Index index = null;
                    IndexCollection indexes = table.Indexes;
                    foreach (string indexName in indexes.Names)
                    {
                        Index ind = indexes[indexName];
                        // Only an index whose Type equals ServiceStateKind.Running is used, taking
                        // the first such one in name order.
                        if (ind.Type == ServiceStateKind.Running)
                        {
                            index = ind;
                            break;
                        }
                    }

                    IEnumerable<Record> recs;

                    // With no usable index the whole table is returned and the rectangle or
                    // distance filter is not applied.
                    if (index == null)
                        recs = table.QueryAll();
                    else
                        recs = querier(query, table, index, geomColumn);

                    query.AddData(FormatGistoresult(query, table, geomColumn, recs));
                }
            }
        }

        /// <summary>
        /// Rows whose geometry is neither a polygon nor a point are skipped, as are polygons when
        /// the query wants no polygons and points when it wants no points.
        /// </summary>
        List<GISObject> FormatGistoresult(TableQuery query, Table table, string geomColumn,
            IEnumerable<Record> data)
        {
            List<GISObject> items = new List<GISObject>();

            foreach (var row in data)
            {
                object geo = row[geomColumn];
                GISObject obj = null;

                if (geo is Zennetia.SyraLor.Geometry.Polygon)
                {
                    if (!query.WantPolygons)
                        continue;

                    obj = new Polygon(new Zennetia.SyraLor.Geometry.Polygon[] { (Zennetia.SyraLor.Geometry.Polygon)geo });

                }
                else
                {
                    if (!(geo is LatLon) || !query.WantPoints)
                        continue;
                    obj = new PointFeature(new LatLon[] { (LatLon)geo });
                }

                // Copies every other field onto the output object, converting integers to Int64,
                // strings through formatting, so a null value becomes an empty string, and times
                // by cast; fields of any other data type are not copied.
                foreach (var kv in table.Fields)
                {
                    if (kv.Key == geomColumn)
                        continue;

                    switch (kv.Value)
                    {
                        case DataType.Integer:
                            obj[kv.Key] = Convert.ToInt64(row[kv.Key]);
                            break;
                        case DataType.String:
                            obj[kv.Key] = string.Format("{0}", row[kv.Key]);
                            break;
                        case DataType.Time:
                            obj[kv.Key] = (DateTime)row[kv.Key];
                            break;
                    }
                }

                items.Add(obj);
            }

            return items;
        }
    }
}
