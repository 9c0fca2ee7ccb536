using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELGame.Services.Purchases;
using com.beltelor.LORVARELGame.sweet_pricing;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.unity_serialization;
using UnityEngine;

namespace com.beltelor.LORVARELGame.sweet_pricing {
  /// The SKU a sweet-pricing variant sells a product under.
  public struct SPSku : IEquatable<SPSku> {
    public readonly string sku;
    public SPSku(string sku) { this.sku = sku; }

    public bool Equals(SPSku other) => sku == other.sku;
    public override bool Equals(object obj) => obj is SPSku && Equals((SPSku) obj);
    public override int GetHashCode() => sku?.GetHashCode() ?? 0;
    public override string ToString() => $"{nameof(SPSku)}({sku})";
  }

  /// The sweet-pricing (price testing) variant this session sells at: the index into each group's variant prices.
  public struct Variant {
    public readonly int index;
    public Variant(int index) { this.index = index; }

    public SPSku getProductSku(string productId) => new SPSku($"{productId}_sp{index}");
    public override string ToString() => $"{nameof(Variant)}({index})";
  }

  /// Sweet pricing once the session's variant is known.
  public class SweetPricingInitialized {
    public readonly Variant variant;
    public int storeViews { get; private set; }

    public SweetPricingInitialized(Variant variant) { this.variant = variant; }

    public void trackStoreView() {
      storeViews++;
      if (Log.d.isDebug()) Log.d.debug($"Sweet pricing store view #{storeViews} in {variant}");
    }
  }

  public static class SweetPricingInitializedExts {
    public static void trackStoreView(this Option<SweetPricingInitialized> sp) {
      foreach (var s in sp) s.trackStoreView();
    }
  }

  /// The SKU a product is bought under in this session, and its sweet-pricing SKU if a variant applies.
  public struct StoreAndSPSkus {
    public readonly Option<SPSku> spSku;
    public readonly string sku;
    public StoreAndSPSkus(Option<SPSku> spSku, string sku) { this.spSku = spSku; this.sku = sku; }
    public override string ToString() => $"{nameof(StoreAndSPSkus)}({nameof(spSku)}: {spSku}, {nameof(sku)}: {sku})";
  }
}

namespace com.beltelor.LORVARELGame.Purchases.sweet_pricing {
  /// A product sold at other prices in sweet-pricing variants, each under its own SKU.
  [Serializable]
  public class SweetPricingGroup {
    [SerializeField] string _productId;
    [SerializeField] int[] _variantPricesEuroCents = new int[0];

    SweetPricingGroup() {}
    public SweetPricingGroup(string productId, int[] variantPricesEuroCents) {
      _productId = productId;
      _variantPricesEuroCents = variantPricesEuroCents;
    }

    public string productId => _productId;

    public string transformSku(string baseSku, SPSku spSku) => $"{baseSku}.{spSku.sku}";

    /// The full-price SKU, then each variant's SKU at its price.
    public IEnumerable<SkuAndPrice> allSkus(SkuAndPrice fullPrice) =>
      new[] { fullPrice }.Concat(_variantPricesEuroCents.Select((cents, idx) => new SkuAndPrice(
        transformSku(fullPrice.sku, new Variant(idx).getProductSku(productId)), new Price(cents)
      )));

    public override string ToString() => $"{nameof(SweetPricingGroup)}({productId})";
  }

  [Serializable]
  public class SweetPricingGroupOption : UnityOption<SweetPricingGroup> {
    public SweetPricingGroupOption() {}
    public SweetPricingGroupOption(Option<SweetPricingGroup> value) : base(value) {}
    public static implicit operator Option<SweetPricingGroup>(SweetPricingGroupOption o) =>
      o == null ? Option<SweetPricingGroup>.None : o.value;
  }
}
