/*
 * Defines a fixed set of tracking block types, each with a numeric id, a display name and a
 * drawing colour. Callers use the public static instances directly or look them up by id through
 * the registry. The class has no Equals or operator overload, so == between types compares
 * references, which works only because every type is one of these shared instances.
 */
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.Trackings.Markers;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace zalnetec.awm.Analysis.Trackings.Blocks
{
    public class TrackingBlockType
    {
        private int id = -1;
        private string name = "";
        private Color color;

        #region static fields
        /// <summary>
        /// Static field initializers run in declaration order before the static constructor body,
        /// so every instance exists by the time it is added to the registry below.
        /// </summary>
        public static readonly TrackingBlockType Unknown = new TrackingBlockType(0, "Unbekannt", Color.White);
        public static readonly TrackingBlockType Approach = new TrackingBlockType(1, "Anfahrt", Color.FromArgb(161,216,192));
        public static readonly TrackingBlockType Collection = new TrackingBlockType(2, "Sammlung", Color.FromArgb(240,170,171));
        public static readonly TrackingBlockType Connection = new TrackingBlockType(3, "Verbindung", Color.FromArgb(127,201,238));
        public static readonly TrackingBlockType DumpDriving = new TrackingBlockType(4, "Entleerfahrt", Color.FromArgb(250,226,184)) ;
        public static readonly TrackingBlockType Dump = new TrackingBlockType(5, "Entleerung", Color.FromArgb(250,226,185)); 
        public static readonly TrackingBlockType Return = new TrackingBlockType(6, "Rückfahrt", Color.FromArgb(199,173,149)); 
        public static readonly TrackingBlockType Break = new TrackingBlockType(7, "Pause", Color.FromArgb(220,220,220));
        public static readonly TrackingBlockType TourInterruption = new TrackingBlockType(8, "Unterbrechung", Color.Transparent);
        #endregion

        /// <summary>
        /// Registry backing BlockTypes and Get; its order matches the ids 0 to 8.
        /// </summary>
        private static IList<TrackingBlockType> blockTypes = new List<TrackingBlockType>();

        static TrackingBlockType()
        {
            blockTypes.Add(Unknown);
            blockTypes.Add(Approach);
            blockTypes.Add(Collection);
            blockTypes.Add(Connection);
            blockTypes.Add(DumpDriving);
            blockTypes.Add(Dump);
            blockTypes.Add(Return);
            blockTypes.Add(Break);
            blockTypes.Add(TourInterruption);
        }

        /// <summary>
        /// The constructor is private, so no types other than the static instances above can exist.
        /// </summary>
        private TrackingBlockType(int id, string name, Color color)
        {
            this.id = id;
            this.name = name;
            this.color = color;
        }

        public int Id
        {
            get { return this.id; }
        }

        public string Name 
        {
            get { return this.name; }
        }

        public Color Color
        {
            get { return this.color; }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Returns the registry list itself typed as IEnumerable, not a copy.
        /// </summary>
        public static IEnumerable<TrackingBlockType> BlockTypes 
        {
            get { return blockTypes; }
        }

        /// <summary>
        /// Returns null when no type has the id, for example Get(9).
        /// </summary>
        public static TrackingBlockType Get(int id)
        {
            return blockTypes.Where(b => b.Id == id).FirstOrDefault();
        }
    }
}
