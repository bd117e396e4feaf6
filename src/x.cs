using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

/// <summary>
/// Positional record, so two criteria with the same field values compare equal.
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

internal sealed record Invoice(DateTime DecisionDate, string SourceText, string DetectedPath, Classification Trace, IReadOnlyList<LicenseRecord> Segments, decimal TotaleDovuto, string ResultMessage)
{
	public SearchCriteria Criteria { get; init; }
}

internal static class ServiceEndpoints
{
	internal static readonly Uri BaseUri = new Uri("https://www.ilsole24ore.com/art/");
}

internal sealed record Statement(DateTime DecisionDate, string SourceText, string DetectedPath, IReadOnlyList<LookupKey3> Segments, decimal TotaleDovuto)
{
	public SearchCriteria Criteria { get; init; }

	public string Title { get; init; } = string.Empty;

	public string Description { get; init; } = string.Empty;

	public string Remarks { get; init; } = string.Empty;
}

internal sealed partial class DateRangeDialog : Form
{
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

	private bool updating;

	private bool calculated;

	private readonly CheckBox genericExtensionCheckBox;

	private readonly CheckBox localExtensionCheckBox;

	private readonly CheckBox codeListedCheckBox;

	private readonly TextBox outputTextBox;

	private readonly Label warningLabel;

	private readonly Button calculateButton;

	private DataContext dataContext;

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
		// Time of day is dropped so later year and date comparisons depend only on the calendar
		// day.
		dueDate = scadenzaOriginale.Date;
		paymentDate = ravvedimentoDate.Date;
		Text = "Ravvedimento operoso | Verifica tributo " + taxRegime;
		ClientSize = new Size(780, 880);
		MinimumSize = new Size(750, 750);
		StartPosition = FormStartPosition.CenterParent;
		mainLayout = new TableLayoutPanel
		{
			Dock = DockStyle.Fill,
			ColumnCount = 1,
			RowCount = 11,
			Padding = new Padding(12)
		};
		mainLayout.AutoScroll = true;
		// The eight absolute heights fill rows 0 to 7. Row 8 takes the percent style so the output
		// box absorbs any resize. Rows 9 and 10 hold the warning and the buttons, for 11 rows in
		// total to match RowCount.
		float[] rowHeights = new float[8] { 90f, 45f, 24f, 58f, 45f, 170f, 45f, 30f };
		foreach (float height in rowHeights)
		{
			mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
		}
		mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
		mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 48f));
		mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 42f));
		// Italian formatting for the header amount, e.g. 1234.5 with "N2" gives "1.234,50".
		CultureInfo culture = CultureInfo.GetCultureInfo("it-IT");
		Label headerLabel = new Label
		{
			Dock = DockStyle.Fill
		};
		// Expects taxRegime to be a key of Registry.Entries.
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
		// Two label/field pairs at 28% and 22%, summing to 100%.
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
		// Item order defines the mode index used in the constructor default, so reordering these
		// entries changes which mode starts selected.
		modeComboBox.Items.AddRange(new object[4] { "Segue norma ravvedimento", "Segue norma ravvedimento + amnistia", "Proroga Tributaria", "Esclusi da ravvedimento" });
		parametersLayout.Controls.Add(modeComboBox, 0, 2);
		// The combo covers the label and field columns of the left pair.
		parametersLayout.SetColumnSpan(modeComboBox, 2);
		parametersLayout.Controls.Add(outcomeLabel, 2, 2);
		parametersLayout.Controls.Add(outcomeDatePicker, 3, 2);
		parametersLayout.Controls.Add(amnestyLabel, 0, 3);
		// The hint spans all four columns because its text can be long.
		parametersLayout.SetColumnSpan(amnestyLabel, 4);
		dueDatePicker.Value = paymentDate;
		// Both pickers are filled before their ValueChanged handlers are attached further down, so
		// this setup triggers no recalculation. A picker stays unchecked when no deadline exists
		// for that year.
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
		// Without a deadline for the due year, the amnesty hint switches to the annual-tax
		// wording.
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
		// With right-to-left flow, the button added first (Chiudi) ends up rightmost.
		buttonPanel.Controls.Add(calculateButton);
		mainLayout.Controls.Add(buttonPanel, 0, 10);
		// Escape closes the dialog through the close button, which returns Cancel.
		CancelButton = closeButton;
		Controls.Add(mainLayout);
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
		// The installments picker also has its own handler, attached after the shared one, so both
		// run on a change.
		installmentsDatePicker.ValueChanged += OnInstallmentsDateChanged;
		// Runs after the change handler is registered on the panel.
		periodFilterPanel.ApplyDefaults();
		// Runs after the SelectedIndexChanged handler is attached, so the initial choice goes
		// through OnModeChanged. Index 1 (ravvedimento plus amnesty) is the default only when the
		// payment falls in or before the due year, e.g. due 2023 and paid 2023; a payment in 2024
		// selects index 0.
		modeComboBox.SelectedIndex = ((paymentDate.Year <= dueDate.Year) ? 1 : 0);
		RefreshState();
		ControlTreeExtensions.ApplyAccessibilityTheme(this);
	}
}

internal sealed partial class ScheduleBuilder
{
	private DateTime dueDate;

	private DateTime? paymentDate;

	private readonly List<RecordGroup> groups = new List<RecordGroup>();

	internal ScheduleBuilder(DateTime scadenzaOriginale)
	{
		// Only the date part is kept, matching how the dialog normalizes its dates.
		SetDueDate(scadenzaOriginale.Date);
	}

	/// <summary>
	/// Chains to the single-date constructor so the due date is set before the payment date.
	/// </summary>
	internal ScheduleBuilder(DateTime scadenzaOriginale, DateTime ravvedimentoDate)
		: this(scadenzaOriginale)
	{
		SetPaymentDate(ravvedimentoDate.Date);
	}
}

internal sealed record CounterKey(long Value, bool LegalHoliday);
