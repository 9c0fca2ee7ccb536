/*
 * Builds purchase and subscription analytics events whose constructors only copy arguments into
 * readonly fields. AE_TLPIAB_Purchase renders to GAEvent, Firebase, Flurry and Crunchy outputs,
 * and its optional nested Error switches each output between a success shape and a failure shape.
 * AE_TLPIAB_Subscription feeds only the Crunchy output. The three Facebook events expose
 * facebookData and have value equality. In those events, ToString, GetHashCode, both Equals
 * overloads and the == and != operators each list the same fields, so a new field has to be added
 * to all of them.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame.FacebookCore;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  /// <summary>
  /// An empty error means the purchase succeeded; a present one supplies both the numeric code and
  /// the message used by the outputs.
  /// </summary>
  public class AE_TLPIAB_Purchase : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent, ICrunchyEvent {
    public readonly string sku;
    public readonly Option<Error> error;
    
    public string eventName { get { return "tlpiab_purchase"; } }

    public AE_TLPIAB_Purchase(string sku, Option<Error> error) {
      this.sku = sku;
      this.error = error;
    }

    /// <summary>
    /// On error the label carries the error message instead of the SKU, so the GA event for a
    /// failed purchase has no SKU. Both label choices are capped with trimTo(500, trimStart:
    /// false).
    /// </summary>
    public GAEvent toGA() {
      return new GAEvent(
        eventName, 
        error.fold("success", err => "error"),
        error.fold(() => sku.trimTo(500, trimStart: false), error => error.errorMsg.trimTo(500, trimStart: false))
      );
    }

    /// <summary>
    /// The SKU and the error message are given different Trim modes, KeepRightSide and
    /// KeepLeftSide, and errorNo goes through the numeric param overload.
    /// </summary>
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() {
      return FirebaseEvent.createEmptyParams()
        .addAnd("sku", FirebaseEvent.param(sku, FirebaseEvent.Trim.KeepRightSide))
        .addOptAnd("errorNo", error.map(err => FirebaseEvent.param(err.errorNo)))
        .addOptAnd("error", error.map(err => FirebaseEvent.param(err.errorMsg, FirebaseEvent.Trim.KeepLeftSide)));
    }

    /// <summary>
    /// Sends the same keys as firebaseParams, but as plain untrimmed strings, with errorNo
    /// formatted by ToString.
    /// </summary>
    public IDictionary<string, string> flurryParams() {
      return FlurryEvent.createEmptyParams()
        .addAnd("sku", sku)
        .addOptAnd("errorNo", error.map(a => a.errorNo.ToString()))
        .addOptAnd("error", error.map(a => a.errorMsg));
    }

    /// <summary>
    /// Only the SKU and error code reach the Crunchy output; the error message is left out.
    /// </summary>
    public CrunchyData crunchy { get {
      return new CrunchyData(
        "tlpiab-purchase",
        new Dictionary<string, string> { { "sku", sku } }
          .addOptAnd("errorNo", error.map(a => a.errorNo.ToString()))
      );
    } }

    public struct Error {
      /// <summary>
      /// Error number. See https://developer.android.com/google/play/billing/billing_reference.html
      /// </summary>
      public readonly int errorNo;
      /// <summary>
      /// Free text that becomes the GA label and the "error" parameter for Firebase and Flurry when
      /// the purchase fails.
      /// </summary>
      public readonly string errorMsg;

      public Error(int errorNo, string errorMsg) {
        this.errorNo = errorNo;
        this.errorMsg = errorMsg;
      }
    }
  }

  public class AE_TLPIAB_SuccessfulPurchase : IFacebookEvent, System.IEquatable<AE_TLPIAB_SuccessfulPurchase> {
    readonly string sku;
    /// <summary>
    /// Expression-bodied, so every read builds a new FacebookData from the stored SKU.
    /// </summary>
    public IFacebookData facebookData => new FacebookData(
      "successful_purchase",
      ImmutableArray.Create(
        FacebookEventParameter.a("sku", sku.s())
      )
    );

    public AE_TLPIAB_SuccessfulPurchase(string sku) {
      this.sku = sku;
    }

    public override string ToString() => $"AE_TLPIAB_SuccessfulPurchase(sku: {sku})";

    /// <summary>
    /// With a single field the 397 multiplier never takes effect, so the result is the SKU hash, or
    /// 0 for a null SKU.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        var hash = 0;
        hash = hash * 397 ^ (sku == null ? 0 : sku.GetHashCode());
        return hash;
      }
    }

    public bool Equals(AE_TLPIAB_SuccessfulPurchase other) => string.Equals(sku, other.sku);

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return obj is AE_TLPIAB_SuccessfulPurchase && Equals((AE_TLPIAB_SuccessfulPurchase) obj);
    }

    public static bool operator ==(AE_TLPIAB_SuccessfulPurchase left, AE_TLPIAB_SuccessfulPurchase right) => Equals(left, right);
    public static bool operator !=(AE_TLPIAB_SuccessfulPurchase left, AE_TLPIAB_SuccessfulPurchase right) => !Equals(left, right);
  }

  public class AE_TLPIAB_Subscription : ICrunchyEvent {
    public readonly string sku;

    public AE_TLPIAB_Subscription(string sku) {
      this.sku = sku;
    }
    
    public CrunchyData crunchy => new CrunchyData(
      "tlpiab-subscription",
      ImmutableArray.Create(
        F.kv("sku", sku.s())
      )
    );
  }

  public class AE_TLPIAB_Subscription_Valid : IFacebookEvent, System.IEquatable<AE_TLPIAB_Subscription_Valid> {
    readonly string purchaseSku;
    readonly bool trial;

    /// <summary>
    /// The trial flag is passed as a boolean parameter, not converted to text first.
    /// </summary>
    public IFacebookData facebookData => new FacebookData(
      "subscription_valid",
      ImmutableArray.Create(
        FacebookEventParameter.a("purchaseSku", purchaseSku),
        FacebookEventParameter.a("trial", trial)
      )
    );

    public AE_TLPIAB_Subscription_Valid(string purchaseSku, bool trial) {
      this.purchaseSku = purchaseSku;
      this.trial = trial;
    }

    public override string ToString() =>
      $"AE_TLPIAB_Subscription_Valid(purchaseSku: {purchaseSku}, trial: {trial})";

    public override int GetHashCode() {
      unchecked {
        var hash = 0;
        hash = hash * 397 ^ (purchaseSku == null ? 0 : purchaseSku.GetHashCode());
        hash = hash * 397 ^ trial.GetHashCode();
        return hash;
      }
    }

    public bool Equals(AE_TLPIAB_Subscription_Valid other) =>
      string.Equals(purchaseSku, other.purchaseSku) && trial.Equals(other.trial);

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return obj is AE_TLPIAB_Subscription_Valid && Equals((AE_TLPIAB_Subscription_Valid) obj);
    }

    public static bool operator ==(AE_TLPIAB_Subscription_Valid left, AE_TLPIAB_Subscription_Valid right) => Equals(left, right);
    public static bool operator !=(AE_TLPIAB_Subscription_Valid left, AE_TLPIAB_Subscription_Valid right) => !Equals(left, right);
  }

  public class AE_FacebookPurchase : IFacebookEvent, System.IEquatable<AE_FacebookPurchase> {
    readonly double price;
    readonly string priceCurrencyCode;
    readonly string sku;
    readonly IAP.Type type;

    /// <summary>
    /// Price and currency go to FacebookPurchaseData as separate arguments, while the SKU and
    /// purchase type travel as named parameters, the type converted through IAP.Type_.str.
    /// </summary>
    public IFacebookData facebookData => new FacebookPurchaseData(
      price, priceCurrencyCode,
      ImmutableArray.Create(
        FacebookEventParameter.a("sku", sku),
        FacebookEventParameter.a("type", type.s(IAP.Type_.str))
      )
    );

    public AE_FacebookPurchase(double price, string priceCurrencyCode, string sku, IAP.Type type) {
      this.price = price;
      this.priceCurrencyCode = priceCurrencyCode;
      this.sku = sku;
      this.type = type;
    }

    public override string ToString() =>
      $"AE_FacebookPurchase(price: {price}, priceCurrencyCode: {priceCurrencyCode}, sku: {sku}, type: {type})";

    /// <summary>
    /// Mixes each field in declaration order with hash * 397 ^ fieldHash, with null strings
    /// contributing 0. Since hash starts at 0, the first step leaves just the price hash.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        var hash = 0;
        hash = hash * 397 ^ price.GetHashCode();
        hash = hash * 397 ^ (priceCurrencyCode == null ? 0 : priceCurrencyCode.GetHashCode());
        hash = hash * 397 ^ (sku == null ? 0 : sku.GetHashCode());
        hash = hash * 397 ^ type.GetHashCode();
        return hash;
      }
    }

    /// <summary>
    /// double.Equals treats two NaN prices as equal, which keeps Equals consistent with GetHashCode
    /// when the price is NaN.
    /// </summary>
    public bool Equals(AE_FacebookPurchase other) =>
      price.Equals(other.price)
      && string.Equals(priceCurrencyCode, other.priceCurrencyCode)
      && string.Equals(sku, other.sku)
      && type.Equals(other.type);

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return obj is AE_FacebookPurchase && Equals((AE_FacebookPurchase) obj);
    }

    /// <summary>
    /// Both operators delegate to static object.Equals, so two null references compare equal and a
    /// single null compares unequal without reaching the typed Equals.
    /// </summary>
    public static bool operator ==(AE_FacebookPurchase left, AE_FacebookPurchase right) => Equals(left, right);
    public static bool operator !=(AE_FacebookPurchase left, AE_FacebookPurchase right) => !Equals(left, right);
  }
}
