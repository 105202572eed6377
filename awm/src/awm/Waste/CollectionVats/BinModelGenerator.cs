/*
 * Turns table rows, each a position with a bin type and a count, into new collection points that
 * carry newly created collection vats. A row within the given distance of a point already made in
 * the same run adds its bins to that point, so merging depends on input order. The parameters
 * supply volume, type, weight and collection frequency per bin type, and each new point is
 * reverse-geocoded for an address.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.Management;
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Waste.CollectionVats
{
    /// <summary>
    /// Erzeugt ein neues Behältermodell für ein neues Abfallwirtschaftsgebiet anhand von tabellarischen Positionsdaten.
    /// </summary>
    public class BinModelGenerator
    {
        public List<CollectionPoint> Generate(List<(LatLon position, MetaTag binType, string count)> points, BinModelGenerationParameters parameters, double maxDistanceInMeters = 20)
        {
            var result = new List<CollectionPoint>();
            // This returns before validation, so a null or empty list gives an empty result even
            // when parameters is null.
            if (points == null || points.Count == 0) return result;

            // Validation runs before any point is built, so one invalid position stops the whole
            // run instead of leaving a partial model.
            Validate(points, parameters);

            // Read once, so every group name in this run carries the same day.
            var now = DateTime.Now;

            foreach (var point in points)
            {
                // Rows whose bin type has no entry in BinProperties are skipped without notice.
                if (!parameters.BinProperties.TryGetValue(point.binType, out var binProperties)) continue;

                var binCount = GetBinCount(point.count);

                // Only points made earlier in this call are searched; with the default 20 m, a row
                // within that range of an earlier point adds its bins there.
                var collectionPoint = GisExtensions.GetPointNeighbours<CollectionPoint>(point.position, result, maxDistanceInMeters).FirstOrDefault();
                var shouldAddCollectionPoint = collectionPoint is null;
                collectionPoint = collectionPoint ?? CollectionPointHelper.Create();
                if (shouldAddCollectionPoint)
                {
                    collectionPoint.Group = $"Wizard {parameters.ScenarioName} {now:dd.MM.yyyy}";
                    collectionPoint.Position = point.position;
                    collectionPoint.Type = parameters.CollectionPointType;

                    var adr = new ZalnetecGeoCodingService(100).ReverseGeoCode(collectionPoint.Position);
                    // When reverse geocoding gives no valid address, the point does not get the
                    // geocoded address.
                    if (adr.IsValid())
                    {
                        new AddressHelper().AutoCorrectWritingStyleForCulture(adr, PrisatraLibraryConfiguration.Instance.DefaultCountryCode);
                        collectionPoint.Address = adr;
                    }
                }

                // A count of 0 or less creates no bins, yet the point is still added to the
                // result.
                for (int i = 0; i < binCount; ++i)
                {
                    var vat = CollectionVatHelper.Create();
                    vat.Group = $"Wizard {parameters.ScenarioName} {point.binType.GetDescription()} {now:dd.MM.yyyy}";
                    vat.Volume = binProperties.volume;
                    vat.Type = binProperties.type;
                    vat.Fraction = parameters.Fraction;
                    // The weight factory is called once per bin, so bins from one row can get
                    // different weights.
                    vat.Weight = binProperties.weight();
                    // A per-type frequency above 0 is used; otherwise the scenario default
                    // applies, so 0 with a default of 26 gives 26.
                    CollectionVatHelper.SetCollectionsPerYear(new List<CollectionVat>() { vat }, binProperties.collectionsPerYear > 0 ? binProperties.collectionsPerYear : parameters.CollectionsPerYear);
                    vat.Movements.Add(CollectionVatHelper.Move(vat, default, collectionPoint, null));
                }

                // A reused point is already in the list, so this check keeps it from being added
                // twice.
                if (!result.Contains(collectionPoint))
                {
                    result.Add(collectionPoint);
                }
            }

            return result;
        }

        private void Validate(List<(LatLon position, MetaTag binType, string count)> points, BinModelGenerationParameters parameters)
        {
            if (parameters == null)
            {
                throw new ValidationException("Es wurden keine Parameter für die Generierung des Behältermodells übergeben.");
            }

            if (points.Any(p => !p.position.IsValid))
            {
                throw new ValidationException("Es wurde mindestens eine ungültige Position übergeben.");
            }
        }

        /// <summary>
        /// Liest die Behälteranzahl aus dem übergebenen Wert. Bei ungültigen Parametern wird 1 zurückgegeben.
        /// </summary>
        public static int GetBinCount(string metaValue)
        {
            // Text that is not a number, is empty or null, or is out of int range gives 1, so "3"
            // gives 3 and "drei" gives 1; negative numbers are returned as they are.
            if (!int.TryParse(metaValue, out var count))
            {
                return 1;
            }
            else
            {
                return count;
            }
        }
    }

    public class BinModelGenerationParameters
    {
        public Dictionary<MetaTag, (int volume, BinType type, int collectionsPerYear, Func<double> weight)> BinProperties { get; set; } = new Dictionary<MetaTag, (int volume, BinType type, int collectionsPerYear, Func<double> weight)>();
        public Fraction Fraction { get; set; }
        public int CollectionsPerYear { get; set; }
        public CollectionPointType CollectionPointType { get; set; }
        public string ScenarioName { get; set; }
    }
}
