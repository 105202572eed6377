using System;
using System.Collections.Generic;

namespace Zennetia.SyraLor.Transactional
{
    /// <summary>
    /// A collection of tables loaded by the repository associated with this instance.
    /// </summary>
    public class TableCollection
    {
        private readonly Dictionary<string, Table> _tables;

        // Internal constructor to only allow the repository instance to create these objects
        internal TableCollection(Dictionary<string, Table> tables)
        {
            // The dictionary is shared rather than copied, so tables the repository adds later are
            // visible here.
            _tables = tables;
        }

        /// <summary>
        /// Gets the tables available for selection in the current collection.
        /// </summary>
        public List<string> Names
        {
            get
            {
                var tableNames = new List<string>();
                // Keys are stored as "gbtx_" plus the name, so Substring(5) strips the
                // five-character prefix; a key shorter than five characters would throw here.
                foreach (var tableName in _tables.Keys)
                    tableNames.Add(tableName.Substring(5));
                return tableNames;
            }
        }

        // All user table names are prefixed with "gbtx_".
        public Table this[string name] {
            get {
                // The key is lowercased, so lookup is case-insensitive only if the repository
                // stored keys in lowercase. An unknown name throws KeyNotFoundException and a null
                // name throws NullReferenceException.
                return _tables["gbtx_" + name.ToLower()];
            }
        }

        /// <summary>
        /// Returns true if the table exists in the collection and outputs the table object in result
        /// </summary>
        /// <remarks>
        /// This will not load a table. Only tables loaded by the current repository will exist.
        /// </remarks>
        public bool TryGetTable(string name,out Table result)
        {
            // Same key form as the indexer, but a missing table returns false instead of throwing.
            return _tables.TryGetValue("gbtx_" + name.ToLower(), out result);
        }
    }
}
