/*
 * Supplies validation hooks and lazily walks a control tree.
 */
using System.Net.Http;
using System.Text.Json;
using System.Net.NetworkInformation;
using System.Windows.Forms;

interface IValidatorProvider
{
	IValidationHook GetValidator();
}

static class ControlTreeExtensions
{
	/// <summary>
	/// Pre-order and depth-first: each control comes before its children, and recursion depth
	/// equals nesting depth.
	/// </summary>
	internal static IEnumerable<Control> EnumerateControls(Control parent)
	{
		foreach (Control control in parent.Controls)
		{
			yield return control;
			foreach (Control child in EnumerateControls(control))
			{
				yield return child;
			}
		}
	}
	/// <summary>
	/// One theme pass over the control tree: every control gets an accessible name from its text
	/// when it has none, so screen readers announce it.
	/// </summary>
	internal static void ApplyAccessibilityTheme(Control root)
	{
		foreach (Control control in EnumerateControls(root))
		{
			if (string.IsNullOrEmpty(control.AccessibleName) && !string.IsNullOrEmpty(control.Text))
			{
				control.AccessibleName = control.Text;
			}
		}
	}

	/// <summary>
	/// Opens a file with the program the system associates with it; a missing file, or one that
	/// cannot be opened here, is told to the user.
	/// </summary>
	internal static void OpenFile(string path)
	{
		if (!File.Exists(path))
		{
			MessageBox.Show("File non trovato: " + path, "Apri file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return;
		}
		try
		{
			System.Diagnostics.Process.Start(path);
		}
		catch (System.ComponentModel.Win32Exception ex)
		{
			MessageBox.Show("Impossibile aprire " + path + ": " + ex.Message, "Apri file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}
}

/// <summary>
/// The main window: the inputs the calculation windows take, and a button for each window.
/// </summary>
internal sealed class MainForm : Form
{
	internal readonly ComboBox codeBox = new ComboBox { Dock = DockStyle.Fill };

	internal readonly TextBox amountBox = new TextBox { Dock = DockStyle.Fill, Text = "1000" };

	internal readonly DateTimePicker startPicker = new DateTimePicker { Format = DateTimePickerFormat.Short, Dock = DockStyle.Fill };

	internal readonly DateTimePicker endPicker = new DateTimePicker { Format = DateTimePickerFormat.Short, Dock = DockStyle.Fill };

	private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };

	internal MainForm()
	{
		Text = "Calcola ravvedimento";
		ClientSize = new Size(460, 420);
		StartPosition = FormStartPosition.CenterScreen;
		codeBox.Items.AddRange(Registry.Entries.Keys.ToArray());
		codeBox.SelectedIndex = 0;
		startPicker.Value = new DateTime(DateTime.Today.Year - 1, 12, 16);
		endPicker.Value = DateTime.Today;
		TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 5, Padding = new Padding(8) };
		layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150f));
		layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
		string[] labels = { "Tributo / codice:", "Importo:", "Scadenza / inizio:", "Versamento / fine:" };
		Control[] inputs = { codeBox, amountBox, startPicker, endPicker };
		for (int row = 0; row < inputs.Length; row++)
		{
			layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
			layout.Controls.Add(new Label { Text = labels[row], Dock = DockStyle.Fill }, 0, row);
			layout.Controls.Add(inputs[row], 1, row);
		}
		layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
		layout.Controls.Add(buttons, 0, 4);
		layout.SetColumnSpan(buttons, 2);
		Controls.Add(layout);
		AddButton("Verifica IMU/TASI", amount => new DateRangeDialog(codeBox.Text, amount, startPicker.Value, endPicker.Value));
		AddButton("Interessi legali per periodo", amount => new InterestForm(amount, startPicker.Value, endPicker.Value));
		AddButton("Cartella e nota PDF", amount => new RavvedimentoForm(codeBox.Text, amount, startPicker.Value, endPicker.Value));
		AddButton("Ravvedimento per modalità", amount => new DateAmountDialog(codeBox.Text, amount, startPicker.Value, endPicker.Value));
		AddButton("Ravvedimento a schede", amount => new InputForm(amount, DateTime.Today, codeBox.Text, startPicker.Value.Year, endPicker.Value));
		AddButton("Ravvedimento prospetto", amount => new RenewalDialog(codeBox.Text, amount, startPicker.Value, endPicker.Value));
		AddButton("Stipendi della tesoreria (arabo)", amount => new ReportEntryForm(codeBox.Text));
		AddButton("Calcolo parametrico ravvedimento", amount => new DateRangeForm(amount, startPicker.Value, endPicker.Value));
		ControlTreeExtensions.ApplyAccessibilityTheme(this);
	}

	/// <summary>
	/// A button that opens the window made from the inputs; an amount that is not a number is told.
	/// </summary>
	private void AddButton(string text, Func<decimal, Form> open)
	{
		Button button = new Button { Text = text, Width = 400 };
		button.Click += (sender, e) =>
		{
			if (!decimal.TryParse(amountBox.Text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.GetCultureInfo("it-IT"), out decimal amount))
			{
				MessageBox.Show(this, "Importo non valido.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			using Form window = open(amount);
			window.ShowDialog(this);
		};
		buttons.Controls.Add(button);
	}
}

internal static class Program
{
	[STAThread]
	private static void Main()
	{
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);
		CheckForUpdate();
		if (Licensed(() =>
		{
			using ActivationForm activation = new ActivationForm();
			return activation.ShowDialog();
		}))
		{
			Application.Run(new MainForm());
		}
	}

	/// <summary>
	/// The licence check at the start: a stored token that passes for this device, or else a
	/// registration that ends with OK.
	/// </summary>
	internal static bool Licensed(Func<DialogResult> register)
	{
		return LicenseManager.CheckLicense(LicenseManager.LoadActivationToken(), LicenseManager.GetDeviceHash(), false).IsValid() || register() == DialogResult.OK;
	}

	internal static Version CurrentVersion => typeof(Program).Assembly.GetName().Version;

	/// <summary>
	/// The update check run at start: a newer release that the update service (the ServerUrl setting)
	/// describes is announced and, on OK, downloaded, checked and started; any failure is told and nothing
	/// is started. Cancel, no newer release or a service that does not answer go on without a word.
	/// </summary>
	private static void CheckForUpdate()
	{
		using HttpClient http = new HttpClient { BaseAddress = new Uri(RavvedimentoCalc.Properties.Settings.Default.ServerUrl) };
		RavvedimentoCalc.ApplicationUpdate update = FindUpdate(http);
		if (update is null)
		{
			return;
		}
		using (UpdateAvailableForm form = new UpdateAvailableForm(CurrentVersion, update))
		{
			if (form.ShowDialog() != DialogResult.OK)
			{
				return;
			}
		}
		try
		{
			System.Diagnostics.Process.Start(Download(http, update));
		}
		catch (Exception ex)
		{
			MessageBox.Show("Aggiornamento non installato: " + ex.Message, "Aggiornamento", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	/// <summary>
	/// The release description at "update", when it is available and newer than this program; null
	/// otherwise, and when the service gives no description within a few seconds.
	/// </summary>
	internal static RavvedimentoCalc.ApplicationUpdate FindUpdate(HttpClient http)
	{
		try
		{
			using CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(3));
			RavvedimentoCalc.ApplicationUpdate update = System.Net.Http.Json.HttpClientJsonExtensions.GetFromJsonAsync<RavvedimentoCalc.ApplicationUpdate>(http, "update", timeout.Token).GetAwaiter().GetResult();
			return update is { Available: true } && Version.Parse(update.Version) > CurrentVersion ? update : null;
		}
		catch (Exception)
		{
			return null;
		}
	}

	/// <summary>
	/// Downloads the package to a temporary file, checks its size, SHA-256 and signer key, and gives its path.
	/// </summary>
	internal static string Download(HttpClient http, RavvedimentoCalc.ApplicationUpdate update)
	{
		byte[] package = http.GetByteArrayAsync(update.Url).GetAwaiter().GetResult();
		if (package.LongLength != update.SizeBytes)
		{
			throw new InvalidDataException("La dimensione del pacchetto scaricato non corrisponde.");
		}
		if (!string.Equals(Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(package)), update.Sha256, StringComparison.OrdinalIgnoreCase))
		{
			throw new InvalidDataException("L'impronta SHA-256 del pacchetto scaricato non corrisponde.");
		}
		string path = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(http.BaseAddress, update.Url).LocalPath));
		File.WriteAllBytes(path, package);
		if (!string.Equals(AuthenticodeHelper.ComputeSignerKeyHash(path), update.PublisherKey, StringComparison.OrdinalIgnoreCase))
		{
			throw new InvalidDataException("Il pacchetto non è firmato con la chiave dell'editore.");
		}
		return path;
	}
}
