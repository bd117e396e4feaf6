/// <summary>
/// Italian national holidays and the deadlines that move past them.
/// </summary>
internal static class Holidays
{
    /// <summary>
    /// The yearly IMU return for a year's tax is due by 30 June of the next year. IMU exists from
    /// 2012, and no rate band covers a year after the last one, so those years have no deadline.
    /// </summary>
    internal static DateTime? GetDeadline(int year)
    {
        if (year < 2012 || year > RateSchedule.Bands[RateSchedule.Bands.Count - 1].DataFine.Year)
        {
            return null;
        }
        return NextWorkingDay(new DateTime(year + 1, 6, 30));
    }

    internal static bool IsHoliday(DateTime date)
    {
        DateTime easterMonday = Easter(date.Year).AddDays(1);
        return date.Date == easterMonday
            || (date.Month, date.Day) is (1, 1) or (1, 6) or (4, 25) or (5, 1) or (6, 2) or (8, 15) or (11, 1) or (12, 8) or (12, 25) or (12, 26);
    }

    /// <summary>
    /// A due date on a Saturday, Sunday or national holiday moves to the next working day.
    /// </summary>
    internal static DateTime NextWorkingDay(DateTime date)
    {
        DateTime day = date.Date;
        while (day.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday || IsHoliday(day))
        {
            day = day.AddDays(1);
        }
        return day;
    }

    /// <summary>
    /// Easter Sunday of the Gregorian calendar (anonymous Gregorian algorithm).
    /// </summary>
    private static DateTime Easter(int year)
    {
        int a = year % 19, b = year / 100, c = year % 100, d = b / 4, e = b % 4;
        int f = (b + 8) / 25, g = (b - f + 1) / 3, h = (19 * a + b - d - g + 15) % 30;
        int i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
        int month = (h + l - 7 * m + 114) / 31, day = (h + l - 7 * m + 114) % 31 + 1;
        return new DateTime(year, month, day);
    }
}
