/*
 * Builds collection points by geocoding every house number on the streets of chosen cities inside
 * Region. Implementation fills Cities from city polygons when none are given, then walks the
 * drill-down geocoder's regions under County. For each region whose name is in Cities, it geocodes
 * the street names found in its bounding boxes and expands each address range into single house
 * numbers. It keeps only locations inside Region, deduplicated by address text and by location. It
 * then writes them as semicolon records, sorts them and parses them back into CollectionPoint
 * objects. Validate must succeed first, since Region, Country and County are all used without null
 * checks.
 */
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Controllers;

using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Geographic.Addresses;

using Zennetia.SyraLor;
using System;
using System.Linq;
using System.Collections.Generic;

namespace zalnetec.awm.Waste.CollectionPoints
{
	public class CollectionPointGenerator : UseCase
	{
		/// <summary>
		/// Liste der erzeugten Sammelstellen
		/// </summary>
		private List<CollectionPoint> collectionPoints = new List<CollectionPoint>();

		/// <summary>
		/// Konstruktor
		/// </summary>
		public CollectionPointGenerator() : base("Sammelstellen generieren", false)
		{
			// An empty list means "derive the cities from the region" (see Implementation).
			Cities = new List<string>();
		}


		/// <summary>
		/// Städte in der Region
		/// </summary>
		public List<string> Cities
		{
			get;
			set;
		}


		/// <summary>
		/// Die Region in der die Sammelstellen erzeugt werden sollen
		/// </summary>
		public RegionData County
		{
			get;
			set;
		}


		/// <summary>
		/// Das Land
		/// </summary>
		public Country Country
		{
			get;
			set;
		}


		/// <summary>
		/// Die Region, in der die Sammelstellen erzeugt werden sollen
		/// </summary>
		public GeographicRegion Region
		{
			get;
			set;
		}


		/// <summary>
		/// Die erzeugte Sammelstellenliste
		/// </summary>
		public IReadOnlyCollection<CollectionPoint> CollectionPoints
		{
			get
			{
				// Implementation only appends to this list and never clears it.
				return collectionPoints;
			}
		}


		/// <summary>
		/// Implementiert den Use-Case
		/// </summary>
		protected override void Implementation()
		{
			// Only an empty list triggers the polygon lookup; a caller-supplied list is used as
			// is.
			if (Cities.Count == 0)
			{
				OnMessageAnnounced("Suche Ortsnamen in der Region");
				Cities = FindCityNames(Region).ToList();
			}

			// Address texts already taken, so the same address reached through another street name
			// or box is skipped.
			HashSet<string> existingPoints = new HashSet<string>();
			// One record per coordinate: when two addresses geocode to the same location, the
			// later one replaces the earlier.
			Dictionary<LatLon, string> definiveCollectionPoints = new Dictionary<LatLon, string>();


			OnMessageAnnounced("Bereite GeoCoder vor");

			DrillDownGeoCoder geoCoder = new DrillDownGeoCoder(Country);
			geoCoder.SetRegion(County);
			RegionSearchResult searchResult = geoCoder.GetRegions(2, Int32.MaxValue);

			for (int k = 0; k < searchResult.Results.Length; k++)
			{
				// Outer progress runs over geocoder regions; the street-level call below reports a
				// second, inner progress.
				OnProgressChanged(k, searchResult.Results.Length, true);

				if (Cities.Contains(searchResult.Results[k].Name))
				{
					foreach (BoundingBox box in searchResult.Results[k].GetBoundingBoxes())
					{
						Street[] streets = DataQuery.QueryStreets(box, StreetType.ALL);
						if (box.Intersects(Region.GetBoundingBox()))
						{
							int processedStreets = 0;
							foreach (Street s in streets)
							{
								foreach (string streetName in s.Name)
								{
									// Narrows the geocoder from County to the current city region
									// before each street lookup.
									geoCoder.SetRegion(searchResult.Results[k]);
									foreach (StreetData streetData in geoCoder.GetStreets(streetName).Results)
									{
										if (streetData.City == searchResult.Results[k].Name)
										{

											foreach (StreetData.AddressRange addressRange in streetData.GetAddressRanges())
											{
												OnMessageAnnounced("{0} {1} {2} - {3}", streetData.City, streetName, addressRange.Min, addressRange.Max);
												// The range is inclusive at both ends: Min 1, Max 3
												// yields numbers 1, 2 and 3.
												for (int houseNumber = addressRange.Min; houseNumber <= addressRange.Max; houseNumber++)
												{
													foreach (GeocodeAddress geoAddr in streetData.GetAddressLocation(houseNumber))
													{
														if (Region.Contains(geoAddr.Location) && !existingPoints.Contains(geoAddr.ToString()))
														{
															existingPoints.Add(geoAddr.ToString());
															// Record layout:
															// country;zip;city;street;housenumber;lat;lon. Line1
															// is split at its first space, so "12 Main St" gives
															// street "Main St" and number "12"; Line1 without a
															// space gives the whole line as street and no number. A
															// semicolon inside a field would shift the fields
															// read back below.
															string collectionPoint = string.Format("{0};{1};{2};{3};{4};{5};{6}",
																geoAddr.Country.ToString(),
																geoAddr.PostalCode,
																geoAddr.City,
																geoAddr.Line1.Substring(geoAddr.Line1.IndexOf(' ') + 1),
																geoAddr.Line1.Substring(0, Math.Max(0, geoAddr.Line1.IndexOf(' '))),
																geoAddr.Location.Lat.ToInvariantString(),
																geoAddr.Location.Lon.ToInvariantString());
															// Together with the next line, the last address seen
															// at a location wins.
															if (!definiveCollectionPoints.ContainsKey(geoAddr.Location))
															{
																definiveCollectionPoints.Add(geoAddr.Location, string.Empty);
															}
															definiveCollectionPoints[geoAddr.Location] = collectionPoint;
														}
													}
												}
											}
										}
									}
								}
								processedStreets++;
								// The counter restarts for each bounding box, so this progress
								// covers only the current box's streets.
								OnProgressChanged(processedStreets, streets.Length, true);
							}
						}
					}
				}
			}

			OnMessageAnnounced("Sortiere Adressen...");

			List<string> collect = new List<string>(definiveCollectionPoints.Values);
			// The records start with country, then zip, so this orders by country, then postal
			// code as text, then city. For example "10115" sorts before "9020".
			collect.Sort();

			foreach (string s in collect)
			{
				CollectionPoint collectionPoint = new CollectionPoint();
				// The field order mirrors the format string above. A line without a space leaves
				// values[4] empty.
				string[] values = s.Split(';');
				collectionPoint.Address.Country = CountryNames.ToCountry(values[0]);
				collectionPoint.Address.Zipcode = values[1];
				collectionPoint.Address.City = values[2];
				collectionPoint.Address.Street = values[3];
				collectionPoint.Address.Housenumber = values[4];
				collectionPoint.Position = new LatLon(values[5].ToDouble(), values[6].ToDouble());

				// The position is tested again after parsing from text, and only points passing it
				// reach CollectionPoints.
				if (Region.Contains(collectionPoint.Position))
				{
					collectionPoints.Add(collectionPoint);
				}
			}

			OnMessageAnnounced("Fertig");
			OnFinished("Die Sammelstellenliste wurde erstellt");
		}

		/// <summary>
		/// A set is used so that a city made of several polygons with the same name appears once.
		/// </summary>
		private IEnumerable<string> FindCityNames(GeographicRegion region)
		{
			HashSet<string> cities = new HashSet<string>();
			Polygon[] polygons = DataQuery.QueryPolygons(region.GetBoundingBox(), "cities");
			foreach (Polygon polygon in polygons)
			{
				if (!cities.Contains(polygon.Name))
				{
					cities.Add(polygon.Name);
				}
			}
			return cities;
		}

		public override void Validate()
		{
			if (Region == null)
			{
				throw new ValidationException("Es wurde keine Region ausgewählt");
			}

			// The default value of Country counts as "no country chosen".
			if (Country == default(Country))
			{
				throw new ValidationException("Es wurde kein gültiges Land ausgewählt");
			}

			if (County == null)
			{
				throw new ValidationException("Es wurde kein Bundesland/Bezirk ausgewählt");
			}
		}
	}
}
