using System;

namespace Zennetia.SyraLor.Util
{
    /// <summary>
    /// Array helpers as extension methods (SubArray, FindAll, Exists, Concat and IsNullOrEmpty
    /// are extension methods of <see cref="ArrayUtils"/>).
    /// </summary>
    public static class ArrayExtensions
    {
        public static TOut[] ConvertAll<T, TOut>(this T[] array, Func<T, TOut> converter)
        {
            var result = new TOut[array.Length];
            for (int i = 0; i < array.Length; i++)
                result[i] = converter(array[i]);
            return result;
        }

        /// <summary>
        /// Every item but the first.
        /// </summary>
        public static T[] Tail<T>(this T[] array)
        {
            return array.Length == 0 ? new T[0] : ArrayUtils.SubArray(array, 1, array.Length - 1);
        }

        /// <summary>
        /// Sets every item to <paramref name="value"/>.
        /// </summary>
        public static void SetAllTo<T>(this T[] array, T value)
        {
            for (int i = 0; i < array.Length; i++)
                array[i] = value;
        }
    }
}
