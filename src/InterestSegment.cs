/// <summary>
/// Carries the tax type, yearly rate and spread label of one legal interest row into a statement.
/// </summary>
internal sealed record InterestSegment(
    string TaxType,
    decimal AnnualRate,
    string Spread);
