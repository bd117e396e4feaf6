/*
 * Exercises DateRangeForm, whose preview text box is rebuilt from the operation, sanction,
 * checkbox and date fields. Open selects operation 4001, sets payment to 16/09/2024 and leaves the
 * method box unticked, so each test starts from the same state. The tests check the preview's
 * figures, that a field which fails to parse stays marked until a valid value is typed, and the
 * equality rules of LookupKey, the type of the operation combo's items.
 */
using System.Globalization;
using System.Reflection;

public class DateRangeFormTests
{
    private static DateRangeForm Open(decimal amount, DateTime start, DateTime end)
    {
        DateRangeForm form = new DateRangeForm(amount, start, end);
        form.Show();
        // Selecting the catalogue's own instance relies on LookupKey equality, which the last test
        // checks.
        TestSupport.Field<ComboBox>(form, "operationCombo").SelectedItem = OperationCatalog.ByCode["4001"];
        TestSupport.Field<DateTimePicker>(form, "paymentPicker").Value = new DateTime(2024, 9, 16);
        TestSupport.Field<CheckBox>(form, "methodCheck").Checked = false;
        return form;
    }

    private static string Preview(DateRangeForm form) => TestSupport.Field<TextBox>(form, "previewBox").Text;

    [Fact]
    public void PreviewFromTheMainWindowInputs()
    {
        using MainForm main = new MainForm();
        main.amountBox.Text = "2500";
        main.startPicker.Value = new DateTime(2024, 7, 16);
        main.endPicker.Value = new DateTime(2024, 9, 16);
        using DateRangeForm form = Open(decimal.Parse(main.amountBox.Text, CultureInfo.GetCultureInfo("it-IT")), main.startPicker.Value, main.endPicker.Value);
        TestSupport.Field<TextBox>(form, "yearBox").Text = "2024";
        TestSupport.Button(form, "Ricalcola").PerformClick();
        string preview = Preview(form);
        Assert.Contains("IRPEF - saldo (codice 4001)", preview);
        Assert.Contains("Giorni di ritardo: 62", preview);
        // With thirtyCheck ticked, the base is 70% of 2500, that is 1750, and 1,667% of 1750 is
        // 29,17.
        Assert.Contains("1/9 (entro 90 giorni): 1,667% di 1.750,00 = 29,17", preview);
        // The causale is no procedure state: another one keeps the ordinary band.
        TestSupport.Field<ComboBox>(form, "sanctionCombo").SelectedIndex = 1;
        Assert.Equal(preview.Split('\n')[4], Preview(form).Split('\n')[4]);
        // 1750 × 2,5% × 62/365 = 7,43, with the 62 days counted from 17/07, the day after the
        // start date.
        Assert.Contains("17/07/2024 - 16/09/2024: 62 giorni al 2,50% = 7,43", preview);
        Assert.True(TestSupport.Button(form, "Apri file Excel (zaz)").Enabled);

        // Unticking thirtyCheck redraws the preview at once, on the full 2500.
        TestSupport.Field<CheckBox>(form, "thirtyCheck").Checked = false;
        Assert.Contains("di 2.500,00", Preview(form));
        TestSupport.Field<CheckBox>(form, "methodCheck").Checked = true;
        // With methodCheck ticked, the period runs from 01/07 to 16/11/2024: 31 + 31 + 30 + 31 +
        // 15 = 138 days.
        Assert.Contains("Decorrenza: 01/07/2024 | Fine calcolo: 16/11/2024", Preview(form));
        Assert.Contains("Giorni di ritardo: 138", Preview(form));

        // A payment before the start date empties the preview, and the status label names
        // 16/07/2024.
        TestSupport.Field<DateTimePicker>(form, "paymentPicker").Value = new DateTime(2024, 7, 15);
        Assert.Empty(Preview(form));
        Assert.Contains("16/07/2024", TestSupport.Field<Label>(form, "statusLabel").Text);
    }

    /// <summary>
    /// Each row is a year that is not all digits or that is as small as 0999, or a sanction that is
    /// negative or malformed, paired with a value the form accepts.
    /// </summary>
    [Theory]
    [InlineData("yearBox", "20x4", "2024")]
    [InlineData("yearBox", "0999", "2024")]
    [InlineData("sanctionBox", "-5", "0,00")]
    [InlineData("sanctionBox", "12,x", "12,50")]
    public void AWrongFieldIsMarkedUntilMended(string field, string wrong, string right)
    {
        using DateRangeForm form = Open(2500m, new DateTime(2024, 7, 16), new DateTime(2024, 9, 16));
        TextBox box = TestSupport.Field<TextBox>(form, field);
        // The original colour is kept so the test can check that it is restored, not just changed.
        Color background = box.BackColor;
        box.Text = wrong;
        TestSupport.Button(form, "Ricalcola").PerformClick();
        Assert.Equal(Color.MistyRose, box.BackColor);
        Assert.NotEmpty(TestSupport.Field<Label>(form, "statusLabel").Text);
        Assert.Empty(Preview(form));
        Assert.False(TestSupport.Button(form, "Apri file Excel (zaz)").Enabled);

        // Typing a valid value recomputes without Ricalcola: the colour, the status and the
        // preview all come back.
        box.Text = right;
        Assert.Equal(background, box.BackColor);
        Assert.Empty(TestSupport.Field<Label>(form, "statusLabel").Text);
        Assert.Contains("Totale da versare", Preview(form));
    }

    [Fact]
    public void LookupKeysEqualAcrossCopies()
    {
        LookupKey key = new LookupKey("4001", "IRPEF - saldo", 0, null, 0, DateTime.MinValue, "IRPEF");
        // The copy constructor is non-public, so reflection reaches it; the copy must match the
        // original in ==, Equals and hash code.
        ConstructorInfo copy = typeof(LookupKey).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(LookupKey) }, null);
        LookupKey copied = (LookupKey)copy.Invoke(new object[] { key });
        Assert.True(key == copied && key.Equals((object)copied) && OperationCatalog.ByCode["4001"] == key);
        Assert.Equal(key.GetHashCode(), copied.GetHashCode());
        // Only the fourth argument differs, null against 1, and that alone makes the keys unequal.
        Assert.True(key != new LookupKey("4001", "IRPEF - saldo", 0, 1, 0, DateTime.MinValue, "IRPEF"));
        // A comparison with null on either side, or with a plain string, is false, while null ==
        // null is true.
        Assert.False(key == null || null == key || key.Equals("4001"));
        Assert.True((LookupKey)null == null);
        Assert.StartsWith("4001", key.ToString());
        Assert.EndsWith("IRPEF - saldo", key.ToString());
    }
}
