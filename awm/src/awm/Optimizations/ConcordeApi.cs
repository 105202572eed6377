/*
 * Runs the external concorde.exe solver on a distance matrix. CreateFile writes the matrix as a
 * TSPLIB-style problem file with explicit full-matrix weights. Call then starts the executable,
 * found under the application directory, on that file with an output path, and relays each printed
 * line through the Verbose message event. CalculateM stands apart: it derives one integer from a
 * matrix's largest weights and touches no file.
 */
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.IO;
using zalnetec.awm.Waste;
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;

namespace zalnetec.awm.Optimizations
{
    public class ConcordeApi : Verbose
    {
        #region Fields

        public const string EDGE_WEIGHT_TYPE_EXPLICIT = "EXPLICIT";
        public const string EDGE_WEIGHT_FORMAT_FULL_MATRIX = "FULL_MATRIX";
        public const string EDGE_DATA_FORMAT_EDGE_LIST = "EDGE_LIST";
        public const string EDGE_WEIGHT_SECTION = "EDGE_WEIGHT_SECTION";
        public const string EOF = "EOF";
        public string TYPE_TSP = "TSP";

        #endregion

        #region Constructors

        public ConcordeApi() : base(false)
        {
        }

        #endregion
        #region Methods

        private static string GetConcordeExecutable()
        {
            DirectoryInfo d = new DirectoryInfo(ApplicationHelper.GetApplicationDirectory());

            return Zalnetec.Library.IO.FileHelper.FindFile("concorde.exe", d, true);
        }

        /// <summary>
        /// The existing file is overwritten, because append is false. DIMENSION is the row count
        /// and the body writes dim×dim values, so the matrix must be square. Each row ends with a
        /// trailing space before its line break, and EOF closes the file.
        /// </summary>
        public void CreateFile(string filename, int[,] matrix)
        {
            StreamWriter writer = new StreamWriter(filename, false);
            writer.WriteLine($"NAME: atsp");
            writer.WriteLine($"TYPE: {TYPE_TSP}");
            writer.WriteLine($"DIMENSION: {matrix.GetLength(0)}");
            writer.WriteLine($"EDGE_WEIGHT_TYPE: {EDGE_WEIGHT_TYPE_EXPLICIT}");
            writer.WriteLine($"EDGE_WEIGHT_FORMAT: {EDGE_WEIGHT_FORMAT_FULL_MATRIX}");
            writer.WriteLine($"EDGE_DATA_FORMAT: {EDGE_DATA_FORMAT_EDGE_LIST}");
            writer.WriteLine(EDGE_WEIGHT_SECTION);

            int dim = matrix.GetLength(0);
            for (int i = 0; i < dim; i++)
            {
                for (int j = 0; j < dim; j++)
                {
                    writer.Write(matrix[i, j] + " ");
                }

                writer.WriteLine();
            }

            writer.WriteLine(EOF);
            writer.Close();
        }

        /// <summary>
        /// Flattens all dim×dim weights, sorts them in ascending order and sums the dim largest.
        /// Example: [[0,5],[3,0]] flattens to 0,5,3,0 and sorts to 0,0,3,5; the loop takes indices
        /// 3 and 2 and gives 8. Matrices with fewer than 10 rows are capped at 32768; larger ones
        /// are not capped.
        /// </summary>
        public int CalculateM(int[,] matrix)
        {
            int m = 0;
            int[] weights = new int[matrix.GetLength(0) * matrix.GetLength(0)];
            int weightsFlatCnt = 0;
            
            for (int row = 0; row < matrix.GetLength(0); row++)
            {
                for (int column = 0; column < matrix.GetLength(0); column++)
                {
                    weights[weightsFlatCnt] = matrix[row, column];
                    weightsFlatCnt++;
                }
            }

            Array.Sort(weights);

            // The bound j > length − dim − 1 stops after exactly dim steps, counting down from the
            // last index.
            for (int j = weights.GetLength(0) - 1; j > weights.GetLength(0) - matrix.GetLength(0) - 1; j--)
            {
                m += weights[j];
            }

            if (matrix.GetLength(0) < 10)
            {
                int max = 32768;

                if (m > max)
                {
                    m = max;
                }
            }

            return m;
        }

        public void Call(string inputFilename, string outputFilename, string arguments)
        {
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo(GetConcordeExecutable());
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.CreateNoWindow = true;
            
            // The command line is -o "output" arguments "input", with backslashes in both paths
            // turned into forward slashes.
            startInfo.Arguments = $"-o \"{outputFilename.Replace('\\', '/')}\" {arguments} \"{inputFilename.Replace('\\', '/')}\"";
            process.StartInfo = startInfo;
            process.Start();
            String line = null;

            // Standard output is read to its end first and standard error after it. Only when both
            // streams are closed does the method wait for exit, so the caller is blocked for the
            // whole run.
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                OnMessageAnnounced(line);
            }

            while ((line = process.StandardError.ReadLine()) != null)
            {
                OnMessageAnnounced(line);
            }
            
            process.WaitForExit();
            process.Dispose();
        }

        #endregion
    }
}
