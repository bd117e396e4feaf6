/// <summary>
/// The stored licence: its encoded text, when it was saved (Unix seconds) and whether it was revoked.
/// </summary>
internal sealed record LicenseRecord(string License, long SavedUtc, bool Revoked);
