/// <summary>
/// Immutable result pairing a success flag and message with an optional link, null by default.
/// </summary>
internal sealed record Attachment(bool Success, string Message, Uri? Link = null);
