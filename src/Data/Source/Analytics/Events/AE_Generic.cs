/*
 * Sends one analytics event named generic-event whose only payload is a kind string. Each Kind
 * member maps to a fixed hyphenated text through Kind_.str, and both crunchy and ToString use that
 * mapping. A new Kind member needs a matching case in the switch, or it falls through to the
 * F.matchErr call.
 */
#pragma warning disable 1591
#pragma warning disable 1587
#pragma warning disable 1570
using System;
using System.Collections.Immutable;

using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public class AE_Generic : ICrunchyEvent {
    public readonly Kind kind;

    public AE_Generic(Kind kind) {
      this.kind = kind;
    }

    public static class Kind_ {
      
      /// <summary>
      /// The switch has no default. Any value outside the listed cases, including a byte cast to
      /// Kind that matches no member, reaches the matchErr call after it.
      /// </summary>
      public static readonly Str<Kind> str = new Str.LambdaStr<Kind>(
        k => {
          switch (k) {
            case Kind.ConsentPresented: return "consent-presented";
            case Kind.ConsentPassed: return "consent-passed";
            case Kind.AgeGatePassed: return "age-gate-passed";
            case Kind.SubscriptionOpenedWhenUnauthorized: return "subscription-opened-when-unauthorized";
            case Kind.SubscriptionOpenedWhenAuthorized: return "subscription-opened-when-authorized";
            case Kind.SubscriptionOpenedWhenSubscribed: return "subscription-opened-when-subscribed";
            case Kind.SubscriptionAuthorizeClicked: return "subscription-authorize-clicked";
            case Kind.SubscriptionAuthorized: return "subscription-authorized";
            case Kind.SubscriptionFreeTrialClicked: return "subscription-free-trial-clicked";
            case Kind.GeocodingForXPromoWasRequiredButIsNotAvailable: return "geocoding-for-x-promo-was-required-but-is-not-available";
            case Kind.GDPRConsentOpened: return "gdpr-consent-opened";
            case Kind.GDPRConsentCompleted: return "gdpr-consent-completed";
            case Kind.GDPRConsentedToAnalytics: return "gdpr-consented-to-analytics";
            case Kind.GDPRConsentedToAdTargeting: return "gdpr-consented-to-ad-targeting";
          }

          return F.matchErr<String>("Kind", k.ToString());
        }
      );
    }
    
    /// <summary>
    /// Byte-backed, so it holds at most 256 members. The text that is sent comes from Kind_.str,
    /// not from these names, so renaming a member leaves the sent value unchanged, but editing a
    /// case string changes it.
    /// </summary>
    public enum Kind : byte {
      ConsentPresented,
      ConsentPassed,
      AgeGatePassed,
      SubscriptionOpenedWhenUnauthorized,
      SubscriptionOpenedWhenAuthorized,
      SubscriptionOpenedWhenSubscribed,
      SubscriptionAuthorizeClicked,
      SubscriptionAuthorized,
      SubscriptionFreeTrialClicked,
      GeocodingForXPromoWasRequiredButIsNotAvailable,
      GDPRConsentOpened,
      GDPRConsentCompleted,
      GDPRConsentedToAnalytics,
      GDPRConsentedToAdTargeting,
    }

    #region Analytics Event contract

    /// <summary>
    /// The payload is a single pair. For example, Kind.AgeGatePassed sends kind=age-gate-passed
    /// under the event name generic-event.
    /// </summary>
    public CrunchyData crunchy => new CrunchyData(
      name: "generic-event",
      data: ImmutableArray.Create(F.kv("kind", Str.s(kind, Kind_.str)))
    );

    /// <summary>
    /// Shows the mapped text rather than the enum name, e.g. AE_Generic(consent-passed) for
    /// Kind.ConsentPassed.
    /// </summary>
    public override string ToString() => $"{nameof(AE_Generic)}({Str.s(kind, Kind_.str)})";
    #endregion
  }
}
