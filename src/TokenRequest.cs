/// <summary>
/// An immutable record that groups Id, Secret, Hwid and OldToken into one value compared by its
/// fields.
/// </summary>
internal sealed record TokenRequest(string Id, string Secret, string Hwid, string OldToken);
