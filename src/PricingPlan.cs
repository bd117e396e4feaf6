/*
 * Immutable plan data (prices, device limit, discount and trial flag) with value equality. Two
 * plans are equal only when their types match exactly and all five fields are equal, and the hash
 * folds in the same fields, so equal plans hash alike. ToString renders the fields through
 * PrintMembers.
 */
using System;

internal sealed partial class PricingPlan : IEquatable<PricingPlan>
{
    private readonly decimal monthlyPrice;

    private readonly decimal yearlyPrice;

    private readonly int maxDevices;

    private readonly decimal discountPercent;

    private readonly bool isTrial;

    public PricingPlan(decimal monthlyPrice, decimal yearlyPrice, int maxDevices, decimal discountPercent, bool isTrial)
    {
        this.monthlyPrice = monthlyPrice;
        this.yearlyPrice = yearlyPrice;
        this.maxDevices = maxDevices;
        this.discountPercent = discountPercent;
        this.isTrial = isTrial;
    }

    /// <summary>
    /// Copies all five fields from another plan into a new instance.
    /// </summary>
    private PricingPlan(PricingPlan original)
    {
        monthlyPrice = original.monthlyPrice;
        yearlyPrice = original.yearlyPrice;
        maxDevices = original.maxDevices;
        discountPercent = original.discountPercent;
        isTrial = original.isTrial;
    }

    /// <summary>
    /// Wraps PrintMembers output in braces after a fixed prefix, for example "WriteFrm {
    /// MonthlyPrice = 10, ..., IsTrial = False }".
    /// </summary>
    public override string ToString()
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("WriteFrm");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    public static bool operator !=(PricingPlan left, PricingPlan right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Reference equality, including both sides null, gives true; a null left with a non-null right
    /// gives false; otherwise Equals decides, and it handles a null right.
    /// </summary>
    public static bool operator ==(PricingPlan left, PricingPlan right)
    {
        if ((object)left == right)
        {
            return true;
        }
        if ((object)left != null)
        {
            return left.Equals(right);
        }
        return false;
    }

    /// <summary>
    /// Starts from the type's hash and, for each field in declaration order, computes hash *
    /// -1521134295 + fieldHash, so equal field values in a different order give a different hash.
    /// </summary>
    public override int GetHashCode()
    {
        return ((((System.Collections.Generic.EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + System.Collections.Generic.EqualityComparer<decimal>.Default.GetHashCode(monthlyPrice)) * -1521134295 + System.Collections.Generic.EqualityComparer<decimal>.Default.GetHashCode(yearlyPrice)) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(maxDevices)) * -1521134295 + System.Collections.Generic.EqualityComparer<decimal>.Default.GetHashCode(discountPercent)) * -1521134295 + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(isTrial);
    }

    /// <summary>
    /// A null argument or one of another type becomes null through as, and so compares unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
        return Equals(obj as PricingPlan);
    }

    public bool Equals(PricingPlan other)
    {
        if ((object)this == other)
        {
            return true;
        }
        // Each field is compared with its default comparer, so decimals compare by value: 10.0m
        // equals 10m.
        if ((object)other != null && EqualityContract == other.EqualityContract && System.Collections.Generic.EqualityComparer<decimal>.Default.Equals(monthlyPrice, other.monthlyPrice) && System.Collections.Generic.EqualityComparer<decimal>.Default.Equals(yearlyPrice, other.yearlyPrice) && System.Collections.Generic.EqualityComparer<int>.Default.Equals(maxDevices, other.maxDevices) && System.Collections.Generic.EqualityComparer<decimal>.Default.Equals(discountPercent, other.discountPercent) && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(isTrial, other.isTrial))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only plans of exactly this type compare equal.
    /// </summary>
    private Type EqualityContract => typeof(PricingPlan);

    /// <summary>
    /// Decimals and the bool are formatted with the current culture. Returning true makes ToString
    /// add a space before the closing brace.
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append($"MonthlyPrice = {monthlyPrice}, YearlyPrice = {yearlyPrice}, MaxDevices = {maxDevices}, DiscountPercent = {discountPercent}, IsTrial = {isTrial}");
        return true;
    }
}
