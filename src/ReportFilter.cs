/*
 * An immutable record holding one report entry's codes, amounts, dates and paid flag.
 */
using System;

internal sealed record ReportFilter(
    string Id,
    string Code,
    string Description,
    decimal Amount,
    decimal Evaded,
    DateTime StartDate,
    DateTime? EndDate,
    DateTime ReferenceDate,
    DateTime? PaymentDate,
    bool Paid);
