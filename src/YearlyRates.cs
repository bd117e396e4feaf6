/// <summary>
/// Maps each calendar year from 2016 through 2026 to a yearly rate, the same values the rate bands
/// give those years.
/// </summary>
internal static class YearlyRates
{
    private static readonly Dictionary<int, decimal> Rates = new()
    {
        [2016] = 0.20m,
        [2017] = 0.10m,
        [2018] = 0.30m,
        [2019] = 0.80m,
        [2020] = 0.05m,
        [2021] = 0.01m,
        [2022] = 1.25m,
        [2023] = 5m,
        [2024] = 2.50m,
        [2025] = 2m,
        [2026] = 1.60m,
    };
}
