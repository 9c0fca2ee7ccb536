/*
 * Shared purchase types. One extension turns an optional purchase into a reactive bool. Two value
 * structs hold a store price and purchase details, comparing field by field.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.tlpiab {
  public static class IAPStateExts {
    /// <summary>
    /// Maps the reactive purchase option to true when it holds a value and false when empty.
    /// </summary>
    public static IRxVal<bool> isPurchasedBool(this IAPState s) =>
      s.isPurchased.map(a => a.isSome);
  }

  public struct StorePrice : IEquatable<StorePrice> {
    public readonly string displayPrice;
    public readonly double priceValue;
    public readonly string priceCurrencyCode;

    public StorePrice(string displayPrice, double priceValue, string priceCurrencyCode) {
      this.displayPrice = displayPrice;
      this.priceValue = priceValue;
      this.priceCurrencyCode = priceCurrencyCode;
    }

    public override string ToString() =>
      $"StorePrice(displayPrice: {displayPrice}, priceValue: {priceValue}, priceCurrencyCode: {priceCurrencyCode})";

    /// <summary>
    /// Null strings hash as 0, and unchecked lets the 397 multiplications wrap on overflow instead
    /// of throwing.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        var hashCode = displayPrice?.GetHashCode() ?? 0;
        hashCode = (hashCode * 397) ^ priceValue.GetHashCode();
        hashCode = (hashCode * 397) ^ (priceCurrencyCode?.GetHashCode() ?? 0);
        return hashCode;
      }
    }

    /// <summary>
    /// double.Equals treats two NaN prices as equal, unlike the == operator on doubles.
    /// </summary>
    public bool Equals(StorePrice other) {
      return string.Equals(displayPrice, other.displayPrice) && priceValue.Equals(other.priceValue) &&
             string.Equals(priceCurrencyCode, other.priceCurrencyCode);
    }

    public override bool Equals(object obj) {
      if (obj == null) return false;
      // A boxed value of any other type, or null, is never equal.
      return obj is StorePrice && Equals((StorePrice) obj);
    }

    public static bool operator ==(StorePrice left, StorePrice right) => left.Equals(right);

    public static bool operator !=(StorePrice left, StorePrice right) => !left.Equals(right);
  }

  /// <summary>
  /// A default instance has both strings null, which Equals and GetHashCode both handle.
  /// </summary>
  public struct IAPPurchaseDetails {
    public readonly string sku, token;

    public bool Equals(IAPPurchaseDetails other) {
      return string.Equals(sku, other.sku) && string.Equals(token, other.token);
    }

    public override bool Equals(object obj) {
      if (obj == null) return false;
      return obj is IAPPurchaseDetails && Equals((IAPPurchaseDetails) obj);
    }

    public override int GetHashCode() {
      unchecked {
        // Same 397 mixing as StorePrice. Because of it, swapping sku and token usually changes the
        // hash.
        return ((sku != null ? sku.GetHashCode() : 0) * 397) ^ (token != null ? token.GetHashCode() : 0);
      }
    }

    public IAPPurchaseDetails(
      string sku, string token
    ) {
      this.sku = sku;
      this.token = token;
    }

    public override string ToString() => $"{nameof(IAPPurchaseDetails)}[{nameof(sku)}: {sku}, {nameof(token)}: {token}]";
  }
}
