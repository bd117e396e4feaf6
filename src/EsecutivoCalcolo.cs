/*
 * Builds a dialog that takes a tax code, a causale, the amount paid, a tax year and several dates,
 * and recomputes a late-payment preview whenever an input changes. Every input change, the
 * Ricalcola button and the Anteprima locale link lead to RefreshPreview. RefreshPreview validates
 * the fields, builds a Shipment and a SearchCriteria, and asks ScheduleBuilder for an
 * OrderSummary, which it writes out as text lines. A successful refresh stores the request in
 * orderRequest and enables the Excel button, and a failed check or calculation clears both, so
 * OnOpenWorkbook exports only the latest valid preview. OperationCatalog supplies the F24 codes
 * listed in the operation box, and KeyValueMap holds a separate fixed lookup table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;

internal sealed partial class DateRangeForm : Form
{
    /// <summary>
    /// The amount and both dates come from the caller and never change; the dates keep only their
    /// day part, so comparisons with picker dates work by day.
    /// </summary>
    private readonly decimal amount;
    private readonly DateTime startDate;
    private readonly DateTime endDate;
    /// <summary>
    /// Its items mix plain strings and LookupKey objects, and RefreshPreview reads the tax code
    /// differently for each kind.
    /// </summary>
    private readonly ComboBox operationCombo = new() { Name = "OperType", DropDownStyle = ComboBoxStyle.DropDownList, Width = 470 };
    /// <summary>
    /// Both its SelectedIndex and its Text go into SearchCriteria, so reordering these items
    /// changes which rule the builder receives.
    /// </summary>
    private readonly ComboBox sanctionCombo = new() { Name = "SanctionLabel", DropDownStyle = ComboBoxStyle.DropDownList, Width = 470 };
    /// <summary>
    /// The text is parsed with it-IT rules, so the comma is the decimal mark and the dot groups
    /// thousands; the initial "0,00" is valid and reads as zero.
    /// </summary>
    private readonly TextBox sanctionBox = new() { Name = "Sanction", Text = "0,00", Width = 120 };
    private readonly TextBox yearBox = new() { Name = "Year", Width = 100, MaxLength = 4, PlaceholderText = "Anno" };
    /// <summary>
    /// Like resumptionPicker, its date counts only when its box is ticked; otherwise RefreshPreview
    /// passes null for it to ScheduleWindow.
    /// </summary>
    private readonly DateTimePicker restartPicker = new()
    {
        Name = "Restart",
        Format = DateTimePickerFormat.Short,
        ShowCheckBox = true,
        Checked = false
    };
    private readonly DateTimePicker resumptionPicker = new()
    {
        Name = "Resumption",
        Format = DateTimePickerFormat.Short,
        ShowCheckBox = true,
        Checked = false
    };
    private readonly DateTimePicker paymentPicker = new()
    {
        Name = "Payment",
        Format = DateTimePickerFormat.Short
    };
    private readonly CheckBox thirtyCheck = new()
    {
        Name = "Thirty",
        Checked = true,
        AutoSize = true,
        Text = "In ogni caso le definitive diverse dall'acconto di novembre si rinviano a Redditi/Trova Contribuente/Versamenti del 03/2027, con sconto 30% e senza differimento della base"
    };
    private readonly CheckBox methodCheck = new()
    {
        Name = "Method",
        Checked = true,
        AutoSize = true,
        Text =
            "Cedolare o definitiva differite alla dichiarazione: riporta il calcolo a decorrere da 01/07/corrente e aggiunge i due mesi finali ",
    };
    /// <summary>
    /// OnOpenWorkbook treats index 0 as CSV for Excel and any other index as HTML for the browser,
    /// so the order of the two items must match that test.
    /// </summary>
    private readonly ComboBox aliquoteCombo = new() { Name = "Aliquote", DropDownStyle = ComboBoxStyle.DropDownList, Width = 740 };
    private readonly Label statusLabel = new() { Name = "Status", Dock = DockStyle.Fill };
    private readonly TextBox previewBox = new()
    {
        Name = "Preview",
        Multiline = true,
        ReadOnly = true,
        ScrollBars = ScrollBars.Vertical,
        Dock = DockStyle.Fill
    };
    /// <summary>
    /// Shows the message of a calculation failure caught in RefreshPreview, kept apart from
    /// statusLabel, which lists input errors.
    /// </summary>
    private readonly Label frameworkNoticeLabel = new() { Name = "FrameworkNotice", Dock = DockStyle.Fill, ForeColor = System.Drawing.Color.Firebrick };
    /// <summary>
    /// Stays disabled until a preview succeeds, and RefreshPreview turns it off again at the start
    /// of every run.
    /// </summary>
    private readonly Button openExcelButton = new() { Text = "Apri file Excel (zaz)", AutoSize = true, Enabled = false };
    private readonly InputErrorHighlighter errorHighlighter;
    /// <summary>
    /// Null whenever the current inputs have no valid preview; OnOpenWorkbook uses it only as that
    /// gate.
    /// </summary>
    private Shipment orderRequest;

    internal DateRangeForm(decimal amount, DateTime start, DateTime end)
    {
        this.amount = amount;
        this.startDate = start.Date;
        this.endDate = end.Date;
        this.Text = "Versamento tardivo / Ravvedimento - calcolo parametrico interattivo";
        this.ClientSize = new System.Drawing.Size(940, 940);
        this.MinimumSize = new System.Drawing.Size(880, 870);
        this.StartPosition = FormStartPosition.CenterParent;
        this.AutoScaleMode = AutoScaleMode.Dpi;
        // Created before the layout because the Frame and Watch calls below need it; its callback
        // reruns the preview on a watched change.
        this.errorHighlighter = new InputErrorHighlighter(this, this.OnInputChanged);

        TableLayoutPanel layout = new()
        { Dock = DockStyle.Fill, Padding = new Padding(14), ColumnCount = 1, RowCount = 10 };
        // Row styles are added in row order, so these seven fix rows 0 to 6: notice, header grid,
        // status, the two check boxes, output choice and links. Row 7, the preview, then takes the
        // remaining space, above the engine notice and the buttons.
        foreach (float height in new float[] { 58, 224, 106, 42, 42, 50, 36 })
        {
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
        }
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 68));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
        Label notice = new()
        {
            Dock = DockStyle.Fill,
            Text =
                $"La somma delle quote dovute in decorrenza di PEC ({amount:0.00} €) e l’acconto con scadenza {start:dd/MM/yyyy} non valgono come versamento tempestivo del debito caratteristico del {end:dd/MM/yyyy}. Se la nuova rata non è stata pagata, l’accesso resta ravvedimento operoso; il conteggio è conforme all’Agenzia solo con resistente SOLE24H2R."
        };
        layout.Controls.Add(notice, 0, 0);

        // A plain string sits first and another last; for each, the code is the text before the
        // first space, here 33 and 1.
        this.operationCombo.Items.Add("33 Acconto per UPO - pagamento tardivo versato nel mese in corso");
        // Sorting by category and then description groups the IRPEF, IVA and Ritenute entries
        // together.
        foreach (LookupKey operation in OperationCatalog.ByCode.Values.OrderBy(h => h.Category).ThenBy(h => h.Description))
        {
            this.operationCombo.Items.Add(operation);
        }
        this.operationCombo.Items.Add("1 Imposte sostitutive - ravvedimento");
        // The index is set before the SelectedIndexChanged handler is attached, so this selection
        // triggers no refresh.
        this.operationCombo.SelectedIndex = 0;

        this.sanctionCombo.Items.AddRange([
            "Comma 3.1: quarto trimestre - versamento entro luglio del secondo anno successivo",
            "Comma 3.1bis: saldo IVA annuale entro il mese di aprile dell'anno successivo",
            "Comma 3.1sexies: cedolare con causale 4928 quando il contribuente ha pagato di meno del dovuto",
            "Comma 3.2: immobiliare - termine di presentazione della dichiarazione",
            "Comma 6: acconto IVA 22,30% entro il 31/12 dell'anno d'imposta",
            "Comma 4: imposte dirette * 3,33% per tributo e per semestre (con annualità precedenti 30 gg)",
        ]);
        this.sanctionCombo.SelectedIndex = 0;

        // Six 36-pixel rows total 216, which fits inside the 224-pixel layout row that holds this
        // grid.
        TableLayoutPanel head = new() { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 6 };
        head.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
        head.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));
        for (int i = 0; i < 6; i++)
        {
            head.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
        }
        Label operLbl = new() { Text = "Tributo / operazione", AutoSize = true };
        head.Controls.Add(operLbl, 0, 0);
        head.Controls.Add(this.errorHighlighter.Frame(this.operationCombo, operLbl), 1, 0);
        head.Controls.Add(new Label { Text = "Causale tardivo", AutoSize = true }, 0, 1);
        head.Controls.Add(this.sanctionCombo, 1, 1);
        head.Controls.Add(new Label { Text = "Importo versato (€)", AutoSize = true }, 0, 2);
        FlowLayoutPanel amountPanel = new() { Dock = DockStyle.Fill };
        amountPanel.Controls.AddRange([this.sanctionBox, this.restartPicker]);
        head.Controls.Add(amountPanel, 1, 2);
        head.Controls.Add(new Label { Text = "Riferimento / anno", AutoSize = true }, 0, 3);
        head.Controls.Add(this.resumptionPicker, 1, 3);
        head.Controls.Add(new Label { Text = "Versamento esatto", AutoSize = true }, 0, 4);
        // Defaults the payment date to 30 days after start, before Holidays.NextWorkingDay is applied.
        // For example, a start of 10/03 gives 09/04.
        this.paymentPicker.Value = Holidays.NextWorkingDay(start.AddDays(30));
        head.Controls.Add(this.paymentPicker, 1, 4);
        layout.Controls.Add(head, 0, 1);

        Label yearLbl = new() { Text = "Anno di imposta / anno di riferimento", AutoSize = true };
        head.Controls.Add(yearLbl, 0, 5);
        head.Controls.Add(this.errorHighlighter.Frame(this.yearBox, yearLbl), 1, 5);
        layout.Controls.Add(this.statusLabel, 0, 2);
        // The width cap keeps the long captions inside the layout, and a height of 0 leaves their
        // height unlimited.
        foreach (CheckBox c in new[] { this.thirtyCheck, this.methodCheck })
            c.MaximumSize = new Size(850, 0);
        layout.Controls.Add(this.thirtyCheck, 0, 3);
        layout.Controls.Add(this.methodCheck, 0, 4);
        this.aliquoteCombo.Items.AddRange(["In uso Excel", "In uso browser"]);
        this.aliquoteCombo.SelectedIndex = 0;
        layout.Controls.Add(this.aliquoteCombo, 0, 5);

        FlowLayoutPanel links = new() { Dock = DockStyle.Fill };
        Button recalc = new() { Text = "Ricalcola", AutoSize = true };
        recalc.Click += this.OnRecalculate;
        links.Controls.Add(recalc);
        LinkLabel prospetto = new() { Text = "Anteprima locale", AutoSize = true, Margin = new Padding(14, 7, 0, 0) };
        prospetto.LinkClicked += this.OnRecalculate;
        links.Controls.Add(prospetto);
        layout.Controls.Add(links, 0, 6);
        LinkLabel modello = new()
        { Text = "Torna alla pagina HTML", AutoSize = true, Margin = new Padding(12, 7, 0, 0) };
        modello.LinkClicked += this.OnOpenWorkbook;
        links.Controls.Add(modello);
        (string Caption, string Path)[] files =
            [
                ("Modello precedente: ", "da/03.fillable (907 KB)"),
                ("Modello precedente: ", "da/01.fillable (296 KB)")
            ];
        // file is a new local in each pass of the loop, so each lambda captures its own path
        // rather than the last one.
        for (int i = 0; i < files.Length; i++)
        {
            (string Caption, string Path) file = files[i];
            LinkLabel fileLink = new()
            { Text = file.Caption, AutoSize = true, Margin = new Padding(12, 7, 0, 0) };
            fileLink.LinkClicked += (_, _) => ControlTreeExtensions.OpenFile(file.Path);
            links.Controls.Add(fileLink);
        }
        layout.Controls.Add(this.previewBox, 0, 7);
        layout.Controls.Add(this.frameworkNoticeLabel, 0, 8);
        FlowLayoutPanel buttons = new() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
        Button cancel = new() { Text = "Annulla", DialogResult = DialogResult.Cancel, AutoSize = true };
        buttons.Controls.Add(cancel);
        buttons.Controls.Add(this.openExcelButton);
        layout.Controls.Add(buttons, 0, 9);
        this.CancelButton = cancel;
        this.Controls.Add(layout);
        this.openExcelButton.Click += this.OnOpenWorkbook;
        this.operationCombo.SelectedIndexChanged += this.OnOperationChanged;
        this.sanctionCombo.SelectedIndexChanged += this.OnSanctionChanged;
        this.yearBox.TextChanged += this.OnYearChanged;
        // Each of these controls is handed to the highlighter, whose callback set in the
        // constructor reruns the preview.
        foreach (Control input in new Control[]
        {
            this.operationCombo, this.yearBox, this.sanctionBox, this.restartPicker, this.resumptionPicker, this.paymentPicker, this.thirtyCheck, this.methodCheck, this.aliquoteCombo,
        })
            this.errorHighlighter.Watch(input);

        this.Shown += this.OnShown;
        // The handlers are attached first, so setting the year text here already causes refreshes;
        // the explicit RefreshPreview still guarantees a preview built from every default.
        this.LoadDefaults();
        this.RefreshPreview();
        ControlTreeExtensions.ApplyAccessibilityTheme(this);
    }

    /// <summary>
    /// Each change handler below rebuilds the whole preview from the current inputs; none updates
    /// it in part.
    /// </summary>
    private void OnInputChanged()
    {
        this.RefreshPreview();
    }

    private void OnRecalculate(object sender, EventArgs e)
    {
        this.RefreshPreview();
    }

    private void OnOperationChanged(object sender, EventArgs e)
    {
        this.RefreshPreview();
    }

    private void OnSanctionChanged(object sender, EventArgs e)
    {
        this.RefreshPreview();
    }

    private void OnYearChanged(object sender, EventArgs e)
    {
        this.RefreshPreview();
    }

    private void OnShown(object sender, EventArgs e)
    {
        // Focus is set on Shown because a control can take focus only once the form is visible.
        this.operationCombo.Focus();
    }

    /// <summary>
    /// The tax year defaults to the year of the start date; the optional dates, when ticked, start
    /// from the two dates of the main window.
    /// </summary>
    private void LoadDefaults()
    {
        // Written with invariant formatting so that it passes the four-digit check in
        // RefreshPreview.
        this.yearBox.Text = this.startDate.Year.ToString(CultureInfo.InvariantCulture);
        this.restartPicker.Value = this.startDate;
        this.resumptionPicker.Value = this.endDate;
    }

    /// <summary>
    /// Checks the inputs and marks the wrong ones with the reason, or computes the late payment
    /// and writes it out. The causale is told in the outcome; the sanction follows the ordinary
    /// bands. The 30% check box cuts the base by 30%, the other one runs the calculation from 1 July
    /// of the year to two months after the payment.
    /// </summary>
    private void RefreshPreview()
    {
        CultureInfo it = CultureInfo.GetCultureInfo("it-IT");
        // Clearing the result first means an early return below leaves no stale request for
        // export.
        this.orderRequest = null;
        this.openExcelButton.Enabled = false;
        this.previewBox.Clear();
        this.frameworkNoticeLabel.Text = string.Empty;
        // NumberStyles.None allows digits only, with no sign or spaces. With the length test,
        // "2024" passes, "0999" fails the 1000 floor and "+202" fails to parse.
        bool yearOk = int.TryParse(this.yearBox.Text, NumberStyles.None, it, out int year) && year >= 1000 && this.yearBox.Text.Length == 4;
        // No sign or surrounding spaces are allowed, so a negative amount fails the check;
        // "1.234,56" parses as 1234.56.
        bool paidOk = decimal.TryParse(this.sanctionBox.Text, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, it, out decimal paid);
        DateTime payment = this.paymentPicker.Value.Date;
        (Control Control, bool Ok, string Reason)[] checks =
        [
            (this.yearBox, yearOk, "L'anno deve avere quattro cifre."),
            (this.sanctionBox, paidOk, "Importo versato non valido."),
            (this.paymentPicker, payment >= this.startDate, $"Il versamento non può precedere il {this.startDate:dd/MM/yyyy}."),
        ];
        // An empty reason clears an earlier mark, so a field corrected since the last run loses
        // its highlight.
        foreach ((Control control, bool ok, string reason) in checks)
        {
            this.errorHighlighter.SetError(control, ok ? string.Empty : reason);
        }
        // All failing reasons show together, joined by spaces, and any text here stops the
        // calculation.
        this.statusLabel.Text = string.Join(" ", checks.Where(c => !c.Ok).Select(c => c.Reason));
        if (this.statusLabel.Text.Length > 0)
        {
            return;
        }

        // Plain entries carry their code as the first word.
        object item = this.operationCombo.SelectedItem;
        LookupKey key = item as LookupKey;
        // A LookupKey supplies its code through GetCode, while a plain entry gives its first
        // space-separated word, so "1 Imposte sostitutive - ravvedimento" yields "1". The year
        // check above ensures new DateTime(year, 7, 1) gets a valid year.
        Shipment request = new(key?.GetCode() ?? item.ToString().Split(' ')[0], this.amount, paid, this.startDate, payment,
            new DateTime(year, 7, 1), null, null, this.thirtyCheck.Checked, this.methodCheck.Checked, false)
        {
            Schedule = new ScheduleWindow(ProcedureStatus.None,
                this.restartPicker.Checked ? this.restartPicker.Value.Date : null,
                this.resumptionPicker.Checked ? this.resumptionPicker.Value.Date : null, false, false),
            Note = key?.Description ?? item.ToString()
        };
        // When FirstFlag is set, both amounts are scaled to 70%, so 1000,00 reaches the criteria
        // as 700,00.
        decimal share = request.FirstFlag ? 0.7m : 1m;
        // With SecondFlag, the calculation starts from ReferenceDate instead of DueDate and ends
        // two months after payment. AddMonths clamps the day, so a payment on 31/12 ends on the
        // last day of February.
        DateTime due = request.SecondFlag ? request.ReferenceDate : request.DueDate;
        DateTime end = request.SecondFlag ? payment.AddMonths(2) : payment;
        SearchCriteria criteria = new(request.Note, 1, request.Amount * share, request.SecondAmount * share, due, null, end,
            this.sanctionCombo.Text, this.sanctionCombo.SelectedIndex, request.Code, false, false, key != null, false, false);
        OrderSummary summary;
        // Only InvalidOperationException and CoverageGapException are shown in
        // frameworkNoticeLabel, and any other exception propagates out of the method.
        try
        {
            summary = new ScheduleBuilder(due, end).Build(criteria, request.Schedule.Status);
        }
        catch (Exception ex) when (ex is InvalidOperationException or CoverageGapException)
        {
            this.frameworkNoticeLabel.Text = ex.Message;
            return;
        }
        // The first record is read as the sanction line and supplies the start and end dates
        // printed below it.
        TradeRecord sanction = summary.Records[0];
        List<string> lines =
        [
            $"Tributo: {request.Note} (codice {request.Code})",
            $"Causale: {criteria.Mode}",
            $"Decorrenza: {sanction.StartDate:dd/MM/yyyy} | Fine calcolo: {sanction.EndDate:dd/MM/yyyy}",
        ];
        lines.AddRange(ScheduleBuilder.Describe(summary, it));
        lines.Add($"Totale da versare: {summary.Total.ToString("N2", it)}");
        this.previewBox.Lines = lines.ToArray();
        // The request is stored only after the text is written, so the export button always
        // matches what the preview shows.
        this.orderRequest = request;
        this.openExcelButton.Enabled = true;
    }

    /// <summary>
    /// Writes the preview to a file for Excel (CSV) or the browser (HTML), as chosen, and opens it.
    /// </summary>
    private void OnOpenWorkbook(object sender, EventArgs e)
    {
        // Also reached from the Torna alla pagina HTML link, which still writes the format chosen
        // in aliquoteCombo.
        if (this.orderRequest == null)
        {
            this.statusLabel.Text = "Nessuna anteprima da salvare: correggere i dati e premere Ricalcola.";
            return;
        }
        bool excel = this.aliquoteCombo.SelectedIndex == 0;
        // The file name in the temp folder is fixed, so each export overwrites the previous file.
        string path = Path.Combine(Path.GetTempPath(), excel ? "ravvedimento.csv" : "ravvedimento.html");
        // For CSV, each line becomes one quoted field with inner quotes doubled, so a line
        // containing "x" is written with ""x"". For HTML, each line is encoded and ended with a br
        // tag, with no html or body wrapper.
        IEnumerable<string> lines = excel
            ? this.previewBox.Lines.Select(l => "\"" + l.Replace("\"", "\"\"") + "\"")
            : this.previewBox.Lines.Select(l => WebUtility.HtmlEncode(l) + "<br>");
        // Encoding.UTF8 writes a byte order mark, which helps Excel read the euro sign and
        // accented letters in the CSV.
        File.WriteAllLines(path, lines, Encoding.UTF8);
        ControlTreeExtensions.OpenFile(path);
    }
}

/// <summary>
/// The operations the parametric window lists, by F24 tax code.
/// </summary>
internal static class OperationCatalog
{
    /// <summary>
    /// Each key repeats its entry's code; with indexer initializers, a repeated key would silently
    /// replace the earlier entry instead of throwing.
    /// </summary>
    internal static readonly IReadOnlyDictionary<string, LookupKey> ByCode = new Dictionary<string, LookupKey>
    {
        ["4001"] = Registry.Entry("4001", "IRPEF - saldo", "IRPEF"),
        ["4033"] = Registry.Entry("4033", "IRPEF - primo acconto", "IRPEF"),
        ["4034"] = Registry.Entry("4034", "IRPEF - secondo acconto", "IRPEF"),
        ["6099"] = Registry.Entry("6099", "IVA - saldo annuale", "IVA"),
        ["6001"] = Registry.Entry("6001", "IVA - mensile 01 gennaio", "IVA"),
        ["6002"] = Registry.Entry("6002", "IVA - mensile 02 febbraio", "IVA"),
        ["6003"] = Registry.Entry("6003", "IVA - mensile 03 marzo", "IVA"),
        ["6004"] = Registry.Entry("6004", "IVA - mensile 04 aprile", "IVA"),
        ["6005"] = Registry.Entry("6005", "IVA - mensile 05 maggio", "IVA"),
        ["6006"] = Registry.Entry("6006", "IVA - mensile 06 giugno", "IVA"),
        ["6007"] = Registry.Entry("6007", "IVA - mensile 07 luglio", "IVA"),
        ["6008"] = Registry.Entry("6008", "IVA - mensile 08 agosto", "IVA"),
        ["6009"] = Registry.Entry("6009", "IVA - mensile 09 settembre", "IVA"),
        ["6010"] = Registry.Entry("6010", "IVA - mensile 10 ottobre", "IVA"),
        ["6011"] = Registry.Entry("6011", "IVA - mensile 11 novembre", "IVA"),
        ["6012"] = Registry.Entry("6012", "IVA - mensile 12 dicembre", "IVA"),
        ["1001"] = Registry.Entry("1001", "Ritenute - lavoro dipendente", "Ritenute"),
    };
}

/// <summary>
/// Holds three fixed key-value pairs, built once when the class is first used, with every key and
/// value produced by a dt.ant call and exposed read-only.
/// </summary>
internal static class KeyValueMap
{
    internal static readonly IReadOnlyDictionary<string, string> LookupTable = new Dictionary<string, string>
    {
        [dt.ant("SWYY_H82GhRHoTjLJQ_a5TjA")] = dt.ant("2Mc_U1Qro2HMjpMv90PwOg"),
        [dt.ant("BOoyiNHudczUVb5dC3cA7w")] = dt.ant("rp9RVWCrmsAVKu3ft_Oywg"),
        [dt.ant("Stix3QYJP4OhzmjSQxvAPw")] = dt.ant("YdShpcmyp5JNQnTcH8Kpxw"),
    };
}
