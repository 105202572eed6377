/*
 * Stores link edits in a "linkedits" table of a transactional repository. On first open it creates
 * the table and its priority index; on later opens it checks the existing field types and index.
 * The constructor leaves a transaction open, and CommitChanges and DiscardChanges each end or
 * abort it and then start a new one. Changes therefore stay pending until committed and are
 * aborted on Dispose. Create, update, delete and reload methods work on a LinkEdit's record, and
 * Compile hands the whole repository to CompiledLinkEdits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Zennetia.SyraLor.Transactional;

namespace Zennetia.SyraLor.Routing.LinkEdit
{
    public class LinkEditDatabase : IDisposable
    {
        internal TransactionalRepository repository;
        private Table LinkEdits;
        private Index PrioritySort;
        
        private bool Disposed = false;
        private string _DatabaseName;

        public LinkEditDatabase()
            : this(":memory:")
        {
        }

        public LinkEditDatabase(string databaseFilename)
        {
            repository = new TransactionalRepository(databaseFilename, true, FileAccess.ReadWrite);
            DatabaseName = databaseFilename;
            // If any step fails, including the schema check, the repository is disposed before
            // rethrowing, because the finalizer path never disposes it.
            try
            {
                repository.BeginTransaction();
                if (!repository.Tables.TryGetTable("linkedits", out LinkEdits))
                {
                    LinkEdits = repository.CreateTable("linkedits");
                    foreach (var pair in Fields)
                        LinkEdits.AddField(pair.Key, pair.Value);
                    PrioritySort = LinkEdits.CreateIndex("linkedits_priority_idx", new IndexColumn("priority"));
                }
                else
                {
                    // An existing table is accepted only if each of the four expected fields has
                    // the same data type; any extra fields are not checked.
                    foreach (var pair in Fields)
                        if (LinkEdits.Fields[pair.Key] != pair.Value)
                            throw new ArgumentException(databaseFilename + " is not a valid LinkEdit database");
                    if (!repository.Indexes.TryGetIndex("linkedits_priority_idx", out PrioritySort))
                        throw new ArgumentException(databaseFilename + " is not a valid LinkEdit database");
                }
            }
            catch
            {
                repository.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Field names and types used both to build a new table and to validate an existing one.
        /// </summary>
        static Dictionary<string, DataType> Fields = new Dictionary<string, DataType>()
            {
                {"priority", DataType.Integer},
                {"type", DataType.String},
                {"selection", DataType.String},
                {"speed", DataType.Integer},
            };

        /// <summary>
        /// The finalizer only marks the object disposed; it leaves the repository alone, since
        /// managed objects may already be finalized.
        /// </summary>
        ~LinkEditDatabase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public string DatabaseName
        {
            get { return _DatabaseName; }
            private set { _DatabaseName = value; }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (Disposed)
                return;
            if (disposing)
            {
                // Aborting first drops any uncommitted edits, so only work saved through
                // CommitChanges persists.
                repository.AbortTransaction();
                repository.Dispose();
            }
            Disposed = true;
        }

        public void CommitChanges()
        {
            try
            {
                repository.EndTransaction();
            }
            finally
            {
                // The finally reopens a transaction even when ending it throws, so later calls
                // always run inside one.
                repository.BeginTransaction();
            }
        }

        public void DiscardChanges()
        {
            try
            {
                repository.AbortTransaction();
            }
            finally
            {
                repository.BeginTransaction();
            }
        }

        public LinkEdit CreateLinkEdit(ILinkEditSelection selection, int speed, SpeedUnit unit)
        {
            var record = LinkEdits.CreateRecord();

            // A new edit gets one above the current highest priority: a maximum of 4 gives 5.
            var priority = (int)(long)LinkEdits.Max("priority") + 1;

            var le = new LinkEdit(LinkEdits, record, priority, selection, speed, unit);

            LinkEdits.Insert(record);
            return le;
        }

        public LinkEdit[] GetLinkEdits()
        {
            return new List<Record>(LinkEdits.QueryAll())
                       .ConvertAll(r => new LinkEdit(LinkEdits, r))
                       .ToArray();
        }

        public void UpdateLinkEdit(LinkEdit edit)
        {
            LinkEdits.Update(edit.Record);
        }

        public void DiscardLinkEditChanges(LinkEdit edit)
        {
            // Reloads the stored row by its id and replaces the edit's in-memory record, dropping
            // field changes not yet passed to UpdateLinkEdit.
            edit.Record = LinkEdits.FindRecordByRowId((int)edit.Record.Id.Value);
        }

        public void DeleteLinkEdit(LinkEdit edit)
        {
            LinkEdits.Delete(edit.Record);
        }
        
        public CompiledLinkEdits Compile()
        {
            return CompiledLinkEdits.Compile(repository);
        }
    }
}
