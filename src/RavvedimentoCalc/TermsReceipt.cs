/*
 * Declares the record kept when terms are accepted, and the enums that classify eligibility
 * results, record kinds and office levels.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RavvedimentoCalc
{
	internal sealed record TermsReceipt(
		int Schema,
		string Product,
		string DocumentVersion,
		string DocumentHash,
		DateTimeOffset AcceptedUtc,
		string ApplicationVersion,
		string UserReference,
		string LicenseReference,
		string Context);
}

/// <summary>
/// Ordered from invalid input through review and lost benefit to eligible.
/// </summary>
enum EligibilityOutcome
{
	InvalidInput,
	NeedsReview,
	LossOfBenefit,
	ExpiredRemedy,
	Eligible,
}

enum RecordKind
{
	None,
	Month,
	Installment,
	Region,
	LocalEntity,
	Document
}

enum OfficeLevel
{
	Treasury,
	Regions,
	Local
}
