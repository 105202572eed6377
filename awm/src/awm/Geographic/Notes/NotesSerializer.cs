/*
 * Exports notes as xlsx or csv from one three-column table holding status, group and description.
 * Write chooses the format by the file name's ending and delegates to WriteXlsx or WriteCsv. Both
 * of these build the table through CreateTable, and only the CSV path wraps each cell in double
 * quotes.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using zalnetec.awm.Geographic.Notes;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Zennetia.SyraLor;

namespace zalnetec.awm.Geographic.Notes
{
    public class NotesSerializer
    {
        public DataTable CreateTable(IEnumerable<Note> notes, bool wrapTextInQuotations)
        {
            var table = new DataTable("Notizen");

            table.Columns.Add("Status");
            table.Columns.Add("Gruppe");
            table.Columns.Add("Beschreibung");

            foreach (var note in notes)
            {
                var status = note.EditState.GetDescription();
                var group = note.Group;
                var description = note.Description;

                // Example: group Gruppe becomes "Gruppe" with the quotes as part of the cell text.
                // The xlsx export passes false, so its cells stay unquoted.
                if (wrapTextInQuotations)
                {
                    status = "\"" + status + "\"";
                    group = "\"" + group + "\"";
                    description = "\"" + description + "\"";
                }

                // Values are added in column order: status, group, description.
                table.Rows.Add(new object[]
                {
                    status, 
                    group,
                    description
                });
            }

            return table;
        }

        public void WriteXlsx(IEnumerable<Note> notes, string filename)
        {
            var table = CreateTable(notes, false);
            var serializer = new DataTableExcelSerializer();
            serializer.Write(table, filename, 0, "Notizen");
        }

        public void WriteCsv(IEnumerable<Note> notes, string filename)
        {
            var table = CreateTable(notes, true);
            var serializer = new DataTableCsvSerializer();
            // Fields are separated by ';'.
            serializer.Write(table, filename, ";");
        }

        public void Write(IEnumerable<Note> notes, string filename)
        {
            // The check is a case-sensitive suffix test without the dot. "notes.XLSX" therefore
            // falls through to the exception, while any name ending in the letters "xlsx" matches.
            if (filename.EndsWith("xlsx"))
            {
                WriteXlsx(notes, filename);
            }
            else if (filename.EndsWith("csv"))
            {
                WriteCsv(notes, filename);
            }
            else
            {
                // Path.GetExtension includes the dot, so "notes.txt" reports '.txt'.
                throw new NotSupportedException("Dateien vom Format '" + Path.GetExtension(filename) + "' werden nicht unterstützt!");
            }
        }
    }
}
