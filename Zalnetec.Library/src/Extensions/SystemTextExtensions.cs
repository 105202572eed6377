using System.Text;

namespace Zalnetec.Library.Extensions
{
    public static class SystemTextExtensions
    {
        /// <summary>
        /// Entfernt das letzte Zeichen (falls vorhanden)
        /// </summary>
        /// <param name="stringBuilder">StringBuilder, von dem das letzte Zeichen entfernt werden soll</param>
        public static void RemoveLast(this StringBuilder stringBuilder)
        {
            // Null or empty builders are ignored. Remove changes the builder in place, so the
            // caller sees the change.
            if (stringBuilder != null && stringBuilder.Length > 0)
            {
                stringBuilder = stringBuilder.Remove(stringBuilder.Length - 1, 1);
            }
        }
    }
}
