/*
 * Builds ad-related analytics events that each render themselves for several analytics outputs: a
 * GAEvent through toGA, Firebase and Flurry parameter dictionaries, and a CrunchyData payload.
 * Constructors only copy arguments into readonly fields, and every output is rebuilt from those
 * fields on each call, so the formats share no state. AE_LORVARELAds_TryShowAd nests FilledWith,
 * whose str converter turns an optional failure into the result text reused by all its outputs.
 * Its Crunchy output also borrows the rewarded-kind extension.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public class AE_LORVARELAds_AdNetworkInit : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent, ICrunchyEvent {
    public readonly AdNetwork network;
    public readonly bool success;

    public string eventName { get { return "tlpads_ad_network_init"; } }

    public AE_LORVARELAds_AdNetworkInit(AdNetwork network, bool success) {
      this.network = network;
      this.success = success;
    }

    /// <summary>
    /// The outcome text goes in the second GAEvent argument and the network name in the third, so
    /// one event name covers both results.
    /// </summary>
    public GAEvent toGA() {
      return new GAEvent(
        eventName, 
        success ? "success" : "error",
        network.name()
      );
    }

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() {
      return FirebaseEvent.createEmptyParams()
        .addAnd("network", network.name().firebaseParam(FirebaseEvent.Trim.KeepRightSide))
        .addAnd("success", success.s().firebaseParam(FirebaseEvent.Trim.KeepRightSide));
    }

    public IDictionary<string, string> flurryParams() {
      return FlurryEvent.createEmptyParams()
        .addAnd("network", network.name())
        .addAnd("success", success.s());
    }

    /// <summary>
    /// Uses network.s(AdNetwork_.str) rather than name(), so the Crunchy network text comes from a
    /// different converter than the other three outputs.
    /// </summary>
    public CrunchyData crunchy => new CrunchyData(
      "ad-network-init",
      ImmutableArray.Create(
        F.kv("network", network.s(AdNetwork_.str)),
        F.kv("success", success.s())
      )
    );
  }

  public class AE_LORVARELAds_AdFetch : ICrunchyEvent {
    public readonly AdNetwork network;
    public readonly AdType type;
    public readonly AdFetchReportState kind;

    public AE_LORVARELAds_AdFetch(AdNetwork network, AdType type, AdFetchReportState kind) {
      this.network = network;
      this.type = type;
      this.kind = kind;
    }
    
    public CrunchyData crunchy => new CrunchyData(
      "ad-fetch",
      ImmutableArray.Create(
        F.kv("network", network.s(AdNetwork_.str)),
        F.kv("ad-type", type.s(AdType_.str)),
        F.kv("kind", kind.s(AdFetchReportState_.str))
      )
    );
  }

  public static class AE_LORVARELAds_Rewarded_Kind_ {
    /// <summary>
    /// Maps each of the four rewarded kinds to its dash-separated text; any other value cast to the
    /// enum throws ArgumentOutOfRangeException rather than logging an unknown kind.
    /// </summary>
    public static string asStr(this AE_LORVARELAds_Rewarded_Kind kind) {
      switch (kind) {
        case AE_LORVARELAds_Rewarded_Kind.ButtonRendered: return "btn-render";
        case AE_LORVARELAds_Rewarded_Kind.ButtonClicked: return "btn-click";
        case AE_LORVARELAds_Rewarded_Kind.FullView: return "full-view";
        case AE_LORVARELAds_Rewarded_Kind.PartialView: return "partial-view";
        default: throw new ArgumentOutOfRangeException("kind", kind, null);
      }
    }
  }

  public class AE_LORVARELAds_TryShowAd : IConvertableToGAEvent, IFirebaseEvent, IFlurryEvent, ICrunchyEvent, IEquatable<AE_LORVARELAds_TryShowAd> {
    public readonly AdFormat format;
    public readonly string analyticsScreenName;
    public readonly Option<FilledWith> filledWith;

    public string eventName { get { return "tlpads_try_show_ad"; } }

    public AE_LORVARELAds_TryShowAd(AdFormat format, string analyticsScreenName, Option<FilledWith> filledWith) {
      this.format = format;
      this.analyticsScreenName = analyticsScreenName;
      this.filledWith = filledWith;
    }

    /// <summary>
    /// The label is "no-fill" when filledWith is empty, otherwise the network name and result
    /// joined by an underscore. For example, a fill with an empty result gives
    /// "&lt;network&gt;_success" and a FailCheck result gives "&lt;network&gt;_failCheck".
    /// </summary>
    public GAEvent toGA() {
      return new GAEvent(
        eventName,
        format.s(AdFormat_.str),
        filledWith.fold("no-fill", a => $"{a.network.name()}_{a.resultStr}")
      );
    }

    /// <summary>
    /// Unlike flurryParams, the screen name is not sent here; filled_with and ad_show_result are
    /// both derived from filledWith in the same way.
    /// </summary>
    public IDictionary<string, OneOf<string, long, double>> firebaseParams() {
      return FirebaseEvent.createEmptyParams()
        .addAnd("format", format.s(AdFormat_.str).firebaseParam(FirebaseEvent.Trim.KeepRightSide))
        .addOptAnd("filled_with", filledWith.map(a => a.network.name().firebaseParam(FirebaseEvent.Trim.KeepRightSide)))
        .addOptAnd("ad_show_result", filledWith.map(a => a.resultStr.firebaseParam(FirebaseEvent.Trim.KeepRightSide)));
    }

    public IDictionary<string, string> flurryParams() {
      return FlurryEvent.createEmptyParams()
        .addAnd("format", format.s(AdFormat_.str))
        .addAnd("screen", analyticsScreenName)
        .addOptAnd("filled_with", filledWith.map(a => a.network.name()))
        .addOptAnd("ad_show_result", filledWith.map(a => a.resultStr));
    }

    public CrunchyData crunchy { get {
      // The format text itself becomes the Crunchy event name, so each ad format is recorded under
      // its own name.
      var name = format.s(AdFormat_.str);
      var data = new Dictionary<string, string> {
        { "ad-network", filledWith.map(a => a.network).s(CrunchyHelpers.networkOptStr) },
        { "screen", analyticsScreenName }
      };
      return new CrunchyData(
        name,
        data
          .addOptAnd("ad-show-event", filledWith.map(a => a.resultStr))
          .addOptAnd("kind", (format == AdFormat.Rewarded).opt(AE_LORVARELAds_Rewarded_Kind.ButtonClicked.asStr()))
      );
    } }

    public override string ToString() =>
      $"AE_LORVARELAds_TryShowAd(format: {format}, analyticsScreenName: {analyticsScreenName}, filledWith: {filledWith})";

    /// <summary>
    /// Mixes the fields with hash * 397 ^ fieldHash; since hash starts at 0, the first step leaves
    /// just the format hash, and a null screen name contributes 0.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        var hash = 0;
        hash = hash * 397 ^ format.GetHashCode();
        hash = hash * 397 ^ (analyticsScreenName == null ? 0 : analyticsScreenName.GetHashCode());
        hash = hash * 397 ^ filledWith.GetHashCode();
        return hash;
      }
    }

    public bool Equals(AE_LORVARELAds_TryShowAd other) =>
      format.Equals(other.format)
      && string.Equals(analyticsScreenName, other.analyticsScreenName)
      && filledWith.Equals(other.filledWith);

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return obj is AE_LORVARELAds_TryShowAd && Equals((AE_LORVARELAds_TryShowAd) obj);
    }

    /// <summary>
    /// Delegates to static object.Equals, which treats two nulls as equal and one null as unequal
    /// before calling the overridden Equals.
    /// </summary>
    public static bool operator ==(AE_LORVARELAds_TryShowAd left, AE_LORVARELAds_TryShowAd right) => Equals(left, right);
    public static bool operator !=(AE_LORVARELAds_TryShowAd left, AE_LORVARELAds_TryShowAd right) => !Equals(left, right);

    public struct FilledWith {
      public readonly AdNetwork network;
      public readonly Option<AdShowFailure> result;

      public FilledWith(AdNetwork network, Option<AdShowFailure> result) {
        this.network = network;
        this.result = result;
      }

      public string resultStr { get { return result.s(str); } }

      /// <summary>
      /// An empty option becomes "success", FailCheck and FailException get camel-case text, and
      /// any other enum value throws ArgumentOutOfRangeException.
      /// </summary>
      public static readonly Str<Option<AdShowFailure>> str = new Str.LambdaStr<Option<AdShowFailure>>(v =>
        v.fold("success", err => {
          switch (err) {
            case AdShowFailure.FailCheck: return "failCheck";
            case AdShowFailure.FailException: return "failException";
            default: throw new ArgumentOutOfRangeException("err", err, null);
          }
        })
      );
    }
  }
}
