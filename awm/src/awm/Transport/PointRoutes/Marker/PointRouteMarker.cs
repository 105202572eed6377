/*
 * Places collection-area markers into a point route. CalculateMarkers first strips old markers
 * with the inherited ClearMarkers, then walks the route and wraps each run of RECHTSSEITIG or
 * BEIDSEITIG points in a begin marker and a SAMMLUNG_ENDE marker. A run is split when the measured
 * distance from its latest point reaches the minimum connection length or when the side type
 * changes. Each marker is a clone of a route point, and Interpolate sets its position from that
 * point and a neighbour.
 */
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.Markers;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.PointRoutes.Marker
{
    public class PointRouteMarker : MarkerBase<PointRoutePoint>
    {
        public PointRouteMarker()
        {
            // ClearMarkers treats exactly these types as markers: it retypes such points to
            // WEGPUNKT and removes those without a comment.
            MarkerTypes = new List<PointBaseType>()
            {
                PointBaseType.SAMMLUNG_ENDE,
                PointBaseType.RECHTSSEITIG_BEGINN,
                PointBaseType.BEIDSEITIG_BEGINN
            };
        }

        protected override PointRoutePoint Clone(PointRoutePoint input)
        {
            // Erzeug explizit eine Kopie des Eingabestops. Dabei werden Kommentar und Popup-Status auf Standard-Werte gesetzt.
            return new PointRoutePoint(input)
            {
                Comment = "",
                IsPopup = false
            };
        }

        /// <summary>
        /// Berechnet die Sammel-Beginn- und -Ende-Punkte direkt basierend auf den bereits vorhandenen Punkten.
        /// </summary>
        /// <param name="route">Die Tour, welche die Grundlage der Berechnung bildet.</param>

        public void CalculateMarkers(PointRoute route, int minimumConnectionLength)
        {
            // Clearing first keeps old markers from being doubled; kept ones are now WEGPUNKT and
            // the marker pass skips them.
            ClearMarkers(route);

            SetCollectionMarkers(route, minimumConnectionLength);
        }

        protected override void SetCollectionMarkers(IPointBaseSequence<PointRoutePoint> sequence, int minimumConnectionLength)
        {
            // Index of the latest point in the open run, or -1 before the first run starts.
            var lastBegin = -1;

            var i = 0;
            bool areaIsOpen = false;
            for (; i < sequence.Count; i++)
            {
                bool insertEnd = false;
                bool insertStartStop = false;
                // Only these two types start or extend a run; other points in between are passed
                // over without closing it.
                if (sequence[i].Type == PointBaseType.RECHTSSEITIG || sequence[i].Type == PointBaseType.BEIDSEITIG)
                {
                    if (lastBegin == -1)
                    {
                        insertStartStop = true;
                    }
                    else
                    {
                        // The comparison is at-or-above, so with a minimum of 50, a measured 50 m
                        // already closes the run.
                        var distanceTooBig = sequence.GetRange(lastBegin, i).ToList().Distance(DistanceUnit.METERS, false) >= minimumConnectionLength;
                        var sideTypeChanged = !HaveSameSideType(sequence[lastBegin], sequence[i]);

                        if (distanceTooBig || sideTypeChanged)
                        {
                            insertEnd = true;
                            insertStartStop = true;
                        }
                        else
                        {
                            // The run continues, so the next distance is measured from this point.
                            lastBegin = i;
                        }
                    }


                    if (insertEnd)
                    {
                        // insert end marker
                        var endMarker = Clone(sequence[lastBegin]);
                        endMarker = Interpolate(sequence, lastBegin, 1, 0.2, endMarker);
                        endMarker.CollectionPoints.Clear();
                        endMarker.Type = PointBaseType.SAMMLUNG_ENDE;
                        // lastBegin is below i, so this insert moves the current point one place
                        // right; the i++ below keeps i on it.
                        sequence.Insert(lastBegin + 1, endMarker);

                        i++;

                        areaIsOpen = false;
                    }

                    if (insertStartStop)
                    {
                        //insert Start marker
                        var beginMarker = Clone(sequence[i]);
                        // The begin marker uses value 0.8 between the previous point and the
                        // current one, and it goes in front of the current point. The i++ returns
                        // to the current point, which becomes lastBegin.
                        beginMarker = Interpolate(sequence, i, -1, 0.8, beginMarker);
                        beginMarker.CollectionPoints.Clear();
                        beginMarker.Type = this.GetBeginType(sequence[i].Type);
                        sequence.Insert(i, beginMarker);

                        i++;

                        lastBegin = i;
                        areaIsOpen = true;
                    }
                }

            }

            // A run still open at the end gets its SAMMLUNG_ENDE here; if lastBegin is the route's
            // last point, Interpolate has no successor and uses that point's own position.
            if (areaIsOpen)
            {
                var finalEndMarker = Clone(sequence[lastBegin]);
                finalEndMarker = Interpolate(sequence, lastBegin, 1, 0.2, finalEndMarker);
                finalEndMarker.CollectionPoints.Clear();
                finalEndMarker.Type = PointBaseType.SAMMLUNG_ENDE;
                sequence.Insert(lastBegin + 1, finalEndMarker);
            }
        }

        /// <summary>
        /// When index+shift is out of range, prp copies the position and altitude of
        /// sequence[index]. Otherwise the pair goes to PointObjectHelper in route order, the
        /// earlier point first.
        /// </summary>
        private PointRoutePoint Interpolate(IPointBaseSequence<PointRoutePoint> sequence, int index, int shift, double interpolationValue, PointRoutePoint prp)
        {
            if (index < 0)
            {
                throw new System.Exception("Ein ungültiger Wegpunkt kann nicht mit seinem Nachbarn interpoliert werden");
            }

            if (index + shift < 0 || index + shift >= sequence.Count)
            {
                prp.Position = sequence[index].Position;
                prp.Altitude = sequence[index].Altitude;
            }
            else if (shift < 0)
            {
                prp = PointObjectHelper.Interpolate(sequence[index + shift], sequence[index], interpolationValue, prp);
            }
            else
            {
                prp = PointObjectHelper.Interpolate(sequence[index], sequence[index + shift], interpolationValue, prp);
            }

            return prp;
        }

        private PointBaseType GetBeginType(PointBaseType type)
        {
            switch (type)
            {
                case PointBaseType.RECHTSSEITIG:
                    return PointBaseType.RECHTSSEITIG_BEGINN;
                case PointBaseType.BEIDSEITIG:
                    return PointBaseType.BEIDSEITIG_BEGINN;
                default:
                    throw new System.Exception("Ungültiger Wegpunkttyp um einen Beginnpunkt zu generieren");
            }
        }

        /// <summary>
        /// Both BEIDSEITIG or both RECHTSSEITIG counts as the same side; IsBothsides throws for any
        /// other type.
        /// </summary>
        private bool HaveSameSideType(PointBase a, PointBase b)
        {
            bool aBothSides = IsBothsides(a.Type);
            
            bool bBothSides = IsBothsides(b.Type);
            return aBothSides == bBothSides;
        }

        private bool IsBothsides(PointBaseType type)
        {
            if (type == PointBaseType.BEIDSEITIG)
            {
                return true;
            }
            else if(type == PointBaseType.RECHTSSEITIG)
            {
                return false;
            }
            else
            {
                throw new System.Exception("Der Wegpunkttyp kann nicht in rechts- oder beidseitig kategorisiert werden");
            }
        }
    }
}
