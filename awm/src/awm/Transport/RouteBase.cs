using zalnetec.awm.Gis;
using zalnetec.awm.Planning.Tours;
using System.Xml.Serialization;

namespace zalnetec.awm.Transport
{
    /// <summary>
    /// Base for routes that may belong to a tour. Dirty tracking includes the assigned tour.
    /// </summary>
    public abstract class RouteBase : LineObject
    {
        string description;

        /// <summary>
        /// Die Tour, der diese Route zugeordnet ist. Falls diese Route keiner Tour zugeordnet ist, null
        /// </summary>
        Tour tour;

        /// <summary>
        /// Ein beliebiger Text
        /// </summary>
        public string Description { get => description; set { SetDirty(description, value); description = value; OnPropertyChanged(); } }

        /// <summary>
        /// Die Tour, der diese Route zugeordnet ist. Falls diese Route keiner Tour zugeordnet ist, null
        /// </summary>
        public virtual Tour Tour
        {
            get => tour;
            set
            {
                SetDirty(tour, value);
                tour = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
        public override bool HasDirtyComponents
        {
            get
            {
                if (base.HasDirtyComponents) return true;
                else if (Tour != null)
                {
                    // A change on the assigned tour counts as a change of this route, so saving
                    // the route also covers tour edits.
                    if (Tour.IsDirty || Tour.HasDirtyComponents) return true;
                }
                return false;
            }
            // The setter only forwards. The getter still reports the tour state even if the flag
            // is reset here.
            protected set => base.HasDirtyComponents = value;
        }
    }
}
