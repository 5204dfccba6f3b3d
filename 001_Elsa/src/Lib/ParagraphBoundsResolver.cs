/*
 * Resolves paragraph bounds for an offset, preferring the virtual lookup and calling the fallback
 * only when that lookup returns null.
 */
#nullable enable

using System;

namespace Elsa.Lib;

public static class ParagraphBoundsResolver
{
    public static (int Start, int End) Resolve(
        int offset,
        Func<int, (int Start, int End)?> virtualLookup,
        Func<(int Start, int End)> comFallback)
    {
        if (virtualLookup == null) throw new ArgumentNullException(nameof(virtualLookup));
        if (comFallback == null) throw new ArgumentNullException(nameof(comFallback));

        var virtualResult = virtualLookup(offset);
        if (virtualResult.HasValue) return virtualResult.Value;
        return comFallback();
    }
}
