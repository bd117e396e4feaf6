/// <summary>
/// Tests InterestForm's table of interest on 1000, one row per stretch that shares a year and a
/// rate, and its static EnumeratePeriods. Calculate fills MainForm's due and payment dates, builds
/// the form from them, sets dayCountCheckBox, presses Calcola and returns the output text.
/// </summary>
public class InterestFormTests
{
    private static string Calculate(string due, string payment, bool dayCount = true)
    {
        using MainForm main = new MainForm();
        main.amountBox.Text = "1000";
        main.startPicker.Value = DateTime.Parse(due);
        main.endPicker.Value = DateTime.Parse(payment);
        using InterestForm form = new InterestForm(1000m, main.startPicker.Value, main.endPicker.Value);
        form.Show();
        TestSupport.Field<CheckBox>(form, "dayCountCheckBox").Checked = dayCount;
        TestSupport.Button(form, "Calcola").PerformClick();
        return TestSupport.Field<TextBox>(form, "outputTextBox").Text;
    }

    [Fact]
    public void ListsOneRowPerYearAndRate()
    {
        // Interest starts the day after the due date: 1000 × 5% × 90/365 = 12,33. A header, one
        // row and the total make three lines.
        string[] rows = Calculate("2022-12-31", "2023-03-31").Split('\n');
        Assert.Equal(3, rows.Length);
        Assert.Contains("01/01/2023 | 31/03/2023 |     90 |  5,00% | 12,33", rows[1]);
        Assert.Contains("Totale interessi: 12,33", rows[2]);

        string split = Calculate("2022-11-30", "2023-03-31");
        // For December 2022, 1000 × 1,25% × 31/365 = 1,06, counting 01/12 to 31/12 inclusive.
        Assert.Contains("01/12/2022 | 31/12/2022 |     31 |  1,25% | 1,06", split);
        Assert.Contains("01/01/2023 | 31/03/2023 |     90 |  5,00% | 12,33", split);

        // Without both ends the period loses one day, not one per row.
        string oneEnd = Calculate("2022-11-30", "2023-03-31", false);
        // 30/365 of 12,50 gives 1,03.
        Assert.Contains("01/12/2022 | 31/12/2022 |     30 |  1,25% | 1,03", oneEnd);
        Assert.Contains("01/01/2023 | 31/03/2023 |     90 |  5,00% | 12,33", oneEnd);
    }

    [Fact]
    public void OverlappingRatesAccrueEachDayOnce()
    {
        List<RateSpan> rates = new List<RateSpan>
        {
            new RateSpan { From = new DateTime(2020, 1, 1), To = new DateTime(2020, 12, 31), AnnualRate = 1m },
            new RateSpan { From = new DateTime(2020, 6, 1), To = new DateTime(2020, 6, 30), AnnualRate = 2m },
        };
        // The June rate overlaps the yearly one, yet the days add up to 366, the length of the
        // leap year 2020, so no day is counted twice.
        Assert.Equal(366, InterestForm.EnumeratePeriods(new DateTime(2019, 12, 31), new DateTime(2020, 12, 31), rates, true, 100m).Sum(accrual => accrual.Days));
    }

    [Fact]
    public void UncoveredDatesAndEarlyPaymentsAreTold()
    {
        // A due date before the first day the rate table covers gives a message naming 01/01/1989.
        Assert.Contains("01/01/1989", Calculate("1988-12-31", "1989-06-30"));
        // Equal due and payment dates give two lines and no interest row.
        Assert.Equal(2, Calculate("2023-03-31", "2023-03-31").Split('\n').Length);
    }
}
