/*
 * Gathers one hit of the collection-event search into a single row: the vehicle and its tour, plus
 * either a tracking waypoint from a past day or a history record from today's positions. The
 * derived getters each check Waypoint first, fall back to Record, and otherwise return a fixed
 * default, so a result without either still displays.
 */
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Trackings;
using System;
using Zennetia.SyraLor;

namespace zalnetec.awm.Vehicles
{
    /// <summary>
    /// Treffer der Suche nach Leerungen (aus Tracking oder aktueller Positionshistorie)
    /// </summary>
    public class VehicleCollectionEventSearchResult
    {
        public Vehicle Vehicle { get; set; }

        public TrackingWaypoint Waypoint { get; set; }

        public VehicleHistoryRecord Record { get; set; }

        public Tour Tour { get; set; }

        public DateTime Time
        {
            get
            {
                // When the search fills Waypoint it leaves Record unset, and the reverse, so only
                // one source supplies each value.
                if (Waypoint != null)
                {
                    return Waypoint.Time;
                }

                if (Record != null)
                {
                    return Record.Time;
                }

                // With neither source set, the time is DateTime.MinValue.
                return DateTime.MinValue;
            }
        }

        public bool IsCollectionPoint
        {
            get
            {
                if (Waypoint != null)
                {
                    return Waypoint.IsCollectionPoint;
                }

                // Without a waypoint, the result counts as a collection point only when a record
                // exists and is marked as one.
                return Record != null && Record.IsCollectionPoint;
            }
        }

        public LatLon Position
        {
            get
            {
                if (Waypoint != null)
                {
                    return Waypoint.Position;
                }

                if (Record != null)
                {
                    return Record.Position;
                }

                return LatLon.Empty;
            }
        }

        public string Comment
        {
            get
            {
                if (Waypoint != null)
                {
                    return Waypoint.Comment;
                }

                if (Record != null)
                {
                    return Record.Comment;
                }

                return String.Empty;
            }
        }

        public PointBaseType Type
        {
            get
            {
                if (Waypoint != null)
                {
                    return Waypoint.Type;
                }

                if (Record != null)
                {
                    return Record.Type;
                }

                // With neither source set, the type falls back to a plain waypoint.
                return PointBaseType.WEGPUNKT;
            }
        }
    }
}
