/*
 * Describes a Facebook ad-view event for one ad network, ad format, screen name and counter. The
 * format becomes part of the event name and the other three values become parameters. Value
 * equality covers all four fields.
 */
using System;
using GenerationAttributes;
using System.Collections.Immutable;
using System.Runtime.InteropServices.ComTypes;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.FacebookCore;
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELGame.Analytics {
	public class AE_LORVARELAds_AdView : IFacebookEvent, IAnalyticsEvent, IEquatable<AE_LORVARELAds_AdView> {
		readonly AdNetwork network;
		readonly AdFormat format;
		readonly string analyticsScreenName;
		readonly int number;

		/// <summary>
		/// The event name is "tlpads_ad_view_" followed by the format's string from AdFormat_.str,
		/// so each format reports under its own event name. The network goes through name() and
		/// then s(). The screen name also goes through s().
		/// </summary>
		public IFacebookData facebookData {
			get { return new FacebookData( 
				string.Format("tlpads_ad_view_{0}", format.s(AdFormat_.str)),
				ImmutableArray.Create( FacebookEventParameter.a(
	                "network", network.name().s()
	            ), 
	            FacebookEventParameter.a(
					"screen", analyticsScreenName.s()
				), 
				FacebookEventParameter.a(
					"number", number
				)
	            ) 
			); 
	    }}

		public AE_LORVARELAds_AdView(AdNetwork network, AdFormat format, string analyticsScreenName, int number) {
			this.network = network;
			this.format = format;
			this.analyticsScreenName = analyticsScreenName;
			this.number = number;
		}

		public override string ToString() =>
			$"AE_LORVARELAds_AdView(network: {network}, format: {format}, analyticsScreenName: {analyticsScreenName}, number: {number})";

		/// <summary>
		/// Each field is folded in with the multiply-by-397-then-XOR pattern, in declaration order.
		/// A null analyticsScreenName adds 0, so hashing never fails on it.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				var hashCode = 0;
				hashCode = (hashCode * 397) ^ network.GetHashCode();
				hashCode = (hashCode * 397) ^ format.GetHashCode();
				hashCode = (hashCode * 397) ^ (analyticsScreenName == null ? 0 : analyticsScreenName.GetHashCode());
				hashCode = (hashCode * 397) ^ number;
				return hashCode;
			}
		}

		/// <summary>
		/// string.Equals treats two null screen names as equal, which matches the null handling in
		/// GetHashCode. other itself must not be null.
		/// </summary>
		public bool Equals(AE_LORVARELAds_AdView other) =>
			network.Equals(other.network)
			&& format.Equals(other.format)
			&& string.Equals(analyticsScreenName, other.analyticsScreenName)
			&& number == other.number;

		public override bool Equals(object obj) {
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj is AE_LORVARELAds_AdView && Equals((AE_LORVARELAds_AdView) obj);
		}

		/// <summary>
		/// These operators use object.Equals, so a null on either side is handled before Equals is
		/// called.
		/// </summary>
		public static bool operator ==(AE_LORVARELAds_AdView left, AE_LORVARELAds_AdView right) => Equals(left, right);
		public static bool operator !=(AE_LORVARELAds_AdView left, AE_LORVARELAds_AdView right) => !Equals(left, right);
	}
}
