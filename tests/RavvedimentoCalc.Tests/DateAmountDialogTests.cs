/// <summary>
/// Drives DateAmountDialog from a MainForm whose code box is empty, reading the dialog's controls
/// by name through TestSupport.Field. Each test opens the dialog with 800 as the amount, 1 January
/// of the chosen year as the start and 31/03/2024 as the end. The tests then set the payment date,
/// method and variant and press the calculate button. They check the output text, the error label,
/// whether Conferma is enabled and the FlagSet the dialog keeps after confirming.
/// </summary>
public class DateAmountDialogTests
{
    // The code input left empty gives the mode with three methods and an editable payment date.
    private static DateAmountDialog Open(int startYear = 2024)
    {
        using MainForm main = new MainForm();
        main.codeBox.Text = "";
        main.startPicker.Value = new DateTime(startYear, 1, 1);
        main.endPicker.Value = new DateTime(2024, 3, 31);
        DateAmountDialog dialog = new DateAmountDialog(main.codeBox.Text, 800m, main.startPicker.Value, main.endPicker.Value);
        dialog.Show();
        Application.DoEvents();
        return dialog;
    }

    /// <summary>
    /// 15/04/2024 is the payment date that the worked figures below assume.
    /// </summary>
    private static void Pay(DateAmountDialog dialog) => TestSupport.Field<DateTimePicker>(dialog, "paymentDatePicker").Value = new DateTime(2024, 4, 15);

    private static string Output(DateAmountDialog dialog) => TestSupport.Field<TextBox>(dialog, "outputTextBox").Text;

    private static Button Confirm(DateAmountDialog dialog) => TestSupport.Field<Button>(dialog, "confirmButton");

    /// <summary>
    /// The calculate button is found by position, not by name: it is the first button whose parent
    /// also holds a LinkLabel.
    /// </summary>
    private static void Calculate(DateAmountDialog dialog) => ControlTreeExtensions.EnumerateControls(dialog).OfType<Button>().First(b => b.Parent.Controls.OfType<LinkLabel>().Any()).PerformClick();

    [Fact]
    public void ComputesOnFirstShowAndAfterCalcolaThenConfirms()
    {
        using DateAmountDialog dialog = Open();
        Assert.Contains("Totale da versare", Output(dialog));
        Assert.True(Confirm(dialog).Enabled);
        Assert.False(TestSupport.Field<ComboBox>(dialog, "variantComboBox").Enabled);
        // Changing the payment date discards the shown result and disables Conferma until the next
        // calculation.
        Pay(dialog);
        Assert.Empty(Output(dialog));
        Assert.False(Confirm(dialog).Enabled);

        Calculate(dialog);
        // 01/01/2024 is a holiday: the due date moves to 02/01, 104 days before 15/04.
        string output = Output(dialog);
        Assert.Contains("Giorni di ritardo: 104", output);
        // 1/8 of the full 30% sanction is 3,75%, and 3,75% of 800 is 30,00.
        Assert.Contains("1/8", output);
        Assert.Contains("3,75% = 30,00", output);
        // 800 × 2,5% × 104/365 = 5,698, rounded to 5,70, so the total is 800 + 30,00 + 5,70 =
        // 835,70.
        Assert.Contains("104 giorni al 2,50% = 5,70", output);
        Assert.Contains("Totale da versare: 835,70", output);
        Assert.True(Confirm(dialog).Enabled);

        Confirm(dialog).PerformClick();
        Assert.Equal(DialogResult.OK, dialog.DialogResult);
        // With method 0, the fourth and fifth flags are false and the last one is null.
        Assert.Equal(new FlagSet(null, true, true, false, false, null), TestSupport.Field<FlagSet>(dialog, "options"));
    }

    [Fact]
    public void ADueDateBeforeTheRateTableIsToldOnFirstShow()
    {
        using DateAmountDialog dialog = Open(1985);
        // As in the first test, 01/01 moves to 02/01, and the uncovered period named here starts
        // the day after that, 03/01/1985.
        Assert.StartsWith("Nessun tasso copre il periodo dal 03/01/1985", TestSupport.Field<Label>(dialog, "errorLabel").Text);
        Assert.Empty(Output(dialog));
        Assert.False(Confirm(dialog).Enabled);
    }

    /// <summary>
    /// The first row ticks the reference date and sets it to 16/04/2024, one day after payment; the
    /// second row leaves it unticked and fails on method 2 with variant 1.
    /// </summary>
    [Theory]
    [InlineData(0, 0, true, "successiva alla data di versamento")]
    [InlineData(2, 1, false, "precluso")]
    public void RefusesWithTheReasonAndKeepsConfermaDisabled(int method, int variant, bool referenceAfterPayment, string reason)
    {
        using DateAmountDialog dialog = Open();
        Pay(dialog);
        TestSupport.Field<ComboBox>(dialog, "methodComboBox").SelectedIndex = method;
        TestSupport.Field<ComboBox>(dialog, "variantComboBox").SelectedIndex = variant;
        DateTimePicker reference = TestSupport.Field<DateTimePicker>(dialog, "referenceDatePicker");
        reference.Checked = referenceAfterPayment;
        reference.Value = new DateTime(2024, 4, 16);

        Calculate(dialog);
        Assert.Contains(reason, TestSupport.Field<Label>(dialog, "errorLabel").Text);
        Assert.Empty(Output(dialog));
        Assert.False(Confirm(dialog).Enabled);
    }

    /// <summary>
    /// 30% of 800 is 240,00; 1/5 of 30% is 6%, and 6% of 800 is 48,00.
    /// </summary>
    [Theory]
    [InlineData(0, 0, false, "3,75% = 30,00")]
    [InlineData(1, 0, false, "piena: 30% = 240,00")]
    [InlineData(2, 0, true, "1/5 (dopo PVC): 6% = 48,00")]
    public void TheMethodSetsTheSanctionAndOnlyMethodTwoTakesTheVariant(int method, int variant, bool variantEnabled, string sanction)
    {
        using DateAmountDialog dialog = Open();
        Pay(dialog);
        TestSupport.Field<ComboBox>(dialog, "methodComboBox").SelectedIndex = method;
        TestSupport.Field<ComboBox>(dialog, "variantComboBox").SelectedIndex = variant;
        Assert.Equal(variantEnabled, TestSupport.Field<ComboBox>(dialog, "variantComboBox").Enabled);

        Calculate(dialog);
        Assert.Contains(sanction, Output(dialog));
        Confirm(dialog).PerformClick();
        // Methods 1 and 2 set the fourth and fifth flags, and the last flag is false only when the
        // variant combo was enabled, otherwise null.
        Assert.Equal(new FlagSet(null, true, true, method == 1, method == 2, variantEnabled ? false : null), TestSupport.Field<FlagSet>(dialog, "options"));
    }
}
