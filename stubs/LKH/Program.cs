// Stand-in of the LKH solver program (lkh.exe) that awm's LKHSolver starts with its parameter file: reads
// PROBLEM_FILE (a TSP or ATSP with EDGE_WEIGHT_TYPE EXPLICIT and EDGE_WEIGHT_FORMAT FULL_MATRIX), TOUR_FILE and
// RUNS, computes a short tour (nearest neighbour from RUNS start nodes, improved by segment reversals and moves
// of segments of any length in their direction, on the asymmetric costs) and writes it to TOUR_FILE as LKH does
// (TOUR_SECTION, nodes from 1, -1).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LKH
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                var parameters = ReadKeyValues(File.ReadAllLines(args.Single()), '=');
                var matrix = ReadProblem(parameters["PROBLEM_FILE"]);
                // RUNS defaults to 10, as in LKH.
                var runs = parameters.TryGetValue("RUNS", out var value) ? int.Parse(value) : 10;
                var tour = Solve(matrix, runs);
                var lines = new List<string>
                {
                    "NAME : " + Path.GetFileNameWithoutExtension(parameters["PROBLEM_FILE"]) + ".tour",
                    "COMMENT : Length = " + Cost(matrix, tour),
                    "TYPE : TOUR",
                    "DIMENSION : " + tour.Length,
                    "TOUR_SECTION"
                };
                lines.AddRange(tour.Select(node => (node + 1).ToString()));
                lines.Add("-1");
                lines.Add("EOF");
                File.WriteAllLines(parameters["TOUR_FILE"], lines);
                return 0;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("lkh: " + exception.Message);
                return 1;
            }
        }

        /// <summary>"KEY = value" or "KEY: value" lines, keys in upper case.</summary>
        private static Dictionary<string, string> ReadKeyValues(IEnumerable<string> lines, char separator)
        {
            return lines.Select(line => line.Split(new[] { separator }, 2)).Where(parts => parts.Length == 2)
                .GroupBy(parts => parts[0].Trim().ToUpperInvariant()).ToDictionary(group => group.Key, group => group.First()[1].Trim());
        }

        private static long[,] ReadProblem(string path)
        {
            var lines = File.ReadAllLines(path);
            var section = Array.FindIndex(lines, line => line.Trim() == "EDGE_WEIGHT_SECTION");
            var header = ReadKeyValues(lines.Take(Math.Max(section, 0)), ':');
            if (section < 0 || header["EDGE_WEIGHT_TYPE"] != "EXPLICIT" || header["EDGE_WEIGHT_FORMAT"] != "FULL_MATRIX")
            {
                throw new NotSupportedException("only EXPLICIT FULL_MATRIX problems are read");
            }

            var n = int.Parse(header["DIMENSION"]);
            var weights = lines.Skip(section + 1).TakeWhile(line => line.Trim() != "EOF")
                .SelectMany(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Select(long.Parse).ToList();
            if (weights.Count != n * n)
            {
                throw new InvalidDataException($"{weights.Count} weights for dimension {n}");
            }

            var matrix = new long[n, n];
            for (var i = 0; i < n * n; i++)
            {
                matrix[i / n, i % n] = weights[i];
            }

            return matrix;
        }

        private static int[] Solve(long[,] matrix, int runs)
        {
            var n = matrix.GetLength(0);
            int[] best = null;
            var starts = Math.Max(1, Math.Min(runs, n));
            for (var run = 0; run < starts; run++)
            {
                var tour = NearestNeighbour(matrix, run * n / starts);
                while (Reverse(matrix, tour) | Move(matrix, tour))
                {
                }

                if (best == null || Cost(matrix, tour) < Cost(matrix, best))
                {
                    best = tour;
                }
            }

            return best;
        }

        private static int[] NearestNeighbour(long[,] matrix, int start)
        {
            var n = matrix.GetLength(0);
            var tour = new List<int> { start };
            var open = Enumerable.Range(0, n).Where(node => node != start).ToList();
            while (open.Count > 0)
            {
                var next = open.OrderBy(node => matrix[tour[tour.Count - 1], node]).First();
                tour.Add(next);
                open.Remove(next);
            }

            return tour.ToArray();
        }

        private static long Cost(long[,] matrix, int[] tour)
        {
            return Enumerable.Range(0, tour.Length).Sum(i => matrix[tour[i], tour[(i + 1) % tour.Length]]);
        }

        /// <summary>
        /// Applies the first reversal of a segment tour[i..j] that shortens the tour. The segment's own arcs change
        /// direction, so their costs are summed both ways.
        /// </summary>
        private static bool Reverse(long[,] matrix, int[] tour)
        {
            var n = tour.Length;
            for (var i = 1; i < n - 1; i++)
            {
                long forward = 0, backward = 0;
                for (var j = i + 1; j < n; j++)
                {
                    forward += matrix[tour[j - 1], tour[j]];
                    backward += matrix[tour[j], tour[j - 1]];
                    int a = tour[i - 1], b = tour[(j + 1) % n];
                    if (matrix[a, tour[j]] + matrix[tour[i], b] + backward < matrix[a, tour[i]] + matrix[tour[j], b] + forward)
                    {
                        Array.Reverse(tour, i, j - i + 1);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the first move of a segment of any length, in its direction, between two other
        /// neighbours that shortens the tour.
        /// </summary>
        private static bool Move(long[,] matrix, int[] tour)
        {
            var n = tour.Length;
            for (var length = 1; length < n - 1; length++)
            {
                for (var s = 0; s + length <= n; s++)
                {
                    int first = tour[s], last = tour[s + length - 1], p = tour[(s - 1 + n) % n], q = tour[(s + length) % n];
                    for (var k = 0; k < n; k++)
                    {
                        int x = tour[k], y = tour[(k + 1) % n];
                        if (k >= s - 1 && k < s + length || s == 0 && k == n - 1)
                        {
                            continue;
                        }

                        if (matrix[p, q] + matrix[x, first] + matrix[last, y] < matrix[p, first] + matrix[last, q] + matrix[x, y])
                        {
                            var list = tour.ToList();
                            var segment = list.GetRange(s, length);
                            list.RemoveRange(s, length);
                            list.InsertRange(list.IndexOf(x) + 1, segment);
                            list.CopyTo(tour);
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
