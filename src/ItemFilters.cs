/*
 * Holds a fixed set of five names from TextLookup in a HashSet, so membership checks use ordinal
 * string equality.
 */
using System.Collections.Generic;

internal static class ItemFilters
{
    internal static readonly HashSet<string> KnownNames = new()
    {
        TextLookup.bmz(1156077349),
        TextLookup.bmz(1156119172),
        TextLookup.bmz(1156119179),
        TextLookup.bmz(1156119198),
        TextLookup.bmz(1156119205)
    };
}
