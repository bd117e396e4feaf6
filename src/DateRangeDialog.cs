/*
 * Builds a WinForms dialog that checks a late IMU or TASI payment under ravvedimento operoso and
 * works out the reduced sanction, the legal interest and the total to pay. The constructor lays
 * out the inputs, seeds them from the regime, tax and dates it is given, and routes every input
 * change to one handler that drops any earlier result and re-runs validation. On Calcola the
 * inputs become a SearchCriteria, and the dialog either stops because the tax is excluded or an
 * assessment precludes the remedy, or hands the criteria to ScheduleBuilder, whose Build picks a
 * sanction band through SanctionRate and adds interest rows. The text result is kept in an Invoice
 * with the criteria. Registry must hold the dialog's regime, since the header and BuildCriteria
 * both look it up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

/// <summary>
/// Snapshot of the dialog inputs taken by BuildCriteria; ModeIndex is the combo index (0
/// ravvedimento, 1 with amnesty, 2 tax extension, 3 excluded), and AmnestyEnabled and Excluded are
/// derived from it.
/// </summary>
internal sealed record SearchCriteria(
	string Regime,
	int InstallmentCount,
	decimal TaxAmount,
	decimal PaidAmount,
	DateTime DueDate,
	DateTime? ExtendedDueDate,
	DateTime PaymentDate,
	string Mode,
	int ModeIndex,
	string TaxCode,
	bool GenericExtension,
	bool LocalExtension,
	bool CodeListed,
	bool AmnestyEnabled,
	bool Excluded)
{
	public bool Applied { get; init; }
}

/// <summary>
/// Result kept after a calculation: the full output text, the regime, the outcome and the total,
/// with ResultMessage set to the last output line.
/// </summary>
internal sealed record Invoice(DateTime DecisionDate, string SourceText, string DetectedPath, EligibilityOutcome Trace, IReadOnlyList<LicenseRecord> Segments, decimal TotaleDovuto, string ResultMessage)
{
	public SearchCriteria Criteria { get; init; }
}

internal static class ServiceEndpoints
{
	internal static readonly Uri BaseUri = new Uri("https://www.ilsole24ore.com/art/");
}

internal sealed record Statement(DateTime DecisionDate, string SourceText, string DetectedPath, IReadOnlyList<InterestSegment> Segments, decimal TotaleDovuto)
{
	public SearchCriteria Criteria { get; init; }

	public string Title { get; init; } = string.Empty;

	public string Description { get; init; } = string.Empty;

	public string Remarks { get; init; } = string.Empty;
}

internal sealed partial class DateRangeDialog : Form
{
	/// <summary>
	/// Constructor values, with both dates cut to midnight; reset and BuildCriteria fall back to
	/// them.
	/// </summary>
	private readonly string taxRegime;

	private readonly decimal taxAmount;

	private readonly DateTime dueDate;

	private readonly DateTime paymentDate;

	private readonly TextBox nameTextBox;

	private readonly DateTimePicker dueDatePicker;

	private readonly DateTimePicker installmentsDatePicker;

	private readonly DateTimePicker referenceDatePicker;

	private readonly PeriodFilterPanel periodFilterPanel;

	private readonly ComboBox modeComboBox;

	private readonly DateTimePicker outcomeDatePicker;

	private readonly Label outcomeLabel;

	private readonly Label installmentsLabel;

	private readonly Label referenceLabel;

	private readonly Label amnestyLabel;

	private TableLayoutPanel parametersLayout;

	private TableLayoutPanel mainLayout;

	/// <summary>
	/// Set while OnResetClick changes several controls, so the per-control change events do nothing
	/// until the single call at the end.
	/// </summary>
	private bool updating;

	/// <summary>
	/// True only between a finished calculation and the next input change.
	/// </summary>
	private bool calculated;

	private readonly CheckBox genericExtensionCheckBox;

	private readonly CheckBox localExtensionCheckBox;

	private readonly CheckBox codeListedCheckBox;

	private readonly TextBox outputTextBox;

	private readonly Label warningLabel;

	private readonly Button calculateButton;

	/// <summary>
	/// Null until Calcola succeeds; every input change sets it back to null so it never describes
	/// stale inputs.
	/// </summary>
	private Invoice dataContext;

	/// <summary>
	/// Passing a regime that is not a key of Registry.Entries makes the header line throw
	/// KeyNotFoundException before the form is shown.
	/// </summary>
	internal DateRangeDialog(string regime, decimal imposta, DateTime scadenzaOriginale, DateTime ravvedimentoDate)
	{
		nameTextBox = new TextBox
		{
			Text = "Saldo",
			Width = 160
		};
		dueDatePicker = new DateTimePicker
		{
			Format = DateTimePickerFormat.Short,
			ShowCheckBox = true,
			Checked = false,
			Width = 160
		};
		installmentsDatePicker = new DateTimePicker
		{
			Format = DateTimePickerFormat.Short,
			ShowCheckBox = true,
			Checked = false,
			Width = 160
		};
		referenceDatePicker = new DateTimePicker
		{
			Format = DateTimePickerFormat.Short,
			ShowCheckBox = true,
			Checked = false,
			Width = 160
		};
		periodFilterPanel = new PeriodFilterPanel(false);
		modeComboBox = new ComboBox
		{
			DropDownStyle = ComboBoxStyle.DropDownList,
			Dock = DockStyle.Fill
		};
		outcomeDatePicker = new DateTimePicker
		{
			Format = DateTimePickerFormat.Short,
			ShowCheckBox = true,
			Checked = false,
			Width = 160
		};
		outcomeLabel = new Label
		{
			Dock = DockStyle.Fill,
			Text = "Esito:"
		};
		installmentsLabel = new Label
		{
			Text = "Rate possibili:",
			Dock = DockStyle.Fill
		};
		referenceLabel = new Label
		{
			Text = "Rif. normativo ravv.:",
			Dock = DockStyle.Fill
		};
		amnestyLabel = new Label
		{
			Dock = DockStyle.Fill,
			Text = "Amnistia: disponibile solo con rate fino a due."
		};
		genericExtensionCheckBox = new CheckBox
		{
			AutoSize = true,
			Checked = true,
			Text = "Sopraggiunta proroga generica di Decreto Presidente Consiglio Ministri entro inizio Ravvedimento"
		};
		localExtensionCheckBox = new CheckBox
		{
			AutoSize = false,
			Height = 58,
			Dock = DockStyle.Fill,
			Checked = true,
			Text = "Sopraggiunta proroga a inizio Ravvedimento per Comuni o Regioni ai sensi di Legge Regionale o norme Comunali"
		};
		codeListedCheckBox = new CheckBox
		{
			AutoSize = false,
			Height = 45,
			Dock = DockStyle.Fill,
			Checked = true,
			Text = "Codice tributo presente in un indirizzo albo, sezione normative aggiornate"
		};
		outputTextBox = new TextBox
		{
			Multiline = true,
			ReadOnly = true,
			ScrollBars = ScrollBars.Vertical,
			Dock = DockStyle.Fill
		};
		warningLabel = new Label
		{
			AutoSize = false,
			Height = 45,
			Dock = DockStyle.Fill,
			ForeColor = Color.Firebrick
		};
		calculateButton = new Button
		{
			Text = "Calcola",
			AutoSize = true,
			Enabled = false
		};
		taxRegime = regime;
		taxAmount = imposta;
		dueDate = scadenzaOriginale.Date;
		paymentDate = ravvedimentoDate.Date;
		Text = "Ravvedimento operoso | Verifica tributo " + taxRegime;
		ClientSize = new Size(780, 880);
		MinimumSize = new Size(750, 750);
		StartPosition = FormStartPosition.CenterParent;
		// Eleven rows: eight fixed heights, then the output box in the one percentage row that
		// takes the spare height, then the warning (48) and the button bar (42).
		mainLayout = new TableLayoutPanel
		{
			Dock = DockStyle.Fill,
			ColumnCount = 1,
			RowCount = 11,
			Padding = new Padding(12)
		};
		mainLayout.AutoScroll = true;
		float[] rowHeights = new float[8] { 90f, 160f, 24f, 58f, 45f, 170f, 45f, 30f };
		foreach (float height in rowHeights)
		{
			mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
		}
		mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
		mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 48f));
		mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 42f));
		CultureInfo culture = CultureInfo.GetCultureInfo("it-IT");
		Label headerLabel = new Label
		{
			Dock = DockStyle.Fill
		};
		headerLabel.Text = $"Configurazione tributo {imposta.ToString("N2", culture)} | Scadenza: {dueDate:dd/MM/yyyy} | Ravvedimento: {paymentDate:dd/MM/yyyy} | Codice tributo:" + Registry.Entries[taxRegime].GetCode() + " | Rif. calcolo F24: " + "PARAGRAFO B.6 – CASI DI RAVVEDIMENTO OPERoso DEI VERSAMENTI TARDIVI DI IMU E TASI.";
		mainLayout.Controls.Add(headerLabel, 0, 0);
		parametersLayout = new TableLayoutPanel
		{
			Dock = DockStyle.Fill,
			ColumnCount = 4,
			RowCount = 4
		};
		float[] parameterRowHeights = new float[4] { 40f, 40f, 30f, 50f };
		foreach (float height in parameterRowHeights)
		{
			parametersLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
		}
		parametersLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 28f));
		parametersLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 22f));
		parametersLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 28f));
		parametersLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 22f));
		parametersLayout.Controls.Add(new Label
		{
			Text = "Denominazione dei tributo:",
			Dock = DockStyle.Fill
		}, 0, 0);
		parametersLayout.Controls.Add(nameTextBox, 1, 0);
		parametersLayout.Controls.Add(new Label
		{
			Text = "Scadenza dei tributo:",
			Dock = DockStyle.Fill
		}, 2, 0);
		parametersLayout.Controls.Add(dueDatePicker, 3, 0);
		parametersLayout.Controls.Add(installmentsLabel, 0, 1);
		parametersLayout.Controls.Add(installmentsDatePicker, 1, 1);
		parametersLayout.Controls.Add(referenceLabel, 2, 1);
		parametersLayout.Controls.Add(referenceDatePicker, 3, 1);
		modeComboBox.Items.AddRange(new object[4] { "Segue norma ravvedimento", "Segue norma ravvedimento + amnistia", "Proroga Tributaria", "Esclusi da ravvedimento" });
		parametersLayout.Controls.Add(modeComboBox, 0, 2);
		parametersLayout.SetColumnSpan(modeComboBox, 2);
		parametersLayout.Controls.Add(outcomeLabel, 2, 2);
		parametersLayout.Controls.Add(outcomeDatePicker, 3, 2);
		parametersLayout.Controls.Add(amnestyLabel, 0, 3);
		parametersLayout.SetColumnSpan(amnestyLabel, 4);
		dueDatePicker.Value = dueDate;
		// The deadline for the due year seeds the installment picker and the following year's
		// deadline seeds the reference picker; a picker with no deadline stays unchecked.
		DateTime? currentDeadline = Holidays.GetDeadline(dueDate.Year);
		DateTime? nextDeadline = Holidays.GetDeadline(dueDate.Year + 1);
		if (currentDeadline.HasValue)
		{
			installmentsDatePicker.Checked = true;
			installmentsDatePicker.Value = currentDeadline.Value;
		}
		if (nextDeadline.HasValue)
		{
			referenceDatePicker.Checked = true;
			referenceDatePicker.Value = nextDeadline.Value;
		}
		// Set here because OnInstallmentsDateChanged is not yet attached when the picker value is
		// seeded above.
		if (!currentDeadline.HasValue)
		{
			amnestyLabel.Text = "Amnistia: disponibile solo con tributo annuale.";
		}
		mainLayout.Controls.Add(parametersLayout, 0, 1);
		mainLayout.Controls.Add(genericExtensionCheckBox, 0, 2);
		mainLayout.Controls.Add(localExtensionCheckBox, 0, 3);
		mainLayout.Controls.Add(codeListedCheckBox, 0, 4);
		mainLayout.Controls.Add(periodFilterPanel, 0, 5);
		mainLayout.Controls.Add(new Label
		{
			Dock = DockStyle.Fill,
			Text = "Configurazione automatica rate applicata solo da regole e avvisi del documento."
		}, 0, 6);
		Button resetButton = new Button
		{
			Text = "Reset..",
			AutoSize = true
		};
		resetButton.Click += OnResetClick;
		mainLayout.Controls.Add(resetButton, 0, 7);
		mainLayout.Controls.Add(outputTextBox, 0, 8);
		mainLayout.Controls.Add(warningLabel, 0, 9);
		FlowLayoutPanel buttonPanel = new FlowLayoutPanel
		{
			Dock = DockStyle.Fill,
			AutoSize = true,
			FlowDirection = FlowDirection.RightToLeft
		};
		Button closeButton = new Button
		{
			Text = "Chiudi",
			DialogResult = DialogResult.Cancel,
			AutoSize = true
		};
		calculateButton.Click += OnCalculateClick;
		buttonPanel.Controls.Add(closeButton);
		buttonPanel.Controls.Add(calculateButton);
		mainLayout.Controls.Add(buttonPanel, 0, 10);
		CancelButton = closeButton;
		Controls.Add(mainLayout);
		// Handlers are attached only after every control has its start value, so the setup above
		// does not trigger recalculation; ApplyDefaults and SelectedIndex below do fire them.
		nameTextBox.TextChanged += OnNameTextChanged;
		foreach (DateTimePicker picker in new DateTimePicker[3] { dueDatePicker, installmentsDatePicker, referenceDatePicker })
		{
			picker.ValueChanged += OnDateChanged;
		}
		foreach (CheckBox checkBox in new CheckBox[3] { genericExtensionCheckBox, localExtensionCheckBox, codeListedCheckBox })
		{
			checkBox.CheckedChanged += OnOptionChanged;
		}
		modeComboBox.SelectedIndexChanged += OnModeChanged;
		outcomeDatePicker.ValueChanged += OnOutcomeDateChanged;
		periodFilterPanel.AddChangedHandler(OnPeriodFilterChanged);
		// The installment picker has two ValueChanged handlers: the shared one that clears the
		// result and this one that rewrites the amnesty hint.
		installmentsDatePicker.ValueChanged += OnInstallmentsDateChanged;
		periodFilterPanel.ApplyDefaults();
		// A payment within the due year preselects the amnesty mode (1); a later year preselects
		// plain ravvedimento (0).
		modeComboBox.SelectedIndex = ((paymentDate.Year <= dueDate.Year) ? 1 : 0);
		// Run explicitly so the button and warning are right even if no handler fired during
		// setup.
		RefreshState();
		ControlTreeExtensions.ApplyAccessibilityTheme(this);
	}

	/// <summary>
	/// Puts name, due date, the three checkboxes, the outcome date, the period filter and the mode
	/// back to their start values under the updating flag, then clears the result once.
	/// </summary>
	private void OnResetClick(object sender, EventArgs e)
	{
		updating = true;
		nameTextBox.Text = "Saldo";
		dueDatePicker.Checked = false;
		dueDatePicker.Value = dueDate;
		foreach (CheckBox checkBox in new CheckBox[3] { genericExtensionCheckBox, localExtensionCheckBox, codeListedCheckBox })
		{
			checkBox.Checked = true;
		}
		outcomeDatePicker.Checked = false;
		periodFilterPanel.ApplyDefaults();
		modeComboBox.SelectedIndex = ((paymentDate.Year <= dueDate.Year) ? 1 : 0);
		updating = false;
		OnInputChanged(sender, e);
	}

	private void OnCalculateClick(object sender, EventArgs e)
	{
		// Recomputed first so a click never acts on a button state that no longer matches the
		// inputs; any warning ends the click with no output.
		RefreshState();
		if (!calculateButton.Enabled)
		{
			return;
		}
		SearchCriteria criteria = BuildCriteria();
		CultureInfo culture = CultureInfo.GetCultureInfo("it-IT");
		List<string> lines = new List<string>
		{
			$"Tributo: {nameTextBox.Text} ({taxRegime}, codice tributo F24 {criteria.TaxCode})",
			$"Scadenza: {criteria.DueDate:dd/MM/yyyy} | Versamento: {criteria.PaymentDate:dd/MM/yyyy} | Modalità: {criteria.Mode}"
		};
		EligibilityOutcome outcome = EligibilityOutcome.Eligible;
		decimal total = 0m;
		DateTime? assessment = periodFilterPanel.AssessmentDate;
		// An assessment served on or before the payment date makes the status Preclusive; with no
		// assessment date the status stays None.
		ProcedureStatus status = assessment.HasValue && assessment.Value <= criteria.PaymentDate ? ProcedureStatus.Preclusive : ProcedureStatus.None;
		// Exclusion is checked before preclusion, so an excluded tax reports LossOfBenefit even
		// when an assessment exists; only the last branch calls Build, which throws on Preclusive.
		if (criteria.Excluded)
		{
			outcome = EligibilityOutcome.LossOfBenefit;
			lines.Add("Nessun ravvedimento: il tributo è escluso dal ravvedimento operoso e si applica la sanzione piena.");
		}
		else if (status == ProcedureStatus.Preclusive)
		{
			outcome = EligibilityOutcome.ExpiredRemedy;
			lines.Add($"Nessun ravvedimento: l'accertamento notificato il {assessment:dd/MM/yyyy} preclude il ravvedimento operoso.");
		}
		else
		{
			OrderSummary summary = new ScheduleBuilder(criteria.DueDate, criteria.PaymentDate).Build(criteria, status);
			lines.AddRange(ScheduleBuilder.Describe(summary, culture));
			lines.Add($"Totale da versare: {summary.Total.ToString("N2", culture)} (codice tributo F24 {criteria.TaxCode})");
			total = summary.Total;
		}
		outputTextBox.Text = string.Join(Environment.NewLine, lines);
		// The last line becomes ResultMessage: either the refusal sentence or the "Totale da
		// versare" line.
		dataContext = new Invoice(DateTime.Today, outputTextBox.Text, taxRegime, outcome, Array.Empty<LicenseRecord>(), total, lines[lines.Count - 1])
		{
			Criteria = criteria
		};
		calculated = true;
	}

	private SearchCriteria BuildCriteria()
	{
		int mode = modeComboBox.SelectedIndex;
		// InstallmentCount is 2 when the installment picker is checked, otherwise 1; PaidAmount is
		// always 0 here, so the whole tax is the principal.
		return new SearchCriteria(taxRegime, installmentsDatePicker.Checked ? 2 : 1, taxAmount, 0m,
			dueDatePicker.Checked ? dueDatePicker.Value.Date : dueDate,
			(mode == 2 && outcomeDatePicker.Checked) ? outcomeDatePicker.Value.Date : null,
			paymentDate, modeComboBox.Text, mode, Registry.Entries[taxRegime].GetCode(),
			genericExtensionCheckBox.Checked, localExtensionCheckBox.Checked, codeListedCheckBox.Checked,
			mode == 1, mode == 3 || periodFilterPanel.Excluded);
	}

	/// <summary>
	/// Shared target of all input events: outside a reset it invalidates the stored result, clears
	/// the output box and re-runs RefreshState.
	/// </summary>
	private void OnInputChanged(object sender, EventArgs e)
	{
		if (updating)
		{
			return;
		}
		calculated = false;
		dataContext = null;
		outputTextBox.Clear();
		RefreshState();
	}

	private void OnNameTextChanged(object sender, EventArgs e) => OnInputChanged(sender, e);

	private void OnDateChanged(object sender, EventArgs e) => OnInputChanged(sender, e);

	private void OnOptionChanged(object sender, EventArgs e) => OnInputChanged(sender, e);

	private void OnModeChanged(object sender, EventArgs e) => OnInputChanged(sender, e);

	private void OnOutcomeDateChanged(object sender, EventArgs e) => OnInputChanged(sender, e);

	private void OnPeriodFilterChanged(object sender, EventArgs e) => OnInputChanged(sender, e);

	/// <summary>
	/// The amnesty hint follows whether an installment date is set, as the constructor words it.
	/// </summary>
	private void OnInstallmentsDateChanged(object sender, EventArgs e)
	{
		amnestyLabel.Text = installmentsDatePicker.Checked ? "Amnistia: disponibile solo con rate fino a due." : "Amnistia: disponibile solo con tributo annuale.";
	}

	/// <summary>
	/// Keeps the mode-dependent fields, the warning and the Calcola button in step with the inputs.
	/// </summary>
	private void RefreshState()
	{
		// Outcome date is only editable in mode 2, the amnesty hint only shows in mode 1, and both
		// deadline pickers lock in mode 3; with no selection (-1) none of these modes apply.
		int mode = modeComboBox.SelectedIndex;
		outcomeDatePicker.Enabled = mode == 2;
		amnestyLabel.Visible = mode == 1;
		installmentsDatePicker.Enabled = mode != 3;
		referenceDatePicker.Enabled = mode != 3;
		string warning = string.Empty;
		// A blank name is reported before a missing extension date; only the first problem shows,
		// and an empty warning is what enables Calcola.
		if (string.IsNullOrWhiteSpace(nameTextBox.Text))
		{
			warning = "Inserire la denominazione del tributo.";
		}
		else if (mode == 2 && !outcomeDatePicker.Checked)
		{
			warning = "Indicare la data della proroga tributaria.";
		}
		warningLabel.Text = warning;
		calculateButton.Enabled = warning.Length == 0;
	}
}

internal sealed partial class ScheduleBuilder
{
	/// <summary>
	/// Always a working day, because SetDueDate moves it; Build may override it with an extended
	/// date.
	/// </summary>
	private DateTime dueDate;

	/// <summary>
	/// Null until a payment date is set; the one-argument constructor leaves it null and Build then
	/// throws.
	/// </summary>
	private DateTime? paymentDate;

	/// <summary>
	/// Cleared and refilled with one entry by each Build call.
	/// </summary>
	private readonly List<DateRangeAmount> groups = new List<DateRangeAmount>();

	internal ScheduleBuilder(DateTime scadenzaOriginale)
	{
		SetDueDate(scadenzaOriginale.Date);
	}

	internal ScheduleBuilder(DateTime scadenzaOriginale, DateTime ravvedimentoDate)
		: this(scadenzaOriginale)
	{
		SetPaymentDate(ravvedimentoDate.Date);
	}

	internal void SetDueDate(DateTime value)
	{
		// A due date on a holiday moves to the next working day.
		dueDate = Holidays.NextWorkingDay(value.Date);
	}

	internal void SetPaymentDate(DateTime value)
	{
		paymentDate = value.Date;
	}

	/// <summary>
	/// Days late, the sanction reduced for that delay and the legal interest by period and rate. The
	/// first record is the sanction; the others are the interest rows.
	/// </summary>
	internal OrderSummary Build(SearchCriteria criteria, ProcedureStatus status = ProcedureStatus.None)
	{
		if (status == ProcedureStatus.Preclusive)
		{
			throw new InvalidOperationException("Ravvedimento precluso: è già stato notificato un atto di accertamento.");
		}
		DateTime payment = paymentDate ?? throw new InvalidOperationException("Data di versamento mancante.");
		// An extension granted by a general or local act moves the due date.
		DateTime due = criteria.ExtendedDueDate.HasValue && (criteria.GenericExtension || criteria.LocalExtension) ? Holidays.NextWorkingDay(criteria.ExtendedDueDate.Value.Date) : dueDate;
		// Principal never drops below zero, so overpayment gives a zero sanction and zero
		// interest.
		decimal principal = Math.Max(0m, criteria.TaxAmount - criteria.PaidAmount);
		// Payment on or before the due date gives 0 days, which SanctionRate turns into rate 0.
		int days = Math.Max(0, (payment - due).Days);
		(decimal rate, string band) = SanctionRate(due, payment, days, status, criteria.Excluded);
		// Example: principal 1000, 20 days late with a full rate of 30: rate 30/2/10 = 1.5,
		// penalty 15.00.
		decimal penalty = Math.Round(principal * rate / 100m, 2);
		List<TradeRecord> records = new List<TradeRecord>
		{
			new TradeRecord("Sanzione " + band, due, payment, days, rate, principal, penalty)
		};
		// Interest runs from the due date to the payment on the same principal, one row per period
		// from the rate spans, each rounded to cents before the sum below.
		foreach (InterestAccrual accrual in InterestForm.EnumeratePeriods(due, payment, RateSchedule.Spans(), true, principal))
		{
			records.Add(new TradeRecord("Interessi " + accrual.From.Year, accrual.From, accrual.To, accrual.Days, accrual.AnnualRate, principal, Math.Round(accrual.Amount, 2)));
		}
		// Skips the first record because Build always puts the sanction there.
		decimal interest = records.Skip(1).Sum(r => r.Amount);
		groups.Clear();
		groups.Add(new DateRangeAmount(payment, due, penalty));
		return new OrderSummary(criteria, days, principal, penalty, interest, principal + penalty + interest, records);
	}

	/// <summary>
	/// The outcome as the windows show it: days late, the sanction, the interest rows and their total.
	/// </summary>
	internal static List<string> Describe(OrderSummary summary, CultureInfo culture)
	{
		// Relies on Build's order: record 0 is the sanction, the rest are interest rows.
		TradeRecord sanction = summary.Records[0];
		List<string> lines = new List<string>
		{
			$"Giorni di ritardo: {summary.Days}",
			$"{sanction.Name}: {sanction.Rate.ToString("0.###", culture)}% di {summary.Principal.ToString("N2", culture)} = {summary.Penalty.ToString("N2", culture)}",
			"Interessi legali:"
		};
		foreach (TradeRecord row in summary.Records.Skip(1))
		{
			lines.Add($"  {row.StartDate:dd/MM/yyyy} - {row.EndDate:dd/MM/yyyy}: {row.Days} giorni al {row.Rate.ToString("0.00", culture)}% = {row.Amount.ToString("N2", culture)}");
		}
		lines.Add($"Totale interessi: {summary.Interest.ToString("N2", culture)}");
		return lines;
	}

	/// <summary>
	/// The sanction is 30% of the tax for violations up to 31/08/2024 and 25% after, halved within
	/// 90 days and cut to 1/15 a day within 14. Paying of one's own accord reduces the halved or full
	/// sanction by how long after the due date the payment comes; a PVC already served allows 1/5.
	/// </summary>
	internal static (decimal Rate, string Band) SanctionRate(DateTime due, DateTime payment, int days, ProcedureStatus status, bool excluded)
	{
		// Example bands with a full rate of 30: 7 days gives 30/2/15*7/10 = 0.7; 25 days 1.5; 60
		// days 15/9 ≈ 1.667; within the declaration deadline 3.75; within two years ≈ 4.286; later
		// 5.
		decimal full = due <= new DateTime(2024, 8, 31) ? 30m : 25m;
		// Checked first, so no delay yields 0 even for excluded taxes.
		if (days <= 0)
		{
			return (0m, "non dovuta (nessun ritardo)");
		}
		if (excluded)
		{
			// Excluded taxes get no voluntary reduction: with a full rate of 30, 14 days gives
			// 30/2/15*14 = 14, up to 90 days 15, beyond that 30.
			return days <= 14 ? (full / 2m / 15m * days, "piena ridotta a 1/15 per giorno") : days <= 90 ? (full / 2m, "piena ridotta alla metà") : (full, "piena");
		}
		// A served PVC overrides the day-based bands: 30 becomes 6 and 25 becomes 5.
		if (status is ProcedureStatus.Pvc or ProcedureStatus.SchemaAfterPvc)
		{
			return (full / 5m, "ridotta 1/5 (dopo PVC)");
		}
		if (days <= 14)
		{
			return (full / 2m / 15m * days / 10m, "ridotta 1/10 (sprint, per giorno)");
		}
		if (days <= 30)
		{
			return (full / 2m / 10m, "ridotta 1/10 (breve)");
		}
		if (days <= 90)
		{
			return (full / 2m / 9m, "ridotta 1/9 (entro 90 giorni)");
		}
		// With no declaration deadline for the due year, one year after the due date is used
		// instead.
		if (payment <= (Holidays.GetDeadline(due.Year) ?? due.AddYears(1)))
		{
			return (full / 8m, "ridotta 1/8 (entro la dichiarazione)");
		}
		return payment <= due.AddYears(2) ? (full / 7m, "ridotta 1/7 (entro due anni)") : (full / 6m, "ridotta 1/6 (oltre due anni)");
	}
}

internal sealed record CounterKey(long Value, bool LegalHoliday);

/// <summary>
/// Tax regimes by name, with their F24 codes (for IMU and TASI sanction and interest go under the
/// tax's own code).
/// </summary>
internal static class Registry
{
	/// <summary>
	/// Lookup is by the exact regime name under the dictionary's default ordinal comparer; any
	/// other spelling is a missing key.
	/// </summary>
	internal static readonly IReadOnlyDictionary<string, LookupKey> Entries = new Dictionary<string, LookupKey>
	{
		["IMU"] = Entry("3918", "IMU - altri fabbricati", "IMU"),
		["IMU abitazione principale"] = Entry("3912", "IMU - abitazione principale e pertinenze", "IMU"),
		["IMU terreni"] = Entry("3914", "IMU - terreni", "IMU"),
		["IMU aree fabbricabili"] = Entry("3916", "IMU - aree fabbricabili", "IMU"),
		["IMU gruppo D Stato"] = Entry("3925", "IMU - immobili del gruppo D (Stato)", "IMU"),
		["IMU gruppo D Comune"] = Entry("3930", "IMU - immobili del gruppo D (Comune)", "IMU"),
		["TASI"] = Entry("3961", "TASI - altri fabbricati", "TASI"),
		["TASI abitazione principale"] = Entry("3958", "TASI - abitazione principale e pertinenze", "TASI"),
		["TASI fabbricati rurali"] = Entry("3959", "TASI - fabbricati rurali ad uso strumentale", "TASI"),
		["TASI aree fabbricabili"] = Entry("3960", "TASI - aree fabbricabili", "TASI"),
	};

	internal static LookupKey Entry(string code, string description, string category)
	{
		// Only code, description and category vary; the other LookupKey fields are fixed at 0,
		// null and DateTime.MinValue.
		return new LookupKey(code, description, 0, null, 0, DateTime.MinValue, category);
	}
}
