/// <summary>
/// Immutable record that pairs an optional integer Id with a Name; two instances are equal when
/// both values match.
/// </summary>
internal sealed record LookupKey2(int? Id, string Name);
