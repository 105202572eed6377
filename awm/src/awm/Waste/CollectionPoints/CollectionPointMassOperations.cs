using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Collections;
using Zalnetec.Library.Extensions;

using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Regions;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using zalnetec.awm.Planning.Tours;


namespace zalnetec.awm.Waste.CollectionPoints
{
	/// <summary>
	/// Enthält Funktionen, um Massenoperationen auf Sammelstellen durchzuführen
	/// </summary>
	public class CollectionPointMassOperations
	{
		/// <summary>
		/// Eigenschaften einer Sammelstelle, die verändert werden können
		/// </summary>
		public enum Properties
		{
			[Description("Einwohner")]
			Inhabitants,
			[Description("Einwohner Nebenwohnsitz")]
			Inhabitants2,
			[Description("Typ")]
			Type,
			[Description("Servicezeit")]
			ServiceTime,
			[Description("Abfallmenge 1")]
			Weight1,
			[Description("Abfallmenge 2")]
			Weight2,
			[Description("Abfallmenge 3")]
			Weight3,
			[Description("Behältervolumen")]
			VatVolume,
			[Description("Gruppe")]
			Group,
			[Description("Zone")]
			Zone,
			[Description("Koordinate")]
			Position,
			[Description("Radius")]
			Radius,
			[Description("Besitzer")]
			OwnerName,
			[Description("Servicegrad")]
			Service,
			[Description("Wochenparität")]
			WeekParity
		}



		/// <summary>
		/// Eigenschaft zum Filtern nach dem Abholort befindet sich in Region
		/// </summary>
		public static readonly Func<CollectionPoint, GeographicRegion, bool> IsInRegionFilter = (p, r) => r.Contains(p.Position);



		/// <summary>
		/// Eigenschaft zum Filtern nach dem Abholort befindet sich nicht in der Region
		/// </summary>
		public static readonly Func<CollectionPoint, GeographicRegion, bool> IsNotInRegionFilter = (p, r) => r.Contains(p.Position) == false;




		/// <summary>
		/// Setzt die gewählte Eigenschaft der angegebenen Abholorte
		/// </summary>
		/// <param name="items">Liste mit Abholorte</param>
		/// <param name="setProperty">Die zu ändernde Eigenschaft</param>
		/// <param name="value">Der einzusetzende Wert</param>
		/// <returns>Anzahl der geänderten Werte</returns>
		public int SetProperty<V>(IEnumerable<CollectionPoint> items, Properties setProperty, V value)
		{
			int counter = 0;
			var propertyInfo = typeof(CollectionPoint).GetProperty(setProperty.ToString());
			foreach (CollectionPoint item in items)
			{
				propertyInfo.SetValue(item, value, null);
				counter++;
			}
			return counter;
		}


		/// <summary>
		/// Setzt die Touren.
		/// </summary>
		public int SetTours(IReadOnlyCollection<CollectionPoint> points, List<Tour> tours)
		{
			foreach (CollectionPoint collectionPoint in points)
			{
				foreach (Tour tour in collectionPoint.TourList)
				{
					if (!tours.Contains(tour))
					{
						// Removing from TourList while it is being enumerated may throw, depending
						// on what TourList returns.
						collectionPoint.RemoveTour(tour);
					}
					else
					{
						collectionPoint.AddTour(tour);
					}
				}
				foreach (Tour tour in tours)
				{
					collectionPoint.AddTour(tour);
				}
			}

			return points.Count;
		}


		/// <summary>
		/// Setzt den Namen der angegebenen Abholorte
		/// </summary>
		/// <param name="candidates">Liste mit Abholorte</param>
		/// <param name="sourcePropertyName">Der Name der Eigenschaft, die als Quelle verwendet wird</param>
		/// <returns>Anzahl der geänderten Werte</returns>
		public int SetName(IEnumerable<CollectionPoint> candidates, string sourcePropertyName)
		{
			int counter = 0;

			foreach (CollectionPoint collectionPoint in candidates)
			{
				// Only "Kommentar" and "Adresse" are recognised; any other name leaves the points
				// unchanged and uncounted.
				switch (sourcePropertyName)
				{
					case "Kommentar":
						collectionPoint.Name = collectionPoint.Comment;
						counter++;
						break;
					case "Adresse":
						collectionPoint.Name = collectionPoint.Address.ToString();
						counter++;
						break;
				}
			}

			return counter;
		}


		/// <summary>
		/// First holds how many points passed both filters, Second the sum of the chosen property;
		/// a null filter lets every point pass.
		/// </summary>
		public ValuePair<int, double> Count(IEnumerable<CollectionPoint> candidates, Func<CollectionPoint, Fraction, bool> fractionFilter, Fraction filterFraction, Func<CollectionPoint, GeographicRegion, bool> regionFilter, GeographicRegion filterRegion, Properties countProperty)
		{
			ValuePair<int, double> pair = new ValuePair<int, double> { First = 0, Second = 0 };

			if (countProperty == Properties.VatVolume)
			{
				pair = CountVatVolume(candidates, fractionFilter, filterFraction, regionFilter, filterRegion);
			}
			else
			{
				PropertyInfo selectedProperty = typeof(CollectionPoint).GetProperty(countProperty.ToString());

				foreach (CollectionPoint point in candidates)
				{
					bool pass = true;

					if (fractionFilter != null)
						pass = fractionFilter(point, filterFraction);

					// The region filter runs only if the fraction filter passed.
					if (regionFilter != null && pass == true)
						pass = regionFilter(point, filterRegion);

					if (pass == true)
					{
						object value = selectedProperty.GetValue(point, null);
						// Non-numeric properties only add to the count, e.g. two passing points
						// with Type give (2, 0).
						if (value is double || value is int)
						{
							pair.Second += Convert.ToDouble(value);
						}
						pair.First += 1;
					}
				}
			}

			return pair;
		}


		/// <summary>
		/// Removes all tours from every point and returns how many points were handled.
		/// </summary>
		public int ResetTours(IReadOnlyCollection<CollectionPoint> collectionPoints)
		{
			collectionPoints.ForEach(x => x.ClearTours());
			return collectionPoints.Count;
		}

		/// <summary>
		/// Berechnet den Gesamtbehältervolumen einer Gruppe von Sammelstellen
		/// </summary>
		/// <param name="candidates">Die Gruppe von Sammelstellen</param>
		/// <param name="fractionFilter">Der Fraktionsfilter, der angewendet werden soll</param>
		/// <param name="filterFraction">Die Fraktion, die verwendet werden soll</param>
		/// <param name="regionFilter">Der Regionenfilter, der angewendet werden soll</param>
		/// <param name="filterRegion">Die Region, die verwendet werden soll</param>
		/// <returns>Summe des Behältervolumens</returns>
		public ValuePair<int, double> CountVatVolume(IEnumerable<CollectionPoint> candidates, Func<CollectionPoint, Fraction, bool> fractionFilter, Fraction filterFraction, Func<CollectionPoint, GeographicRegion, bool> regionFilter, GeographicRegion filterRegion)
		{
			ValuePair<int, double> pair = new ValuePair<int, double> { First = 0, Second = 0 };

			foreach (CollectionPoint point in candidates)
			{
				bool pass = true;

				if (fractionFilter != null)
					pass = fractionFilter(point, filterFraction);

				if (regionFilter != null && pass == true)
					pass = regionFilter(point, filterRegion);

				if (pass == true)
				{
					pair.First += 1;
					pair.Second += point.TotalVatVolume;
				}
			}

			return pair;
		}


		/// <summary>
		/// Skaliert den gewählten Wert
		/// </summary>
		/// <param name="collectionPoints">Die Abholorte, die bearbeitet werden sollen</param>
		/// <param name="property">Die zu skalierende Eigenschaft</param>
		/// <param name="scaleFactor">Der Skalierungsfaktor</param>
		/// <returns>Anzahl der geänderten Einträge</returns>
		public int Scale(IEnumerable<CollectionPoint> collectionPoints, Properties property, double scaleFactor)
		{
			// Zero or negative factors are rejected so values keep their sign and never become
			// zero.
			if (scaleFactor <= 0)
				throw new ArgumentOutOfRangeException("Der Skalierungsfaktor muss größer als 0 sein!");

			int counter = 0;
			var sourceProperty = typeof(CollectionPoint).GetProperty(property.ToString());

			foreach (CollectionPoint collectionPoint in collectionPoints)
			{
				double value = (double)sourceProperty.GetValue(collectionPoint, null);
				value *= scaleFactor;
				sourceProperty.SetValue(collectionPoint, value, null);
				counter++;
			}

			return counter;
		}
	}
}
