/*
 * Reads semicolon-separated meta data lines from a file into TrackingMetaData records. A line
 * without a date, without a vehicle plate, with too few fields or with an unreadable date is
 * skipped. A missing tour or a bad weight is only reported, and the line is kept. Messages are
 * collected per line number in a report that each Read starts afresh and that Report returns
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.IO;

namespace zalnetec.awm.Transport.Trackings.Serialization {
  /// <summary>
  /// Ein Serializer, der Trackings-Metadaten aus einer CSV-Datei importieren kann.
  /// </summary>
  public class TrackingMetaDataSerializer {

    /// <summary>
    /// Semicolon is the only field separator; a field with a quoted semicolon inside is split too.
    /// </summary>
    private Char[] delimiters = new char[] { ';' };
    private StringBuilder report = new StringBuilder();

    /// <summary>
    /// Field positions in a split line. Only DATE, PLATE, TOUR and WEIGHT1 to WEIGHT3 are read.
    /// </summary>
    private const int DATE = 0;
    private const int WEEKDAY = 1;
    private const int PLATE = 2;
    private const int TOUR = 3;
    private const int LOADERS = 4;
    private const int WEIGHT1 = 5;
    private const int WEIGHT2 = 6;
    private const int WEIGHT3 = 7;
    private const int TAGS = 8;

    /// <summary>
    /// Holds the messages of the most recent Read only, because Read replaces the builder.
    /// </summary>
    public string Report {
      get { return report.ToString(); }
    }

    public IList<TrackingMetaData> Read(string filename, bool skipHeader) {

      List<TrackingMetaData> data = new List<TrackingMetaData>();
      report = new System.Text.StringBuilder();
      // The line counter is used in the report messages and in the wrapping exception text.
      int line = 0;

      if (FileHelper.IsOpen(filename)) {
        throw new UserErrorException("Die Datei ist in einem anderen Programm geöffnet!");
      }

      try {

        //öffne die Datei zum Lesen
        if (FileHelper.IsOpen(filename)) {
          throw new UserErrorException("Die Datei ist in einem anderen Programm geöffnet!");
        }

        using (var reader = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read), Encoding.Default)) {

          ++line;

          if (skipHeader)
            reader.ReadLine();

          string zeile = null;
          while ((zeile = reader.ReadLine()) != null) {
            ++line;
            // Empty lines are skipped without a report entry, but they still advance the line
            // counter.
            if (string.IsNullOrEmpty(zeile))
              continue;

            string[] array = zeile.Split(delimiters);

            // Zeile ungültig, wenn sie weniger als 8 Elemente enthält
            if (array.Length < 8) {
              report.AppendFormat("Zeile {0} enthält zu wenig Datensätze und wird ignoriert.\r\n", line);
              continue;
            }
            if (array.IsEmpty()) {
              report.AppendFormat("Zeile {0} enthält keine Datensätze und wird ignoriert.\r\n", line);
              continue;
            }

            TrackingMetaData current = new TrackingMetaData();

            // Datum
            if (string.IsNullOrEmpty(array[DATE])) {
              report.AppendFormat("Zeile {0} enthält kein Datum und wird ignoriert.\r\n", line);
              continue;
            }
            if (string.IsNullOrEmpty(array[PLATE])) {
              report.AppendFormat("Zeile {0} enthält kein Fahrzeug und wird ignoriert.\r\n", line);
              continue;
            }
            // Accepts only dd.MM.yyyy, e.g. "05.03.2021"; any other format is reported and the
            // line is ignored.
            DateTime date;
            if (!DateTime.TryParseExact(array[DATE], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) {
              report.AppendFormat("Zeile {0} enthält ein ungültiges Datum und wird ignoriert.\r\n", line);
              continue;
            }
            current.Date = date;
            current.VehiclePlate = array[PLATE];

            // Tour
            if (!string.IsNullOrEmpty(array[TOUR]))
              current.TourName = array[TOUR];
            else {
              report.AppendFormat("Zeile {0} enthält keine Tourenbezeichnung und wird ignoriert.\r\n", line);
            }

            // Weight 1
            if (!string.IsNullOrEmpty(array[WEIGHT1])) {
              if (array[WEIGHT1].IsInteger()) {
                current.Weight1 = array[WEIGHT1].ToInt(0);
              } else {
                report.AppendFormat("Zeile {0} enthält ein ungültiges Entleergewicht in Spalte KG1.\r\n", line);
              }
            }

            // Weight 2
            if (!string.IsNullOrEmpty(array[WEIGHT2])) {
              if (array[WEIGHT2].IsInteger()) {
                current.Weight2 = array[WEIGHT2].ToInt(0);
              } else {
                report.AppendFormat("Zeile {0} enthält ein ungültiges Entleergewicht in Spalte KG2.\r\n", line);
              }
            }

            // Weight 3
            if (!string.IsNullOrEmpty(array[WEIGHT3])) {
              if (array[WEIGHT3].IsInteger()) {
                current.Weight3 = array[WEIGHT3].ToInt(0);
              } else {
                report.AppendFormat("Zeile {0} enthält ein ungültiges Entleergewicht in Spalte KG3.\r\n", line);
              }
            }

            data.Add(current);
          }
        }
      } catch (Exception ex) {
        // Any exception raised inside the try, including the open-file check and I/O errors, is
        // rethrown wrapped with the current line count.
        throw new Exception("Fehler beim Lesen der Begleitdaten in Zeile " + line.ToString(), ex);
      }

      return data;
    }

  }
}
