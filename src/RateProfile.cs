/// <summary>
/// Holds five decimal rates and one quarterly flag, compared by value as a record.
/// </summary>
internal sealed record RateProfile(
    decimal SkipRate,
    decimal OneMonthRate,
    decimal MoreMonthsRate,
    decimal OneInstallmentRate,
    decimal OtherInstallmentsRate,
    bool AppliesQuarterly);
