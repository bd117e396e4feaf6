/*
 * The few .NET APIs that the files call and that neither net48 nor Polyfill supplies.
 */
using System.Net;

internal static class Compat
{
    extension(ArgumentNullException)
    {
        internal static void ThrowIfNull(object? argument, string? paramName = null)
        {
            if (argument is null)
            {
                throw new ArgumentNullException(paramName);
            }
        }
    }

    extension(HttpStatusCode)
    {
        internal static HttpStatusCode TooManyRequests => (HttpStatusCode)429;
    }

    extension(Stream stream)
    {
        internal async Task<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken)
        {
            byte[] chunk = new byte[buffer.Length];
            int read = await stream.ReadAsync(chunk, 0, chunk.Length, cancellationToken);
            chunk.AsMemory(0, read).CopyTo(buffer);
            return read;
        }
    }

    extension(TextBox textBox)
    {
        /// <summary>
        /// net48's TextBox has no placeholder: the hint is kept as the accessible description.
        /// </summary>
        internal string PlaceholderText
        {
            get => textBox.AccessibleDescription;
            set => textBox.AccessibleDescription = value;
        }
    }
}
