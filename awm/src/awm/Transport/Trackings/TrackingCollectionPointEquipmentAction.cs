/*
 * Defines a fixed set of modes for applying collection point lists to trackings, plus a container
 * for the outcome of an assignment run. The mode constructor is private, so only the three
 * declared instances exist, and ToString returns their display text.
 */
using System.Collections.Generic;
using zalnetec.awm.Geographic.Notes;

namespace zalnetec.awm.Transport.Trackings
{
    public sealed class TrackingCollectionPointEquipmentMode
    {
        private string name = "";

        private TrackingCollectionPointEquipmentMode(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return this.name;
        }

        public static TrackingCollectionPointEquipmentMode OneForAll = new TrackingCollectionPointEquipmentMode("Ein Tracking für alle Sammelstellenlisten");
        public static TrackingCollectionPointEquipmentMode OneForEach = new TrackingCollectionPointEquipmentMode("Ein Tracking für jede Sammelstellenliste");
        public static TrackingCollectionPointEquipmentMode AllOnOne = new TrackingCollectionPointEquipmentMode("Alle Sammelstellenlisten in die Originalaufzeichnung");

        /// <summary>
        /// Holds the three modes in declaration order.
        /// </summary>
        public static TrackingCollectionPointEquipmentMode[] Values = new TrackingCollectionPointEquipmentMode[] { OneForAll, OneForEach, AllOnOne };
        
    }

    public class TrackingCollectionPointEquipmentResult
    {
        /// <summary>
        /// Both lists start empty, so readers get an empty list rather than null unless a setter
        /// assigns null.
        /// </summary>
        private IList<Tracking> trackings = new List<Tracking>();
        private IList<Note> problems = new List<Note>();

        public IList<Tracking> Trackings
        {
            get { return trackings; }
            set { trackings = value; }
        }
        public IList<Note> Problems
        {
            get { return problems; }
            set { problems = value; }
        }
    }


}
