/*
 * Persists the player's date of birth as an optional preference, exposes it and a derived age
 * reactively, and runs the age and GDPR gates as futures. The age gate appears only when no date
 * is stored. On selection it destroys the gate, saves the date and reports two analytics events.
 * The GDPR gate wraps the binding's Init and destroys its object when consent arrives.
 */
using System;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using Unit = com.beltelor.LORVARELLib.Functional.Unit;

// ReSharper disable once CheckNamespace
namespace Assets.modules.legal_gates {
	public static class LegalGatesInitProcess {
		static readonly PrefVal<Option<DateTime>> _dateOfBirth = PrefVal.player.custom(
			"date_of_birth", Option<DateTime>.None, SerializedRW.opt(SerializedRW.dateTime)
		);
		public static IRxVal<Option<DateTime>> dateOfBirth { get { return _dateOfBirth; } }
		/// <summary>
		/// Recomputed whenever the stored date changes, and stays None until a date is saved.
		/// </summary>
		public static readonly IRxVal<Option<Age>> age = _dateOfBirth.map(dateOpt => dateOpt.map(
			calculateAge
		));

		public static Age calculateAge(DateTime dateOfBirth) {
			// Falls back to an age of 0 when the calculation has no right value.
			return Age.calculate(dateOfBirth, DateTime.Now).rightValue.getOrElse(new Age(0u));
		}

		public static Future<DateTime> startConsentAndAgeGate(
			Func<Assets.modules.legal_gates.ConsentAndAgeGate> createConsentAndAgeGate,
			LORVARELAnalytics analytics
		) {
			 
			// A stored date returns an already completed future, which skips the dialog and both
			// analytics reports.
			foreach (var dateOfBirth in LegalGatesInitProcess.dateOfBirth.value) {
				return Future.successful(dateOfBirth);
			}

			var instance = createConsentAndAgeGate();
			if (Log.d.isDebug()) Log.d.debug($"[{nameof(LegalGatesInitProcess)}] Starting age gate dialog.");
			var consentAndAgeGate = new ConsentAndAgeGate.Init(
				instance, dateOfBirthOpt: LegalGatesInitProcess.dateOfBirth.value
			);
			consentAndAgeGate.dateSelected.onComplete(
				date => {
					UnityEngine.Object.Destroy(instance.gameObject);
					// Once the date is saved, later calls take the early return above.
					LegalGatesInitProcess._dateOfBirth.value = date.some();
					analytics.report(new AE_Generic(AE_Generic.Kind.ConsentPassed));
					analytics.report(new AE_Generic(AE_Generic.Kind.AgeGatePassed));
				}
			);
			return consentAndAgeGate.dateSelected;
		}

		public static Future<GDPRConsentBinding.GDPRConsent> startGDPRGate(
			GDPRConsentBinding gdprConsent, GDPRConsentBinding.GDPRConsent currentConsent
			) {
			var init = new GDPRConsentBinding.Init(gdprConsent, currentConsent);
			init.consent.onComplete(_ => UnityEngine.Object.Destroy(gdprConsent.gameObject));
			return init.consent;
		}
	}
}
