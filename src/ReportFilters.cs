/// <summary>
/// Static class with no members, so it holds no state and does nothing.
/// </summary>
internal static class ReportFilters
{
}
