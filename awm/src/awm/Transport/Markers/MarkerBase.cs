using System;
using System.Collections.Generic;
using System.Linq;
using zalnetec.awm.Gis;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.Markers
{
    /// <summary>
    /// Shared marker logic for point sequences. Subclasses supply MarkerTypes and how a point is
    /// copied into a marker.
    /// </summary>
    public abstract class MarkerBase<T> where T : PointBase
    {
        public IEnumerable<PointBaseType> MarkerTypes { get; protected set; }

        protected abstract T Clone(T input);

        /// <summary>
        /// Entfernt alle Wegpunkte mit Typen, auf die sich die Markers aus PointBaseTypes beziehen.
        /// </summary>
        /// 
        /// <param name="sequence">Die Tour, welche als Grundlage dienen soll.</param>
        public void ClearMarkers(IPointBaseSequence<T> sequence)
        {
            // Iterates over a snapshot, because removing from the sequence while enumerating it
            // would invalidate the enumeration.
            var tempCopy = new List<T>(sequence);

            using (var enumerator = tempCopy.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var element = enumerator.Current;

                    if (MarkerTypes.Contains(element.Type))
                    {
                        // Marker-Typen bestehen nie ohne anderen Typ
                        element.Type = PointBaseType.WEGPUNKT;

                        // Entferne Punkt nur wenn er nicht extra eine Info erhalten hat
                        if (!element.HasComment)
                        {
                            sequence.Remove(element);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Berechnet in einer übergebenen Tour die Sammel-Anfang/-Ende Markierungen.
        /// </summary>
        /// 
        /// <param name="sequence">Die Tour, welche die Grundlage der Berechnung bildet.</param>
        protected virtual void SetCollectionMarkers(IPointBaseSequence<T> sequence, int minimumConnectionLength)
        {
            // markerIndex is the last collection point of the open area, or -1 when none is open.
            // During a pause, collection points are ignored until PAUSE_ENDE.
            int markerIndex = -1;
            bool pauseWasActive = false;
            for (int i = 0; i < sequence.Count; i++)
            {
                if (sequence[i].Type == PointBaseType.PAUSE_ENDE && pauseWasActive)
                {
                    pauseWasActive = false; // bei Pause-ende wird markerIndex immer auf -1 gesetzt => zusätzlich noch deaktivierung benötigt
                }

                if (!pauseWasActive)
                {
                    if (PointBaseTypes.Collection.Contains(sequence[i].Type)) // points where collection took place
                    {
                        // no Collection Marker yet set
                        if (markerIndex == -1)
                        {
                            markerIndex = i;

                            var beginMarker = Clone(sequence[markerIndex]);
                            beginMarker.Type = PointBaseType.BEIDSEITIG_BEGINN;
                            // Inserting at markerIndex shifts the collection point to i + 1. The
                            // loop's next step then lands on it again, but markerIndex != -1 sends
                            // it to the distance or else branch.
                            sequence.Insert(markerIndex, beginMarker);
                        }
                        // Marker vorhanden aber Strecke zu lang
                        else if (markerIndex > -1 && sequence.GetRange(markerIndex, i).ToList().Distance(DistanceUnit.METERS, false) > minimumConnectionLength)
                        {
                            // Close last Collection with End-CollectionMarker
                            var endMarker = Clone(sequence[markerIndex]);
                            endMarker.Type = PointBaseType.SAMMLUNG_ENDE;
                            // Inserting the end marker before i shifts the current point by one,
                            // which the following i++ compensates.
                            sequence.Insert(markerIndex + 1, endMarker);

                            i++;

                            // New Area-Begin
                            markerIndex = i;

                            var beginMarker = Clone(sequence[markerIndex]);
                            beginMarker.Type = PointBaseType.BEIDSEITIG_BEGINN;
                            sequence.Insert(markerIndex, beginMarker);
                        }
                        else
                        {
                            markerIndex = i;
                        }
                    }
                    else if (sequence[i].Type == PointBaseType.ENTLADESTELLE_BEGINN && markerIndex > -1)
                    {
                        // An unloading stop closes the current collection area after its last
                        // collection point.
                        var endMarker = Clone(sequence[markerIndex]);
                        endMarker.Type = PointBaseType.SAMMLUNG_ENDE;
                        sequence.Insert(markerIndex + 1, endMarker);

                        markerIndex = -1;
                    }
                    else if (sequence[i].Type == PointBaseType.PAUSE_BEGINN && markerIndex > -1)
                    {
                        var endMarker = Clone(sequence[markerIndex]);
                        endMarker.Type = PointBaseType.SAMMLUNG_ENDE;
                        sequence.Insert(markerIndex + 1, endMarker);

                        markerIndex = -1;
                        pauseWasActive = true;
                    }
                }
            }

            // landet die Sammlung exakt am Ende der Tour, so kann nach der Schleife der
            // Marker nicht mehr gesetzt werden. Aus diesem Grund wird er hier berücksichtigt.
            if (markerIndex != -1)
            {
                var endMarker = Clone(sequence[markerIndex]);
                endMarker.Type = PointBaseType.SAMMLUNG_ENDE;
                sequence.Insert(markerIndex + 1, endMarker);
            }
        }

        /// <summary>
        /// Prüft alle Wegpunkte in einem Array auf gesetzte MarkerTypes.
        /// </summary>
        /// 
        /// <param name="sequence">Die Wegpunkte, die auf Markierungen durchsucht werden.</param>
        /// 
        /// <returns>Gibt zurück, ob in sequence Punkte mit MarkerTypes gesetzt sind.</returns>
        public bool AreAnyMarkersSet(IPointBaseSequence<T> sequence)
        {
            // Uses PointBaseTypes.Markers rather than this instance's MarkerTypes.
            return sequence.WithPointBaseTypes(PointBaseTypes.Markers).Count > 0;
        }

        /// <summary>
        /// Validiert die derzeitig gesetzten Sammelmarker bzw. Verschachtelungen sind nicht erlaubt.
        /// Die bereits gesetzten (paarweisen) Marker müssen sonst entfernt, korrigiert werden.
        /// </summary>
        /// <param name="sequence">Diese Liste wird validiert.</param>
        public void ValidateMarkers(IPointBaseSequence<T> sequence)
        {
            // Unloading zones are checked before collection areas, so unloading errors are
            // reported first.
            ValidateDumpAreaMarkers(sequence);
            ValidateCollectionAreaMarkers(sequence);
        }

        /// <summary>
        /// überprüft und validiert die markierten Sammelgebiete
        /// </summary>
        /// <param name="sequence">Diese Liste wird validiert.</param>
        private void ValidateCollectionAreaMarkers(IPointBaseSequence<T> sequence)
        {
            int counterBegin = 0;
            int counterEnd = 0;
            bool isOpen = false;

            foreach (var point in sequence)
            {
                if (point.Type == PointBaseType.BEIDSEITIG_BEGINN || point.Type == PointBaseType.RECHTSSEITIG_BEGINN)
                {
                    counterBegin += 1;

                    // Areas must alternate strictly: begin, end, begin, and so on. A second begin
                    // or an end without a begin throws at once.
                    if (isOpen)
                    {
                        throw new MarkerException("Verschachtelungen von Sammelgebieten sind nicht erlaubt.");
                    }
                    else
                    {
                        isOpen = true;
                    }
                }
                else if (point.Type == PointBaseType.SAMMLUNG_ENDE)
                {
                    counterEnd += 1;

                    if (!isOpen)
                    {
                        throw new MarkerException("Ein Sammelgebiet muss geöffnet werden, bevor es geschlossen wird.");
                    }
                    
                    isOpen = false;
                }
            }

            // Only a missing final end can still exist here, because every other imbalance has
            // already thrown inside the loop.
            if (counterBegin > counterEnd)
            {
                throw new MarkerException("Es wurden nicht alle Sammelgebiete abgeschlossen.");
            }
        }

        /// <summary>
        /// überprüft und validiert die markierten Entladezonen
        /// </summary>
        /// <param name="tracking">Die Tour, welche auf Verschachtelungen getestet werden soll.</param>
        /// <exception cref="MarkerException"/>
        private void ValidateDumpAreaMarkers(IPointBaseSequence<T> tracking)
        {
            int counterBegin = 0;
            int counterEnd = 0;
            bool isOpen = false;

            foreach (var point in tracking)
            {
                if (point.Type == PointBaseType.ENTLADESTELLE_BEGINN)
                {
                    counterBegin += 1;

                    if (isOpen)
                    {
                        throw new MarkerException("Verschachtelungen von Entladezonen sind nicht erlaubt.");
                    }
                    
                    isOpen = true;
                }
                else if (point.Type == PointBaseType.ENTLADESTELLE_ENDE)
                {
                    counterEnd += 1;

                    if (!isOpen)
                    {
                        throw new MarkerException("Eine Entladezone muss geöffnet werden bevor sie geschlossen wird.");
                    }
                    
                    isOpen = false;
                }
                else if (point.Type == PointBaseType.ENTLADESTELLE && !isOpen)
                {
                    throw new MarkerException("Es existiert eine Entladestelle die nicht innerhalb einer Entladezone liegt.");
                }
            }

            if (counterBegin > counterEnd)
            {
                throw new MarkerException("Es wurden nicht alle Entladezonen geschlossen.");
            }
        }
    }


    public class MarkerException : Exception
    {
        public MarkerException(string message) : base(message)
        {
        }
    }
}
