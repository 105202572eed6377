/*
 * Models a crossing node whose point type is pinned to KREUZUNG and which carries a radius. The
 * copy constructor and CreateDeepCopy build a separate copy, and the Radius setter reports the
 * change before storing it.
 */
using Zalnetec.Library.Data;

namespace zalnetec.awm.Transport.Intersections
{
    [System.Serializable]
    [FriendlyName("Die", "Kreuzung", "Die", "Kreuzungen")]
    public class Intersection : Node
    {
        private double radius;

        public Intersection() : base(PointBaseType.KREUZUNG) 
        {
        }

        /// <summary>
        /// Copies Comment, Name, Position and Radius and sets the type directly on the base, since
        /// the overriding setter ignores assignments.
        /// </summary>
        public Intersection(Intersection toCopy)
        {
            Comment = toCopy.Comment;
            Name = toCopy.Name;
            base.Type = PointBaseType.KREUZUNG;
            Position = toCopy.Position;
            Radius = toCopy.Radius;
        }

        public override PointBase CreateDeepCopy()
        {
            return new Intersection(this);
        }

        public override PointBaseType Type
        {
            get
            {
                return base.Type;
            }
            // Assignments are ignored, so the point keeps KREUZUNG whatever callers set.
            set
            {
                //specified type is not relevant
            }
        }

        public double Radius
        {
            get
            {
                return radius;
            }

            set
            {
                // Called before the assignment so it still receives the old radius next to the new
                // one.
                SetDirty(radius, value);
                radius = value;
                OnPropertyChanged("Radius");
            }
        }
    }
}
