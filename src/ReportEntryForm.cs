/*
 * Collects salary-calculation inputs on four tabs and keeps calculation periods and interruption
 * months in memory only. It turns them into tab-separated monthly payment rows. Text and value
 * change events feed ValidateInputs, whose message label gates the online lookup. Changes to the
 * amount boxes feed UpdateAutoIndividualAmount. SearchOnline fills the four gross boxes from a web
 * service, which in turn recomputes the individual amount when automatic mode is on. Calculate
 * reads _periods, _interruptions and the individual amount, writes the rows, stores them in
 * _payment and enables copying, so copying works only after a successful calculation.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using System.Windows.Forms;

sealed partial class ReportEntryForm : Form
{
    /// <summary>
    /// Office code passed by the caller; it appears in the title, chooses one heading text and
    /// selects the catalog entry that decides whether a national id is required.
    /// </summary>
    private readonly string _office;
    private readonly ComboBox _workdays;
    private readonly ComboBox _holidays;
    private readonly TextBox _salaryId;
    private readonly TextBox _nid;
    private readonly DateTimePicker _salaryDate;
    private readonly DateTimePicker _trialStart;
    private readonly DateTimePicker _trialEnd;
    private readonly DateTimePicker _recognitionStart;
    private readonly CheckBox _admittedRanges;
    private readonly Label _invalidSalaryIdLabel;
    private readonly DateTimePicker _reinstatementDate;
    private readonly ComboBox _reasonCategory;
    private readonly ComboBox _reasonStart;
    private readonly ComboBox _reasonEnd;
    private readonly ComboBox _webOwner;
    private readonly ComboBox _webStart;
    private readonly TabControl _tabs;
    private readonly TextBox _salaryGross;
    private readonly TextBox _onSalaryGross;
    private readonly TextBox _ordinaryGross;
    private readonly TextBox _onOrdinaryGross;
    private readonly TextBox _individualAmount;
    private readonly CheckBox _autoIndividualAmount;
    private readonly TextBox _paymentRows;
    private readonly Button _copyPaymentRows;
    /// <summary>
    /// Assigned only by a successful Calculate and null until then; the copy button is disabled
    /// whenever this could be absent or older than the last calculation attempt.
    /// </summary>
    private ReportFilter _payment;
    /// <summary>
    /// Calculation periods added by AddPeriod, in insertion order; overlapping periods are
    /// accepted, and their shared months count once in Calculate.
    /// </summary>
    private readonly List<(DateTime From, DateTime To)> _periods = new();
    /// <summary>
    /// Interruption month ranges from AddReason, both ends first-of-month values; entries are never
    /// removed in this class.
    /// </summary>
    private readonly List<(DateTime From, DateTime To)> _interruptions = new();

    internal ReportEntryForm(string office)
    {
        _office = office;
        _workdays = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        _holidays = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        _salaryId = new TextBox();
        _nid = new TextBox();
        _salaryDate = new DateTimePicker { Format = DateTimePickerFormat.Short };
        _trialStart = new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false };
        _trialEnd = new DateTimePicker { Format = DateTimePickerFormat.Short };
        _recognitionStart = new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false };
        _admittedRanges = new CheckBox { Text = "السماح بإدخال أكثر من فترة احتساب لذات المستند", AutoSize = true };
        _invalidSalaryIdLabel = new Label
        {
            AutoSize = true,
            MaximumSize = new System.Drawing.Size(610, 0),
            ForeColor = System.Drawing.Color.DarkRed
        };
        _reinstatementDate = new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false };
        _reasonCategory = CreateCombo();
        _reasonStart = CreateCombo();
        _reasonEnd = CreateCombo();
        _webOwner = CreateCombo();
        _webStart = CreateCombo();
        _tabs = new TabControl { Dock = DockStyle.Fill };
        _salaryGross = new TextBox();
        _onSalaryGross = new TextBox();
        _ordinaryGross = new TextBox();
        _onOrdinaryGross = new TextBox();
        _individualAmount = new TextBox();
        _autoIndividualAmount = new CheckBox { Text = "حساب تلقائي لإجمالي فروق الراتب على عمل إضافي بعد التوزيع", AutoSize = true };
        _paymentRows = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Height = 300, Dock = DockStyle.Top };
        _copyPaymentRows = new Button { Text = "نسخ السجل الكامل", AutoSize = true, Enabled = false };

        Text = "مدخلات حسابات الخزينة العامة — " + _office + TextLookup.Get(1156097482);
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new System.Drawing.Size(720, 700);
        MinimumSize = new System.Drawing.Size(720, 700);
        AutoScaleMode = AutoScaleMode.Dpi;
        Controls.Add(_tabs);
        var root = AddTab("حساب المرتبات");
        AddSection(root, new Label { Text = "البيانات لا تحفظ، وعند إعادة تشغيل البرنامج يجب إعادة إدخالها.", AutoSize = true, MaximumSize = new System.Drawing.Size(610, 0) });
        // Office "27255" gets its own heading; every other office, known or not, gets the second
        // text.
        AddSection(root, new Label { Text = _office == "27255" ? "رقم طلب المرتب، ورقم الوجه الرئيسي لطلب المرتب:" : "سنة قبض المرتب:", AutoSize = true });
        AddRow(root, "التصنيف:", _reasonCategory);
        AddRow(root, "من تاريخ إعادة التعيين:", _reinstatementDate);
        AddRow(root, "من غرة:", _reasonStart);
        AddRow(root, "إلى نهادة:", _reasonEnd);
        AddRow(root, "الجهة:", _webOwner);
        AddRow(root, TextLookup.Get(1156102334), _webStart);
        AddSection(root, new Label { Text = "وقت الانقطاع عن العمل", AutoSize = true, MaximumSize = new System.Drawing.Size(610, 0) });
        var addReason = new Button { Text = "أضف الوقت إلى قائمة الانقطاع", AutoSize = true };
        addReason.Click += (_, _) => AddReason();
        AddSection(root, addReason);
        root = AddTab(TextLookup.Get(1156102774));
        AddSection(root, new Label { Text = TextLookup.Get(1156102661), AutoSize = true, MaximumSize = new System.Drawing.Size(610, 0) });
        _workdays.Items.AddRange(new object[] { TextLookup.Get(1156129196), TextLookup.Get(1156129176), TextLookup.Get(1156132725), TextLookup.Get(1156132610) });
        _holidays.Items.AddRange(new object[] { TextLookup.Get(1156102829), TextLookup.Get(1156102987), TextLookup.Get(1156103021) });
        AddRow(root, "ساعات العمل في اليوم:", _workdays);
        AddRow(root, "أيام العمل في الأسبوع:", _holidays);
        AddRow(root, "معرف المرتب الخزينة:", _salaryId);
        AddRow(root, "الرقم القومي:", _nid);
        AddRow(root, "تاريخ المرتب:", _salaryDate);
        AddRow(root, "فترة التجربة:", _trialStart);
        AddRow(root, TextLookup.Get(1156103195), _trialEnd);
        AddRow(root, "تقابل الحساب:", _recognitionStart);
        // Starts disabled; the handler hooked on the next line keeps it in step with the work
        // pattern from then on.
        _recognitionStart.Enabled = false;
        _workdays.SelectedIndexChanged += OnWorkdaysChanged;
        AddSection(root, new Label { Text = TextLookup.Get(1156103325), AutoSize = true, MaximumSize = new System.Drawing.Size(610, 0) });
        AddSection(root, _admittedRanges);
        var addPeriod = new Button { Text = TextLookup.Get(1156103676), AutoSize = true };
        addPeriod.Click += AddPeriod;
        AddSection(root, addPeriod);
        root = AddTab(TextLookup.Get(1156103577));
        AddSection(root, _invalidSalaryIdLabel);
        AddSection(root, new Label { Text = "رقم الطلب داخل الخزينة مثلاً مستند الخزينة أو الطلب المطبوع بسجل المرتبات الموجودة بخزينة المنيا والمحاور، ويمكن التجربة في هذا الموقع https://mgo.eg/app/SalaryStatement/salaryApplicationStatement و رقم الوجه الرئيسي الموجود في الحركات بداخل الموقع:", AutoSize = true, MaximumSize = new System.Drawing.Size(610, 0) });
        var archive = new LinkLabel { Text = "رابط موقع إدخال بيانات المرتب والذي يتفرع منه موقع كشف المرتب المباشر", AutoSize = true };
        // UseShellExecute lets the operating system open the address in the default browser, since
        // .NET Core leaves it off by default.
        archive.LinkClicked += (_, _) => Process.Start(new ProcessStartInfo("https://accounting.example/salary/") { UseShellExecute = true });
        AddSection(root, archive);
        AddSection(root, new Label { Text = "أرقام المرتبات في الخزينة بعد اختيار سنة القبض:", AutoSize = true });
        var search = new Button { Text = "إضافة أرقام المرتبات من الخزينة", AutoSize = true };
        search.Click += SearchOnline;
        AddSection(root, search);
        // Also set as the form's CancelButton below, so Escape closes the dialog with
        // DialogResult.Cancel too.
        var close = new Button { Text = TextLookup.Get(1156177580), AutoSize = true, DialogResult = DialogResult.Cancel };
        AddSection(root, close);
        CancelButton = close;
        root = AddTab("الإجماليات والنسخ الكاملة");
        AddSection(root, new Label { Text = TextLookup.Get(1156104086), AutoSize = true, MaximumSize = new System.Drawing.Size(610, 0) });
        AddRow(root, TextLookup.Get(1156100430), _salaryGross);
        AddRow(root, TextLookup.Get(1156100377), _onSalaryGross);
        AddRow(root, TextLookup.Get(1156100600), _ordinaryGross);
        AddRow(root, TextLookup.Get(1156100377), _onOrdinaryGross);
        AddRow(root, TextLookup.Get(1156100705), _individualAmount);
        AddSection(root, new Label { Text = TextLookup.Get(1156100814), AutoSize = true, MaximumSize = new System.Drawing.Size(610, 0) });
        AddSection(root, _autoIndividualAmount);
        var calculate = new Button { Text = TextLookup.Get(1156101210), AutoSize = true };
        calculate.Click += Calculate;
        AddSection(root, calculate);
        AddSection(root, _paymentRows);
        _copyPaymentRows.Click += CopyPaymentRows;
        AddSection(root, _copyPaymentRows);

        // Handlers are attached before the default selections below, so those assignments already
        // run ValidateInputs.
        foreach (var input in new Control[] { _workdays, _holidays, _salaryId, _nid, _reasonCategory, _reasonStart, _reasonEnd, _webOwner, _webStart })
            input.TextChanged += (_, _) => ValidateInputs();
        foreach (var picker in new[] { _salaryDate, _trialStart, _trialEnd, _recognitionStart, _reinstatementDate })
            picker.ValueChanged += (_, _) => ValidateInputs();
        _admittedRanges.CheckedChanged += (_, _) => ValidateInputs();
        foreach (var amount in new[] { _salaryGross, _onSalaryGross, _ordinaryGross, _onOrdinaryGross, _individualAmount })
            amount.TextChanged += (_, _) => UpdateAutoIndividualAmount();
        _autoIndividualAmount.CheckedChanged += (_, _) => UpdateAutoIndividualAmount();

        // Indexes refer to CreateCombo's month list: 0 is January ten years back and 1 is
        // February, so the default interruption spans those two months.
        _reasonCategory.SelectedIndex = 0;
        _reasonStart.SelectedIndex = 0;
        _reasonEnd.SelectedIndex = 1;
        _webOwner.SelectedIndex = 1;
        _webStart.SelectedIndex = 1;
        _workdays.SelectedIndex = 0;
        _holidays.SelectedIndex = 2;
        foreach (var box in new[] { _nid, _onSalaryGross, _onOrdinaryGross, _individualAmount })
            box.Text = TextLookup.Get(1156122193);
        _admittedRanges.Text = TextLookup.Get(1156101241);
        _autoIndividualAmount.Text = TextLookup.Get(1156101339);
        // Ticking automatic mode last runs UpdateAutoIndividualAmount, which replaces the
        // individual amount text just set with the sum of the gross boxes.
        _admittedRanges.Checked = true;
        _autoIndividualAmount.Checked = true;
        // Clears the messages that the default assignments put in the label, so the form opens
        // without a warning even though the salary id is still empty.
        _invalidSalaryIdLabel.Text = string.Empty;
        ControlTreeExtensions.ApplyAccessibilityTheme(this);
    }

    /// <summary>
    /// A list of months, oldest first, from January ten years ago to December of this year.
    /// </summary>
    private static ComboBox CreateCombo()
    {
        // Items are first-of-month DateTime values displayed through FormatString, which lets
        // AddReason cast SelectedItem straight back to DateTime.
        var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true, FormatString = "MM/yyyy" };
        // Eleven calendar years of twelve months give 132 items; the loop ends when AddMonths
        // rolls into January of next year.
        for (var month = new DateTime(DateTime.Today.Year - 10, 1, 1); month.Year <= DateTime.Today.Year; month = month.AddMonths(1))
            combo.Items.Add(month);
        return combo;
    }

    /// <summary>
    /// A tab whose sections and rows stack one under the other in a single column.
    /// </summary>
    private TableLayoutPanel AddTab(string title)
    {
        var page = new TabPage(title);
        // A single column at 100 percent puts each added control on a new row; AutoScroll lets a
        // tab taller than the window scroll.
        var panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, AutoScroll = true };
        panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        page.Controls.Add(panel);
        _tabs.TabPages.Add(page);
        return panel;
    }

    private static void AddSection(Control root, Control control)
    {
        root.Controls.Add(control);
    }

    private static void AddRow(Control root, string label, Control input)
    {
        // Label and input sit side by side in a non-wrapping flow panel with fixed widths of 220
        // and 260, so rows line up down the tab.
        var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
        row.Controls.Add(new Label { Text = label, Width = 220, TextAlign = System.Drawing.ContentAlignment.MiddleLeft });
        input.Width = 260;
        row.Controls.Add(input);
        AddSection(root, row);
    }

    /// <summary>
    /// Adds the months from the first of the chosen start month to the end of the chosen end month to
    /// the interruptions, and lists them on the tab.
    /// </summary>
    private void AddReason()
    {
        // Both combos are drop-down lists given a selection in the constructor, so SelectedItem
        // holds a month value here.
        var from = (DateTime)_reasonStart.SelectedItem;
        var to = (DateTime)_reasonEnd.SelectedItem;
        // Equal months are accepted and mark a single interrupted month.
        if (to < from)
        {
            MessageBox.Show(this, "Il mese finale dell'interruzione precede quello iniziale.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        _interruptions.Add((from, to));
        // The first tab's first control is the TableLayoutPanel made by AddTab, so the label is
        // appended to that tab's column.
        AddSection(_tabs.TabPages[0].Controls[0], new Label { Text = $"Interruzione: {from:MM/yyyy} - {to:MM/yyyy}", AutoSize = true });
    }

    private void AddPeriod(object sender, EventArgs e)
    {
        // Dates are cut to midnight so the pickers' time part cannot affect the order check or the
        // month loop in Calculate.
        DateTime from = _trialStart.Value.Date, to = _trialEnd.Value.Date;
        // Checks run in order and only the first failure is shown: missing start, reversed dates,
        // then a second period while multiple periods are not allowed.
        string problem = !_trialStart.Checked ? "Indicare l'inizio del periodo di calcolo." :
            to < from ? "La fine del periodo di calcolo precede l'inizio." :
            _periods.Count > 0 && !_admittedRanges.Checked ? "È ammesso un solo periodo di calcolo per questo documento." : null;
        if (problem != null)
        {
            MessageBox.Show(this, problem, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        _periods.Add((from, to));
        // The sender is the add button, so the label goes into the panel holding it on the second
        // tab.
        AddSection(((Control)sender).Parent, new Label { Text = $"Periodo di calcolo: {from:dd/MM/yyyy} - {to:dd/MM/yyyy}", AutoSize = true });
    }

    /// <summary>
    /// The calculation start can be set only for a work pattern other than the first.
    /// </summary>
    private void OnWorkdaysChanged(object sender, EventArgs e)
    {
        _recognitionStart.Enabled = _workdays.SelectedIndex > 0;
    }

    /// <summary>
    /// Asks the treasury's salary service for the salary numbers of the national id and the year of
    /// the salary date, and fills in the four gross amounts.
    /// </summary>
    private async void SearchOnline(object sender, EventArgs e)
    {
        // Rerunning validation refreshes the label; any non-empty text means at least one problem
        // and stops the request.
        ValidateInputs();
        if (_invalidSalaryIdLabel.Text.Length > 0)
            return;
        // The national id is escaped for the query string; the year comes from the salary date
        // alone.
        var url = $"{RavvedimentoCalc.Properties.Settings.Default.TreasuryServiceUrl}?nid={Uri.EscapeDataString(_nid.Text)}&year={_salaryDate.Value.Year}";
        try
        {
            using var http = new HttpClient();
            // Expects a JSON object mapping names to decimals; a missing key throws
            // KeyNotFoundException after the boxes before it are already filled.
            var numbers = await http.GetFromJsonAsync<Dictionary<string, decimal>>(url);
            // Invariant two-decimal text matches the invariant parsing in
            // UpdateAutoIndividualAmount, and each assignment triggers that recomputation.
            _salaryGross.Text = numbers["salaryGross"].ToString("0.00", CultureInfo.InvariantCulture);
            _onSalaryGross.Text = numbers["onSalaryGross"].ToString("0.00", CultureInfo.InvariantCulture);
            _ordinaryGross.Text = numbers["ordinaryGross"].ToString("0.00", CultureInfo.InvariantCulture);
            _onOrdinaryGross.Text = numbers["onOrdinaryGross"].ToString("0.00", CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is HttpRequestException or System.Text.Json.JsonException or KeyNotFoundException or TaskCanceledException)
        {
            MessageBox.Show(this, "Dati degli stipendi non ottenuti dalla tesoreria: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Spreads the individual amount evenly over the months of the calculation periods that no
    /// interruption covers, one row a month; the last row takes the rounding remainder.
    /// </summary>
    private void Calculate(object sender, EventArgs e)
    {
        // A sorted set keeps months in calendar order and counts a month shared by overlapping
        // periods once.
        var months = new SortedSet<DateTime>();
        foreach (var (from, to) in _periods)
        {
            // Starting at the first of the start month includes a partial first month; a period
            // from 15/03 to 10/05 yields March, April and May.
            for (var month = new DateTime(from.Year, from.Month, 1); month <= to; month = month.AddMonths(1))
            {
                // Interruption bounds are firsts of months, so this comparison excludes every
                // month from the interruption's start month through its end month inclusive.
                if (!_interruptions.Any(i => i.From <= month && month <= i.To))
                    months.Add(month);
            }
        }
        // Disabled before any check, so a failed recalculation cannot leave copying enabled for an
        // older result.
        _copyPaymentRows.Enabled = false;
        if (months.Count == 0 || !decimal.TryParse(_individualAmount.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal total))
        {
            _paymentRows.Text = months.Count == 0 ? "Nessun mese da calcolare: aggiungere un periodo fuori dalle interruzioni." : "Importo individuale non valido.";
            return;
        }
        // Math.Round uses the default round-half-to-even rule at midpoints; 100.00 over 3 months
        // gives a share of 33.33.
        decimal share = Math.Round(total / months.Count, 2);
        // Each row is salary id, national id, month and amount joined by tabs; the last row takes
        // total minus the earlier shares, so 100.00 over 3 months gives 33.33, 33.33 and 33.34,
        // and the rows always add up to the total.
        var rows = months.Select((month, index) => string.Join("\t", _salaryId.Text, _nid.Text, month.ToString("MM/yyyy", CultureInfo.InvariantCulture),
            (index == months.Count - 1 ? total - share * index : share).ToString("0.00", CultureInfo.InvariantCulture)));
        _paymentRows.Text = string.Join(Environment.NewLine, rows);
        // The range runs from the first month's first day to the last month's last day; 01/05 plus
        // one month minus one day gives 31/05.
        _payment = new ReportFilter(_salaryId.Text, _office, _paymentRows.Text, total, 0m, months.Min, months.Max.AddMonths(1).AddDays(-1), _salaryDate.Value.Date, null, false);
        _copyPaymentRows.Enabled = true;
    }

    private void CopyPaymentRows(object sender, EventArgs e)
    {
        // Reachable only while the button is enabled, which Calculate allows only right after
        // assigning _payment.
        Clipboard.SetText(_payment.Description);
    }

    /// <summary>
    /// The salary id takes digits only; the national id, where the office requires one, 14 digits
    /// starting with the century digit 2 or 3.
    /// </summary>
    private void ValidateInputs()
    {
        var problems = new List<string>();
        // An empty id fails because at least one digit is required; .NET's \d also accepts
        // non-ASCII decimal digits such as Arabic-Indic ones.
        if (!Regex.IsMatch(_salaryId.Text, @"^\d+$"))
            problems.Add("L'identificativo dello stipendio deve contenere solo cifre.");
        // An office missing from the catalog is treated as requiring the national id.
        if ((!ReportCatalog.Catalog.TryGetValue(_office, out var spec) || spec.RequiresNationalId) && !Regex.IsMatch(_nid.Text, @"^[23]\d{13}$"))
            problems.Add("Il codice nazionale deve avere 14 cifre e iniziare con 2 o 3.");
        // Messages are joined with a space; an empty result clears the label, which SearchOnline
        // reads as valid input.
        _invalidSalaryIdLabel.Text = string.Join(" ", problems);
    }

    /// <summary>
    /// With automatic ticked, the individual amount is the sum of the four gross boxes (an empty box
    /// counts as zero); a box that is not a number leaves it empty.
    /// </summary>
    private void UpdateAutoIndividualAmount()
    {
        // With automatic mode off, whatever the user typed in the individual amount is kept.
        if (!_autoIndividualAmount.Checked)
            return;
        decimal total = 0m;
        foreach (var box in new[] { _salaryGross, _onSalaryGross, _ordinaryGross, _onOrdinaryGross })
        {
            if (box.Text.Length == 0)
                continue;
            // Invariant culture reads a dot as the decimal point and, under NumberStyles.Number, a
            // comma as a group separator, so 1,200.50 is 1200.50.
            if (!decimal.TryParse(box.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value))
            {
                _individualAmount.Text = string.Empty;
                return;
            }
            total += value;
        }
        // For example, 1200.50 and 300 with the other two boxes empty give 1500.50; all four empty
        // give 0.00.
        _individualAmount.Text = total.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
