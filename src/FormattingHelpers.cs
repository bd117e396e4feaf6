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

	/// <summary>
	/// The income tax balance of a year falls due on 30 June (16 June before 2020), moved to the
	/// next working day.
	/// </summary>
	internal static DateTime DueDateForYear(int year)
	{
		return Holidays.NextWorkingDay(new DateTime(year, 6, year < 2020 ? 16 : 30));
	}
}
