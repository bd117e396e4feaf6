/// <summary>
/// Immutable invoice view combining a statement, text fields, a classification, line items and a
/// completeness flag.
/// </summary>
internal sealed record InvoiceDetails(
  Statement Statement,
  string Title,
  string Reference,
  string Note,
  EligibilityOutcome Classification,
  IReadOnlyList<LineItem> Items,
  bool IsComplete);
