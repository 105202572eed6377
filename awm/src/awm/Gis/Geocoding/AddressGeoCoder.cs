using zalnetec.awm.Geographic.Addresses;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using System.Threading;
using zalnetec.awm.Gis.Geocoding.Services;
using zalnetec.awm.Syralor;

namespace zalnetec.awm.Gis.Geocoding
{
    /// <summary>
    /// Stellt die Funktionalität zur Verfügung, die Positionskoordinaten einer Liste von Adressen zu berechnen.
    /// </summary>
    public class AddressGeoCoder : UseCase
    {
        /// <summary>
        /// Incremented with ++ from the item action; this is only correct while items are processed
        /// one at a time, as the loop below does.
        /// </summary>
        private int successfullyResolvedCount = 0;
        /// <summary>
        /// Replaced at the start of every run so results from an earlier run are not counted again.
        /// </summary>
        private ConcurrentBag<AddressLocation> unresolved = new ConcurrentBag<AddressLocation>();

        /// <summary>
        /// Initialisiert einen neuen Geocoder mit einer leeren Liste der Adressen.
        /// </summary>
        public AddressGeoCoder()
            : base("Adressen geocodieren", false)
        {
            Items = new List<AddressLocation>();
            UpdateName = false;
        }

        /// <summary>
        /// Liefert/setzt die Liste der zu verarbeitenden Adressinformationen.
        /// </summary>
        public IList<AddressLocation> Items { get; set; }

        /// <summary>
        /// Gewinnt eine aufgezählte Liste aller nicht aufgelösten Adressinformationen.
        /// </summary>
        public IEnumerable<AddressLocation> Unresolved => unresolved;

        /// <summary>
        /// Gewinnt die Adressen, bei den die Position aufgelöst wurde.
        /// </summary>
        public int SuccessfullyResolvedCount => successfullyResolvedCount;

        /// <summary>
        /// Gibt die Richtung der Umwandlung an.
        /// </summary>
        public GeoCodingDirection Direction { get; set; }

        /// <summary>
        /// Gibt die Anzahl der Grad an, um welche die Position verschoben werden soll, wenn eine passende Position zur Postion für die Adresse gefunden wurde.
        /// </summary>
        public double ShiftDegrees { get; set; }

        /// <summary>
        /// Gibt die Entfernung in Metern, an, um welche die Position verschoben werden soll, wenn eine passende Position zur Postion für die Adresse gefunden wurde.
        /// </summary>
        public double ShiftDistance { get; set; }

        /// <summary>
        /// Ein boolscher Wert, der angibt, ob bei der Berechnung der Adresse der Name aktualisiert werden soll.
        /// </summary>
        public bool UpdateName { get; set; }
        /// <summary>
        /// Gibt an, ob die Verarbeitung beim erreichen des Limits des Geodaten-Dienstanbieters schon beendet sein soll
        /// </summary>
        public bool CancelOnLimitExceeded { get; set; }

        /// <summary>
        /// Gibt an ob nur die Einträge bearbeitet werden sollen, 
        /// bei denen noch keine Adress- oder Positionsinformation vorhanden ist.
        /// </summary>
        public bool OnlyProcessEmptyItems { get; set; }

        /// <summary>
        /// Gibt an, ob die Adresse vollständig sein muß, um eine Positionsberechnung vorzunehmen.
        /// </summary>
        public bool AddressMustBeComplete { get; set; }

        /// <summary>
        /// Liefert einen Fehler, wenn Address- oder Positionsinformationen fehlen.
        /// </summary>
        public bool FailOnMissingInputValues { get; set; }

        /// <summary>
        /// Liefert ein Wert, der angibt, wie viele Millisekunden gewartet werden sollen, bis die nächste Anfrage anfordert werden soll.
        /// Dies dient als Throttling für Onlinedienste.
        /// </summary>
        public int SleepInMilliseconds { get; set; }

        /// <summary>
        /// Führt Vorabprüfungen auf die eingabeparameter aus.
        /// </summary>
        public override void Validate()
        {
            if (Items == null) throw new ValidationException("Die Liste der Adressen ist nicht gesetzt.");

            // Missing inputs are only counted here; unless FailOnMissingInputValues is set, such
            // items pass validation and end up in Unresolved.
            switch (Direction)
            {
                case GeoCodingDirection.Adressberechnung:
                    int notValidCoordinatesCount = Items.Count(al => !al.Position.IsReallyValid());
                    if (notValidCoordinatesCount > 0 && FailOnMissingInputValues) 
                    {
                        throw new ValidationException($"{notValidCoordinatesCount} Einträge enthalten keine gültige Position und können nicht geokodiert werden!");
                    }
                    break;
                case GeoCodingDirection.Positionsberechnung:
                    // Country.Unknown counts as missing, just like an empty string field.
                    int notFilledAddressCount = Items.Count(al => string.IsNullOrEmpty(al.Address.Street) || string.IsNullOrEmpty(al.Address.Housenumber) || string.IsNullOrEmpty(al.Address.Zipcode) || string.IsNullOrEmpty(al.Address.City) || al.Address.Country == Country.Unknown);
                    if (notFilledAddressCount > 0 && FailOnMissingInputValues)
                    {
                        // A single incomplete entry gets a message phrased for one address.
                        if (notFilledAddressCount == 1)
                        {
                            throw new ValidationException("Die Adresse ist nicht vollständig. Die GPS-Koordinate kann daher nicht ermittelt werden!");
                        } else
                        {
                            throw new ValidationException($"{notFilledAddressCount} Einträge enthalten keine vollständigen Adressinformationen und können nicht reverse-geokodiert werden!");
                        }
                    }
                    break;
                default:
                    throw new ValidationException("Die Geokodierungsart '" + Direction.ToString() + "' wird nicht unterstützt!");
            }
        }

        /// <summary>
        /// Wandelt die Adressen oder die Positionen abhängig der Parameter um.
        /// </summary>
        protected override void Implementation()
        {
            AbstractGeoCodingService engine;

            try
            {
                // Reset before the run; successfullyResolvedCount is not reset, so it accumulates
                // across runs on the same instance.
                unresolved = new ConcurrentBag<AddressLocation>();

                engine = new ZalnetecGeoCodingService(100);

                engine.CancelOnLimitExceeded = CancelOnLimitExceeded;


                Action<AddressLocation> action = null;
                switch (Direction)
                {
                    //Suche für gegebene Position die nächstgelegene Adresse (reverseGeocode)
                    case GeoCodingDirection.Adressberechnung:

                        action = (item) =>
                        {
                            // Items with an invalid position are skipped silently: neither
                            // resolved nor added to Unresolved.
                            if (item.Position.IsValid)
                            {
                                // With OnlyProcessEmptyItems, an item is redone only if any of
                                // street, number, city or zip is missing.
                                if ((OnlyProcessEmptyItems && (string.IsNullOrEmpty(item.Address.Street) || string.IsNullOrEmpty(item.Address.Housenumber) ||
                                      string.IsNullOrEmpty(item.Address.City) || string.IsNullOrEmpty(item.Address.Zipcode))) ||
                                      !OnlyProcessEmptyItems)
                                {
                                    if (!item.Position.IsReallyValid())
                                    {
                                        unresolved.Add(item);
                                        return;
                                    }


                                    // Throttles requests to the online service; 0 means no delay.
                                    Thread.Sleep(SleepInMilliseconds);
                                    AddressInformation resolvedAddress = engine.ReverseGeoCode(item.Position);
                                    if (!resolvedAddress.IsValid())
                                    {
                                        unresolved.Add(item);
                                        return;
                                    }
                                    successfullyResolvedCount++;
                                    item.Address = resolvedAddress;

                                    if (UpdateName)
                                    {
                                        item.Name = item.Address.ToString();
                                    }
                                }
                            }
                        }; break;

                    //Suche für gegebene Adresse, die Position
                    case GeoCodingDirection.Positionsberechnung:
                        action = (item) =>
                        {
                            // A latitude or longitude of exactly 0 is treated as "no position
                            // yet", so points on the equator or prime meridian are reprocessed.
                            if ((OnlyProcessEmptyItems && (!item.Position.IsValid || item.Position.Lat == 0 || item.Position.Lon == 0)) ||
                                !OnlyProcessEmptyItems)
                            {
                                if (AddressMustBeComplete && !item.Address.IsValid()) unresolved.Add(item);
                                else
                                {
                                    Thread.Sleep(SleepInMilliseconds);
                                    Zennetia.SyraLor.LatLon p = engine.GeoCode(item.Address);
                                    // (0, 0) is treated as a failed lookup, as is an invalid
                                    // result.
                                    if (!p.IsValid || (p.Lat == 0 && p.Lon == 0))
                                    {
                                        unresolved.Add(item);
                                    }
                                    else
                                    {
                                        // The found point is moved by ShiftDistance metres in
                                        // direction ShiftDegrees; with a distance of 0 the
                                        // position stays unchanged.
                                        item.Position = MathUtil.MoveAhead(p, ShiftDegrees, ShiftDistance, DistanceUnit.Meters);
                                        successfullyResolvedCount++;
                                    }
                                }

                            }

                        }; break;


                }

                // Progress is reported after each item with the zero-based index, so the last
                // report is Count-1 of Count.
                for (int l = 0; l < Items.Count; l++)
                {
                    action(Items[l]);
                    OnProgressChanged(l, Items.Count);
                }

                if (unresolved.Count > 0)
                {
                    // Success count is derived as Items minus unresolved, so silently skipped
                    // items count as successful here.
                    OnFinished("{0} von {1} Adressen wurden erfolgreich verarbeitet.", Items.Count - unresolved.Count, Items.Count);
                }
                else
                {
                    OnFinished("Alle Adressen wurden erfolgreich verarbeitet!");
                }
            }
            
            catch (Exception ex)
            {
                OnAborted(ex);
            }

        }
    }

    /// <summary>
    /// Diese Exception wird geworfen, wenn die erlaubte Anzahl der Geocodierungs-Anfragen überschritten wurden.
    /// </summary>
    public class GeocodingQueryLimitExceededException : Exception
    {
        public GeocodingQueryLimitExceededException() : base() { }
    }
}
