/// <summary>
/// Immutable set of an optional date and five flags, each of which may be unset.
/// </summary>
internal sealed record FlagSet(
  DateTime? Date,
  bool? FirstOption,
  bool? SecondOption,
  bool? ThirdOption,
  bool? FourthOption,
  bool? FifthOption);
