/*
 * Exports a tour's stop sequence to an Excel workbook with two sheets. Write builds a per-stop
 * table, ordered by sequence number, with address, notes, tariffs and one count column per
 * container volume found in the tour's two fractions. It then builds a second table that counts
 * containers by volume, tariff and service level. Helper methods map a null tariff or service to
 * id 0 and turn id pairs into column headers, using "-" when neither has a name.
 */
using Zalnetec.Library.Serialization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.Management;
using DataColumn = System.Data.DataColumn;

namespace zalnetec.awm.Waste.CollectionPoints.Serialization
{
	public class CollectionPointTourSequenceExporter
	{
		public void Write(IReadOnlyCollection<TourSequence> sequence, Tour t, string filename)
		{
			var dataTable = new DataTable();
			dataTable.Columns.Add("Nr.");
			dataTable.Columns.Add("Straße");
			dataTable.Columns.Add("Hausnummer");
			dataTable.Columns.Add("PLZ");
			dataTable.Columns.Add("Ort");
			dataTable.Columns.Add("Gruppe");
			dataTable.Columns.Add("Anzahl Behälter");
			dataTable.Columns.Add("Hinweis für den Fahrer");
			dataTable.Columns.Add("Weitere Anmerkungen");
			dataTable.Columns.Add("Zusatzadressen");
			dataTable.Columns.Add("Servicegrad");
			dataTable.Columns.Add("Tarife");
			dataTable.Columns.Add("Leerungen");
			// Volume columns come from every vat of the tour's fractions, deleted or blocked ones
			// included, so a column can hold zero on all rows.
			var allVats = sequence.SelectMany(s => s.Point.Vats).Where(v => v.Fraction.IsEqualOrInHierarchy(t.FirstFraction) || v.Fraction.IsEqualOrInHierarchy(t.SecondFraction)).Select(v => v.Volume).Distinct().OrderBy(v => v).ToList();
			foreach (var v in allVats)
			{
				dataTable.Columns.Add((v).ToString());
			}

			var allServices = sequence.Select(s => s.Point.Service).Where(s => s != null).Distinct().ToList();
			var allTariffs = sequence.SelectMany(s => s.Point.CurrentTariffs).Where(x => x != null).Distinct().ToList();
			foreach (var seq in sequence.OrderBy(x => x.Sequence))
			{
				// A missing or empty interval text means no interval filter. Otherwise a vat is
				// kept only if one of its current bin services has a collections-per-year value in
				// the list.
				var selectedIntervals = (seq.SelectedIntervalsText?.ToIntList() ?? new List<int>()).ToList();
				var vats = seq.Point.Vats.Where(v => v.IsDeleted == false && v.IsBlocked == false)
					.Where(v => v.Fraction.IsEqualOrInHierarchy(t.FirstFraction) || v.Fraction.IsEqualOrInHierarchy(t.SecondFraction))
					.Where(v => selectedIntervals.Count == 0 || v.CurrentBinServicesWithCollection.Any(bsi => selectedIntervals.Contains(bsi.CollectionsPerYear))).ToList();
				var row = dataTable.NewRow();
				dataTable.Rows.Add(row);
				row["Nr."] = seq.Sequence;
				row["Straße"] = seq.Point.Address.Street;
				row["Hausnummer"] = seq.Point.Address.Housenumber;
				row["PLZ"] = seq.Point.Address.Zipcode;
				row["Ort"] = seq.Point.Address.City;
				row["Gruppe"] = seq.Point.Group;
				row["Anzahl Behälter"] = vats.Count.ToString();
				row["Hinweis für den Fahrer"] = seq.Point.PickupPointDescription;
				row["Weitere Anmerkungen"] = seq.Point.Comment;
				row["Zusatzadressen"] = seq.Point.GetAdditionalAddressesAsString(";");
				row["Servicegrad"] = seq.Point.Service.ToStringIfNotNull();
				row["Tarife"] = seq.Point.TariffNames.ToStringIfNotNull();
				foreach (var v in allVats)
				{
					// These counts use the filtered vats, so they add up to "Anzahl Behälter";
					// e.g. vats 120, 120 and 240 under columns 120, 240 and 1100 give 2, 1 and 0.
					row[v.ToString()] = vats.Count(x => x.Volume == v).ToString();
				}
				row["Leerungen"] = string.Join(", ", vats.Select(v => v.CollectionsPerYear).Distinct().OrderBy(l => l));			
			}
			// Counts are keyed by volume, then tariff id, then service id, with id 0 for a missing
			// tariff or service. Each vat is counted once per current tariff of its point, so a
			// point with two tariffs adds two, and a point with no tariffs adds nothing but still
			// creates its volume row. Unlike the first sheet, deleted and blocked vats are not
			// filtered out here.
			var callRows = new Dictionary<int, Dictionary<int, Dictionary<int,int>>>();
			var callDataTable = new DataTable();
			callDataTable.Columns.Add("Behältergröße");
			foreach (var seq in sequence)
			{
				foreach (var v in seq.Point.Vats.Where(x => x.Fraction.IsEqualOrInHierarchy(t.FirstFraction) || x.Fraction.IsEqualOrInHierarchy(t.SecondFraction)))
				{
					if (!callRows.ContainsKey(v.Volume))
					{
						callRows.Add(v.Volume, new Dictionary<int, Dictionary<int, int>>());
					}

					foreach (var tariff in seq.Point.CurrentTariffs)
					{
						var tariffId = GetId(tariff);
						if (!callRows[v.Volume].ContainsKey(tariffId))
							callRows[v.Volume].Add(tariffId, new Dictionary<int, int>());
						var serviceId = GetId(seq.Point.Service);
						if (!callRows[v.Volume][tariffId].ContainsKey(serviceId))
						{
							callRows[v.Volume][tariffId].Add(serviceId, 0);
							var header = GetCombinedServiceAndTariffName(allTariffs, allServices, tariffId, serviceId);
							AddColumnIfNotExists(callDataTable, header);
						}
						callRows[v.Volume][tariffId][serviceId]++;
					}
				}
			}

			// Only counts above zero are written, so a combination not seen at a volume leaves its
			// cell empty.
			foreach (var v in callRows.Keys)
			{
				var row = callDataTable.NewRow();
				callDataTable.Rows.Add(row);
				row["Behältergröße"] = v;
				foreach (var to in callRows[v].Keys)
				{
					foreach (var s in callRows[v][to].Keys)
					{
						var value = callRows[v][to][s];
						if (value > 0)
						{
							var header = GetCombinedServiceAndTariffName(allTariffs, allServices, to, s);
							if (!callDataTable.Columns.Contains(header))
							{
								callDataTable.Columns.Add(header);
							}
							row[header] = value.ToString();
						}
					}
				}
			}

			var serializer = new DataTableExcelSerializer();
			var sheetData = new ExcelSheetData() { DataTable = dataTable, SheetIndex = 0, SheetName = "Toursequenzen" };
			var sheetData2 = new ExcelSheetData() { DataTable = callDataTable.Transpose(), SheetIndex = 1, SheetName = "Behältersummen" };
			serializer.Write(new ExcelSheetData[] { sheetData, sheetData2 }, filename, false);
		}
		private int GetId(CollectionTariff tariff)
		{
			return tariff == null ? 0 : tariff.Id;
		}

		private int GetId(CollectionService service)
		{
			return service == null ? 0 : service.Id;
		}

		private void AddColumnIfNotExists(DataTable table, string columnName)
		{
			foreach (DataColumn c in table.Columns)
			{
				if (c.ColumnName == columnName)
					return;
			}
			table.Columns.Add(columnName);
		}
		private string GetCombinedServiceAndTariffName(IEnumerable<CollectionTariff> tariffs, IEnumerable<CollectionService> services, int tariffId, int serviceId)
		{
			// Tariff and service are looked up by id in the lists gathered from all points, and id
			// 0 gives null. The header puts the service name before the tariff name, and two empty
			// names give "-".
			var tariff = tariffId == 0 ? null : tariffs.Where(t => t.Id == tariffId).FirstOrDefault();
			var service = serviceId == 0 ? null : services.Where(s => s.Id == serviceId).FirstOrDefault();
			var str = string.Join(" ", service.ToStringIfNotNull(), tariff.ToStringIfNotNull()).Trim();
			return string.IsNullOrEmpty(str) ? "-" : str;
		}
	}
}
