/*
 * Stand-in for the program's hidden-string table. The real table is not part of these sources and
 * is not rebuilt: every id reads as string.Empty, the one value that stays valid wherever the code
 * uses such a string (label, number and date format, culture name, Guid format, key).
 */
internal static class TextLookup
{
    internal static string Get(int id) => string.Empty;

    internal static string bmz(int id) => Get(id);
}

internal static partial class dt
{
    /// <summary>
    /// Stand-in, as TextLookup: the hidden text of an encoded id reads as string.Empty.
    /// </summary>
    internal static string ant(string id) => string.Empty;
}
