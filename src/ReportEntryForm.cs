using System.Diagnostics;
using System.Windows.Forms;

sealed partial class ReportEntryForm : Form
{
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
    private SelectionState _payment;

    /// <summary>
    /// Builds every control and tab up front; nothing typed is kept between runs. Handlers are
    /// attached before the initial selections and texts at the end, so ValidateInputs and
    /// UpdateAutoIndividualAmount already run several times during construction. They must cope
    /// with combos still at index -1 and with empty boxes.
    /// </summary>
    internal ReportEntryForm(string office)
    {
        _office = office;
        // DropDownList limits Text to a listed item or empty, so the TextChanged validation below
        // only ever sees listed values.
        _workdays = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        _holidays = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        _salaryId = new TextBox();
        _nid = new TextBox();
        _salaryDate = new DateTimePicker { Format = DateTimePickerFormat.Short };
        // With ShowCheckBox, Value still holds a date while the box is unchecked; read Checked
        // before trusting Value.
        _trialStart = new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false };
        _trialEnd = new DateTimePicker { Format = DateTimePickerFormat.Short };
        _recognitionStart = new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false };
        _admittedRanges = new CheckBox { Text = "السماح بإدخال أكثر من فترة احتساب لذات المستند", AutoSize = true };
        // A MaximumSize height of 0 means no height limit, so with AutoSize the text wraps at 610
        // pixels and the label grows downward.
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
        // Starts disabled; nothing in this constructor enables it.
        _copyPaymentRows = new Button { Text = "نسخ السجل الكامل", AutoSize = true, Enabled = false };

        Text = "مدخلات حسابات الخزينة العامة — " + _office + TextLookup.Get(1156097482);
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new System.Drawing.Size(720, 700);
        MinimumSize = new System.Drawing.Size(720, 700);
        AutoScaleMode = AutoScaleMode.Dpi;
        Controls.Add(_tabs);
        var root = AddTab("حساب المرتبات");
        AddSection(root, new Label { Text = "البيانات لا تحفظ، وعند إعادة تشغيل البرنامج يجب إعادة إدخالها.", AutoSize = true, MaximumSize = new System.Drawing.Size(610, 0) });
        // Only the exact code "27255" gets the first caption. Other Document-kind codes such as
        // "31651" get the year caption.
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
        _recognitionStart.Enabled = false;
        // Attached before _workdays gets its initial index, so OnWorkdaysChanged runs once during
        // construction.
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
        // On .NET 8 UseShellExecute defaults to false, and starting a URL that way throws
        // Win32Exception instead of opening the browser.
        archive.LinkClicked += (_, _) => Process.Start(new ProcessStartInfo("https://accounting.example/salary/") { UseShellExecute = true });
        AddSection(root, archive);
        AddSection(root, new Label { Text = "أرقام المرتبات في الخزينة بعد اختيار سنة القبض:", AutoSize = true });
        var search = new Button { Text = "إضافة أرقام المرتبات من الخزينة", AutoSize = true };
        search.Click += SearchOnline;
        AddSection(root, search);
        // DialogResult.Cancel closes the form when it is shown with ShowDialog; as CancelButton,
        // the Escape key does the same.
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

        foreach (var input in new Control[] { _workdays, _holidays, _salaryId, _nid, _reasonCategory, _reasonStart, _reasonEnd, _webOwner, _webStart })
            input.TextChanged += (_, _) => ValidateInputs();
        foreach (var picker in new[] { _salaryDate, _trialStart, _trialEnd, _recognitionStart, _reinstatementDate })
            picker.ValueChanged += (_, _) => ValidateInputs();
        _admittedRanges.CheckedChanged += (_, _) => ValidateInputs();
        // _individualAmount is in this list too. If UpdateAutoIndividualAmount writes to that box,
        // the handler fires again, and TextBox raises TextChanged only when the text actually
        // differs, so writing the same value ends the loop.
        foreach (var amount in new[] { _salaryGross, _onSalaryGross, _ordinaryGross, _onOrdinaryGross, _individualAmount })
            amount.TextChanged += (_, _) => UpdateAutoIndividualAmount();
        _autoIndividualAmount.CheckedChanged += (_, _) => UpdateAutoIndividualAmount();

        // Index 1 on the CreateCombo boxes needs at least two items; an index past the item count
        // throws ArgumentOutOfRangeException. _holidays has three items, so 2 is its last.
        _reasonCategory.SelectedIndex = 0;
        _reasonStart.SelectedIndex = 0;
        _reasonEnd.SelectedIndex = 1;
        _webOwner.SelectedIndex = 1;
        _webStart.SelectedIndex = 1;
        _workdays.SelectedIndex = 0;
        _holidays.SelectedIndex = 2;
        // Set after the handlers are attached, so this raises ValidateInputs for _nid and
        // UpdateAutoIndividualAmount for the three amount boxes.
        foreach (var box in new[] { _nid, _onSalaryGross, _onOrdinaryGross, _individualAmount })
            box.Text = TextLookup.Get(1156122193);
        // Replaces the caption given when the box was created.
        _admittedRanges.Text = TextLookup.Get(1156101241);
        _autoIndividualAmount.Text = TextLookup.Get(1156101339);
        // Both boxes start unchecked, so setting Checked to true raises CheckedChanged and each
        // handler runs again with every default now in place.
        _admittedRanges.Checked = true;
        _autoIndividualAmount.Checked = true;
        _invalidSalaryIdLabel.Text = string.Empty;
        // Runs last so it sees the complete control tree, including every tab.
        ControlTreeExtensions.ApplyTo(this);
    }
}
