/*
 * Maps blocklist entries for bins to the "bin_blocklist_entry" table. FillObject reads a row into
 * an entry, and GetParameters turns an entry back into column parameters, writing NULL for every
 * optional date and for an empty deleter. Save first filters out unchanged entries and stamps the
 * audit fields: creation, last change and, for deleted entries, who deleted them. Only then does
 * it hand the remaining entries to the base broker.
 */
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Database.Brokers
{
    public class BinBlocklistEntryBroker : PrisatraBroker<BinBlocklistEntry>
    {

        public BinBlocklistEntryBroker(IFacade facade)
            : base(facade, "bin_blocklist_entry", false, true)
        {
            TableColumns = new string[]
            {
                "created",
                "created_by",
                "deleted",
                "deleted_by",
                "last_change_by",
                "bin_id",
                "valid_from",
                "valid_until",
                "comment",
            };
        }

        /// <summary>
        /// The required columns are read directly. The optional columns below are read only when
        /// they are not DBNull, so unset values keep the entry's own default.
        /// </summary>
        protected override BinBlocklistEntry FillObject(DataRow row, System.Data.IDbConnection connection)
        {
            BinBlocklistEntry item = new BinBlocklistEntry
            {
                Id = row.GetInt("id"),
                Created = row.GetValidDateOrNow("created"),
                CreatedBy = row.GetString("created_by"),
                LastChange = row.GetValidDateOrNow("last_change"),
                LastChangeBy = row.GetString("last_change_by"),
                BinId = row.GetInt("bin_id"),
                Comment = row.GetString("comment"),
            };

            // A NULL deleted column leaves Deleted unset, and GetParameters writes an unset
            // Deleted back as NULL. This keeps an entry that is not deleted stable across a load
            // and save.
            if (!DBNull.Value.Equals(row["deleted"]))
            {
                item.Deleted = row.GetValidDateOrNow("deleted");
            }

            if (!DBNull.Value.Equals(row["deleted_by"]))
            {
                item.DeletedBy = row.GetString("deleted_by");
            }

            if (!DBNull.Value.Equals(row["valid_from"]))
            {
                item.ValidFrom = row.GetValidDateOrNow("valid_from");
            }

            if (!DBNull.Value.Equals(row["valid_until"]))
            {
                item.ValidUntil = row.GetValidDateOrNow("valid_until");
            }
            return item;

        }

        protected override List<IDbDataParameter> GetParameters(BinBlocklistEntry item)
        {
            List<IDbDataParameter> list = new List<IDbDataParameter>
            {
                MySqlQueryHelper.CreateParam("created", MySqlDbType.DateTime, item.Created),
                MySqlQueryHelper.CreateParam("created_by", MySqlDbType.Text, item.CreatedBy),
            };

            // Deleted, ValidFrom and ValidUntil each become DBNull when unset, so an open-ended
            // validity range is stored as NULL rather than as some date.
            if (item.Deleted != null)
            {
                list.Add(MySqlQueryHelper.CreateParam("deleted", MySqlDbType.DateTime, item.Deleted));
            }
            else
            {
                list.Add(MySqlQueryHelper.CreateParam("deleted", MySqlDbType.DateTime, DBNull.Value));
            }

            // Both a null and an empty DeletedBy are stored as NULL.
            list.Add(MySqlQueryHelper.CreateParam("deleted_by", MySqlDbType.Text, string.IsNullOrEmpty(item.DeletedBy) ? DBNull.Value : (object)item.DeletedBy));
            list.Add(MySqlQueryHelper.CreateParam("last_change_by", MySqlDbType.Text, item.LastChangeBy));
            list.Add(MySqlQueryHelper.CreateParam("bin_id", MySqlDbType.Int32, item.BinId));
            
            if (item.ValidFrom != null)
            {
                list.Add(MySqlQueryHelper.CreateParam("valid_from", MySqlDbType.DateTime, item.ValidFrom));
            }
            else
            {
                list.Add(MySqlQueryHelper.CreateParam("valid_from", MySqlDbType.DateTime, DBNull.Value));
            }

            if (item.ValidUntil != null)
            {
                list.Add(MySqlQueryHelper.CreateParam("valid_until", MySqlDbType.DateTime, item.ValidUntil));
            }
            else
            {
                list.Add(MySqlQueryHelper.CreateParam("valid_until", MySqlDbType.DateTime, DBNull.Value));
            }

            list.Add(MySqlQueryHelper.CreateParam("comment", MySqlDbType.Text, item.Comment));
            return list;
        }


        public override void Save(IDbConnection connection, IReadOnlyCollection<BinBlocklistEntry> items)
        {
            // Only new entries (those without an Id) and entries that are dirty themselves or have
            // dirty components are saved. The rest are not passed to base.Save at all.
            List<BinBlocklistEntry> dirtyItems = items.Where(item => !item.HasId || item.IsDirty || item.HasDirtyComponents).ToList();
            if(dirtyItems.Count == 0)
            {
                return;
            }

            // Every entry in one call shares the same user and the same timestamp. For example,
            // saving a new entry and an edited entry together gives both the same LastChange, and
            // only the new one gets Created and CreatedBy.
            string lastChangeBy = Impl.Instance.Account.GetUser();
            DateTime lastChange = DateTime.Now;
            foreach (BinBlocklistEntry item in dirtyItems)
            {
                if(!item.HasId)
                {
                    item.Created = lastChange;
                    item.CreatedBy = lastChangeBy;
                }
                item.LastChange = lastChange;
                item.LastChangeBy = lastChangeBy;

                // An entry that has a Deleted date but no deleter is credited to the current user.
                // An existing DeletedBy is kept.
                if(item.Deleted != null && string.IsNullOrEmpty(item.DeletedBy))
                {
                    item.DeletedBy = lastChangeBy;
                }
            }
            base.Save(connection, dirtyItems);
        }

    }
}
