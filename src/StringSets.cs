/*
 * Fixed set of codes, some literal and some read through TextLookup when the class initializes,
 * used for exact membership checks.
 */
using System;
using System.Collections.Generic;

static class StringSets
{
    /// <summary>
    /// Ordinal comparison matches exact characters, case-sensitive and culture-independent; a
    /// duplicate entry is silently skipped by the initializer's Add.
    /// </summary>
    internal static readonly HashSet<string> KnownCodes = new(StringComparer.Ordinal)
    {
        "31699", "31706", "29646", "31358", "31302", "31309", "31299",
        TextLookup.Get(1156136447), TextLookup.Get(1156136322), TextLookup.Get(1156136381), TextLookup.Get(1156136512),
        "31332", "31339",
        TextLookup.Get(1156077349), TextLookup.Get(1156119172), TextLookup.Get(1156119179), TextLookup.Get(1156119198),
        TextLookup.Get(1156119205), TextLookup.Get(1156136564), TextLookup.Get(1156136571), TextLookup.Get(1156136462),
        TextLookup.Get(1156136469), TextLookup.Get(1156136535),
        "27255", "31777", "31780", "31803", "31934", "31941", "31960", "31967",
        "31986"
    };
}
