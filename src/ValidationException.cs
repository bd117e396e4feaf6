/*
 * An InvalidOperationException that also keeps the endpoint and status code; the status defaults
 * to -1 when none is given.
 */
using System;

internal sealed class ValidationException : InvalidOperationException
{
    private readonly string _endpoint;
    private readonly int _statusCode;

    internal ValidationException(string message, string endpoint, int statusCode = -1) : base(message)
    {
        _endpoint = endpoint;
        _statusCode = statusCode;
    }
}
