/*
 * Tests registration, token checks, the licence gate at start-up and ActivationClient against a
 * recording HttpMessageHandler. Each test points XDG_CONFIG_HOME at a new temporary folder, so
 * LicenseManager starts with no saved token, and Dispose deletes the folder and restores the old
 * value. RegistrationUrl and the client's base address use loopback port 9, and the Handler
 * records each request as method, URI and body. Token builds tokens from a claims JSON between a
 * fixed header and a fixed last part, so only the claims vary.
 */
using System.Net;
using System.Reflection;
using System.Text;

public class LicenceTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each one saves and restores the value it
    /// found.
    /// </summary>
    private readonly string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    private readonly string home = Path.Combine(Path.GetTempPath(), "licence-tests-" + Guid.NewGuid().ToString("N"));

    public LicenceTests()
    {
        // Mono puts ApplicationData, the program's data folder, under XDG_CONFIG_HOME.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        RavvedimentoCalc.Properties.Settings.Default.RegistrationUrl = "http://127.0.0.1:9/registrazione";
    }

    public void Dispose()
    {
        // Some tests never create the folder, hence the existence check.
        if (Directory.Exists(home))
        {
            Directory.Delete(home, true);
        }
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
    }

    [Theory]
    [InlineData(" ", HttpStatusCode.OK, "{}", "Registrazione non completata")]
    [InlineData("a@b.it ", HttpStatusCode.Forbidden, "{\"code\":\"NO\",\"message\":\"m\"}", "Registrazione non completata")]
    [InlineData("a@b.it", HttpStatusCode.Conflict, "{\"code\":\"LICENSE_ALREADY_REGISTERED_FOR_DIFFERENT_USER\"}", "Licenza già assegnata")]
    [InlineData("a@b.it", HttpStatusCode.OK, "{\"token\":\"e30.eyJ2YWxpZF91bnRpbCI6IjIwOTktMDEtMDEifQ.AAAA\"}", "Registrazione non completata")]
    public void RegistrationIsRefusedAndTheButtonComesBack(string email, HttpStatusCode status, string reply, string caption)
    {
        Handler handler = new Handler(status, reply);
        using ActivationForm form = new ActivationForm();
        // The form's private HttpClient is replaced through reflection so that its request reaches
        // the Handler.
        typeof(ActivationForm).GetField("httpClient", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, new HttpClient(handler));
        form.Show();
        TestSupport.Field<TextBox>(form, "textBoxEmail").Text = email;
        Assert.Equal(new[] { caption }, ClickAndCloseMessages(form, TestSupport.Button(form, "Registra utente e richiedi licenza")));
        Assert.True(TestSupport.Field<Button>(form, "buttonRegister").Enabled);
        Assert.Null(LicenseManager.LoadActivationToken());
        // A blank email sends nothing. Otherwise one POST is made, with the trimmed email, the
        // device hash as licenseKey and a fixed phone. In every row, including the 200 reply whose
        // token fails, no token is saved.
        Assert.Equal(email.Trim().Length == 0 ? new string[0] : new[] { "POST http://127.0.0.1:9/registrazione/AuthService.svc/RegisterUser {\"email\":\"a@b.it\",\"licenseKey\":\"" + LicenseManager.GetDeviceHash() + "\",\"phone\":\"0000000000\"}" }, handler.Requests);
    }

    [Theory]
    [InlineData("non-un-token", "Token non leggibile.")]
    [InlineData("{\"device_hash\":\"x\"}", "Token senza scadenza.")]
    [InlineData("{\"valid_until\":\"2020-01-01T00:00:00Z\"}", "Token scaduto.")]
    [InlineData("{\"valid_until\":\"2099-01-01T00:00:00Z\"}", "Firma del token non valida.")]
    public void TokensThatDoNotPassAreRefused(string claims, string reason)
    {
        // Claims that start with '{' are wrapped into a three-part token, and anything else is
        // passed as it is.
        string token = claims.StartsWith("{") ? Token(claims) : claims;
        Assert.False(LicenseManager.TryValidateToken(token, out _, out string error));
        Assert.Equal(reason, error);
        // CheckLicense refuses the same token by throwing InvalidOperationException with the same
        // message: unreadable, no valid_until, expired, then a bad signature.
        Assert.Equal(reason, Assert.Throws<InvalidOperationException>(() => LicenseManager.CheckLicense(token, LicenseManager.GetDeviceHash(), true)).Message);
    }

    [Theory]
    [InlineData(null, DialogResult.Cancel, false)]
    [InlineData("{\"valid_until\":\"2099-01-01T00:00:00Z\"}", DialogResult.Cancel, false)]
    [InlineData(null, DialogResult.OK, true)]
    public void StartAsksForRegistrationWithoutAValidToken(string? claims, DialogResult registration, bool opensMain)
    {
        if (claims != null)
        {
            LicenseManager.SaveActivationToken(Token(claims));
        }
        int asked = 0;
        // In each row the registration callback is called once, because no saved token passes, and
        // Licensed returns true only for the row where the callback answers OK.
        Assert.Equal(opensMain, Program.Licensed(() => { asked++; return registration; }));
        Assert.Equal(1, asked);
    }

    [Fact]
    public void AccessRequestNeedsConsentAndLeavesNoStateWhenRefused()
    {
        Handler handler = new Handler(HttpStatusCode.Forbidden, "{}");
        using ActivationClient client = Client(handler);
        string cache = Path.Combine(LicenseManager.DataFolder, "cache.dat");
        using UpdateForm form = new UpdateForm(client, new StorageLocation(cache, null));
        form.Show();
        Button request = TestSupport.Field<Button>(form, "_requestButton");
        Click(form, request);
        // Without consent, one request is still made, yet no cache file is written.
        Assert.Single(handler.Requests);
        Assert.False(File.Exists(cache));
        TestSupport.Field<CheckBox>(form, "_consentCheckBox").Checked = true;
        Click(form, request);
        Assert.Equal(new[] { "GET http://127.0.0.1:9/", "GET http://127.0.0.1:9/" }, handler.Requests);
        Assert.False(client.HasStoredLicense());
        Assert.True(request.Enabled);
        // With consent, a second GET is made and the cache file is written, even though the 403
        // reply leaves no stored licence and the button enabled again.
        Assert.True(File.Exists(cache));
        // Verify and reset with nothing pending call no server.
        Click(form, TestSupport.Field<Button>(form, "_verifyButton"));
        client.ReleaseDeviceAsync(CancellationToken.None).GetAwaiter().GetResult();
        Assert.Equal(2, handler.Requests.Count);
    }

    /// <summary>
    /// The rows are a 500 reply, a 200 reply with a body of over 300 000 characters, and a 200
    /// reply whose member has an empty name and the value x; CheckServerAsync throws for each of
    /// them.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.InternalServerError, "{\"\":\"\"}")]
    [InlineData(HttpStatusCode.OK, null)]
    [InlineData(HttpStatusCode.OK, "{\"\":\"x\"}")]
    public async Task BadRepliesAreRefusedByTheClient(HttpStatusCode status, string? reply)
    {
        using ActivationClient client = Client(new Handler(status, reply ?? "{\"\":\"\",\"x\":\"" + new string('a', 300_000) + "\"}"));
        // The client's own refusal: its texts are hidden strings, blank here.
        Assert.Empty((await Assert.ThrowsAsync<InvalidOperationException>(() => client.CheckServerAsync(CancellationToken.None))).Message);
    }

    private static ActivationClient Client(Handler handler)
    {
        // Passes LicenseManager's device hash and CheckLicense, with one delegate that returns
        // null and another that ignores its argument.
        return new ActivationClient(new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1:9/") }, "http://127.0.0.1:9/", LicenseManager.GetDeviceHash, () => null, _ => { }, LicenseManager.CheckLicense);
    }

    private static string Token(string claims)
    {
        // Base64url without padding: '=' is trimmed, and '+' and '/' become '-' and '_'.
        static string Part(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        // The last part is the bytes of a fixed word, not an RS256 signature, so a token that
        // passes the expiry check fails on its signature.
        return Part("{\"alg\":\"RS256\"}") + "." + Part(claims) + "." + Part("firma");
    }

    // Clicks and lets the window work until it is no longer busy.
    private static void Click(UpdateForm form, Button button)
    {
        button.PerformClick();
        // Pumps for at least 300 ms, so continuations queued by the click run even if _busy is
        // already false, then keeps going while _busy is true, and gives up after 10 seconds.
        for (DateTime start = DateTime.Now; DateTime.Now < start.AddSeconds(10) && (DateTime.Now < start.AddMilliseconds(300) || TestSupport.Field<bool>(form, "_busy"));)
        {
            Application.DoEvents();
        }
    }

    // Clicks, closes each message box shown and waits for the button to come back on.
    private static List<string> ClickAndCloseMessages(Form form, Button button)
    {
        List<string> captions = new List<string>();
        using System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
        closer.Tick += (_, _) =>
        {
            // Only modal forms other than the one under test and on this thread are closed; ToList
            // copies them first, because Close changes OpenForms.
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(open => open != form && !open.InvokeRequired && open.Modal).ToList())
            {
                captions.Add(box.Text);
                box.Close();
            }
        };
        closer.Start();
        button.PerformClick();
        // Stops once a message has been closed and buttonRegister is enabled again, or after 10
        // seconds.
        for (DateTime end = DateTime.Now.AddSeconds(10); DateTime.Now < end && !(captions.Count > 0 && TestSupport.Field<Button>(form, "buttonRegister").Enabled);)
        {
            Application.DoEvents();
        }
        return captions;
    }

    /// <summary>
    /// Answers every request with the same status and reply. Each request is recorded as method,
    /// URI and body, trimmed so that a request without a body ends at the URI.
    /// </summary>
    internal sealed class Handler(HttpStatusCode status, string reply) : HttpMessageHandler
    {
        internal readonly List<string> Requests = new List<string>();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add($"{request.Method} {request.RequestUri} {(request.Content == null ? "" : await request.Content.ReadAsStringAsync())}".TrimEnd());
            return new HttpResponseMessage(status) { Content = new StringContent(reply, Encoding.UTF8, "application/json") };
        }
    }
}
