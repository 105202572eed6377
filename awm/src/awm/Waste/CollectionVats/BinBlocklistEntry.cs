/*
 * Holds a dated block entry for one bin, found by BinId, with audit fields for creation, last
 * change and deletion. Every setter passes the old and new value to SetDirty and raises a change
 * notification. ValidFrom and ValidUntil also drop the time of day and reject a period whose start
 * lies after its end.
 */
using zalnetec.awm.Waste.DumpLocations;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using System;

namespace zalnetec.awm.Waste.CollectionVats
{
    public class BinBlocklistEntry : LayerObject
    {
        public BinBlocklistEntry()
        {
        }

        /// <summary>
        /// Copies only the validity period and the comment, so BinId and the audit fields keep
        /// their defaults. ValidFrom is assigned while ValidUntil is still null, so its check
        /// passes, and ValidUntil is then checked against the copied start.
        /// </summary>
        public BinBlocklistEntry(BinBlocklistEntry binBlocklistEntry) : this()
        {
            ValidFrom = binBlocklistEntry.ValidFrom;
            ValidUntil = binBlocklistEntry.ValidUntil;
            Comment = binBlocklistEntry.Comment;
        }

        public DateTime Created
        {
            get { return created; }
            set
            {
                this.SetDirty(created, value);
                created = value;
                this.OnPropertyChanged("Created");
            }
        }
        private DateTime created;

        public string CreatedBy
        {
            get { return createdBy; }
            set
            {
                this.SetDirty(createdBy, value);
                createdBy = value;
                this.OnPropertyChanged("CreatedBy");
            }
        }
        private string createdBy = "";

        public DateTime? Deleted
        {
            get { return deleted; }
            set
            {
                this.SetDirty(deleted, value);
                deleted = value;
                this.OnPropertyChanged("Deleted");
            }
        }
        private DateTime? deleted;

        public string DeletedBy
        {
            get { return deletedBy; }
            set
            {
                this.SetDirty(deletedBy, value);
                deletedBy = value;
                this.OnPropertyChanged("DeletedBy");
            }
        }
        private string deletedBy;

        public string LastChangeBy
        {
            get { return lastChangeBy; }
            set
            {
                this.SetDirty(lastChangeBy, value);
                lastChangeBy = value;
                this.OnPropertyChanged("LastChangeBy");
            }
        }
        private string lastChangeBy = "";

        public int BinId
        {
            get { return binId; }
            set
            {
                this.SetDirty(binId, value);
                binId = value;
                this.OnPropertyChanged("BinId");
            }
        }
        private int binId;

        public DateTime? ValidFrom
        {
            get { return validFrom; }
            set
            {
                // The check runs before anything is stored, so a rejected value throws
                // ArgumentException and leaves the old value and the dirty state unchanged.
                ValidatePeriod(value, validUntil);

                // Only the date is kept, so a value at 14:30 is stored as midnight of the same
                // day.
                this.SetDirty(validFrom, value?.Date);
                validFrom = value?.Date;
                this.OnPropertyChanged("ValidFrom");
            }
        }
        private DateTime? validFrom;

        public DateTime? ValidUntil
        {
            get { return validUntil; }
            set
            {
                // This is checked against the start already stored, so to move a period to later
                // days, set ValidUntil first; otherwise the new start may fall after the old end
                // and throw.
                ValidatePeriod(validFrom, value);

                this.SetDirty(validUntil, value?.Date);
                validUntil = value?.Date;
                this.OnPropertyChanged("ValidUntil");
            }
        }
        private DateTime? validUntil;

        private static void ValidatePeriod(DateTime? from, DateTime? until)
        {
            // An open start or end is never rejected, and a start and end on the same day pass
            // because only a strictly later start throws.
            if (from.HasValue && until.HasValue)
            {
                if (from.Value.Date > until.Value.Date)
                {
                    throw new ArgumentException("Das Gültig-Bis Datum darf nicht vor dem Gültig-Ab Datum liegen.");
                }
            }
        }

        public string Comment
        {
            get { return comment; }
            set
            {
                this.SetDirty(comment, value);
                comment = value;
                this.OnPropertyChanged("Comment");
            }
        }
        private string comment = "";
    }
}
