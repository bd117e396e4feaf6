internal sealed partial class DateAmountDialog : Form
{
    private readonly string selectedMode;
    private readonly decimal totalAmount;
    private readonly DateTime periodStart;
    private readonly DateTime periodEnd;
    private readonly ComboBox methodComboBox;
    private readonly TextBox codeTextBox;
    private readonly DateTimePicker referenceDatePicker;
    private readonly DateTimePicker paymentDatePicker;
    private readonly CheckBox primaryCheckBox;
    private readonly CheckBox secondaryCheckBox;
    private readonly ComboBox variantComboBox;
    private readonly TextBox outputTextBox;
    private readonly Label errorLabel;
    private readonly Button confirmButton;
    private FlagSet options;

    internal DateAmountDialog(string mode, decimal amount, DateTime start, DateTime end)
    {
        methodComboBox = new ComboBox { Name = TextLookup.bmz(1156118409), DropDownStyle = ComboBoxStyle.DropDownList, Width = 230 };
        codeTextBox = new TextBox { Name = TextLookup.bmz(1156118438), Text = TextLookup.bmz(1156122193), Width = 130 };
        // Starts unchecked, so the reference date counts as unset until the user ticks it, even
        // though a default value is assigned below.
        referenceDatePicker = new DateTimePicker { Name = TextLookup.bmz(1156118455), Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false };
        paymentDatePicker = new DateTimePicker { Name = TextLookup.bmz(1156089920), Format = DateTimePickerFormat.Short };
        primaryCheckBox = new CheckBox { Name = TextLookup.bmz(1156089945), AutoSize = true, Checked = true, Text = TextLookup.bmz(1156089975) };
        secondaryCheckBox = new CheckBox { Name = TextLookup.bmz(1156090184), AutoSize = true, Checked = true };
        variantComboBox = new ComboBox { Name = TextLookup.bmz(1156090208), DropDownStyle = ComboBoxStyle.DropDownList, Width = 650 };
        outputTextBox = new TextBox { Name = TextLookup.bmz(1156090225), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        errorLabel = new Label { Name = TextLookup.bmz(1156090125), ForeColor = Color.Firebrick, Dock = DockStyle.Fill };
        // Starts disabled; nothing in the constructor enables it.
        confirmButton = new Button { Text = TextLookup.bmz(1156126815), AutoSize = true, Enabled = false };

        selectedMode = mode;
        totalAmount = amount;
        // Only these stored bounds drop the time of day. The label and the picker defaults below
        // use the raw arguments.
        periodStart = start.Date;
        periodEnd = end.Date;
        Text = TextLookup.bmz(1156117001) + mode + TextLookup.bmz(1156090139);
        ClientSize = new Size(850, 800);
        MinimumSize = new Size(760, 700);
        StartPosition = FormStartPosition.CenterScreen;
        AutoScaleMode = AutoScaleMode.Dpi;

        TableLayoutPanel tableLayoutPanel = new() { Dock = DockStyle.Fill, Padding = new Padding(14), ColumnCount = 1, RowCount = 9 };
        // The form has nine rows: six fixed, one percent row that gives the output box the
        // leftover height, then fixed error and button rows. The fixed heights total 508 px plus
        // 28 px of padding, so at a client height of 800 the output gets about 264 px before DPI
        // scaling. Row indices used below must follow this order.
        foreach (float num in new float[] { 92f, 115f, 45f, 62f, 58f, 36f }) tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, num));
        tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 64f));
        tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 36f));

        Label label = new() { Dock = DockStyle.Fill };
        label.Text = TextLookup.bmz(1156090340) + amount.ToString(TextLookup.bmz(1156122006)) + TextLookup.bmz(1156126952) + start.ToString(TextLookup.bmz(1156138326)) + TextLookup.bmz(1156090363) + end.ToString(TextLookup.bmz(1156138326)) + TextLookup.bmz(1156090257) + ((mode == TextLookup.bmz(1156077349)) ? TextLookup.bmz(1156090589) : TextLookup.bmz(1156090484)) + TextLookup.bmz(1156090728);

        tableLayoutPanel.Controls.Add(label, 0, 0);

        TableLayoutPanel tableLayoutPanel2 = new() { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3 };
        tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 48f));
        tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 52f));
        for (int i = 0; i < 3; i++) tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 35f));
        methodComboBox.Items.AddRange((mode == TextLookup.bmz(1156077349)) ? new object[] { TextLookup.bmz(1156119310), TextLookup.bmz(1156119320), TextLookup.bmz(1156090682) } : new object[] { TextLookup.bmz(1156119356), TextLookup.bmz(1156090682) });
        methodComboBox.SelectedIndex = 0;
        tableLayoutPanel2.Controls.Add(new Label { Text = ((mode == TextLookup.bmz(1156077349)) ? TextLookup.bmz(1156090865) : TextLookup.bmz(1156090843)), AutoSize = true }, 0, 0);
        tableLayoutPanel2.Controls.Add(methodComboBox, 1, 0);
        tableLayoutPanel2.Controls.Add(new Label { Text = TextLookup.bmz(1156090775), AutoSize = true }, 0, 1);
        FlowLayoutPanel flowLayoutPanel = new() { Dock = DockStyle.Fill };
        flowLayoutPanel.Controls.AddRange([codeTextBox, referenceDatePicker]);
        tableLayoutPanel2.Controls.Add(flowLayoutPanel, 1, 1);
        tableLayoutPanel2.Controls.Add(new Label { Text = TextLookup.bmz(1156090946), AutoSize = true }, 0, 2);
        // Takes the later of period end and today, so with an end in the past the payment date
        // defaults to today.
        paymentDatePicker.Value = ((end > DateTime.Today) ? end : DateTime.Today);
        // Editable only in the mode tested against the same lookup value throughout this
        // constructor. In the other mode the default above stays.
        paymentDatePicker.Enabled = (mode == TextLookup.bmz(1156077349));
        tableLayoutPanel2.Controls.Add(paymentDatePicker, 1, 2);
        tableLayoutPanel.Controls.Add(tableLayoutPanel2, 0, 1);
        tableLayoutPanel.Controls.Add(primaryCheckBox, 0, 2);
        secondaryCheckBox.Text = ((mode == TextLookup.bmz(1156077349)) ? TextLookup.bmz(1156091120) : TextLookup.bmz(1156090989));
        // A height of 0 means no height limit, so auto-sized text is kept within 805 px of width
        // instead of widening the form.
        secondaryCheckBox.MaximumSize = new Size(805, 0);
        primaryCheckBox.MaximumSize = new Size(805, 0);
        tableLayoutPanel.Controls.Add(secondaryCheckBox, 0, 3);
        variantComboBox.Items.AddRange([TextLookup.bmz(1156091236), TextLookup.bmz(1156091165)]);
        variantComboBox.SelectedIndex = 0;
        tableLayoutPanel.Controls.Add(variantComboBox, 0, 4);

        FlowLayoutPanel flowLayoutPanel2 = new() { Dock = DockStyle.Fill };
        Button button = new() { Text = TextLookup.bmz(1156127531), AutoSize = true };
        // The button and the link share ab. Both bind only while ab takes EventArgs, which
        // LinkLabelLinkClickedEventArgs derives from.
        button.Click += this.ab;
        flowLayoutPanel2.Controls.Add(button);
        LinkLabel linkLabel = new() { Text = TextLookup.bmz(1156091352), AutoSize = true, Margin = new Padding(15, 7, 0, 0) };
        linkLabel.LinkClicked += this.ab;
        flowLayoutPanel2.Controls.Add(linkLabel);
        tableLayoutPanel.Controls.Add(flowLayoutPanel2, 0, 5);
        tableLayoutPanel.Controls.Add(outputTextBox, 0, 6);
        tableLayoutPanel.Controls.Add(errorLabel, 0, 7);

        // Right-to-left flow puts the first added button, Cancel, at the far right, with confirm
        // to its left.
        FlowLayoutPanel flowLayoutPanel3 = new() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
        // As CancelButton with DialogResult.Cancel, both Escape and this button close the dialog
        // with Cancel. confirmButton has no DialogResult, so clicking it does not close the form
        // by itself.
        Button button2 = new() { Text = TextLookup.bmz(1156127951), DialogResult = DialogResult.Cancel, AutoSize = true };
        flowLayoutPanel3.Controls.Add(button2);
        flowLayoutPanel3.Controls.Add(confirmButton);
        tableLayoutPanel.Controls.Add(flowLayoutPanel3, 0, 8);

        confirmButton.Click += this.ac;

        CancelButton = button2;
        Controls.Add(tableLayoutPanel);

        this.codeTextBox.TextChanged += delegate(object? sender, EventArgs e)
        {
            // Assigning Text raises TextChanged again. On that pass the text is already uppercase,
            // so nothing changes and the loop stops. Reassigning resets the caret, which is why it
            // is moved to the end.
            this.codeTextBox.Text = this.codeTextBox.Text.ToUpperInvariant();
            this.codeTextBox.SelectionStart = this.codeTextBox.Text.Length;
        };
        // Takes the earlier of period end and today. The picker stays unchecked regardless.
        this.referenceDatePicker.Value = ((end < DateTime.Today) ? end : DateTime.Today);
        // These handlers attach only after every default above is set, so construction does not
        // run az, ba, n or aa.
        foreach (DateTimePicker picker in new List<DateTimePicker> { this.referenceDatePicker, this.paymentDatePicker })
        {
            picker.ValueChanged += delegate(object? sender, EventArgs e)
            {
                this.az();
                this.ba();
            };
        }
        foreach (CheckBox checkBox in new List<CheckBox> { this.primaryCheckBox, this.secondaryCheckBox })
        {
            checkBox.CheckedChanged += delegate(object? sender, EventArgs e)
            {
                DateAmountDialog.n(this);
                this.aa();
            };
        }
        foreach (ComboBox comboBox in new List<ComboBox> { this.methodComboBox, this.variantComboBox })
        {
            comboBox.SelectedIndexChanged += delegate(object? sender, EventArgs e)
            {
                // Runs on changes to either combo, including the variant combo itself.
                this.variantComboBox.Enabled = (this.methodComboBox.SelectedIndex == Array.IndexOf(fy.cpj(), 2));
                DateAmountDialog.n(this);
                this.aa();
            };
        }
        // Shown fires once, on first display, after the handle exists and all handlers are
        // attached.
        base.Shown += delegate(object? sender, EventArgs e)
        {
            this.I();
            this.Y(false);
        };
        // Called last, so it sees the complete control tree.
        ControlTreeExtensions.ApplyAccessibilityTheme(this);
    }

    /// <summary>
    /// Calcola, from the button and the link: the reason a calculation cannot be made is shown.
    /// </summary>
    private void ab(object? sender, EventArgs e) => Y(true);

    /// <summary>
    /// Conferma, enabled only by a good calculation of the current inputs: hands back the options
    /// (the variant only for method 2, the reference date only when set) and closes with OK.
    /// </summary>
    private void ac(object? sender, EventArgs e)
    {
        int method = fy.cpj()[methodComboBox.SelectedIndex];
        options = new FlagSet(referenceDatePicker.Checked ? referenceDatePicker.Value.Date : null, primaryCheckBox.Checked, secondaryCheckBox.Checked, method == 1, method == 2, method == 2 ? variantComboBox.SelectedIndex == 1 : null);
        DialogResult = DialogResult.OK;
    }

    private void az() => n(this);

    private void ba() => aa();

    /// <summary>
    /// Every change makes the last result stale: it is cleared and Conferma waits for a new Calcola.
    /// </summary>
    private static void n(DateAmountDialog dialog)
    {
        dialog.outputTextBox.Clear();
        dialog.confirmButton.Enabled = false;
    }

    private void aa() => errorLabel.Text = string.Empty;

    /// <summary>
    /// The variant follows the method from the start, as the combo handler keeps it afterwards.
    /// </summary>
    private void I() => variantComboBox.Enabled = methodComboBox.SelectedIndex == Array.IndexOf(fy.cpj(), 2);

    /// <summary>
    /// Checks the inputs and computes through the shared calculation: method 0 is the ravvedimento,
    /// 1 a tax excluded from it, 2 an act served (variant: a PVC, or an assessment that precludes it).
    /// The reason a calculation cannot be made reaches the red label only when showErrors is set,
    /// or at once when no rate covers the period.
    /// </summary>
    private void Y(bool showErrors)
    {
        n(this);
        DateTime payment = paymentDatePicker.Value.Date;
        int method = fy.cpj()[methodComboBox.SelectedIndex];
        string error = string.Empty;
        OrderSummary? summary = null;
        if (referenceDatePicker.Checked && referenceDatePicker.Value.Date > payment)
        {
            error = "La data di riferimento non può essere successiva alla data di versamento.";
        }
        else
        {
            ProcedureStatus status = method != 2 ? ProcedureStatus.None : variantComboBox.SelectedIndex == 0 ? ProcedureStatus.Pvc : ProcedureStatus.Preclusive;
            SearchCriteria criteria = new(selectedMode, 1, totalAmount, 0m, periodStart, null, payment, methodComboBox.Text, method, codeTextBox.Text, false, false, false, false, method == 1);
            try
            {
                summary = new ScheduleBuilder(periodStart, payment).Build(criteria, status);
            }
            catch (Exception ex) when (ex is InvalidOperationException or CoverageGapException)
            {
                error = ex.Message;
                showErrors |= ex is CoverageGapException;
            }
        }
        errorLabel.Text = showErrors ? error : string.Empty;
        if (summary == null)
        {
            return;
        }
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.GetCultureInfo("it-IT");
        TradeRecord sanction = summary.Records[0];
        List<string> lines = new()
        {
            $"Importo {summary.Principal.ToString("N2", culture)} | Scadenza {sanction.StartDate:dd/MM/yyyy} | Versamento {payment:dd/MM/yyyy}",
            $"Giorni di ritardo: {summary.Days}",
            $"{sanction.Name}: {sanction.Rate.ToString("0.###", culture)}% = {summary.Penalty.ToString("N2", culture)}",
        };
        lines.AddRange(summary.Records.Skip(1).Select(r => $"Interessi {r.StartDate:dd/MM/yyyy} - {r.EndDate:dd/MM/yyyy}: {r.Days} giorni al {r.Rate.ToString("0.00", culture)}% = {r.Amount.ToString("N2", culture)}"));
        lines.Add($"Totale interessi: {summary.Interest.ToString("N2", culture)}");
        lines.Add($"Totale da versare: {summary.Total.ToString("N2", culture)}");
        outputTextBox.Text = string.Join(Environment.NewLine, lines);
        confirmButton.Enabled = true;
    }
}

/// <summary>
/// The calculation methods that the method combo's items stand for, in item order.
/// </summary>
internal static class fy
{
    internal static int[] cpj() => [0, 1, 2];
}
