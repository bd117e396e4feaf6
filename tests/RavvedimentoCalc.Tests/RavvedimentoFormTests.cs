/*
 * Tests RavvedimentoForm, built from MainForm's key and dates with 1234,50 as its amount, which
 * computes a cartella's sanction and interest and writes a PDF note. Results are read from the
 * form's fields, where outcome holds the OrderSummary with principal, penalty, interest and total.
 * The first test steps through the pages, saves the note through the save dialog that SaveAs
 * answers, reads it back with PdfSharp and reopens the same key, now held in Cartelle.Table. The
 * other tests check refusals and the choice of reduction.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

public class RavvedimentoFormTests
{
    private static RavvedimentoForm Open(string key, DateTime due, DateTime payment)
    {
        using MainForm main = new MainForm();
        main.codeBox.Text = key;
        main.startPicker.Value = due;
        main.endPicker.Value = payment;
        // The form gets only values read from MainForm, so it stays usable after MainForm is
        // disposed on return.
        RavvedimentoForm form = new RavvedimentoForm(main.codeBox.Text, 1234.50m, main.startPicker.Value, main.endPicker.Value);
        form.Show();
        return form;
    }

    /// <summary>
    /// Answers the save dialog, once it is open, with the given file.
    /// </summary>
    private static void SaveAs(string fileName, string path)
    {
        // A modal dialog blocks the click until it closes, so the answer must be scheduled before
        // the button is pressed; the timer checks every 200 ms.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (sender, e) =>
        {
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
            if (dialog == null)
            {
                return;
            }
            // Disposing the timer on the first tick that finds a dialog stops it from answering
            // twice.
            timer.Dispose();
            // The file name box is found by its proposed text, and the accept button confirms the
            // new path.
            ControlTreeExtensions.EnumerateControls(dialog).OfType<ComboBox>().First(c => c.Text == fileName).Text = path;
            ((Button)dialog.AcceptButton).PerformClick();
        };
        timer.Start();
    }

    [Fact]
    public void CartellaIsComputedWrittenAsPdfAndThenOpensForEditing()
    {
        using RavvedimentoForm form = Open("T1", new DateTime(2025, 1, 16), new DateTime(2025, 5, 16));
        Assert.StartsWith("Nuova cartella", form.Text);
        // The page buttons' texts are hidden strings, empty here.
        Button[] next = ControlTreeExtensions.EnumerateControls(form).OfType<Button>().Where(b => b.Text.Length == 0).ToArray();
        next[0].PerformClick();
        TestSupport.Field<TextBox>(form, "amountBox").Text = "2000";
        // The second page button computes and moves to the results page, index 2; 16/01 to
        // 16/05/2025 is 31 + 28 + 31 + 30 = 120 days.
        next[1].PerformClick();
        Assert.Equal(2, TestSupport.Field<TabControl>(form, "tabs").SelectedIndex);
        string result = TestSupport.Field<TextBox>(form, "outputTextBox").Text;
        // 120 days, 1/8 of 25% = 3,125% of 2000 = 62,50, less 90% (delay over 90 days) = 6,25;
        // interest 2000 x 2% x 120/365 = 13,15.
        Assert.Contains("Giorni di ritardo: 120", result);
        Assert.Contains("= 62,50", result);
        Assert.Contains("Sanzione dovuta: 6,25", result);
        Assert.Contains("= 13,15", result);
        // 2000 + 6,25 + 13,15 = 2019,40.
        Assert.Equal("Totale da versare: 2.019,40", TestSupport.Field<Label>(form, "statusLabel").Text);

        string path = Path.Combine(Path.GetTempPath(), "nota-T1-" + Guid.NewGuid() + ".pdf");
        SaveAs("Cartella T1.pdf", path);
        TestSupport.Button(form, "Genera nota PDF").PerformClick();
        try
        {
            using PdfDocument pdf = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            Assert.Equal(1, pdf.PageCount);
            Assert.Contains("T1", pdf.Info.Title);
        }
        finally
        {
            File.Delete(path);
        }
        // After saving, the note's path is kept as the key's Remarks in Cartelle.Table, which
        // outlives the form.
        Assert.Equal(path, Cartelle.Table["T1"].Remarks);

        using RavvedimentoForm again = Open("T1", new DateTime(2025, 1, 16), new DateTime(2025, 5, 16));
        // Reopening a stored key gives the edit title and a cbm box attached to the form.
        Assert.StartsWith("Modifica cartella", again.Text);
        Assert.NotNull(TestSupport.Field<TextBox>(again, "cbm").Parent);
    }

    [Fact]
    public void ADueDateBeforeTheRateTableIsToldUntilMended()
    {
        using RavvedimentoForm form = Open("T4", new DateTime(1985, 3, 1), new DateTime(2025, 4, 15));
        // The period named starts the day after the due date.
        Assert.StartsWith("Nessun tasso copre il periodo dal 02/03/1985", TestSupport.Field<Label>(form, "statusLabel").Text);
        Assert.False(TestSupport.Button(form, "Genera nota PDF").Enabled);
        TestSupport.Field<DateTimePicker>(form, "dueDatePicker").Value = new DateTime(2024, 12, 16);
        // 16/12/2024 to 15/04/2025 is 31 + 31 + 28 + 30 = 120 days, and the note button is enabled
        // again.
        Assert.Contains("Giorni di ritardo: 120", TestSupport.Field<TextBox>(form, "outputTextBox").Text);
        Assert.True(TestSupport.Button(form, "Genera nota PDF").Enabled);
    }

    /// <summary>
    /// A non-numeric amount, or a payment on 31/12/2024, before the 16/01/2025 due date, disables
    /// the note, empties the output and fills the status.
    /// </summary>
    [Theory]
    [InlineData("abc", 2025, 5, 16)]
    [InlineData("1000", 2024, 12, 31)]
    public void InvalidInputsLeaveTheNoteDisabledAndSayWhy(string amount, int py, int pm, int pd)
    {
        using RavvedimentoForm form = Open("T2", new DateTime(2025, 1, 16), new DateTime(2025, 5, 16));
        Assert.True(TestSupport.Button(form, "Genera nota PDF").Enabled);
        TestSupport.Field<TextBox>(form, "amountBox").Text = amount;
        TestSupport.Field<DateTimePicker>(form, "paymentDatePicker").Value = new DateTime(py, pm, pd);
        Assert.False(TestSupport.Button(form, "Genera nota PDF").Enabled);
        Assert.NotEmpty(TestSupport.Field<Label>(form, "statusLabel").Text);
        Assert.Empty(TestSupport.Field<TextBox>(form, "outputTextBox").Text);
    }

    /// <summary>
    /// Due date 16/01/2025: paying on 20/02/2025 is 35 days late, 16/05/2025 is 120 and 20/02/2026
    /// is 400. At 35 days the 90% cut stays while lateUpTo90DaysBox is ticked and goes with both
    /// boxes off. At 120 days, unticking lateOver90DaysBox leaves 10%, and at 400 days it leaves
    /// none.
    /// </summary>
    [Theory]
    [InlineData(2025, 2, 20, "", 90)]
    [InlineData(2025, 2, 20, "within90DaysBox", 90)]
    [InlineData(2025, 2, 20, "within90DaysBox,lateUpTo90DaysBox", 0)]
    [InlineData(2025, 5, 16, "", 90)]
    [InlineData(2025, 5, 16, "lateOver90DaysBox", 10)]
    [InlineData(2026, 2, 20, "lateOver90DaysBox", 0)]
    public void TheLargestTickedReductionCoveringTheDelayCutsTheSanction(int py, int pm, int pd, string unticked, int cut)
    {
        using RavvedimentoForm form = Open("T3", new DateTime(2025, 1, 16), new DateTime(py, pm, pd));
        foreach (string name in unticked.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            TestSupport.Field<CheckBox>(form, name).Checked = false;
        }
        OrderSummary summary = TestSupport.Field<OrderSummary>(form, "outcome");
        // The penalty is the first record's amount less the cut, rounded to cents: 62,50 with a
        // 90% cut gives 6,25.
        Assert.Equal(Math.Round(summary.Records[0].Amount * (100 - cut) / 100m, 2), summary.Penalty);
        // The total is the plain sum of principal, penalty and interest.
        Assert.Equal(summary.Principal + summary.Penalty + summary.Interest, summary.Total);
    }
}
