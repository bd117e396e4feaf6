/*
 * Holds a registration endpoint address and strict JSON options that reject unmapped members,
 * match names by case and allow nesting only eight levels deep.
 */
using System;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

internal static class ApiConfig
{
    private static readonly Uri ActivationUri = new Uri("https://registrazione.example/registrazione/AuthService.svc/RegisterUser");

    internal static readonly JsonSerializerOptions ActivationJsonOptions = new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = false,
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
        MaxDepth = 8
    };
}
