/*
 * Groups a swappable static character predicate and a struct holding one culture value under a
 * single static helper class.
 */
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;

static class TextUtilities
{
    static class CharFilters
    {
        public static Func<char, bool> CharTest;
    }

    [StructLayout(LayoutKind.Auto)]
    struct CultureHolder
    {
        public System.Globalization.CultureInfo LocaleCulture;
    }
}
