/// <summary>
/// Immutable window holding a status, optional start and end dates, and two flags.
/// </summary>
internal sealed record ScheduleWindow(
  ProcedureStatus Status,
  DateTime? StartDate,
  DateTime? EndDate,
  bool FirstFlag,
  bool SecondFlag);
