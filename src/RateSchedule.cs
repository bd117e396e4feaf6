internal static partial class RateSchedule
{
    /// <summary>
    /// Bands run in date order without gaps or overlaps, from the start of 1990 through the end of
    /// 2026; the first three carry explicit dates because the first band ends in mid-December 1990
    /// and the second starts the next day, while the rest are whole years built by Rate. A date
    /// after 2026 falls in no band. The two strings of each explicit band go straight to
    /// BillingPeriod's last two arguments.
    /// </summary>
    internal static readonly IReadOnlyList<BillingPeriod> Bands = new BillingPeriod[]
    {
        new(new DateTime(1990, 1, 1), new DateTime(1990, 12, 15), 5m, TextLookup.Get(1156059139), TextLookup.Get(1156059173)),
        new(new DateTime(1990, 12, 16), new DateTime(1996, 12, 31), 10m, TextLookup.Get(1156059472), TextLookup.Get(1156059510)),
        new(new DateTime(1997, 1, 1), new DateTime(1998, 12, 31), 5m, TextLookup.Get(1156059538), TextLookup.Get(1156059570)),
        Rate(1999, 2000, 2.5m, TextLookup.Get(1156059775), TextLookup.Get(1156059660), TextLookup.Get(1156059677)),
        Rate(2001, 2001, 3.5m, TextLookup.Get(1156059692), TextLookup.Get(1156059709), TextLookup.Get(1156059850)),
        Rate(2002, 2003, 3m, TextLookup.Get(1156059869), TextLookup.Get(1156059882), TextLookup.Get(1156059899)),
        Rate(2004, 2007, 2.5m, TextLookup.Get(1156059786), TextLookup.Get(1156059803), TextLookup.Get(1156059816)),
        Rate(2008, 2009, 3m, TextLookup.Get(1156059835), TextLookup.Get(1156059976), TextLookup.Get(1156059993)),
        Rate(2010, 2010, 1m, TextLookup.Get(1156060008), TextLookup.Get(1156060025), TextLookup.Get(1156059926)),
        Rate(2011, 2011, 1.5m, TextLookup.Get(1156059929), TextLookup.Get(1156059958), TextLookup.Get(1156060103)),
        Rate(2012, 2013, 2.5m, TextLookup.Get(1156060118), TextLookup.Get(1156060135), TextLookup.Get(1156060148)),
        Rate(2014, 2014, 1m, TextLookup.Get(1156060039), TextLookup.Get(1156060052), TextLookup.Get(1156060069)),
        Rate(2015, 2015, 0.5m, TextLookup.Get(1156060084), TextLookup.Get(1156060229), TextLookup.Get(1156060242)),
        Rate(2016, 2016, 0.2m, TextLookup.Get(1156060261), TextLookup.Get(1156060274), TextLookup.Get(1156060163)),
        Rate(2017, 2017, 0.1m, TextLookup.Get(1156060178), TextLookup.Get(1156060195), TextLookup.Get(1156060208)),
        Rate(2018, 2018, 0.3m, TextLookup.Get(1156060355), TextLookup.Get(1156060368), TextLookup.Get(1156060385)),
        Rate(2019, 2019, 0.8m, TextLookup.Get(1156060400), TextLookup.Get(1156060289), TextLookup.Get(1156060318)),
        Rate(2020, 2020, 0.05m, TextLookup.Get(1156060321), TextLookup.Get(1156060350), TextLookup.Get(1156060495)),
        Rate(2021, 2021, 0.01m, TextLookup.Get(1156060510), TextLookup.Get(1156060527), TextLookup.Get(1156060540)),
        Rate(2022, 2022, 1.25m, TextLookup.Get(1156060431), TextLookup.Get(1156060444), TextLookup.Get(1156060461)),
        Rate(2023, 2023, 5m, TextLookup.Get(1156060476), TextLookup.Get(1156060621), TextLookup.Get(1156060634)),
        Rate(2024, 2024, 2.5m, TextLookup.Get(1156060653), TextLookup.Get(1156060666), TextLookup.Get(1156060555)),
        Rate(2025, 2025, 2m, TextLookup.Get(1156060570), TextLookup.Get(1156060587), TextLookup.Get(1156060600)),
        Rate(2026, 2026, 1.6m, TextLookup.Get(1156060747), TextLookup.Get(1156060760), TextLookup.Get(1156060777)),
    };

    /// <summary>
    /// Holds a start date, an end date and a rate as plain mutable fields.
    /// </summary>
    private sealed class RateBand
    {
        public DateTime StartDate;
        public DateTime EndDate;
        public decimal Rate;
    }

    /// <summary>
    /// A band covering whole calendar years, from 1 January of the first to 31 December of the
    /// last.
    /// </summary>
    private static BillingPeriod Rate(int firstYear, int lastYear, decimal rate, string source, string amountSource, string note)
    {
        // The note is appended to the amount source to form the last argument, so a Rate band has
        // the same shape as the explicit ones; e.g. Rate(2002, 2003, 3m, …) spans the start of
        // 2002 to the end of 2003 at 3.
        return new BillingPeriod(new DateTime(firstYear, 1, 1), new DateTime(lastYear, 12, 31), rate, source, amountSource + note);
    }

    /// <summary>
    /// The bands as the rate spans that InterestForm.EnumeratePeriods takes.
    /// </summary>
    internal static List<RateSpan> Spans()
    {
        // Builds fresh RateSpan objects on every call, mapping DataInizio, DataFine and Tasso to
        // From, To and AnnualRate, so a caller can change the list without touching Bands.
        return Bands.Select(band => new RateSpan { From = band.DataInizio, To = band.DataFine, AnnualRate = band.Tasso }).ToList();
    }
}
