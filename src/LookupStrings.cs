/// <summary>
/// Keeps a fixed set of strings, each resolved through TextLookup.bmz when the class is first used,
/// to answer membership tests by value. The set is private and built once in static initialisation,
/// and nothing shown adds to it or removes from it afterwards.
/// </summary>
internal static class LookupStrings
{
    /// <summary>
    /// The default string comparer matches case-sensitively and ordinally. The set holds at most
    /// fifty-four entries, and any lookup results that are equal collapse into one.
    /// </summary>
    private static readonly HashSet<string> Keys = new HashSet<string>
    {
        TextLookup.bmz(1156136472), TextLookup.bmz(1156136495), TextLookup.bmz(1156136498), TextLookup.bmz(1156136281),
        TextLookup.bmz(1156136300), TextLookup.bmz(1156136307), TextLookup.bmz(1156136421), TextLookup.bmz(1156136329),
        TextLookup.bmz(1156136348), TextLookup.bmz(1156136424), TextLookup.bmz(1156136355), TextLookup.bmz(1156136374),
        TextLookup.bmz(1156136036), TextLookup.bmz(1156136043), TextLookup.bmz(1156136062), TextLookup.bmz(1156135820),
        TextLookup.bmz(1156135827), TextLookup.bmz(1156135846), TextLookup.bmz(1156135853), TextLookup.bmz(1156135856),
        TextLookup.bmz(1156136007), TextLookup.bmz(1156136505), TextLookup.bmz(1156136659), TextLookup.bmz(1156136678),
        TextLookup.bmz(1156136652), TextLookup.bmz(1156136685), TextLookup.bmz(1156136688), TextLookup.bmz(1156136583),
        TextLookup.bmz(1156136586), TextLookup.bmz(1156136593), TextLookup.bmz(1156136612), TextLookup.bmz(1156136619),
        TextLookup.bmz(1156136638), TextLookup.bmz(1156136773), TextLookup.bmz(1156136776), TextLookup.bmz(1156136799),
        TextLookup.bmz(1156136802), TextLookup.bmz(1156136809), TextLookup.bmz(1156136828), TextLookup.bmz(1156136707),
        TextLookup.bmz(1156136726), TextLookup.bmz(1156136733), TextLookup.bmz(1156136736), TextLookup.bmz(1156136759),
        TextLookup.bmz(1156136762), TextLookup.bmz(1156136897), TextLookup.bmz(1156136916), TextLookup.bmz(1156135893),
        TextLookup.bmz(1156135896), TextLookup.bmz(1156135919), TextLookup.bmz(1156135922), TextLookup.bmz(1156135929),
        TextLookup.bmz(1156136010), TextLookup.bmz(1156136017), TextLookup.bmz(1156135941), TextLookup.bmz(1156135944),
        TextLookup.bmz(1156135967), TextLookup.bmz(1156135970)
    };
}
