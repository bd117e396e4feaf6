/// <summary>
/// Checks the late-payment schedule against figures traced by hand from the dates. It covers the
/// IMU dialog built from main-window inputs and ScheduleBuilder's sanction band and rate for a
/// given delay and procedure status. It also checks the legal interest split into rows at year ends
/// and rate changes, and InterestForm's refusal of dates that no rate covers. A change to the
/// bands, rates or rounding shows up as a failed expectation here.
/// </summary>
public class ScheduleTests
{
    private static SearchCriteria Criteria(DateTime due, DateTime payment, decimal amount = 1000m)
    {
        // Only the due date, payment date and amount vary; the other positional values are the
        // same in every test.
        return new SearchCriteria("IMU", 1, amount, 0m, due, null, payment, string.Empty, 0, "3918", true, true, true, false, false);
    }

    [Fact]
    public void ImuDialogComputesFromTheMainWindowInputs()
    {
        using MainForm main = new MainForm();
        main.amountBox.Text = "1000";
        main.startPicker.Value = new DateTime(2024, 12, 16);
        main.endPicker.Value = new DateTime(2025, 4, 15);
        using DateRangeDialog dialog = new DateRangeDialog(main.codeBox.Text, 1000m, main.startPicker.Value, main.endPicker.Value);
        dialog.Show();
        Assert.Equal(new DateTime(2024, 12, 16), TestSupport.Field<DateTimePicker>(dialog, "dueDatePicker").Value);
        TestSupport.Button(dialog, "Calcola").PerformClick();
        string output = TestSupport.Field<TextBox>(dialog, "outputTextBox").Text;
        // 16/12/2024 to 15/04/2025 is 120 days: 15 in December, then 31 + 28 + 31 + 15.
        Assert.Contains("Giorni di ritardo: 120", output);
        Assert.Contains("1/8", output);
        // Interest starts the day after the due date and splits at the year end, where the rate
        // drops from 2.50% to 2.00%.
        Assert.Contains("17/12/2024 - 31/12/2024: 15 giorni al 2,50%", output);
        Assert.Contains("01/01/2025 - 15/04/2025: 105 giorni al 2,00%", output);
        Assert.Contains("3918", output);

        // An empty name disables Calcola, shows a warning and clears the previous output.
        TestSupport.Field<TextBox>(dialog, "nameTextBox").Text = "";
        Assert.False(TestSupport.Button(dialog, "Calcola").Enabled);
        Assert.NotEmpty(TestSupport.Field<Label>(dialog, "warningLabel").Text);
        Assert.Empty(TestSupport.Field<TextBox>(dialog, "outputTextBox").Text);

        // Reset restores the default name and the due date from the main window.
        TestSupport.Button(dialog, "Reset..").PerformClick();
        Assert.Equal("Saldo", TestSupport.Field<TextBox>(dialog, "nameTextBox").Text);
        Assert.Equal(new DateTime(2024, 12, 16), TestSupport.Field<DateTimePicker>(dialog, "dueDatePicker").Value);
        Assert.True(TestSupport.Button(dialog, "Calcola").Enabled);

        TestSupport.Field<ComboBox>(dialog, "modeComboBox").SelectedIndex = 3;
        TestSupport.Button(dialog, "Calcola").PerformClick();
        Assert.Contains("Nessun ravvedimento", TestSupport.Field<TextBox>(dialog, "outputTextBox").Text);
    }

    /// <summary>
    /// Due 01/03/2024: 1/10 runs to 30 days late, 1/9 from 31 to 90 days, 1/8 from 91 days through
    /// 30/06/2025, 1/7 from 01/07/2025, and 1/6 at 02/03/2026. Within 1/10 the rate grows with the
    /// days: 14 days give 1.4, while 15 and 30 days both give 1.5. Due 02/09/2024, one day gives
    /// 0.0833.
    /// </summary>
    [Theory]
    [InlineData(2024, 3, 1, 2024, 3, 15, "1/10", 1.4)]
    [InlineData(2024, 3, 1, 2024, 3, 16, "1/10", 1.5)]
    [InlineData(2024, 3, 1, 2024, 3, 31, "1/10", 1.5)]
    [InlineData(2024, 3, 1, 2024, 4, 1, "1/9", 1.6667)]
    [InlineData(2024, 3, 1, 2024, 5, 30, "1/9", 1.6667)]
    [InlineData(2024, 3, 1, 2024, 5, 31, "1/8", 3.75)]
    [InlineData(2024, 3, 1, 2025, 6, 30, "1/8", 3.75)]
    [InlineData(2024, 3, 1, 2025, 7, 1, "1/7", 4.2857)]
    [InlineData(2024, 3, 1, 2026, 3, 2, "1/6", 5)]
    [InlineData(2024, 9, 2, 2024, 9, 3, "1/10", 0.0833)]
    public void SanctionBandEdges(int dy, int dm, int dd, int py, int pm, int pd, string band, double rate)
    {
        DateTime due = new DateTime(dy, dm, dd), payment = new DateTime(py, pm, pd);
        (decimal actual, string name) = ScheduleBuilder.SanctionRate(due, payment, (payment - due).Days, ProcedureStatus.None, false);
        Assert.Contains(band, name);
        Assert.Equal((decimal)rate, Math.Round(actual, 4));
    }

    [Fact]
    public void PvcPrecludedAndExcludedChangeTheSanction()
    {
        DateTime due = new DateTime(2023, 6, 30), payment = new DateTime(2023, 12, 1);
        // At 154 days late a Pvc status gives 6 and the exclusion flag the full 30; a preclusive
        // status makes Build throw instead.
        Assert.Equal(6m, ScheduleBuilder.SanctionRate(due, payment, 154, ProcedureStatus.Pvc, false).Rate);
        Assert.Equal(30m, ScheduleBuilder.SanctionRate(due, payment, 154, ProcedureStatus.None, true).Rate);
        Assert.Throws<InvalidOperationException>(() => new ScheduleBuilder(due, payment).Build(Criteria(due, payment), ProcedureStatus.Preclusive));
    }

    [Fact]
    public void InterestSplitsAtYearEndAndRateChangeAndDueDateMovesPastHolidays()
    {
        // 16/12/2023 is a Saturday: the due date moves to Monday 18/12.
        OrderSummary summary = new ScheduleBuilder(new DateTime(2023, 12, 16), new DateTime(2024, 1, 10)).Build(Criteria(new DateTime(2023, 12, 16), new DateTime(2024, 1, 10)));
        // Counting from the moved due date, 13 days to 31/12 plus 10 to 10/01/2024 make 23.
        Assert.Equal(23, summary.Days);
        TradeRecord[] rows = summary.Records.Skip(1).ToArray();
        Assert.Equal(2, rows.Length);
        Assert.Equal((13, 5m), (rows[0].Days, rows[0].Rate));
        Assert.Equal((10, 2.5m), (rows[1].Days, rows[1].Rate));
        // Each row is rounded separately: 1000 × 5% × 13/365 = 1.78 and 1000 × 2.5% × 10/365 =
        // 0.68, so the interest is 2.46.
        Assert.Equal(Math.Round(1000m * 0.05m * 13 / 365, 2) + Math.Round(1000m * 0.025m * 10 / 365, 2), summary.Interest);
        Assert.Equal(1000m + summary.Penalty + summary.Interest, summary.Total);
    }

    [Fact]
    public void AGapInTheRatesIsReported()
    {
        List<RateSpan> rates = new List<RateSpan>
        {
            new RateSpan { From = new DateTime(2020, 1, 1), To = new DateTime(2020, 6, 30), AnnualRate = 1m },
            new RateSpan { From = new DateTime(2020, 8, 1), To = new DateTime(2020, 12, 31), AnnualRate = 1m },
        };
        // July 2020 lies between the spans, so the exception reports its first and last uncovered
        // day; ToList forces the whole sequence inside the assertion.
        CoverageGapException gap = Assert.Throws<CoverageGapException>(() => InterestForm.EnumeratePeriods(new DateTime(2020, 1, 31), new DateTime(2020, 12, 1), rates, true, 100m).ToList());
        Assert.Equal((new DateTime(2020, 7, 1), new DateTime(2020, 7, 31)), (gap.First, gap.Last));
        // The built-in schedule does not reach back to 1989, and a range with equal ends yields no
        // periods rather than an error.
        Assert.Throws<CoverageGapException>(() => InterestForm.EnumeratePeriods(new DateTime(1989, 1, 1), new DateTime(1989, 3, 1), RateSchedule.Spans(), true, 100m).ToList());
        Assert.Empty(InterestForm.EnumeratePeriods(new DateTime(2020, 3, 1), new DateTime(2020, 3, 1), rates, true, 100m));
    }
}
