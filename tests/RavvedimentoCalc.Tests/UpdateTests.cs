/*
 * Tests the update check and download against a fake HTTP service held in memory, where a delegate
 * answers every request. FindUpdate reads a JSON release description and returns null when the
 * release is not available or not newer, on an error status, or when the service does not answer.
 * Download checks the package's SHA-256, size and signature and throws InvalidDataException naming
 * the check that failed. Each package gets a fresh GUID name, so the temporary file a test checks
 * or deletes belongs only to it.
 */
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using RavvedimentoCalc;

public class UpdateTests
{
    /// <summary>
    /// Routes each request to the given delegate, which sets the response or waits on the
    /// cancellation token.
    /// </summary>
    private sealed class Service(Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> answer) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) => answer(request, cancellationToken);
    }

    /// <summary>
    /// A test-local update service: the release description at "update", the package at "update/NAME".
    /// </summary>
    private static HttpClient Client(string version, bool available, byte[] package, string name, string sha256 = null, HttpStatusCode status = HttpStatusCode.OK)
    {
        // Unless a test passes its own hash, the description carries the package's real SHA-256 as
        // uppercase hex without dashes.
        sha256 ??= BitConverter.ToString(SHA256.Create().ComputeHash(package)).Replace("-", "");
        string description = $$"""{"schema":1,"available":{{(available ? "true" : "false")}},"version":"{{version}}","url":"update/{{name}}","sha256":"{{sha256}}","sizeBytes":{{package.Length}},"notes":"Nuovi tassi di interesse legale.","publisherKey":"{{new string('A', 64)}}"}""";
        // The description is served only at /update; every other path returns the package bytes,
        // and all answers share one status.
        return new HttpClient(new Service((request, token) => Task.FromResult(new HttpResponseMessage(status)
        {
            Content = request.RequestUri.AbsolutePath == "/update" ? new StringContent(description, System.Text.Encoding.UTF8, "application/json") : new ByteArrayContent(package)
        }))) { BaseAddress = new Uri("http://127.0.0.1/") };
    }

    [Fact]
    public void NewerReleaseIsAnnouncedAndAPackageWithAnotherHashIsRefusedBeforeItIsWritten()
    {
        byte[] package = { 1, 2, 3 };
        string name = Guid.NewGuid() + ".exe";
        using HttpClient http = Client("99.0", true, package, name, sha256: new string('0', 64));
        ApplicationUpdate update = Program.FindUpdate(http);
        using UpdateAvailableForm form = new UpdateAvailableForm(Program.CurrentVersion, update);
        form.Show();
        // Joins every control's text, so the check does not depend on which control shows which
        // value.
        string shown = string.Join("\n", ControlTreeExtensions.EnumerateControls(form).Select(c => c.Text));
        Assert.Contains(Program.CurrentVersion.ToString(), shown);
        Assert.Contains("99.0", shown);
        Assert.Contains("Nuovi tassi di interesse legale.", shown);
        Assert.Contains("SHA-256", Assert.Throws<InvalidDataException>(() => Program.Download(http, update)).Message);
        // The hash is checked before anything is left in the temporary folder.
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), name)));
    }

    [Theory]
    [InlineData("0.1", true, HttpStatusCode.OK)]
    [InlineData("1.0.0.0", true, HttpStatusCode.OK)]
    [InlineData("99.0", false, HttpStatusCode.OK)]
    [InlineData("99.0", true, HttpStatusCode.NotFound)]
    public void NoNewerReleaseIsFound(string version, bool available, HttpStatusCode status)
    {
        using HttpClient http = Client(version, available, new byte[1], "p.exe", status: status);
        Assert.Null(Program.FindUpdate(http));
    }

    [Fact]
    public void AServiceThatDoesNotAnswerIsLeftWithinSeconds()
    {
        using HttpClient http = new HttpClient(new Service(async (request, token) =>
        {
            // Task.Delay throws once the token is cancelled, so the return below is never reached.
            await Task.Delay(Timeout.Infinite, token);
            return null;
        })) { BaseAddress = new Uri("http://127.0.0.1/") };
        Stopwatch watch = Stopwatch.StartNew();
        // FindUpdate must give up on its own and return null within 10 seconds.
        Assert.Null(Program.FindUpdate(http));
        Assert.InRange(watch.Elapsed.TotalSeconds, 0, 10);
    }

    /// <summary>
    /// Size and hash match, but the package is unsigned (this program) or signed with another key
    /// (System.Text.Json.dll, signed by its publisher); or its size differs.
    /// </summary>
    [Theory]
    [InlineData("RavvedimentoCalc.exe", 0, "Firma digitale")]
    [InlineData("System.Text.Json.dll", 0, "chiave dell'editore")]
    [InlineData("System.Text.Json.dll", 1, "dimensione")]
    public void APackageThatFailsACheckIsRefused(string file, int extraBytes, string reason)
    {
        // Real binaries from the output folder give a matching hash and size with an unsigned or
        // differently signed package.
        byte[] package = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
        string name = Guid.NewGuid() + ".exe";
        using HttpClient http = Client("99.0", true, package, name);
        ApplicationUpdate update = Program.FindUpdate(http);
        // The copy raises only the expected size, so with one extra byte just the size check can
        // fail.
        update = update with { SizeBytes = update.SizeBytes + extraBytes };
        try
        {
            Assert.Contains(reason, Assert.Throws<InvalidDataException>(() => Program.Download(http, update)).Message);
        }
        finally
        {
            // Removes any file Download wrote before refusing; File.Delete does nothing when the
            // file is absent.
            File.Delete(Path.Combine(Path.GetTempPath(), name));
        }
    }
}
