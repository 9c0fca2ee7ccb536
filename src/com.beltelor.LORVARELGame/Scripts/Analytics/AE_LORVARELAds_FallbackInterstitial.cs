/*
 * Records a fallback interstitial being shown or clicked for one app bundle, and can send it to
 * two sinks. The Crunchy form is named "fallback-interstitial" with the keys kind and app-id. The
 * Firebase form is named by eventName, with the keys kind and bundle_identifier.
 */
using System;
using com.beltelor.LORVARELGame.FacebookCore;
using GenerationAttributes;
using System.Collections.Immutable;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;

namespace com.beltelor.LORVARELGame.Analytics {
	public class AE_LORVARELAds_FallbackInterstitial : ICrunchyEvent, IAnalyticsEvent, IFirebaseEvent, INamedAnalyticsEvent {
		readonly Kind kind;
		readonly string bundleIdentifier;

		public AE_LORVARELAds_FallbackInterstitial(Kind kind, string bundleIdentifier) {
			this.kind = kind;
			this.bundleIdentifier = bundleIdentifier;
		}

		public string eventName => "fallback_interstitial";

		public CrunchyData crunchy {
			get { return new CrunchyData(
				"fallback-interstitial",
				ImmutableArray.Create( F.kv(
					"kind", kind.s(Kind_.str)
				),
				F.kv(
					"app-id", bundleIdentifier
				)
				)
			);
		}}

		/// <summary>
		/// The kind string is passed with the SubstringTo100chars trim option, while the bundle
		/// identifier uses the default firebaseParam call. Both keys are added to a params map from
		/// FirebaseEvent.createEmptyParams.
		/// </summary>
		public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
			FirebaseEvent.createEmptyParams()
				.addAnd("kind", kind.s(Kind_.str).firebaseParam(
					FirebaseEvent.Trim.SubstringTo100chars
				))
				.addAnd("bundle_identifier", bundleIdentifier.firebaseParam());

		/// <summary>
		/// Maps each Kind to its wire label. A value outside the two declared members, such as
		/// (Kind)2, throws ArgumentOutOfRangeException instead of producing a label.
		/// </summary>
		public static class Kind_ {
			public static readonly Str<Kind> str = new Str.LambdaStr<Kind>(k => {
				switch (k) {
					case Kind.Shown: return "shown";
					case Kind.Clicked: return "clicked";
					default: throw new ArgumentOutOfRangeException(nameof(k), k, null);
				}
			});
		}

		/// <summary>
		/// Stored as a byte, with explicit values 0 and 1.
		/// </summary>
		public enum Kind : byte {
			Shown = 0,
			Clicked = 1
		}
	}
}
