/// <summary>
/// Drives the renewal dialog through its private controls. Each test builds a dialog from fixed
/// main-window inputs (tax 5000, range 01/01/2021 to 31/12/2027) and sets the payment date. It then
/// clicks the load button and checks the resulting OrderSummary, the Italian-formatted preview, the
/// error label and whether the view button is enabled. Changing the violation year or a row check
/// box drops the summary back to null, so each check on new inputs needs a fresh Load.
/// </summary>
public class RenewalDialogTests
{
    /// <summary>
    /// Preview amounts use Italian formatting, e.g. 5000 shows as 5.000,00, so expected totals are
    /// formatted with this culture.
    /// </summary>
    private static readonly System.Globalization.CultureInfo It = System.Globalization.CultureInfo.GetCultureInfo("it-IT");

    /// <summary>
    /// The dialog gets the code, amount and date range as constructor arguments and outlives the
    /// main window; that range bounds the accepted payment date.
    /// </summary>
    private static RenewalDialog Open(DateTime? payment)
    {
        using MainForm main = new MainForm();
        main.codeBox.Text = "1251";
        main.amountBox.Text = "5000";
        main.startPicker.Value = new DateTime(2021, 1, 1);
        main.endPicker.Value = new DateTime(2027, 12, 31);
        RenewalDialog dialog = new RenewalDialog(main.codeBox.Text, 5000m, main.startPicker.Value, main.endPicker.Value);
        dialog.Show();
        DateTimePicker picker = TestSupport.Field<DateTimePicker>(dialog, "_paymentDatePicker");
        // A null payment keeps the picker's current value and only unticks it; Checked is set
        // last, so its state is what the dialog reads.
        picker.Value = payment ?? picker.Value;
        picker.Checked = payment.HasValue;
        return dialog;
    }

    private static OrderSummary Load(RenewalDialog dialog)
    {
        // Returns the dialog's stored summary, which is null when the load was refused.
        TestSupport.Button(dialog, "Carica prospetto/Istanza").PerformClick();
        return TestSupport.Field<OrderSummary>(dialog, "_summary");
    }

    [Fact]
    public void LoadShowsTheProspettoAndAcceptReturnsIt()
    {
        using RenewalDialog dialog = Open(new DateTime(2025, 5, 15));
        Button ok = TestSupport.Button(dialog, "Visualizza prospetto");
        // The view button stays disabled until a load succeeds.
        Assert.False(ok.Enabled);
        OrderSummary summary = Load(dialog);
        string preview = TestSupport.Field<TextBox>(dialog, "_preview").Text;
        // Violation 2021: due 30/06/2021; over two years late, so 1/6 of 30%.
        Assert.Equal(1415, summary.Days);
        // 30% of 5000 is 1500, and 1/6 of that is 250.
        Assert.Equal(250m, summary.Penalty);
        Assert.Equal(5000m + 250m + summary.Interest, summary.Total);
        Assert.Contains("Imposta: 5.000,00", preview);
        Assert.Contains("1/6", preview);
        // Each full calendar year of interest is its own row: 365 days at 5% of 5000 gives 250 for
        // 2023.
        Assert.Contains("01/01/2023 - 31/12/2023, 365 giorni): 5% di 5.000,00 = 250,00", preview);
        Assert.Contains("Totale: " + summary.Total.ToString("N2", It), preview);
        Assert.Empty(TestSupport.Field<Label>(dialog, "_error").Text);
        ok.PerformClick();
        Assert.Equal(DialogResult.OK, dialog.DialogResult);

        // Picking another year discards the summary, disables the view button and resets the
        // preview to that year's due date, 30 June.
        TestSupport.Field<NumericUpDown>(dialog, "_yearPicker").Value = 2023;
        Assert.Null(TestSupport.Field<OrderSummary>(dialog, "_summary"));
        Assert.False(ok.Enabled);
        Assert.Equal("Scadenza della violazione: 30/06/2023", TestSupport.Field<TextBox>(dialog, "_preview").Text);
        Assert.Equal(new DateTime(2023, 6, 30), Load(dialog).Records[0].StartDate);
    }

    /// <summary>
    /// One refusal per row: no date chosen, one day before the range start, one day after its end,
    /// a non-numeric line field, or a malformed protocol.
    /// </summary>
    [Theory]
    [InlineData("", "2", "", "Scegliere la data")]
    [InlineData("2020-12-31", "2", "", "tra il 01/01/2021 e il 31/12/2027")]
    [InlineData("2028-01-01", "2", "", "tra il 01/01/2021 e il 31/12/2027")]
    [InlineData("2025-05-15", "due", "", "rigo")]
    [InlineData("2025-05-15", "2", "ABCDE", "protocollo")]
    public void InvalidInputsAreRefusedWithTheReason(string payment, string line, string protocol, string reason)
    {
        using RenewalDialog dialog = Open(payment.Length == 0 ? null : DateTime.Parse(payment));
        TestSupport.Field<TextBox>(dialog, "_lineField").Text = line;
        TestSupport.Field<TextBox>(dialog, "_protocolField").Text = protocol;
        // A refused load leaves no summary, an empty preview and a disabled view button.
        Assert.Null(Load(dialog));
        Assert.Contains(reason, TestSupport.Field<Label>(dialog, "_error").Text);
        Assert.Empty(TestSupport.Field<TextBox>(dialog, "_preview").Text);
        Assert.False(TestSupport.Button(dialog, "Visualizza prospetto").Enabled);
    }

    [Theory]
    [InlineData("_taxRowCheckBox", "Imposta:")]
    [InlineData("_creditRowCheckBox", "Sanzione")]
    [InlineData("_studyRowCheckBox", "Interessi 2024")]
    public void AnUntickedRowLeavesThePreviewAndTheTotal(string box, string line)
    {
        using RenewalDialog dialog = Open(new DateTime(2025, 5, 15));
        OrderSummary all = Load(dialog);
        TestSupport.Field<CheckBox>(dialog, box).Checked = false;
        // The tick change alone clears the summary, so a reload is needed before checking.
        Assert.Null(TestSupport.Field<OrderSummary>(dialog, "_summary"));
        OrderSummary some = Load(dialog);
        Assert.DoesNotContain(line, TestSupport.Field<TextBox>(dialog, "_preview").Text);
        decimal left = some.Principal + some.Penalty + some.Interest;
        Assert.Equal(left, some.Total);
        Assert.True(left < all.Total);
        // Records[0] carries the penalty and every later record an interest amount, so they sum
        // back to the summary fields.
        Assert.Equal(some.Penalty, some.Records[0].Amount);
        Assert.Equal(some.Interest, some.Records.Skip(1).Sum(r => r.Amount));
    }

    [Fact]
    public void InterestAppliedToTheTotalIsOneLineWithTheSameTotal()
    {
        using RenewalDialog dialog = Open(new DateTime(2025, 5, 15));
        OrderSummary byRows = Load(dialog);
        // Index 1 replaces the per-year interest lines with one line on the total; the total must
        // not change.
        TestSupport.Field<ComboBox>(dialog, "_interestAppliedToPicker").SelectedIndex = 1;
        OrderSummary toTotal = Load(dialog);
        string preview = TestSupport.Field<TextBox>(dialog, "_preview").Text;
        Assert.DoesNotContain("Interessi 2024", preview);
        Assert.Contains("Interessi legali applicati al totale: " + toTotal.Interest.ToString("N2", It), preview);
        Assert.Equal(byRows.Total, toTotal.Total);
    }
}
