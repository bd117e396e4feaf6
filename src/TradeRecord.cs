/// <summary>
/// Immutable entry for a named date span with its day count, rate and amounts.
/// </summary>
internal sealed record TradeRecord(
  string Name,
  DateTime StartDate,
  DateTime EndDate,
  int Days,
  decimal Rate,
  decimal BaseAmount,
  decimal Amount);
