/*
 * Reorders an element within a list in place and returns that same list.
 */
using System.Collections.Generic;

namespace BribeTro
{
    public static class MAPGUI_ExtensionMethods
    {
        public static IList<T> Move<T>(this IList<T> list, int moveFrom, int moveTo)
        {
            T item = list[moveFrom];
            list.RemoveAt(moveFrom);
            // moveTo counts positions after the removal, so [a,b,c] with Move(0,2) gives [b,c,a].
            list.Insert(moveTo, item);
            return list;
        }
    }
}
