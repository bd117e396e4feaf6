using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

internal sealed class StorageLocation
{
  private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER");

  private readonly string _path;
  private readonly Func<DateTimeOffset> _clock;

  internal StorageLocation(string? path = null, Func<DateTimeOffset>? clock = null)
  {
    // Default path is ApplicationData\calcola-ravvedimento\cache.dat for the current user.
    _path = path ?? Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
      "calcola-ravvedimento",
      "cache.dat");
    // An injected clock lets callers fix the time; the default reads UTC.
    _clock = clock ?? (() => DateTimeOffset.UtcNow);
  }

  /// <summary>
  /// Records the consent (or its refusal) to the document of the given version and text as a
  /// TermsReceipt in cache.dat, protected for the current user with Entropy.
  /// </summary>
  internal void RecordConsent(bool accepted, string documentVersion, string text)
  {
    RavvedimentoCalc.TermsReceipt receipt = new(1, Application.ProductName, documentVersion,
      Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))), _clock(), Application.ProductVersion,
      Environment.UserName, LicenseManager.GetDeviceHash(), accepted ? "consenso" : "rifiuto");
    Directory.CreateDirectory(Path.GetDirectoryName(_path));
    File.WriteAllBytes(_path, ProtectedData.Protect(JsonSerializer.SerializeToUtf8Bytes(receipt), Entropy, DataProtectionScope.CurrentUser));
  }
}
