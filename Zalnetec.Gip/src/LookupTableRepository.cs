/*
 * Serves key/value lookup tables, either from a fixed in-memory list for the interest bit table or
 * by streaming a semicolon-delimited CSV file filtered by table name. The constructor checks that
 * the file exists, so a missing file fails when the repository is built rather than on first read.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using CsvHelper;
using CsvHelper.Configuration;
using Zalnetec.Gip.Models;

namespace Zalnetec.Gip;

/// <summary>
/// Data access to the lookup table lookup_tabellen.csv and the built-in interest bit lookup table.
/// </summary>
public sealed class LookupTableRepository
{
    private const string LookupTableFileName = "lookup_tabellen.csv";

    private readonly string _filePath;

    /// <summary>
    /// Columns are read by header name below, so the file must start with a header row.
    /// </summary>
    private readonly CsvConfiguration _csvConfiguration = new(CultureInfo.InvariantCulture) { HasHeaderRecord = true, Delimiter = ";" };

    public LookupTableRepository(string directory)
    {
        _filePath = Path.Combine(directory, LookupTableFileName);
        if (!File.Exists(_filePath))
        {
            throw new Exception($"Die Datei '{LookupTableFileName}' wurde in Verzeichnis '{directory}' nicht gefunden!");
        }
    }

    public async IAsyncEnumerable<LookupTableEntry> GetLookupTable(LookupTableName tableName)
    {
        // This table never opens the CSV file.
        if (tableName == LookupTableName.INTREST_BIT)
        {
            foreach (var entry in intrestBitLookupTable)
            {
                yield return entry;
            }
        }
        else
        {
            // Each call opens the file anew and scans every row; the reader is disposed when
            // enumeration ends or is abandoned.
            using var reader = new StreamReader(_filePath);
            using var csv = new CsvReader(reader, _csvConfiguration);

            // The first read loads the header row, and ReadHeader registers its column names so
            // GetField can look fields up by name.
            await csv.ReadAsync();
            csv.ReadHeader();
            while (await csv.ReadAsync())
            {
                // Matching compares against the enum member name exactly, so a row's lut_type must
                // read e.g. REGIONAL_CODE with the same casing.
                if (csv.GetField<string>("lut_type") == tableName.ToString())
                {
                    yield return new LookupTableEntry { Key = csv.GetField<string>("code"), Value = csv.GetField<string>("long_name") };
                }
            }
        }
    }

    /// <summary>
    /// Lookuptable und Entries beschrieben im Dokument "Übersicht GIP-Datensätze eBGL 3.0.5."
    /// (GMSI-1148037809-75).
    /// </summary>
    private static readonly List<LookupTableEntry> intrestBitLookupTable = new(8){
        new LookupTableEntry { Key = "0", Value = "Fußgänger" },
        new LookupTableEntry { Key = "1", Value = "Radfahrer" },
        new LookupTableEntry { Key = "2", Value = "PKW" },
        new LookupTableEntry { Key = "3", Value = "Bus" },
        new LookupTableEntry { Key = "4", Value = "Eisenbahn" },
        new LookupTableEntry { Key = "5", Value = "Straßenbahn" },
        new LookupTableEntry { Key = "6", Value = "U-Bahn" },
        new LookupTableEntry { Key = "7", Value = "Schiff" }
    };
}
