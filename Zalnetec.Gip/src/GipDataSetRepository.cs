/*
 * Reads a road network data set from a directory. Link and node features come through GDAL/OGR
 * from one data source that is opened on first use and kept open until Dispose. Way names come
 * from two semicolon-separated text files streamed with CsvHelper. The constructor only validates
 * the directory and builds paths. Every OGR query first calls EnsureDataSourceIsInitialized, and
 * link queries turn a GipFilter into an OGR attribute filter. Geometries are passed as WKB into
 * NetTopologySuite to get coordinates.
 */
using zalnetec.Road_Network.Objects.Gip;
using Zalnetec.Gip.Models;
using Zalnetec.Gip.Validation;
using MaxRev.Gdal.Core;
using NetTopologySuite.IO;
using OSGeo.OGR;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;

namespace Zalnetec.Gip
{
	public sealed class GipDataSetRepository : IDisposable
	{
		/// <summary>
		/// Stays null until the first OGR query opens it; every query method then reuses this one
		/// instance.
		/// </summary>
		private DataSource _dataSource;
		private readonly string _gipDataSetPath;
		private readonly string _linkToWayNamesFilePath;
		private readonly string _wayNamesFilePath;
		/// <summary>
		/// Upper bound on how many links one filter may match; uses the default constant when the
		/// caller passes null.
		/// </summary>
		private readonly long _maxAllowedLinkCount;

		public GipDataSetRepository(string gipDataSetPath, long? maxAllowedLinkCount = null)
		{
			// Runs before any field is set, so an invalid directory makes the constructor throw.
			GipDataSetValidator.ValidateDataSetDirectoryStructure(gipDataSetPath);
			_gipDataSetPath = gipDataSetPath;
			_linkToWayNamesFilePath = Path.Combine(gipDataSetPath, GipDataSetConstants.LinkToWayNamesFileName);
			_wayNamesFilePath = Path.Combine(gipDataSetPath, GipDataSetConstants.WayNamesFileName);
			_maxAllowedLinkCount = maxAllowedLinkCount ?? GipDataSetConstants.DefaultMaxAllowedLinkCount;
		}

		public GipDataSetVersion GetDataSetVersion()
		{
			try
			{
				EnsureDataSourceIsInitialized();

				// Reads the row with fid 1. If no row comes back, the feature is null and the
				// field access throws. Any failure, including opening the data source, is rethrown
				// as GipDataSetQueryException.
				var versionResultSet = _dataSource.ExecuteSQL("SELECT Version, Timestamp FROM version WHERE fid = 1", null, string.Empty);
				var feature = versionResultSet.GetNextFeature();

				return new GipDataSetVersion
				{
					Version = feature.GetFieldAsString("Version"),
					Timestamp = DateTime.ParseExact(feature.GetFieldAsString("Timestamp"), "dd.MM.yyyy", CultureInfo.InvariantCulture)
				};
			}
			catch (Exception ex)
			{
				throw new GipDataSetQueryException("Unable to read version info from “version” table.", ex);
			}
		}

		public IEnumerable<GipDataSetLink> GetDataSetLinks(GipFilter filter)
		{
			EnsureDataSourceIsInitialized();

			var dataSetLinks = new List<GipDataSetLink>();
			var linkLayer = _dataSource.GetLayerByName(GipDataSetConstants.LayerNameLink);
			var query = GetGipFilterQuery(filter);

			// The filter stays set on the layer object and governs both the count below and the
			// read loop.
			linkLayer.SetAttributeFilter(query);
			var featureCount = linkLayer.GetFeatureCount(1); // 1 means it will FORCE to count every feature, which can be pretty slow
			// The count is checked before any feature is read, so an oversized query fails without
			// building any links.
			if (featureCount > _maxAllowedLinkCount)
			{
				throw new Exception($"Die eingegebene Abfrage liefert zu viele Streckenabschnitte (Erlaubt: {_maxAllowedLinkCount}, Abgefragt: {featureCount}). Ändern Sie den Abfragen-Filter!");
			}

			Feature linkFeature;
			// GetNextFeature returns null once the filtered layer is exhausted.
			while ((linkFeature = linkLayer.GetNextFeature()) != null)
			{
				var dataSetLink = new GipDataSetLink
				{
					ObjectId = linkFeature.GetFieldAsString("object_id"),
					ShortId = linkFeature.GetFieldAsInteger("short_id"),
					NodeFromId = linkFeature.GetFieldAsString("node_from_id"),
					NodeToId = linkFeature.GetFieldAsString("node_to_id"),
					NameTextHr = linkFeature.GetFieldAsString("name_text_hr"),
					AccessTow = linkFeature.GetFieldAsInteger("access_tow"),
					AccessBkw = linkFeature.GetFieldAsInteger("access_bkw"),
					ConstructionState = linkFeature.GetFieldAsString("construction_state"),
					FunctionalClass = linkFeature.GetFieldAsString("functional_class"),
					Subnet = linkFeature.GetFieldAsString("subnet"),
					RegionalCode = linkFeature.GetFieldAsString("regional_code")
				};

				// A link without geometry is still added but keeps the default value of
				// Coordinates.
				var geometryRef = linkFeature.GetGeometryRef();
				if (geometryRef != null)
				{
					var wkb = new byte[geometryRef.WkbSize()];
					geometryRef.ExportToWkb(wkb);

					var reader = new WKBReader();
					var geometry = reader.Read(wkb);
					dataSetLink.Coordinates = geometry.Coordinates;
				}

				dataSetLinks.Add(dataSetLink);
			}

			return dataSetLinks;
		}

		public IEnumerable<GipDataSetNode> GetDataSetNodesByIds(IReadOnlyCollection<string> objectIds)
		{
			EnsureDataSourceIsInitialized();

			var dataSetNodes = new List<GipDataSetNode>();
			var nodeLayer = _dataSource.GetLayerByName(GipDataSetConstants.LayerNameNode);

			// Each id is quoted and its single quotes are doubled, so O'X becomes 'O''X'. A null
			// id becomes ''.
			nodeLayer.SetAttributeFilter($"object_id IN ({string.Join(",", objectIds.Select(x => $"'{x?.Replace("'", "''")}'"))})");

			Feature nodeFeature;
			while ((nodeFeature = nodeLayer.GetNextFeature()) != null)
			{
				var dataSetNode = new GipDataSetNode
				{
					ObjectId = nodeFeature.GetFieldAsString("object_id"),
					ShortId = nodeFeature.GetFieldAsInteger("short_id"),
				};

				var geometryRef = nodeFeature.GetGeometryRef();
				if (geometryRef != null)
				{
					var wkb = new byte[geometryRef.WkbSize()];
					geometryRef.ExportToWkb(wkb);

					var reader = new WKBReader();
					var geometry = reader.Read(wkb);
					dataSetNode.Coordinate = geometry.Coordinate;
				}

				dataSetNodes.Add(dataSetNode);
			}

			return dataSetNodes;
		}

		public async IAsyncEnumerable<GipDataSetLinkToWayNameEntry> GetLinkToWayNames()
		{
			using var reader = new StreamReader(_linkToWayNamesFilePath);
			using var csvReader = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
			{
				Delimiter = ";"
			});

			// The file is expected to have two lines before the header and two more after it;
			// those are skipped before data rows are read.
			await csvReader.ReadAsync();
			await csvReader.ReadAsync();
			csvReader.ReadHeader();

			await csvReader.ReadAsync();
			await csvReader.ReadAsync();

			while (await csvReader.ReadAsync())
			{
				// TryGetField leaves the value null when the column is absent, and such rows are
				// skipped below.
				csvReader.TryGetField<string>("LINK_OBJECT_ID", out var linkObjectId);
				csvReader.TryGetField<string>("WAY_OBJECT_ID", out var wayObjectId);

				if (linkObjectId == null || wayObjectId == null)
				{
					continue;
				}

				yield return new GipDataSetLinkToWayNameEntry
				{
					LinkObjectId = linkObjectId,
					WayObjectId = wayObjectId
				};
			}
		}

		public async IAsyncEnumerable<GipDataSetWayNameEntry> GetWayNames()
		{
			using var reader = new StreamReader(_wayNamesFilePath);
			// NoEscape keeps quote characters in the field text, which is why the values are
			// trimmed by one character at each end below.
			using var csvReader = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
			{
				Delimiter = ";",
				Mode = CsvMode.NoEscape
			});

			await csvReader.ReadAsync();
			await csvReader.ReadAsync();
			csvReader.ReadHeader();

			await csvReader.ReadAsync();
			await csvReader.ReadAsync();

			while (await csvReader.ReadAsync())
			{
				csvReader.TryGetField<string>("OBJECT_ID", out var objectId);
				csvReader.TryGetField<string>("NAME_TEXT", out var name);

				if (objectId == null || name == null)
				{
					continue;
				}

				yield return new GipDataSetWayNameEntry
				{
					WayObjectId = objectId.Substring(1, objectId.Length - 2),
					WayName = name.Substring(1, name.Length - 2)
				};
			}
		}

		public void Dispose()
		{
			// Does nothing when no query has opened the data source.
			_dataSource?.Dispose();
		}
		
		/// <summary>
		/// Lazy iterator that yields no names while the data source is unopened.
		/// </summary>
		private IEnumerable<string> GetLayerNames()
		{
			if (_dataSource != null)
			{
				for (var i = 0; i < _dataSource.GetLayerCount(); i++)
				{
					yield return _dataSource.GetLayerByIndex(i).GetName();
				}
			}
		}

		private static string GetGipFilterQuery(GipFilter filter)
		{
			var query = new StringBuilder();
			// Always-true seed, so each clause can be appended with AND. An empty filter matches
			// every link.
			query.Append("1 = 1");
			if (filter.ConstructionStatusAllowList.Any())
			{
				query.AppendFormat(" AND `construction_state` IN ({0})", string.Join(",", filter.ConstructionStatusAllowList.Select(
					x => QuoteLiteral(x))));
			}

			if (filter.FunctionalRoadClassAllowList.Any())
			{
				query.AppendFormat(" AND `functional_class` IN ({0})", string.Join(",", filter.FunctionalRoadClassAllowList.Select(
					x => QuoteLiteral(x))));
			}

			if (filter.InterestBitIndexAllowList.Any())
			{
				var interestBitCode = 0;
				foreach (var interestBit in filter.InterestBitIndexAllowList)
				{
					// Builds a mask from bit indices; for example, indices 0 and 3 give 1 | 8 = 9.
					interestBitCode |= 1 << interestBit;
				}
				// A segment matches if some requested bit is set in access_tow or access_bkw, that
				// is, if it is open in either direction.
				query.AppendFormat(" AND ((`access_tow` | `access_bkw`) & {0}) > 0", interestBitCode);
			}

			if (filter.RegionalCodeAllowList.Any())
			{
				query.AppendFormat(" AND `regional_code` IN ({0})", string.Join(",", filter.RegionalCodeAllowList.Select(x => "'" + x?.Replace("'", "''") + "'")));
			}

			if (filter.SubnetIdAllowList.Any())
			{
				query.AppendFormat(" AND `subnet` IN ({0})", string.Join(",", filter.SubnetIdAllowList.Select(x => QuoteLiteral(x))));
			}

			return query.ToString();
		}

		private static string QuoteLiteral(object value)
		{
			// Formats any value as text and doubles its single quotes, so the number 5 becomes '5'
			// and O'X becomes 'O''X'.
			return "'" + string.Format("{0}", value).Replace("'", "''") + "'";
		}

		private void EnsureDataSourceIsInitialized()
		{
			if (_dataSource != null)
			{
				return;
			}

			// GDAL must be configured before Ogr.Open can find its drivers.
			GdalBase.ConfigureAll();
			
			// The 0 opens the source read-only.
			_dataSource = Ogr.Open(Path.Combine(_gipDataSetPath, GipDataSetConstants.GipNetworkRepository), 0);

			// Runs after the assignment because GetLayerNames reads _dataSource. If validation
			// throws, the source stays assigned, and later calls skip both opening and validation.
			GipDataSetValidator.ValidateLayers(GetLayerNames());
		}
	}
}
