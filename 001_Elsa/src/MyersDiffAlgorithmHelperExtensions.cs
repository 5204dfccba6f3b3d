/*
 * Splice removes count items at index, inserts the given items there and returns the removed ones;
 * JavaSubstring takes an end index, so ("abcdef", 1, 4) gives "bcd".
 */
using System.Collections.Generic;

namespace Elsa
{
    internal static class MyersDiffAlgorithmHelperExtensions
    {
        public static List<T> Splice<T>(this List<T> list, int index, int count, params T[] objects)
        {
            List<T> newItems = list.GetRange(index, count);

            list.RemoveRange(index, count);
            list.InsertRange(index, objects);

            return newItems;
        }
        public static string JavaSubstring(this string text, int start, int end)
        {
            return text.Substring(start, end - start);
        }
    }
}
