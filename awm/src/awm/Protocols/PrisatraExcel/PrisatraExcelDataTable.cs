/*
 * Writes the rows to a text file, one serialized row per line, in the system default encoding,
 * replacing any existing file. Each row serializes itself using the three fill behaviors held by
 * the table. When either sums or averages are requested, the first row is treated as a header: it
 * is written with a Variable sum behavior and a skipped average, while every later row gets the
 * configured behaviors.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Protocols.PrisatraExcel
{
    public class PrisatraExcelDataTable
    {
        public List<PrisatraExcelRow> Rows { get; set; } = new List<PrisatraExcelRow>();

        public PrisatraExcelRow.CellFillBehavior LabelBehavior { get; set; }

        public PrisatraExcelRow.CellFillBehavior AverageBehavior { get; set; }

        public PrisatraExcelRow.CellFillBehavior SumBehavior { get; set; }


        public void Write(string filename)
        {
            var first = true;
            using (var stream = new StreamWriter(filename, false, Encoding.Default))
            {
                foreach (var row in Rows)
                {
                    if (first && (SumBehavior != PrisatraExcelRow.CellFillBehavior.Skip ||
                        AverageBehavior != PrisatraExcelRow.CellFillBehavior.Skip))
                    {
                        stream.WriteLine(row.Serialize(LabelBehavior, PrisatraExcelRow.CellFillBehavior.Variable,
                            PrisatraExcelRow.CellFillBehavior.Skip));
                    }
                    else
                    {
                        stream.WriteLine(row.Serialize(LabelBehavior, SumBehavior, AverageBehavior));
                    }

                    first = false;
                }
            }
        }
    }
}
