/*
 * A plain X/Y pair tagged with a CoordinateFormat; it compares and hashes by X and Y only and
 * prints them in the order Y, X.
 */
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Gis.Transformations.Coordinates
{
    public class Coordinate
    {
        public Coordinate(double x, double y, CoordinateFormat format)
        {
            this.X = x;
            this.Y = y;
            this.Format = format;
        }

        /// <summary>
        /// X and Y stay 0, and Format keeps its default value.
        /// </summary>
        public Coordinate()
        {
        }

        public CoordinateFormat Format { get; set; }
        public double X { get; set; }
        public double Y { get; set; }

        public override string ToString()
        { 
            // Y comes before X in the output, joined by a comma with no space.
            return string.Format("{0},{1}", this.Y.ToInvariantString(), this.X.ToInvariantString());
        }

        public override bool Equals(object obj)
        {
            if (obj is Coordinate)
            {
                // A NaN in X or Y makes a coordinate unequal even to itself, because NaN never
                // equals NaN.
                var o = obj as Coordinate;
                // Format is ignored when comparing, and GetHashCode likewise uses X and Y only.
                return o.X == this.X && o.Y == this.Y;
            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // 0.0 and -0.0 compare equal, so both hash as 0.0.
                return ((this.X == 0 ? 0.0 : this.X).GetHashCode() * 397) ^ (this.Y == 0 ? 0.0 : this.Y).GetHashCode();
            }
        }
    }
}
