/*
 * Adds a point type and a free-text comment to PointObject. Each setter reports its edit through
 * SetDirty and OnPropertyChanged, IsCollectionPoint tests the type against
 * PointBaseTypes.Collection, and Validate rejects an invalid position.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Collections;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.Trackings;
using System;
using System.Linq;
using System.Xml.Serialization;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport
{
    [Serializable()]
    public abstract class PointBase : PointObject
    {
        [XmlElement("type")]
        private PointBaseType type;
        private string comment = "";

        public abstract PointBase CreateDeepCopy();
        
        public PointBase()
            : base()
        {
            Position = new LatLon();
        }
        /// <summary>
        /// Only the parameterless constructor assigns a fresh LatLon; this one leaves Position as
        /// the base constructor set it.
        /// </summary>
        public PointBase(PointBaseType type)
            : base()
        {
            this.type = type;
        }
        /// <summary>
        /// Copies the type and a new LatLon built from the position, but not the comment.
        /// </summary>
        public PointBase(PointBase point)
            : base()
        {
            this.type = point.Type;
            this.Position = new LatLon(point.Position);
        }


        public string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                // SetDirty receives the old and new values before the field is overwritten.
                SetDirty(comment, value);
                comment = value;
                OnPropertyChanged("Comment");
            }
        }

        public bool HasComment
        {
            get
            {
                return !string.IsNullOrEmpty(Comment);
            }
        }

        public virtual PointBaseType Type
        {
            get
            {
                return type;
            }
            set
            {
                // As with Comment, the old value is passed to SetDirty before it is replaced.
                SetDirty(type, value);
                type = value;
                OnPropertyChanged("Type");
            }
        }

        [XmlIgnore()]
        public virtual bool IsCollectionPoint
        {
            get
            {
                return PointBaseTypes.Collection.Contains(Type);
            }
        }

        /// <summary>
        /// Validates the position of the object.
        /// </summary>
        public void Validate()
        {
            if (!Position.IsValid)
            {
                throw new ValidationException("Ein PointBase-Objekt benötigt eine gültige Position", "Position");
            }
        }
    }
}
