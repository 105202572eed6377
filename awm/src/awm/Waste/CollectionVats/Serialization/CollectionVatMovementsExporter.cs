/*
 * Turns a set of vat movements into spreadsheet reports. WriteDepotMovements produces a per-depot
 * table of daily intake and dispatch counts. Write builds a per-collection-point table of old
 * state, per-date and total changes and new state, saved as .xlsx or .csv. ExportApr lays out a
 * formatted ClosedXML worksheet along the same lines in fixed columns. Each report first takes its
 * volume columns from the vats involved, sorted ascending, and addresses every count by volume.
 * The two point-based reports use GetMovementsGrouped, which files each movement under the place
 * it left and the place it reached, keyed by calendar day; Write and ExportApr then report
 * completion through OnFinished, and ExportApr also reports messages and progress through the base
 * class.
 */
using ClosedXML.Excel;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace zalnetec.awm.Waste.CollectionVats.Serialization
{
    /// <summary>
    /// Has no fields; every export method builds its DataTable or workbook anew on each call, so
    /// one instance can serve several exports in turn.
    /// </summary>
    public class CollectionVatMovementsExporter : Verbose
    {
        public CollectionVatMovementsExporter() : base(false)
        {
        }

        /// <summary>
        /// Builds a day-by-day table of how many vats of each volume came into or left the given
        /// depot, one row per date, volume and direction, and saves it as an Excel sheet. Only the
        /// depot instance passed in is matched against each movement's old and new depot; movements
        /// between other places produce no rows.
        /// </summary>
        public void WriteDepotMovements(string filename, zalnetec.awm.Waste.CollectionVatDepots.CollectionVatDepot depot, IReadOnlyCollection<CollectionVatMovement> movements)
        {
            // Volume columns come from the moved vats only, deduplicated and sorted ascending; for
            // example volumes 240, 120, 240 give columns 120 and 240. A movement with a null Vat
            // throws here.
            var volumes = movements.Select(m => m.Vat.Volume).Distinct().ToList();
            volumes.Sort();

            DataTable dataTable = new DataTable();
            // Columns run Datum, then one column per volume named by its number, then Aktion; rows
            // address the volume columns by that same string later.
            dataTable.Columns.Add("Datum");
            foreach (int volume in volumes)
            {
                dataTable.Columns.Add(volume.ToString());
            }
            dataTable.Columns.Add("Aktion");

            // Nesting is date, then volume, then a pair of lists: Item1 holds movements into the
            // depot, Item2 movements out of it.
            Dictionary<DateTime, Dictionary<int, Tuple<List<CollectionVatMovement>, List<CollectionVatMovement>>>> groups = new Dictionary<DateTime, Dictionary<int, Tuple<List<CollectionVatMovement>, List<CollectionVatMovement>>>>();
            foreach (CollectionVatMovement movement in movements)
            {
                // Buckets are created for every movement before the depot test, so movements
                // touching neither side leave empty lists behind; the count checks below skip
                // those.
                if (!groups.ContainsKey(movement.Timestamp.Date)) groups.Add(movement.Timestamp.Date, new Dictionary<int, Tuple<List<CollectionVatMovement>, List<CollectionVatMovement>>>());
                if (!groups[movement.Timestamp.Date].ContainsKey(movement.Vat.Volume)) groups[movement.Timestamp.Date].Add(movement.Vat.Volume, new Tuple<List<CollectionVatMovement>, List<CollectionVatMovement>>(new List<CollectionVatMovement>(), new List<CollectionVatMovement>()));

                // The object casts force reference comparison, bypassing any equality operator the
                // depot type might define. Because of the else, a movement whose old and new depot
                // are both this depot counts only as intake.
                if((object)movement.NewVatDepot == (object)depot)
                {
                    groups[movement.Timestamp.Date][movement.Vat.Volume].Item1.Add(movement);
                }
                else if ((object)movement.OldVatDepot == (object)depot)
                {
                    groups[movement.Timestamp.Date][movement.Vat.Volume].Item2.Add(movement);
                }
            }

            // Dates ascend and, within a date, volumes ascend; for each date and volume the intake
            // row comes before the dispatch row.
            foreach (DateTime date in groups.Keys.OrderBy(d => d))
            {
                foreach (int volume in groups[date].Keys.OrderBy(v => v))
                {
                    // Each row fills just one volume column and leaves the others empty. Example:
                    // three 120 L vats taken in on one day give one row with the date, 3 in column
                    // 120 and Übernahme as action.
                    if (groups[date][volume].Item1.Count > 0)
                    {
                        DataRow row = dataTable.NewRow();
                        // The date is written as text in day.month.year form, not as a date value.
                        row["Datum"] = date.ToString("dd.MM.yyyy");
                        row[volume.ToString()] = groups[date][volume].Item1.Count.ToString();
                        // Übernahme marks intake rows; Auslieferung below marks dispatch rows.
                        row["Aktion"] = "Übernahme";
                        dataTable.Rows.Add(row);
                    }

                    if (groups[date][volume].Item2.Count > 0)
                    {
                        DataRow row = dataTable.NewRow();
                        row["Datum"] = date.ToString("dd.MM.yyyy");
                        row[volume.ToString()] = groups[date][volume].Item2.Count.ToString();
                        row["Aktion"] = "Auslieferung";
                        dataTable.Rows.Add(row);
                    }
                }
            }

            DataTableExcelSerializer dataTableExcelSerializer = new DataTableExcelSerializer();
            // The sheet is named Lagerbewegungen; unlike Write and ExportApr, this method raises
            // no OnFinished.
            dataTableExcelSerializer.Write(dataTable, filename, 0, "Lagerbewegungen");
        }

        /// <summary>
        /// Builds a flat table per collection point: an old-state row, an Ab:/Zu: row pair per
        /// movement date, a Gesamt pair, a new-state row and a blank separator, followed by
        /// grand-total Summe rows. The counts come from CollectionPointVatMovementHistory objects
        /// fed with the grouped movements, and the table is saved as Excel or semicolon-separated
        /// CSV depending on the file extension.
        /// </summary>
        public void Write(string filename, IReadOnlyCollection<CollectionVatMovement> movements, string header)
        {
            // As in WriteDepotMovements, only the moved vats define the volume columns, ascending;
            // every per-volume lookup below runs over exactly these volumes.
            var volumes = movements.Select(m => m.Vat.Volume).Distinct().ToList();
            volumes.Sort();

            DataTable dataTable = new DataTable();
            // Four address columns, then Stand for the row kind or date, AbZu for the Ab:/Zu:
            // label, then one column per volume named by its number.
            dataTable.Columns.Add("Straße");
            dataTable.Columns.Add("Hausnummer");
            dataTable.Columns.Add("Ort");
            dataTable.Columns.Add("Ortsteil");

            dataTable.Columns.Add("Stand");
            dataTable.Columns.Add("AbZu");

            foreach (int volume in volumes)
            {
                dataTable.Columns.Add(volume.ToString());
            }



            DataRow headerRow = dataTable.NewRow();
            headerRow["Straße"] = "Straße";
            headerRow["Hausnummer"] = "HNr.";
            headerRow["Ort"] = "Ort";
            headerRow["Ortsteil"] = "Ortsteil";
            foreach (int volume in volumes)
            {
                headerRow[volume.ToString()] = volume.ToString();
            }

            // Files each movement under every collection point it leaves or reaches, keyed by
            // calendar day; this method reads only the point grouping.
            GetMovementsGrouped(movements, out Dictionary<zalnetec.awm.Waste.CollectionPoints.CollectionPoint, Dictionary<DateTime, List<CollectionVatMovement>>> movementsGroupedForCollectionPoints, out Dictionary<zalnetec.awm.Waste.CollectionVatDepots.CollectionVatDepot, Dictionary<DateTime, List<CollectionVatMovement>>> movementsGroupedForVatDepots);

            // Points are listed by city, then street, then house number.
            List<zalnetec.awm.Waste.CollectionPoints.CollectionPoint> collectionPoints = movementsGroupedForCollectionPoints.Keys.OrderBy(x => x.Address.City).ThenBy(x => x.Address.Street).ThenBy(x => x.Address.Housenumber).ToList(); ;

            // Accumulates per-volume added and removed counts across all points and dates and
            // feeds the Summe rows at the end.
            CollectionPointVatMovementHistory.VatMovements vatMovements = new CollectionPointVatMovementHistory.VatMovements();
            foreach (zalnetec.awm.Waste.CollectionPoints.CollectionPoint collectionPoint in collectionPoints)
            {
                // Two views of the same movements are built: one history per date for the Ab:/Zu:
                // pairs, and movementHistory collecting all dates for old state, Gesamt and new
                // state.
                Dictionary<DateTime, CollectionPointVatMovementHistory> movementHistories = new Dictionary<DateTime, CollectionPointVatMovementHistory>();

                CollectionPointVatMovementHistory movementHistory = new CollectionPointVatMovementHistory();
                movementHistory.CollectionPoint = collectionPoint;

                foreach (DateTime date in movementsGroupedForCollectionPoints[collectionPoint].Keys)
                {
                    CollectionPointVatMovementHistory dateMovementHistory = new CollectionPointVatMovementHistory();
                    dateMovementHistory.CollectionPoint = collectionPoint;
                    dateMovementHistory.Movements.AddRange(movementsGroupedForCollectionPoints[collectionPoint][date]);
                    // Update runs only after the date's movements have been added, so this
                    // history's counts and Diff cover exactly that date.
                    dateMovementHistory.Update();
                    movementHistories.Add(date, dateMovementHistory);

                    // The same lists also go into the point-wide history, which is updated once
                    // after the loop.
                    movementHistory.Movements.AddRange(movementsGroupedForCollectionPoints[collectionPoint][date]);
                }

                movementHistory.Update();

                DataRow cpRow = dataTable.NewRow();
                cpRow["Straße"] = collectionPoint.Address.Street;
                cpRow["Hausnummer"] = collectionPoint.Address.Housenumber;
                cpRow["Ort"] = collectionPoint.Address.City;
                cpRow["Ortsteil"] = collectionPoint.Address.District;
                // The old-state row carries the address; its volume cells are filled after the row
                // has been added, which works because the DataRow stays attached to the table.
                cpRow["Stand"] = "Alter Stand";
                dataTable.Rows.Add(cpRow);
                foreach (int volume in volumes)
                {
                    // PreviousVatCounts is read for every volume in volumes, so it must supply a
                    // value for each of them.
                    cpRow[volume.ToString()] = movementHistory.PreviousVatCounts[volume].ToString();
                }


                // Dates follow the enumeration of movementHistories and are not sorted here.
                foreach (DateTime date in movementHistories.Keys)
                {
                    DataRow cpRowAdded = dataTable.NewRow();
                    // The date goes on the Zu: row, but that row is appended after the Ab: row, so
                    // each pair reads Ab: with blank Stand, then Zu: with the date.
                    cpRowAdded["Stand"] = date.ToString("dd.MM.yyyy");
                    cpRowAdded["AbZu"] = "Zu:";

                    DataRow cpRowRemoved = dataTable.NewRow();
                    cpRowRemoved["Stand"] = "";
                    cpRowRemoved["AbZu"] = "Ab:";

                    foreach (int volume in volumes)
                    {
                        // Added and removed counts per volume come from the date history's Diff.
                        int countAdded = movementHistories[date].Diff.GetAdded(volume);
                        cpRowAdded[volume.ToString()] = countAdded.ToString();

                        int countRemoved = movementHistories[date].Diff.GetRemoved(volume);
                        cpRowRemoved[volume.ToString()] = countRemoved.ToString();

                        // The per-date counts go into the grand totals as returned, without
                        // Math.Abs.
                        vatMovements.Added(volume, countAdded);
                        vatMovements.Removed(volume, countRemoved);
                    }
                    dataTable.Rows.Add(cpRowRemoved);
                    dataTable.Rows.Add(cpRowAdded);
                }

                {
                    DataRow cpRowAdded = dataTable.NewRow();
                    // The Gesamt pair uses the point-wide history's Diff and, unlike the per-date
                    // rows, writes absolute values, so a count returned as -2 appears as 2.
                    cpRowAdded["Stand"] = "Gesamt";
                    cpRowAdded["AbZu"] = "Zu:";
                    {
                        DataRow cpRowRemoved = dataTable.NewRow();
                        cpRowRemoved["Stand"] = "";
                        cpRowRemoved["AbZu"] = "Ab:";
                        foreach (int volume in volumes)
                        {
                            int countAdded = movementHistory.Diff.GetAdded(volume);
                            int countRemoved = movementHistory.Diff.GetRemoved(volume);

                            cpRowAdded[volume.ToString()] = Math.Abs(countAdded).ToString();
                            cpRowRemoved[volume.ToString()] = Math.Abs(countRemoved).ToString();
                        }
                        // Same Ab: then Zu: order as in the per-date pairs.
                        dataTable.Rows.Add(cpRowRemoved);
                        dataTable.Rows.Add(cpRowAdded);

                        {
                            DataRow newStandRow = dataTable.NewRow();
                            newStandRow["Stand"] = "Neuer Stand";
                            foreach (int volume in volumes)
                            {
                                // The new state comes from the point-wide history's
                                // CurrentVatCounts for each volume.
                                newStandRow[volume.ToString()] = movementHistory.CurrentVatCounts[volume].ToString();
                            }
                            dataTable.Rows.Add(newStandRow);
                        }
                    }
                }

                // An empty row separates one point's block from the next.
                dataTable.Rows.Add(dataTable.NewRow());
            }

            // Grand totals from vatMovements: after a blank row, the Summe Ab: row and then the
            // Summe Zu: row, matching the order used within each point.
            DataRow addedRow = dataTable.NewRow();
            addedRow["Stand"] = "Summe:";
            addedRow["AbZu"] = "Zu:";
            DataRow removedRow = dataTable.NewRow();
            removedRow["Stand"] = "Summe:";
            removedRow["AbZu"] = "Ab:";
            foreach (int volume in volumes)
            {
                addedRow[volume.ToString()] = vatMovements.GetAdded(volume).ToString();
                removedRow[volume.ToString()] = vatMovements.GetRemoved(volume).ToString();
            }
            dataTable.Rows.Add(dataTable.NewRow());
            dataTable.Rows.Add(removedRow);
            dataTable.Rows.Add(addedRow);

            // Path.GetExtension keeps the dot and the comparison is case-sensitive, so only
            // exactly .xlsx or .csv write a file; any other extension, .XLSX included, writes
            // nothing but still raises OnFinished.
            string extension = Path.GetExtension(filename);
            if (extension == ".xlsx")
            {
                DataTableExcelSerializer dataTableExcelSerializer = new DataTableExcelSerializer();
                // Excel output goes to a sheet named Behälterbewegungen; the CSV branch uses a
                // semicolon as field separator.
                dataTableExcelSerializer.Write(dataTable, filename, 0, "Behälterbewegungen");
            }
            else if (extension == ".csv")
            {
                DataTableCsvSerializer serializer = new DataTableCsvSerializer();
                serializer.Write(dataTable, filename, ";");
            }

            OnFinished(filename);
            
        }

        /// <summary>
        /// Writes a formatted worksheet with ClosedXML directly, without a DataTable. For each
        /// collection point it shows the address and point details on the left and, from column 7
        /// on, an old state, Ab:/Zu: count pairs per date and a new state. With groupByCp true
        /// there is one block per point with a Gesamt pair; with false, one block per point and
        /// date. Grand totals close the sheet before it is saved to filename and OnFinished is
        /// raised.
        /// </summary>
        public void ExportApr(string filename, IReadOnlyCollection<CollectionVatMovement> movements, string header, string title, bool groupByCp = false)
        {
            // The using block disposes the workbook after SaveAs, and OnFinished runs only after
            // that.
            using (var workbook = new XLWorkbook())
            {
                int fontSize = 10;
                XLWorkbook.DefaultStyle.Font.FontSize = fontSize;
                var worksheet = workbook.Worksheets.Add("Behälterbewegungen");
                worksheet.Style.Font.FontSize = fontSize;

                // Only the waste fractions of the moved vats matter; the same fraction filter is
                // applied to the points' vats both for the columns and for the new-state counts.
                var fractions = movements.Select(movement => movement.Vat.Fraction).Distinct().ToList();
                HashSet<int> volumes = new HashSet<int>();

                // Volume columns cover every volume held at an old or new point in one of those
                // fractions, plus each moved vat's volume, so a point's stock can be shown for
                // volumes that never moved. Because the reported points are these same old and new
                // points, the new-state loop below finds each volume it counts in volumesCount.
                foreach (CollectionVatMovement movement in movements)
                {
                    if (movement.OldPoint != null)
                    {
                        foreach (CollectionVat vat in movement.OldPoint.Vats)
                        {
                            if (fractions.Contains(vat.Fraction))
                                volumes.Add(vat.Volume);
                        }
                    }

                    if (movement.NewPoint != null)
                    {
                        foreach (CollectionVat vat in movement.NewPoint.Vats)
                        {
                            if (fractions.Contains(vat.Fraction))
                                volumes.Add(vat.Volume);
                        }
                    }

                    if (movement.Vat != null)
                    {
                        volumes.Add(movement.Vat.Volume);
                    }
                }

                List<int> sortedVolumes = new List<int>(volumes);
                sortedVolumes.Sort();

                // These empty dictionaries are replaced by the out arguments of
                // GetMovementsGrouped; only the point grouping is used afterwards.
                Dictionary<zalnetec.awm.Waste.CollectionPoints.CollectionPoint, Dictionary<DateTime, List<CollectionVatMovement>>> movementsGroupedForCollectionPoints = new Dictionary<zalnetec.awm.Waste.CollectionPoints.CollectionPoint, Dictionary<DateTime, List<CollectionVatMovement>>>();
                Dictionary<zalnetec.awm.Waste.CollectionVatDepots.CollectionVatDepot, Dictionary<DateTime, List<CollectionVatMovement>>> movementsGroupedForVatDepots = new Dictionary<zalnetec.awm.Waste.CollectionVatDepots.CollectionVatDepot, Dictionary<DateTime, List<CollectionVatMovement>>>();
                GetMovementsGrouped(movements, out movementsGroupedForCollectionPoints, out movementsGroupedForVatDepots);
                List<zalnetec.awm.Waste.CollectionPoints.CollectionPoint> collectionPoints = movementsGroupedForCollectionPoints.Keys.OrderBy(x => x.Address.City).ThenBy(x => x.Address.Street).ThenBy(x => x.Address.Housenumber).ToList(); ;

                // Fixed layout: data starts at row 5 under the sub-header row 4; column 7 holds
                // dates and state labels, column 8 the Ab:/Zu: labels, and volume columns start at
                // 9. Example: three volumes occupy columns 9 to 11, so totalColumns is 11; with no
                // volumes it is 8.
                int rowOffset = 5;
                int dateColumn = 7;
                int volumesStart = dateColumn + 2;
                int totalColumns = volumesStart + sortedVolumes.Count - 1;


                OnMessageAnnounced("Bereite Excel-Datei vor");

                //Header
                worksheet.Cell(1, 1).Value = header;
                // Row 1 carries header merged across the full width; row 2 carries title up to two
                // columns before the end, leaving the last two columns for the date.
                worksheet.Range(1, 1, 1, totalColumns).Merge();
                worksheet.Cell(1, 1).Style.Font.FontSize = 16;
                worksheet.Cell(1, 1).Style.Font.Bold = true;
                worksheet.Cell(2, 1).Value = title;
                worksheet.Range(2, 1, 2, totalColumns - 2).Merge();
                worksheet.Cell(2, 1).Style.Font.FontSize = 14;
                worksheet.Cell(2, 1).Style.Font.Bold = true;
                // The export date, without time, is written as a date value and right-aligned.
                worksheet.Cell(2, totalColumns - 1).Value = DateTime.Now.Date;
                worksheet.Range(2, totalColumns - 1, 2, totalColumns).Merge();
                worksheet.Cell(2, totalColumns - 1).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;

                var subHeadersRow = worksheet.Row(4);

                // The grouped layout puts the address in columns 1 to 4; the ungrouped one adds a
                // Datum column first, shifting the address to columns 2 to 5.
                if (groupByCp)
                {
                    subHeadersRow.Cell(1).Value = "Straße";
                    subHeadersRow.Cell(2).Value = "HNr.";
                    subHeadersRow.Cell(3).Value = "Ort";
                    subHeadersRow.Cell(4).Value = "Ortsteil";
                }
                else
                {
                    subHeadersRow.Cell(1).Value = "Datum";
                    subHeadersRow.Cell(2).Value = "Straße";
                    subHeadersRow.Cell(3).Value = "HNr.";
                    subHeadersRow.Cell(4).Value = "Ort";
                    subHeadersRow.Cell(5).Value = "Ortsteil";
                }
                subHeadersRow.Style.Font.FontSize = fontSize;
                subHeadersRow.Style.Font.Bold = true;
                subHeadersRow.Cells(1, totalColumns).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                // Column 8 is bold throughout because it holds the Ab:/Zu: labels.
                worksheet.Column(dateColumn + 1).Style.Font.Bold = true;

                // columnForVolume maps a volume to its sheet column. volumesCount is a template
                // with zero for every volume; each counter below starts as a fresh copy of it, so
                // increments never hit a missing key and no two counters share entries.
                Dictionary<int, int> columnForVolume = new Dictionary<int, int>();
                Dictionary<int, int> totalRowCountsAdd = new Dictionary<int, int>();
                Dictionary<int, int> totalRowCountsSub = new Dictionary<int, int>();

                Dictionary<int, int> volumesCount = new Dictionary<int, int>();
                for (int i = 0; i < sortedVolumes.Count; i++)
                {
                    subHeadersRow.Cell(volumesStart + i).Value = sortedVolumes[i];
                    columnForVolume.Add(sortedVolumes[i], volumesStart + i);
                    volumesCount.Add(sortedVolumes[i], 0);
                }
                // Grand totals over all points: the Add dictionary counts arrivals, the Sub
                // dictionary departures.
                totalRowCountsAdd = new Dictionary<int, int>(volumesCount);
                totalRowCountsSub = new Dictionary<int, int>(volumesCount);

                // Light grey is used for the inner rules between date pairs and blocks.
                var grey = XLColor.FromArgb(165, 165, 165);

                int rowIndex = 0;

                OnMessageAnnounced("Daten werden in die Excel-Arbeitsblatt geschrieben");
                // Points come in city, street and house-number order; progress is reported once
                // per point.
                foreach (zalnetec.awm.Waste.CollectionPoints.CollectionPoint collectionPoint in collectionPoints)
                {
                    
                    if (groupByCp)
                    {
                        // The block's first row holds the address and Alter Stand:; its volume
                        // cells receive the old state only once the new state and the totals are
                        // known.
                        var cpHeadRow = worksheet.Row(rowOffset);
                        cpHeadRow.Cell(1).Value = "'" + collectionPoint.Address.Street;
                        cpHeadRow.Cell(2).Value = "'" + collectionPoint.Address.Housenumber;
                        cpHeadRow.Cell(3).Value = "'" + collectionPoint.Address.City;
                        cpHeadRow.Cell(4).Value = "'" + collectionPoint.Address.District;

                        cpHeadRow.Cell(dateColumn).Value = "Alter Stand:";
                        cpHeadRow.Cell(dateColumn).Style.Font.Bold = true;
                        cpHeadRow.Style.Font.FontSize = fontSize;



                        // The detail lines sit two and three rows below the head row in columns 2
                        // to 6, beside the first date pair rather than on rows of their own.
                        var oldMovementsRow = worksheet.Row(rowOffset + 2);
                        oldMovementsRow.Cell(2).Value = "Entleerung:";
                        // Weekdays are joined with slashes by ToShortWeekdayList; the Leerungen
                        // cell lists the point's distinct CollectionsPerYear values, ascending,
                        // joined with semicolons.
                        oldMovementsRow.Cell(3).Value = "'" + ToShortWeekdayList(collectionPoint.Weekdays);
                        oldMovementsRow.Cell(4).Value = "ö/p:";
                        oldMovementsRow.Cell(5).Value = "'" + collectionPoint.OwnerName.ToString();

                        var vatsRow = worksheet.Row(rowOffset + 3);
                        vatsRow.Cell(2).Value = "Leerungen:";
                        vatsRow.Cell(3).Value = collectionPoint.Vats.Select(v => v.CollectionsPerYear).Distinct().OrderBy(x => x).ToStringList(';');
                        vatsRow.Cell(4).Value = "Abholpunkt Beschr.:";
                        worksheet.Range(rowOffset + 3, 5, rowOffset + 3, 6).Merge();
                        vatsRow.Cell(5).Value = "'" + collectionPoint.PickupPointDescription;

                        var detailRange = worksheet.Range(rowOffset + 2, 2, rowOffset + 3, 5);
                        detailRange.Style.Font.Italic = true;
                        detailRange.Style.Font.FontSize = 8;
                        detailRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;

                        // Every volume cell of this head row is written again further down from
                        // volumesNewStand, which holds all volumes.
                        worksheet.Range(rowOffset, volumesStart + 2, rowOffset, totalColumns).Value = 0;
                        int cpTotalRowIndex = rowOffset;
                        var totalRow = worksheet.Row(rowOffset);
                        var cpTotalCountsAdd = new Dictionary<int, int>(volumesCount);
                        var cpTotalCountsSub = new Dictionary<int, int>(volumesCount);

                        // Date pairs start on the row right after the head row.
                        rowOffset++;
                        int firstRowOfCp = rowOffset;
                        foreach (KeyValuePair<DateTime, List<CollectionVatMovement>> movement in movementsGroupedForCollectionPoints[collectionPoint].OrderBy(kv => kv.Key))
                        {
                            // Both rows of the pair start at zero in every volume column, so
                            // volumes without movements that day show 0.
                            worksheet.Range(rowOffset, volumesStart, rowOffset + 1, totalColumns).Value = 0;

                            var addedRow = worksheet.Row(rowOffset);
                            var removedRow = worksheet.Row(rowOffset + 1);
                            // addedRow carries the date and the Ab: label and receives departures;
                            // removedRow carries Zu: and receives arrivals.
                            addedRow.Cell(dateColumn).Value = movement.Key;
                            addedRow.Cell(dateColumn + 1).Value = "Ab:";
                            removedRow.Cell(dateColumn + 1).Value = "Zu:";

                            addedRow.Cell(dateColumn + 1).Style.Font.Bold = true;
                            removedRow.Cell(dateColumn + 1).Style.Font.Bold = true;

                            var addedCounts = new Dictionary<int, int>(volumesCount);
                            var removedCounts = new Dictionary<int, int>(volumesCount);

                            foreach (CollectionVatMovement collectionVatMovement in movement.Value)
                            {
                                // A movement counts as an arrival when this point is its NewPoint,
                                // otherwise as a departure. The cell is rewritten with the running
                                // count on each movement, so after the loop it holds the day's
                                // total; two 240 L arrivals leave 2 in the 240 column of the Zu:
                                // row.
                                if (collectionPoint.Equals(collectionVatMovement.NewPoint))
                                {
                                    addedCounts[collectionVatMovement.Vat.Volume]++;
                                    removedRow.Cell(columnForVolume[collectionVatMovement.Vat.Volume]).Value = addedCounts[collectionVatMovement.Vat.Volume];
                                    cpTotalCountsAdd[collectionVatMovement.Vat.Volume]++;
                                }
                                else
                                {
                                    removedCounts[collectionVatMovement.Vat.Volume]++;
                                    addedRow.Cell(columnForVolume[collectionVatMovement.Vat.Volume]).Value = removedCounts[collectionVatMovement.Vat.Volume];
                                    cpTotalCountsSub[collectionVatMovement.Vat.Volume]++;
                                }
                            }

                            // A grey rule runs under each pair's Zu: row, from the label column to
                            // the last volume column.
                            removedRow.Cells(volumesStart - 1, totalColumns).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                            removedRow.Cells(volumesStart - 1, totalColumns).Style.Border.BottomBorderColor = grey;

                            rowOffset += 2;
                        }
                        // A grey rule under the last pair's date and label columns closes the date
                        // list.
                        worksheet.Range(rowOffset - 1, dateColumn, rowOffset - 1, dateColumn + 1).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                        worksheet.Range(rowOffset - 1, dateColumn, rowOffset - 1, dateColumn + 1).Style.Border.BottomBorderColor = grey;

                        // Gesamt pair: Ab: shows the point's departures over all dates, Zu: its
                        // arrivals. In this layout the grand totals are added up here rather than
                        // per movement.
                        var totalAddRow = worksheet.Row(rowOffset);
                        var totalSubRow = worksheet.Row(rowOffset + 1);
                        totalAddRow.Cell(dateColumn).Value = "Gesamt";
                        totalSubRow.Cell(dateColumn).Value = "Gesamt";
                        totalAddRow.Cell(dateColumn + 1).Value = "Ab:";
                        totalSubRow.Cell(dateColumn + 1).Value = "Zu:";

                        foreach (KeyValuePair<int, int> countSub in cpTotalCountsSub)
                        {
                            totalAddRow.Cell(columnForVolume[countSub.Key]).Value = countSub.Value;
                            totalRowCountsSub[countSub.Key] = totalRowCountsSub[countSub.Key] + countSub.Value;
                        }

                        foreach (KeyValuePair<int, int> countAdd in cpTotalCountsAdd)
                        {
                            totalSubRow.Cell(columnForVolume[countAdd.Key]).Value = countAdd.Value;
                            totalRowCountsAdd[countAdd.Key] = totalRowCountsAdd[countAdd.Key] + countAdd.Value;
                        }

                        worksheet.Range(rowOffset, dateColumn, rowOffset + 1, totalColumns).Style.Font.FontSize = fontSize;
                        worksheet.Range(firstRowOfCp, dateColumn, rowOffset + 1, dateColumn).Style.Font.FontSize = fontSize;
                        worksheet.Range(firstRowOfCp, dateColumn, rowOffset + 1, dateColumn).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                        rowOffset += 2;

                        // The new state counts, per volume, the vats now listed at the point in
                        // one of the moved fractions.
                        Dictionary<int, int> volumesNewStand = new Dictionary<int, int>(volumesCount);
                        foreach (CollectionVat vat in collectionPoint.Vats)
                        {
                            if (fractions.Contains(vat.Fraction))
                                volumesNewStand[vat.Volume]++;
                        }

                        int startSumRow = rowOffset;

                        var newStandRow = worksheet.Row(rowOffset);
                        newStandRow.Cell(dateColumn).Value = "Neuer Stand:";
                        newStandRow.Cells(dateColumn, totalColumns).Style.Font.Bold = true;
                        newStandRow.Cells(dateColumn, totalColumns).Style.Font.FontSize = fontSize;
                        foreach (KeyValuePair<int, int> volumeNewStand in volumesNewStand)
                        {
                            newStandRow.Cell(columnForVolume[volumeNewStand.Key]).Value = volumeNewStand.Value;
                        }
                        // The new-state row gets a grey rule above its counts and another below
                        // its full width.
                        newStandRow.Cells(dateColumn, totalColumns).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                        newStandRow.Cells(dateColumn, totalColumns).Style.Border.TopBorderColor = grey;

                        newStandRow.Cells(1, totalColumns).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                        newStandRow.Cells(1, totalColumns).Style.Border.BottomBorderColor = grey;

                        // The old state is derived backwards from the new one: new minus arrivals
                        // plus departures. Example: 3 vats of 120 L now, 2 arrived and 1 left
                        // gives 3 - 2 + 1 = 2 in the Alter Stand row.
                        foreach (KeyValuePair<int, int> volumeNewStand in volumesNewStand)
                        {
                            totalRow.Cell(columnForVolume[volumeNewStand.Key]).Value = volumeNewStand.Value - cpTotalCountsAdd[volumeNewStand.Key] + cpTotalCountsSub[volumeNewStand.Key];
                        }
                        totalRow.Cells(dateColumn, totalColumns).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                        totalRow.Cells(dateColumn, totalColumns).Style.Border.BottomBorderColor = grey;

                        worksheet.Range(cpTotalRowIndex, volumesStart, startSumRow, totalColumns).Style.Font.FontSize = fontSize;
                        // A spacer row of height 8 separates point blocks.
                        rowOffset++;
                        worksheet.Row(rowOffset).Height = 8;
                        rowOffset++;
                    }
                    else
                    {
                        // Ungrouped layout: one complete block per point and date, with the date
                        // in column 1 of the head row, a single Ab:/Zu: pair and no Gesamt pair.
                        foreach (KeyValuePair<DateTime, List<CollectionVatMovement>> movement in movementsGroupedForCollectionPoints[collectionPoint].OrderBy(kv => kv.Key))
                        {
                            var cpHeadRow = worksheet.Row(rowOffset);
                            cpHeadRow.Cell(1).Value = movement.Key;
                            cpHeadRow.Cell(2).Value = "'" + collectionPoint.Address.Street;
                            cpHeadRow.Cell(3).Value = "'" + collectionPoint.Address.Housenumber;
                            cpHeadRow.Cell(4).Value = "'" + collectionPoint.Address.City;
                            cpHeadRow.Cell(5).Value = "'" + collectionPoint.Address.District;

                            cpHeadRow.Cell(dateColumn).Value = "Alter Stand:";
                            cpHeadRow.Cell(dateColumn).Style.Font.Bold = true;
                            cpHeadRow.Style.Font.FontSize = fontSize;

                            var oldMovementsRow = worksheet.Row(rowOffset + 2);
                            oldMovementsRow.Cell(2).Value = "Entleerung:";
                            oldMovementsRow.Cell(3).Value = "'" + ToShortWeekdayList(collectionPoint.Weekdays);
                            oldMovementsRow.Cell(4).Value = "ö/p:";
                            oldMovementsRow.Cell(5).Value = "'" + collectionPoint.OwnerName.ToString();

                            var vatsRow = worksheet.Row(rowOffset + 3);
                            vatsRow.Cell(2).Value = "Leerungen:";
                            vatsRow.Cell(3).Value = collectionPoint.Vats.Select(v => v.CollectionsPerYear).Distinct().OrderBy(x => x).ToStringList(';');
                            vatsRow.Cell(4).Value = "Abholpunkt Beschr.:";
                            worksheet.Range(rowOffset + 3, 5, rowOffset + 3, 6).Merge();
                            vatsRow.Cell(5).Value = "'" + collectionPoint.PickupPointDescription;

                            var detailRange = worksheet.Range(rowOffset + 2, 2, rowOffset + 3, 5);
                            detailRange.Style.Font.Italic = true;
                            detailRange.Style.Font.FontSize = 8;
                            detailRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;

                            // Here the whole volume range of the head row is zeroed before the old
                            // state overwrites it.
                            worksheet.Range(rowOffset, volumesStart, rowOffset, totalColumns).Value = 0;

                            int cpTotalRowIndex = rowOffset;
                            var totalRow = worksheet.Row(rowOffset);
                            var cpTotalCountsAdd = new Dictionary<int, int>(volumesCount);
                            var cpTotalCountsSub = new Dictionary<int, int>(volumesCount);

                            rowOffset++;

                            worksheet.Range(rowOffset, volumesStart, rowOffset + 1, totalColumns).Value = 0;

                            var addedRow = worksheet.Row(rowOffset);
                            var removedRow = worksheet.Row(rowOffset + 1);
                            
                            addedRow.Cell(dateColumn + 1).Value = "Ab:";
                            removedRow.Cell(dateColumn + 1).Value = "Zu:";

                            addedRow.Cell(dateColumn + 1).Style.Font.Bold = true;
                            removedRow.Cell(dateColumn + 1).Style.Font.Bold = true;

                            var addedCounts = new Dictionary<int, int>(volumesCount);
                            var removedCounts = new Dictionary<int, int>(volumesCount);

                            foreach (CollectionVatMovement collectionVatMovement in movement.Value)
                            {
                                if (collectionPoint.Equals(collectionVatMovement.NewPoint))
                                {
                                    addedCounts[collectionVatMovement.Vat.Volume]++;
                                    removedRow.Cell(columnForVolume[collectionVatMovement.Vat.Volume]).Value = addedCounts[collectionVatMovement.Vat.Volume];
                                    cpTotalCountsAdd[collectionVatMovement.Vat.Volume]++;
                                    // In this layout the grand totals are counted per movement,
                                    // since there is no Gesamt step.
                                    totalRowCountsAdd[collectionVatMovement.Vat.Volume] = totalRowCountsAdd[collectionVatMovement.Vat.Volume] + 1;
                                }
                                else
                                {
                                    removedCounts[collectionVatMovement.Vat.Volume]++;
                                    addedRow.Cell(columnForVolume[collectionVatMovement.Vat.Volume]).Value = removedCounts[collectionVatMovement.Vat.Volume];
                                    cpTotalCountsSub[collectionVatMovement.Vat.Volume]++;
                                    totalRowCountsSub[collectionVatMovement.Vat.Volume] = totalRowCountsSub[collectionVatMovement.Vat.Volume] + 1;
                                }
                            }

                            rowOffset += 2;

                            // The new state again comes from the point's current vats, so every
                            // date block of a point shows the same Neuer Stand.
                            Dictionary<int, int> volumesNewStand = new Dictionary<int, int>(volumesCount);
                            foreach (CollectionVat vat in collectionPoint.Vats)
                            {
                                if (fractions.Contains(vat.Fraction))
                                    volumesNewStand[vat.Volume]++;
                            }

                            {
                                int startSumRow = rowOffset;

                                var newStandRow = worksheet.Row(rowOffset);
                                newStandRow.Cell(dateColumn).Value = "Neuer Stand:";
                                newStandRow.Cells(dateColumn, totalColumns).Style.Font.Bold = true;
                                newStandRow.Cells(dateColumn, totalColumns).Style.Font.FontSize = fontSize;
                                foreach (KeyValuePair<int, int> volumeNewStand in volumesNewStand)
                                {
                                    newStandRow.Cell(columnForVolume[volumeNewStand.Key]).Value = volumeNewStand.Value;
                                }
                                newStandRow.Cells(dateColumn + 1, totalColumns).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                                newStandRow.Cells(dateColumn + 1, totalColumns).Style.Border.TopBorderColor = grey;

                                newStandRow.Cells(1, totalColumns).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                                newStandRow.Cells(1, totalColumns).Style.Border.BottomBorderColor = grey;

                                foreach (KeyValuePair<int, int> volumeNewStand in volumesNewStand)
                                {
                                    // The old state here uses only this date's counts: current
                                    // vats minus this date's arrivals plus its departures.
                                    totalRow.Cell(columnForVolume[volumeNewStand.Key]).Value = volumeNewStand.Value - cpTotalCountsAdd[volumeNewStand.Key] + cpTotalCountsSub[volumeNewStand.Key];
                                }
                                totalRow.Cells(dateColumn + 1, totalColumns).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                                totalRow.Cells(dateColumn + 1, totalColumns).Style.Border.BottomBorderColor = grey;

                                worksheet.Range(cpTotalRowIndex, volumesStart, startSumRow, totalColumns).Style.Font.FontSize = fontSize;
                                rowOffset++;
                                worksheet.Row(rowOffset).Height = 8;
                                rowOffset++;
                            }
                                
                        }
                    }

                    // Progress advances once per collection point in either layout.
                    OnProgressChanged(++rowIndex, collectionPoints.Count, true);
                }

                // Writhe sums on the bottom
                rowOffset++;

                // After one blank row the Summe: rows follow the blocks' order: Ab: with all
                // departures, then Zu: with all arrivals.
                var bottomAddedRow = worksheet.Row(rowOffset);
                var bottomRemovedRow = worksheet.Row(rowOffset + 1);

                bottomAddedRow.Cell(dateColumn).Value = "Summe:";
                bottomRemovedRow.Cell(dateColumn).Value = "Summe:";
                bottomAddedRow.Cell(dateColumn + 1).Value = "Ab:";
                bottomRemovedRow.Cell(dateColumn + 1).Value = "Zu:";

                bottomRemovedRow.Style.Font.FontSize = 10;
                bottomAddedRow.Style.Font.FontSize = 10;
                foreach (KeyValuePair<int, int> count in totalRowCountsSub)
                {
                    bottomAddedRow.Cell(columnForVolume[count.Key]).Value = count.Value;
                }
                foreach (KeyValuePair<int, int> count in totalRowCountsAdd)
                {
                    bottomRemovedRow.Cell(columnForVolume[count.Key]).Value = count.Value;
                }

                // The range ends at dateColumn plus the volume count plus 1, which equals
                // totalColumns.
                var bottomSumRange = worksheet.Range(rowOffset, dateColumn, rowOffset + 1, dateColumn + columnForVolume.Count + 1);
                bottomSumRange.Style.Font.Bold = true;
                bottomSumRange.Style.Font.FontSize = fontSize;
                // Rows 1 to 4 stay visible while scrolling.
                worksheet.SheetView.FreezeRows(4);

                // Landscape pages with margins in inches, and row 4 repeated at the top of each
                // printed page.
                worksheet.PageSetup.PageOrientation = XLPageOrientation.Landscape;
                worksheet.PageSetup.Margins.Left = 0.5;
                worksheet.PageSetup.Margins.Right = 0.5;
                worksheet.PageSetup.Margins.Top = 0.4;
                worksheet.PageSetup.Margins.Bottom = 0.4;
                worksheet.PageSetup.SetRowsToRepeatAtTop(4, 4);

                rowOffset++;


                // Column widths are fitted to their content, then column 1 is widened a little
                // more.
                worksheet.Columns(1, totalColumns).AdjustToContents();
                worksheet.Column(1).Width += 1.5;
                OnMessageAnnounced("Excel-Datei wird gespeichert");
                workbook.SaveAs(filename);
            }

            OnFinished(filename);
        }

        /// <summary>
        /// Files each movement into nested dictionaries by place, then calendar day, once for where
        /// it went and once for where it came from. The destination is NewPoint if set, else
        /// NewVatDepot; the origin is OldPoint if set, else OldVatDepot. A move from one point to
        /// another lands in both points' lists; a move from a depot to a point lands in the depot's
        /// list and the point's. Keys use the place types' own equality.
        /// </summary>
        private void GetMovementsGrouped(IEnumerable<CollectionVatMovement> movements, out Dictionary<zalnetec.awm.Waste.CollectionPoints.CollectionPoint, Dictionary<DateTime, List<CollectionVatMovement>>> groupsForCollectionPoints, out Dictionary<zalnetec.awm.Waste.CollectionVatDepots.CollectionVatDepot, Dictionary<DateTime, List<CollectionVatMovement>>> groupsForDepots)
        {
            groupsForCollectionPoints = new Dictionary<zalnetec.awm.Waste.CollectionPoints.CollectionPoint, Dictionary<DateTime, List<CollectionVatMovement>>>();
            groupsForDepots = new Dictionary<zalnetec.awm.Waste.CollectionVatDepots.CollectionVatDepot, Dictionary<DateTime, List<CollectionVatMovement>>>();
            foreach (CollectionVatMovement movement in movements)
            {
                if (movement.NewPoint != null)
                {
                    if (!groupsForCollectionPoints.ContainsKey(movement.NewPoint)) groupsForCollectionPoints.Add(movement.NewPoint, new Dictionary<DateTime, List<CollectionVatMovement>>());
                    // Timestamp.Date drops the time of day, so all movements of one day share a
                    // list.
                    DateTime date = movement.Timestamp.Date;
                    if (!groupsForCollectionPoints[movement.NewPoint].ContainsKey(date)) groupsForCollectionPoints[movement.NewPoint][date] = new List<CollectionVatMovement>();
                    groupsForCollectionPoints[movement.NewPoint][date].Add(movement);
                }
                else if(movement.NewVatDepot != null)
                {
                    if (!groupsForDepots.ContainsKey(movement.NewVatDepot)) groupsForDepots.Add(movement.NewVatDepot, new Dictionary<DateTime, List<CollectionVatMovement>>());
                    DateTime date = movement.Timestamp.Date;
                    if (!groupsForDepots[movement.NewVatDepot].ContainsKey(date)) groupsForDepots[movement.NewVatDepot][date] = new List<CollectionVatMovement>();
                    groupsForDepots[movement.NewVatDepot][date].Add(movement);
                }

                if (movement.OldPoint != null)
                {
                    if (!groupsForCollectionPoints.ContainsKey(movement.OldPoint)) groupsForCollectionPoints.Add(movement.OldPoint, new Dictionary<DateTime, List<CollectionVatMovement>>());
                    DateTime date = movement.Timestamp.Date;
                    if (!groupsForCollectionPoints[movement.OldPoint].ContainsKey(date)) groupsForCollectionPoints[movement.OldPoint][date] = new List<CollectionVatMovement>();
                    groupsForCollectionPoints[movement.OldPoint][date].Add(movement);
                }
                else if (movement.OldVatDepot != null)
                {
                    if (!groupsForDepots.ContainsKey(movement.OldVatDepot)) groupsForDepots.Add(movement.OldVatDepot, new Dictionary<DateTime, List<CollectionVatMovement>>());
                    DateTime date = movement.Timestamp.Date;
                    if (!groupsForDepots[movement.OldVatDepot].ContainsKey(date)) groupsForDepots[movement.OldVatDepot][date] = new List<CollectionVatMovement>();
                    groupsForDepots[movement.OldVatDepot][date].Add(movement);
                }
            }
        }

        /// <summary>
        /// Joins the weekday names from DayOfWeekHelper with slashes in the order given; an empty
        /// sequence yields an empty string.
        /// </summary>
        private string ToShortWeekdayList(IEnumerable<DayOfWeek> days)
        {
            List<string> weekdays = new List<string>();
            foreach (DayOfWeek day in days)
            {
                weekdays.Add(DayOfWeekHelper.ToString(day));
            }
            return string.Join("/", weekdays);
        }
    }
}
