using System;

namespace Zennetia.SyraLor.IO
{
    /// <summary>
    /// Helpers for byte strings (UTF-8 text held as bytes).
    /// </summary>
    internal static class ByteString
    {
        /// <summary>
        /// A copy of <paramref name="length"/> bytes from <paramref name="start"/>; a range past
        /// the end is cut at the end.
        /// </summary>
        internal static byte[] Substring(byte[] bytes, int start, int length)
        {
            start = Math.Max(0, Math.Min(start, bytes.Length));
            length = Math.Max(0, Math.Min(length, bytes.Length - start));
            var result = new byte[length];
            Array.Copy(bytes, start, result, 0, length);
            return result;
        }
    }
}
