/*
 * Exports a count of collection vats per volume as a table, grouped by one selectable vat or
 * collection-point property. Write groups the vats through GetGroups, which calls
 * GetGroupPropertyValue for each vat. It then builds a DataTable with one row per group and a
 * closing sum row, and passes it to the Excel or CSV writer chosen by the file extension. The
 * outcome is reported through OnFinished or OnAborted instead of being thrown.
 */
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;

namespace zalnetec.awm.Waste.CollectionVats.Serialization
{
	public class CollectionVatCountSerializer : Verbose
	{
		/// <summary>
		/// Each member's Description text becomes the header of the table's first column.
		/// </summary>
		public enum GroupProperty
		{
			[Description("Keine Gruppierung")]
			None,
			[Description("Gruppe (Behälter)")]
			VatGroup,
			[Description("Gruppe (Sammelstelle)")]
			PointGroup,
			[Description("Besitzer (Sammelstelle)")]
			Owner,
			[Description("Fraktion")]
			Fraction,
			[Description("Gemeinde")]
			City,
			[Description("Ortsteil")]
			District
		}

		public CollectionVatCountSerializer() : base(false)
		{
		}

		public void Write(IReadOnlyCollection<CollectionVat> vats, GroupProperty groupProperty, string filename)
		{
			try
			{
				var groupPropertyDescription = groupProperty.GetDescription();
				// Every vat lands in exactly one group, so the group rows add up to the sum row.
				var groups = GetGroups(vats, groupProperty);

				// Distinct volumes, sorted ascending, become the count columns: volumes 240, 120,
				// 240 give the columns "120" and "240". With no vats there are no count columns,
				// and only the sum row is written.
				var volumes = vats.Select(v => v.Volume).Distinct().ToList();
				volumes.Sort();

				var table = new DataTable();
				table.Columns.Add(new DataColumn(groupPropertyDescription, typeof(string)));
				for(int i = 0; i < volumes.Count; i++)
					table.Columns.Add(new DataColumn(volumes[i].ToString(), typeof(int)));

				foreach (string key in groups.Keys)
				{
					var row = table.NewRow();
					row[groupPropertyDescription] = key;
					for (int i = 0; i < volumes.Count; i++)
						row[volumes[i].ToString()] = groups[key].Count(v => v.Volume == volumes[i]);

					table.Rows.Add(row);
				}

				var sumRow = table.NewRow();
				sumRow[groupPropertyDescription] = "Summe";
				for (int i = 0; i < volumes.Count; i++)
					sumRow[volumes[i].ToString()] = vats.Count(v => v.Volume == volumes[i]).ToString();
				table.Rows.Add(sumRow);

				var extension = Path.GetExtension(filename);
				// The comparison is case-sensitive, so ".XLSX" reaches the unsupported-format
				// branch.
				if (extension == ".xlsx")
				{
					WriteToExcel(filename, table);
				}
				else if (extension == ".csv")
				{
					WriteToCsv(filename, table);
				}
				else
				{
					throw new UserErrorException($"Dateien mit der Endung {extension} werden nicht unterstützt. Bitte wählen Sie ein anderes Dateiformat aus!");
				}

				OnFinished("Datei wurde erstellt");
			}
			catch(Exception ex)
			{
				// Any failure, including the unsupported-extension error, ends up here rather than
				// reaching the caller.
				OnAborted(ex);
			}
		}

		private void WriteToExcel(string filename, DataTable table)
		{
			var excelSerializer = new DataTableExcelSerializer();
			excelSerializer.Write(table, filename, 0, "Behälterbestand");

		}

		private void WriteToCsv(string filename, DataTable table)
		{
			var csvSerializer = new DataTableCsvSerializer();
			csvSerializer.Write(table, filename, ";");
		}

		private Dictionary<string, List<CollectionVat>> GetGroups(IEnumerable<CollectionVat> vats, GroupProperty property)
		{
			var result = new Dictionary<string, List<CollectionVat>>();

			foreach (var vat in vats)
			{
				// A null property value is filed under the empty key, which merges it with vats
				// that have no collection point.
				var groupProp = GetGroupPropertyValue(vat, property) ?? "";
				if (!result.ContainsKey(groupProp))
					result.Add(groupProp, new List<CollectionVat>());
				result[groupProp].Add(vat);
			}

			return result;
		}

		private string GetGroupPropertyValue(CollectionVat v, GroupProperty property)
		{
			switch (property)
			{
				// Puts all vats into a single group with an empty key.
				case GroupProperty.None: return "";
				case GroupProperty.City: return v.CollectionPoint == null ? "" : v.CollectionPoint.Address.City;
				case GroupProperty.District: return v.CollectionPoint == null ? "" : v.CollectionPoint.Address.District;
				case GroupProperty.Fraction: return v.Fraction.ToStringIfNotNull();
				case GroupProperty.PointGroup: return v.CollectionPoint == null ? "" : v.CollectionPoint.Group;
				case GroupProperty.VatGroup: return v.Group;
				case GroupProperty.Owner: return v.CollectionPoint == null ? "" : v.CollectionPoint.OwnerName;
				default: return "";
			}
		}
	}
}
