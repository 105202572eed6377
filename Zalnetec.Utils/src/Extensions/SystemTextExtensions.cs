/*
 * Removes the last character of a StringBuilder in place, and does nothing when it is null or
 * empty.
 */
using System.Collections.Generic;
using System.Text;

namespace Zalnetec.Utils.Extensions
{
    public static class SystemTextExtensions
    {
        public static void RemoveLast(this StringBuilder stringBuilder)
        {
            if(stringBuilder != null && stringBuilder.Length > 0)
            {
                stringBuilder = stringBuilder.Remove(stringBuilder.Length - 1, 1);
            }
        }
    }
}
