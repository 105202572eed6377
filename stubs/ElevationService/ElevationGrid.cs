// Stand-in of the elevation web service: the elevation model, an ESRI ASCII grid in WGS84 degrees
// (header ncols, nrows, xllcorner|xllcenter, yllcorner|yllcenter, cellsize, optional NODATA_value,
// then the rows from north to south), interpolated bilinearly between cell centres.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ElevationService
{
    public sealed class ElevationGrid
    {
        private readonly int _columns;
        private readonly int _rows;
        private readonly double _westCentre;
        private readonly double _southCentre;
        private readonly double _cellSize;
        private readonly double[,] _heights;
        private readonly double? _noData;

        private ElevationGrid(int columns, int rows, double westCentre, double southCentre, double cellSize, double? noData, double[,] heights)
        {
            _columns = columns;
            _rows = rows;
            _westCentre = westCentre;
            _southCentre = southCentre;
            _cellSize = cellSize;
            _noData = noData;
            _heights = heights;
        }

        /// <summary>Cell size in metres at the equator, reported as the resolution of each result.</summary>
        public double ResolutionInMeters => _cellSize * 111319.49;

        public static ElevationGrid Load(string path)
        {
            using (var reader = new StreamReader(path))
            {
                return Parse(reader.ReadToEnd());
            }
        }

        public static ElevationGrid Parse(string text)
        {
            var tokens = text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var header = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            var index = 0;
            while (index < tokens.Length && char.IsLetter(tokens[index][0]))
            {
                header[tokens[index]] = double.Parse(tokens[index + 1], CultureInfo.InvariantCulture);
                index += 2;
            }

            var columns = (int)header["ncols"];
            var rows = (int)header["nrows"];
            var cellSize = header["cellsize"];
            var westCentre = header.TryGetValue("xllcenter", out var x) ? x : header["xllcorner"] + cellSize / 2;
            var southCentre = header.TryGetValue("yllcenter", out var y) ? y : header["yllcorner"] + cellSize / 2;
            double? noData = header.TryGetValue("nodata_value", out var nd) ? nd : (double?)null;
            if (tokens.Length - index != columns * rows)
            {
                throw new InvalidDataException($"The grid holds {tokens.Length - index} values instead of {columns * rows}.");
            }

            var heights = new double[rows, columns];
            for (var row = 0; row < rows; row++)
            {
                for (var column = 0; column < columns; column++)
                {
                    // The first row of the file is the northernmost; row 0 of the array is the southernmost.
                    heights[rows - 1 - row, column] = double.Parse(tokens[index++], CultureInfo.InvariantCulture);
                }
            }

            return new ElevationGrid(columns, rows, westCentre, southCentre, cellSize, noData, heights);
        }

        /// <summary>
        /// Height at the position, or null outside the grid or next to a cell without data.
        /// </summary>
        public double? GetElevation(double latitude, double longitude)
        {
            var column = (longitude - _westCentre) / _cellSize;
            var row = (latitude - _southCentre) / _cellSize;
            if (column < 0 || row < 0 || column > _columns - 1 || row > _rows - 1)
            {
                return null;
            }

            var column0 = Math.Min((int)column, Math.Max(_columns - 2, 0));
            var row0 = Math.Min((int)row, Math.Max(_rows - 2, 0));
            var column1 = Math.Min(column0 + 1, _columns - 1);
            var row1 = Math.Min(row0 + 1, _rows - 1);
            var fx = column - column0;
            var fy = row - row0;
            var corners = new[] { _heights[row0, column0], _heights[row0, column1], _heights[row1, column0], _heights[row1, column1] };
            foreach (var corner in corners)
            {
                if (_noData.HasValue && corner == _noData.Value)
                {
                    return null;
                }
            }

            var south = corners[0] + (corners[1] - corners[0]) * fx;
            var north = corners[2] + (corners[3] - corners[2]) * fx;
            return south + (north - south) * fy;
        }
    }
}
