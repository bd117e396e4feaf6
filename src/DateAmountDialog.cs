internal sealed partial class DateAmountDialog : Form
{
    /// <summary>
    /// Passed unchanged as the first SearchCriteria argument on every calculation; the mode also
    /// picks the method list, labels and whether the payment date is editable.
    /// </summary>
    private readonly string selectedMode;
    /// <summary>
    /// Passed as the amount in SearchCriteria on every calculation; the dialog never edits it.
    /// </summary>
    private readonly decimal totalAmount;
    /// <summary>
    /// Kept as a date only: it starts the ScheduleBuilder range and is passed in SearchCriteria.
    /// </summary>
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
    /// <summary>
    /// Stays at its default until OnConfirmClick builds it from the inputs at the moment of
    /// confirmation.
    /// </summary>
    private FlagSet options;

    internal DateAmountDialog(string mode, decimal amount, DateTime start, DateTime end)
    {
        // DropDownList lets the user pick only from the items, so SelectedIndex stays a valid
        // position for CalculationMethods.InItemOrder() once set, and Text is always one of the
        // item strings passed to SearchCriteria.
        methodComboBox = new ComboBox { Name = TextLookup.bmz(1156118409), DropDownStyle = ComboBoxStyle.DropDownList, Width = 230 };
        codeTextBox = new TextBox { Name = TextLookup.bmz(1156118438), Text = TextLookup.bmz(1156122193), Width = 130 };
        // Unchecked by default, so no reference date is validated or handed back until the user
        // ticks the picker's box.
        referenceDatePicker = new DateTimePicker { Name = TextLookup.bmz(1156118455), Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false };
        paymentDatePicker = new DateTimePicker { Name = TextLookup.bmz(1156089920), Format = DateTimePickerFormat.Short };
        primaryCheckBox = new CheckBox { Name = TextLookup.bmz(1156089945), AutoSize = true, Checked = true, Text = TextLookup.bmz(1156089975) };
        secondaryCheckBox = new CheckBox { Name = TextLookup.bmz(1156090184), AutoSize = true, Checked = true };
        variantComboBox = new ComboBox { Name = TextLookup.bmz(1156090208), DropDownStyle = ComboBoxStyle.DropDownList, Width = 650 };
        outputTextBox = new TextBox { Name = TextLookup.bmz(1156090225), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        errorLabel = new Label { Name = TextLookup.bmz(1156090125), ForeColor = Color.Firebrick, Dock = DockStyle.Fill };
        // Disabled until Calculate succeeds, and disabled again by every ClearResult, so
        // confirming needs a result computed from the current inputs.
        confirmButton = new Button { Text = TextLookup.bmz(1156126815), AutoSize = true, Enabled = false };

        selectedMode = mode;
        totalAmount = amount;
        // Time of day is dropped here; the intro label below still formats the raw start and end
        // values.
        periodStart = start.Date;
        periodEnd = end.Date;
        Text = TextLookup.bmz(1156117001) + mode + TextLookup.bmz(1156090139);
        ClientSize = new Size(850, 800);
        MinimumSize = new Size(760, 700);
        StartPosition = FormStartPosition.CenterScreen;
        AutoScaleMode = AutoScaleMode.Dpi;

        // Nine rows in one column: six fixed rows (92, 115, 45, 62, 58, 36), row 6 takes all
        // remaining height for the output box, then 64 for the error label and 36 for the buttons.
        TableLayoutPanel layout = new() { Dock = DockStyle.Fill, Padding = new Padding(14), ColumnCount = 1, RowCount = 9 };
        foreach (float height in new float[] { 92f, 115f, 45f, 62f, 58f, 36f }) layout.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 64f));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 36f));

        Label introLabel = new() { Dock = DockStyle.Fill };
        introLabel.Text = TextLookup.bmz(1156090340) + amount.ToString(TextLookup.bmz(1156122006)) + TextLookup.bmz(1156126952) + start.ToString(TextLookup.bmz(1156138326)) + TextLookup.bmz(1156090363) + end.ToString(TextLookup.bmz(1156138326)) + TextLookup.bmz(1156090257) + ((mode == TextLookup.bmz(1156077349)) ? TextLookup.bmz(1156090589) : TextLookup.bmz(1156090484)) + TextLookup.bmz(1156090728);

        layout.Controls.Add(introLabel, 0, 0);

        TableLayoutPanel inputsLayout = new() { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3 };
        inputsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 48f));
        inputsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 52f));
        for (int i = 0; i < 3; i++) inputsLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 35f));
        // Position, not text, picks the method: item i maps to InItemOrder()[i], so the three-item
        // list reaches methods 0, 1 and 2, while the two-item list reaches only 0 and 1.
        methodComboBox.Items.AddRange((mode == TextLookup.bmz(1156077349)) ? new object[] { TextLookup.bmz(1156119310), TextLookup.bmz(1156119320), TextLookup.bmz(1156090682) } : new object[] { TextLookup.bmz(1156119356), TextLookup.bmz(1156090682) });
        // Set before any SelectedIndexChanged handler is attached, so no clear runs here;
        // SyncVariant on Shown applies the enabling rule for this starting index.
        methodComboBox.SelectedIndex = 0;
        inputsLayout.Controls.Add(new Label { Text = ((mode == TextLookup.bmz(1156077349)) ? TextLookup.bmz(1156090865) : TextLookup.bmz(1156090843)), AutoSize = true }, 0, 0);
        inputsLayout.Controls.Add(methodComboBox, 1, 0);
        inputsLayout.Controls.Add(new Label { Text = TextLookup.bmz(1156090775), AutoSize = true }, 0, 1);
        FlowLayoutPanel codePanel = new() { Dock = DockStyle.Fill };
        codePanel.Controls.AddRange([codeTextBox, referenceDatePicker]);
        inputsLayout.Controls.Add(codePanel, 1, 1);
        inputsLayout.Controls.Add(new Label { Text = TextLookup.bmz(1156090946), AutoSize = true }, 0, 2);
        // Defaults to the later of the period end and today; for example, an end date next month
        // stays as is, and a past end date gives today.
        paymentDatePicker.Value = ((end > DateTime.Today) ? end : DateTime.Today);
        // Editable only in the mode compared here; in the other mode every calculation uses this
        // default.
        paymentDatePicker.Enabled = (mode == TextLookup.bmz(1156077349));
        inputsLayout.Controls.Add(paymentDatePicker, 1, 2);
        layout.Controls.Add(inputsLayout, 0, 1);
        layout.Controls.Add(primaryCheckBox, 0, 2);
        secondaryCheckBox.Text = ((mode == TextLookup.bmz(1156077349)) ? TextLookup.bmz(1156091120) : TextLookup.bmz(1156090989));
        // Width 805 with height 0 caps only the width, so the auto-sized check box wraps long text
        // instead of widening the form.
        secondaryCheckBox.MaximumSize = new Size(805, 0);
        primaryCheckBox.MaximumSize = new Size(805, 0);
        layout.Controls.Add(secondaryCheckBox, 0, 3);
        variantComboBox.Items.AddRange([TextLookup.bmz(1156091236), TextLookup.bmz(1156091165)]);
        // Index 0 becomes ProcedureStatus.Pvc in Calculate and false in the confirmed options;
        // index 1 becomes Preclusive and true.
        variantComboBox.SelectedIndex = 0;
        layout.Controls.Add(variantComboBox, 0, 4);

        FlowLayoutPanel calculatePanel = new() { Dock = DockStyle.Fill };
        Button calculateButton = new() { Text = TextLookup.bmz(1156127531), AutoSize = true };
        // The button and the link share OnCalculateClick. Both bind only while it takes EventArgs,
        // which LinkLabelLinkClickedEventArgs derives from.
        calculateButton.Click += this.OnCalculateClick;
        calculatePanel.Controls.Add(calculateButton);
        LinkLabel calculateLink = new() { Text = TextLookup.bmz(1156091352), AutoSize = true, Margin = new Padding(15, 7, 0, 0) };
        calculateLink.LinkClicked += this.OnCalculateClick;
        calculatePanel.Controls.Add(calculateLink);
        layout.Controls.Add(calculatePanel, 0, 5);
        layout.Controls.Add(outputTextBox, 0, 6);
        layout.Controls.Add(errorLabel, 0, 7);

        FlowLayoutPanel buttonPanel = new() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
        // A button with DialogResult.Cancel closes the modal dialog with that result without any
        // handler.
        Button cancelButton = new() { Text = TextLookup.bmz(1156127951), DialogResult = DialogResult.Cancel, AutoSize = true };
        buttonPanel.Controls.Add(cancelButton);
        // RightToLeft flow places the first control added at the right edge, so Cancel sits at the
        // right with Confirm to its left.
        buttonPanel.Controls.Add(confirmButton);
        layout.Controls.Add(buttonPanel, 0, 8);

        confirmButton.Click += this.OnConfirmClick;

        // Escape presses this button, closing with Cancel.
        CancelButton = cancelButton;
        Controls.Add(layout);

        this.codeTextBox.TextChanged += delegate(object? sender, EventArgs e)
        {
            // Replacing Text resets the caret, so the next line puts it back at the end to keep
            // typing in place.
            this.codeTextBox.Text = this.codeTextBox.Text.ToUpperInvariant();
            this.codeTextBox.SelectionStart = this.codeTextBox.Text.Length;
        };
        // Defaults to the earlier of the period end and today, the opposite of the payment date,
        // so the default stays within the payment check in Calculate.
        this.referenceDatePicker.Value = ((end < DateTime.Today) ? end : DateTime.Today);
        // These handlers attach only after every default above is set, so construction does not
        // run ClearResult or ClearError.
        foreach (DateTimePicker picker in new List<DateTimePicker> { this.referenceDatePicker, this.paymentDatePicker })
        {
            picker.ValueChanged += delegate(object? sender, EventArgs e)
            {
                // ClearResult is static and needs the dialog passed in.
                ClearResult(this);
                ClearError();
            };
        }
        foreach (CheckBox checkBox in new List<CheckBox> { this.primaryCheckBox, this.secondaryCheckBox })
        {
            checkBox.CheckedChanged += delegate(object? sender, EventArgs e)
            {
                ClearResult(this);
                this.ClearError();
            };
        }
        foreach (ComboBox comboBox in new List<ComboBox> { this.methodComboBox, this.variantComboBox })
        {
            comboBox.SelectedIndexChanged += delegate(object? sender, EventArgs e)
            {
                // The variant applies only when the selected item maps to method 2, which with
                // InItemOrder() = [0, 1, 2] is index 2; the two-item list never reaches it, so the
                // variant stays disabled there.
                this.variantComboBox.Enabled = (this.methodComboBox.SelectedIndex == Array.IndexOf(CalculationMethods.InItemOrder(), 2));
                ClearResult(this);
                this.ClearError();
            };
        }
        // The first calculation runs once the form is displayed, with showErrors false, so input
        // problems stay quiet and only a coverage gap is shown at once.
        Shown += delegate(object? sender, EventArgs e)
        {
            // Needed because the combo handlers were attached after the starting index was set and
            // have not run yet.
            this.SyncVariant();
            this.Calculate(false);
        };
        ControlTreeExtensions.ApplyAccessibilityTheme(this);
    }

    /// <summary>
    /// Calcola, from the button and the link: the reason a calculation cannot be made is shown.
    /// </summary>
    private void OnCalculateClick(object? sender, EventArgs e) => Calculate(true);

    /// <summary>
    /// Conferma, enabled only by a good calculation of the current inputs: hands back the options
    /// (the variant only for method 2, the reference date only when set) and closes with OK.
    /// </summary>
    private void OnConfirmClick(object? sender, EventArgs e)
    {
        // Same index-to-method mapping as Calculate.
        int method = CalculationMethods.InItemOrder()[methodComboBox.SelectedIndex];
        // A null date means the picker was unchecked; the variant flag is null unless method is 2.
        // For example, method 2 with the second variant gives flags (false, true, true), and
        // method 0 gives (false, false, null).
        options = new FlagSet(referenceDatePicker.Checked ? referenceDatePicker.Value.Date : null, primaryCheckBox.Checked, secondaryCheckBox.Checked, method == 1, method == 2, method == 2 ? variantComboBox.SelectedIndex == 1 : null);
        // Setting DialogResult on a modal form closes it with OK.
        DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Every change makes the last result stale: it is cleared and Conferma waits for a new Calcola.
    /// </summary>
    private static void ClearResult(DateAmountDialog dialog)
    {
        dialog.outputTextBox.Clear();
        dialog.confirmButton.Enabled = false;
    }

    private void ClearError() => errorLabel.Text = string.Empty;

    /// <summary>
    /// The variant follows the method from the start, as the combo handler keeps it afterwards.
    /// </summary>
    private void SyncVariant() => variantComboBox.Enabled = methodComboBox.SelectedIndex == Array.IndexOf(CalculationMethods.InItemOrder(), 2);

    /// <summary>
    /// Checks the inputs and computes through the shared calculation: method 0 is the ravvedimento,
    /// 1 a tax excluded from it, 2 an act served (variant: a PVC, or an assessment that precludes it).
    /// The reason a calculation cannot be made reaches the red label only when showErrors is set,
    /// or at once when no rate covers the period.
    /// </summary>
    private void Calculate(bool showErrors)
    {
        // Cleared first, so any early return leaves the output empty and Confirm disabled.
        ClearResult(this);
        DateTime payment = paymentDatePicker.Value.Date;
        int method = CalculationMethods.InItemOrder()[methodComboBox.SelectedIndex];
        string error = string.Empty;
        OrderSummary? summary = null;
        // Checked only when the reference date is set; a reference date equal to the payment date
        // passes.
        if (referenceDatePicker.Checked && referenceDatePicker.Value.Date > payment)
        {
            error = "La data di riferimento non può essere successiva alla data di versamento.";
        }
        else
        {
            // Status matters only for method 2: variant index 0 gives Pvc, any other index gives
            // Preclusive; methods 0 and 1 use None.
            ProcedureStatus status = method != 2 ? ProcedureStatus.None : variantComboBox.SelectedIndex == 0 ? ProcedureStatus.Pvc : ProcedureStatus.Preclusive;
            SearchCriteria criteria = new(selectedMode, 1, totalAmount, 0m, periodStart, null, payment, methodComboBox.Text, method, codeTextBox.Text, false, false, false, false, method == 1);
            try
            {
                // The schedule runs from the period start to the chosen payment date.
                summary = new ScheduleBuilder(periodStart, payment).Build(criteria, status);
            }
            catch (Exception ex) when (ex is InvalidOperationException or CoverageGapException)
            {
                error = ex.Message;
                // A coverage gap is shown even on the silent calculation run from Shown.
                showErrors |= ex is CoverageGapException;
            }
        }
        // On success error is still empty, so the label is cleared in every case where no message
        // is due.
        errorLabel.Text = showErrors ? error : string.Empty;
        // Without a summary Confirm stays disabled, as set by ClearResult above.
        if (summary == null)
        {
            return;
        }
        // Amounts use Italian number formatting, so N2 turns 1234.5 into "1.234,50". The date
        // holes in the strings below use the current culture, where "/" is that culture's date
        // separator.
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.GetCultureInfo("it-IT");
        // The first record is read as the sanction line and the rest as interest periods, so a
        // summary with no records throws here.
        TradeRecord sanction = summary.Records[0];
        List<string> lines = new()
        {
            $"Importo {summary.Principal.ToString("N2", culture)} | Scadenza {sanction.StartDate:dd/MM/yyyy} | Versamento {payment:dd/MM/yyyy}",
            $"Giorni di ritardo: {summary.Days}",
            $"{sanction.Name}: {sanction.Rate.ToString("0.###", culture)}% = {summary.Penalty.ToString("N2", culture)}",
        };
        // One line per interest period, with its dates, days, rate to two decimals and amount.
        lines.AddRange(summary.Records.Skip(1).Select(r => $"Interessi {r.StartDate:dd/MM/yyyy} - {r.EndDate:dd/MM/yyyy}: {r.Days} giorni al {r.Rate.ToString("0.00", culture)}% = {r.Amount.ToString("N2", culture)}"));
        lines.Add($"Totale interessi: {summary.Interest.ToString("N2", culture)}");
        lines.Add($"Totale da versare: {summary.Total.ToString("N2", culture)}");
        outputTextBox.Text = string.Join(Environment.NewLine, lines);
        // This is the only place that enables Confirm, and only after a summary has been built and
        // shown.
        confirmButton.Enabled = true;
    }
}

/// <summary>
/// The calculation methods that the method combo's items stand for, in item order.
/// </summary>
internal static class CalculationMethods
{
    /// <summary>
    /// A new array on each call, so callers cannot alter the shared mapping.
    /// </summary>
    internal static int[] InItemOrder() => [0, 1, 2];
}
