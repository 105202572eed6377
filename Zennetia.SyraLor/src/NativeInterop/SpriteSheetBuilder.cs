/*
 * Builds the image and the JSON for a sprite request from sprite files under
 * StyleCatalog.SpriteDirectory. A resource name such as "a_b.3" loses its numeric version, its
 * underscores become path separators, and imageName is added to form a file base. That base must
 * have both a ".png" and a ".json" file. If the request names one distinct sprite, its files are
 * returned directly. Otherwise the distinct sprites are measured and packed by SpriteSheet. PNG
 * sizes are cached in a static dictionary shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Nii.JSON;

namespace NativeInterop
{
    internal class SpriteSheetBuilder
    {
        /// <summary>
        /// The name must end with a dot and digits; only the text before that suffix is kept, so
        /// "icons_road.3" yields "icons_road".
        /// </summary>
        private static readonly Regex SpriteNameRegex = new Regex("(?<resourceName>.+)\\.[0-9]+$");
        private static readonly object SizeCacheLock = new object();
        /// <summary>
        /// Static and shared across threads; every access goes through SizeCacheLock.
        /// </summary>
        private static Dictionary<string, Size> ImageSizeCache = new Dictionary<string, Size>();

        private const string JsonExtension = ".json";
        private const string PngExtension = ".png";

        private static readonly string[] SpriteExtensions = new[]
        {
            PngExtension,
            JsonExtension,
        };

        public static Bitmap BuildBitmap(string[] spriteResourceNames, string imageName)
        {
            SpriteSheet spriteSheet;
            // Repeated names count once, so ["x.1", "x.1"] takes the single-file path and skips
            // building a sheet.
            var distinctSpriteCount = new Set<string>(spriteResourceNames).Count;
            if (distinctSpriteCount == 1)
            {
                var spriteFileNameBase = GetSpriteFileNameBase(spriteResourceNames[0], imageName);
                return new Bitmap(spriteFileNameBase + PngExtension);
            }
            // BuildBitmap and BuildJson each build their own sheet, so requesting both lays out
            // the same sprites twice.
            spriteSheet = CreateSpriteSheet(spriteResourceNames, imageName);
            return spriteSheet.SheetImage;
        }

        public static JSONObject BuildJson(string[] spriteResourceNames, string imageName)
        {
            SpriteSheet spriteSheet;
            var distinctSpriteCount = new Set<string>(spriteResourceNames).Count;
            if (distinctSpriteCount == 1)
            {
                string spriteFileNameBase = GetSpriteFileNameBase(spriteResourceNames[0], imageName);
                var result = new JSONObject(File.ReadAllText(spriteFileNameBase + JsonExtension));
                return result;
            }
            spriteSheet = CreateSpriteSheet(spriteResourceNames, imageName);
            return spriteSheet.Json;
        }

        private static SpriteSheet CreateSpriteSheet(string[] spriteResourceNames, string imageName)
        {
            var uniqueSpriteResourceNames = GetUniqueSpriteFileNameBases(spriteResourceNames, imageName);

            List<KeyValuePair<string, Size>> sprites = new List<KeyValuePair<string, Size>>();
            foreach (var spriteName in uniqueSpriteResourceNames)
            {
                var imageSize = GetImageSize(spriteName);
                sprites.Add(new KeyValuePair<string, Size>(spriteName, imageSize));
            }
            return new SpriteSheet(sprites);
        }

        /// <summary>
        /// Drops repeated resource names but keeps the first-seen order, which sets the layout
        /// order in the sheet.
        /// </summary>
        private static List<string> GetUniqueSpriteFileNameBases(string[] spriteResourceNames, string imageName)
        {
            var uniqueResourceNames = new Set<string>();
            var spriteFileNameBases = new List<string>();
            foreach (var spriteResourceName in spriteResourceNames)
            {
                if (!uniqueResourceNames.Contains(spriteResourceName))
                {
                    uniqueResourceNames.Add(spriteResourceName);
                    spriteFileNameBases.Add(GetSpriteFileNameBase(spriteResourceName, imageName));
                }
            }
            return spriteFileNameBases;
        }

        private static string GetSpriteFileNameBase(string spriteResourceName, string imageName)
        {
            var m = SpriteNameRegex.Match(spriteResourceName);
            if (!m.Success)
            {
                throw new SpriteException(
                    string.Format("Could not extract name and version from sprite {0}", spriteResourceName),
                    HttpStatusCode.BadRequest);
            }
            var resourceName = m.Groups["resourceName"].ToString();
            // With resourceName "icons_road" and imageName "sprite", the path becomes
            // icons\road\sprite under the sprite directory.
            var spriteFileNamePath = Path.Combine(resourceName.Replace('_', '\\'), imageName);
            var spriteFileNameBase = Path.Combine(StyleCatalog.SpriteDirectory, spriteFileNamePath);
            // Both extensions are checked before returning, so callers can open either file
            // without a separate existence check.
            foreach (var spriteExtension in SpriteExtensions)
            {
                if (!File.Exists(spriteFileNameBase + spriteExtension))
                {
                    throw new SpriteException(string.Format("Resource {0}{1} could not be found", spriteFileNamePath, spriteExtension),
                                                  HttpStatusCode.NotFound);
                }
            }
            return spriteFileNameBase;
        }

        private static Size GetImageSize(string spriteFileNameBase)
        {
            Size imageSize;
            // The lock is released while the file is read, so two threads may read the same image
            // at once; both then store the same size.
            lock (SizeCacheLock)
            {
                if (ImageSizeCache.ContainsKey(spriteFileNameBase))
                {
                    return ImageSizeCache[spriteFileNameBase];
                }
            }
            imageSize = ReadImageSize(spriteFileNameBase);
            lock (SizeCacheLock)
            {
                ImageSizeCache[spriteFileNameBase] = imageSize;
            }
            return imageSize;
        }

        private static Size ReadImageSize(string spriteFileNameBase)
        {
            using (var stream = File.OpenRead(spriteFileNameBase + PngExtension))
            {
                // Image validation is turned off, so only the width and height are needed from the
                // PNG.
                using (var image = Image.FromStream(stream, false, false))
                {
                    return new Size(image.Width, image.Height);
                }
            }
        }
    }
}
