/*
 * A modal form that collects, for one id and evaded amount, the violation year, protocol, sanction
 * year and type, debt line and payment date, then builds a ravvedimento prospetto from them. The
 * constructor lays out the controls and wires every input to ButtonsDisable, so any edit clears
 * the preview, discards _summary and disables OK. The load button and the options link both run
 * LoadOriginalButtonClick. That handler validates the inputs, builds the full schedule with
 * ScheduleBuilder, keeps only the ticked parts, writes the preview and enables OK. Only after that
 * can the user close the form with DialogResult.OK.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

internal sealed partial class RenewalDialog : Form
{
    private readonly string _id;
    private readonly decimal _evaded;
    /// <summary>
    /// Both bounds are stored without a time part, so the inclusive check on the payment date
    /// compares whole days.
    /// </summary>
    private readonly DateTime _minDate;
    private readonly DateTime _maxDate;

    private readonly NumericUpDown _yearPicker;
    private readonly TextBox _protocolField;
    private readonly NumericUpDown _sanctionYearPicker;
    private readonly ComboBox _sanctionPicker;
    private readonly TextBox _lineField;
    private readonly CheckBox _auctionedCheckBox;
    private readonly DateTimePicker _paymentDatePicker;
    private readonly CheckBox _taxRowCheckBox;
    private readonly CheckBox _creditRowCheckBox;
    private readonly CheckBox _studyRowCheckBox;
    private readonly CheckBox _interestRowCheckBox;
    private readonly ComboBox _interestAppliedToPicker;
    private readonly TextBox _preview;
    private readonly Label _error;
    private readonly Button _ok;
    /// <summary>
    /// The last computed prospetto: set only by a successful LoadOriginalButtonClick and cleared by
    /// every change, so it matches the preview whenever OK is enabled.
    /// </summary>
    private OrderSummary _summary;

    internal RenewalDialog(string id, decimal evaded, DateTime minDate, DateTime maxDate)
    {
        _id = id;
        _evaded = evaded;
        _minDate = minDate.Date;
        _maxDate = maxDate.Date;

        // Years outside 2012 to 2100 cannot be picked; the initial value is clamped into this
        // range below.
        _yearPicker = new NumericUpDown { Minimum = 2012, Maximum = 2100, Width = 90 };
        // MaxLength caps typing at four characters, and CharacterCasing upper-cases them.
        _protocolField = new TextBox { MaxLength = 4, CharacterCasing = CharacterCasing.Upper, Width = 90 };
        _sanctionYearPicker = new NumericUpDown { Minimum = 1, Maximum = 999, Value = 1, Width = 90 };
        _sanctionPicker = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 210 };
        // Free text that defaults to 2; it must parse as an integer before a prospetto is built.
        _lineField = new TextBox { Text = "2", Width = 100 };
        _auctionedCheckBox = new CheckBox { Text = "Interessi su imposte riscosse a mezzo della riscossione a titolo definitivo (ruoli)", AutoSize = true };
        // Starts unchecked, so the user must tick a date before validation can pass.
        _paymentDatePicker = new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false, Width = 140 };
        _taxRowCheckBox = new CheckBox { Text = "Include Tassa", Checked = true, AutoSize = true };
        _creditRowCheckBox = new CheckBox { Text = "Include Credito", Checked = true, AutoSize = true };
        _studyRowCheckBox = new CheckBox { Text = "Include Studi", Checked = true, AutoSize = true };
        _interestRowCheckBox = new CheckBox { Text = "Includi interessi", AutoSize = true };
        _interestAppliedToPicker = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 800 };
        _preview = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        _error = new Label { ForeColor = System.Drawing.Color.Firebrick, Dock = DockStyle.Fill };
        _ok = new Button { Text = "Visualizza prospetto", AutoSize = true, Enabled = false };

        Text = $"Ravvedimento - {_id}";
        ClientSize = new System.Drawing.Size(890, 790);
        MinimumSize = new System.Drawing.Size(850, 760);
        StartPosition = FormStartPosition.CenterParent;

        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 10,
            Padding = new Padding(16)
        };

        // Eight fixed rows hold the header label, the input grid, three row checkboxes, the
        // interest checkbox, the interest mode and the footer buttons; the preview row then takes
        // all remaining height, and the error and buttons footer gets 75 pixels.
        foreach (var height in new[] { 105, 110, 28, 28, 28, 35, 35, 40 })
        {
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
        }

        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 75));

        // Ids 1251 and 1252 change the index range shown in the header and always show the
        // interest checkbox.
        var scheme = _id is "1251" or "1252";
        var creditRange = scheme ? "31/03/2020 - 30/06/2030" : "01/01/2019 - 29/04/2030";

        layout.Controls.Add(new Label
        {
            Dock = DockStyle.Fill,
            Text = $"Attesto la veridicità dell'importo evaso di {evaded:C2}. Data minima consentita: {_minDate:dd/MM/yyyy}; data massima consentita: {_maxDate:dd/MM/yyyy}; indici: {creditRange}."
        }, 0, 0);

        var grid = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 4,
            RowCount = 3
        };
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 24));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 26));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 24));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 26));

        // Assigned before any ValueChanged handler is attached, so no event fires; for example, a
        // minimum date in 2010 starts the picker at 2012.
        _yearPicker.Value = Math.Clamp(_minDate.Year, 2012, 2100);
        // Starts at the earliest allowed payment date, which lies inside the accepted range.
        _paymentDatePicker.Value = _minDate;
        _sanctionPicker.Items.AddRange(["Tassa", "Tassa + Studi", "Credito solo Lordo"]);
        _sanctionPicker.SelectedIndex = 0;

        grid.Controls.Add(new Label { Text = "Anno violazione", AutoSize = true }, 0, 0);
        grid.Controls.Add(_yearPicker, 1, 0);
        grid.Controls.Add(new Label { Text = "Protocollo", AutoSize = true }, 2, 0);
        grid.Controls.Add(_protocolField, 3, 0);
        grid.Controls.Add(new Label { Text = "Anno sanzione", AutoSize = true }, 0, 1);
        grid.Controls.Add(_sanctionYearPicker, 1, 1);
        grid.Controls.Add(new Label { Text = "Istituto", AutoSize = true }, 2, 1);
        grid.Controls.Add(_sanctionPicker, 3, 1);
        grid.Controls.Add(new Label { Text = "Rigo Debiti", AutoSize = true }, 0, 2);
        grid.Controls.Add(_lineField, 1, 2);
        grid.Controls.Add(new Label { Text = "Data versamento", AutoSize = true }, 2, 2);
        grid.Controls.Add(_paymentDatePicker, 3, 2);
        layout.Controls.Add(grid, 0, 1);
        layout.Controls.Add(_taxRowCheckBox, 0, 2);
        layout.Controls.Add(_creditRowCheckBox, 0, 3);
        layout.Controls.Add(_studyRowCheckBox, 0, 4);
        layout.Controls.Add(_interestRowCheckBox, 0, 5);
        // Shown when the allowed span exceeds five years or for the 1251/1252 scheme; for example,
        // minimum 2015 and maximum 2021 gives 2021 > 2020, so it shows, while 2015 to 2020 hides
        // it unless the scheme applies.
        _interestRowCheckBox.Visible = _maxDate.Year > _minDate.Year + 5 || scheme;
        // Index 0 spreads interest over the single rows and index 1 applies it to the Totale
        // column; LoadOriginalButtonClick reads only the index.
        _interestAppliedToPicker.Items.AddRange(["Applica interessi ai singoli righi", "Applica interessi alla colonna Totale"]);
        _interestAppliedToPicker.SelectedIndex = 0;
        layout.Controls.Add(_interestAppliedToPicker, 0, 6);

        var footerButtons = new FlowLayoutPanel { Dock = DockStyle.Fill };
        var loadOriginalButton = new Button { Text = "Carica prospetto/Istanza", AutoSize = true };
        loadOriginalButton.Click += LoadOriginalButtonClick;
        footerButtons.Controls.Add(loadOriginalButton);
        var calculationOptionsLink = new LinkLabel
        {
            Text = "Opzioni di Calcolo",
            AutoSize = true,
            Margin = new Padding(18, 6, 0, 0)
        };
        // The link shares the load button's handler, so both produce the same prospetto.
        calculationOptionsLink.LinkClicked += LoadOriginalButtonClick;
        footerButtons.Controls.Add(calculationOptionsLink);
        footerButtons.Controls.Add(_auctionedCheckBox);
        layout.Controls.Add(footerButtons, 0, 7);
        layout.Controls.Add(_preview, 0, 8);

        var footer = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 2
        };
        footer.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        footer.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
        footer.Controls.Add(_error, 0, 0);
        var dialogButtons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
        var cancel = new Button { Text = "Annulla", DialogResult = DialogResult.Cancel, AutoSize = true };
        dialogButtons.Controls.Add(cancel);
        dialogButtons.Controls.Add(_ok);
        footer.Controls.Add(dialogButtons, 0, 1);

        layout.Controls.Add(footer, 0, 9);
        _ok.Click += AcceptClick;
        // Esc triggers Annulla, whose DialogResult closes the form as cancelled.
        CancelButton = cancel;
        Controls.Add(layout);
        foreach (var picker in new[] { _yearPicker, _sanctionYearPicker })
        {
            picker.ValueChanged += ButtonsDisable;
        }
        // Handlers run in subscription order, and ButtonsDisable was attached just above;
        // attaching this one first would let the clear wipe the due-date text it writes.
        _yearPicker.ValueChanged += YearPickerValueChanged;
        _protocolField.TextChanged += ProtocolChanged;
        _lineField.TextChanged += LineChanged;
        _paymentDatePicker.ValueChanged += PaymentChanged;
        foreach (var toggle in new[] { _taxRowCheckBox, _creditRowCheckBox, _studyRowCheckBox, _interestRowCheckBox, _auctionedCheckBox })
        {
            toggle.CheckedChanged += OptionChanged;
        }
        _sanctionPicker.SelectedIndexChanged += SanctionChanged;
        _interestAppliedToPicker.SelectedIndexChanged += InterestAppliedChanged;
        ControlTreeExtensions.ApplyAccessibilityTheme(this);
    }

    // The violation falls on the balance due date of its year.
    private DateTime DueDate => FormattingHelpers.DueDateForYear((int)_yearPicker.Value);

    /// <summary>
    /// Validates the inputs, giving the reason in _error, or computes the prospetto of the ticked
    /// rows into the preview and enables "Visualizza prospetto".
    /// </summary>
    private void LoadOriginalButtonClick(object sender, EventArgs e)
    {
        // Clears any earlier result first, so a failed validation leaves the preview empty and OK
        // disabled.
        ButtonsDisable(sender, e);
        var payment = _paymentDatePicker.Value.Date;
        // The first failing check wins, and an empty text means every check passed; the payment
        // range is inclusive, so a date equal to the minimum or the maximum is accepted.
        _error.Text = !_paymentDatePicker.Checked ? "Scegliere la data di versamento."
            : payment < _minDate || payment > _maxDate ? $"La data di versamento deve essere tra il {_minDate:dd/MM/yyyy} e il {_maxDate:dd/MM/yyyy}."
            : !int.TryParse(_lineField.Text, out _) ? "Il rigo debiti deve essere un numero."
            : _protocolField.Text.Length > 4 ? "Il protocollo ha al massimo quattro caratteri."
            : string.Empty;
        if (_error.Text.Length > 0)
        {
            return;
        }

        // The violation's due date starts the delay and the chosen payment date ends it; the
        // sanction text and index carry the chosen Istituto.
        var criteria = new SearchCriteria(_id, 1, _evaded, 0m, DueDate, null, payment, _sanctionPicker.Text, _sanctionPicker.SelectedIndex,
            _id, false, false, false, false, false);
        // The schedule is built once over the whole period, and the row checkboxes only filter its
        // result afterwards.
        var full = new ScheduleBuilder(criteria.DueDate, payment).Build(criteria);
        var byRows = _interestAppliedToPicker.SelectedIndex == 0;
        // Each row checkbox zeroes one part: Include Tassa the principal, Include Credito the
        // penalty and Include Studi the interest.
        var principal = _taxRowCheckBox.Checked ? full.Principal : 0m;
        var penalty = _creditRowCheckBox.Checked ? full.Penalty : 0m;
        var interest = _studyRowCheckBox.Checked ? full.Interest : 0m;
        // Records[0] stays the sanction row; an unticked row counts as zero.
        var rows = full.Records.Take(1).Select(r => r with { Amount = penalty }).Concat(full.Records.Skip(1).Where(r => _studyRowCheckBox.Checked)).ToList();
        // The total is recomputed from the filtered parts; for example, principal 100, penalty 30
        // and interest 5 with Include Credito unticked give penalty 0 and total 105.
        _summary = full with { Principal = principal, Penalty = penalty, Interest = interest, Total = principal + penalty + interest, Records = rows };

        // Italian formatting: N2 renders 1234.5 as 1.234,50, and the rate pattern renders 2.5 as
        // 2,5.
        var it = CultureInfo.GetCultureInfo("it-IT");
        var lines = new List<string>
        {
            $"Prospetto {_id} | protocollo {_protocolField.Text} | rigo {_lineField.Text} | anno sanzione {_sanctionYearPicker.Value} | {_sanctionPicker.Text}",
            $"Violazione {_yearPicker.Value}: scadenza {criteria.DueDate:dd/MM/yyyy}, versamento {payment:dd/MM/yyyy}, {full.Days} giorni di ritardo"
        };
        if (_taxRowCheckBox.Checked)
        {
            lines.Add($"Imposta: {principal.ToString("N2", it)}");
        }
        // The sanction row at index 0 is listed when Include Credito is ticked; the remaining
        // rows, already dropped unless Include Studi is ticked, are listed only in per-row
        // interest mode.
        lines.AddRange(rows.Where((r, i) => i == 0 ? _creditRowCheckBox.Checked : byRows).Select(r => $"{r.Name} ({r.StartDate:dd/MM/yyyy} - {r.EndDate:dd/MM/yyyy}, {r.Days} giorni): {r.Rate.ToString("0.###", it)}% di {r.BaseAmount.ToString("N2", it)} = {r.Amount.ToString("N2", it)}"));
        // In total mode the interest rows are not listed, so their sum appears here as a single
        // line.
        if (_studyRowCheckBox.Checked && !byRows)
        {
            lines.Add($"Interessi legali applicati al totale: {interest.ToString("N2", it)}");
        }
        lines.Add($"Totale: {_summary.Total.ToString("N2", it)}");
        _preview.Text = string.Join(Environment.NewLine, lines);
        // This is the only place OK is enabled, and _summary now holds the values just shown.
        _ok.Enabled = true;
    }

    /// <summary>
    /// Setting DialogResult on a modal form closes it with that result.
    /// </summary>
    private void AcceptClick(object sender, EventArgs e) => DialogResult = DialogResult.OK;

    // Any change makes the last prospetto stale.
    private void ButtonsDisable(object sender, EventArgs e)
    {
        _summary = null;
        _preview.Clear();
        _ok.Enabled = false;
    }

    // Runs after ButtonsDisable has cleared the preview: shows from when the delay counts.
    private void YearPickerValueChanged(object sender, EventArgs e) => _preview.Text = $"Scadenza della violazione: {DueDate:dd/MM/yyyy}";

    /// <summary>
    /// Every remaining input routes to ButtonsDisable in the same way, so no stale prospetto can be
    /// accepted.
    /// </summary>
    private void ProtocolChanged(object sender, EventArgs e) => ButtonsDisable(sender, e);

    private void LineChanged(object sender, EventArgs e) => ButtonsDisable(sender, e);

    private void PaymentChanged(object sender, EventArgs e) => ButtonsDisable(sender, e);

    private void OptionChanged(object sender, EventArgs e) => ButtonsDisable(sender, e);

    private void SanctionChanged(object sender, EventArgs e) => ButtonsDisable(sender, e);

    private void InterestAppliedChanged(object sender, EventArgs e) => ButtonsDisable(sender, e);
}
