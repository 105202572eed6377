using System;
using System.IO;

namespace Zalnetec.Library.Extensions
{
    public static class FilenameExtensions
    {
        /// <summary>
        /// Liefert einen gültigen Dateinamen (ersetzt alle ungültigen Zeichen des Dateisystems)
        /// </summary>
        /// <param name="filename">Zieldateinamen (kann ungültige Zeichen enthalten)</param>
        /// <param name="replacementToken">Token, mit dem ungültige Zeichen ersetzt werden sollen</param>
        /// <returns>Gültiger Dateinamen</returns>
        public static string ToValidFilename(this string filename, string replacementToken = "")
        {
            // The input is trimmed before replacing, and null throws. The invalid set comes from
            // GetInvalidFileNameChars and depends on the platform.
            string result = filename.Trim();
            char[] invalids = System.IO.Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalids)
            {
                // With the default empty token, invalid characters are removed, so "a:b?.txt"
                // becomes "ab.txt" where ':' and '?' are in the set.
                result = result.Replace(invalidChar.ToString(), replacementToken);
            }
            return result;
        }

        /// <summary>
        /// Ersetzt ungültige Zeichen in einem Pfad durch Leerzeichen.
        /// </summary>
        /// <remarks>
        /// Diese Methode kann verwendet werden, um einen Dateinamen bzw.
        /// Pfad zu reinigen z.B. vor einer Speicherung:
        /// 
        /// var cleanPath = path.ToValidPath();
        /// </remarks>
        /// <param name="path">Dateinamen/Pfadname</param>
        /// <returns>Dateiname/Pfadname ohne ungültige Zeichen</returns>
        public static string ToValidPath(this string path)
        {
            // Invalid characters become spaces rather than being removed. The set comes from
            // GetInvalidPathChars and depends on the platform.
            string newPath = path as string;
            
            foreach (var ch in Path.GetInvalidPathChars())
            {
                newPath = newPath.Replace(ch, ' ');
            }

            return newPath;
        }
    }
}
