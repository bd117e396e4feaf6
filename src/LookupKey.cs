internal sealed partial class LookupKey : IEquatable<LookupKey>
{
    private readonly string code;
    private readonly string description;
    private readonly int year;
    private readonly int? month;
    private readonly int sequence;
    private readonly DateTime dueDate;
    private readonly string category;
    private readonly string displayCode;
    private readonly string displayCategory;
    private readonly string suffix;
    private readonly DateTime validFrom;

    public LookupKey(string code, string description, int year, int? month, int sequence, DateTime dueDate, string category)
    {
        this.code = code;
        this.description = description;
        this.year = year;
        this.month = month;
        this.sequence = sequence;
        this.dueDate = dueDate;
        this.category = category;
        // Display code, display category, suffix and validity start are set here from the other
        // arguments and fixed values, and no member shown changes them afterwards.
        displayCode = code;
        displayCategory = category;
        suffix = string.Empty;
        validFrom = new DateTime(2016, 1, 1);
    }

    /// <summary>
    /// Copies every field, so the copy equals its source and has the same hash.
    /// </summary>
    private LookupKey(LookupKey other)
    {
        code = other.code;
        description = other.description;
        year = other.year;
        month = other.month;
        sequence = other.sequence;
        dueDate = other.dueDate;
        category = other.category;
        displayCode = other.displayCode;
        displayCategory = other.displayCategory;
        suffix = other.suffix;
        validFrom = other.validFrom;
    }

    public override string ToString()
    {
        // The code, a separator string from the lookup, then the description.
        return GetCode() + TextLookup.bmz(1156150939) + Description;
    }

    public static bool operator !=(LookupKey? left, LookupKey? right)
    {
        return !(left == right);
    }

    public static bool operator ==(LookupKey? left, LookupKey? right)
    {
        // Two nulls are equal through ReferenceEquals; a null left with a non-null right falls to
        // false without calling Equals.
        return ReferenceEquals(left, right) || (left is not null && left.Equals(right));
    }

    public override int GetHashCode()
    {
        // Each field is folded in by multiply-and-add; overflow wraps in the default unchecked
        // context instead of throwing.
        const int factor = -1521134295;
        // EqualityContract seeds the hash to match its check in Equals, which keeps equal keys at
        // equal hashes.
        int hash = EqualityComparer<Type>.Default.GetHashCode(EqualityContract);
        hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(code);
        hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(description);
        hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(year);
        // A null month hashes to 0 here and equals only another null month in Equals.
        hash = hash * factor + EqualityComparer<int?>.Default.GetHashCode(month);
        hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(sequence);
        hash = hash * factor + EqualityComparer<DateTime>.Default.GetHashCode(dueDate);
        hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(category);
        hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(displayCode);
        hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(displayCategory);
        hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(suffix);
        hash = hash * factor + EqualityComparer<DateTime>.Default.GetHashCode(validFrom);
        return hash;
    }

    public override bool Equals(object? obj)
    {
        // Any object that is not a LookupKey casts to null and so compares unequal.
        return Equals(obj as LookupKey);
    }

    public bool Equals(LookupKey? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        // Besides null, a key whose EqualityContract differs is unequal even when its field values
        // match.
        if (other is null || EqualityContract != other.EqualityContract)
        {
            return false;
        }
        // All eleven fields are compared, the same set that GetHashCode mixes, so any field added
        // to one must be added to the other.
        return EqualityComparer<string>.Default.Equals(code, other.code)
            && EqualityComparer<string>.Default.Equals(description, other.description)
            && year == other.year
            && EqualityComparer<int?>.Default.Equals(month, other.month)
            && sequence == other.sequence
            && dueDate == other.dueDate
            && EqualityComparer<string>.Default.Equals(category, other.category)
            && EqualityComparer<string>.Default.Equals(displayCode, other.displayCode)
            && EqualityComparer<string>.Default.Equals(displayCategory, other.displayCategory)
            && EqualityComparer<string>.Default.Equals(suffix, other.suffix)
            && validFrom == other.validFrom;
    }

    /// <summary>
    /// Only keys of exactly this type compare equal.
    /// </summary>
    private Type EqualityContract => typeof(LookupKey);

    /// <summary>
    /// The F24 tax code.
    /// </summary>
    internal string GetCode() => code;

    internal string Description => description;

    internal string Category => category;
}
