/*
 * Packs several sprite images into one sheet and merges their JSON metadata into one object. The
 * constructor only uses the given sizes and each sprite's ".json" file. It lays sprites out left
 * to right in rows as wide as the widest sprite, and starts a new row when the next sprite would
 * overflow. It records each offset and shifts every JSON entry's x and y by that offset.
 * SheetImage later reads each ".png" and draws it at the recorded offset. Offsets and the
 * file-name list are filled in the same order, and the drawing relies on that.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Nii.JSON;

namespace NativeInterop
{
    internal class SpriteSheet
    {
        public Size Dimensions { get; private set;}

        public List<SpriteOffset> Offsets { get; private set; }

        private readonly List<string> _individualSpriteFileNames;

        public SpriteSheet(List<KeyValuePair<string, Size>> spriteFileNamesToScale)
        {
            // Kept in input order so that index i here matches Offsets[i] when the sheet is drawn.
            _individualSpriteFileNames = spriteFileNamesToScale.ConvertAll(x => x.Key);
            Offsets = new List<SpriteOffset>();
            Json = new JSONObject();
            // calculate dimensions to create sprite sheet
            int newSheetWidth = MathUtil.Max(spriteFileNamesToScale.ConvertAll((x) => x.Value.Width).ToArray());
            int lastCellOffsetX = 0;
            int lastCellOffsetY = 0;
            int largestItemHeightInThisRow = 0;
            foreach (var spriteToScale in spriteFileNamesToScale)
            {
                var filename = spriteToScale.Key;
                var bitmapSize = spriteToScale.Value;
                int bitmapWidth = bitmapSize.Width;
                int bitmapHeight = bitmapSize.Height;

                // Example with widths 40, 30, 20 and heights 10, 15, 5 gives a sheet width of 40.
                // The sprites land at (0,0), (0,10) and (0,25), and the sheet is 40 by 30.
                if (lastCellOffsetX + bitmapWidth > newSheetWidth)
                {
                    lastCellOffsetX = 0;
                    lastCellOffsetY += largestItemHeightInThisRow;
                    largestItemHeightInThisRow = 0;
                }
                Offsets.Add(new SpriteOffset(filename, lastCellOffsetX, lastCellOffsetY));

                var jsonToMerge = new JSONObject(File.ReadAllText(filename + ".json"));
                foreach (var key in jsonToMerge.Keys)
                {
                    var subJson = jsonToMerge.get<JSONObject>(key);
                    // Moves each entry's coordinates from its own image into sheet space.
                    subJson.put("x", subJson.get<int>("x") + lastCellOffsetX);
                    subJson.put("y", subJson.get<int>("y") + lastCellOffsetY);
                    // When two sprite files share a key, the later one replaces the earlier entry.
                    Json.put(key, subJson);
                }

                largestItemHeightInThisRow = MathUtil.Max(largestItemHeightInThisRow, bitmapHeight);
                lastCellOffsetX += bitmapWidth;
            }
            // The height adds the tallest item of the last row, which the loop has not yet added
            // to lastCellOffsetY.
            Dimensions = new Size(newSheetWidth, lastCellOffsetY + largestItemHeightInThisRow);
        }


        public JSONObject Json { get; private set; }

        /// <summary>
        /// Each read reloads every ".png" from disk and returns a new Bitmap, which the caller must
        /// dispose.
        /// </summary>
        public Bitmap SheetImage
        {
            get
            {
                var combinedImage = new Bitmap(Dimensions.Width, Dimensions.Height);
                using (var graphics = Graphics.FromImage(combinedImage))
                {
                    for (var i = 0; i < Offsets.Count; ++i)
                    {
                        using (var bitmap = new Bitmap(_individualSpriteFileNames[i] + ".png"))
                        {
                            graphics.DrawImage(bitmap, Offsets[i].X, Offsets[i].Y);
                        }
                    }
                }
                return combinedImage;
            }
        }
    }
}
