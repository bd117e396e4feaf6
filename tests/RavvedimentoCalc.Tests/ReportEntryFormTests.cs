/// <summary>
/// Exercises the report entry form through its tabs: periods are added on tab 1 and interruptions
/// on tab 0. The calculate button on tab 3 fills a text box with one tab-separated row per month:
/// salary ID, national ID, MM/yyyy and amount. Overlapping periods count a month once, interrupted
/// months are dropped, and the individual amount is split over the months left. Helpers keep the
/// order the form needs: select the tab, then click its button.
/// </summary>
public class ReportEntryFormTests
{
    private static ReportEntryForm Open(string salaryId = "12345", string nid = "29001011234567")
    {
        using MainForm main = new MainForm();
        main.codeBox.Text = "27255";
        // The form takes only the code; the IDs are typed afterwards, and the tests read
        // validation messages as soon as the IDs are set.
        ReportEntryForm form = new ReportEntryForm(main.codeBox.Text);
        form.Show();
        TestSupport.Field<TextBox>(form, "_salaryId").Text = salaryId;
        TestSupport.Field<TextBox>(form, "_nid").Text = nid;
        return form;
    }

    // A button on a hidden tab takes no click: show its tab first, as the user does.
    private static Button Click(ReportEntryForm form, int tab, string text)
    {
        TabControl tabs = TestSupport.Field<TabControl>(form, "_tabs");
        tabs.SelectedIndex = tab;
        // Searching only the selected page keeps a same-text button on another tab from matching;
        // an empty text picks the page's first button without a label.
        Button button = TestSupport.Button(tabs.TabPages[tab], text);
        button.PerformClick();
        return button;
    }

    private static void AddPeriod(ReportEntryForm form, DateTime from, DateTime to)
    {
        DateTimePicker start = TestSupport.Field<DateTimePicker>(form, "_trialStart");
        // The start picker is ticked before its value is set, so the period has a start date.
        start.Checked = true;
        start.Value = from;
        TestSupport.Field<DateTimePicker>(form, "_trialEnd").Value = to;
        Click(form, 1, "");
    }

    private static void AddInterruption(ReportEntryForm form, DateTime from, DateTime to)
    {
        TestSupport.Field<ComboBox>(form, "_reasonStart").SelectedItem = from;
        TestSupport.Field<ComboBox>(form, "_reasonEnd").SelectedItem = to;
        // The add button on tab 0 puts the chosen months on the interruption list.
        Click(form, 0, "أضف الوقت إلى قائمة الانقطاع");
    }

    private static string[] Calculate(ReportEntryForm form)
    {
        Click(form, 3, "");
        return TestSupport.Field<TextBox>(form, "_paymentRows").Lines;
    }

    [Fact]
    public void SalaryDifferencesAreSpreadOverTheMonthsOutsideTheInterruption()
    {
        using ReportEntryForm form = Open();
        AddPeriod(form, new DateTime(2025, 1, 1), new DateTime(2025, 6, 30));
        AddInterruption(form, new DateTime(2025, 3, 1), new DateTime(2025, 3, 1));
        // 800 plus 200.01 makes the automatic individual amount 1000.01.
        TestSupport.Field<TextBox>(form, "_salaryGross").Text = "800";
        TestSupport.Field<TextBox>(form, "_onSalaryGross").Text = "200.01";
        Assert.Equal("1000.01", TestSupport.Field<TextBox>(form, "_individualAmount").Text);

        // March is interrupted, leaving five months; 1000.01 / 5 is 200.002, so four rows get
        // 200.00 and the last carries the extra cent as 200.01, keeping the sum exact.
        string[] rows = Calculate(form);
        Assert.Equal(new[] { "01/2025", "02/2025", "04/2025", "05/2025", "06/2025" }, rows.Select(r => r.Split('\t')[2]));
        Assert.Equal("12345\t29001011234567\t01/2025\t200.00", rows[0]);
        Assert.Equal("200.01", rows[4].Split('\t')[3]);
        Assert.Equal(1000.01m, rows.Sum(r => decimal.Parse(r.Split('\t')[3], System.Globalization.CultureInfo.InvariantCulture)));
        // Copy is enabled when rows exist and puts them on the clipboard joined by newlines.
        Assert.True(Click(form, 3, "نسخ السجل الكامل").Enabled);
        Assert.Equal(string.Join(Environment.NewLine, rows), Clipboard.GetText());
    }

    /// <summary>
    /// A letter in the salary ID or the other national ID shows a reason in the label; valid IDs
    /// leave it empty without any click.
    /// </summary>
    [Theory]
    [InlineData("12a45", "29001011234567", "identificativo")]
    [InlineData("12345", "4900101123456", "codice nazionale")]
    [InlineData("12345", "29001011234567", null)]
    public void WrongSalaryOrNationalIdIsReported(string salaryId, string nid, string? problem)
    {
        using ReportEntryForm form = Open(salaryId, nid);
        string label = TestSupport.Field<Label>(form, "_invalidSalaryIdLabel").Text;
        if (problem == null)
            Assert.Empty(label);
        else
            Assert.Contains(problem, label);
    }

    [Fact]
    public void OverlappingPeriodsCountEachMonthOnceAndAFullInterruptionLeavesNoRows()
    {
        using ReportEntryForm form = Open();
        TestSupport.Field<TextBox>(form, "_salaryGross").Text = "300";
        // The periods overlap in January and February 2025; the partial months starting 15
        // November and ending 10 February still yield a row.
        AddPeriod(form, new DateTime(2024, 11, 15), new DateTime(2025, 2, 10));
        AddPeriod(form, new DateTime(2025, 1, 1), new DateTime(2025, 3, 31));
        // Removing December and January leaves November, February and March, each once.
        AddInterruption(form, new DateTime(2024, 12, 1), new DateTime(2025, 1, 1));
        Assert.Equal(new[] { "11/2024", "02/2025", "03/2025" }, Calculate(form).Select(r => r.Split('\t')[2]));

        // An interruption over the whole range leaves no month, so the output is one message line
        // and copy is disabled.
        AddInterruption(form, new DateTime(2024, 1, 1), new DateTime(2025, 12, 1));
        Assert.Contains("Nessun mese", Calculate(form)[0]);
        Assert.False(TestSupport.Button(form, "نسخ السجل الكامل").Enabled);
    }

    /// <summary>
    /// With automatic on, the amount is the sum of the two boxes to two decimals, or empty if one
    /// is not a number; with it off, the typed 777 stays.
    /// </summary>
    [Theory]
    [InlineData(true, "1000", "250.5", "1250.50")]
    [InlineData(true, "1000", "abc", "")]
    [InlineData(false, "1000", "250.5", "777")]
    public void AutomaticIndividualAmountFollowsTheGrossBoxes(bool automatic, string salary, string ordinary, string expected)
    {
        using ReportEntryForm form = Open();
        TestSupport.Field<CheckBox>(form, "_autoIndividualAmount").Checked = automatic;
        TestSupport.Field<TextBox>(form, "_individualAmount").Text = "777";
        TestSupport.Field<TextBox>(form, "_salaryGross").Text = salary;
        TestSupport.Field<TextBox>(form, "_ordinaryGross").Text = ordinary;
        Assert.Equal(expected, TestSupport.Field<TextBox>(form, "_individualAmount").Text);
    }
}
