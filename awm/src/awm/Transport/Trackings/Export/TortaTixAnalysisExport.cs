/*
 * Builds one spreadsheet row per tracking and writes the table to an Excel file through
 * DataTableExcelSerializer. Each row holds the tour's first fraction, region and description, the
 * times of the first and last point, the driven kilometres and several container counts. The
 * counts are sums over point meta values, split by side and container kind, plus a count of
 * reversing points.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.Trackings.Export {
  public class TortaTixAnalysisExport {

    // Die Spaltennamen
    private static readonly string ColumnDriverName = "Fahrername";
    private static readonly string ColumnFraction = "Fraktion";
    private static readonly string ColumnCommunity = "Gemeinde";
    private static readonly string ColumnDistrict = "Ortsteil";
    private static readonly string ColumnSpecialities = "Besonderheiten";
    private static readonly string ColumnComment = "Bemerkung";
    private static readonly string ColumnStartTime = "Startzeit";
    private static readonly string ColumnEndTime = "Endzeit";
    private static readonly string ColumnKilometers = "Gefahrene Kilometer";
    private static readonly string ColumnBinCount = "Anzahl Behälter";
    private static readonly string Column2WheelBothSidesBinCount = "Anzahl 2-Rad beidseitig";
    private static readonly string Column2WheelRightSideBinCount = "Anzahl 2-Rad rechtsseitig";
    private static readonly string Column4WheelBothSidesBinCount = "Anzahl 4-Rad beidseitig";
    private static readonly string Column4WheelRightSideBinCount = "Anzahl 4-Rad rechtsseitig";
    private static readonly string ColumnBagBothSidesCount = "Anzahl Sack beidseitig";
    private static readonly string ColumnBagRightSideCount = "Anzahl Sack rechtsseitig";
    private static readonly string ColumnAdditionalBothSidesCount = "Anzahl Beistellungen beidseitig";
    private static readonly string ColumnAdditionalRightSideCount = "Anzahl Beistellungen rechtsseitig";
    private static readonly string ColumnBackwardsCount = "Anzahl Rückwärtsfahrten";

    /// <summary>
    /// The order of the Columns.Add calls below fixes the column order in the written file. Cells
    /// are filled by column name, so that order can change without touching the row code.
    /// </summary>
    public void Write(string filename, IEnumerable<Tracking> trackings) {

      var dt = new System.Data.DataTable();
      dt.Columns.Add(ColumnDriverName);
      dt.Columns.Add(ColumnFraction);
      dt.Columns.Add(ColumnCommunity);
      dt.Columns.Add(ColumnDistrict);
      dt.Columns.Add(ColumnSpecialities);
      dt.Columns.Add(ColumnComment);
      dt.Columns.Add(ColumnStartTime);
      dt.Columns.Add(ColumnEndTime);
      dt.Columns.Add(ColumnKilometers);
      dt.Columns.Add(ColumnBinCount);
      dt.Columns.Add(Column2WheelBothSidesBinCount);
      dt.Columns.Add(Column2WheelRightSideBinCount);
      dt.Columns.Add(Column4WheelBothSidesBinCount);
      dt.Columns.Add(Column4WheelRightSideBinCount);
      dt.Columns.Add(ColumnBagBothSidesCount);
      dt.Columns.Add(ColumnBagRightSideCount);
      dt.Columns.Add(ColumnAdditionalBothSidesCount);
      dt.Columns.Add(ColumnAdditionalRightSideCount);
      dt.Columns.Add(ColumnBackwardsCount);

      foreach (var track in trackings) {
        var row = dt.NewRow();
        // The row is attached to the table before it is filled; the assignments below go into the
        // attached row.
        dt.Rows.Add(row);
        row[ColumnFraction] = track.Tour.FirstFraction.Name;
        row[ColumnCommunity] = track.Tour.Region;
        row[ColumnDistrict] = track.Tour.Description;
        // Start and end are the times of the first and last point in the tracking's own
        // enumeration order, formatted as day.month.year with 24-hour time.
        row[ColumnStartTime] = track.FirstOrDefault()?.Time.ToString("dd.MM.yyyy HH:mm:ss");
        row[ColumnEndTime] = track.LastOrDefault()?.Time.ToString("dd.MM.yyyy HH:mm:ss");
        // The length is converted to text with two decimals by ToGermanString, so the cell holds a
        // string rather than a number.
        row[ColumnKilometers] = track.GetLength(DistanceUnit.KILOMETERS, false).ToGermanString(2);

        // Only points whose Type is BEIDSEITIG or RECHTSSEITIG and whose MetaTag is one of the
        // three count tags are counted. Their MetaValue holds the count as text and is converted
        // with ToInt in each sum below.
        var binTypesBothSides = track.Where(x => x.Type == PointBaseType.BEIDSEITIG && (x.MetaTag == MetaTag.FOUR_WHEEL_COUNT || x.MetaTag == MetaTag.TWO_WHEEL_COUNT || x.MetaTag == MetaTag.BAG_COUNT)).ToList();
        var binTypesRightSide = track.Where(x => x.Type == PointBaseType.RECHTSSEITIG && (x.MetaTag == MetaTag.FOUR_WHEEL_COUNT || x.MetaTag == MetaTag.TWO_WHEEL_COUNT || x.MetaTag == MetaTag.BAG_COUNT)).ToList();

        // The two lists cannot share a point because they filter on different Type values, so
        // Union joins them and drops only repeated entries. Example: a both-sides two-wheel point
        // with value 3 plus a right-side bag point with value 2 gives 5.
        row[ColumnBinCount] = binTypesBothSides.Union(binTypesRightSide).Sum(x => x.MetaValue.ToInt());
        row[Column2WheelBothSidesBinCount] = binTypesBothSides.Where(x => x.MetaTag == MetaTag.TWO_WHEEL_COUNT).Sum(x => x.MetaValue.ToInt());
        row[Column2WheelRightSideBinCount] = binTypesRightSide.Where(x => x.MetaTag == MetaTag.TWO_WHEEL_COUNT).Sum(x => x.MetaValue.ToInt());
        row[Column4WheelBothSidesBinCount] = binTypesBothSides.Where(x => x.MetaTag == MetaTag.FOUR_WHEEL_COUNT).Sum(x => x.MetaValue.ToInt());
        row[Column4WheelRightSideBinCount] = binTypesRightSide.Where(x => x.MetaTag == MetaTag.FOUR_WHEEL_COUNT).Sum(x => x.MetaValue.ToInt());
        row[ColumnBagBothSidesCount] = binTypesBothSides.Where(x => x.MetaTag == MetaTag.BAG_COUNT).Sum(x => x.MetaValue.ToInt());
        row[ColumnBagRightSideCount] = binTypesRightSide.Where(x => x.MetaTag == MetaTag.BAG_COUNT).Sum(x => x.MetaValue.ToInt());

        // Reversing is counted as the number of RÜCKWÄRTS points, not as a sum of meta values.
        row[ColumnBackwardsCount] = track.Count(x => x.Type == PointBaseType.RÜCKWÄRTS);
      }
      IDataSerializer serializer = new DataTableExcelSerializer();
      serializer.Write(dt, filename);
    }
  }
}
