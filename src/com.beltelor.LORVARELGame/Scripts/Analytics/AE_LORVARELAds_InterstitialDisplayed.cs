/*
 * Describes an interstitial-ad analytics event for a network, a screen and an ad event. It has
 * value equality over all three fields.
 */
using System;
using GenerationAttributes;
using System.Collections.Immutable;
using System.Runtime.InteropServices.ComTypes;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELGame.Analytics {
	public class AE_LORVARELAds_InterstitialDisplayed : ICrunchyEvent, IAnalyticsEvent, IEquatable<AE_LORVARELAds_InterstitialDisplayed> {
		public readonly AdNetwork network;
		public readonly string screenName;
		public readonly AdEvent evt;

		/// <summary>
		/// The event name is the interstitial format's string. The network is reported through
		/// name() and the ad event through asStr(). The payload is rebuilt on every read.
		/// </summary>
		public CrunchyData crunchy {
			get { return new CrunchyData( 
				AdFormat.Interstitial.s(AdFormat_.str),
				ImmutableArray.Create( F.kv(
	                "ad-network", network.name()
	            ), 
	            F.kv(
					"screen", screenName
				), 
				F.kv(
					"event", evt.asStr()
				)
	            ) 
			); 
	    }}

		public AE_LORVARELAds_InterstitialDisplayed(AdNetwork network, string screenName, AdEvent evt) {
			this.network = network;
			this.screenName = screenName;
			this.evt = evt;
		}

		public override string ToString() =>
			$"AE_LORVARELAds_InterstitialDisplayed(network: {network}, screenName: {screenName}, evt: {evt})";

		/// <summary>
		/// The fields are combined in declaration order with multiply-by-397 and XOR, inside
		/// unchecked so overflow wraps. A null screenName adds 0.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				var hashCode = 0;
				hashCode = (hashCode * 397) ^ network.GetHashCode();
				hashCode = (hashCode * 397) ^ (screenName == null ? 0 : screenName.GetHashCode());
				hashCode = (hashCode * 397) ^ evt.GetHashCode();
				return hashCode;
			}
		}

		/// <summary>
		/// Matches the hashed fields one for one, so equal instances always hash alike. A null
		/// screenName on both sides counts as equal, but other must not be null.
		/// </summary>
		public bool Equals(AE_LORVARELAds_InterstitialDisplayed other) =>
			network.Equals(other.network)
			&& string.Equals(screenName, other.screenName)
			&& evt.Equals(other.evt);

		/// <summary>
		/// A null obj or an object of another type returns false. The same reference returns true
		/// without comparing fields.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj is AE_LORVARELAds_InterstitialDisplayed && Equals((AE_LORVARELAds_InterstitialDisplayed) obj);
		}

		/// <summary>
		/// Go through object.Equals, so comparing with null on either side is handled without
		/// calling Equals on a null instance.
		/// </summary>
		public static bool operator ==(AE_LORVARELAds_InterstitialDisplayed left, AE_LORVARELAds_InterstitialDisplayed right) => Equals(left, right);
		public static bool operator !=(AE_LORVARELAds_InterstitialDisplayed left, AE_LORVARELAds_InterstitialDisplayed right) => !Equals(left, right);
	}
}
