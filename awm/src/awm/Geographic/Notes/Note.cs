/*
 * Map note positioned as a point object, carrying a group, a description, an edit state, optional
 * tracking and waypoint ids, and creation and processed timestamps. Every setter passes the old
 * and new value to SetDirty before storing and then raises PropertyChanged with the property name.
 * PushPinNote relies on those names to mirror Position, Group and Description onto a map pin.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using System;
using Zennetia.SyraLor;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Gis;

namespace zalnetec.awm.Geographic.Notes
{
    [FriendlyName("Die", "Notiz", "Die", "Notizen")]
    public class Note : PointObject
    {
        private string group = "";
        private int? trackingId;
        private int? waypointId;
        private LayerObjectEditState editState;
        private string description = "";
        /// <summary>
        /// Defaults to the local clock time at construction.
        /// </summary>
        private DateTime creationDate = DateTime.Now;
        private DateTime? processedDate;

        /// <summary>
        /// The placeholder texts are assigned through the setters rather than the fields, so the
        /// dirty and change-notification path runs for them.
        /// </summary>
        public Note()
        {
            Group = "Gruppe";
            Description = "Beschreibung";
        }

        /// <summary>
        /// Copies only Name, Position, Group, Description and EditState. TrackingId, WaypointId and
        /// ProcessedDate stay null, and CreationDate is the time this copy is constructed, not the
        /// source's.
        /// </summary>
        public Note(Note item)
        {
            Name = item.Name;
            Position = item.Position;
            Group = item.Group;
            Description = item.Description;
            EditState = item.EditState;
        }

        public string Group
        {
            get { return group; }
            set
            {
                SetDirty(group, value);
                group = value;

                OnPropertyChanged("Group");
            }
        }

        public int? TrackingId
        {
            get { return trackingId; }
            set
            {
                SetDirty(trackingId, value);
                trackingId = value;

                OnPropertyChanged("TrackingId");
            }
        }

        public int? WaypointId
        {
            get { return waypointId; }
            set
            {
                SetDirty(waypointId, value);
                waypointId = value;

                OnPropertyChanged("WaypointId");
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                SetDirty(description, value);
                description = value;

                OnPropertyChanged("Description");
            }
        }

        public LayerObjectEditState EditState
        {
            get { return editState; }
            set
            {
                SetDirty(editState, value);
                editState = value;

                OnPropertyChanged("EditState");
            }
        }

        public DateTime CreationDate
        {
            get { return creationDate; }
            set
            {
                SetDirty(creationDate, value);
                creationDate = value;

                OnPropertyChanged("CreationDate");
            }
        }

        public DateTime? ProcessedDate
        {
            get { return processedDate; }
            set
            {
                SetDirty(processedDate, value);
                processedDate = value;

                OnPropertyChanged("ProcessedDate");
            }
        }

        /// <summary>
        /// Shows the description, not the Name.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }
    }
}
