using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

public sealed partial class InterestForm : Form
{
    /// <summary>
    /// Lazy iterator, so coverage errors are thrown on first enumeration, not at the call.
    /// </summary>
    internal static IEnumerable<InterestAccrual> EnumeratePeriods(
        DateTime dueDate,
        DateTime paymentDate,
        List<RateSpan> rates,
        bool useDayCount,
        decimal principal)
    {
        // Interest starts the day after the due date, and time of day is dropped.
        DateTime start = dueDate.AddDays(1d).Date;
        DateTime end = paymentDate.Date;
        if (end < start)
        {
            yield break;
        }

        List<RateSpan> ordered = rates.OrderBy(r => r.From).ToList();
        if (ordered.Count == 0)
        {
            throw new CoverageGapException(start, end);
        }

        RateSpan last = ordered[ordered.Count - 1];
        if (end > last.To)
        {
            // Extends the last rate up to the payment date, so an open-ended final rate never
            // counts as a gap.
            ordered.Add(new RateSpan
            {
                From = last.To.AddDays(1d),
                To = end,
                AnnualRate = last.AnnualRate
            });
        }

        DateTime covered = start;
        bool complete = false;
        foreach (RateSpan span in ordered)
        {
            // Inverted spans, and spans already covered by earlier ones, are skipped, so overlaps
            // are allowed.
            if (span.To < span.From || span.To < covered)
            {
                continue;
            }

            if (span.From > covered)
            {
                throw new CoverageGapException(covered, span.From > end ? end : span.From.AddDays(-1d));
            }

            if (span.To >= end)
            {
                complete = true;
                break;
            }

            covered = span.To.AddDays(1d);
        }

        if (!complete)
        {
            throw new CoverageGapException(covered, end);
        }

        foreach (RateSpan span in ordered)
        {
            DateTime from = span.From > start ? span.From : start;
            DateTime to = span.To < end ? span.To : end;
            if (to < from)
            {
                continue;
            }

            DateTime cursor = from;
            while (cursor <= to)
            {
                // Split at 31 December so each calendar year gets its own row.
                DateTime yearEnd = new DateTime(cursor.Year, 12, 31);
                DateTime segmentEnd = to < yearEnd ? to : yearEnd;

                int days = useDayCount
                    ? DaysBetween(cursor, segmentEnd)
                    : Math.Max(0, (int)(segmentEnd - cursor).TotalDays);

                if (days > 0)
                {
                    // Always divides by 365, even in leap years: 1000 at 5% for 30 days gives
                    // 4.109589.
                    decimal interest = principal * (span.AnnualRate / 100m) * ((decimal)days / 365m);
                    yield return new InterestAccrual
                    {
                        From = cursor,
                        To = segmentEnd,
                        Days = days,
                        AnnualRate = span.AnnualRate,
                        Amount = Math.Round(interest, 6)
                    };
                }

                cursor = segmentEnd.AddDays(1d);
            }
        }
    }

    /// <summary>
    /// Days from one date to another, both ends counted: 1 to 31 January gives 31.
    /// </summary>
    internal static int DaysBetween(DateTime from, DateTime to)
    {
        return (int)(to.Date - from.Date).TotalDays + 1;
    }
}

/// <summary>
/// An annual rate in force from one date to another, both included.
/// </summary>
internal sealed class RateSpan
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public decimal AnnualRate { get; set; }
}

/// <summary>
/// The interest of one period at one rate.
/// </summary>
internal sealed class InterestAccrual
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public int Days { get; set; }
    public decimal AnnualRate { get; set; }
    public decimal Amount { get; set; }
}

/// <summary>
/// No rate covers the dates from First to Last.
/// </summary>
internal sealed class CoverageGapException : Exception
{
    internal CoverageGapException(DateTime first, DateTime last)
        : base($"Nessun tasso copre il periodo dal {first:dd/MM/yyyy} al {last:dd/MM/yyyy}.")
    {
        First = first;
        Last = last;
    }

    internal DateTime First { get; }

    internal DateTime Last { get; }
}
