/*
 * Defines two value types, a price in cents and a SKU paired with its price, that compare by their
 * fields, and a helper that picks one of three functions by the store's kind and calls it with the
 * store.
 */
using System;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Services.Purchases {
  /// A price in euro cents.
  public struct Price : IEquatable<Price> {
    public readonly int cents;
    public Price(int cents) { this.cents = cents; }

    public bool Equals(Price other) => cents == other.cents;
    public override bool Equals(object obj) => obj is Price && Equals((Price) obj);
    public override int GetHashCode() => cents;
    /// <summary>
    /// Cents are split by integer division and remainder: 1299 prints as 12.99 followed by
    /// IAP.CURRENCY_CODE, and 5 prints as 0.05.
    /// </summary>
    public override string ToString() => $"{nameof(Price)}({cents / 100}.{cents % 100:00} {IAP.CURRENCY_CODE})";
  }

  /// A store SKU and what it costs.
  public struct SkuAndPrice : IEquatable<SkuAndPrice> {
    public readonly string sku;
    public readonly Price price;
    public SkuAndPrice(string sku, Price price) { this.sku = sku; this.price = price; }

    public bool Equals(SkuAndPrice other) => sku == other.sku && price.Equals(other.price);
    public override bool Equals(object obj) => obj is SkuAndPrice && Equals((SkuAndPrice) obj);
    /// <summary>
    /// Multiplication binds before XOR, so the SKU's hash is scaled by 397 and then XORed with the
    /// price's hash; a null SKU counts as 0.
    /// </summary>
    public override int GetHashCode() => (sku?.GetHashCode() ?? 0) * 397 ^ price.GetHashCode();
    public override string ToString() => $"{nameof(SkuAndPrice)}({sku}, {price})";
  }

  public static class StoreMatcher {
    public static A match<A>(
      IAP.Store store, Fn<IAP.Store, A> appleStore, Fn<IAP.Store, A> googlePlay, Fn<IAP.Store, A> amazon
    ) {
      // Each function gets the store it was chosen for, so callers can read store-specific data
      // inside it.
      switch (store.storeKind) {
        case IAP.StoreKind.AppleStore: return appleStore(store);
        case IAP.StoreKind.GooglePlay: return googlePlay(store);
        case IAP.StoreKind.Amazon: return amazon(store);
        // Any kind besides the three listed throws, including values cast into the enum.
        default: throw new ArgumentOutOfRangeException(nameof(store), store.storeKind, null);
      }
    }
  }
}
