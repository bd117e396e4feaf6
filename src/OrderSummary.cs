/// <summary>
/// Immutable summary pairing search criteria and a day count with decimal totals and trade records.
/// </summary>
internal sealed record OrderSummary(
  SearchCriteria Criteria,
  int Days,
  decimal Principal,
  decimal Penalty,
  decimal Interest,
  decimal Total,
  IReadOnlyList<TradeRecord> Records);
