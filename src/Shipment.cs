/// <summary>
/// Immutable shipment of amounts, due and optional dates, and flags; extra properties come from
/// initializers.
/// </summary>
internal sealed record Shipment(
  string Code,
  decimal Amount,
  decimal SecondAmount,
  DateTime DueDate,
  DateTime? PaymentDate,
  DateTime ReferenceDate,
  DateTime? FilingDate,
  DateTime? NoticeDate,
  bool FirstFlag,
  bool SecondFlag,
  bool ThirdFlag)
{
  public ScheduleWindow? Schedule { get; init; }

  /// <summary>
  /// Stays an empty string when no initializer sets it.
  /// </summary>
  public string Note { get; init; } = string.Empty;

  public DateTime? SettledDate { get; init; }
}
