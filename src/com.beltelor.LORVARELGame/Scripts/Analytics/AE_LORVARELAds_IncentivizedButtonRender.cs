/*
 * Reports that a rewarded-ad button was rendered on a screen, and whether an ad was available at
 * that moment.
 */
using GenerationAttributes;
using System.Collections.Immutable;
using System.Runtime.InteropServices.ComTypes;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELGame.Analytics {
	public class AE_LORVARELAds_IncentivizedButtonRender : ICrunchyEvent, IAnalyticsEvent {
		public readonly bool adAvailable;
		public readonly string screenName;

		public AE_LORVARELAds_IncentivizedButtonRender(bool adAvailable, string screenName) {
			this.adAvailable = adAvailable;
			this.screenName = screenName;
		}

		/// <summary>
		/// The event name is the rewarded format's string. Only availability is known, not a
		/// network, so "ad-network" is "some" or "none". The kind is always ButtonRendered.
		/// </summary>
		public CrunchyData crunchy {
			get { return new CrunchyData( 
				AdFormat.Rewarded.s(AdFormat_.str),
 				ImmutableArray.Create( F.kv(
	                "ad-network", adAvailable ? "some" : "none"
	            ), 
	            F.kv(
					"kind", AE_LORVARELAds_Rewarded_Kind.ButtonRendered.asStr()
				), 
				F.kv(
					"screen", screenName
				)
	            ) 
			); 
	    }}
	}
}
