/// <summary>
/// Immutable line entry holding a name, a decimal amount, a code and a note.
/// </summary>
internal sealed record LineItem(
  string Name,
  decimal Amount,
  string Code,
  string Note);
