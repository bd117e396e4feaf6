/*
 * Shows a dialog that computes interest on a principal over a date range, split by rate span and
 * calendar year. The constructor lays out the inputs and the output box. Pressing the calculate
 * button parses the principal in the Italian number format, takes the spans from
 * RateSchedule.Spans() and runs EnumeratePeriods lazily, printing one row per InterestAccrual and
 * a total. EnumeratePeriods first checks that the sorted spans cover every day from the day after
 * the due date to the payment date, throwing CoverageGapException at the first uncovered stretch,
 * and only then yields accruals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

public sealed partial class InterestForm : Form
{
    private readonly TextBox principalBox = new TextBox { Dock = DockStyle.Fill };
    private readonly DateTimePicker dueDatePicker = new DateTimePicker { Format = DateTimePickerFormat.Short, Dock = DockStyle.Fill };
    private readonly DateTimePicker paymentDatePicker = new DateTimePicker { Format = DateTimePickerFormat.Short, Dock = DockStyle.Fill };
    /// <summary>
    /// Checked by default, so the both-ends day count applies unless the user clears it; it is read
    /// again at each calculation.
    /// </summary>
    private readonly CheckBox dayCountCheckBox = new CheckBox { Text = "Conta i giorni con entrambi gli estremi", Checked = true, AutoSize = true };
    private readonly TextBox outputTextBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };

    /// <summary>
    /// Legal interest on a principal from the day after the due date to the payment date, at the
    /// rates of RateSchedule.Bands.
    /// </summary>
    internal InterestForm(decimal principal, DateTime dueDate, DateTime paymentDate)
    {
        Text = "Interessi legali per periodo";
        ClientSize = new Size(560, 420);
        StartPosition = FormStartPosition.CenterParent;
        // Formatted with the same it-IT culture the click handler parses with, so 1234.5 shows as
        // 1234,50 and parses back unchanged.
        principalBox.Text = principal.ToString("0.00", Italian);
        dueDatePicker.Value = dueDate.Date;
        paymentDatePicker.Value = paymentDate.Date;
        TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 6, Padding = new Padding(8) };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 160f));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        string[] labels = { "Capitale:", "Scadenza:", "Data di versamento:" };
        // There are four inputs but three labels: the checkbox in row 3 gets no label cell, which
        // is why the loop guards labels[row].
        Control[] inputs = { principalBox, dueDatePicker, paymentDatePicker, dayCountCheckBox };
        for (int row = 0; row < inputs.Length; row++)
        {
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
            if (row < labels.Length)
            {
                layout.Controls.Add(new Label { Text = labels[row], Dock = DockStyle.Fill }, 0, row);
            }
            layout.Controls.Add(inputs[row], 1, row);
        }
        // Rows 0–3 got fixed heights in the loop; this stretching row 4 holds the output box and
        // row 5 the buttons, matching the indexes used below.
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));
        layout.Controls.Add(outputTextBox, 0, 4);
        layout.SetColumnSpan(outputTextBox, 2);
        FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
        Button closeButton = new Button { Text = "Chiudi", DialogResult = DialogResult.Cancel, AutoSize = true };
        Button calculateButton = new Button { Text = "Calcola", AutoSize = true };
        calculateButton.Click += OnCalculateClick;
        buttons.Controls.Add(closeButton);
        buttons.Controls.Add(calculateButton);
        layout.Controls.Add(buttons, 0, 5);
        layout.SetColumnSpan(buttons, 2);
        Controls.Add(layout);
        CancelButton = closeButton;
        ControlTreeExtensions.ApplyAccessibilityTheme(this);
    }

    /// <summary>
    /// Static, so it is set before any constructor runs even though it is declared after one; it
    /// uses a comma as the decimal separator for both formatting and parsing.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Italian = System.Globalization.CultureInfo.GetCultureInfo("it-IT");

    /// <summary>
    /// One row per accrual and the total; dates no rate covers are told to the user.
    /// </summary>
    private void OnCalculateClick(object sender, EventArgs e)
    {
        if (!decimal.TryParse(principalBox.Text, System.Globalization.NumberStyles.Number, Italian, out decimal principal))
        {
            outputTextBox.Text = "Capitale non valido.";
            return;
        }
        List<string> lines = new List<string> { "Dal        | Al         | Giorni | Tasso  | Interessi" };
        decimal total = 0m;
        try
        {
            // EnumeratePeriods is an iterator, so a CoverageGapException surfaces during this
            // foreach; rows already collected are then dropped and only the message is shown.
            foreach (InterestAccrual accrual in EnumeratePeriods(dueDatePicker.Value, paymentDatePicker.Value, RateSchedule.Spans(), dayCountCheckBox.Checked, principal))
            {
                // Each row is rounded to cents before summing, so the total equals the sum of the
                // printed rows; Math.Round defaults to half-to-even, so 0.125 gives 0.12.
                decimal amount = Math.Round(accrual.Amount, 2);
                total += amount;
                lines.Add($"{accrual.From:dd/MM/yyyy} | {accrual.To:dd/MM/yyyy} | {accrual.Days,6} | {accrual.AnnualRate.ToString("0.00", Italian),5}% | {amount.ToString("N2", Italian)}");
            }
        }
        catch (CoverageGapException gap)
        {
            outputTextBox.Text = gap.Message;
            return;
        }
        lines.Add($"Totale interessi: {total.ToString("N2", Italian)}");
        outputTextBox.Text = string.Join(Environment.NewLine, lines);
    }

    internal static IEnumerable<InterestAccrual> EnumeratePeriods(
        DateTime dueDate,
        DateTime paymentDate,
        List<RateSpan> rates,
        bool useDayCount,
        decimal principal)
    {
        // Interest starts the day after the due date. Due 10 March and paid 10 March gives a start
        // of 11 March, which is after the end, so nothing is yielded.
        DateTime start = dueDate.AddDays(1d).Date;
        DateTime end = paymentDate.Date;
        if (end < start)
        {
            yield break;
        }

        // Both the coverage walk and the accrual pass rely on this order; the caller's list itself
        // is not reordered.
        List<RateSpan> ordered = rates.OrderBy(r => r.From).ToList();
        if (ordered.Count == 0)
        {
            throw new CoverageGapException(start, end);
        }

        // The span with the latest start is extended at its rate up to the payment date, so a
        // payment after the schedule ends is still covered.
        RateSpan last = ordered[ordered.Count - 1];
        if (end > last.To)
        {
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
            // Inverted spans, and spans ending before the first uncovered day, add nothing to
            // coverage.
            if (span.To < span.From || span.To < covered)
            {
                continue;
            }

            // Example: start 1 January, with spans 1 January–30 June and 15 July–31 December.
            // After the first span, covered is 1 July, so the gap reported is 1 July to 14 July.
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

        // Days already accrued by an earlier span are not accrued again by an overlapping one.
        DateTime accrued = start;
        foreach (RateSpan span in ordered)
        {
            // Clipping to the first day not yet accrued and to the payment date keeps overlapping
            // or overhanging spans from counting a day twice or going past the end.
            DateTime from = span.From > accrued ? span.From : accrued;
            DateTime to = span.To < end ? span.To : end;
            if (to < from)
            {
                continue;
            }

            accrued = to.AddDays(1d);

            DateTime cursor = from;
            while (cursor <= to)
            {
                // Each span is split at 31 December, so every row stays within one calendar year.
                DateTime yearEnd = new DateTime(cursor.Year, 12, 31);
                DateTime segmentEnd = to < yearEnd ? to : yearEnd;

                // Without the day count, a segment starting on the start day leaves out one end,
                // while later segments count both. Example: 20 December to 10 January gives 11 +
                // 10 days, against 12 + 10 with the checkbox.
                int days = useDayCount
                    ? DaysBetween(cursor, segmentEnd)
                    : Math.Max(0, (int)(segmentEnd - cursor).TotalDays + (cursor > start ? 1 : 0));

                // A zero-day segment, such as a single day under the one-end count, yields no row.
                if (days > 0)
                {
                    // Simple interest on a 365-day year, leap years included: 1000 at 5% for 73
                    // days is 1000 × 0.05 × 0.2 = 10. It is kept to six decimals here; the caller
                    // rounds to cents.
                    decimal interest = principal * (span.AnnualRate / 100m) * (days / 365m);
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
        // Both dates lose their time of day first, so only calendar days count; a from after to
        // gives zero or less.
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
    /// <summary>
    /// The message carries both dates as day/month/year, and the click handler shows it unchanged.
    /// </summary>
    internal CoverageGapException(DateTime first, DateTime last)
        : base($"Nessun tasso copre il periodo dal {first:dd/MM/yyyy} al {last:dd/MM/yyyy}.")
    {
        First = first;
        Last = last;
    }

    internal DateTime First { get; }

    internal DateTime Last { get; }
}
