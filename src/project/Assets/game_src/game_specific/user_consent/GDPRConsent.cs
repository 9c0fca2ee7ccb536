/*
 * Keeps a player's GDPR choices for analytics and ad targeting and turns them into reactive
 * restrictions. Two static prefs hold the choices, so every instance shares them. Whether the
 * player may consent at all comes from either a reactive age compared against a country threshold
 * or a fixed CanConsent. startGDPRGate runs the legal gate with the stored choices and reports
 * analytics events. It then writes the gate's answers back to both prefs and saves them.
 */
using com.beltelor.LORVARELGame.Analytics;
using Assets.modules.legal_gates;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.user_consent {
  public class GDPRConsent : IConsent {
    enum GDPRConsentState : byte { NoInfo, Declined, Accepted }

    /// <summary>
    /// Byte 0, 1 and 2 map to the three states, and any other byte gives none. Writing casts the
    /// enum back to its byte.
    /// </summary>
    static readonly ISerializedRW<GDPRConsentState> rw =
      SerializedRW.byte_
        .map(
          b => {
            switch (b) {
              case 0: return GDPRConsentState.NoInfo.some();
              case 1: return GDPRConsentState.Declined.some();
              case 2: return GDPRConsentState.Accepted.some();
              default: return F.none<GDPRConsentState>();
            }
          },
          s => (byte) s
        );

    /// <summary>
    /// Static, so every GDPRConsent instance reads and writes the same stored choice. NoInfo is its
    /// default, with ReturnDefault as the failure mode.
    /// </summary>
    static readonly PrefVal<GDPRConsentState> analyticsConsent =
      PrefVal.player.custom(
        "analitics-data-collection-consent",
        GDPRConsentState.NoInfo, rw, PrefVal.OnDeserializeFailure.ReturnDefault
      );

    static readonly PrefVal<GDPRConsentState> adTargetingConsent =
      PrefVal.player.custom(
        "ad-targeting-data-collection-consent",
        GDPRConsentState.NoInfo, rw, PrefVal.OnDeserializeFailure.ReturnDefault
      );
    
    public readonly IRxVal<bool> eligibleToConsentGDPR;

    public IRxVal<bool> analyticsDataCollectionAllowed { get; }
    public IRxVal<ThingRestriction> adTargetingDataCollectionAllowed { get; }
    /// <summary>
    /// Monetization is never allowed under this consent type.
    /// </summary>
    public IRxVal<bool> dataMonetizationAllowed => RxVal.cached(false);
    public Option<GDPRConsent> asGDPR { get ; }
    public Option<GlobalConsent> asGlobal => Option<GlobalConsent>.None;

    public GDPRConsent(
      uint gdprConsentAge,
      Either<
        IRxVal<Option<Age>>, CanConsent
      > consentSettings
    ) {
      // Re-evaluates eligibility whenever the age reference changes, comparing it against this
      // instance's threshold.
      IRxVal<bool> canConsentRx(IRxVal<Option<Age>> maybeAgeRx) =>
        maybeAgeRx.map(maybeAge => _canConsent(maybeAge, gdprConsentAge));

      // The CanConsent branch gives a constant true, so such players skip the age check entirely.
      eligibleToConsentGDPR = consentSettings.fold(
        canConsentRx,
        cons => RxVal.cached(true)
      );
      analyticsDataCollectionAllowed = restrictionFor(analyticsConsent).map(a => a.allowed());
      adTargetingDataCollectionAllowed = restrictionFor(adTargetingConsent);

      asGDPR = F.some(this);
    }

    /// <summary>
    /// Age gating wins over the stored choice. With threshold 16 and age 14 the result is
    /// RestrictedByAge even if Accepted is stored. Once eligible, only Accepted gives Unrestricted,
    /// and both NoInfo and Declined give RestrictedByUser.
    /// </summary>
    IRxVal<ThingRestriction> restrictionFor(IRxVal<GDPRConsentState> gdprConsentState) => eligibleToConsentGDPR.zip(
      gdprConsentState, (isAble, consentState) => {
        if (!isAble) return ThingRestriction.RestrictedByAge;
        return consentState == GDPRConsentState.Accepted
          ? ThingRestriction.Unrestricted
          : ThingRestriction.RestrictedByUser;
      }
    );

    public bool canConsent => eligibleToConsentGDPR.value;

    /// <summary>
    /// True only for an eligible player with at least one choice still NoInfo. After the gate both
    /// prefs are Accepted or Declined, so this turns false.
    /// </summary>
    public bool needsGDPRConsent =>
      eligibleToConsentGDPR.value
      && (analyticsConsent.value == GDPRConsentState.NoInfo
          || adTargetingConsent.value == GDPRConsentState.NoInfo);

    public override string ToString() =>
      $"{nameof(GDPRConsent)}[" +
      $"{nameof(eligibleToConsentGDPR)}: {eligibleToConsentGDPR}, " +
      $"{nameof(analyticsDataCollectionAllowed)}: {analyticsDataCollectionAllowed}, " +
      $"{nameof(adTargetingDataCollectionAllowed)}: {adTargetingDataCollectionAllowed}, " +
      $"{nameof(dataMonetizationAllowed)}: {dataMonetizationAllowed}, " +
      $"{nameof(canConsent)}: {canConsent}, " +
      $"{nameof(needsGDPRConsent)}: {needsGDPRConsent}]";
    
    /// <summary>
    /// The gate opens with boxes pre-checked from the stored Accepted states. The consent events
    /// are reported before the prefs are written, and only when analytics is present.
    /// </summary>
    public static Future<Unit> startGDPRGate(
      GDPRConsentBinding gdprConsentBinding, Option<LORVARELAnalytics> maybeAnaltics
    ) {
      if (maybeAnaltics.valueOut(out var analytics))
        analytics.report(new AE_Generic(AE_Generic.Kind.GDPRConsentOpened));
      return LegalGatesInitProcess.startGDPRGate(
        gdprConsentBinding, new GDPRConsentBinding.GDPRConsent(
          analyticsConsent.value == GDPRConsentState.Accepted,
          adTargetingConsent.value == GDPRConsentState.Accepted
        )
      ).map(result => {
          if (maybeAnaltics.valueOut(out var reporter)) {
            if (result.analyticsChecked) reporter.report(
              new AE_Generic(AE_Generic.Kind.GDPRConsentedToAnalytics)
            );

            if (result.adTargetingChecked) reporter.report(
              new AE_Generic(AE_Generic.Kind.GDPRConsentedToAdTargeting)
            );

            reporter.report(
              new AE_Generic(AE_Generic.Kind.ConsentPassed)
            );
          }

          setAnalyticsConsent(result.analyticsChecked);
          setAdTargetingConsent(result.adTargetingChecked);

          return F.unit;
        }
      );
    }

    /// <summary>
    /// Saves right away, so an unchecked box is stored as Declined rather than left as NoInfo.
    /// </summary>
    static void setAnalyticsConsent(bool accepted) {
      analyticsConsent.value = accepted ? GDPRConsentState.Accepted : GDPRConsentState.Declined;
      analyticsConsent.save();
    }

    static void setAdTargetingConsent(bool accepted) {
      adTargetingConsent.value = accepted ? GDPRConsentState.Accepted : GDPRConsentState.Declined;
      adTargetingConsent.save();
    }
    
    /// <summary>
    /// No known age means not eligible. Otherwise the age must reach the threshold, for example 13
    /// against 13 gives true.
    /// </summary>
    static bool _canConsent(Option<Age> ageOpt, uint gdprConsentAge) =>
      ageOpt.fold<bool>(false, age => age.value >= gdprConsentAge);
  }
}
