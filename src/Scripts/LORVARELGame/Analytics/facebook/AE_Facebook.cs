/*
 * Holds the data for Facebook app events in two shapes. One is a general named event with an
 * optional value to sum and optional parameters; the other is a purchase with an amount, a
 * currency and parameters. Both are classes with value equality over all their fields. Their hash
 * codes combine fields with the multiply-by-397-and-xor pattern, and their == and != operators
 * route through static object.Equals, so null operands yield a result instead of a call on null.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.FacebookCore;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using static GenerationAttributes.Helpers;

namespace com.beltelor.LORVARELGame.Analytics {
  /// <summary>
  /// According to https://github.com/facebook/facebook-android-sdk/blob/master/facebook/src/com/facebook/AppEventsConstants.java
  /// </summary>
  public class FacebookData : IFacebookData, System.IEquatable<FacebookData> {
    public readonly string name;
    public readonly Option<double> valueToSum;
    /// <summary>
    /// None when built through the valueToSum-only constructor.
    /// </summary>
    public readonly Option<ImmutableArray<FacebookEventParameter>> parameters;

    /// <summary>
    /// For events that have parameters but nothing to sum.
    /// </summary>
    public FacebookData(string name, ImmutableArray<FacebookEventParameter> parameters) 
      : this(name, Option<double>.None, parameters.some()) { }

    /// <summary>
    /// For events that have only an optional value to sum and no parameters.
    /// </summary>
    public FacebookData(string name, Option<double> valueToSum)
      : this(name, valueToSum, Option<ImmutableArray<FacebookEventParameter>>.None) { }

    public FacebookData(
      string name, Option<double> valueToSum, Option<ImmutableArray<FacebookEventParameter>> parameters
    ) {
      this.name = name;
      this.valueToSum = valueToSum;
      this.parameters = parameters;
    }

    public override string ToString() =>
      $"FacebookData(name: {name}, valueToSum: {valueToSum}, parameters: {parameters})";

    public override int GetHashCode() {
      unchecked {
        int hashCode = 0;
        // A null name hashes as 0, matching string.Equals, which treats two null names as equal.
        hashCode = (hashCode * 397) ^ (name != null ? name.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ valueToSum.GetHashCode();
        hashCode = (hashCode * 397) ^ parameters.GetHashCode();
        return hashCode;
      }
    }

    public bool Equals(FacebookData other) => 
      string.Equals(name, other.name) && 
      valueToSum.Equals(other.valueToSum) && 
      parameters.Equals(other.parameters);

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return obj is FacebookData && Equals((FacebookData) obj);
    }

    /// <summary>
    /// Static object.Equals returns true for two nulls and false for exactly one null; only then
    /// does it call the instance Equals(object).
    /// </summary>
    public static bool operator ==(FacebookData left, FacebookData right) => Equals(left, right);

    public static bool operator !=(FacebookData left, FacebookData right) => !Equals(left, right);
  }

  public class FacebookPurchaseData : IFacebookData, System.IEquatable<FacebookPurchaseData> {
    public readonly double purchaseAmount;
    public readonly string currency;

    public readonly ImmutableArray<FacebookEventParameter> parameters;

    public FacebookPurchaseData(
      double purchaseAmount, string currency, 
      ImmutableArray<FacebookEventParameter> parameters
    ) {
      this.purchaseAmount = purchaseAmount;
      this.currency = currency;
      this.parameters = parameters;
    }

    public override string ToString() => 
      $"FacebookPurchaseData(purchaseAmount: {purchaseAmount}, currency: {currency}, " +
      $"parameters: [{parameters.enumerableToString()}])";

    public override int GetHashCode() {
      unchecked {
        int hashCode = 0;
        hashCode = (hashCode * 397) ^ purchaseAmount.GetHashCode();
        hashCode = (hashCode * 397) ^ (currency != null ? currency.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ parameters.GetHashCode();
        return hashCode;
      }
    }

    /// <summary>
    /// ImmutableArray equality compares the underlying array reference, not its elements. Two
    /// purchases with equal but separately built parameter arrays are therefore unequal, and their
    /// hashes follow the same rule.
    /// </summary>
    public bool Equals(FacebookPurchaseData other) => 
      purchaseAmount.Equals(other.purchaseAmount) && string.Equals(currency, other.currency) && 
      parameters.Equals(other.parameters);

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return obj is FacebookPurchaseData && Equals((FacebookPurchaseData) obj);
    }

    public static bool operator ==(FacebookPurchaseData left, FacebookPurchaseData right) => Equals(left, right);

    public static bool operator !=(FacebookPurchaseData left, FacebookPurchaseData right) => !Equals(left, right);
  }
}
