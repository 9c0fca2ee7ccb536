/*
 * Consent rules for regions outside the GDPR country list. Analytics is always off, ad targeting
 * is always unrestricted, and monetization follows a player pref that defaults to true.
 */
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.user_consent {
  public class GlobalConsent : IConsent {
    public static readonly PrefVal<bool> dataCollectionAllowedGlobal = PrefVal.player.boolean("data-collection", true);
  
    readonly Either<IRxVal<Option<Age>>, CanConsent> consentSettings;

    public IRxVal<bool> analyticsDataCollectionAllowed => RxVal.cached(false);
    public IRxVal<ThingRestriction> adTargetingDataCollectionAllowed => RxVal.cached(ThingRestriction.Unrestricted);
    public IRxVal<bool> dataMonetizationAllowed => dataCollectionAllowedGlobal;

    /// <summary>
    /// Reads the age once rather than reactively. CanConsent gives true, a missing age gives false,
    /// and otherwise the age must be at least 13.
    /// </summary>
    public bool canConsent => consentSettings.fold(
      maybeAgeRx => maybeAgeRx.value.fold(false, age => (uint) age >= 13u), _ => true
    );
    
    public Option<GDPRConsent> asGDPR => Option<GDPRConsent>.None;
    public Option<GlobalConsent> asGlobal { get; }

    public GlobalConsent(Either<
      IRxVal<Option<Age>>, CanConsent
      > consentSettings
    ) {
      this.consentSettings = consentSettings;
      asGlobal = F.some(this);
    }

    public override string ToString() =>
      $"{nameof(GlobalConsent)}[" +
      $"{nameof(consentSettings)}: {consentSettings}, " +
      $"{nameof(analyticsDataCollectionAllowed)}: {analyticsDataCollectionAllowed}, " +
      $"{nameof(adTargetingDataCollectionAllowed)}: {adTargetingDataCollectionAllowed}, " +
      $"{nameof(dataMonetizationAllowed)}: {dataMonetizationAllowed}, " +
      $"{nameof(canConsent)}: {canConsent}]";
  }
}
