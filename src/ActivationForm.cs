/*
 * Registers an email for this device with a web service and stores the returned activation token.
 * The constructor enlarges the designer layout and adds a second button whose async click handler
 * posts the email and LicenseManager's device hash. On success it reads a token from the reply,
 * validates it through LicenseManager, compares its device_hash with the hash that was sent, saves
 * it and closes with DialogResult.OK. Error replies become dialogs, and two 409 codes get their
 * own text. The designer's button instead opens UpdateForm modally, and a missing DeviceIdentity
 * at construction shows an error and closes the form.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Http.Headers;
using System.Windows.Forms;

public sealed partial class ActivationForm : Form
{
    /// <summary>
    /// One client per form instance, reused by every click of the registration button.
    /// </summary>
    private readonly HttpClient httpClient = new HttpClient();

    private System.ComponentModel.IContainer components = null;

    private Label label1;

    private TextBox textBoxEmail;

    private Label label2;

    private Button buttonRegister;

    private Label labelVersion;

    private Label labelResult;

    public ActivationForm()
    {
        this.InitializeComponent();
        // The designer sets a 500 by 140 client area, so this makes it 500 by 245, leaving room
        // for the added button at y 142 and the label at y 187.
        base.ClientSize = new Size(base.ClientSize.Width, base.ClientSize.Height + 105);
        Button value = new Button
        {
            Name = "btnRegistraUtente",
            Text = "Registra utente e richiedi licenza",
            Width = 300,
            Height = 32,
            Location = new Point(142, 142)
        };
        // The handler starts on the UI thread and each await resumes there, so the label and
        // MessageBox calls after the HTTP calls touch controls from the thread that owns them.
        value.Click += async delegate
        {
            this.buttonRegister.Enabled = false;
            this.labelVersion.Text = "Invio della richiesta...";
            // Only empty or whitespace-only input is rejected before sending: for example, "  "
            // trims to "" and stops here.
            string email = this.textBoxEmail.Text.Trim();
            if (string.IsNullOrWhiteSpace(email))
            {
                MessageBox.Show("Inserire un indirizzo email valido.", "Registrazione non completata", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.buttonRegister.Enabled = true;
            }
            else
            {
                // The device hash is sent as licenseKey and kept so it can be compared with the
                // token's device_hash later.
                string licenseKey = LicenseManager.GetDeviceHash();
                // The anonymous object is serialized with default options, so the JSON keys are
                // exactly email, licenseKey and phone.
                string text = JsonSerializer.Serialize(new
                {
                    email,
                    licenseKey,
                    phone = "0000000000"
                });
                try
                {
                    // The endpoint is LicenseManager's base URL with the fixed service path
                    // appended.
                    string uri = LicenseManager.GetServiceBaseUrl() + "/AuthService.svc/RegisterUser";
                    // Connection failures and timeouts throw here and are reported by the outer
                    // catch.
                    HttpResponseMessage httpResponseMessage = await this.httpClient.PostAsync(uri, new StringContent(text, Encoding.UTF8, "application/json"));
                    string text2 = await httpResponseMessage.Content.ReadAsStringAsync();
                    // For a non-2xx reply the body has already been read, so its JSON can supply a
                    // code and a message.
                    if (!httpResponseMessage.IsSuccessStatusCode)
                    {
                        // text3 starts as the raw body and is replaced only by a string message
                        // field; text4 stays null unless the body has a string code field.
                        string text3 = text2;
                        string text4 = null;
                        // A parse error is swallowed, so a body that is not JSON, such as an HTML
                        // page, still reaches the generic dialog with the raw text.
                        try
                        {
                            using JsonDocument jsonDocument = JsonDocument.Parse(text2);
                            JsonElement rootElement = jsonDocument.RootElement;
                            if (rootElement.TryGetProperty("code", out var value2) && value2.ValueKind == JsonValueKind.String)
                            {
                                text4 = value2.GetString();
                            }
                            rootElement = jsonDocument.RootElement;
                            if (rootElement.TryGetProperty("message", out var value3) && value3.ValueKind == JsonValueKind.String)
                            {
                                text3 = value3.GetString();
                            }
                        }
                        catch
                        {
                        }
                        // Only a 409 with one of these two codes, compared ignoring case, gets a
                        // dedicated dialog; a 409 with any other code, or with none, goes to the
                        // generic branch.
                        if (httpResponseMessage.StatusCode == HttpStatusCode.Conflict && string.Equals(text4, "LICENSE_ALREADY_REGISTERED_FOR_DIFFERENT_USER", StringComparison.OrdinalIgnoreCase))
                        {
                            MessageBox.Show("Questa licenza risulta già associata a un altro utente operativo.\r\nNon è possibile registrare un nuovo account o richiedere una nuova licenza con questa licenza.\r\nContattare 2D Group per verificare o gestire l'associazione.", "Licenza già assegnata", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else if (httpResponseMessage.StatusCode == HttpStatusCode.Conflict && string.Equals(text4, "LICENSE_ACTIVATION_LOCKED_FOR_EXISTING_REGISTRATION", StringComparison.OrdinalIgnoreCase))
                        {
                            MessageBox.Show("Questa licenza è già associata a Jalroto.\r\nPer attivare Calcolatore Ravvedimento sono necessarie login e password di Jalroto.\r\nCompletare l'accesso e premere 'Attiva licenza'.", "Registrazione interrotta", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            // Shows the server's message field, or the raw body when no string
                            // message was found.
                            MessageBox.Show("Registrazione non completata. " + (text3 ?? text2), "Registrazione non completata", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        this.labelVersion.Text = "Registrazione non completata.";
                        this.buttonRegister.Enabled = true;
                    }
                    else
                    {
                        using JsonDocument jsonDocument2 = JsonDocument.Parse(text2);
                        JsonElement rootElement2 = jsonDocument2.RootElement;
                        // A success body that is not JSON makes Parse throw into the outer catch;
                        // a JSON body without a token property is reported separately here.
                        if (!rootElement2.TryGetProperty("token", out var value4))
                        {
                            MessageBox.Show("Registrazione completata, ma il servizio non ha restituito il token attivante.\r\nContattare l'assistenza.", "Registrazione non completata", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            this.buttonRegister.Enabled = true;
                        }
                        else
                        {
                            // GetString returns null for a JSON null and throws for kinds such as
                            // a number; the outer catch reports the throw.
                            string text5 = value4.GetString();
                            // Device identity is checked again here, after the network round trip.
                            if (!DeviceIdentity.IsAvailable())
                            {
                                MessageBox.Show("Dispositivo non identificato. Riprovare.", "Registrazione non completata", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                this.buttonRegister.Enabled = true;
                            }
                            else
                            {
                                // On success, TryValidateToken hands back a parsed document, which
                                // the using block below disposes; on failure, its error text is
                                // shown.
                                if (!LicenseManager.TryValidateToken(text5, out var document, out var error))
                                {
                                    MessageBox.Show("Token ricevuto non valido. " + error, "Registrazione non completata", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                    this.buttonRegister.Enabled = true;
                                }
                                else
                                {
                                    using (document)
                                    {
                                        JsonElement rootElement3 = document.RootElement;
                                        // A missing device_hash passes. Only a value that differs
                                        // ignoring case is rejected, so "ABC" against "abc" is
                                        // accepted. The return still runs the finally block.
                                        if (rootElement3.TryGetProperty("device_hash", out var value5) && !string.Equals(value5.GetString(), licenseKey, StringComparison.OrdinalIgnoreCase))
                                        {
                                            MessageBox.Show("Dispositivo non corrispondente. Riprovare.", "Registrazione non completata", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                            this.buttonRegister.Enabled = true;
                                            return;
                                        }
                                        rootElement3 = document.RootElement;
                                        if (rootElement3.TryGetProperty("valid_until", out var value6) && value6.ValueKind == JsonValueKind.String)
                                        {
                                            value6.GetString();
                                        }
                                    }
                                    // Runs only after the document has been disposed; it stores
                                    // the raw token string.
                                    LicenseManager.SaveActivationToken(text5);
                                    MessageBox.Show("Utente registrato correttamente.\r\nLicenza attivata.\r\n\r\nIl programma sarà utilizzabile per 30 giorni. Successivamente sarà richiesto un nuovo rinnovo tramite il servizio registrazione.example", "Registrazione", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    // Setting DialogResult lets the caller of ShowDialog see OK,
                                    // and Close ends the modal loop.
                                    base.DialogResult = DialogResult.OK;
                                    base.Close();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Network errors, a non-JSON success body and GetString type errors all end up
                    // in this one dialog.
                    MessageBox.Show("Impossibile contattare il servizio di registrazione.\r\n" + ex.Message, "Registrazione non completata", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                finally
                {
                    // Runs on every exit from the try, including the early return inside the using
                    // block.
                    this.buttonRegister.Enabled = true;
                    this.labelVersion.Text = "Registrazione non completata.";
                }
            }
        };
        // The added controls are placed below the designer's controls, inside the height added
        // above.
        base.Controls.Add(value);
        base.Controls.Add(new Label
        {
            Text = "Dopo la registrazione: progettista, licenza attiva per 30 giorni, poi rinnovo.",
            AutoSize = true,
            Location = new Point(50, 187)
        });
        // Replaces the designer text; labelResult is hidden because it sits at the same point,
        // (50, 118), as labelVersion.
        this.labelVersion.Text = "Registrazione richiede email e licenza Free Edition gratuita.";
        this.labelResult.Visible = false;
        // Checked once at construction; the click handler checks again before it uses a token.
        if (!DeviceIdentity.IsAvailable())
        {
            MessageBox.Show("Dispositivo non identificato.", "Registrazione non completata", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            base.Close();
        }
    }

    /// <summary>
    /// Designer layout: a fixed, non-maximizable dialog centred on screen, which the constructor
    /// later enlarges.
    /// </summary>
    private void InitializeComponent()
    {
        this.label1 = new Label();
        this.textBoxEmail = new TextBox();
        this.label2 = new Label();
        this.buttonRegister = new Button();
        this.labelVersion = new Label();
        this.labelResult = new Label();
        base.SuspendLayout();
        this.label1.AutoSize = true;
        this.label1.Location = new Point(50, 24);
        this.label1.Text = "Email:";
        this.textBoxEmail.Location = new Point(142, 21);
        this.textBoxEmail.Size = new Size(300, 23);
        this.label2.AutoSize = true;
        this.label2.Location = new Point(50, 56);
        this.label2.Text = "Utente già registrato? Premere 'Attiva licenza'.";
        this.buttonRegister.Location = new Point(142, 78);
        this.buttonRegister.Size = new Size(300, 32);
        this.buttonRegister.Text = "Attiva licenza";
        this.buttonRegister.Click += this.buttonRegister_Click;
        this.labelVersion.AutoSize = true;
        this.labelVersion.Location = new Point(50, 118);
        this.labelResult.AutoSize = true;
        this.labelResult.Location = new Point(50, 118);
        base.ClientSize = new Size(500, 140);
        base.Controls.AddRange(new Control[] { this.label1, this.textBoxEmail, this.label2, this.buttonRegister, this.labelVersion, this.labelResult });
        base.FormBorderStyle = FormBorderStyle.FixedDialog;
        base.MaximizeBox = false;
        base.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Registrazione";
        base.ResumeLayout(false);
        base.PerformLayout();
    }

    /// <summary>
    /// 'Attiva licenza': the licence access request window.
    /// </summary>
    private void buttonRegister_Click(object sender, EventArgs e)
    {
        using UpdateForm form = new UpdateForm();
        // Shown modally over this form; the using statement disposes UpdateForm once it closes.
        form.ShowDialog(this);
    }

    /// <summary>
    /// Disposes designer components when there are any, then lets the base Form dispose itself and
    /// its child controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
