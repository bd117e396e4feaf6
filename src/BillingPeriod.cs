using System;

/// <summary>
/// Billing period.
/// </summary>
internal sealed record BillingPeriod(DateTime DataInizio, DateTime DataFine,
    decimal Tasso, string FonteData,
    string FonteImporto);

/// <summary>
/// Report options.
/// </summary>
internal sealed record ReportOptions(string Checksum, bool Checked,
    bool UseProxy, bool ProxyBypassOnLocal, bool ProxyUseDefaultCredentials,
    bool PreRelease, DateTime? LastCheckTime,
    DateTime? ApplicationBuildDate, DateTime? ApplicationCompileDate,
    decimal MinimumSize, decimal MinimumMemory, bool UpdateAvailable,
    decimal? ApplicationSize, bool SingleFile);

/// <summary>
/// Amount over a date range.
/// </summary>
internal sealed record DateRangeAmount(DateTime DataVersamento, DateTime DataScadenza,
    decimal SanzioneRidotta);
