/*
 * Reports that the cross-promotion listing was opened, from which screen and in which way, under
 * the Crunchy event "xpromo-listing".
 */
using GenerationAttributes;
using System.Collections.Immutable;
using System.Runtime.InteropServices.ComTypes;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.Analytics {
	public class AE_XPromo_ListingOpened : ICrunchyEvent, IAnalyticsEvent {
		public readonly string openedFromScreenName;
		public readonly Kind kind;

		public AE_XPromo_ListingOpened(string openedFromScreenName, Kind kind) {
			this.openedFromScreenName = openedFromScreenName;
			this.kind = kind;
		}

		public CrunchyData crunchy {
			get { return new CrunchyData( 
				"xpromo-listing",
				ImmutableArray.Create( F.kv(
	                "from", openedFromScreenName
	            ), 
	            F.kv(
					"kind", kind.s(Kind_.str)
				)
	            ) 
			); 
	    }}

		public static class Kind_ {
			/// <summary>
			/// The switch has no default branch. Normal and Link return early, and any other value
			/// falls through to F.matchErr after the switch.
			/// </summary>
			public static readonly Str<Kind> str = new Str.LambdaStr<Kind>(k => {
				switch (k) {
					case Kind.Normal: return "Normal";
					case Kind.Link: return "Link";
				}
				return F.matchErr<string>("Kind", k.ToString());
			});
		}

		public enum Kind : byte {
			Normal = 0,
			Link = 1
		}
	}
}
