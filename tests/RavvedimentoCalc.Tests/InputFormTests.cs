/// <summary>
/// Checks InputForm, which takes an amount, today's date, a code, a year and a date. It shows a
/// breakdown label with one line per due date, a trace and an info label, and on OK it stores a
/// Statement in _result. Today is fixed at 15/05/2025, so payment dates and day counts do not move
/// with the clock. The tests cover the computation from MainForm's values, how each amount box is
/// parsed, the option boxes, paste and clear, and how the year and the third due date drive the
/// other pickers.
/// </summary>
public class InputFormTests
{
    private static readonly DateTime Today = new DateTime(2025, 5, 15);

    private static InputForm Open(int year = 2023, DateTime? payment = null)
    {
        // The last argument, 10/03/2025 by default, comes back in the breakdown as a due date paid
        // one day later.
        InputForm form = new InputForm(1500m, Today, "IMU", year, payment ?? new DateTime(2025, 3, 10));
        form.Show();
        return form;
    }

    [Fact]
    public void TabbedInputComputesFromTheMainWindowAndOkGivesTheBooking()
    {
        using MainForm main = new MainForm();
        main.amountBox.Text = "1500";
        main.startPicker.Value = new DateTime(2023, 12, 16);
        main.endPicker.Value = new DateTime(2025, 3, 10);
        using InputForm form = new InputForm(1500m, Today, main.codeBox.Text, main.startPicker.Value.Year, main.endPicker.Value);
        form.Show();
        string breakdown = TestSupport.Field<Label>(form, "_breakdown").Text;
        // 2023 gives the balance due 30/06/2024 (a Sunday, so 01/07/2024), paid today: 318 days, 1/8.
        Assert.Contains("Scadenza 01/07/2024, versamento 15/05/2025: imposta 1.500,00 + sanzione 56,25 + interessi 29,90 = 1.586,15", breakdown);
        // For one day late, the interest is 1500 × 2% / 365 = 0,08.
        Assert.Contains("Scadenza 10/03/2025, versamento 11/03/2025: imposta 1.500,00 + sanzione 1,25 + interessi 0,08 = 1.501,33", breakdown);
        Assert.Contains("Sanzione ridotta 1/8", TestSupport.Field<TextBox>(form, "_trace").Text);
        Assert.Empty(TestSupport.Field<Label>(form, "_info").Text);

        TestSupport.Field<Button>(form, "_ok").PerformClick();
        Statement booking = TestSupport.Field<Statement>(form, "_result");
        Assert.Equal(DialogResult.OK, form.DialogResult);
        // 3087,48 is the sum of the two lines, 1586,15 + 1501,33; the segments give 2,5% for 2024
        // and then 2% twice for 2025.
        Assert.Equal(3087.48m, booking.TotaleDovuto);
        Assert.Equal(new[] { 2.5m, 2m, 2m }, booking.Segments.Select(s => s.AnnualRate));
        Assert.Equal(new DateTime(2024, 7, 1), booking.Criteria.DueDate);
    }

    /// <summary>
    /// An empty info label goes with OK enabled and a breakdown shown. For 1.000,50, 3,75% gives
    /// 37,51875, shown as 37,52, and an extra sanction of 25,50 raises 3087,48 to 3112,98.
    /// </summary>
    [Theory]
    [InlineData("_amount", "12,x", "Importo non valido: «12,x»", "")]
    [InlineData("_adjustment", "abc", "Importo non valido: «abc»", "")]
    [InlineData("_amount", "", "Inserire l'importo", "")]
    [InlineData("_amount", "1.000,50", "", "imposta 1.000,50 + sanzione 37,52")]
    [InlineData("_increase", "1000.5", "", "imposta 1.000,50 + sanzione 37,52")]
    [InlineData("_sanction", "25,50", "", "Altre sanzioni e spese: 25,50 | Totale da versare: 3.112,98")]
    public void AmountsAreReadOrToldAndOkFollows(string box, string text, string info, string breakdown)
    {
        using InputForm form = Open();
        TestSupport.Field<TextBox>(form, box).Text = text;
        Assert.StartsWith(info, TestSupport.Field<Label>(form, "_info").Text);
        Assert.Equal(info.Length == 0, TestSupport.Field<Button>(form, "_ok").Enabled);
        string shown = TestSupport.Field<Label>(form, "_breakdown").Text;
        Assert.Contains(breakdown, shown);
        Assert.Equal(info.Length == 0, shown.Length > 0);
    }

    [Fact]
    public void ClearPasteAndTheOptionsChangeTheInputs()
    {
        using InputForm form = Open();
        TestSupport.Field<CheckBox>(form, "_noLegal").Checked = true;
        // _noLegal drops the interest of the first line: 1500 + 56,25 + 0 = 1556,25.
        Assert.Contains("interessi 0,00 = 1.556,25", TestSupport.Field<Label>(form, "_breakdown").Text);
        TestSupport.Field<DateTimePicker>(form, "_dueA").Checked = false;
        TestSupport.Field<DateTimePicker>(form, "_dueC").Checked = false;
        // Mono raises no ValueChanged for a picker's check box: OK computes again before it closes.
        TestSupport.Field<Button>(form, "_ok").PerformClick();
        Assert.StartsWith("Indicare almeno una scadenza", TestSupport.Field<Label>(form, "_info").Text);
        // A failed computation leaves _result null.
        Assert.Null(TestSupport.Field<Statement>(form, "_result"));

        Clipboard.SetText("1000,50\t200");
        // Buttons are taken by their order in the control tree: the fourth pastes the clipboard,
        // split on the tab into _amount and _increase, and the third clears.
        ControlTreeExtensions.EnumerateControls(form).OfType<Button>().ElementAt(3).PerformClick();
        Assert.Equal(("1000,50", "200"), (TestSupport.Field<TextBox>(form, "_amount").Text, TestSupport.Field<TextBox>(form, "_increase").Text));
        ControlTreeExtensions.EnumerateControls(form).OfType<Button>().ElementAt(2).PerformClick();
        Assert.Empty(TestSupport.Field<TextBox>(form, "_amount").Text);
        Assert.False(TestSupport.Field<Button>(form, "_ok").Enabled);
    }

    [Fact]
    public void YearMovesTheFirstDueDateAndTheThirdDueDateMovesItsPayment()
    {
        using InputForm form = Open(2030);
        // The first due date follows the year picker, so changing _year moves _dueA and redraws
        // the breakdown at once.
        Assert.Equal(new DateTime(2026, 6, 30), TestSupport.Field<DateTimePicker>(form, "_dueA").Value);
        TestSupport.Field<NumericUpDown>(form, "_year").Value = 2018;
        Assert.Equal(new DateTime(2019, 6, 17), TestSupport.Field<DateTimePicker>(form, "_dueA").Value);
        Assert.Contains("Scadenza 17/06/2019, versamento 15/05/2025", TestSupport.Field<Label>(form, "_breakdown").Text);
        TestSupport.Field<DateTimePicker>(form, "_dueC").Value = new DateTime(2025, 4, 30);
        // _payC follows _dueC at one day after it.
        Assert.Equal(new DateTime(2025, 5, 1), TestSupport.Field<DateTimePicker>(form, "_payC").Value);
    }
}
