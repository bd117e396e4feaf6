/*
 * Runs a device's licence activation against a server through one request state file on disk.
 * ActivateDeviceAsync creates or reuses a pending request and returns the page where it is
 * approved. ValidateLicenseAsync polls that request and, when the reply carries a licence that
 * passes the check, stores it and deletes the state file. ReleaseDeviceAsync asks the server to
 * free the device and then deletes the state file. Each of these three holds the gate and an
 * exclusive lock file for its whole run, and every exchange goes through SendAsync, which reads a
 * size-capped JSON reply.
 */
using System.IO;
using System.Text.Json;

internal sealed partial class ActivationClient: IDisposable {
    private readonly HttpClient httpClient;
    /// <summary>
    /// True only when the parameterless constructor built the HttpClient, so Dispose frees it; a
    /// client passed in is left to its caller.
    /// </summary>
    private readonly bool ownsHttpClient;
    private readonly string baseUrl;
    private readonly Func<string> getHardwareId;
    private readonly Func<string> getCurrentLicense;
    private readonly Action<string> storeLicense;
    /// <summary>
    /// Called with the licence, a hardware id and a flag (true when activation starts, false when a
    /// received licence is checked); the CounterKey it returns gives validity and expiry.
    /// </summary>
    private readonly Func<string, string, bool, CounterKey> validateLicense;
    /// <summary>
    /// Admits one activation, validation or release at a time within this instance;
    /// CheckServerAsync does not take it.
    /// </summary>
    private readonly SemaphoreSlim gate = new(1, 1);
    /// <summary>
    /// Entropy passed to ProtectedData in EncodeLicense; the same bytes are needed to unprotect a
    /// stored record.
    /// </summary>
    private static readonly byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(TextLookup.Get(1156055692));
    /// <summary>
    /// Takes the device id, licence store and licence check as delegates so they can be supplied
    /// from outside; ownsHttpClient stays false here.
    /// </summary>
    internal ActivationClient(HttpClient httpClient, string baseUrl, Func<string> getHardwareId, Func<string> getCurrentLicense, Action<string> storeLicense, Func<string, string, bool, CounterKey> validateLicense) {
        this.httpClient = httpClient;
        this.baseUrl = baseUrl;
        this.getHardwareId = getHardwareId;
        this.getCurrentLicense = getCurrentLicense;
        this.storeLicense = storeLicense;
        this.validateLicense = validateLicense;
    }

    /// <summary>
    /// The program's own client: its HttpClient on the ServerUrl setting, this device's hash, and
    /// LicenseManager's licence store and check.
    /// </summary>
    internal ActivationClient() : this(new HttpClient { BaseAddress = new Uri(RavvedimentoCalc.Properties.Settings.Default.ServerUrl) }, RavvedimentoCalc.Properties.Settings.Default.ServerUrl, LicenseManager.GetDeviceHash, LicenseManager.LoadActivationToken, LicenseManager.SaveActivationToken, LicenseManager.CheckLicense) {
        this.ownsHttpClient = true;
    }

    public void Dispose() {
        if (ownsHttpClient) {
            this.httpClient.Dispose();
        }
        // The semaphore is disposed even when the HttpClient came from outside, so the instance
        // can't be used after this.
        this.gate.Dispose();
    }

    /// <summary>
    /// Returns an Attachment with false and the approval page's Uri; the approved licence is picked
    /// up later by ValidateLicenseAsync.
    /// </summary>
    internal async Task<Attachment> ActivateDeviceAsync(CancellationToken cancellationToken) {
        await this.gate.WaitAsync(cancellationToken);
        try {
            using FileStream lockFile = OpenLockFile();
            // The server is checked first, so an unavailable server throws with its own message
            // before any state file is written.
            ReleaseInfo release = await CheckServerAsync(cancellationToken);
            if (!release.IsAvailable()) {
                throw new InvalidOperationException(release.GetMessage());
            }
            TokenRequest request;
            // An existing state file is reused, so repeated activations resend the same id and
            // secret instead of starting a second request.
            if (this.HasStoredLicense()) {
                request = this.LoadStoredLicense();
            }
            else {
                string hardwareId = this.getHardwareId();
                string currentLicense = this.getCurrentLicense() ?? string.Empty;
                if (currentLicense.Length > 0) {
                    // The check runs only when an old licence exists, with the flag set to true;
                    // its result is not used here.
                    _ = this.validateLicense(currentLicense, hardwareId, true);
                }
                // A new request holds a fresh Guid in the format TextLookup gives, a 32-byte
                // random secret as 64 hex characters, this device's id and the current licence,
                // empty when none is stored.
                request = new TokenRequest(Guid.NewGuid().ToString(TextLookup.Get(1156171972)), Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)), hardwareId, currentLicense);
                // Saved before the network call, so a failed send still leaves the request on disk
                // to be resent or released.
                this.WriteJson<TokenRequest>(this.GetStatePath(), request);
            }

            using JsonDocument document = await this.SendAsync(ActivationClient.CreatePost(TextLookup.Get(1156058503), new {
                action = TextLookup.Get(1156139358),
                hwid = request.Hwid,
                id = request.Id,
                secret = request.Secret,
                old_token = request.OldToken
            }), cancellationToken);
            // A reply naming a different request id throws before its page address is used.
            ActivationClient.UpdateFromResponse(document.RootElement, request);
            return new Attachment(false, TextLookup.Get(1156058524), ActivationClient.BuildUri(document.RootElement.GetProperty(TextLookup.Get(1156058715)).GetString(), request.Id));
        }
        finally {
            // Released in finally so a failed step doesn't block later calls; the lock file's
            // using has already closed it by then.
            _ = this.gate.Release();
        }
    }

    /// <summary>
    /// Does nothing without a state file; the file is deleted only when the reply's status field
    /// holds the expected value, so a refused release leaves it for another try.
    /// </summary>
    internal async Task ReleaseDeviceAsync(CancellationToken cancellationToken) {
        await this.gate.WaitAsync(cancellationToken);
        try {
            using FileStream lockFile = this.OpenLockFile();
            if (!this.HasStoredLicense()) {
                return;
            }

            TokenRequest request = this.LoadStoredLicense();
            // NullMarker has no public members, so it serialises to an empty JSON object and the
            // POST carries a body with no fields.
            HttpRequestMessage message = ActivationClient.CreatePost(string.Concat(TextLookup.Get(1156058742), request.Id, TextLookup.Get(1156058636)), new NullMarker());
            // The stored secret goes in the Authorization header under the scheme TextLookup
            // gives; the request id travels only in the path.
            message.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(TextLookup.Get(1156058654), request.Secret);
            using JsonDocument document = await this.SendAsync(message, cancellationToken);
            ActivationClient.UpdateFromResponse(document.RootElement, request);
            if (document.RootElement.GetProperty(TextLookup.Get(1156058659)).GetString() != TextLookup.Get(1156058679)) {
                throw new InvalidOperationException(TextLookup.Get(1156058823));
            }

            File.Delete(this.GetStatePath());
        }
        finally {
            _ = this.gate.Release();
        }
    }

    /// <summary>
    /// Returns false with a message when there is no pending request or no licence yet, and true
    /// with the expiry once a licence is stored.
    /// </summary>
    internal async Task<Attachment> ValidateLicenseAsync(CancellationToken cancellationToken) {
        await this.gate.WaitAsync(cancellationToken);
        try {
            using FileStream lockFile = this.OpenLockFile();
            if (!this.HasStoredLicense()) {
                return new Attachment(false, TextLookup.Get(1156058876), null);
            }

            TokenRequest request = this.LoadStoredLicense();
            HttpRequestMessage message = ActivationClient.CreatePost(string.Concat(TextLookup.Get(1156058742), request.Id, TextLookup.Get(1156058778)), new NullMarker());
            message.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(TextLookup.Get(1156058654), request.Secret);
            using JsonDocument document = await this.SendAsync(message, cancellationToken);
            ActivationClient.UpdateFromResponse(document.RootElement, request);
            if (document.RootElement.TryGetProperty(TextLookup.Get(1156139710), out System.Text.Json.JsonElement licenseElement)) {
                string license = licenseElement.GetString();
                // Checked against the hardware id saved in the request, not the current one, with
                // the flag false.
                CounterKey key = this.validateLicense(license, request.Hwid, false);
                // Accepted only if the check passes and its expiry equals the reply's expiry field
                // in Unix seconds; a key expiring at 1700000000 needs the reply to carry exactly
                // 1700000000.
                if (!key.IsValid() || key.GetExpiry() != document.RootElement.GetProperty(TextLookup.Get(1156058797)).GetInt64()) {
                    throw new InvalidOperationException(TextLookup.Get(1156058810));
                }

                // The licence is handed to the store, then kept protected in its record with the
                // current Unix time; only after both is the state file deleted, so a failure here
                // leaves the request to poll again.
                this.storeLicense(license);
                this.WriteJson<LicenseRecord>(this.GetLicensePath(), new LicenseRecord(ActivationClient.EncodeLicense(license), DateTimeOffset.UtcNow.ToUnixTimeSeconds(), false));
                File.Delete(this.GetStatePath());
                // The expiry is shown converted to local time in the format TextLookup gives.
                return new Attachment(true, TextLookup.Get(1156058978) + DateTimeOffset.FromUnixTimeSeconds(key.GetExpiry()).ToLocalTime().ToString(TextLookup.Get(1156130269)) + TextLookup.Get(1156124274), null);
            }

            string status = document.RootElement.GetProperty(TextLookup.Get(1156058659)).GetString();
            // Two statuses count as still pending; any other status gets the second message.
            bool pending = status == TextLookup.Get(1156058910) || status == TextLookup.Get(1156058913);
            return new Attachment(false, pending ? TextLookup.Get(1156059025) : TextLookup.Get(1156058930), null);
        }
        finally {
            _ = this.gate.Release();
        }
    }

    /// <summary>
    /// Three fields of one nested section must hold fixed values, one an integer equal to 12, or it
    /// throws; otherwise a boolean field decides availability and which of two messages is
    /// returned.
    /// </summary>
    internal async Task<ReleaseInfo> CheckServerAsync(CancellationToken cancellationToken) {
        using JsonDocument document = await this.SendAsync(new HttpRequestMessage(HttpMethod.Get, TextLookup.Get(1156058128)), cancellationToken);
        JsonElement section = document.RootElement.GetProperty(TextLookup.Get(1156058319)).GetProperty(TextLookup.Get(1156139358));
        return section.GetProperty(TextLookup.Get(1156058334)).GetString() != TextLookup.Get(1156058339)
            || section.GetProperty(TextLookup.Get(1156058359)).GetString() != TextLookup.Get(1156058246)
            || section.GetProperty(TextLookup.Get(1156058252)).GetInt32() != 12
            ? throw new InvalidOperationException(TextLookup.Get(1156058257))
            : new ReleaseInfo(section.GetProperty(TextLookup.Get(1156058459)).GetBoolean(), section.GetProperty(TextLookup.Get(1156058459)).GetBoolean() ? TextLookup.Get(1156058595) : TextLookup.Get(1156058477));
    }

    /// <summary>
    /// A pending request is one whose state file exists.
    /// </summary>
    internal bool HasStoredLicense() => File.Exists(this.GetStatePath());

    /// <summary>
    /// Reads the request state file into a TokenRequest; File.ReadAllText throws when the file is
    /// missing, so callers check HasStoredLicense first.
    /// </summary>
    private TokenRequest LoadStoredLicense() => JsonSerializer.Deserialize<TokenRequest>(File.ReadAllText(this.GetStatePath()), ApiConfig.ActivationJsonOptions);

    private string GetStatePath() => Path.Combine(LicenseManager.DataFolder, "richiesta.json");

    private string GetLicensePath() => Path.Combine(LicenseManager.DataFolder, "licenza.json");

    private void WriteJson<T>(string path, T value) {
        // Creates the data folder first so the first write succeeds; an existing file is
        // overwritten.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, JsonSerializer.Serialize(value));
    }

    /// <summary>
    /// Held for the whole operation: another instance of the program opening it meanwhile fails
    /// instead of touching the state file too.
    /// </summary>
    private FileStream OpenLockFile() {
        Directory.CreateDirectory(LicenseManager.DataFolder);
        // FileShare.None makes this open fail while another handle holds the file; the lock file
        // is only closed, never deleted.
        return new FileStream(Path.Combine(LicenseManager.DataFolder, "richiesta.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
    }

    private static HttpRequestMessage CreatePost<T>(string path, T body) {
        return new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(JsonSerializer.Serialize(body), System.Text.Encoding.UTF8, "application/json") };
    }

    /// <summary>
    /// The approval page of a request: the address the server gives, followed by the request id.
    /// </summary>
    private static Uri BuildUri(string url, string id) => new(url + Uri.EscapeDataString(id));

    /// <summary>
    /// A reply that names a request must name this one, or it is not taken.
    /// </summary>
    private static void UpdateFromResponse(JsonElement root, TokenRequest request) {
        // A reply without an id field passes unchecked.
        if (root.TryGetProperty("id", out JsonElement id) && id.GetString() != request.Id) {
            throw new InvalidOperationException("Risposta del server riferita a un'altra richiesta.");
        }
    }

    /// <summary>
    /// The licence as stored in its record: protected for the current user, with keyBytes as
    /// entropy, in base64.
    /// </summary>
    private static string EncodeLicense(string license) {
        return Convert.ToBase64String(System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(license), keyBytes, System.Security.Cryptography.DataProtectionScope.CurrentUser));
    }

    /// <summary>
    /// Disposes the request message whether the send succeeds or throws; the returned JsonDocument
    /// must be disposed by the caller.
    /// </summary>
    private async Task<JsonDocument> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) {
        HttpRequestMessage ownedRequest = request;
        try {
            // ResponseHeadersRead lets ReadJsonAsync check Content-Length before the body is
            // downloaded.
            using (HttpResponseMessage response = await this.httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)) {
                if (!response.IsSuccessStatusCode) {
                    // Status 429 gets its own message; every other failure status shares one.
                    throw new InvalidOperationException(response.StatusCode == System.Net.HttpStatusCode.TooManyRequests ? TextLookup.Get(1156055199) : TextLookup.Get(1156055073));
                }

                JsonDocument document = await ReadJsonAsync(response, cancellationToken);
                // A success code alone is not enough: the reply's status field must hold the
                // expected value, and GetProperty throws if it is absent. The document is disposed
                // first because the caller never receives it.
                if (document.RootElement.GetProperty(TextLookup.Get(1156055382)).GetString() != TextLookup.Get(1156055396)) {
                    document.Dispose();
                    throw new InvalidOperationException(TextLookup.Get(1156055403));
                }

                return document;
            }
        }
        finally {
            ownedRequest?.Dispose();
        }
    }

    /// <summary>
    /// Caps the body at 256 KiB (262144 bytes) twice: by the declared length, which may be absent,
    /// and by counting bytes as they are read.
    /// </summary>
    private static async Task<JsonDocument> ReadJsonAsync(HttpResponseMessage response, CancellationToken cancellationToken) {
        if (response.Content.Headers.ContentLength > 256 * 1024) {
            throw new InvalidOperationException(TextLookup.Get(1156055161));
        }

        using Stream content = await response.Content.ReadAsStreamAsync(cancellationToken);
        using MemoryStream buffer = new();
        byte[] chunk = new byte[8192];
        int read;
        while ((read = await content.ReadAsync(chunk.AsMemory(0, 8192), cancellationToken)) > 0) {
            // For example, 258048 bytes buffered plus a full 8192-byte chunk makes 266240, over
            // 262144, so it throws before writing.
            if (buffer.Length + read > 256 * 1024) {
                throw new InvalidOperationException(TextLookup.Get(1156055161));
            }

            buffer.Write(chunk, 0, read);
        }

        // JsonDocument.Parse throws JsonException on malformed content.
        return JsonDocument.Parse(buffer.ToArray());
    }
}

/// <summary>
/// Whether the licence server takes requests now, and the text that says so.
/// </summary>
internal sealed record ReleaseInfo(bool Available, string Message) {
    internal bool IsAvailable() => this.Available;

    internal string GetMessage() => this.Message;
}

/// <summary>
/// The empty JSON body of a request that carries nothing.
/// </summary>
internal sealed class NullMarker;
