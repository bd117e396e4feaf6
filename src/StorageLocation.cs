using System.IO;
using System.Text;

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
}
