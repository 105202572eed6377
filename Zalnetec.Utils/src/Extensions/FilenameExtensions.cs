/*
 * Makes strings usable as file names or paths by removing or replacing the characters that Path
 * reports as forbidden on the current platform.
 */
using System.IO;

namespace Zalnetec.Utils.Extensions
{
    public static class FilenameExtensions
    {
        /// <summary>
        /// Be careful!!! Takes the complete filename.
        /// </summary>
        public static string ToValidFilename(this string filename, string replacementToken = "")
        {
            string tmp = filename.Trim();
            // The directory separators are among these characters, so they are replaced too. The
            // default empty token simply deletes each forbidden character.
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                tmp = tmp.Replace(invalidChar.ToString(), replacementToken);
            }

            return tmp;
        }

        /// <summary>
        /// Be careful!!! Takes the full path.
        /// </summary>
        public static string ToValidPath(this string path)
        {
            string tmp = path;
            foreach (char invalidChar in Path.GetInvalidPathChars())
            {
                tmp = tmp.Replace(invalidChar, ' ');
            }

            return tmp;
        }
    }
}
