/*
 * A Windows Forms dialog that builds its layout in code. When shown, it asks an ActivationClient
 * for release information, and it lets the user request access or validate it. Loading, requesting
 * or validating, and resetting share the _busy flag, so only one runs at a time. Each of them ends
 * in a finally block that refreshes the buttons, or releases owned resources if the form was
 * disposed while it ran. A timer re-validates while a request is pending. MessageText builds the
 * status and consent texts from LicenseManager, and VersionPanel shows the program version and
 * device hash.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

internal sealed partial class UpdateForm : Form
{
    /// <summary>
    /// Comes from the caller, or is created here; _ownsClient records which, so ReleaseOwned
    /// disposes only a client this form created.
    /// </summary>
    private readonly ActivationClient _client;
    private readonly bool _ownsClient;
    /// <summary>
    /// Receives the outcome of every operation; it turns dark green once a licence is confirmed.
    /// </summary>
    private readonly Label _statusLabel = new()
    {
        Name = TextLookup.bmz(1156056950),
        AutoSize = true,
        Dock = DockStyle.Top,
        ForeColor = Color.DarkBlue
    };
    private readonly Label _versionLabel = new()
    {
        Name = TextLookup.bmz(1156056835),
        AutoSize = true,
        Dock = DockStyle.Top
    };
    private readonly CheckBox _consentCheckBox = new()
    {
        Name = TextLookup.bmz(1156056856),
        Text = TextLookup.bmz(1156056884),
        AutoSize = false
    };
    /// <summary>
    /// Starts disabled; UpdateButtons at the end of the constructor sets its real state.
    /// </summary>
    private readonly Button _requestButton = new()
    {
        Name = TextLookup.bmz(1156061195),
        Text = TextLookup.bmz(1156061211),
        Width = 190,
        Height = 36,
        Enabled = false
    };
    private readonly Button _verifyButton = new()
    {
        Name = TextLookup.bmz(1156061232),
        Text = TextLookup.bmz(1156061390),
        Width = 180,
        Height = 36
    };
    private readonly Button _resetButton = new()
    {
        Text = TextLookup.bmz(1156061415),
        Width = 240,
        Height = 36
    };
    /// <summary>
    /// Polls every 15 s. It is started only while a request is pending and stopped once
    /// IsLicensed() reports true or the request is reset.
    /// </summary>
    private readonly System.Windows.Forms.Timer _pollTimer = new()
    {
        Interval = 15_000
    };
    /// <summary>
    /// Its token is passed to every client call. Dispose cancels it so a pending call can end
    /// early, and only ReleaseOwned disposes it.
    /// </summary>
    private readonly CancellationTokenSource _cancellation = new();
    private readonly StorageLocation _storage;
    /// <summary>
    /// Set while an async operation runs. Each operation returns at once if it is set, so clicks,
    /// timer ticks and the Shown load never overlap. Dispose also reads it to decide whether to
    /// defer ReleaseOwned.
    /// </summary>
    private bool _busy;
    private bool _releaseAvailable;
    /// <summary>
    /// Makes ReleaseOwned run at most once and makes Dispose skip its work after that.
    /// </summary>
    private bool _closed;
    private bool _licensed;

    /// <summary>
    /// Uses a StorageLocation built with two null arguments when none is supplied.
    /// </summary>
    internal UpdateForm(ActivationClient client = null) : this(client, new StorageLocation(null, null)) { }

    internal UpdateForm(ActivationClient client, StorageLocation storage)
    {
        _storage = storage;
        _client = client ?? new ActivationClient();
        // A null argument means the client was created here and belongs to this form.
        _ownsClient = client == null;
        Text = $"{TextLookup.bmz(1156061319)}";
        Name = TextLookup.bmz(1156061540);
        ClientSize = new Size(760, 640);
        MinimumSize = new Size(390, 350);
        StartPosition = FormStartPosition.CenterParent;
        Font = new Font(TextLookup.bmz(1156140481), 10F);
        BackColor = Color.FromArgb(243, 246, 251);

        // Row 0 takes all remaining height for the scrolling content; row 1 sizes itself to the
        // action buttons.
        TableLayoutPanel root = new() { Dock = DockStyle.Fill, Padding = new Padding(18), ColumnCount = 1, RowCount = 2 };
        root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        root.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        Panel scrollPanel = new() { Name = TextLookup.bmz(1156061563), Dock = DockStyle.Fill, AutoScroll = true };

        // Docked to the top and auto-sizing inside the AutoScroll panel, so content taller than
        // the panel can be scrolled.
        TableLayoutPanel grid = new() { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, ColumnCount = 1 };
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        AddRow(new Label { Name = TextLookup.bmz(1156061468), AutoSize = true, Font = new Font(Font, FontStyle.Bold), Text = $"{TextLookup.bmz(1156061481)}" });
        AddRow(new Label { Name = TextLookup.bmz(1156061668), AutoSize = true, Text = $"{TextLookup.bmz(1156061694)}" });
        _versionLabel.Text = MessageText.LicenseStatus();
        AddRow(_versionLabel);
        AddRow(new Label { Name = TextLookup.bmz(1156061699), AutoSize = true, Text = $"{TextLookup.bmz(1156061727)}" });
        AddRow(VersionPanel.Create(this));
        AddRow(_consentCheckBox);
        _statusLabel.Text = $"{TextLookup.bmz(1156062109)}";
        AddRow(_statusLabel);
        AddRow(new Label { Name = TextLookup.bmz(1156062332), AutoSize = true, Text = $"{TextLookup.bmz(1156062227)}" });

        scrollPanel.Controls.Add(grid);
        root.Controls.Add(scrollPanel, 0, 0);

        FlowLayoutPanel actions = new() { Name = TextLookup.bmz(1156062529), Dock = DockStyle.Top, AutoSize = true, WrapContents = true };
        Button close = new() { Text = $"{TextLookup.bmz(1156177580)}", Width = 95, Height = 36, DialogResult = DialogResult.Cancel };
        actions.Controls.AddRange([_requestButton, _verifyButton, close, _resetButton]);
        root.Controls.Add(actions, 0, 1);
        Controls.Add(root);
        CancelButton = close;

        // Keeps the grid one pixel narrower than the panel's client area, so rows follow the
        // dialog's width as it is resized.
        scrollPanel.SizeChanged += (_, _) => grid.Width = scrollPanel.ClientSize.Width - 1;
        // The check box does not auto-size, so its size is recomputed when its font changes and
        // once the form is shown and the grid has its final width.
        _consentCheckBox.FontChanged += (_, _) => FitCheckBox();
        Shown += (_, _) => FitCheckBox();

        // RowCount is raised first, so RowCount - 1 is the index of the row just added.
        void AddRow(Control control)
        {
            grid.RowCount++;
            grid.RowStyles.Add(new RowStyle());
            grid.Controls.Add(control, 0, grid.RowCount - 1);
        }

        // Sizes the check box to the grid width minus its margins, and to the height of its
        // wrapped text. Text is measured 24 pixels narrower than the box, plus 8 pixels of height.
        // For example, a 700 px grid with 6 px of margins gives width 694, measured at 670; text
        // 40 px high makes the box 694×48.
        void FitCheckBox()
        {
            int width = Math.Max(grid.ClientSize.Width - _consentCheckBox.Margin.Horizontal, 1);
            Size textSize = TextRenderer.MeasureText(_consentCheckBox.Text, _consentCheckBox.Font,
                new Size(Math.Max(width - 24, 1), 0), TextFormatFlags.WordBreak);
            _consentCheckBox.Size = new Size(width, textSize.Height + 8);
        }

        // This handler also serves FormClosed; the type of the event args tells the two apart.
        _consentCheckBox.CheckedChanged += OnConsentOrClosed;
        // Sets the initial enabled states before any handler can fire.
        UpdateButtons();
        Shown += OnShown;
        _requestButton.Click += RequestButton_Click;
        _verifyButton.Click += VerifyButton_Click;
        _pollTimer.Tick += PollTimer_Tick;
        _resetButton.Click += ResetButton_Click;
        FormClosed += OnConsentOrClosed;
    }

    /// <summary>
    /// The consent box and the closing of the form: a tick changes which buttons are on; closing
    /// stops the polling.
    /// </summary>
    private void OnConsentOrClosed(object sender, EventArgs e)
    {
        // Closing stops polling, so no tick starts another validation after the form is gone.
        if (e is FormClosedEventArgs)
            _pollTimer.Stop();
        else
            UpdateButtons();
    }

    /// <summary>
    /// True once a licence has arrived.
    /// </summary>
    private bool IsLicensed() => _licensed;

    private void SetLicensed(bool licensed) => _licensed = licensed;

    /// <summary>
    /// Nothing runs while busy or once licensed. A new request needs the consent box ticked, a
    /// pending one can be sent again or reset; verify is always there.
    /// </summary>
    private void UpdateButtons()
    {
        // For example, idle with nothing pending and the box unticked: only the consent box and
        // verify are enabled. Ticking the box enables the request button.
        bool idle = !_busy && !IsLicensed();
        bool pending = _client.HasStoredLicense();
        _consentCheckBox.Enabled = idle && !pending;
        _requestButton.Enabled = idle && (pending || _consentCheckBox.Checked);
        _verifyButton.Enabled = idle;
        _resetButton.Enabled = idle && pending;
    }

    /// <summary>
    /// Releases what the form owns, once: the cancellation source and a client it created.
    /// </summary>
    private void ReleaseOwned()
    {
        if (_closed)
            return;
        _closed = true;
        _cancellation.Dispose();
        if (_ownsClient)
            _client.Dispose();
    }

    /// <summary>
    /// If the form is disposed mid-operation, the awaited call may still finish, and its finally
    /// block must not touch controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // When an operation is still running, ReleaseOwned() is left to that operation's finally
        // block, which calls it once IsDisposed is true.
        if (disposing && !_closed)
        {
            // Cancelling before ReleaseOwned lets a running call see the cancellation while the
            // source still exists.
            _pollTimer.Dispose();
            _cancellation.Cancel();
            if (!_busy)
                ReleaseOwned();
        }

        // Runs in every case, including when disposing is false.
        base.Dispose(disposing);
    }

    /// <summary>
    /// The async void handlers only forward to methods that catch their own errors inside try
    /// blocks.
    /// </summary>
    private async void OnShown(object sender, EventArgs e)
    {
        await LoadReleaseAsync();
    }

    private async void RequestButton_Click(object sender, EventArgs e)
    {
        await CheckAccessAsync(true);
    }

    private async void VerifyButton_Click(object sender, EventArgs e)
    {
        await CheckAccessAsync(false);
    }

    /// <summary>
    /// Polling only validates; it never starts a new request.
    /// </summary>
    private async void PollTimer_Tick(object sender, EventArgs e)
    {
        await CheckAccessAsync(false);
    }

    private async void ResetButton_Click(object sender, EventArgs e)
    {
        await ResetRequestAsync();
    }

    private async Task LoadReleaseAsync()
    {
        if (_busy)
            return;

        _busy = true;
        UpdateButtons();
        try
        {
            ReleaseInfo release = await _client.CheckServerAsync(_cancellation.Token);
            // The form may have closed during the await; controls are then left alone.
            if (IsDisposed)
                return;
            _releaseAvailable = release.IsAvailable();
            _statusLabel.Text = release.GetMessage();
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            if (!IsDisposed)
                _statusLabel.Text = $"{TextLookup.bmz(1156056359)}";
        }
        finally
        {
            // Cleared before UpdateButtons, so the buttons show the idle state.
            _busy = false;
            if (IsDisposed)
                ReleaseOwned();
            else
                UpdateButtons();
        }

        // The initial check runs only when _client.HasStoredLicense() is true and the form is still
        // open.
        if (IsDisposed || !_client.HasStoredLicense())
            return;
        // Runs after the finally block has cleared _busy; called from inside try, it would return
        // immediately.
        await CheckAccessAsync(false);
    }

    private async Task ResetRequestAsync()
    {
        if (_busy || IsLicensed())
            return;

        _busy = true;
        UpdateButtons();
        try
        {
            // Clears the pending request; on success, polling stops because nothing remains to
            // validate.
            await _client.ReleaseDeviceAsync(_cancellation.Token);
            if (!IsDisposed)
            {
                _pollTimer.Stop();
                _statusLabel.Text = $"{TextLookup.bmz(1156056226)}";
            }
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            if (!IsDisposed)
                _statusLabel.Text = $"{TextLookup.bmz(1156056385)}";
        }
        finally
        {
            _busy = false;
            if (IsDisposed)
                ReleaseOwned();
            else
                UpdateButtons();
        }
    }

    /// <summary>
    /// With requestNew true, it calls ActivateDeviceAsync; otherwise it calls ValidateLicenseAsync.
    /// Consent is needed only for a new request when nothing is pending.
    /// </summary>
    private async Task CheckAccessAsync(bool requestNew)
    {
        if (_busy || IsLicensed())
            return;

        // With a request already pending, requestNew skips the consent steps and sends the
        // activation again.
        if (requestNew && !_client.HasStoredLicense())
        {
            // Returns before _busy is set, so no cleanup is needed.
            if (!_consentCheckBox.Checked)
            {
                _statusLabel.Text = $"{TextLookup.bmz(1156056471)}";
                return;
            }

            try
            {
                // Consent is stored before the network call, and a failure to store it stops the
                // request.
                _storage.RecordConsent(true, TextLookup.bmz(1156056618), MessageText.ConsentText());
            }
            catch (Exception exception) when (exception is not OutOfMemoryException)
            {
                _statusLabel.Text = $"{TextLookup.bmz(1156056637)}";
                return;
            }
        }

        _busy = true;
        UpdateButtons();
        try
        {
            Attachment result = requestNew
                ? await _client.ActivateDeviceAsync(_cancellation.Token)
                : await _client.ValidateLicenseAsync(_cancellation.Token);
            if (IsDisposed)
                return;
            _statusLabel.Text = result.Message;
            // Result.Success alone decides whether the form counts as licensed from now on.
            SetLicensed(result.Success);
            // UseShellExecute lets the operating system open the URI with its associated handler.
            if (result.Link is not null)
                Process.Start(new ProcessStartInfo(result.Link.AbsoluteUri) { UseShellExecute = true });

            if (IsLicensed())
            {
                _pollTimer.Stop();
                _statusLabel.ForeColor = Color.DarkGreen;
                // Rereads the status line from LicenseManager so it shows the stored licence after
                // success.
                _versionLabel.Text = MessageText.LicenseStatus();
            }
            else if (_client.HasStoredLicense())
            {
                // Polling continues while IsLicensed() is false and the client still reports
                // HasStoredLicense().
                _pollTimer.Start();
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (InvalidOperationException exception)
        {
            // Its message goes to the user unchanged, unlike other failures, which get a fixed
            // text.
            if (!IsDisposed)
                _statusLabel.Text = exception.Message;
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            if (!IsDisposed)
                _statusLabel.Text = $"{TextLookup.bmz(1156056714)}";
        }
        finally
        {
            // Same ending as the other operations: clear _busy, then release owned resources if
            // disposed, else refresh the buttons.
            _busy = false;
            if (IsDisposed)
                ReleaseOwned();
            else
                UpdateButtons();
        }
    }
}

/// <summary>
/// Builds user-facing texts from stored licence data.
/// </summary>
internal static class MessageText
{
    /// <summary>
    /// The licence status line: until when the stored licence holds on this device, or that there
    /// is none.
    /// </summary>
    internal static string LicenseStatus()
    {
        // Checks the stored activation token against this device's hash.
        CounterKey key = LicenseManager.CheckLicense(LicenseManager.LoadActivationToken(), LicenseManager.GetDeviceHash(), false);
        // The expiry is in Unix seconds; it is shown as a local short date.
        return key.IsValid()
            ? "Licenza attiva fino al " + DateTimeOffset.FromUnixTimeSeconds(key.GetExpiry()).ToLocalTime().ToString("d")
            : "Nessuna licenza attiva su questo dispositivo.";
    }

    /// <summary>
    /// The text the user consents to with the box, recorded with the consent.
    /// </summary>
    internal static string ConsentText()
    {
        // The same text is saved with the consent record in CheckAccessAsync.
        return "Acconsento all'invio dell'identificativo di questo dispositivo al server delle licenze per la richiesta di accesso.";
    }
}

/// <summary>
/// Builds the version and device row of the dialog.
/// </summary>
internal static class VersionPanel
{
    /// <summary>
    /// The program version and this device's identifier, as sent to the licence server.
    /// </summary>
    internal static Control Create(Form owner)
    {
        // Two lines: the owner form's ProductVersion and the device hash from LicenseManager.
        return new Label { AutoSize = true, Text = $"Versione: {owner.ProductVersion}\r\nDispositivo: {LicenseManager.GetDeviceHash()}" };
    }
}
