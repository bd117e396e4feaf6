/*
 * Declares the immutable shapes of a release description and of the signed envelope that carries
 * it as an encoded payload with its algorithm, key id and signature.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RavvedimentoCalc;

internal sealed record AuthorizedRelease(
    int Schema,
    string Product,
    string Channel,
    bool Available,
    string Version,
    string Url,
    string Sha256,
    long SizeBytes,
    string Notes,
    string PublisherKey,
    long PublishedUtc,
    long ExpiresUtc);

internal sealed record ReleaseEnvelope(string Algorithm, string KeyId, string Payload, string Signature);
