/*
 * Holds fixed groups of PointBaseType values that other code checks membership against, plus a
 * helper that rewrites point types in place. Each group sits in a private static list that its
 * property fills on the first read and returns on every later read, so the members are fixed in
 * code. The groups overlap: Markers holds exactly the union of DumpMarkers and CollectionMarkers
 * but is filled on its own, and Turns is a subset of NoCollection, so editing one group does not
 * change another.
 */
using System;
using System.Collections.Generic;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Transport
{
    public static class PointBaseTypes
    {
        /// <summary>
        /// No value here is also in NoCollection. TrackingCollectionPointImportFromOtherTracking
        /// copies only points whose Type is in this group.
        /// </summary>
        private static List<PointBaseType> collection;
        public static IReadOnlyCollection<PointBaseType> Collection
        {
            get
            {
                // The list stays null until the first read, so the fill runs once and every later
                // read returns the same list.
                if (collection == null)
                {
                    collection = new List<PointBaseType>();
                    collection.Add(PointBaseType.RECHTSSEITIG);
                    collection.Add(PointBaseType.BEIDSEITIG);
                }
                return collection;
            }
        }

        /// <summary>
        /// SAMMLUNG_ENDE is listed here and also in Markers and CollectionMarkers, so a point of
        /// that type belongs to all three groups.
        /// </summary>
        private static List<PointBaseType> nocollection;
        public static IReadOnlyCollection<PointBaseType> NoCollection
        {
            get
            {
                if (nocollection == null)
                {
                    nocollection = new List<PointBaseType>();
                    nocollection.Add(PointBaseType.RÜCKWÄRTS);
                    nocollection.Add(PointBaseType.ENTLADESTELLE);
                    nocollection.Add(PointBaseType.ENTLADESTELLE_BEGINN);
                    nocollection.Add(PointBaseType.ENTLADESTELLE_ENDE);
                    nocollection.Add(PointBaseType.KREUZUNG);
                    nocollection.Add(PointBaseType.WEGPUNKT);
                    nocollection.Add(PointBaseType.EINBAHN);
                    nocollection.Add(PointBaseType.SAMMLUNG_ENDE);
                    nocollection.Add(PointBaseType.LINKSABBIEGEN);
                    nocollection.Add(PointBaseType.RECHTSABBIEGEN);
                    nocollection.Add(PointBaseType.WENDEN);
                }
                return nocollection;
            }
        }

        /// <summary>
        /// This list must hold the same five values as DumpMarkers and CollectionMarkers together,
        /// so a type added to either of those has to be added here by hand.
        /// </summary>
        private static List<PointBaseType> markers;
        public static IReadOnlyCollection<PointBaseType> Markers
        {
            get
            {
                if (markers == null)
                {
                    markers = new List<PointBaseType>();
                    markers.Add(PointBaseType.SAMMLUNG_ENDE);
                    markers.Add(PointBaseType.ENTLADESTELLE_BEGINN);
                    markers.Add(PointBaseType.ENTLADESTELLE_ENDE);
                    markers.Add(PointBaseType.RECHTSSEITIG_BEGINN);
                    markers.Add(PointBaseType.BEIDSEITIG_BEGINN);
                }
                return markers;
            }
        }

        private static List<PointBaseType> dumpMarkers;
        public static IReadOnlyCollection<PointBaseType> DumpMarkers
        {
            get
            {
                if (dumpMarkers == null)
                {
                    dumpMarkers = new List<PointBaseType>();
                    dumpMarkers.Add(PointBaseType.ENTLADESTELLE_BEGINN);
                    dumpMarkers.Add(PointBaseType.ENTLADESTELLE_ENDE);
                }
                return dumpMarkers;
            }
        }

        private static List<PointBaseType> collectionMarkers;
        public static IReadOnlyCollection<PointBaseType> CollectionMarkers
        {
            get
            {
                if (collectionMarkers == null)
                {
                    collectionMarkers = new List<PointBaseType>();
                    collectionMarkers.Add(PointBaseType.SAMMLUNG_ENDE);
                    collectionMarkers.Add(PointBaseType.RECHTSSEITIG_BEGINN);
                    collectionMarkers.Add(PointBaseType.BEIDSEITIG_BEGINN);
                }
                return collectionMarkers;
            }
        }

        /// <summary>
        /// TurnTypeExtensions.ConvertToPointBaseType returns WEGPUNKT for STRAIGHT_AHEAD, NONE and
        /// unlisted turns, so points converted from those turns fall in this group.
        /// </summary>
        private static List<PointBaseType> removables;
        public static IReadOnlyCollection<PointBaseType> Removables
        {
            get
            {
                if (removables == null)
                {
                    removables = new List<PointBaseType>();
                    removables.Add(PointBaseType.WEGPUNKT);
                    removables.Add(PointBaseType.UNBEKANNT);
                }
                return removables;
            }
        }

        /// <summary>
        /// Holds the three values that ConvertToPointBaseType returns for LEFT, RIGHT and UTURN.
        /// </summary>
        private static List<PointBaseType> turns;
        public static IReadOnlyCollection<PointBaseType> Turns
        {
            get
            {
                if (turns == null)
                {
                    turns = new List<PointBaseType>();
                    turns.Add(PointBaseType.LINKSABBIEGEN);
                    turns.Add(PointBaseType.RECHTSABBIEGEN);
                    turns.Add(PointBaseType.WENDEN);
                }
                return turns;
            }
        }

        /// <summary>
        /// Walks the sequence by index, sets Type to with on every point whose Type equals replace,
        /// and returns how many points matched. For example, types [A, B, A] with A replaced by C
        /// become [C, B, C] and the method returns 2. If replace equals with, the matches are still
        /// counted and reassigned.
        /// </summary>
        public static int ReplacePointBaseTypes<T>(IPointBaseSequence<T> points, PointBaseType replace, PointBaseType with) where T : PointBase
        {
            int count = 0;
            for (int iPoint = 0; iPoint < points.Count; iPoint++)
            {
                if (points[iPoint].Type == replace)
                {
                    points[iPoint].Type = with;
                    count++;
                }
            }
            return count;
        }
    }
}
