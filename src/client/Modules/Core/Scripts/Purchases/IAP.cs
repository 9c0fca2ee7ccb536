/*
 * Defines in-app purchase products as serializable inspector data and works out the store SKUs and
 * prices for each store. An IAP holds a default listing, a base euro-cent price with optional
 * per-store overrides, an Android SKU and an optional sweet pricing group. Subclasses fix the
 * product type and add subscription or virtual currency fields. In the editor, onValidate first
 * normalises the listing and the SKU, then validate(Store) collects error messages, where an empty
 * result means valid. At runtime skuForSession picks one SKU for the current variant, while
 * allSkusForStore lists every SKU with its price for a store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using com.beltelor.LORVARELGame.Purchases.sweet_pricing;
using com.beltelor.LORVARELGame.Services.Purchases;
using com.beltelor.LORVARELGame.sweet_pricing;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Validation;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.validations;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.unity_serialization;
using JetBrains.Annotations;

using AdvancedInspector;

using UnityEngine;
using UnityEngine.Serialization;

namespace com.beltelor.LORVARELGame.Purchases {
  [Serializable, AdvancedInspector]
  public class IAPListing : IMB_OnValidate {
    const int MAX_LENGTH_TITLE = 55;
    const int MAX_LENGTH_DESCRIPTION = 80;

    /// <summary>
    /// The help item is rebuilt on each access, so it always reflects the current title against the
    /// 55 character limit.
    /// </summary>
    HelpItem titleHelp => FieldValidations.strHelp(() => title, MAX_LENGTH_TITLE);
    HelpItem descriptionHelp => FieldValidations.strHelp(() => description, MAX_LENGTH_DESCRIPTION, allowEmpty: false);

    public override string ToString() => $"{nameof(IAPListing)}[{nameof(title)}: {title}, {nameof(description)}: {description}]";

    [Inspect, UsedImplicitly]
    void inspectorPrintTitleToConsole() => Log.d.info(title);

    [Help(nameof(titleHelp))]
    public string title = "";
    [Help(nameof(descriptionHelp))]
    public string description = "";

    /// <summary>
    /// Runs from the inspector's validation hook and cuts title and description down to 55 and 80
    /// characters, so stored values stay within the limits the help items check.
    /// </summary>
    public void OnValidate() {
      title = title.trimTo(MAX_LENGTH_TITLE, allowEmpty: false);
      description = description.trimTo(MAX_LENGTH_DESCRIPTION, allowEmpty: false);
    }

    /// <summary>
    /// Yields one message when the title is empty or only whitespace, otherwise nothing; the
    /// description is not checked here.
    /// </summary>
    public IEnumerable<string> validate =>
      title.Trim().isEmpty().opt($"{nameof(title)} can't be empty").asEnum();
  }

  [Serializable, AdvancedInspector]
  // ReSharper disable InconsistentNaming
  public abstract class IAP {
    /// <summary>
    /// Every cent value in this class, the base price and the store overrides alike, is in this
    /// currency.
    /// </summary>
    public const string CURRENCY_CODE = "EUR";
    const int MAX_LENGTH_ANDROID_SKU = 141;

    /// <summary>
    /// Per-store price overrides in euro cents keyed by store kind, declared as a concrete subclass
    /// so the generic dictionary can be serialized.
    /// </summary>
    [Serializable]
    class StorePriceDictionary : UDictionary<StoreKind, int> { }

    public enum Type : byte { Consumable, Permanent, Subscription }
    public static class Type_ {
      /// <summary>
      /// Maps each product type to its lowercase name; any byte value outside the three declared
      /// types throws.
      /// </summary>
      public static readonly Str<Type> str = new Str.LambdaStr<Type>(t => {
        switch (t) {
          case Type.Consumable: return "consumable";
          case Type.Permanent: return "permanent";
          case Type.Subscription: return "subscription";
          default: throw new ArgumentOutOfRangeException(nameof(t), t, null);
        }
      });
    }

    public interface Store {
      StoreKind storeKind { get; }
      Option<string> googlePlayPublicKey { get; }
    }

    /// <summary>
    /// Apple and Amazon stores carry no data, so each exists as one shared instance behind a
    /// private constructor and reports no Google Play key.
    /// </summary>
    public class AppleStore : Store {
      AppleStore() { }
      public StoreKind storeKind => StoreKind.AppleStore;
      public Option<string> googlePlayPublicKey => Option<string>.None;
      public static readonly Store instance = new AppleStore();
    }
    public class AmazonStore : Store {
      AmazonStore() { }
      public StoreKind storeKind => StoreKind.Amazon;
      public Option<string> googlePlayPublicKey => Option<string>.None;
      public static readonly Store instance = new AmazonStore();
    }
    /// <summary>
    /// Carries the Google Play public key; two instances are equal when their keys are equal,
    /// including when both keys are null.
    /// </summary>
    public class GooglePlayStore : Store, IEquatable<GooglePlayStore> {
      public readonly string key;
      public StoreKind storeKind => StoreKind.GooglePlay;
      public Option<string> googlePlayPublicKey => key.some();

      public GooglePlayStore(string key) {
        this.key = key;
      }

      public override string ToString() => $"{nameof(GooglePlayStore)}(key: {key})";

      /// <summary>
      /// Starting from zero, the result is just the key's hash, or 0 for a null key, which keeps it
      /// consistent with Equals.
      /// </summary>
      public override int GetHashCode() {
        int result = 0;
        result = (result * 397) ^ (key != null ? key.GetHashCode() : 0);
        return result;
      }

      public bool Equals(GooglePlayStore other) {
        return !ReferenceEquals(null, other) && string.Equals(key, other.key);
      }

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        return obj is GooglePlayStore && Equals((GooglePlayStore) obj);
      }

      public static bool operator ==(GooglePlayStore left, GooglePlayStore right) {
        // The static object.Equals handles null operands before calling the override, so two null
        // references compare equal and one null compares unequal.
        return Equals(left, right);
      }

      public static bool operator !=(GooglePlayStore left, GooglePlayStore right) {
        return !Equals(left, right);
      }
    }

    public enum StoreKind : byte { AppleStore, GooglePlay, Amazon }

    const string PRICE = "Price";
    [SerializeField, FormerlySerializedAs("defaultLanguageListing")] IAPListing _defaultLanguageListing;

    public abstract Type type { get; }

    /// <summary>
    /// When the length check finds nothing wrong, a standing warning is shown instead, so the SKU
    /// field always carries a note.
    /// </summary>
    AdvancedInspector.HelpItem androidSkuHelp =>
      FieldValidations.strHelp(() => androidSku, MAX_LENGTH_ANDROID_SKU)
      .mapVal(help =>
        help.Type == AdvancedInspector.HelpType.None
        ? new AdvancedInspector.HelpItem(
          HelpType.Warning,
          "Take care when changing this value, this is tied to Google Play purchases!"
        ) 
        : help);

    /// <summary>
    /// Minimum Amazon price checked by validatePrice; the string form is only used in its message.
    /// </summary>
    const int AMAZON_PRICE_MINIMUM = 69; // in euro cents
    const string AMAZON_PRICE_MINIMUM_STR = "0.69€";

    /// <summary>
    /// The default of 50 cents is below the Amazon minimum, so an Amazon store without an override
    /// fails validation until the price is raised.
    /// </summary>
    [SerializeField,
    Group(PRICE), Expandable(AlwaysExpanded = true),
    RangeValue(50, 35000)] int priceEuroCents = 50; // This property should not be accessible anyway
    [SerializeField,
    Group(PRICE), Expandable(AlwaysExpanded = true),
    Help(HelpType.Info, "Amazon min price is 0.69€ cents.")]
    StorePriceDictionary overridePriceOnStore = new StorePriceDictionary();

    [SerializeField, UniqueValue("IAP SKU"),
    Help(nameof(androidSkuHelp))] string androidSku; // This property should not be accessible anyway
    [SerializeField] sweet_pricing.SweetPricingGroupOption _sweetPricing;
    [SerializeField] bool _onPurchaseDisablesAds = true;

    /// <summary>
    /// Matches any character other than lowercase letters, digits, underscore and dot; onValidate
    /// replaces each match with an underscore.
    /// </summary>
    [HideInInspector]
    public static readonly Regex androidSkuValidationRegex = new Regex(@"[^a-z0-9_\.]");

    /// <summary>
    /// Used by subclasses with no constructor of their own, leaving every field at its declared
    /// default.
    /// </summary>
    protected IAP() {}

    protected IAP(
      IAPListing defaultLanguageListing,  Price price, string androidSku,
      Option<sweet_pricing.SweetPricingGroup> sweetPricing
    ) {
      _defaultLanguageListing = defaultLanguageListing;
      priceEuroCents = price.cents;
      this.androidSku = androidSku;
      // Wraps the option in a serializable holder; sweetPricing reads it back as an option.
      _sweetPricing = new sweet_pricing.SweetPricingGroupOption(sweetPricing);
    }

    public IAPListing defaultLanguageListing => _defaultLanguageListing;

    /// <summary>
    /// An override for the store wins over the base price: with a base of 199 and a Google Play
    /// override of 149, Google Play gets 149 and Apple gets 199.
    /// </summary>
    public Price price(StoreKind store) =>
      new Price(overridePriceOnStore.get(store).getOrElse(priceEuroCents));

    public Option<sweet_pricing.SweetPricingGroup> sweetPricing => _sweetPricing;

    public string uniqueId => androidSku;

    /// <summary>
    /// Normalises the SKU: null becomes empty, it is cut to 141 characters and lowercased, then
    /// stray characters become underscores, so "Gems-Pack 1" turns into "gems_pack_1".
    /// </summary>
    public virtual void onValidate() {
      defaultLanguageListing?.OnValidate();
      androidSku = androidSkuValidationRegex.Replace(
        (androidSku ?? "").trimTo(MAX_LENGTH_ANDROID_SKU, allowEmpty: false).ToLower(), "_");
    }

    /// <summary>
    /// Only Amazon is checked, and against the effective price including any override, so an Amazon
    /// override of 59 yields the message even when the base price is higher.
    /// </summary>
    Option<string> validatePrice(Store store) {
      return store.storeKind == StoreKind.Amazon && price(store.storeKind).cents < AMAZON_PRICE_MINIMUM
        ? $"Price on Amazon cannot be lower than {AMAZON_PRICE_MINIMUM_STR}".some()
        : Option<string>.None;
    }

    /// <summary>
    /// Gathers the SKU check, the listing's own messages prefixed with the field name, and the
    /// price check into one flat sequence.
    /// </summary>
    public IEnumerable<string> validate(Store store) =>
      new [] {
          androidSku.Trim().isEmpty().opt($"{nameof(androidSku)} cannot be empty").asEnum(),
          defaultLanguageListing.validate.Select(s => $"{nameof(defaultLanguageListing)}: {s}"),
          validatePrice(store).asEnum(),
        }
        .flatten();

    /// <summary>
    /// StoreMatcher picks one of three branches by store; two of them prefix the bundle identifier,
    /// so bundle "my.app" and SKU "coins" give "my.app.coins", while the third branch uses the bare
    /// SKU.
    /// </summary>
    static string getBaseSku(Store store, string sku, string bundleIdentifier) =>
      StoreMatcher.match(
        store,
        _ => $"{bundleIdentifier}.{sku}",
        _ => $"{bundleIdentifier}.{sku}",
        _ => sku
      );


    public StoreAndSPSkus skuForSession(Store store, Option<Variant> variantOpt) {
      // Prepending bundle identifier to SKU in order to improve security. We don't want to have SKUs
      // which look like payment.example.product in our binaries.
      var baseSku = getBaseSku(store, androidSku, Application.identifier);
      // The zip holds a value only when both a sweet pricing group and a variant exist; otherwise
      // the base SKU is used with no sweet pricing SKU.
      var skus = sweetPricing.zip(variantOpt).fold(
        () => new StoreAndSPSkus(Option<SPSku>.None, baseSku),
        t => {
          // The variant chooses the product SKU for the group's product id, and the group then
          // builds the store SKU from the base SKU and that choice.
          var spSku = t._2.getProductSku(t._1.productId);
          var sku = t._1.transformSku(baseSku, spSku);
          return new StoreAndSPSkus(spSku.some(), sku);
        });
      // Checking the level first skips building the debug string when debug logging is off.
      if (Log.d.isDebug())
        Log.d.debug($"{nameof(IAP)}#{nameof(skuForSession)}({this}) = {skus}, spGroup = {sweetPricing}");
      return skus;
    }

    public IEnumerable<SkuAndPrice> allSkusForStore(Store store, string bundleIdentifier, bool sweetPricingEnabled) {
      var baseSku = getBaseSku(store, androidSku, bundleIdentifier);
      var fullPrice = new SkuAndPrice(baseSku, price(store.storeKind));
      // The filter drops the group when sweet pricing is disabled, so this loop runs at most once
      // and returns the group's SKUs built from the full-price entry.
      foreach (var spGroup in sweetPricing.filter(sweetPricingEnabled))
        return spGroup.allSkus(fullPrice);
      // Without an enabled group, the store gets only the single full-price SKU.
      return fullPrice.Yield();
    }

    /// <summary>
    /// Uses the running app's identifier, the same prefix skuForSession applies, so the listed SKUs
    /// match those requested at runtime.
    /// </summary>
    public IEnumerable<SkuAndPrice> allSkusForStore(Store store, bool sweetPricingEnabled) =>
      allSkusForStore(store, Application.identifier, sweetPricingEnabled);

    public bool onPurchaseDisablesAds => _onPurchaseDisablesAds;
  }

  [Serializable, AdvancedInspector]
  public class PermanentIAP : IAP {
    public override IAP.Type type => Type.Permanent;

    public PermanentIAP(
      IAPListing defaultLanguageListing, Price price, string androidSku,
      Option<sweet_pricing.SweetPricingGroup> sweetPricing
    ) : base(defaultLanguageListing, price, androidSku, sweetPricing) {}

    public override string ToString() => $"{nameof(PermanentIAP)}({uniqueId})";
  }

  [Serializable] public class UnityOptionPermanentIAP : UnityOption<PermanentIAP> {}

  [Serializable, AdvancedInspector]
  public class ConsumableIAP : IAP {
    public override IAP.Type type => Type.Consumable;
    public override string ToString() => $"{nameof(ConsumableIAP)}({uniqueId})";
  }

  [Serializable, AdvancedInspector]
  public class SubscriptionIAP : IAP {
    public static class GooglePlay {
      public enum BillingPeriod : byte {
        Weekly, Monthly, ThreeMonths, SixMonths, Yearly
      }
    }

    [SerializeField] GooglePlay.BillingPeriod _googlePlayBillingPeriod;
    [SerializeField]
    [Help(HelpType.Info, "Free trials must run for at least 3 days. " +
      "At the end of the free trial, your users will be charged the full subscription price.")]
    UnityOptionUInt _googlePlayFreeTrialDays;

    public GooglePlay.BillingPeriod googlePlayBillingPeriod => _googlePlayBillingPeriod;
    public Option<uint> googlePlayFreeTrialDays => _googlePlayFreeTrialDays.value;

    public override IAP.Type type => Type.Subscription;

    SubscriptionIAP() { }

    public SubscriptionIAP(
      IAPListing defaultLanguageListing, Price price, string androidSku,
      Option<sweet_pricing.SweetPricingGroup> sweetPricing,
      GooglePlay.BillingPeriod googlePlayBillingPeriod,
      Option<uint> googlePlayFreeTrialDays
    ) : base(defaultLanguageListing, price, androidSku, sweetPricing) {
      _googlePlayBillingPeriod = googlePlayBillingPeriod;
      _googlePlayFreeTrialDays = new UnityOptionUInt(googlePlayFreeTrialDays);
    }

    public override string ToString() => $"{nameof(SubscriptionIAP)}({uniqueId})";

    /// <summary>
    /// Runs the base normalisation first, then raises a too-short free trial.
    /// </summary>
    public override void onValidate() {
      base.onValidate();
      validateFreeTrial(_googlePlayFreeTrialDays);
    }

    public static void validateFreeTrial(Ref<Option<uint>> freeTrial) {
      // Raises any set trial to at least three days, so 1 becomes 3 and 7 stays 7; an unset trial
      // stays unset.
      freeTrial.value = freeTrial.value.map(days => Math.Max(3u, days));
    }
  }

  [Serializable, AdvancedInspector]
  public class VirtualCurrencyIAP : ConsumableIAP {
    [SerializeField, FormerlySerializedAs("amount")] int _amount = 0;
    [SerializeField, FormerlySerializedAs("extraAmount")] int _extraAmount = 0;

    public int amount => _amount;
    public int extraAmount => _extraAmount;
    /// <summary>
    /// For example, an amount of 100 with 20 extra grants 120.
    /// </summary>
    public int totalAmount => amount + extraAmount;

    public override string ToString() => $"{nameof(VirtualCurrencyIAP)}({uniqueId}, {amount}+{extraAmount}={totalAmount})";
  }
}
