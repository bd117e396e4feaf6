/*
 * Declares a refresh contract and a struct holding the culture used for formatting.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

interface IRefreshable
{
	void Refresh();
}

static class FormattingHelpers
{
	[StructLayout(LayoutKind.Auto)]
	struct FormattingState
	{
		public System.Globalization.CultureInfo FormatCulture;
	}
}
