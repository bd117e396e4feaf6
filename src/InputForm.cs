internal sealed partial class InputForm : Form
{
    private readonly decimal _initialValue;
    /// <summary>
    /// Only the date part of the constructor's today; shown in the intro line and stamped on the
    /// statement.
    /// </summary>
    private readonly DateTime _today;
    private readonly TabControl _tabs;
    private readonly ComboBox _taxType;
    private readonly ComboBox _spreadType;
    private readonly ComboBox _demoMode;
    private readonly ComboBox _redDays;
    private readonly NumericUpDown _year;
    private readonly DateTimePicker _dueA;
    private readonly DateTimePicker _payA;
    private readonly DateTimePicker _dueB;
    private readonly DateTimePicker _payB;
    private readonly DateTimePicker _dueC;
    private readonly DateTimePicker _payC;
    private readonly CheckBox _italy;
    private readonly CheckBox _coherent;
    private readonly CheckBox _removeH;
    private readonly CheckBox _auto;
    private readonly CheckBox _spansYears;
    private readonly CheckBox _noLegal;
    private readonly CheckBox _practical;
    private readonly CheckBox _preciseFirst;
    private readonly CheckBox _demoExtension;
    private readonly TextBox _amount;
    private readonly TextBox _increase;
    private readonly TextBox _sanction;
    private readonly TextBox _waitingFee;
    private readonly TextBox _search;
    private readonly TextBox _other;
    private readonly TextBox _adjustment;
    private readonly TextBox _reference;
    private readonly TextBox _notes;
    private readonly Label _breakdown;
    private readonly Label _info;
    private readonly TextBox _trace;
    private readonly Button _ok;
    /// <summary>
    /// Set only by Ok_Click just before the dialog closes with OK; stays null on cancel.
    /// </summary>
    private Statement? _result;
    /// <summary>
    /// One summary per usable due/payment pair, cleared and refilled by every Recompute; Ok_Click
    /// builds its segments and criteria from them.
    /// </summary>
    private readonly List<OrderSummary> _summaries = new();
    /// <summary>
    /// The extra sanction and fee boxes plus principal, penalty and interest of each pair, rebuilt
    /// from zero on every Recompute.
    /// </summary>
    private decimal _total;

    internal InputForm(decimal value, DateTime today, string type, int year, DateTime? payment)
    {
        _initialValue = value;
        _today = today.Date;
        _tabs = new TabControl { Dock = DockStyle.Fill };
        _taxType = Combo(); _spreadType = Combo(); _demoMode = Combo(); _redDays = Combo();
        _year = new NumericUpDown { Minimum = 2015, Maximum = 2025, Width = 100 };
        _dueA = Date(); _payA = Date(); _dueB = Date(); _payB = Date(); _dueC = Date(); _payC = Date();
        _italy = Box(TextLookup.Get(1156162059), true); _coherent = Box(TextLookup.Get(1156162194), true); _removeH = Box(TextLookup.Get(1156162405), true);
        _auto = Box(TextLookup.Get(1156162638), true); _spansYears = Box(TextLookup.Get(1156162705), false); _noLegal = Box(TextLookup.Get(1156162926), false);
        _practical = Box(TextLookup.Get(1156162876), false); _preciseFirst = Box(TextLookup.Get(1156162955), false);
        _demoExtension = Box(TextLookup.Get(1156163173), false);
        _amount = NumberText(string.Empty);
        _increase = NumberText(string.Empty);
        _sanction = NumberText(string.Empty);
        _waitingFee = NumberText(TextLookup.Get(1156122193));
        _search = NumberText(TextLookup.Get(1156122193));
        _other = NumberText(TextLookup.Get(1156122193));
        _adjustment = NumberText(TextLookup.Get(1156122193));
        _reference = NumberText(string.Empty);
        _notes = new TextBox { Width = 440, MaxLength = 400 };
        _breakdown = new Label { Width = 890, Height = 150, ForeColor = Color.DarkSlateGray };
        _info = new Label { Dock = DockStyle.Fill, ForeColor = Color.Firebrick };
        _trace = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        _ok = new Button { Text = TextLookup.Get(1156126815), AutoSize = true, Enabled = false };
        Text = TextLookup.Get(1156163125);
        ClientSize = new Size(995, 825);
        MinimumSize = new Size(930, 760);
        StartPosition = FormStartPosition.CenterParent;
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(16), ColumnCount = 1, RowCount = 4 };
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 76));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
        var intro = new Label { Dock = DockStyle.Fill, Text = TextLookup.Get(1156163244) + value.ToString(TextLookup.Get(1156122006)) + TextLookup.Get(1156163443) + _today.ToString(TextLookup.Get(1156138326)) + TextLookup.Get(1156163351) };
        layout.Controls.Add(intro, 0, 0);
        layout.Controls.Add(_tabs, 0, 1);
        _taxType.Items.AddRange([TextLookup.Get(1156160145), TextLookup.Get(1156160165), TextLookup.Get(1156160168)]);
        _taxType.SelectedItem = type;
        // A type that matches none of the three items leaves the index at -1, so the first item is
        // chosen instead.
        if (_taxType.SelectedIndex < 0) { _taxType.SelectedIndex = 0; }
        _spreadType.Items.AddRange([TextLookup.Get(1156160472), TextLookup.Get(1156167783)]);
        _spreadType.SelectedIndex = 0;
        _demoMode.Items.AddRange([TextLookup.Get(1156167694), TextLookup.Get(1156167736)]);
        _demoMode.SelectedIndex = 0;
        // NumericUpDown rejects a Value outside its Minimum and Maximum, so the year is clamped
        // first: 2030 becomes 2025, 2010 becomes 2015.
        _year.Value = Math.Clamp(year, 2015, 2025);
        // The first due date belongs to the year after the chosen one, e.g. year 2023 asks
        // DueDateForYear(2024); Year_ValueChanged repeats this when the year changes.
        _dueA.Value = FormattingHelpers.DueDateForYear(((int)_year.Value) + 1);
        _dueA.Checked = true;
        _dueB.Value = _dueA.Value;
        _dueB.Checked = false;
        // The third pair starts active only when a payment date was passed in, and its payment
        // defaults to the day after its due date, the rule DueC_ValueChanged keeps.
        _dueC.Value = payment?.Date ?? today.Date;
        _dueC.Checked = payment.HasValue;
        _payA.Value = today.Date;
        _payA.Checked = true;
        _payB.Value = today.Date;
        _payB.Checked = false;
        _payC.Value = _dueC.Value.Date.AddDays(1);
        _payC.Checked = payment.HasValue;
        // Both amount boxes start from the incoming value, so by default the whole tax counts as
        // paid late.
        _amount.Text = _increase.Text = value.ToString(TextLookup.Get(1156175432), System.Globalization.CultureInfo.GetCultureInfo(TextLookup.Get(1156124056)));
        var a = Section(TextLookup.Get(1156167926));
        Row(a, TextLookup.Get(1156167816), _taxType);
        Row(a, TextLookup.Get(1156167871), _spreadType);
        Row(a, TextLookup.Get(1156168032), _year);
        Row(a, TextLookup.Get(1156167962), _dueA);
        Row(a, TextLookup.Get(1156168148), _dueB);
        Row(a, TextLookup.Get(1156168072), _dueC);
        Row(a, TextLookup.Get(1156168260), _payA);
        Row(a, TextLookup.Get(1156168305), _demoMode);
        Row(a, TextLookup.Get(1156168223), _notes);
        // The option boxes carry their own text, so they go straight into the section without a
        // label row.
        foreach (var box in new[] { _italy, _coherent, _removeH, _auto, _spansYears, _noLegal }) { a.Controls.Add(box); }
        Row(a, TextLookup.Get(1156168392), 65);
        var b = Section(TextLookup.Get(1156168624));
        Row(b, TextLookup.Get(1156168788), _amount);
        Row(b, TextLookup.Get(1156168718), _increase);
        b.Controls.Add(_breakdown);
        b.Controls.Add(_demoExtension);
        Row(b, TextLookup.Get(1156168941), _sanction);
        Row(b, TextLookup.Get(1156168857), _waitingFee);
        Row(b, TextLookup.Get(1156169028), _payB);
        Row(b, TextLookup.Get(1156169064), _search);
        b.Controls.Add(_practical);
        Row(b, TextLookup.Get(1156169006), 80);
        var c = Section(TextLookup.Get(1156169256));
        _redDays.Items.AddRange([TextLookup.Get(1156158371), TextLookup.Get(1156158398)]);
        _redDays.SelectedIndex = 1;
        Row(c, TextLookup.Get(1156169415), 85);
        Row(c, TextLookup.Get(1156165711), _redDays);
        Row(c, TextLookup.Get(1156165639), _payC);
        Row(c, TextLookup.Get(1156165693), _reference);
        Row(c, TextLookup.Get(1156165869), _other);
        Row(c, TextLookup.Get(1156165798), _adjustment);
        c.Controls.Add(_preciseFirst);
        var disclaimer = new LinkLabel { AutoSize = true, Text = TextLookup.Get(1156165983) };
        disclaimer.LinkClicked += Disclaimer_LinkClicked;
        c.Controls.Add(disclaimer);
        var workflow = new LinkLabel { AutoSize = true, Text = TextLookup.Get(1156165912) };
        workflow.LinkClicked += RatesWorkflow_LinkClicked;
        b.Controls.Add(workflow);
        // Added after the three Section calls, so the trace is the last tab.
        var preferences = new TabPage(TextLookup.Get(1156166119));
        preferences.Controls.Add(_trace);
        _tabs.TabPages.Add(preferences);
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
        var cancel = new Button { Text = TextLookup.Get(1156127951), DialogResult = DialogResult.Cancel, AutoSize = true };
        var paste = new Button { Text = TextLookup.Get(1156166140), AutoSize = true };
        var clear = new Button { Text = TextLookup.Get(1156127531), AutoSize = true };
        // With right-to-left flow the first control added sits at the right: Cancel, then OK,
        // Clear and Paste.
        buttons.Controls.AddRange([cancel, _ok, clear, paste]);
        layout.Controls.Add(_info, 0, 2);
        layout.Controls.Add(buttons, 0, 3);
        Controls.Add(layout);
        // Esc ends the dialog with Cancel and leaves _result null.
        CancelButton = cancel;
        clear.Click += Clear_Click;
        paste.Click += Paste_Click;
        _ok.Click += Ok_Click;
        // Handlers are attached only after every initial value is set, so setup triggers no
        // recompute; the single explicit call below fills the breakdown, trace, info line and OK
        // state.
        foreach (var combo in new[] { _taxType, _spreadType, _demoMode, _redDays }) { combo.SelectedIndexChanged += Combo_SelectedIndexChanged; }
        foreach (var box in new[] { _italy, _coherent, _removeH, _auto, _spansYears, _noLegal, _practical, _preciseFirst, _demoExtension }) { box.CheckedChanged += Box_CheckedChanged; }
        foreach (var text in new[] { _amount, _increase, _sanction, _waitingFee, _search, _other, _adjustment, _reference, _notes }) { text.TextChanged += Text_TextChanged; }
        foreach (var picker in new[] { _dueA, _dueB, _dueC, _payA, _payB, _payC }) { picker.ValueChanged += Date_ValueChanged; }
        // _dueC has two ValueChanged handlers: the shared one recomputes first, then this one
        // moves _payC to the next day, whose own ValueChanged recomputes again when that date
        // actually changes.
        _dueC.ValueChanged += DueC_ValueChanged;
        // Changing the year moves _dueA, and its ValueChanged then recomputes.
        _year.ValueChanged += Year_ValueChanged;
        Recompute();
        ControlTreeExtensions.ApplyAccessibilityTheme(this);
    }

    private static ComboBox Combo() => new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };

    private static DateTimePicker Date() => new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Width = 160 };

    private static CheckBox Box(string text, bool isChecked) => new CheckBox { Text = text, Checked = isChecked, AutoSize = true };

    private static TextBox NumberText(string text) => new TextBox { Text = text, Width = 160, TextAlign = HorizontalAlignment.Right };

    /// <summary>
    /// A tab page added to _tabs; the returned panel holds its rows from top to bottom.
    /// </summary>
    private FlowLayoutPanel Section(string title)
    {
        var page = new TabPage(title);
        var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
        page.Controls.Add(panel);
        _tabs.TabPages.Add(page);
        return panel;
    }

    private static void Row(Control section, string label, Control input)
    {
        // Each row pairs a 230-pixel label with one input on an unwrapped line, so inputs line up
        // within a section.
        var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
        row.Controls.Add(new Label { Text = label, Width = 230, Height = 24, TextAlign = ContentAlignment.MiddleLeft });
        row.Controls.Add(input);
        section.Controls.Add(row);
    }

    /// <summary>
    /// A note label across the full panel width; the number is its height in pixels, chosen per
    /// note.
    /// </summary>
    private static void Row(Control section, string note, int height) => section.Controls.Add(new Label { Text = note, Width = 890, Height = height });

    /// <summary>
    /// An empty box reads as zero; a comma marks Italian writing (1.500,50), else the point is the
    /// decimal separator, as in the boxes' initial text.
    /// </summary>
    private static bool TryAmount(TextBox box, out decimal value)
    {
        var text = box.Text.Trim();
        value = 0m;
        // Without a comma the invariant culture reads a point as the decimal mark, so 1.500 gives
        // 1.5, while 1.500,50 gives 1500.50 under it-IT; an empty box returns true with 0.
        return text.Length == 0 || decimal.TryParse(text, System.Globalization.NumberStyles.Number, text.Contains(',') ? System.Globalization.CultureInfo.GetCultureInfo("it-IT") : System.Globalization.CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Recomputes every due date that has its payment date through the shared calculation: the
    /// tax is the first amount, of which the second (all of it when empty) is paid late now, the
    /// rest counting as paid on time; the other amounts are sanctions and fees added once to the
    /// total. Fills the breakdown, the trace and the info line, and enables OK only when the inputs
    /// are valid.
    /// </summary>
    private void Recompute()
    {
        var culture = System.Globalization.CultureInfo.GetCultureInfo("it-IT");
        // Order matters: index 0 is the tax, 1 the late part, 2 to 6 the extras summed into the
        // total.
        TextBox[] boxes = [_amount, _increase, _sanction, _waitingFee, _search, _other, _adjustment];
        var values = new decimal[boxes.Length];
        // Select fills values[i] as a side effect and FirstOrDefault stops at the first unparsable
        // box, so later boxes keep 0 when one fails; that case ends in an error message anyway.
        var bad = boxes.Select((box, i) => TryAmount(box, out values[i]) ? null : box).FirstOrDefault(box => box != null);
        // A pair counts only when both its due picker and its payment picker are checked.
        var pairs = new[] { (_dueA, _payA), (_dueB, _payB), (_dueC, _payC) }.Where(p => p.Item1.Checked && p.Item2.Checked).ToList();
        var breakdown = new List<string>();
        var trace = new List<string>();
        // Checked in order: a bad amount, then a tax of zero or less, then no usable pair; an
        // empty message means the inputs can be computed.
        var info = bad != null ? $"Importo non valido: «{bad.Text}»." : values[0] <= 0m ? "Inserire l'importo dell'imposta." : pairs.Count == 0 ? "Indicare almeno una scadenza con la sua data di versamento." : string.Empty;
        _summaries.Clear();
        // Extras are added once, however many pairs there are: sanction 10 and search 5 start the
        // total at 15.
        _total = values.Skip(2).Sum();
        try
        {
            // Any message swaps in an empty sequence, so no schedule is built from rejected input.
            foreach (var (due, pay) in info.Length == 0 ? pairs : [])
            {
                // The spread index is passed one-based. The on-time part is the tax minus the late
                // part, floored at zero: tax 1000 with 400 late gives 600; an empty late box
                // counts the whole tax late, giving 0; 1500 late also gives 0.
                var criteria = new SearchCriteria(_taxType.Text, _spreadType.SelectedIndex + 1, values[0], Math.Max(0m, values[0] - (_increase.Text.Trim().Length == 0 ? values[0] : values[1])), due.Value.Date, null, pay.Value.Date, _demoMode.Text, _demoMode.SelectedIndex, string.Empty, false, false, false, false, false);
                var summary = new ScheduleBuilder(criteria.DueDate, criteria.PaymentDate).Build(criteria);
                // Interest sums the records after the first, or is zero when legal interest is
                // switched off.
                var interest = Rows(summary).Sum(row => row.Amount);
                // The first record supplies the dates shown and the rate that the trace applies to
                // the principal to explain the penalty.
                var sanction = summary.Records[0];
                _summaries.Add(summary);
                // E.g. principal 1000, penalty 12.50 and interest 3.20 add 1015.70 to the total.
                _total += summary.Principal + summary.Penalty + interest;
                breakdown.Add($"Scadenza {sanction.StartDate:dd/MM/yyyy}, versamento {sanction.EndDate:dd/MM/yyyy}: imposta {summary.Principal.ToString("N2", culture)} + sanzione {summary.Penalty.ToString("N2", culture)} + interessi {interest.ToString("N2", culture)} = {(summary.Principal + summary.Penalty + interest).ToString("N2", culture)}");
                // The record's start date can differ from the entered due date, so the trace shows
                // both.
                trace.Add($"Scadenza {sanction.StartDate:dd/MM/yyyy} (indicata {criteria.DueDate:dd/MM/yyyy}), versamento {sanction.EndDate:dd/MM/yyyy}: {summary.Days} giorni di ritardo");
                trace.Add($"{sanction.Name}: {sanction.Rate.ToString("0.###", culture)}% di {summary.Principal.ToString("N2", culture)} = {summary.Penalty.ToString("N2", culture)}");
                trace.AddRange(Rows(summary).Select(row => $"{row.Name}: {row.StartDate:dd/MM/yyyy} - {row.EndDate:dd/MM/yyyy}, {row.Days} giorni al {row.Rate.ToString("0.00", culture)}% = {row.Amount.ToString("N2", culture)}"));
            }
        }
        catch (CoverageGapException ex)
        {
            // A rate gap ends the loop with its message: lines already built for earlier pairs
            // stay, the total line is left out and OK is disabled.
            info = ex.Message;
        }
        if (info.Length == 0)
        {
            breakdown.Add($"Altre sanzioni e spese: {values.Skip(2).Sum().ToString("N2", culture)} | Totale da versare: {_total.ToString("N2", culture)}");
            trace.Add($"Totale da versare: {_total.ToString("N2", culture)}");
        }
        _breakdown.Text = string.Join(Environment.NewLine, breakdown);
        _trace.Text = string.Join(Environment.NewLine, trace);
        _info.Text = info;
        // OK is enabled exactly when there is no message, which also means _summaries holds at
        // least one entry when Ok_Click reads it.
        _ok.Enabled = info.Length == 0;
    }

    /// <summary>
    /// The legal interest rows of a computed due date, none when legal interest is left out.
    /// </summary>
    private IEnumerable<TradeRecord> Rows(OrderSummary summary) => _noLegal.Checked ? [] : summary.Records.Skip(1);

    /// <summary>
    /// Empties what the user types: the amounts, the reference and the notes.
    /// </summary>
    private void Clear_Click(object? sender, EventArgs e)
    {
        foreach (var text in new[] { _amount, _increase, _sanction, _waitingFee, _search, _other, _adjustment, _reference, _notes })
        {
            // Each Clear raises TextChanged and recomputes; with the tax box empty the info line
            // asks for the tax and OK is disabled.
            text.Clear();
        }
    }

    /// <summary>
    /// The amounts in the clipboard's text, one after another, go into the amount boxes in order.
    /// </summary>
    private void Paste_Click(object? sender, EventArgs e)
    {
        // Commas are not separators, so an Italian amount such as 1.500,50 stays whole;
        // 1000;400;25 fills the tax, the late part and the sanction.
        var parts = Clipboard.GetText().Split([' ', '\t', '\r', '\n', ';'], StringSplitOptions.RemoveEmptyEntries);
        TextBox[] boxes = [_amount, _increase, _sanction, _waitingFee, _search, _other, _adjustment];
        // Surplus parts are dropped and boxes past the last part keep their text; each assignment
        // recomputes.
        for (var i = 0; i < parts.Length && i < boxes.Length; i++)
        {
            boxes[i].Text = parts[i];
        }
    }

    private void Ok_Click(object? sender, EventArgs e)
    {
        // A picker's check box changes no value under Mono, so the inputs are read again first.
        Recompute();
        // Invalid fresh inputs leave the dialog open with the info line explaining why.
        if (!_ok.Enabled)
        {
            return;
        }
        // One segment per legal interest row: the tax type, the yearly rate and the spread.
        var segments = _summaries.SelectMany(Rows).Select(row => new InterestSegment(_taxType.Text, row.Rate, _spreadType.Text)).ToList();
        // Criteria come from the first pair only; Title, Description and Remarks copy the
        // reference, the breakdown and the notes as shown.
        _result = new Statement(_today, _trace.Text, _taxType.Text, segments, _total) { Criteria = _summaries[0].Criteria, Title = _reference.Text, Description = _breakdown.Text, Remarks = _notes.Text };
        // Setting DialogResult before Close lets the caller see OK and then read _result.
        DialogResult = DialogResult.OK;
        Close();
    }

    private void Combo_SelectedIndexChanged(object? sender, EventArgs e) => Recompute();

    private void Box_CheckedChanged(object? sender, EventArgs e) => Recompute();

    private void Text_TextChanged(object? sender, EventArgs e) => Recompute();

    private void Date_ValueChanged(object? sender, EventArgs e) => Recompute();

    private void DueC_ValueChanged(object? sender, EventArgs e) => _payC.Value = _dueC.Value.Date.AddDays(1);

    private void Year_ValueChanged(object? sender, EventArgs e) => _dueA.Value = FormattingHelpers.DueDateForYear(((int)_year.Value) + 1);

    private void Disclaimer_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        MessageBox.Show(this, "Il calcolo è indicativo: sanzione ridotta e interessi legali seguono le regole del ravvedimento operoso e vanno verificati sulle norme in vigore alla data del versamento.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private void RatesWorkflow_LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        // Lists every band with its dates and rate, the same bands Spans converts.
        MessageBox.Show(this, "Tassi di interesse legale in uso:" + Environment.NewLine + string.Join(Environment.NewLine, RateSchedule.Bands.Select(b => $"{b.DataInizio:dd/MM/yyyy} - {b.DataFine:dd/MM/yyyy}: {b.Tasso}%")), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
}
