/*
 * Reports a rewarded-ad view from one network on a screen, and whether it was watched fully or
 * partially.
 */
using GenerationAttributes;
using System.Collections.Immutable;
using System.Runtime.InteropServices.ComTypes;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELGame.Analytics {
	public class AE_LORVARELAds_IncentivizedView : ICrunchyEvent, IAnalyticsEvent {
		public readonly AdNetwork network;
		public readonly bool fullView;
		public readonly string screenName;

		public AE_LORVARELAds_IncentivizedView(AdNetwork network, bool fullView, string screenName) {
			this.network = network;
			this.fullView = fullView;
			this.screenName = screenName;
		}

		/// <summary>
		/// The kind is chosen from fullView: true gives FullView and false gives PartialView, each
		/// turned into text with asStr(). The event name is the rewarded format's string.
		/// </summary>
		public CrunchyData crunchy {
			get { return new CrunchyData( 
				AdFormat.Rewarded.s(AdFormat_.str),
				ImmutableArray.Create( F.kv(
	                "ad-network", network.name()
	            ), 
	            F.kv(
					"kind", (fullView ? AE_LORVARELAds_Rewarded_Kind.FullView : AE_LORVARELAds_Rewarded_Kind.PartialView).asStr()
				), 
				F.kv(
					"screen", screenName
				)
	            ) 
			); 
	    }}
	}
}
