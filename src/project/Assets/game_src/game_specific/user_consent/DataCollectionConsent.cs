/*
 * Builds the consent policy for the current player from a location result and an optional age. If
 * no location is passed in, the last location kept in a player pref is used instead. The country
 * code then picks one of two consent types. A GDPRConsent with a per-country age threshold is
 * chosen for the listed countries. A GlobalConsent is chosen when the country is unlisted or no
 * location is known. Every consent query is forwarded to the chosen object, and later age updates
 * reach it through one shared reactive age reference.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.user_consent {
  public class DataCollectionConsent : IConsent {
    readonly IConsent consent;
    readonly IRxRef<Option<Age>> _ageRef;

    public IRxVal<bool> analyticsDataCollectionAllowed => consent.analyticsDataCollectionAllowed;
    public IRxVal<ThingRestriction> adTargetingDataCollectionAllowed => consent.adTargetingDataCollectionAllowed;
    public IRxVal<bool> dataMonetizationAllowed => consent.dataMonetizationAllowed;
    public Option<GDPRConsent> asGDPR => consent.asGDPR;
    public Option<GlobalConsent> asGlobal => consent.asGlobal;
    public IRxVal<Option<Age>> ageRef => _ageRef;

    /// <summary>
    /// Built with CanConsent in place of an age, so the chosen consent treats the player as able to
    /// consent and the age reference starts empty.
    /// </summary>
    [PublicAPI] public static DataCollectionConsent canConsent(Option<GeocodeResult> geocodingOpt) =>
      new DataCollectionConsent(geocodingOpt, default(CanConsent));

    [PublicAPI]
    public static DataCollectionConsent ageDependant(Option<GeocodeResult> geocodingOpt, Option<Age> ageOpt) =>
      new DataCollectionConsent(geocodingOpt, ageOpt);

    DataCollectionConsent(
      Option<GeocodeResult> geocodingOpt, Either<Option<Age>, CanConsent> ageOpt
    ) {
      // A passed geocode overwrites the cached pref value. A missing one is replaced by the cached
      // value, which may itself be none.
      var geocodingCachedPref =
        PrefVal.player.opt(
          "cached-geocode", F.none<GeocodeResult>(),
          GeocodeResult.serializedRW, PrefVal.OnDeserializeFailure.ReturnDefault
        );
      if (geocodingOpt.valueOut(out var geocode))
        geocodingCachedPref.value = geocode.some();
      else
        geocodingOpt = geocodingCachedPref.value;

      // For the CanConsent case leftValue is none, and flatten turns that into an empty age.
      // Otherwise the given Option<Age> becomes the starting value.
      _ageRef = RxRef.a(ageOpt.leftValue.flatten());

      // Swaps the one-off age for the shared reactive reference, so setAge later changes what the
      // consent object reads.
      var consentSettings = ageOpt.mapLeft(_ => ageRef);

      consent = geocodingOpt
        .flatMap(geo => {
          // Invariant upper-casing makes "fr" and "FR" match alike, for example "fr" becomes "FR",
          // gives 15 and yields GDPRConsent(15, ...).
          var countryCode = geo.countryCode.ToUpper(CultureInfo.InvariantCulture);
          if (new[] {"GB", "SE", "ES", "BE", "DK", "SK", "PL", "LV", "IE"}.contains(countryCode)) {
            return 13u.some();
          }
          else if (new[] {"EE", "AT"}.contains(countryCode)) {
            return 14u.some();
          }
          else if (new[] {"FR", "GR"}.contains(countryCode)) {
            return 15u.some();
          }
          else if (new[] {
            "BG", "CZ", "DE", "IT", "CY", "LT", "LU", "HU", "MT", "NL", "PT", "RO", "SI", "FI", "HR"
          }.contains(countryCode)) {
            return 16u.some();
          }
          else {
            return Option<uint>.None;
          }
        })
        .fold<IConsent>(
          () => new GlobalConsent(consentSettings),
          gdprConsentAge => new GDPRConsent(gdprConsentAge, consentSettings)
        );
    }

    public void setAge(Age age) => _ageRef.value = age.some();

    public void setAge(DateTime dateOfBirth) => setAge(calculateAge(dateOfBirth));

    /// <summary>
    /// When Age.calculate yields no right value the result is Age(0), which is below every
    /// threshold used by the consent classes.
    /// </summary>
    public static Age calculateAge(DateTime dateOfBirth) =>
      Age.calculate(dateOfBirth, DateTime.Now).rightValue.getOrElse(new Age(0));

    public override string ToString() =>
      $"{nameof(DataCollectionConsent)}[{nameof(consent)}: {consent}, {nameof(_ageRef)}: {_ageRef}]";
  }
}
