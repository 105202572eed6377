/*
 * Writes analysis results to a semicolon-separated text file. A subclass turns the results into a
 * two-dimensional string table, and Write emits that table row by row.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace zalnetec.awm.Analysis
{
    /// <summary>
    ///     Basisklasse für die Serialisierung der Ergebnisse einer <see cref="AnalysisBase{T,U}"/>.
    /// </summary>
    public abstract class AnalysisResultSerializerBase<T> where T : AnalysisResultBase
    {
        protected abstract string[,] GetResultDataInTableFormat(IEnumerable<T> results);

        public void Write(string filename, IEnumerable<T> results)
        {
            var data = GetResultDataInTableFormat(results);
            // A null table writes nothing and creates no file.
            if (data != null)
            {
                // Overwrites any existing file and uses Encoding.Default.
                using (var writer = new StreamWriter(filename, false, Encoding.Default))
                {
                    // Dimension 0 holds the rows and dimension 1 the columns.
                    for (var row = 0; row < data.GetLength(0); row++)
                    {
                        for (var column = 0; column < data.GetLength(1); column++)
                        {
                            // Every cell, including the last one in a row, is followed by a
                            // semicolon, so cells a, b and c produce the line "a;b;c;".
                            writer.Write(data[row, column] + ";");
                        }
                        writer.WriteLine();
                    }
                }
            }
        }
    }
}
